using System;
using System.Collections.Generic;
using System.Linq;
using LiteDB;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Goods lines bought on orders.
    /// </summary>
    public class BuyBll
    {
        /// <summary>
        /// The goods lines of the order (an empty list when there are none).
        /// </summary>
        public List<BuyModel> GetBuyModelListByOrid(Guid orId)
        {
            return DataStore.Table<BuyModel>().Find(Query.EQ(nameof(BuyModel.OrId), orId)).OrderBy(b => b.CreatedOn).ToList();
        }

        /// <summary>
        /// One page of the goods lines of these orders, oldest first.
        /// </summary>
        public List<BuyModel> GetTableBuyByPage(List<Guid> orIds, int pageSize, int pageIndex, out int total)
        {
            List<BuyModel> list = DataStore.Table<BuyModel>().Find(Query.In(nameof(BuyModel.OrId), orIds.Select(g => new BsonValue(g))))
                .OrderBy(b => b.CreatedOn).ToList();
            total = list.Count;
            return list.Skip(pageSize * pageIndex).Take(pageSize).ToList();
        }

        /// <summary>
        /// Changes the stored line's quantity by change (the line goes at 0), moves the goods' stock the other way
        /// and, when goods come back, writes a return record.
        /// </summary>
        public bool UpdateBuy(BuyModel buy, int change)
        {
            var buys = DataStore.Table<BuyModel>();
            BuyModel stored = buys.FindById(buy.Gid);
            if (stored == null || change == 0 || stored.Number.GetValueOrDefault() + change < 0)
            {
                return false;
            }
            stored.Number = stored.Number.GetValueOrDefault() + change;
            stored.Amounts = stored.Number * stored.Price;
            stored.ModifiedOn = CacheData.StampToDateTime();
            if (stored.Number == 0)
            {
                buys.Delete(stored.Gid);
            }
            else
            {
                buys.Update(stored);
            }
            var goodsTable = DataStore.Table<GoodsModel>();
            GoodsModel goods = goodsTable.FindOne(Query.EQ(nameof(GoodsModel.Number), stored.Code));
            if (goods != null)
            {
                goods.Inventory -= change;
                goodsTable.Update(goods);
                Cache.IsRefreshGoods = true;
            }
            if (change < 0)
            {
                DataStore.Table<RefundGoodsRecordModel>().Insert(new RefundGoodsRecordModel
                {
                    RgrId = Guid.NewGuid(),
                    OrId = stored.OrId.GetValueOrDefault(),
                    GoId = goods == null ? Guid.Empty : goods.Gid,
                    MerId = Cache.UserInfo?.MerId,
                    Number = -change,
                    CreatedBy = Cache.UserInfo?.UserName,
                    CreatedOn = CacheData.StampToDateTime()
                });
            }
            return true;
        }
    }
}
