using System;
using System.Collections.Generic;
using LiteDB;
using System.Linq;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Goods sold on orders: the order with its lines, table purchases, returns and walk-in sales.
    /// </summary>
    public class ProductBll
    {
        /// <summary>
        /// The stored order as an ExtendOrdersModel with its goods lines, its switch/pause records in time
        /// order and the orders merged into it; null when there is none.
        /// </summary>
        public OrdersModel GetOrderInfo(Guid orId)
        {
            ExtendOrdersModel order = DataStore.Db.GetCollection<ExtendOrdersModel>(typeof(OrdersModel).Name).FindById(orId);
            if (order == null)
            {
                return null;
            }
            order.BuyModelList = DataStore.Table<BuyModel>().Find(b => b.OrId == orId).ToList();
            order.SwitchRecordList = DataStore.Table<SwitchRecordModel>().Find(r => r.OrId == orId).OrderBy(r => r.StartTime).ToList();
            order.ListMergeOrder = DataStore.Table<OrdersModel>().Find(o => o.MergeToOrder == orId).ToList();
            return order;
        }

        /// <summary>
        /// Saves the lines of an open table's order: a line without Gid is inserted, a saved one takes its
        /// new Number; the stock of each goods falls (or rises) by the change.
        /// </summary>
        public bool GetTableBuy(List<BuyModel> buys, int merId)
        {
            return DataStore.InTransaction("ProductBll", () =>
            {
                ILiteCollection<BuyModel> lines = DataStore.Table<BuyModel>();
                foreach (BuyModel buy in buys)
                {
                    if (buy.OrId == null || buy.Number == null || buy.Number < 1
                        || DataStore.Table<OrdersModel>().FindById(buy.OrId.Value) == null)
                    {
                        return false;
                    }
                    int taken = buy.Number.Value;
                    if (buy.Gid == Guid.Empty)
                    {
                        buy.Gid = Guid.NewGuid();
                        lines.Insert(buy);
                    }
                    else
                    {
                        BuyModel saved = lines.FindById(buy.Gid);
                        if (saved == null)
                        {
                            return false;
                        }
                        taken -= saved.Number ?? 0;
                        saved.Number = buy.Number;
                        saved.ModifiedOn = DateTime.Now;
                        lines.Update(saved);
                    }
                    if (!ChangeStock(buy.Code, -taken))
                    {
                        return false;
                    }
                }
                return true;
            });
        }

        /// <summary>
        /// Adds increment to the stock of the goods with this number (the cached goods reload); false when
        /// there is no such goods.
        /// </summary>
        private static bool ChangeStock(string code, int increment)
        {
            ILiteCollection<GoodsModel> goods = DataStore.Table<GoodsModel>();
            GoodsModel item = goods.FindOne(g => g.Number == code);
            if (item == null)
            {
                return false;
            }
            item.Inventory += increment;
            goods.Update(item);
            Cache.IsRefreshGoods = true;
            return true;
        }

        /// <summary>
        /// Removes a saved line from its order and puts the quantity saved on it back in stock.
        /// </summary>
        public bool GetReturnGoods(string code, int number, Guid buyGid, bool isReturn, int merId)
        {
            return DataStore.InTransaction("ProductBll", () =>
            {
                BuyModel saved = DataStore.Table<BuyModel>().FindById(buyGid);
                return saved != null
                    && DataStore.Table<BuyModel>().Delete(buyGid)
                    && ChangeStock(saved.Code, saved.Number ?? 0);
            });
        }

        /// <summary>
        /// Saves a walk-in order by its OrId. Its lines are stored and their stock taken on the first save
        /// only; when it is saved as paid (Status 1) for the first time, a store-card payment (PayType 2, 3)
        /// is taken from the card of MobileNum. A signed order (PayType 1, 4) is the signer's debt through
        /// its Margin and MarginId.
        /// </summary>
        public bool GetSandanBuy(OrdersModel order)
        {
            List<BuyModel> buys = order.BuyModelList;
            bool result = DataStore.InTransaction("ProductBll", () =>
            {
                ILiteCollection<OrdersModel> orders = DataStore.Table<OrdersModel>();
                OrdersModel saved = orders.FindById(order.OrId);
                if (saved == null && buys != null)
                {
                    foreach (BuyModel buy in buys)
                    {
                        buy.Gid = buy.Gid == Guid.Empty ? Guid.NewGuid() : buy.Gid;
                        buy.OrId = order.OrId;
                        buy.TranNo = order.TranNo;
                        DataStore.Table<BuyModel>().Upsert(buy);
                        if (!ChangeStock(buy.Code, -(buy.Number ?? 0)))
                        {
                            return false;
                        }
                    }
                }
                if (order.Status == 1 && (saved == null || saved.Status != 1) && (order.PayType == 2 || order.PayType == 3)
                    && !OpenCardRecordBll.DebitCard(order.MobileNum, order.RecCardMoney ?? 0))
                {
                    return false;
                }
                order.BuyModelList = null;
                orders.Upsert(order);
                return true;
            });
            order.BuyModelList = buys;
            return result;
        }
    }
}
