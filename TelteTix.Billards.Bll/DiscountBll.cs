using System;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Billable time of an order.
    /// </summary>
    public class DiscountBll
    {
        /// <summary>
        /// Minutes of the order from start (the order's start when null) to end less its pauses; 0 for no order.
        /// </summary>
        public double GetAllUsingTime(Guid orId, DateTime? start, DateTime end)
        {
            OrdersModel order = DataStore.Table<OrdersModel>().FindById(orId);
            DateTime? from = start ?? order?.StartTime;
            if (order == null || from == null || end <= from.Value)
            {
                return 0;
            }
            double pauses = OrderCaculate.PauseMinutes(DataStore.Table<SwitchRecordModel>().Find(r => r.OrId == orId), from.Value, end);
            return Math.Max(0, (end - from.Value).TotalMinutes - pauses);
        }
    }
}
