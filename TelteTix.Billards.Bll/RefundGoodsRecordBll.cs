/*
 * Stores records of goods returned from orders and lists them one page at a time. Listing reads
 * every record, then filters by merchant and sorts in memory. It looks up the goods and the order
 * only for the rows on the returned page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
            // An empty id is replaced so that each inserted record gets its own key; an id that is
            // already set is kept.
            if (record.RgrId == Guid.Empty)
            {
                record.RgrId = Guid.NewGuid();
            }
            DataStore.Table<RefundGoodsRecordModel>().Insert(record);
            return true;
        }

        /// <summary>
        /// One page of the merchant's return records, newest first, with the goods' name and price and the table.
        /// </summary>
        public List<ExtendRefundGoodsRecordModel> GetReturnRecList(int merId, int pageSize, int pageIndex, out int total)
        {
            List<ExtendRefundGoodsRecordModel> list = DataStore.Db.GetCollection<ExtendRefundGoodsRecordModel>(nameof(RefundGoodsRecordModel))
                .FindAll().Where(r => r.MerId == merId).OrderByDescending(r => r.CreatedOn).ToList();
            total = list.Count;
            // pageIndex is zero-based: with pageSize 20 and pageIndex 2, records 41 to 60 are
            // returned, while total still counts every match.
            list = list.Skip(pageSize * pageIndex).Take(pageSize).ToList();
            foreach (ExtendRefundGoodsRecordModel rec in list)
            {
                GoodsModel goods = DataStore.Table<GoodsModel>().FindById(rec.GoId);
                OrdersModel order = DataStore.Table<OrdersModel>().FindById(rec.OrId);
                // A missing goods or order leaves these fields null instead of failing.
                rec.Name = goods?.Name;
                rec.Price = goods?.SellPrice;
                rec.TableName = order?.TableName;
            }
            return list;
        }
    }
}
