/*
 * Plain record of one returned-goods entry with no logic; CreatedOn is required and Number is a
 * plain int, while MerId may be null.
 */
using System;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 退货记录
    /// </summary>
    public class RefundGoodsRecordModel
    {
        public Guid RgrId { get; set; }
        public Guid OrId { get; set; }
        public Guid GoId { get; set; }
        public int? MerId { get; set; }
        public int Number { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
    }
}
