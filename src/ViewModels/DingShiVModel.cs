/*
 * Backs the page that sets or cancels a timed notification for a billiard table, counting the
 * minutes used. InitializeWin resets the page, computes used minutes with GetUsedTime, points the
 * shared one-minute timer at this instance and loads any stored timer in the background. Each tick
 * adds a minute to UsedTimeLength, whose setter refreshes TotalTimeLength and CountDownTime.
 * Timing validates the entered length, saves a notify record, calls the parent page's named
 * refresh method by reflection and navigates back. CancelTiming changes the record's status and
 * stops the timer.
 */
using System;
using System.Collections.Generic;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Model;
using TelteTix.Billards.TYControls;
using TelteTix.Billards.PC.ViewModels.SubViewModels;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TelteTix.Billards.Common.Cache;

namespace TelteTix.Billards.PC.ViewModels
{
    public class DingShiVModel : SubViewBaseVModel
    {
        #region 私有字段
        /// <summary>
        /// Static, so one timer is shared by every instance and is created only once for the
        /// process; its tick goes to the instance opened last (TickTarget).
        /// </summary>
        private static DispatcherTimer CountDownTimer;
        private static DingShiVModel TickTarget;
        private Bll.NotifiesBll _fixedTimeBll;
        private ProductBll _productBll = new ProductBll();
        private OrderCaculate _orCaculate = new OrderCaculate();
        private DiscountBll _disBll = new DiscountBll();
        private int _usedTimeLength;
        private int _TotalTimeLength;
        /// <summary>
        /// Minutes the current order ran before it moved to this table; GetUsedTime sets it, and
        /// the UsedTimeLength setter adds it to give TotalTimeLength.
        /// </summary>
        private int TotalSwitchTime;
        private string _timingLength;
        private int _countDownTime;
        private NotifiesModel _notifiesModel;
        private bool _isEdit;
        private bool _IsSwitch;
        
        /// <summary>
        /// Both come from the para dictionary in InitializeWin; after a successful save, Timing
        /// looks up the public method named methodName on parentVM and invokes it with the table
        /// and parentVM.
        /// </summary>
        private BaseVModel parentVM;
        private string methodName;
        #endregion

        /// <summary>
        /// Handler for the shared one-minute timer, reached through TickTarget; adding one to
        /// UsedTimeLength also refreshes TotalTimeLength and CountDownTime through the setter.
        /// </summary>
        public void timeCycle(object sender, EventArgs e)
        {
            UsedTimeLength = UsedTimeLength + 1;

        }

        #region 公共属性

        public NotifiesBll FixedTimeBll
        {
            get
            {
                return _fixedTimeBll ?? (_fixedTimeBll = new NotifiesBll());
            }
        }
        /// <summary>
        /// 已使用的时长
        /// </summary>
        public int UsedTimeLength { 
            get {
                    return _usedTimeLength;
                } 
             set
             {
                // Each write recomputes the derived values: 30 used minutes with TotalSwitchTime
                // 10 gives TotalTimeLength 40, and a TimingLength of "60" then gives CountDownTime
                // 20; an empty or non-numeric TimingLength gives 0.
                _usedTimeLength = value;
                TotalTimeLength = UsedTimeLength + TotalSwitchTime;
                if (!int.TryParse(TimingLength, out int timing))
                    CountDownTime = 0;
                else
                    CountDownTime = timing - TotalTimeLength;
                OnPropertyChanged("UsedTimeLength");

            }
        }

        /// <summary>
        /// 已使用的总时长
        /// </summary>
        public int TotalTimeLength
        {
            get
            {
                return _TotalTimeLength;
            }
            set
            {
                _TotalTimeLength = value;
                OnPropertyChanged("TotalTimeLength");

            }
        }
        /// <summary>
        /// 定时时长
        /// </summary>
        public string TimingLength { 
            get
            {
                return _timingLength;
            }
            set
            {
                _timingLength = value;
                OnPropertyChanged("TimingLength");

            }
        }
        /// <summary>
        /// 定时倒计时
        /// </summary>
        public int CountDownTime {
            get {

                // Negative stored values read as 0, so a 60-minute timer with 75 minutes used
                // stores -15 but shows 0.
                if (_countDownTime > 0)
                {
                    return _countDownTime;
                }

                return 0;
            }
            set
            {
                _countDownTime = value;
                OnPropertyChanged("CountDownTime");
            }
        }
        /// <summary>
        /// 定时信息
        /// </summary>
        private NotifiesModel NotifiedModel {
            get
            {
                // Created on first read when nothing is set; LoadDingShiData replaces it with the
                // table's stored record.
                return this._notifiesModel ?? (this._notifiesModel = new NotifiesModel());
            }
            set {
                _notifiesModel = value;
            }
        }
        /// <summary>
        /// 有修改定时 or 没有 切换状态变量
        /// </summary>
        public bool IsEdit {
            get
            {
                return _isEdit;
            }
            set
            {
                _isEdit = value;
                OnPropertyChanged("IsEdit");
            }
        }
        /// <summary>
        /// 如果当前球台是切换球台  则切换按钮不可点
        /// </summary>
        public bool IsSwitch
        {
            get
            {
                return _IsSwitch;
            }
            set
            {
                _IsSwitch = value;
                OnPropertyChanged("IsSwitch");
            }
        }

        public bool IsAdd
        {
            get
            {
                // IsAdd has no field of its own; it is stored through IsEdit, so the two always
                // read as opposites.
                return !IsEdit;
            }
            set
            {
                IsEdit = !value;
                OnPropertyChanged("IsAdd");
            }
        }

        #endregion

        #region 公共方法

        /// <summary>
        /// 视图刷新
        /// </summary>
        public void InitializeWin(BallTablesModel balltablemodel, RelayCommand BackCmd,object para)
        {
            // Returns early when base initialisation leaves no current table. Otherwise para must
            // be a Dictionary<string, object> holding "parentVM" and "refreshName"; a missing key
            // throws KeyNotFoundException and a wrong type throws InvalidCastException.
            base.InitializeData(balltablemodel, BackCmd);
            if (CurrentBallTableModel == null)  return;
            Dictionary<string, object> dicPara = (Dictionary<string, object>)para;
            parentVM = (BaseVModel)dicPara["parentVM"];
            methodName = (string)dicPara["refreshName"];
              IsEdit = false;                                         
             // A table counts as switched when it carries a non-empty LastSwitchId.
             IsSwitch = balltablemodel.LastSwitchId == Guid.Empty ? false : true;  
            TimingLength = string.Empty;                             //定时时长
            CountDownTime = 0;                                       //定时倒计时
            // 球台使用时长
            GetUsedTime();
            TickTarget = this;
            if (CountDownTimer == null)
            {
                CountDownTimer = new DispatcherTimer();
                CountDownTimer.Interval = new TimeSpan(0, 1, 0);                     // 设置器周期是一分钟
                CountDownTimer.Tick += (s, e) => TickTarget.timeCycle(s, e);            // 设置事件
                CountDownTimer.IsEnabled = true;                                // 使能使能一分钟定时器
            }
            LoadDingShiData();
            
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// Reads the table's stored timer through Action.BeginInvoke, so InitializeWin returns
        /// before the lookup ends. A record with an empty Gid means no timer, and the values reset
        /// by InitializeWin stay. Otherwise the length and countdown are filled in and the page
        /// switches to update mode. The shared timer is then started, unless the table is in
        /// standby.
        /// </summary>
        private void LoadDingShiData()
        {
            Action action = () =>
            {
                NotifiedModel = new NotifiesBll().GetSingleNotify(CurrentBallTableModel.Gid);      //获取定时信息
                if (NotifiedModel.Gid != Guid.Empty)
                {
                    TimingLength = NotifiedModel.TimeLength.ToString();            //定时时长
                    // A stored length of 90 minutes with 35 used gives a countdown of 55.
                    CountDownTime = Convert.ToInt32(TimingLength) - TotalTimeLength;//定时倒计时
                    IsAdd = false;                                     //  true添加  false更新

                    if (CurrentBallTableModel.Status == (byte)BallStatus.Standby)  // 修复下架之后定时仍会生效BUG
                      return;

                    CountDownTimer.Start();
                }
            };
            action.BeginInvoke(null, null);
        }

        /// <summary>
        /// Sets three minute counts from the server time. UsedTimeLength runs from table.StartTime,
        /// TotalTimeLength from the order's StartTime, and TotalSwitchTime is their difference. An
        /// order begun 100 minutes ago that moved here 40 minutes ago gives 40, 100 and 60. Both
        /// StartTime values must be set, since a null one throws on the (DateTime) cast. Math.Round
        /// with 0 digits rounds halves to even, so 40.5 becomes 40.
        /// </summary>
        private void GetUsedTime()
        {
            var table = CurrentBallTableModel;
            var currentOrderModel = table.OrderModelInfo;
            UsedTimeLength = 0;
                //本次收费消费时长
                if (table != null)
                {  //计算本次消费时长
                    UsedTimeLength = (int)Math.Round(_disBll.GetAllUsingTime(currentOrderModel.OrId, (DateTime)table.StartTime, CacheData.StampToDateTime()), 0);
                }
                //总消费时长（包含换台之前和之后）
                var totalUsingTime = _disBll.GetAllUsingTime(currentOrderModel.OrId, (DateTime)currentOrderModel.StartTime, CacheData.StampToDateTime());
                    TotalTimeLength = (int)Math.Round(totalUsingTime, 0);
                    //换台时长
                    TotalSwitchTime = (int)Math.Round(totalUsingTime - UsedTimeLength, 0);
        }

        #endregion
        #region 界面绑定属性
        /// <summary>
        /// 计时
        /// </summary>
        private RelayCommand _timingBtnCmd;
        public RelayCommand TimingBtnCmd
        {
            get
            {
                return _timingBtnCmd ?? (_timingBtnCmd = new RelayCommand(Timing));
            }
        }
        /// <summary>
        /// Runs only when the command passes a null parameter. The checks run in order: a table, a
        /// non-empty length, an integer length, and a length above the minutes already used; the
        /// first failure shows its message and stops.
        /// </summary>
        private void Timing(Object ErrorPara)
        {
            if (ErrorPara != null)
                return;
            if (CurrentBallTableModel == null)
            {
                Messages.ShowMessage("没有球台信息，无法进行定时！");
                return;
            }
            if (string.IsNullOrEmpty(TimingLength))
            {
                Messages.ShowMessage("请输入定时时长！");
                return;
            }
            if (!int.TryParse(TimingLength, out int TianXieTotalMins))
            {
                Messages.ShowMessage("定时时长须为整数！");
                return;
            }
            // With 40 minutes used, 40 is refused and 41 accepted.
            if (TotalTimeLength >= TianXieTotalMins)
            {
                Messages.ShowMessage("定时时间须大于已用时间");
                return;
            }
            DateTime serverTime = CacheData.StampToDateTime();
            NotifiedModel.TimeLength = TianXieTotalMins;
            // The notify time is when the page's countdown ends: now plus the length less the
            // minutes used (pauses left out).
            NotifiedModel.NotifyTime= serverTime.AddMinutes(TianXieTotalMins - TotalTimeLength);
            NotifiedModel.ModifiedBy = CacheData.UserInfo.UserName.ToString();
            NotifiedModel.ModifiedOn = serverTime;
            NotifiedModel.NotifyStatus = 0;
            NotifiedModel.TypeId = (int)NotifyType.定时;
            NotifiedModel.MerId = CurrentBallTableModel.MerId;
            NotifiedModel.BtId = CurrentBallTableModel.Gid;
            NotifiedModel.CreatedBy = CacheData.UserInfo.UserName.ToString();
            // A new Guid is assigned on every save, even when a stored timer was loaded.
            NotifiedModel.Gid = Guid.NewGuid();
            NotifiedModel.CreatedOn = serverTime;
               bool isSucced = FixedTimeBll.FixedTbTime(NotifiedModel);

            if (isSucced)
            {
                Messages.ShowMessage("定时成功！");
                CurrentBallTableModel.TimingTime = (int)NotifiedModel.TimeLength;
                CurrentBallTableModel.IsTiming = true;
                IsEdit = true;
                // parentVM must have exactly one public method named methodName that takes the
                // table and the parent view model; an unknown name makes GetMethod return null,
                // and the Invoke call then throws.
                MethodInfo methodInfo = parentVM.GetType().GetMethod(methodName);//调用父类的刷新方法
                methodInfo.Invoke(parentVM, new object[] { CurrentBallTableModel,parentVM});//更新依赖属性。

                Bll.Cache.IsRefreshNotifies = true;
                NavBackCmd.Execute(null);
            }
            else
            {
                Messages.ShowMessage("定时失败！请重试！");
            }
        }
        /// <summary>
        /// 取消定时窗口
        /// </summary>
        private RelayCommand _cancelTimingCmd;
        public RelayCommand CancelTimingCmd
        {
            get
            {
                return _cancelTimingCmd ?? (_cancelTimingCmd = new RelayCommand(CancelTiming));
            }
        }
        /// <summary>
        /// Asks for confirmation, then changes the stored record's status. Only on success does it
        /// return to add mode, clear the length, reset the table's timing fields and stop the
        /// timer; a failed change shows nothing.
        /// </summary>
        private void CancelTiming()
        {
            if (Messages.ShowMessageDialog("确定要取消该定时？")&&NotifiedModel!= null)
            {
                bool isCancelled = FixedTimeBll.ChangeNotifyStatus(NotifiedModel.Gid, NotifyType.ChuLi, 0);
                if (isCancelled)
                {
                    IsAdd = true;
                    TimingLength = null;
                    CurrentBallTableModel.TimingTime = 0;
                    CurrentBallTableModel.IsTiming = false;
                    // Stops the shared timer; LoadDingShiData starts it again for a table with
                    // a timer.
                    CountDownTimer.IsEnabled = false;//取消一分钟定时器
                    Messages.ShowMessage("取消定时成功!");
                }     

            }

               
        }
        #endregion


    }
}
