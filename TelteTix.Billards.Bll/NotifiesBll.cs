using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Devices;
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
            n => n.TypeId == (int)NotifyType.定时 || n.TypeId == 12;

        public static Expression<Func<NotifiesModel, bool>> TimingCloseTableCondition { get; } =
            n => (n.TypeId == (int)NotifyType.定时 || n.TypeId == 12)
                 && (n.NotifyStatus == 0 || n.NotifyStatus == 1)
                 && n.NotifyTime <= CacheData.StampToDateTime().AddSeconds(5);

        /// <summary>
        /// Stores a timer or package reminder in place of the table's earlier ones, with no pause moved into it yet.
        /// </summary>
        public bool FixedTbTime(NotifiesModel notify)
        {
            DeleteNotifies(DataStore.Table<NotifiesModel>().Find(n => n.BtId == notify.BtId && (n.TypeId == (int)NotifyType.定时 || n.TypeId == 12)).ToList());
            notify.PauseMinutes = 0;
            DataStore.Table<NotifiesModel>().Insert(notify);
            Cache.IsRefreshNotifies = true;
            return true;
        }

        /// <summary>
        /// The table's timer or package reminder that is running or paused, or null.
        /// </summary>
        public NotifiesModel GetSingleNotify(Guid btId)
        {
            return DataStore.Table<NotifiesModel>().FindOne(n => n.BtId == btId && (n.TypeId == (int)NotifyType.定时 || n.TypeId == 12) && n.NotifyStatus <= 2);
        }

        /// <summary>
        /// The table's fixed timer (TypeId 0) that is running or paused, or null.
        /// </summary>
        public NotifiesModel GetTimingNotifyByBtid(Guid btId)
        {
            return DataStore.Table<NotifiesModel>().FindOne(n => n.BtId == btId && n.TypeId == (int)NotifyType.定时 && n.NotifyStatus <= 2);
        }

        /// <summary>
        /// 挂起台桌 pauses the reminder; 启动台桌 runs it again, due later by minutes (all pause time since it was
        /// set); ChuLi and NOTIFY_TIMING_TIME end it.
        /// </summary>
        public bool ChangeNotifyStatus(Guid gid, NotifyType action, double minutes)
        {
            NotifiesModel notify = DataStore.Table<NotifiesModel>().FindById(gid);
            if (notify == null)
            {
                return false;
            }
            switch (action)
            {
                case NotifyType.挂起台桌:
                    notify.NotifyStatus = 2;
                    break;
                case NotifyType.启动台桌:
                    notify.NotifyStatus = notify.TypeId == 12 ? 1 : 0;
                    notify.NotifyTime = notify.NotifyTime?.AddMinutes(minutes - notify.PauseMinutes);
                    notify.PauseMinutes = minutes;
                    break;
                default:
                    notify.NotifyStatus = 3;
                    break;
            }
            notify.ModifiedOn = CacheData.StampToDateTime();
            DataStore.Table<NotifiesModel>().Update(notify);
            Cache.IsRefreshNotifies = true;
            return true;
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
            if (notifies == null || notifies.Count == 0)
            {
                return true;
            }
            foreach (NotifiesModel notify in notifies)
            {
                DataStore.Table<NotifiesModel>().Delete(notify.Gid);
            }
            Cache.IsRefreshNotifies = true;
            return true;
        }

        /// <summary>
        /// Speaks each due reminder and each notice, with its table's name; stops between texts once
        /// StopSpeakWhenFinish was called.
        /// </summary>
        public void SpeakAsync(List<NotifiesModel> notifies)
        {
            DateTime now = CacheData.StampToDateTime();
            foreach (NotifiesModel notify in notifies.Where(n => n.NotifyTime == null || n.NotifyTime <= now))
            {
                if (_speechStopped)
                {
                    return;
                }
                BallTablesModel table = Cache.BallTablesList.FirstOrDefault(t => t.Gid == notify.BtId);
                string text = notify.TypeId == (int)NotifyType.定时 ? "定时时间到" : notify.TypeId == 12 ? "套餐时间到" : notify.NotiContent;
                Speech.Speak((table != null ? table.Name : "") + text);
            }
        }

        private static volatile bool _speechStopped;

        public void StopSpeakWhenFinish()
        {
            _speechStopped = true;
        }

        public void ResumePromptly()
        {
            _speechStopped = false;
            SpeakAsync(Cache.NotifyListOnShow);
        }
    }
}
