/*
 * Drives the shift-handover screen. It loads the current shift record and keeps the amount still
 * owed up to date as the cashier types the cash handed in and the turnover passed down. It then
 * closes the shift, either alone or by handing over to another user. LoadData(returnBack) must run
 * before either command, because it sets TransitionModel and ReturnBack, which JiaoBanAct reads.
 * The two amount setters feed GetOweCash, which writes PaidCash, PaidBalances and OweCash into
 * TransitionModel. JiaoBanAct then validates, saves the shift, may print it in the background, and
 * either switches the cached user or shuts the application down.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TelteTix.Billards.Bll;
using TelteTix.Billards.TYControls;
using TelteTix.Billards.Model;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Common.Validates;

namespace TelteTix.Billards.PC.ViewModels
{
    public class JiaoBanVModel : BaseVModel
    {
        private UserInfoBll _userBll = new UserInfoBll();
        private TransitionModel tm = new TransitionModel();
        private OrderBll _orderBll = new OrderBll();
        private PrintBll _printBll = new PrintBll();

        /// <summary>
        /// 上交现金
        /// </summary>
        private string _shangJiaoCash;
        /// <summary>
        /// A numeric value recalculates the owed amount at once. Any other non-null text has its
        /// ASCII letters removed and is kept without a recalculation, so "12a" becomes "12" but
        /// OweCash keeps its earlier figure.
        /// </summary>
        public string ShangJiaoCash
        {
            get { return _shangJiaoCash; }
            set
            {
                _shangJiaoCash = value;
                if (CaptchaLibrary.IsNumber(value))
                {
                    GetOweCash();
                }
                else if (value != null)
                {
                    _shangJiaoCash = value.Length > 0 ? Regex.Replace(value, "[a-zA-Z]", "") : value;
                }
                OnPropertyChanged("ShangJiaoCash");
            }
        }
        /// <summary>
        /// 下放营业额
        /// </summary>
        private string _xiaFangCash;
        public string XiaFangCash
        {
            get { return _xiaFangCash; }
            set
            {
                // Unlike ShangJiaoCash, the owed amount is also recomputed after the letters are
                // stripped, so "80x" becomes "80" and counts in the total.
                _xiaFangCash = value;
                if (CaptchaLibrary.IsNumber(value))
                {
                    GetOweCash();
                }
                else if (value != null)
                {
                    _xiaFangCash = value.Length > 0 ? Regex.Replace(value, "[a-zA-Z]", "") : value;
                }
                GetOweCash();
                OnPropertyChanged("XiaFangCash");
            }
        }

        /// <summary>
        /// 收交班人Id
        /// </summary>
        private string username;
        public string Username
        {
            get { return username; }
            set
            {
                username = value;
                OnPropertyChanged("Username");
            }
        }

        /// <summary>
        /// 收交班人Pw
        /// </summary>
        private string pw;
        public string Pw
        {
            get { return pw; }
            set
            {
                pw = value;
                OnPropertyChanged("Pw");
            }
        }

        private RelayCommand _CashCommand;
        public RelayCommand CashCommand
        {
            get
            {
                // Created once on first read and reused after that.
                if (_CashCommand == null)
                {
                    _CashCommand = new RelayCommand(ChangeCash);
                }
                return _CashCommand;
            }
        }

        private RelayCommand _aloneCommand;
        public RelayCommand AloneCommand
        {
            get
            {
                if (_aloneCommand == null)
                {
                    _aloneCommand = new RelayCommand(AloneCash);
                }
                return _aloneCommand;
            }
            // The setter lets the command be replaced; CashCommand has no setter.
            set { _aloneCommand = value; }
        }

        public TransitionModel TransitionModel { get; set; }
        /// <summary>
        /// ReturnBack is kept here so that a successful handover to another user can navigate back.
        /// </summary>
        public void LoadData(RelayCommand returnBack)
        {
            ReturnBack = returnBack;
            GetLoadData();
        }

        /// <summary>
        /// 异步加载最后交接班信息
        /// </summary>
        private void GetLoadData()
        {
            TransitionModel = new TransitionModel();
            // A user without MerId queries with merchant 0.
            TransitionModel transition = _userBll.GetTransition(Cache.TransitionId, Cache.UserInfo.MerId.HasValue ? Cache.UserInfo.MerId.Value : 0, Cache.UserInfo.UsId);
            // The owed amount starts at 0, so no shortfall is shown before any amounts are
            // entered.
            transition.OweCash = 0;
            TransitionModel = transition;
            // Runs on a thread-pool thread, and loading does not wait for it.
            Task.Run(() =>
            {
                _printBll.DealWithNumber(TransitionModel);
            });
            // Clearing goes through the setters, which empties the entry fields before GetOweCash
            // recomputes the figures.
            ClearText();
            GetOweCash();
        }

        /// <summary>
        /// 找人交班
        /// </summary>
        /// <param name="param"></param>
        private void ChangeCash(object param)
        {
            try
            {
                // Errors in a handover to another user are logged here; AloneCash has no such
                // catch.
                JiaoBanAct(2);
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("JiaoBanVModel->ChangeCash", ex, true);
            }
        }
        /// <summary>
        /// 独自交班
        /// </summary>
        /// <param name="param"></param>
        private void AloneCash(object param)
        {
            JiaoBanAct(1);
        }

        /// <summary>
        /// 交班
        /// </summary>
        /// <param name="action">1：独自交班；2：找人交班</param>
        public void JiaoBanAct(int action)
        {
            // A shift with orders still in payment cannot be closed.
            if (_orderBll.IsPaying())
            {
                Messages.ShowMessage("当前班次还有支付中的定单，不能交班！");
                return;
            }
            //计算交班时间
            DateTime time = CacheData.StampToDateTime();
            // OnTime is the shift start. A shift started at 10:00:30 and closed at 10:01:10 gives
            // 0.67 minutes and is refused.
            var timeSpan = time - Convert.ToDateTime(TransitionModel.OnTime);
            //得到时间间隔
            var minutes = timeSpan.TotalMinutes;

            if (minutes < 1)
            {

                Messages.ShowMessage("离上班交班时间不到一分钟，不能交班！");
                return;
            }

            UserInfoModel userModel = null;

            if (string.IsNullOrEmpty(ShangJiaoCash))
            {
                Messages.ShowMessage("请输入上交现金！");
                return;
            }
            if (string.IsNullOrEmpty(XiaFangCash))
            {
                Messages.ShowMessage("请输入下放营业额！");
                return;
            }

            if (action == 2)
            {
                if (string.IsNullOrEmpty(Username))
                {
                    Messages.ShowMessage("请输入工号！");
                    return;
                }
                if (string.IsNullOrEmpty(Pw))
                {
                    Messages.ShowMessage("请输入密码！");
                    return;
                }
                // The password is compared as its MD5 login hash, within the cached merchant.
                userModel = _userBll.GetUserModel(Username, Md5Manger.Md5Encrypt(Pw, Md5EncryptType.Login), Cache.Merchant.MerId);
                if (userModel == null)
                {
                    Messages.ShowMessage("用户名密码错误！");
                    return;
                }
            }

            TransitionModel.Time = time;
            // A null OweCash is treated as 0 before it is formatted.
            TransitionModel.OweCash = Plug.DoubleFormatDount(TransitionModel.OweCash ?? 0);
            TransitionModel.PaidBalances = TransitionModel.PaidBalances;
            TransitionModel.PaidCash = TransitionModel.PaidCash;

            // Negative OweCash means more was handed in than was due, and positive means less.
            // Either case asks for confirmation, and declining returns before anything is saved.
            if ((TransitionModel.OweCash < 0 && TransitionModel.OweCash != null) || (TransitionModel.OweCash < 0 && TransitionModel.OweCash != null))
            {

                if (!Messages.ShowMessageDialog("上交现金及下放营业款之和大于应交金额!确定交班吗？")) return;
            }
            if ((TransitionModel.OweCash > 0 && TransitionModel.OweCash != null) || (TransitionModel.OweCash > 0 && TransitionModel.OweCash != null))
            {

                if (!Messages.ShowMessageDialog("上交现金及下放营业款之和小于应交金额!确定交班吗？")) return;
            }

            if (action == 1)
            {
                if (!Messages.ShowMessageDialog("独自交班成功后将退出系统,确定独自交班吗？")) return;
            }
            // The next shift starts at the handover time and carries the passed-down turnover as
            // its balance.
            var newTransition = new TransitionModel();
            newTransition.TrId = Guid.Empty;
            newTransition.MerId = Cache.UserInfo.MerId;
            newTransition.FromUser = Cache.UserInfo.UserName;
            newTransition.FromUserId = Cache.UserInfo.UsId;
            newTransition.ToUser = userModel == null ? null : userModel .UserName;
            newTransition.ToUserId = userModel == null ? 0 : userModel.UsId;
            newTransition.Balances = TransitionModel.PaidBalances;
            newTransition.TranNo = Cache.GetTranNo();
            newTransition.CreatedOn = time;
            newTransition.CreatedBy = Cache.UserInfo.UserName;
            newTransition.OnTime = time;
            if (action == 2)
            {
                // Only a handover to another user creates the next shift. A Guid.Empty result
                // means failure, and otherwise the new id becomes the cached current shift before
                // the closing shift is saved.
                var trId = _userBll.AddTransition(newTransition);
                if (trId == Guid.Empty)
                {
                    Messages.ShowMessage("新建班次失败！");
                    return;
                }
                else
                {
                    Cache.TransitionId = trId;
                }
            }

            // The closing shift records who handed over to whom; a handover made alone leaves
            // ToUser null and ToUserId 0.
            TransitionModel.FromUser = Cache.UserInfo.UserName;
            TransitionModel.FromUserId = Cache.UserInfo.UsId;
            TransitionModel.Time = time;
            TransitionModel.ToUser = userModel == null ? null : userModel.UserName;
            TransitionModel.ToUserId = userModel == null ? 0 : userModel.UsId;
            var saved = _userBll.UpdateTransition(TransitionModel);
            if (!saved)
            {
                Messages.ShowMessage("本班次信息未保存！");
                return;
            }
            if (Cache.SysSettings != null && Cache.SysSettings.IsTurnPrint)
            {
                // Printing runs in the background, so a slow printer does not hold up the
                // handover.
                Task.Run(() =>
                {

                    _printBll.PrintTransition(TransitionModel);
                });
            }

            if (action == 2)
            {
                //赋值最后一次的交班流水号
                Cache.TranNo = newTransition.TranNo.Value;
                //切换交班账户
                Cache.UserInfo = userModel;
                // Both caches take the new user first, because MarkCurTrans and the title below
                // read the cached user and so record the incoming cashier.
                CacheData.UserInfo = userModel;
                //刷新右键权限
                Cache._IsRefreshAuth = true;
                //记录交班账户
                ConfigHelper.MarkCurTrans(Cache.UserInfo.UsId, Cache.TransitionId, newTransition.OnTime.HasValue ? newTransition.OnTime.Value : DateTime.MaxValue);
                // The window title switches to the new cashier's name.
                MainWindowVModel.MainNotifyModel.CompanyName = CacheData.SysSettings.CompanyName + "   收银员： " + CacheData.UserInfo.UserName;
                Messages.ShowMessage("交班成功！");
                ClearText();
                // ReturnBack is set only by LoadData(RelayCommand); the parameterless LoadData
                // leaves it unchanged.
                ReturnBack.Execute(null);
            }
            else
            {
                // A handover made alone ends the program.
                CloseHandle();
            }

        }

        private void CloseHandle()
        {
            // Holding OptRecordBll.AsyncUploadLock makes shutdown wait until any other holder of
            // that lock releases it.
            lock (OptRecordBll.AsyncUploadLock)
            {
                try
                {
                    TextToSpeech.Dispose();
                    App.Current.Shutdown();
                }
                catch (Exception ex)
                {
                    LogHelper.ErrorLog("JiaoBanVModel->CloseHandle", ex, true);
                }
            }
        }

        public RelayCommand ReturnBack { get; set; }


        static JiaoBanVModel _JiaoBanVModel = new JiaoBanVModel();
        /// <summary>
        /// Reloads the shift without touching ReturnBack.
        /// </summary>
        public override void LoadData()
        {
            GetLoadData();
        }

        private void GetOweCash()
        {
            // Text that is not a number (e.g. a symbol left after the letters are taken out) leaves
            // the figures as they are.
            if (!CaptchaLibrary.IsNumber(ShangJiaoCash ?? "") || !CaptchaLibrary.IsNumber(XiaFangCash ?? "")) return;
            TransitionModel.OweCash = 0;
            TransitionModel.PaidCash = string.IsNullOrEmpty(ShangJiaoCash) ? 0 : Convert.ToDouble(ShangJiaoCash);
            TransitionModel.PaidBalances = string.IsNullOrEmpty(XiaFangCash) ? 0 : Convert.ToDouble(XiaFangCash);
            // With CounterCash 500, cash 300 and turnover 150, OweCash is 50, which is less than
            // due. With cash 400 and turnover 150, OweCash is -50.
            TransitionModel.OweCash = Plug.DoubleFormatDount(Convert.ToDouble(TransitionModel.CounterCash - ((TransitionModel.PaidCash ?? 0) + (TransitionModel.PaidBalances ?? 0))));
            // When both fields are empty and this line is reached, nothing is owed yet.
            if (string.IsNullOrEmpty(ShangJiaoCash) && string.IsNullOrEmpty(XiaFangCash))
            {
                TransitionModel.OweCash = 0;
            }
        }

        /// <summary>
        /// Each assignment goes through its setter, so each one raises PropertyChanged and may
        /// recompute OweCash.
        /// </summary>
        private void ClearText() {
            Username = string.Empty;
            Pw = string.Empty;
            ShangJiaoCash = string.Empty;
            XiaFangCash = string.Empty;
        }
    }
}
