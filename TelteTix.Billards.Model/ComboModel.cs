/*
 * A plain data record with no behaviour: an identifier, a BatId link, hours and a price.
 */
using System;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 球台类型的套餐：Price 含 TotalHours 小时
    /// </summary>
    public class ComboModel
    {
        public Guid Gid { get; set; }
        public Guid BatId { get; set; }
        /// <summary>
        /// A double, so fractional hours such as 1.5 can be held.
        /// </summary>
        public double TotalHours { get; set; }
        public double Price { get; set; }
    }
}
