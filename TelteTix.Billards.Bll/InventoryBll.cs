using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using TelteTix.Billards.Model.Extend;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Stock in and out, with its warehousing records.
    /// </summary>
    public class InventoryBll
    {
        public bool InventoryChangeInventory(Guid goodsGid, int oldStock, int newStock, string operatorName)
        {
            throw new NotImplementedException();
        }

        public List<ExtendWarehousingRecordModel> InventoryGetRec(Expression<Func<ExtendWarehousingRecordModel, bool>> where, int pageSize, int pageIndex, out int total)
        {
            throw new NotImplementedException();
        }
    }
}
