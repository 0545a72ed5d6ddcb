using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Extend;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Stock in and out, with its warehousing records.
    /// </summary>
    public class InventoryBll
    {
        /// <summary>
        /// Sets the goods' stock from oldStock to newStock and writes the warehousing record (out when it falls).
        /// Refused when the stored stock is no longer oldStock, nothing changes, or the stock would fall below 0.
        /// </summary>
        public bool InventoryChangeInventory(Guid goodsGid, int oldStock, int newStock, string operatorName)
        {
            var goodsTable = DataStore.Table<GoodsModel>();
            GoodsModel goods = goodsTable.FindById(goodsGid);
            if (goods == null || goods.Inventory != oldStock || newStock == oldStock || newStock < 0)
            {
                return false;
            }
            goods.Inventory = newStock;
            goodsTable.Update(goods);
            DataStore.Table<ExtendWarehousingRecordModel>().Insert(new ExtendWarehousingRecordModel
            {
                Gid = Guid.NewGuid(),
                No = goods.Number ?? string.Empty,
                Name = goods.Name ?? string.Empty,
                ShortCode = goods.ShortCode,
                HandleType = newStock < oldStock,
                Number = Math.Abs(newStock - oldStock),
                Remark = oldStock + "/" + newStock,
                CreatedBy = operatorName,
                CreatedOn = CacheData.StampToDateTime()
            });
            return true;
        }

        /// <summary>
        /// One page of the warehousing records that match the condition, newest first.
        /// </summary>
        public List<ExtendWarehousingRecordModel> InventoryGetRec(Expression<Func<ExtendWarehousingRecordModel, bool>> where, int pageSize, int pageIndex, out int total)
        {
            List<ExtendWarehousingRecordModel> list = DataStore.Table<ExtendWarehousingRecordModel>().FindAll()
                .AsQueryable().Where(where).OrderByDescending(r => r.CreatedOn).ToList();
            total = list.Count;
            return list.Skip(pageSize * pageIndex).Take(pageSize).ToList();
        }
    }
}
