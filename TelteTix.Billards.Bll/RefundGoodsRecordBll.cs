using System;
using System.Collections.Generic;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Extend;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Records of goods returned from orders.
    /// </summary>
    public class RefundGoodsRecordBll
    {
        public bool AddRefundGoodsRec(RefundGoodsRecordModel record)
        {
            if (record.RgrId == Guid.Empty)
            {
                record.RgrId = Guid.NewGuid();
            }
            DataStore.Table<RefundGoodsRecordModel>().Insert(record);
            return true;
        }

        public List<ExtendRefundGoodsRecordModel> GetReturnRecList(int merId, int pageSize, int pageIndex, out int total)
        {
            throw new NotImplementedException();
        }
    }
}
