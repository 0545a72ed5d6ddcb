/*
 * One takeaway charge, tied to an order through OrId. Its amount is a decimal, while
 * OrdersModel.BentoAmount is a double.
 */
using System;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 外卖记录
    /// </summary>
    public class BentoModel
    {
        public Guid BentoId { get; set; }
        public Guid OrId { get; set; }
        public decimal BentoAmount { get; set; }
        public int? TranNo { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? CreatedOn { get; set; }
    }
}
