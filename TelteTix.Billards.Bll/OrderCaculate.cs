using System;
using System.Collections.Generic;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Prices orders: table time, goods, sparring, spectators and takeaway.
    /// </summary>
    public class OrderCaculate
    {
        public BallAccountModel GetOrderAccount(ExtendOrdersModel order, int mode)
        {
            throw new NotImplementedException();
        }

        public void GetOrderModelAccount(List<OrdersModel> orders, OrdersModel total)
        {
            throw new NotImplementedException();
        }

        public double? OpenBallDiscount(BallTablesModel table)
        {
            throw new NotImplementedException();
        }
    }
}
