using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Reminders and notices (timers, package ends, reservations) and their spoken alerts.
    /// NotifyStatus 0 or 1 is an active reminder; other values are paused or handled.
    /// </summary>
    public class NotifiesBll
    {
        public static Expression<Func<NotifiesModel, bool>> OnShowNotifiesCondition { get; } =
            n => n.NotifyStatus == 0 || n.NotifyStatus == 1;

        public static Expression<Func<NotifiesModel, bool>> NotifiesOfClosedTableCondition { get; } =
            n => n.TypeId == 0 || n.TypeId == 12;

        public static Expression<Func<NotifiesModel, bool>> TimingCloseTableCondition { get; } =
            n => (n.TypeId == 0 || n.TypeId == 12)
                 && (n.NotifyStatus == 0 || n.NotifyStatus == 1)
                 && n.NotifyTime <= CacheData.StampToDateTime().AddSeconds(5);

        public bool FixedTbTime(NotifiesModel notify)
        {
            throw new NotImplementedException();
        }

        public NotifiesModel GetSingleNotify(Guid btId)
        {
            throw new NotImplementedException();
        }

        public NotifiesModel GetTimingNotifyByBtid(Guid btId)
        {
            throw new NotImplementedException();
        }

        public bool ChangeNotifyStatus(Guid gid, NotifyType action, double minutes)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Marks the notice handled (NotifyType.ChuLi), so it leaves the shown list; Cache.NotifyList is reloaded.
        /// </summary>
        public bool CancelNotify(Guid gid)
        {
            var notifies = DataStore.Table<NotifiesModel>();
            NotifiesModel notify = notifies.FindById(gid);
            if (notify == null)
            {
                return false;
            }
            notify.NotifyStatus = (int)NotifyType.ChuLi;
            notify.ModifiedBy = Cache.UserInfo?.UserName;
            notify.ModifiedOn = CacheData.StampToDateTime();
            bool result = notifies.Update(notify);
            Cache.IsRefreshNotifies = true;
            return result;
        }

        public bool DeleteNotifies(List<NotifiesModel> notifies)
        {
            throw new NotImplementedException();
        }

        public void SpeakAsync(List<NotifiesModel> notifies)
        {
            throw new NotImplementedException();
        }

        public void StopSpeakWhenFinish()
        {
            throw new NotImplementedException();
        }

        public void ResumePromptly()
        {
            throw new NotImplementedException();
        }
    }
}
