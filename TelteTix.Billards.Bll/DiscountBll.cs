using System;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Billable time of an order.
    /// </summary>
    public class DiscountBll
    {
        public double GetAllUsingTime(Guid orId, DateTime? start, DateTime end)
        {
            throw new NotImplementedException();
        }
    }
}
