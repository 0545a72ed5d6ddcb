/*
 * A sparring partner record. BtId and OrId are nullable, so a partner can exist with no table or
 * order link.
 */
using System;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 陪练（MastStatus 0 空闲，1 陪练中；Rate 每小时价格）
    /// </summary>
    public class BillardMastModel
    {
        public Guid MastId { get; set; }
        public string Name { get; set; }
        public double Rate { get; set; }
        public int? MerId { get; set; }
        public int MastStatus { get; set; }
        public Guid? BtId { get; set; }
        public Guid? OrId { get; set; }
        public string CreatedBy { get; set; }
    }
}
