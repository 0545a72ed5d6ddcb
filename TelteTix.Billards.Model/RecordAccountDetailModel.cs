/*
 * Plain property bag for one accounting detail with no logic or checks; Amount and OweCash are
 * decimal, and TranNo and CreatedOn are nullable, so either may be unset.
 */
using System;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 记账明细（Gid 为被记账用户）
    /// </summary>
    public class RecordAccountDetailModel
    {
        public Guid RadId { get; set; }
        public Guid Gid { get; set; }
        public Guid ReaId { get; set; }
        public decimal Amount { get; set; }
        public decimal OweCash { get; set; }
        public int? TranNo { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? CreatedOn { get; set; }
    }
}
