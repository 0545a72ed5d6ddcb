/*
 * Plain record with no logic; SwitchType is a bare int with no check that it is 1 or 2, and both
 * times are nullable.
 */
using System;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 转台/暂停记录（SwitchType 1 转台，2 暂停）
    /// </summary>
    public class SwitchRecordModel
    {
        public Guid Gid { get; set; }
        public Guid OrId { get; set; }
        public int SwitchType { get; set; }
        public string FromNo { get; set; }
        public string ToNo { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
    }
}
