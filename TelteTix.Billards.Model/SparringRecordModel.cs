/*
 * Plain record with no logic: StartTime always holds a value, while EndTime and MastRate are
 * nullable, so a record may lack an end time or a rate.
 */
using System;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 陪练记录
    /// </summary>
    public class SparringRecordModel
    {
        public Guid Gid { get; set; }
        public Guid OrId { get; set; }
        public Guid MastId { get; set; }
        public string MastName { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public double? MastRate { get; set; }
        public DateTime CreatedOn { get; set; }
        public int ShowPageIndex { get; set; }
    }
}
