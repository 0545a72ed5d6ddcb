using System;
using System.Collections.Generic;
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

        public bool GetTableBuy(List<BuyModel> buys, int merId)
        {
            throw new NotImplementedException();
        }

        public bool GetReturnGoods(string code, int number, Guid buyGid, bool isReturn, int merId)
        {
            throw new NotImplementedException();
        }

        public bool GetSandanBuy(OrdersModel order)
        {
            throw new NotImplementedException();
        }
    }
}
