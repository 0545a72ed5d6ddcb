using System;
using System.Collections.Generic;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Goods sold on orders: the order with its lines, table purchases, returns and walk-in sales.
    /// </summary>
    public class ProductBll
    {
        public OrdersModel GetOrderInfo(Guid orId)
        {
            throw new NotImplementedException();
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
