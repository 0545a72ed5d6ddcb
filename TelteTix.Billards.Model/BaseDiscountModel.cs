/*
 * A named discount. Rate is nullable, so a discount may carry no rate at all.
 */
using System;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 高级会员折扣
    /// </summary>
    public class BaseDiscountModel
    {
        public Guid Gid { get; set; }
        public string Name { get; set; }
        public double? Rate { get; set; }
    }
}
