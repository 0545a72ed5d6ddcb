/*
 * Plain record with no logic; TotalTime is an int stored apart from StartTime and EndTime, and
 * nothing here derives it from them or checks that they agree.
 */
using System;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 刻钟记录
    /// </summary>
    public class WaveClockModel
    {
        public Guid Gid { get; set; }
        public Guid OrId { get; set; }
        public int? MerId { get; set; }
        public string CusName { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public int TotalTime { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime ModifiedOn { get; set; }
        public int ShowPageIndex { get; set; }
    }
}
