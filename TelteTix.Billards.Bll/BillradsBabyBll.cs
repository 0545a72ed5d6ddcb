using System;
using System.Collections.Generic;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Extend;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Table hostesses (spectator stand) and their watch records on table orders.
    /// </summary>
    public class BillradsBabyBll
    {
        public List<BilliardsBabyModel> GetBilliradBabyList(int merNumber, int pageSize, int pageIndex, out int total)
        {
            throw new NotImplementedException();
        }

        public bool IsExist(Guid orId, Guid babyId)
        {
            throw new NotImplementedException();
        }

        public bool AddRecord(Guid orId, BilliardsBabyModel baby, bool watchType)
        {
            throw new NotImplementedException();
        }

        public List<ExtendWatchBallRecordModel> GetUnEndWatchRecList(List<Guid> orIds, int pageSize, int pageIndex, ref int total)
        {
            throw new NotImplementedException();
        }

        public double CalculateUnEndAttend(Guid babyId, bool watchType, double minutes)
        {
            throw new NotImplementedException();
        }

        public bool EndWatchTable(Guid orId, Guid babyId)
        {
            throw new NotImplementedException();
        }
    }
}
