using System;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Merchant settings and counters.
    /// </summary>
    public class SysSettingBll
    {
        /// <summary>
        /// The highest order number of the walk-in orders, 0 when there is none.
        /// </summary>
        public int GetMaxOrderNumber()
        {
            byte retails = (byte)CustomerType.Retails;
            int max = 0;
            foreach (OrdersModel order in DataStore.Table<OrdersModel>().Find(o => o.CustomerType == retails))
            {
                int number;
                if (int.TryParse(order.OrderNumber, out number) && number > max)
                {
                    max = number;
                }
            }
            return max;
        }
    }
}
