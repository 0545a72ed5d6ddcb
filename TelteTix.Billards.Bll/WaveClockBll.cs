using System;
using System.Collections.Generic;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Quarter-hour segments (wave clock) of table orders.
    /// </summary>
    public class WaveClockBll
    {
        public List<WaveClockModel> GetWaveClockLst(Guid orId)
        {
            throw new NotImplementedException();
        }

        public bool AddClock(WaveClockModel clock)
        {
            throw new NotImplementedException();
        }

        public List<WaveClockModel> GetDatas(List<OrdersModel> orders, int mode, int pageSize, int pageIndex, List<Guid> excludeGids)
        {
            throw new NotImplementedException();
        }

        public bool DelClock(Guid gid)
        {
            throw new NotImplementedException();
        }
    }
}
