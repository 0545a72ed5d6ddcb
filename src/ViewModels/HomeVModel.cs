/*
 * Drives the home screen of a billiards-table front desk. It exposes the table list, the selected
 * table's cost summary and a visibility value per button, and turns button commands into open,
 * close, settle, switch, suspend, light and print calls on the business layer. Selecting a table
 * through SetCurrentModel is the hub: it marks the selection, recomputes button visibility from
 * the table status, and starts a background cost calculation that only writes its result if that
 * table is still the latest selection. LoadData must run first: it starts a 60-second refresh,
 * registers CommandBll callbacks that reuse this view model, and loads the list in the background.
 * A thread-pool timer polls reminders every 2 seconds, switching the spoken alert on or off and
 * closing tables whose timing reminders match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelteTix.Billards.Model;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common.Cache;
using System.Windows;
using TelteTix.Billards.TYControls;
using TelteTix.Billards.Common.Util;
using System.Collections.ObjectModel;
using TelteTix.Billards.Common;
using System.Threading;
using System.Windows.Threading;
using System.Collections;

namespace TelteTix.Billards.PC.ViewModels
{
    /// <summary>
    /// Home view model. The selected table lives in the static MainWindowVModel.CurrentModel and
    /// the table data in the shared Cache, so every instance and every background thread here reads
    /// and writes the same selection.
    /// </summary>
    public class HomeVModel : BaseVModel
    {
        #region 功能函数
        /// <summary>
        /// Static id of the table most recently passed to SetCurrentModel. LoadCostPresent compares
        /// its table against it, so a calculation begun for an earlier selection writes nothing.
        /// Being static, it is shared by all instances.
        /// </summary>
        private static Guid RefreshBall = Guid.Empty;
        /// <summary>
        /// Created once and started with BeginInvoke, so InitData runs off the calling thread. No
        /// completion callback is given, which is why InitData catches and logs its own exceptions.
        /// </summary>
        private Action<HomeVModel> ac_LoadData;
        /// <summary>
        /// 刷新提醒
        /// </summary>
        private Timer _refreshnotifiesTimer;
        /// <summary>
        /// Created the first time the alert turns on in RefreshNotifies and kept afterwards. Later
        /// alerts call ResumePromptly on the existing speech instead of creating another timer.
        /// </summary>
        private Timer _speakTimer;
        /// <summary>
        /// Business-layer helpers, one set per view model instance. OrderCaculate produces the
        /// order amounts used both for the cost summary and for temporary printing.
        /// </summary>
        private OrderCaculate _orCaculate = new OrderCaculate();
        private FrontBll _frontBll = new FrontBll();
        private ComboBll _comboBll = new ComboBll();
        private CommandBll _cmdBll = new CommandBll();
        private ProductBll _productBll = new ProductBll();
        private NotifiesBll _notifiesBll = new NotifiesBll();

        private PrintBll _printBll = new PrintBll();
        /// <summary>
        /// The same instance is handed to LoadCostPresent and filled in place on a worker thread.
        /// If it is replaced while a calculation runs, that result lands in the old instance.
        /// </summary>
        private CostPresentModel _CostPrtModel = new CostPresentModel();
        public CostPresentModel CostPrtModel
        {
            get { return _CostPrtModel; }
            set
            {
                _CostPrtModel = value;
                OnPropertyChanged("CostPrtModel");
            }
        }
        /// <summary>
        /// Serializes LoadCostPresent and the order lookup in TemporaryPrint. LoadCostPresent waits
        /// for it with no limit, while TemporaryPrint gives up after 2 seconds.
        /// </summary>
        private readonly object refreshShowLock = new object();
        /// <summary>
        /// Taken with TryEnter in SyncSpeak, so a speak request that overlaps a running one returns
        /// at once instead of queuing.
        /// </summary>
        private object _speakObj = new object();

        /// <summary>
        /// Rebuilt as a new collection from Cache.BallTablesList in InitData and in the refresh
        /// callback. The collection holds references to the cached table objects, so IsSelected
        /// changes made in SetCurrentModel also appear on the cached models.
        /// </summary>
        private ObservableCollection<BallTablesModel> _listShowBallItem;
        public ObservableCollection<BallTablesModel> ListShowBallItem
        {
            get { return _listShowBallItem; }
            set
            {
                _listShowBallItem = value;
                OnPropertyChanged("ListShowBallItem");
            }
        }
        /// <summary>
        /// Visibility per button id. Only keys added here are walked by HomeAuthority, so a button
        /// id missing from this list can never be made visible.
        /// </summary>
        private TupleDictionary<string, Visibility> _BtnAuList;
        public TupleDictionary<string, Visibility> BtnAuList
        {
            get
            {
                // Filled on first read with every key Hidden. HomeAuthority then shows the keys
                // allowed for the selected table.
                if (_BtnAuList == null)
                {
                    _BtnAuList = new TupleDictionary<string, Visibility>();
                    _BtnAuList.Add("H001002", Visibility.Hidden);
                    _BtnAuList.Add("H001003", Visibility.Hidden);
                    _BtnAuList.Add("H001004", Visibility.Hidden);
                    _BtnAuList.Add("H001005", Visibility.Hidden);
                    _BtnAuList.Add("H001007", Visibility.Hidden);
                    _BtnAuList.Add("H001008", Visibility.Hidden);
                    _BtnAuList.Add("H001009", Visibility.Hidden);
                    _BtnAuList.Add("H001010", Visibility.Hidden);
                    _BtnAuList.Add("H001011", Visibility.Hidden);
                    _BtnAuList.Add("H001012", Visibility.Hidden);
                    _BtnAuList.Add("H001013", Visibility.Hidden);
                    _BtnAuList.Add("H001014", Visibility.Hidden);
                    _BtnAuList.Add("H001015", Visibility.Hidden);
                    _BtnAuList.Add("H001016", Visibility.Hidden);
                    _BtnAuList.Add("H001017", Visibility.Hidden);
                    _BtnAuList.Add("H001018", Visibility.Hidden);
                    _BtnAuList.Add("H001019", Visibility.Hidden);
                }
                return _BtnAuList;
            }
            set { _BtnAuList = value; }
        }

        /// <summary>
        /// Built on first use. The command parameter must be a BallTablesModel, because OnMouseDown
        /// casts it directly.
        /// </summary>
        private RelayCommand _MouseDownCommand;
        public RelayCommand MouseDownCommand
        {
            get
            {
                return _MouseDownCommand ?? (_MouseDownCommand = new RelayCommand(OnMouseDown));
            }
        }
        /// <summary>
        /// Navigation command passed in by LoadData. It stays null until LoadData runs, and every
        /// move to another screen goes through it.
        /// </summary>
        private RelayCommand _NavCommand;
        private RelayCommand _ButtonNavCommand;
        /// <summary>
        /// The command parameter must be a List&lt;object&gt; whose first item is the button id
        /// string. SwitchTable forwards its own parameter here, so it must use the same format.
        /// </summary>
        public RelayCommand ButtonNavCommand
        {
            get
            {
                return _ButtonNavCommand ?? (_ButtonNavCommand = new RelayCommand(DealButtonNav));
            }
        }
        /// <summary>
        /// Written by PrepareComboOpenTable and read right afterwards by ComboOpenTable for the
        /// combo length. The two must run in that order on the same instance.
        /// </summary>
        private ComboModel combomodel;
        private RelayCommand _switchTable;
        /// <summary>
        /// Static lock taken with TryEnter in RefreshNotifies. Only one refresh runs at a time
        /// across all instances, and timer ticks that overlap it are skipped, not queued.
        /// </summary>
        private static object _objFreshtb = new object();
        /// <summary>
        /// Set to true while RefreshNotifies or DealWithNotifies runs and reset in their finally
        /// blocks. RefreshNotifies returns early while it is true.
        /// </summary>
        private static volatile bool _isNotifiesLock = false;
        /// <summary>
        /// Static lock taken with TryEnter, so only one DealWithNotifies runs at a time.
        /// </summary>
        private static object _dealWithNotifiesLock = new object();
        #endregion
        /// <summary>
        /// 添加功能方法
        /// </summary>
        private void InitAppFunc()
        {
            //打开球台
            if (CommandBll.OpenTableFunc == null)
                CommandBll.OpenTableFunc = (ballTableGid, mobile, uid) =>
                {
                    // Open request from CommandBll. It selects the table with the given id in the
                    // cached list, or null if there is none, and opens it as 时租开台. A uid above 0
                    // makes OpenTable skip both its confirmation dialog and its success message.
                    MainWindowVModel.CurrentModel = Cache.BallTablesList.Where(u => u.Gid == ballTableGid).FirstOrDefault();
                    return OpenTable(OpenTableTypeTemp.时租开台, mobile, uid);
                };

            //关闭球台
            if (CommandBll.CloseTableFunc == null)
                CommandBll.CloseTableFunc = (orid, ballTableGid, app, closePhone) =>
                {
                    // Close request from CommandBll. It returns 1 when CloseBall succeeds and 0
                    // otherwise; an unknown id gives a null table, whose dereference inside
                    // CloseBall's try block is caught and yields 0. The app and phone values are
                    // passed on to CollectTable as the terminal type and the closing phone.
                    MainWindowVModel.CurrentModel = Cache.BallTablesList.Where(u => u.Gid == ballTableGid).FirstOrDefault();
                    if (!this.CloseBall(MainWindowVModel.CurrentModel, app, closePhone))
                        return 0;
                    else
                        return 1;
                };

            //球台状态刷新
            if (CommandBll.RefreshTableAction == null)
                CommandBll.RefreshTableAction = (ballModel) =>
                {
                    // A null model is ignored. Otherwise the cache is flagged for refresh, the
                    // displayed list is rebuilt from the cache, and the given table is reselected.
                    if (ballModel != null)
                    {
                        Cache.IsRefreshBallTables = true;
                        ListShowBallItem = new ObservableCollection<BallTablesModel>(Cache.BallTablesList);
                        SetCurrentModel(ballModel, this);
                    }
                };
            // Reminders are polled every 2 seconds, starting after 1 second, on a thread-pool
            // timer; a later load replaces the earlier one.
            _refreshnotifiesTimer?.Dispose();
            // The timer is kept in a field so it stays referenced and so the next call can dispose
            // of it.
            _refreshnotifiesTimer = new Timer((callback) =>
            {
                RefreshNotifies();
            }, null, 1000, 2000);
        }
        private void InitDispatcher()
        {
            // Static dispatcher timer created once and bound to the dispatcher of the thread that
            // first gets here. Every 60 seconds it reselects the current table, so the elapsed
            // time and cost are recalculated. Its closure captures the first instance that created
            // it.
            if (MainWindowVModel.DisRefreshCost == null)
            {
                MainWindowVModel.DisRefreshCost = new DispatcherTimer(TimeSpan.FromSeconds(60), DispatcherPriority.Normal, (o, e) =>
                {
                    SetCurrentModel(MainWindowVModel.CurrentModel, this);
                }, Dispatcher.CurrentDispatcher);
            }
            // Later loads leave a running timer alone and only restart one that has been stopped.
            if (!MainWindowVModel.DisRefreshCost.IsEnabled)
                MainWindowVModel.DisRefreshCost.Start();
        }
        /// <summary>
        /// Call order matters: the refresh timer, the CommandBll callbacks and the reminder timer
        /// are set up first, then the navigation command is stored, then the list loads in the
        /// background. Buttons that navigate need _NavCommand to be set.
        /// </summary>
        public void LoadData(RelayCommand navCommand)
        {
            InitDispatcher();
            InitAppFunc();
            _NavCommand = navCommand;
            if (ac_LoadData == null)
            {
                ac_LoadData = new Action<HomeVModel>(InitData);
            }
            // Runs InitData with this instance on a thread-pool thread. LoadData returns before
            // the list has been filled.
            ac_LoadData.BeginInvoke(this, null, null);
        }
        void InitData(object call)
        {
            try
            {
                HomeVModel vModelItem = call as HomeVModel;
                // Runs on the background thread. An empty cache leaves an empty list with nothing
                // selected.
                vModelItem.ListShowBallItem = new ObservableCollection<BallTablesModel>(Cache.BallTablesList);//作为观察者
                if (Cache.BallTablesList.Count == 0)
                {
                    return;
                }
                // Keeps the earlier selection when one exists, for example after a reload that
                // follows a failed open, and otherwise picks the first table.
                BallTablesModel _currentModel = MainWindowVModel.CurrentModel ?? vModelItem.ListShowBallItem.First();
                SetCurrentModel(_currentModel, vModelItem);
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("HomeVModel-->InitData", ex);
            }
        }
        /// <summary>
        /// Clears IsSelected on every listed table and sets it on the one whose Gid matches.
        /// CurrentModel changes only when the model is found in vmodel's list. Then the status is
        /// copied, button visibility is recomputed, and the cost summary is recalculated
        /// asynchronously. A null model does nothing.
        /// </summary>
        public void SetCurrentModel(BallTablesModel model, HomeVModel vmodel)
        {
            if (model == null)
                return;
            Guid ballgid = model.Gid;
            foreach (BallTablesModel ball_Model in vmodel.ListShowBallItem)
            {
                ball_Model.IsSelected = false;
                if (ballgid == ball_Model.Gid)
                {
                    ball_Model.IsSelected = true;
                    MainWindowVModel.CurrentModel = model;
                }
            }
            // The status comes from the model argument, but HomeAuthority and the cost calculation
            // below work on MainWindowVModel.CurrentModel.
            vmodel.CostPrtModel.Status = model.Status;
            HomeAuthority(model.Status.ToString());
            BallTablesModel currentBall = MainWindowVModel.CurrentModel;
            // Recorded before the asynchronous call, so only the calculation for this latest
            // selection goes on to write the summary.
            RefreshBall = currentBall.Gid;
            new Action<BallTablesModel, CostPresentModel>(LoadCostPresent).BeginInvoke(currentBall, CostPrtModel, null, null);
        }
        private void LoadCostPresent(BallTablesModel ball_Model, CostPresentModel costprt)
        {
            // Held for the whole calculation. Example: a click on A and then quickly on B starts
            // two calls. If B is recorded before A's call gets the lock, A returns without
            // writing; if A is already past the check, it finishes and B then overwrites its
            // result.
            Monitor.Enter(refreshShowLock);

            try
            {
                if (ball_Model.Gid != RefreshBall)
                    return;
                // Tables at STATUS_FREE or at status 4 have no order to price, so they show only
                // their name.
                if (ball_Model.Status != (byte)TableStatus.STATUS_FREE && ball_Model.Status != 4)
                {
                    // If no order is found, the summary is cleared instead of keeping the previous
                    // table's values.
                    ExtendOrdersModel _orderExtInfo = (ExtendOrdersModel)_productBll.GetOrderInfo(ball_Model.OrderModelInfo.OrId);
                    if (_orderExtInfo == null)
                    {
                        ClearPrtInfo(costprt, ball_Model.Name);
                        return;
                    }
                    // The order is priced up to the current time taken from CacheData, because the
                    // same EndTime is used as the end point of the elapsed time in SetPrtInfo.
                    DateTime cacheTime = CacheData.StampToDateTime();
                    _orderExtInfo.EndTime = cacheTime;

                    var accModel = _orCaculate.GetOrderAccount(_orderExtInfo, 1);

                    SetPrtInfo(costprt, accModel, _orderExtInfo, ball_Model);
                }
                else
                {
                    ClearPrtInfo(costprt, ball_Model.Name);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("HomeVModel->AsyncLoadCostPresent", ex);
            }
            finally
            {
                Monitor.Exit(refreshShowLock);
            }
        }
        private void SetPrtInfo(CostPresentModel costPrtModel, BallAccountModel accModel, ExtendOrdersModel _orderExtInfo, BallTablesModel ballModel)
        {

            // Minutes from the table's StartTime to the order's EndTime, or 0 when the table has
            // no start time.
            double totalTimes = ballModel.StartTime.HasValue ? (_orderExtInfo.EndTime.Value - ballModel.StartTime.Value).TotalMinutes : 0;
            // Example: a table started at 10:00 and now at 11:30 gives 90 minutes. A SwitchType 2
            // record from 10:20 to 10:35 and one from 11:20 with no EndTime, which therefore
            // counts to 11:30, subtract 15 and 10, leaving 65. Records that began before the
            // table's StartTime are not subtracted.
            if (_orderExtInfo.StartTime != null && _orderExtInfo.SwitchRecordList.Count() > 0)
            {
                IEnumerable<TimeSpan> pauseSpans = _orderExtInfo.SwitchRecordList.Where(x => x.SwitchType == 2 && x.StartTime != null && x.StartTime >= ballModel.StartTime).
                Select<SwitchRecordModel, TimeSpan>(y => (y.EndTime != null ? y.EndTime : _orderExtInfo.EndTime).Value - y.StartTime.Value);
                pauseSpans.ToList().ForEach(x => totalTimes -= x.TotalMinutes);
            }
            if (_orderExtInfo != null && _orderExtInfo.SwitchRecordList.Where(x => x.SwitchType == 1).Count() > 0)
            {
                // The switch path starts with the first switch record's FromNo, followed by each
                // non-empty ToNo in list order. For example, A then B then C shows as "A->B->C".
                List<SwitchRecordModel> switchList = _orderExtInfo.SwitchRecordList.ToList();
                List<string> namelist = switchList.Where(y => y.SwitchType == 1 && !string.IsNullOrEmpty(y.ToNo)).Select(x => x.ToNo).ToList();
                // First cannot fail here, because the condition above guarantees that at least one
                // SwitchType 1 record exists.
                namelist.Insert(0, switchList.First(x => x.SwitchType == 1).FromNo);
                costPrtModel.SwitchHistory = string.Join("->", namelist);
            }
            else
            {
                costPrtModel.SwitchHistory = null;
            }
            // TimingTime is treated as minutes. An empty formatted value or "0小时0分" is stored as
            // null, so the field holds a value only when a timing is set.
            costPrtModel.IsTiming = ballModel.IsTiming;
            string timing = Plug.TimeSpanFullFormat(new TimeSpan(0, ballModel.TimingTime, 0));
            if (string.IsNullOrEmpty(timing) || timing == "0小时0分")
                timing = null;
            costPrtModel.TimingTime = timing;
            // Convert.ToInt32 rounds to the nearest integer with ties to even, so 65.5 becomes 66
            // and 64.5 becomes 64.
            int _totalMinutes = Convert.ToInt32(totalTimes);
            // The sum of the MasterAmmount, StandAmount and BentoAmount parts is added to both
            // cost lines. For example, Account 50 with parts summing to 20 gives DoubleFormat(70)
            // followed by 元. MasterAmmount must have a value, since .Value is read directly.
            double paidAmount = accModel.MasterAmmount.Value + accModel.StandAmount + accModel.BentoAmount;
            costPrtModel.NormalCost = Plug.DoubleFormat(accModel.Account + paidAmount) + "元";
            // The second line adds paidTeRmb instead of Account, followed by the paidTeBi count as
            // 现金券.
            costPrtModel.TSHCost = Plug.DoubleFormat(accModel.paidTeRmb + paidAmount) + "元+" + accModel.paidTeBi + "现金券";
            // A null Buy counts as 0, and a formatted "0元" is stored as null.
            string shangpin = Plug.DoubleFormat(accModel.Buy ?? 0) + "元";
            if (shangpin == "0元")
                shangpin = null;
            costPrtModel.ShangPin = shangpin;
            costPrtModel.TotalTimeStr = Plug.TimeSpanFullFormat(new TimeSpan(0, _totalMinutes, 0));
            // A missing order StartTime falls back to the default DateTime and shows as "00:00".
            costPrtModel.StartTimeStr = _orderExtInfo.StartTime.GetValueOrDefault().ToString("HH:mm");
            costPrtModel.BallTableName = _orderExtInfo.TableName;
        }

        /// <summary>
        /// Keeps the table name and nulls every display string. IsTiming and Status are left
        /// unchanged.
        /// </summary>
        private void ClearPrtInfo(CostPresentModel costPrtModel, string tablename)
        {
            costPrtModel.BallTableName = tablename;
            costPrtModel.NormalCost = null;
            costPrtModel.TSHCost = null;
            costPrtModel.TimingTime = null;
            costPrtModel.ShangPin = null;
            costPrtModel.TotalTimeStr = null;
            costPrtModel.StartTimeStr = null;
            costPrtModel.SwitchHistory = null;
        }
        private void DealButtonNav(object para)
        {
            // The parameter must be a List<object> with the button id first. Any other type makes
            // paraList null, and the indexer below throws with nothing here to catch it.
            List<object> paraList = para as List<object>;

            string _navId = (string)paraList[0];

            // Captured before the action, so the reselection after the switch refreshes the same
            // table and its buttons.
            BallTablesModel currentBallModel = MainWindowVModel.CurrentModel;
            // Cases that break fall through to the reselection at the end. Settlement, switching
            // and the default navigation return at once and do no reselection here.
            switch (_navId)
            {
                case "H001002":
                    OpenTable(OpenTableTypeTemp.时租开台);
                    break;
                case "H001003":
                    OpenTable(OpenTableTypeTemp.练球开台);
                    break;
                case "H001004":
                    ComboOpenTable();
                    break;
                case "H001005":
                    DealTempLight();
                    break;
                case "H001007":
                    DealCloseBall();
                    break;
                case "H001010":
                    DealJieSuan(_navId);
                    return;
                case "H001016":
                    TemporaryPrint();
                    break;
                case "H001017":
                // Both ids call the same handler; DealWithSuspend decides from the table status
                // whether to suspend or to resume.
                case "H001019":
                    DealWithSuspend();
                    break;
                case "H001008":
                    SwitchBall(_navId);
                    return;
                default:
                    {
                        // Any other button id opens its own screen. It receives the id, the
                        // selected table, this view model and the name of the method to use for a
                        // refresh.
                        _NavCommand.Execute(new Dictionary<string, object>()
                        {
                            {"navid",_navId},
                            {"currentball",MainWindowVModel.CurrentModel},
                            {"parentVM",this},
                            {"refreshName","SetCurrentModel"}
                        });
                        return;
                    }
            }
            SetCurrentModel(currentBallModel, this);
        }
        private void ComboOpenTable()
        {
            if (MainWindowVModel.CurrentModel == null)
            {
                Messages.ShowMessage("请选择一个球台进行操作！");
                return;
            }
            // The && stops at a failed lookup, so no table is opened without a combo definition.
            // The reminder is only created when OpenTable returns a non-empty order id.
            if (PrepareComboOpenTable() && OpenTable(OpenTableTypeTemp.套餐开台) != Guid.Empty)
            {
                #region 设置套餐到时提醒
                DateTime currenttime = CacheData.StampToDateTime();
                // Example: a combo with TotalHours 2.5 gives 150 minutes, so TimeLength is 150 and
                // NotifyTime is now plus 150 minutes. DealWithNotifies later acts on this reminder
                // because its NotiContent is not null.
                double comboMinutes = combomodel.TotalHours * 60;
                NotifiesModel comboNotify = new NotifiesModel()
                {
                    Gid = Guid.NewGuid(),
                    MerId = MainWindowVModel.CurrentModel.MerId,
                    BtId = MainWindowVModel.CurrentModel.Gid,
                    TimeLength = (int)comboMinutes,
                    NotifyTime = currenttime.AddMinutes(comboMinutes),
                    NotifyStatus = 1,
                    CreatedBy = CacheData.UserInfo.UserName.ToString(),
                    ModifiedBy = CacheData.UserInfo.UserName.ToString(),
                    CreatedOn = currenttime,
                    ModifiedOn = currenttime,
                    NotiContent = "套餐开台定时",
                    TypeId = 12
                };
                _notifiesBll.FixedTbTime(comboNotify);
                #endregion
                // Flags the goods cache for reload after the combo open.
                Cache.IsRefreshGoods = true;
            }
        }
        public bool PrepareComboOpenTable()
        {
            try
            {
                // The combo is looked up by the table's type id (BatId). Any exception, including
                // one raised when no table is selected, is logged and returns false.
                combomodel = _comboBll.GetComboModel(MainWindowVModel.CurrentModel.BatId);
                if (combomodel == null)
                {
                    Messages.ShowMessage("该球台的套餐类型不存在，请先设置套餐类型！");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("HomeVModel->PrepareComboOpen", ex);
                return false;
            }
        }
        private void SwitchBall(string navid)
        {
            BallTablesModel currentBall = MainWindowVModel.CurrentModel;
            if (currentBall == null)
            {
                Messages.ShowMessage("请选择一个球台进行操作");
                return;
            }
            // Both values are filled by VerifyLeisure. freeTables is a deferred LINQ query over
            // the cache, so it is evaluated again each time the switch screen enumerates it.
            IEnumerable<BallTablesModel> freeTables = null;
            string message = string.Empty;
            if (!VerifyLeisure(currentBall, ref message, ref freeTables))
            {
                Messages.ShowMessage(message);
                return;
            }
            // The switch screen receives the candidate tables and uses SetCurrentModel as its
            // refresh name.
            _NavCommand.Execute(new Dictionary<string, object>()
            {
                {"navid",navid},
                {"currentball",currentBall},
                {"balltables",freeTables},
                {"parentVM",this},
                {"refreshName","SetCurrentModel"}
            });
        }

        /// <summary>
        /// 验证空闲台是否存在
        /// </summary>
        /// <param name="ballModel"></param>
        /// <param name="errorMessage"></param>
        /// <param name="freeTables"></param>
        /// <returns></returns>
        private bool VerifyLeisure(BallTablesModel ballModel, ref string errorMessage, ref IEnumerable<BallTablesModel> freeTables)
        {
            OrdersModel orderModel = ballModel.OrderModelInfo;
            if (orderModel != null)
            {
                // Candidates depend on how the table was opened. 时租开台 and unlisted types accept
                // any free table. 套餐开台 needs the same BatId with IsAllowCombo, and 练球开台 needs the
                // same BatId with IsAllowPractice.
                switch ((OpenTableTypeTemp)orderModel.OpenTableType)
                {
                    case OpenTableTypeTemp.时租开台:
                        freeTables = Cache.BallTablesList.Where(b => b.Status == (byte)TableStatus.STATUS_FREE);
                        errorMessage = "已无空闲球台，无法进行转台操作！";
                        break;
                    case OpenTableTypeTemp.套餐开台:
                        freeTables = Cache.BallTablesList.Where(b => b.BatId == ballModel.BatId && b.IsAllowCombo && b.Status == (byte)TableStatus.STATUS_FREE);
                        errorMessage = "已无同套餐类型的空闲球台，无法进行转台操作！";
                        break;
                    case OpenTableTypeTemp.练球开台:
                        freeTables = Cache.BallTablesList.Where(b => b.BatId == ballModel.BatId && b.IsAllowPractice && b.Status == (byte)TableStatus.STATUS_FREE);
                        errorMessage = "已无同练球类型的空闲球台，无法进行转台操作！";
                        break;
                    default:
                        freeTables = Cache.BallTablesList.Where(b => b.Status == (byte)TableStatus.STATUS_FREE);
                        errorMessage = "已无空闲球台，无法进行转台操作！";
                        break;
                }
            }
            else
                errorMessage = "请选择一个球台进行操作！";
            // freeTables is filled only when the table has an order.
            if (freeTables != null && freeTables.Count() > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        //对台位结算
        private void DealJieSuan(string navid)
        {
            BallTablesModel currentBall = MainWindowVModel.CurrentModel;
            if (currentBall == null)
            {
                Messages.ShowMessage("请选择一个球台进行操作");
                return;
            }
            // Tables with IsWaveClock must be settled on another screen, so nothing is closed
            // here.
            if (currentBall.IsWaveClock)
            {
                Messages.ShowMessage("请到刻钟界面结算");
                return;
            }
            if (!Messages.ShowMessageDialog("您确定要收台结算吗？"))
            {
                return;
            }
            // A deep copy made by a JSON round-trip before closing. CloseBall clears
            // OrderModelInfo on the live table, and the copy still carries the order id needed for
            // the check and for the settlement screen.
            BallTablesModel ballmodel = JsonHelper.JsonDe<BallTablesModel>(JsonHelper.JsonSe(currentBall));

            if (CloseBall(currentBall))
            {
                // The table is already closed at this point. When the order cannot be verified,
                // only a message is shown and the settlement screen is not opened.
                bool isCanVerification = new FrontBll().IsOrderVeriable(ballmodel.OrderModelInfo.OrId);

                if (!isCanVerification)
                {
                    Messages.ShowMessage("球台未产生费用，无须结算");
                    return;
                }
                _NavCommand.Execute(new Dictionary<string, object>()
                {
                    {"navid",navid},
                    {"currentball",ballmodel}
                });
            }
            else
            {
                Messages.ShowMessage("收台失败，请重新操作");
            }
        }
        private void OnMouseDown(object paramater)
        {
            // A parameter that is not a BallTablesModel throws InvalidCastException.
            BallTablesModel ballModel = (BallTablesModel)paramater;
            SetCurrentModel(ballModel, this);
        }
        private void HomeAuthority(string tableStatus)
        {
            // Status values with no case below leave this empty, so every button ends up hidden.
            string allowedKeys = "";
            switch (tableStatus)
            {
                case "1":  //空闲台
                case "4":  //暂停台
                    {
                        allowedKeys = "H001002,H001003,H001004,H001005";
                        break;
                    }
                case "2":  //使用中的台
                    {
                        // A status 2 table with IsWaveClock gets the in-use list without H001008
                        // and H001013.
                        if (MainWindowVModel.CurrentModel.IsWaveClock)
                        {
                            allowedKeys = "H001007,H001009,H001010,H001011,H001012,H001014,H001015,H001016,H001017,H001018";
                            break;
                        }
                        allowedKeys = "H001007,H001008,H001009,H001010,H001011,H001012,H001013,H001014,H001015,H001016,H001017,H001018";
                        break;
                    }
                case "5":   //挂起台
                    allowedKeys = "H001007,H001008,H001009,H001010,H001015,H001016,H001019,H001018";
                    break;
                case "6":   //取消台
                    allowedKeys = "H001007,H001008,H001009,H001010,H001013,H001016,H001017,H001018";
                    break;
                case "7":   //临时台
                    allowedKeys = "H001007,H001008,H001009,H001010,H001016,H001018";
                    break;
            }
            #region 前台按钮权限控制

            BallTablesModel currentball = MainWindowVModel.CurrentModel;
            Guid batid = currentball.BatId;
            // Every key is first hidden, then shown only if it appears in allowedKeys. H001004 and
            // H001003 also need support from the table type and permission on the table. Example:
            // a free table whose type supports combos but whose IsAllowCombo is false shows
            // H001002 but not H001004. The type lookup throws if DicBallTypeInfo has no entry for
            // the table's BatId.
            foreach (var item in BtnAuList.Keys)
            {
                BtnAuList[item] = Visibility.Hidden;

                if (item == "H001004")
                {
                    if (!(Cache.DicBallTypeInfo[batid].IsSupportCombo && currentball.IsAllowCombo))
                    {
                        continue;
                    }
                }
                if (item == "H001003")
                {
                    if (!(Cache.DicBallTypeInfo[batid].IsSupportPractice && currentball.IsAllowPractice))
                    {
                        continue;
                    }
                }
                if (allowedKeys.Contains(item))
                {
                    BtnAuList[item] = Visibility.Visible;
                }
            }
            // These run after the loop, so table state and system settings can hide buttons that
            // the status allowed, but never show hidden ones.
            if (MainWindowVModel.CurrentModel.IsWaveClock)
            {
                BtnAuList["H001007"] = Visibility.Hidden;
                BtnAuList["H001010"] = Visibility.Hidden;
            }
            // H001005 is hidden when IsTemporaryOpenLight is false, and H001017 and H001019 are
            // hidden when IsAllowPause is false, whatever the status.
            if (Cache.SysSettings.IsTemporaryOpenLight == false)
                BtnAuList["H001005"] = Visibility.Hidden;
            if (Cache.SysSettings.IsAllowPause == false)
            {
                BtnAuList["H001017"] = Visibility.Hidden;
                BtnAuList["H001019"] = Visibility.Hidden;
            }
            #endregion
        }
        private void DealCloseBall()
        {
            BallTablesModel currentball = MainWindowVModel.CurrentModel;
            if (currentball == null)
            {
                Messages.ShowMessage("请选择一个球台进行操作");
                return;
            }
            // Tables with IsWaveClock are refused here, in the same way as in DealJieSuan.
            if (currentball.IsWaveClock)
            {
                Messages.ShowMessage("此球台已刻钟,请到波钟界面结算!");
                return;
            }
            if (!Messages.ShowMessageDialog("确定收台？"))
            {
                return;
            }
            bool isClosed = CloseBall(currentball);
            string msg = isClosed ? "收台成功" : "收台失败";
            Messages.ShowMessage(msg);
        }
        /// <summary>
        /// Returns false without calling the server when the table has no order. Success requires
        /// CollectTable to return 1, after which a combo open is cancelled, app orders (those with
        /// a TshUId) store their result in CommandBll.SaveOrExtendModel, and the table is reset.
        /// Any exception is logged and returns false.
        /// </summary>
        private bool CloseBall(BallTablesModel ballModel, TerminalType closeTerType = TerminalType.收银前台, string closePhone = "")
        {
            try
            {
                OrdersModel closedOrder = new OrdersModel();
                MessageInfo msgModel = new MessageInfo();
                if (ballModel.OrderModelInfo == null)
                    return false;
                // closedOrder is passed by reference, so the check below sees whatever
                // CollectTable leaves in it.
                int resultCode = _frontBll.CollectTable(ballModel.Gid, ballModel.OrderModelInfo.OrId, Convert.ToInt32(CacheData.MerchantID), ref closedOrder, closeTerType, closePhone);
                if (resultCode == 1)
                {
                    if (ballModel.OrderModelInfo.OpenTableType == (int)OpenTableTypeTemp.套餐开台)
                    {
                        _comboBll.IsCancelCombo(ballModel.OrderModelInfo.OrId, ballModel.BatId);
                    }
                    if (closedOrder != null)
                    {
                        msgModel.MakeMessageInfo("[订单号]:" + ballModel.OrderModelInfo.OrId);
                        if (closedOrder.TshUId != null)
                        {
                            #region APP、微商城 推送消息
                            CommandBll.SaveOrExtendModel = _cmdBll.SaveOrdersResult(ballModel.Gid, ballModel.OrderModelInfo.OrId);
                            msgModel.MakeMessageInfo("[APP收台]:" + closedOrder.MobileNum);
                            #endregion
                        }
                    }
                    // Also reselects the closed table through SetCurrentModel, so a close started
                    // by the app or by a reminder changes the selection on screen.
                    ClearBallInfo(ballModel);
                    #region 收台日志
                    // The operation log is written asynchronously and only for successful closes.
                    LogHelper.UIOperLogAsync(new UILogModel()
                    {
                        Entity = this,
                        MethodName = "CloseTable",
                        MethodFuction = "收台",
                        JsonParams = ballModel.Gid,
                        ResInfo = resultCode,
                        ClassName = "frmHome",
                        UserName = Cache.UserInfo.UserName,
                        UserID = Cache.UserInfo.UsId.ToString(),
                        Message = msgModel.theMessageInfo
                    }, false);
                    #endregion
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("HomeVModel->CloseBall :", ex);
                return false;
            }
        }

        /// <summary>
        /// 收台后清除球台状态
        /// </summary>
        /// <param name="ballModel"></param>
        private void ClearBallInfo(BallTablesModel ballModel)
        {
            // Resets the table to free in place. The table object is shared through the list and
            // the cache, so every view sees the reset.
            ballModel.Status = (byte)TableStatus.STATUS_FREE;
            ballModel.StartTime = null;
            ballModel.OrderId = Guid.Empty;
            ballModel.OrderModelInfo = null;
            ballModel.LastSwitchId = Guid.Empty;
            ballModel.ListSwitchRecord = null;
            ballModel.TimingTime = 0;
            ballModel.IsTiming = false;
            ballModel.PlayTime = null;
            // Reselecting the table refreshes its buttons and clears the cost summary, because the
            // table's status is now free.
            SetCurrentModel(ballModel, this);
        }
        /// <summary>
        /// Opens the selected table and returns the new order id, or Guid.Empty on any refusal or
        /// failure. A tshUid above 0 marks a request coming through CommandBll: no confirmation, no
        /// success message, and the uid is stored on the order.
        /// </summary>
        public Guid OpenTable(OpenTableTypeTemp openType, string mobileNum = "", long tshUid = 0)
        {
            try
            {
                BallTablesModel tableModel = MainWindowVModel.CurrentModel;
                MessageInfo msgModel = new MessageInfo();
                if (tableModel == null)
                {
                    Messages.ShowMessage("请选择一个球台进行操作！");
                    return Guid.Empty;
                }
                // A table already at status 2 is refused.
                if (tableModel.Status == 2)
                {
                    Messages.ShowMessage("球台异常状态，请重新开启客户端！");
                    return Guid.Empty;
                }
                if (tshUid <= 0)
                {
                    if (!Messages.ShowMessageDialog("确定开台计时吗？"))
                        return Guid.Empty;
                }
                int marId = Cache.UserInfo.MerId == null ? Convert.ToInt32(Cache.MerOrder.MerID) : Cache.UserInfo.MerId.Value;
                // The new order is built locally from the open type and the table, and the hourly
                // discount is attached before the server call.
                OrdersModel orderInfo = OrderBll.GenerateNewOrder(null, openType, tableModel);
                if (!string.IsNullOrEmpty(mobileNum))
                {
                    orderInfo.OpenTablePhone = mobileNum;
                }
                if (tshUid > 0)
                {
                    orderInfo.TshUId = tshUid;
                }
                orderInfo.OldRateByHouer = _orCaculate.OpenBallDiscount(tableModel);
                Guid orid = _frontBll.OpenBall(tableModel.Gid, orderInfo, openType);
                if (orid == Guid.Empty)
                {
                    // On failure the whole screen is reloaded through LoadData. This also runs
                    // InitAppFunc again, which replaces the reminder timer.
                    LoadData(_NavCommand);
                    Messages.ShowMessage("开台失败!");
                    return Guid.Empty;
                }

                // The table's fields are updated in place only after the server returns an order
                // id. The status is derived from the open type.
                tableModel.Status = (byte)TableStatusManagement.ReturnTableStatus(openType);
                tableModel.OrderModelInfo = orderInfo;
                tableModel.StartTime = orderInfo.StartTime;
                tableModel.OrderId = orderInfo.OrId;
                var model = Cache.BallTablesList.Where(b => b.Gid == tableModel.Gid).Single();
                model = tableModel;
                if (tshUid <= 0)
                {
                    Messages.ShowMessage("开台成功!");
                }
                return orid;
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("frmHome->OpenTable", ex);
                return Guid.Empty;
            }
        }

        #region 暂停和继续
        private void DealWithSuspend()
        {
            BallTablesModel currentball = MainWindowVModel.CurrentModel;
            if (currentball == null)
            {
                Messages.ShowMessage("请选择一个球台进行操作！");
                return;
            }

            // Status 5 is the suspended state, according to HomeAuthority's case comments. A
            // suspended table is resumed; any other table is suspended.
            bool isRestart = currentball.Status == 5;
            bool isSuccessful = false;
            if (isRestart)
            {
                // After a resume, the table's reminder, if any, gets the pause minutes counted
                // between its creation time and now.
                isSuccessful = _frontBll.RestartBall(currentball);
                if (isSuccessful)
                {
                    NotifiesModel notify = _notifiesBll.GetSingleNotify(currentball.Gid);
                    if (notify != null)
                    {
                        double minutes = _frontBll.GetTotalPauseTime(currentball.OrderId, notify.CreatedOn.Value, DateTime.Now);
                        _notifiesBll.ChangeNotifyStatus(notify.Gid, NotifyType.启动台桌, minutes);
                    }
                }

            }
            else
            {
                // A suspend needs an order on the table, because OrderModelInfo is read directly.
                isSuccessful = _frontBll.SuspendBall(currentball.OrderModelInfo.OrId, currentball.Gid);
                if (isSuccessful)
                {
                    NotifiesModel notify = _notifiesBll.GetSingleNotify(currentball.Gid);
                    if (notify != null)
                    {
                        _notifiesBll.ChangeNotifyStatus(notify.Gid, NotifyType.挂起台桌, 0);
                    }
                }

            }
            Messages.ShowMessage(string.Format(isRestart ? "球台继续计费{0}！" : "球台暂停计费{0}！", isSuccessful ? "成功" : "失败"));
            if (isSuccessful)
            {
                // The local status changes only on success. A resume recomputes the status from
                // the open type; a suspend sets it to 5. DealButtonNav then reselects the table so
                // the buttons follow.
                currentball.Status = isRestart ? (byte)TableStatusManagement.ReturnTableStatus((OpenTableTypeTemp)currentball.OrderModelInfo.OpenTableType) : (byte)5;
            }
        }
        #endregion

        /// <summary>
        /// 打开单个球台的临时灯
        /// </summary>
        private void DealTempLight()
        {
            BallTablesModel currentball = MainWindowVModel.CurrentModel;
            if (currentball == null)
            {
                Messages.ShowMessage("请选择一个球台进行操作！");
                return;
            }
            // Without a light controller id (ReId), no light call is made.
            if (Guid.Empty == currentball.ReId)
            {
                Messages.ShowMessage(currentball.Name + "暂无配置灯控设备！");
                return;
            }
            // A free table gets its light switched on and moves to status 4. Example: at status 4
            // with an empty OrderId, the next press takes the branch below, switches the light off
            // and returns the table to free.
            if (currentball.Status == (byte)TableStatus.STATUS_FREE)
            {
                if (_frontBll.LinShiOpenLight(currentball.ReId))
                {
                    Messages.ShowMessage(currentball.Name + "的灯已经开启！");
                    currentball.Status = 4;//灯开启之后，状态应为暂停状态
                }
                else
                {
                    Messages.ShowMessage(currentball.Name + "的灯打开失败！");
                }
            }
            else if (currentball.Status != 2 && currentball.OrderId == Guid.Empty)
            {
                // Reached only for tables not at status 2 that have no order; a table with an
                // order always gets the refusal below.
                if (_frontBll.LinShiCloseLight(currentball.ReId))
                {
                    Messages.ShowMessage(currentball.Name + "的灯已经关闭！");
                    currentball.Status = (byte)TableStatus.STATUS_FREE;//灯关闭之后，状态应为空闲状态
                }
                else
                {
                    Messages.ShowMessage(currentball.Name + "的灯关闭失败！");
                }
            }
            else
            {
                Messages.ShowMessage(currentball.Name + "正在使用中，不能关灯！");
            }
        }
        /// <summary>
        /// Left empty; this view model loads through LoadData(RelayCommand).
        /// </summary>
        public override void LoadData()
        {

        }
        #region 转台操作
        public RelayCommand SwitchTableCommand
        {
            get { return _switchTable ?? (_switchTable = new RelayCommand(SwitchTable)); }
        }
        /// <summary>
        /// Checks that a table is selected and, when it has an order, that a matching free table
        /// exists. It then forwards its parameter to ButtonNavCommand, so the parameter must follow
        /// that command's List&lt;object&gt; format.
        /// </summary>
        private void SwitchTable(object param)
        {
            if (MainWindowVModel.CurrentModel == null || MainWindowVModel.CurrentModel == null)
            {
                Messages.ShowMessage("请选择一个球台进行操作！");
                return;
            }
            else
            {
                // With no order the availability check is skipped, and the OrderId check further
                // down shows the selection message.
                if (MainWindowVModel.CurrentModel.OrderModelInfo != null && !AllowLeisure())
                {
                    string msg = string.Empty;
                    OrdersModel orderModel = MainWindowVModel.CurrentModel.OrderModelInfo;
                    switch ((OpenTableTypeTemp)orderModel.OpenTableType)
                    {
                        case OpenTableTypeTemp.时租开台:
                            msg = "已无空闲球台，无法进行转台操作！";
                            break;
                        case OpenTableTypeTemp.套餐开台:
                            msg = "已无同套餐类型的空闲球台，无法进行转台操作！";
                            break;
                        case OpenTableTypeTemp.练球开台:
                            msg = "已无同练球类型的空闲球台，无法进行转台操作！";
                            break;
                    }
                    Messages.ShowMessage(msg);
                    return;
                }
            }

            // Only tables with an order id are forwarded to the switch flow.
            if (MainWindowVModel.CurrentModel != null && MainWindowVModel.CurrentModel != null && MainWindowVModel.CurrentModel.OrderId != Guid.Empty)
            {
                ButtonNavCommand.Execute(param);
            }
            else
            {
                Messages.ShowMessage("请选择一个球台进行操作！");
            }
        }

        /// <summary>
        /// 检查是否有空闲台
        /// </summary>
        /// <returns></returns>
        private bool AllowLeisure()
        {
            // Counts free tables with the same filters as VerifyLeisure. A table with no order
            // counts 0 and returns false.
            int leisureNum = 0;
            OrdersModel orderModel = MainWindowVModel.CurrentModel.OrderModelInfo;
            if (orderModel != null)
            {
                switch ((OpenTableTypeTemp)orderModel.OpenTableType)
                {
                    case OpenTableTypeTemp.时租开台:
                        leisureNum = Cache.BallTablesList.Where(b => b.Status == (byte)TableStatus.STATUS_FREE).Count();
                        break;
                    case OpenTableTypeTemp.套餐开台:
                        leisureNum = Cache.BallTablesList.Where(b => b.BatId == MainWindowVModel.CurrentModel.BatId && b.IsAllowCombo && b.Status == (byte)TableStatus.STATUS_FREE).Count();
                        break;
                    case OpenTableTypeTemp.练球开台:
                        leisureNum = Cache.BallTablesList.Where(b => b.BatId == MainWindowVModel.CurrentModel.BatId && b.IsAllowPractice && b.Status == (byte)TableStatus.STATUS_FREE).Count();
                        break;
                    default:
                        leisureNum = Cache.BallTablesList.Where(b => b.Status == (byte)TableStatus.STATUS_FREE).Count();
                        break;
                }
            }
            if (leisureNum > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion
        #region 提醒处理
        private void RefreshNotifies()
        {
            // Skips the tick when a refresh is already marked as running, or when another thread
            // holds the static lock.
            if (_isNotifiesLock)
                return;
            if (!Monitor.TryEnter(_objFreshtb))
                return;
            try
            {
                _isNotifiesLock = true;
                foreach (var table in Cache.BallTablesList)
                {
                    // Reminders for free tables that match NotifiesOfClosedTableCondition are
                    // deleted.
                    if (table.Status == (byte)TableStatus.STATUS_FREE)
                    {
                        var notifies = Cache.NotifyList.Where(n => n.BtId == table.Gid).ToList();
                        if (notifies != null && notifies.Count > 0)
                        {
                            var tablenotifies = notifies.AsQueryable().Where(NotifiesBll.NotifiesOfClosedTableCondition).ToList();
                            _notifiesBll.DeleteNotifies(tablenotifies);
                        }
                    }
                    // Switches the alert state. With nothing on show, speech is stopped and the
                    // alert turned off; with items on show and the alert off, it is turned on and
                    // speech is started or resumed.
                    if (Cache.NotifyListOnShow.Count == 0 && MainWindowVModel.MainNotifyModel.IsAlert)
                    {
                        _notifiesBll.StopSpeakWhenFinish();
                        MainWindowVModel.MainNotifyModel.IsAlert = false;
                    }
                    else if (Cache.NotifyListOnShow.Count > 0)
                    {
                        if (!MainWindowVModel.MainNotifyModel.IsAlert)
                        {
                            MainWindowVModel.MainNotifyModel.IsAlert = true;

                            if (_speakTimer == null)
                            {
                                // First alert: speech repeats every 15 seconds after a 1 second
                                // delay, and one speak is also queued at once so the first prompt
                                // is not delayed.
                                _speakTimer = new Timer((callback) =>
                                {
                                    SyncSpeak();
                                }, null, 1000, 15000);
                                ThreadPool.QueueUserWorkItem((callBack) =>
                                {
                                    SyncSpeak();
                                });
                            }
                            else
                            {
                                // The timer already exists, so the stopped speech is resumed
                                // instead of a new timer being created.
                                _notifiesBll.ResumePromptly();
                            }

                        }
                    }
                }
                // Runs after the table loop while the static refresh lock is still held.
                DealWithNotifies();
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("Refreshnotifies", ex);
            }
            finally
            {
                _isNotifiesLock = false;
                Monitor.Exit(_objFreshtb);
            }
        }
        private void DealWithNotifies()
        {
            // Returns at once if another call is still scanning the reminders.
            if (!Monitor.TryEnter(_dealWithNotifiesLock))
                return;
            try
            {
                _isNotifiesLock = true;
                DateTime currenttime = CacheData.StampToDateTime().AddSeconds(5);//定时球台加上5秒内会刷新的
                // Selects the reminders that match TimingCloseTableCondition; only these can
                // trigger an automatic close.
                List<NotifiesModel> timingnotifies = Cache.NotifyList.AsQueryable().Where(NotifiesBll.TimingCloseTableCondition).ToList();
                if (timingnotifies != null && timingnotifies.Count > 0)
                {
                    // Reminders with NotiContent, such as the combo reminder set in
                    // ComboOpenTable, are always processed. Those without content are processed
                    // only when the CloseLight setting is on.
                    foreach (var timingnotify in timingnotifies)
                    {
                        //若是到时提醒则不自动关灯关机，若是定时 时间到则自动关灯关机
                        if (timingnotify.NotiContent == null && !Cache.SysSettings.CloseLight)
                        {
                            continue;
                        }
                        // Each close runs on its own thread-pool item after this loop has returned
                        // and the lock has been released.
                        ThreadPool.QueueUserWorkItem((CallBack) =>
                        {
                            BallTablesModel ballmodel = Cache.BallTablesList.Where(u => u.Gid == timingnotify.BtId).FirstOrDefault();
                            if (CloseBall(ballmodel) == true)
                            {
                                // The text says 定时时间 when TypeId equals NotifyType.定时 and 套餐消费时间
                                // otherwise. The stored type is 开台到期提醒 when the reminder had
                                // content and 定时到期提醒 when it had none.
                                var noteText = string.Format((timingnotify.TypeId == (int)NotifyType.定时 ? "定时时间" : "套餐消费时间") + "到,于{0}收台", CacheData.StampToDateTime().ToString("MM-dd HH:mm"));
                                _cmdBll.AddNotify(MerchantBll.MerModel.Gid, timingnotify.BtId, Cache.UserInfo.UserName, noteText, timingnotify.NotiContent != null ? NotifyType.开台到期提醒 : NotifyType.定时到期提醒);
                                // Flags the reminder cache for reload after an automatic close.
                                Cache.IsRefreshNotifies = true;
                            }
                        });
                    }
                }


            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("HomeVModel->DealWithNotifies", ex);
            }
            finally
            {
                _isNotifiesLock = false;
                Monitor.Exit(_dealWithNotifiesLock);
            }
        }
        #endregion
        private void TemporaryPrint()
        {
            if (MainWindowVModel.CurrentModel == null)
            {
                Messages.ShowMessage("请选择一个球台进行操作！");
                return;
            }

            // Runs on a thread pool thread. Dialogs are sent back to the UI dispatcher.
            ThreadPool.QueueUserWorkItem((callBack) =>
             {
                 // If a cost calculation holds the lock for more than 2 seconds, the print is
                 // dropped without a message.
                 if (!Monitor.TryEnter(refreshShowLock, 2000))
                     return;
                 try
                 {
                     ExtendOrdersModel _orderExtInfo = (ExtendOrdersModel)_productBll.GetOrderInfo(MainWindowVModel.CurrentModel.OrderId);
                     BallAccountModel accModel = null;
                     if (_orderExtInfo != null)
                     {
                         // An existing EndTime is kept; an open order is priced up to now.
                         _orderExtInfo.EndTime = _orderExtInfo.EndTime ?? CacheData.StampToDateTime();
                         accModel = _orCaculate.GetOrderAccount(_orderExtInfo, 1);
                     }
                     // A free table is refused even when an order was found.
                     if (MainWindowVModel.CurrentModel.Status == (byte)TableStatus.STATUS_FREE)
                     {
                         Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                         {
                             Messages.ShowMessage("球台未开台无订单信息，不能临时打印票据!");
                         }));
                         return;
                     }
                     if (_orderExtInfo != null && accModel != null)
                     {
                         bool isPrint = false;
                         // Invoke blocks this worker until the dialog closes, because the answer
                         // is needed here. The cost lock is held meanwhile, so cost refreshes wait
                         // behind the dialog.
                         Application.Current.Dispatcher.Invoke(new Action(() =>
                         {
                             if (!Messages.ShowMessageDialog("确定临时打印票据吗？"))
                             {
                                 isPrint = false;
                                 return;
                             }
                             isPrint = true;
                         }));
                         if (isPrint)
                         {
                             // Prints only after a confirmed dialog and with both the order and
                             // its account present.
                             _printBll.PrintFillOrder(_orderExtInfo, accModel);
                         }
                     }
                     else
                     {
                         Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                         {
                             Messages.ShowMessage("球台未开台无订单信息，不能临时打印票据!");
                         }));
                     }
                 }
                 catch (Exception ex)
                 {
                     LogHelper.ErrorLog("UCRightButtomInfo-lblPrint_Click", ex);
                 }
                 finally
                 {
                     Monitor.Exit(refreshShowLock);
                 }
             });
        }
        private void SyncSpeak()
        {

            // Timer ticks and the immediate first speak can overlap; the one that does not get the
            // lock returns.
            if (!Monitor.TryEnter(_speakObj))
                return;
            try
            {
                // Speaks whatever is on show at the moment of the call, as held in
                // Cache.NotifyListOnShow.
                _notifiesBll.SpeakAsync(Cache.NotifyListOnShow);
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("HomeVModel->SyncSpeak", ex);
            }
            finally
            {
                Monitor.Exit(_speakObj);
            }
        }
    }
}
