using System;
using System.Collections.Generic;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Extend;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Takeaway charges put on table orders.
    /// </summary>
    public class WaiMaiBll
    {
        public bool AddRecord(BentoModel bento)
        {
            throw new NotImplementedException();
        }

        public bool DeleteRecord(BentoModel bento)
        {
            throw new NotImplementedException();
        }

        public List<ExtendBentoModel> GetBentoList(List<Guid> orIds, int pageSize, int pageIndex, ref int total)
        {
            throw new NotImplementedException();
        }
    }
}
