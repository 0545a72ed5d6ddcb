/*
 * One stock-movement row for listing. It does not derive from ModelBase, so edits raise no change
 * notifications. CreatedOn is non-nullable, so an unset value reads as DateTime.MinValue.
 */
using System;

namespace TelteTix.Billards.Model.Extend
{
    /// <summary>
    /// 出入库记录（HandleType true 出库，false 入库）
    /// </summary>
    public class ExtendWarehousingRecordModel
    {
        public Guid Gid { get; set; }
        public string No { get; set; }
        public string Name { get; set; }
        public string ShortCode { get; set; }
        public bool HandleType { get; set; }
        public int Number { get; set; }
        public string Remark { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
    }
}
