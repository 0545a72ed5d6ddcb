/*
 * One watching-session row. EndTime is nullable, so a session can be held without an end.
 * TempTotalTime is a separate double and is not computed from StartTime and EndTime here.
 */
using System;

namespace TelteTix.Billards.Model.Extend
{
    /// <summary>
    /// 看台记录（WatchType true 全职陪看，false 兼职陪打）
    /// </summary>
    public class ExtendWatchBallRecordModel
    {
        public Guid Gid { get; set; }
        public Guid OrId { get; set; }
        public Guid BabyId { get; set; }
        public string BabyName { get; set; }
        public bool WatchType { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public double TempTotalTime { get; set; }
        public decimal WatchAmount { get; set; }
        public int ShowPageIndex { get; set; }
    }
}
