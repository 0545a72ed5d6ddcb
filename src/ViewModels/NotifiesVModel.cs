/*
 * Shows the cached notifications that pass NotifiesBll.OnShowNotifiesCondition as a paged,
 * row-numbered list ordered by creation time, and lets the user cancel one through the business
 * layer. After a cancel, the pager's page action is started again on another thread, so the
 * current page is rebuilt from the cache. Three WPF value converters render a row: a table Gid
 * becomes the table's name, a notification becomes countdown or overtime text by its type, and a
 * numeric type id becomes a label.
 */
using System;
using System.Linq;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common.Cache;
using System.Collections.ObjectModel;
using TelteTix.Billards.Model;
using System.Globalization;
using System.Windows.Data;

namespace TelteTix.Billards.PC.ViewModels
{
    public class NotifiesVModel : SubViewModels.SubViewBaseVModel
    {
        private RelayCommand _cancelCmd;
        private ObservableCollection<NotifiesModel> _observNotifyList;
        private NotifiesBll _notifiesBll = new NotifiesBll();

        #region Methods

        /// <summary>
        /// Creates the pager on first use, sets Cache.IsRefreshNotifies and puts the pager back on
        /// the first page, index 0.
        /// </summary>
        public override void LoadData()
        {
            if (base.PagerVModel == null)
            {
                base.PagerVModel = new BaseMultiPagerVModel();
            }
            Cache.IsRefreshNotifies = true;
            this.PagerVModel.PageIndex = 0;
        }

        public override void GetDataByPage(int RowCount)
        {
            // The query over the in-memory list is run again by each Count and by the Skip/Take
            // below; the one total feeds both the pager's PageDataCount and the base paging call.
            var list = Cache.NotifyList.AsQueryable().Where(NotifiesBll.OnShowNotifiesCondition).OrderBy(n => n.CreatedOn);
            base.PagerVModel.PageDataCount = list.Count();
            RowCount = list.Count();
            base.GetDataByPage(RowCount);
            // Page slice example: with PageSize 10 and PageIndex 2, Skip(20).Take(10) gives rows
            // 21 to 30, and AddRowNumbers gets the same offset 20 so numbering continues across
            // pages; the last page may hold fewer rows.
            this.ObservNotifyList = new ObservableCollection<NotifiesModel>(list.Skip(base.PagerVModel.PageSize * base.PagerVModel.PageIndex).Take(base.PagerVModel.PageSize));
            this.AddRowNumbers(this.ObservNotifyList, base.PagerVModel.PageSize * base.PagerVModel.PageIndex);
        }

        #endregion

        #region Commands

        public RelayCommand CancelCmd
        {
            get
            {
                // Created once and cached; the command parameter must be the notification's Guid,
                // boxed, or the unboxing cast throws.
                return this._cancelCmd ?? (this._cancelCmd = new RelayCommand((obj) =>
                    {
                        var notifiesGid = (Guid)obj;
                        _notifiesBll.CancelNotify(notifiesGid);
                        // Runs the pager's page action again on a thread-pool thread through the
                        // delegate's BeginInvoke, so AcPageIndex must already be assigned.
                        PagerVModel.AcPageIndex.BeginInvoke(null, null, null);
                        return;
                    }));

            }
        } 
        #endregion

        #region Properties

        public ObservableCollection<NotifiesModel> ObservNotifyList
        {
            get { return this._observNotifyList; }
            set
            {
                this._observNotifyList = value;
                this.OnPropertyChanged("ObservNotifyList");
            }
        }

        #endregion

    }

    #region Converters

    public class NotifiesBtIdToTblNameConverter : IValueConverter
    {
        #region IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Guid gid = (Guid)value;

            // SingleOrDefault throws when two tables share the Gid; a table no longer in the list
            // shows no name.
            return Cache.BallTablesList.SingleOrDefault(b => b.Gid == gid)?.Name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    public class NotifiesContentConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var notify = (NotifiesModel)value;
            string content = "";
            // Whole minutes from now until NotifyTime, truncated toward zero by the int cast, with
            // a null NotifyTime giving 0: 90.7 minutes ahead gives 90, and 30.2 minutes past gives
            // -30.
            int min = (int)((notify.NotifyTime ?? CacheData.StampToDateTime()) - CacheData.StampToDateTime()).TotalMinutes;
            var ntype = (NotifyType)notify.TypeId;
            switch (ntype)
            {
                case NotifyType.定时:
                    // TimeLength is in minutes and is split into hours and minutes, with null as
                    // 0, so 125 gives 2 and 5; a min of 0 or more reports the time left, a
                    // negative one the overtime as a positive count.
                    content = min >= 0 ? string.Format("定时{0}小时{1}分钟，还有{2}分钟到时", (notify.TimeLength ?? 0) / 60, (notify.TimeLength ?? 0) % 60, min) :
                        string.Format("定时{0}小时{1}分钟，已超时{2}分钟", (notify.TimeLength ?? 0) / 60, (notify.TimeLength ?? 0) % 60, Math.Abs(min));
                    break;
                case NotifyType.预约:
                    content = min >= 0 ? string.Format("{0},预约还有{1}分钟到期", notify.PhoneNo, min ):
                           string.Format("{0},预约已超时{1}分钟", notify.PhoneNo, Math.Abs(min) );
                    break;
                default:
                    // Any other type shows the notification's own content text.
                    content = string.Format("{0}", notify.NotiContent);
                    break;
            }
            return content;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class NotifiesTypeIdToStringConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Matches on the text form of the value, so ids 0 to 8 map to labels and any other
            // value gives an empty string; a null value throws on ToString.
            var typeIdText = value.ToString();
            string result = string.Empty;
            switch (typeIdText)
            {
                case "0":
                    result = "定时";
                    break;
                case "1":
                    result = "预约";
                    break;
                case "2":
                    result = "开台";
                    break;
                case "3":
                    result = "收台";
                    break;
                case "4":
                    result = "酒水";
                    break;
                case "5":
                    result = "充值卡结算";
                    break;
                case "6":
                    result = "会员结算";
                    break;
                case "7":
                    result = "呼叫服务";
                    break;
                case "8":
                    result = "定时收台";
                    break;
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    #endregion
}
