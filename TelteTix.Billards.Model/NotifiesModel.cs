/*
 * One reminder row for a table. TypeId and NotifyStatus are plain ints, so values outside the
 * NotifyType and status codes are not rejected here. PauseMinutes is a double, so fractional
 * pauses carry over: a reminder due at 10:00 and paused 7.5 minutes holds NotifyTime 10:07:30 and
 * PauseMinutes 7.5.
 */
using System;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 提醒（定时、预约、套餐到时等）；NotifyStatus 0、1 生效，2 暂停，3 已处理；PauseMinutes 为已顺延进 NotifyTime 的暂停分钟
    /// </summary>
    public class NotifiesModel
    {
        public Guid Gid { get; set; }
        public Guid BtId { get; set; }
        public int? MerId { get; set; }
        public int TypeId { get; set; }
        public int NotifyStatus { get; set; }
        public int? TimeLength { get; set; }
        public DateTime? NotifyTime { get; set; }
        public string NotiContent { get; set; }
        public string PhoneNo { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? CreatedOn { get; set; }
        public string ModifiedBy { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public double PauseMinutes { get; set; }
        public int ShowPageIndex { get; set; }
    }
}
