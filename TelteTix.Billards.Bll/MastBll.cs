using System;
using System.Collections.Generic;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Sparring partners and their sessions on table orders.
    /// </summary>
    public class MastBll
    {
        public List<BillardMastModel> GetMastList(int merId, int pageSize, int pageIndex, out int total)
        {
            throw new NotImplementedException();
        }

        public List<BillardMastModel> GetMastList(string filter, ref int total)
        {
            throw new NotImplementedException();
        }

        public bool AddMastOrder(BillardMastModel mast)
        {
            throw new NotImplementedException();
        }

        public List<SparringRecordModel> GetTableMastRec(List<Guid> orIds, int pageSize, int pageIndex, out int total)
        {
            throw new NotImplementedException();
        }

        public double? CalculateUnEndSparring(Guid mastId, double minutes)
        {
            throw new NotImplementedException();
        }

        public bool EndMastOrder(SparringRecordModel record)
        {
            throw new NotImplementedException();
        }
    }
}
