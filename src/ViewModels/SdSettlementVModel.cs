/*
 * Runs a WPF checkout screen for a list of bought goods. LoadData sums the lines, builds three
 * disabled DispatcherTimers on MainWindowVModel and resets the pay state. The user then toggles
 * pay buttons, types cash or validates a phone. Two integers, PayTypes and PayTerminal, hold the
 * chosen pay mode: OnSwitchPayCommand rewrites them and the PayTypesAuList button flags, and
 * RefreshData splits the amount due into cash, card, scan or margin parts before SetTotal
 * recomputes paid and change. Scanner ticks feed HandleScanCode and PayThread, and polling ticks
 * watch online payments. OnSettlementCommand and SaveOrder store the order, print receipts and
 * return home.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Common.Validates;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Api;
using TelteTix.Billards.Model.Custom;
using TelteTix.Billards.PC.Common;
using TelteTix.Billards.TYControls;

namespace TelteTix.Billards.PC.ViewModels
{
    /// <summary>
    /// OrderModel, CardInfo, MarCustM and PayTypesAuList are the bound state. The rest is private
    /// pay state that the commands and timer callbacks read and write in turn.
    /// </summary>
    public class SdSettlementVModel: BaseVModel
    {
        /// <summary>
        /// Does no setup. The screen is not usable until the three-argument LoadData has run,
        /// because OrderModel, SdOrderInfo and BuyedList start null.
        /// </summary>
        public SdSettlementVModel() { }

        /// <summary>
        /// 结算的模型
        /// </summary>
        public JieSuanModel OrderModel { get; set; }

        /// <summary>
        /// The order that gets saved. It is replaced on each LoadData and filled by
        /// OnSettlementCommand. Once its OrId is set, a later QR request reuses it instead of
        /// saving again.
        /// </summary>
        private OrdersModel SdOrderInfo { get; set; }
        private OrderBll _orderBll = new OrderBll();
        FrontBll _frontBll = new FrontBll();
        /// <summary>
        /// Pay mode code, 0 to 6, that drives RefreshData, the validations and the stored PayType.
        /// ConvertPayType turns 5 into 2 or 3 just before saving, and a pending QR bill is stored
        /// with 9 instead.
        /// </summary>
        int PayTypes = 0;
        /// <summary>
        /// Second mode flag. Button "1" toggles it between 1 and 0, RefreshData treats 3 like 0,
        /// and most card, scan and signer branches force it back to 1.
        /// </summary>
        int PayTerminal = 1;
        private object _printLock = new object();
        /// <summary>
        /// Filled by reference in Cache.CheckCardPay during CashCodeCard. CardPayMessage reads it
        /// to warn that the card's principal or bonus is short.
        /// </summary>
        private bool CardPayIsenough = true;
        /// <summary>
        /// Online pay number shared by PayThread, the QR command and the polling ticks. LoadData
        /// empties it each time the screen opens.
        /// </summary>
        private string o2OPayNum = "";
        /// <summary>
        /// Image path returned by CreateCode_Simple. It is stored on the order just before the QR
        /// bill is printed.
        /// </summary>
        private string QrFilePath = "";

        private string _inputCash;
        /// <summary>
        /// 输入表格0元结算
        /// </summary>
        public string InputCash
        {
            get { return _inputCash; }
            set
            {

                _inputCash = value;
                // A numeric entry recalculates the split at once. RefreshData reads _inputCash, so
                // the field must be assigned before this call.
                if (CaptchaLibrary.IsNumber(_inputCash))  //加合计为0元结算功能  如果输入框中的值 为数字 重新计算订单
                {
                    RefreshData();
                }
                else if (_inputCash!=null)
                {
                    // For a value the number check rejects, ASCII letters are stripped, so "12a"
                    // would be kept as "12". No recalculation runs until a later entry passes the
                    // check.
                    _inputCash = _inputCash.Length>0? System.Text.RegularExpressions.Regex.Replace(_inputCash, "[a-zA-Z]", ""):_inputCash;
                }

                OnPropertyChanged("InputCash");
            }
        }

        /// <summary>
        /// The goods lines taken from the "good" entry of the LoadData dictionary. Totals, saved
        /// orders and receipts all read this list.
        /// </summary>
        List<BuyModel> BuyedList;
        private OpenCardRecordModel _cardInfo;
        /// <summary>
        /// 会员信息
        /// </summary>
        public OpenCardRecordModel CardInfo
        {
            get
            {
                // Lazily creates an empty record, so bindings and PhoneNum checks made through
                // this getter never see null. The field itself can still be null when read
                // directly.
                return _cardInfo ?? (_cardInfo = new OpenCardRecordModel());

            }
            set
            {
                _cardInfo = value;
                OnPropertyChanged("CardInfo");
            }
        }

        private MarginCustomerModel _MarCustM;
        /// <summary>
        /// 签单会员信息
        /// </summary>
        public MarginCustomerModel MarCustM
        {
            get { return _MarCustM ?? (_MarCustM = new MarginCustomerModel()); }
            set { _MarCustM = value; OnPropertyChanged("MarCustM"); }
        }

        private RelayCommand _settlementCommand;
        private RelayCommand _switchPayCommand;
        /// <summary>
        /// 《返回首页 action
        /// </summary>
        public RelayCommand BackHomeCommand { get; set; }

        /// <summary>
        /// 显示Nav Action
        /// </summary>
        public RelayCommand NavAllCommand { get; set; }

        /// <summary>
        /// 结账{WX_PAY, ZFB_PAY}
        /// </summary>
        public RelayCommand SettlementCommand
        {
            // A null parameter takes the normal pay path. The class itself passes 0, 1 or 2 for
            // the QR bill, paid-online and scan-created cases.
            get { return _settlementCommand ?? (_settlementCommand = new RelayCommand(OnSettlementCommand)); }

        }

        /// <summary>
        /// 切换支付状态
        /// </summary>
        public RelayCommand SwitchPayCommand
        {
            get
            {
                // The parameter is a button key from "0" to "5", or the int 0 when ClearOrder
                // calls it. OnSwitchPayCommand shows how each key changes PayTypes and
                // PayTerminal.
                return _switchPayCommand ?? (_switchPayCommand = new RelayCommand(OnSwitchPayCommand));
            }
        }

        private RelayCommand _validateCommand;
        /// <summary>
        /// 验证充值卡
        /// </summary>
        public RelayCommand ValidateCommand
        {
            get
            {
                return _validateCommand ?? (_validateCommand = new RelayCommand(OnValidateCommand));
            }
        }

        private RelayCommand _phoneChangedCommand;
        /// <summary>
        /// 电话有变化
        /// </summary>
        public RelayCommand PhoneChangedCommand
        {
            get
            {
                return _phoneChangedCommand ?? (_phoneChangedCommand = new RelayCommand(OnPhoneChangedCommand));
            }
        }

        private RelayCommand _cancelCommand;
        /// <summary>
        /// 取消
        /// </summary>
        public RelayCommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new RelayCommand(OnCancelCommand));
            }
        }

        private RelayCommand _CreatQrCodeCommand;
        /// <summary>
        /// 生成二维码
        /// </summary>
        public RelayCommand CreatQrCodeCommand
        {
            get
            {
                return _CreatQrCodeCommand ?? (_CreatQrCodeCommand = new RelayCommand(OnCreatQrCodeCommand));
            }
        }


        /// <summary>
        /// Vmodel 中的View界面打开时调用
        /// </summary>
        /// <param name="navCommand"></param>
        /// <param name="relayCommand"></param>
        /// <param name="para">即是BOOX里的点单信息</param>
        public void LoadData(RelayCommand navCommand, RelayCommand relayCommand, object para)
        {

            if (para == null)
                return;
            // para must be a Dictionary<string, object> holding the bought lines under "good". A
            // missing key or another type throws here.
            Dictionary<string, object> model = (Dictionary<string, object>)para;
            BuyedList = (List<BuyModel>)model["good"];
            // All three timers are recreated on every entry and stored on MainWindowVModel. The
            // scan read ticks every 500 ms, and the payment and QR status polls tick every 1000
            // ms. Each starts disabled and is started later by the scan, QR or payment steps.
            MainWindowVModel.DispatcherTick = new DispatcherTimer(
              new TimeSpan(0, 0, 0, 0, 500)        //触发的时间间隔
              , DispatcherPriority.Normal
              , OnTimedEvent
              , Dispatcher.CurrentDispatcher       //指定在主线程调用
              ) { IsEnabled = false };     //初始状态，不启动

            MainWindowVModel.DispatcherO2OTick = new DispatcherTimer(
                new TimeSpan(0, 0, 0, 0, 1000)        //触发的时间间隔
                , DispatcherPriority.Normal
                , WrapOrder
                , Dispatcher.CurrentDispatcher       //指定在主线程调用
                ) { IsEnabled = false };     //初始状态，不启动

            MainWindowVModel.DispatcherOrderStatus = new DispatcherTimer(
                new TimeSpan(0, 0, 0, 0, 1000)        //触发的时间间隔
                , DispatcherPriority.Normal
                , SearchOrderStaus
                , Dispatcher.CurrentDispatcher       //指定在主线程调用
                ) { IsEnabled = false };     //初始状态，不启动

            // Fresh models are needed before GetGoodOrder, which writes ShanPinAccount and the
            // totals into OrderModel.
            OrderModel = new JieSuanModel();            //初始化结账金额
            SdOrderInfo = new OrdersModel();            //初始化订单
            MarCustM = new MarginCustomerModel();       //初始化签单会员信息
            BackHomeCommand = relayCommand;
            NavAllCommand = navCommand;
            GetGoodOrder();   //加载订单

            // Clearing goes through the setter, so the bound box empties and the change is
            // notified.
            if (!string.IsNullOrEmpty(InputCash))  //进入结账界面时清空 输入表格0元结算金额
            {
                InputCash = string.Empty;
            }
            o2OPayNum = "";  //每次进入时清空订单号

            // The mode is reset to terminal 1, type 0 before ClearOrder. Its call to
            // OnSwitchPayCommand(0) picks the starting buttons from these values, and with them it
            // lands on key "0" alone.
            PayTerminal = 1;
            PayTypes = 0;
            ClearOrder(null,true);
           
        }
        private TupleDictionary<string, SwitchPay> _payTypesAuList;
        public TupleDictionary<string, SwitchPay> PayTypesAuList
        {
            get
            {
                // Built lazily on first read, so ClearOrder and OnSwitchPayCommand can index it
                // before anything else has touched it.
                if (_payTypesAuList == null)
                {
                    CreatAuList();
                }
                return _payTypesAuList;
            }
            set { _payTypesAuList = value; }
        }


        private void CreatAuList()
        {
            // Keys "0" to "5" are the pay buttons, matched later by substring against lists such
            // as "0,4". Key "0" starts checked with its content shown, key "4" shows its content,
            // and the rest start collapsed.
            _payTypesAuList = new TupleDictionary<string, SwitchPay>();
            _payTypesAuList.Add("0", new SwitchPay { IsChecked = true, IsUnChecked = true, IsOpen = true, ContentVb = System.Windows.Visibility.Visible, IsSupport = System.Windows.Visibility.Visible });
            _payTypesAuList.Add("1", new SwitchPay { IsChecked = false, IsUnChecked = true, IsOpen = true, ContentVb = System.Windows.Visibility.Collapsed, IsSupport = System.Windows.Visibility.Visible });
            _payTypesAuList.Add("2", new SwitchPay { IsChecked = false, IsUnChecked = true, IsOpen = true, ContentVb = System.Windows.Visibility.Collapsed, IsSupport = System.Windows.Visibility.Visible });
            _payTypesAuList.Add("3", new SwitchPay { IsChecked = false, IsUnChecked = true, IsOpen = true, ContentVb = System.Windows.Visibility.Collapsed, IsSupport = System.Windows.Visibility.Visible });
            _payTypesAuList.Add("4", new SwitchPay { IsChecked = false, IsUnChecked = true, IsOpen = true, ContentVb = System.Windows.Visibility.Visible, IsSupport = System.Windows.Visibility.Visible });
            _payTypesAuList.Add("5", new SwitchPay { IsChecked = false, IsUnChecked = true, IsOpen = true, ContentVb = System.Windows.Visibility.Collapsed, IsSupport = System.Windows.Visibility.Visible });
        }

        /// <summary>
        /// 获取几单订单
        /// </summary>
        /// <returns></returns>
        private void GetGoodOrder()
        {
            double total = 0;
            // A line whose code is missing from the product cache is skipped; the later lines still
            // count. Prices and quantities that are null count as 0.
            if (BuyedList.Count > 0)
            {
                foreach (var item in BuyedList)
                {
                    if (!Cache.DicProductListByNotDelete.ContainsKey(item.Code))
                    {
                        continue;
                    }
                    total += (item.Number ?? 0) * (item.Price == null ? 0 : Convert.ToDouble(item.Price));
                }
            }
            // The goods sum is the only source of the amount due, because SetTotal copies it into
            // YingSAmount.
            OrderModel.ShanPinAccount = total;
            SetTotal();
        }

        private void SetTotal()
        {
            // Paid is the typed cash plus the part RefreshData assigned to card, scan or margin.
            // For example, cash "20" with RecCardMoney 15 gives 35.
            OrderModel.ShiSAmount = string.IsNullOrEmpty(_inputCash)? OrderModel.RecCardMoney: Convert.ToDouble(_inputCash) + OrderModel.RecCardMoney;
            OrderModel.ShiSAccount = string.Format("¥{0}", OrderModel.ShiSAmount);
            OrderModel.YingSAmount = OrderModel.ShanPinAccount;
            // Change is paid minus the goods total, so 35 paid against 30 due gives a change of 5.
            OrderModel.ZhaoLAccount =Plug.DoubleFormatDount(OrderModel.ShiSAmount - OrderModel.ShanPinAccount);
        }

        /// <summary>
        /// 支付类型
        /// </summary>
        private void OnSwitchPayCommand(object parameter)
        {
            // Leaving scan pay (6) after a trade number exists asks first. Declining re-checks
            // button "2" and keeps the current mode, and accepting drops the trade number.
            if (PayTypes == 6 && !string.IsNullOrEmpty(Cache.CreatResModel.O2O_trade_no))
            {
                if (!Messages.ShowMessageDialog("您确定要切换其他支付方式支付吗？"))
                {
                    PayTypesAuList["2"].IsChecked = true;
                    return;  //如果支付取消
                }
                else
                {
                    Cache.CreatResModel = new CreatResModel();  //支付宝 微信扫码支付 已经生成 单号 重置单号
                }
            }
            // Runs before the mode changes below. It clears the amounts and, depending on the old
            // mode and the new key, the typed cash, card or signer data.
            ClearOrder(parameter, false);
            string set = "";
            switch (parameter.ToString())
            {
                // Key "0" combines with the active mode. Card (2) becomes card plus cash (3) with
                // keys "0,4" lit. Terminal 0 keeps type 0 with "0,1". Signer (1) on another
                // terminal becomes 4 with "0,5". Anything else becomes plain 0.
                case "0":

                    if (PayTypes == 2)
                    {
                        PayTypes = 3;
                        set = "0,4";
                    }
                    else if (PayTerminal == 0)
                    {
                        PayTypes = 0;
                        set = "0,1";
                    }
                    else if (PayTypes == 1)
                    {
                        PayTypes = 4;
                        set = "0,5";
                    }
                    else
                    {
                        set = "0";
                        PayTypes = 0;
                    }

                    break;
                // Key "1" toggles terminal 1↔0 and type 1↔0 together. From terminal 1, type 0, it
                // gives terminal 0, type 1 with key "1" lit. From terminal 0 only key "0" is lit.
                case "1":
                   
                    set = (PayTerminal == 0) && (PayTypes == 0) ? "0" : "1";
                    if (PayTerminal == 0) set = "0";
                    PayTerminal = PayTerminal == 0 ? 1 : 0;
                    PayTypes = PayTypes == 1 ? 0 : 1;
                    break;
                // Key "2" toggles scan pay 6. With typed cash, key "0" stays lit beside it, and
                // pressing it again while in 6 returns to type 0 with key "0" only.
                case "2":
                   
                    set = string.IsNullOrEmpty(InputCash) ? "2" : "0,2";
                    if (PayTypes == 6) { set = "0"; }
                    PayTerminal = 1;                                                       //充值卡支付 后台  无付款终端
                    PayTypes = (PayTypes == 6 ? 0 : 6);
                    break;
                // Key "3" toggles mode 5 in the same way as key "2" toggles 6, and it also forces
                // terminal 1.
                case "3":
                  
                    set = string.IsNullOrEmpty(InputCash) ? "3" : "0,3";
                    if (PayTypes == 5) { set = "0"; }
                    PayTerminal = 1;
                    PayTypes = PayTypes == 5 ? 0 : 5;
                    break;
                // Key "4" toggles card mode: from 2 or 3 back to 0, otherwise into 2.
                case "4":  //现金券卡支付
                    if (PayTypes == 2 || PayTypes == 3)
                    {
                        set = "0";
                    }
                    else
                    {
                        set = "4";
                    }
                    PayTypes = (PayTypes == 2 || PayTypes == 3) ? 0 : 2;
                    PayTerminal = 1;
                    break;
                // Key "5" toggles signer mode 1 on terminal 1. Pressed while type 1 runs on
                // terminal 0, it keeps type 1 and moves it to terminal 1.
                case "5":

                    set = (PayTypes == 1 && PayTerminal == 1) ? "0" : "5";
                    PayTypes = (PayTypes == 1 && PayTerminal == 1) ? 0 : 1;
                    PayTerminal = 1;
                    break;
            }
            #region 支付方式 显示逻辑
            // Every button is reset first, then those whose key appears in set are checked, opened
            // and shown. IsOpen and IsChecked are false just before the flip, so the flip sets
            // them true.
            foreach (var item in PayTypesAuList.Keys)
            {
                PayTypesAuList[item].IsUnChecked = true;
                PayTypesAuList[item].IsOpen = false;
                PayTypesAuList[item].ContentVb = System.Windows.Visibility.Collapsed;
                PayTypesAuList[item].IsChecked = false;
                PayTypesAuList[item].IsSupport = System.Windows.Visibility.Visible;
                if (set.Contains(item))
                {
                    PayTypesAuList[item].IsOpen = !PayTypesAuList[item].IsOpen;
                    PayTypesAuList[item].IsChecked = !PayTypesAuList[item].IsChecked;
                    PayTypesAuList[item].ContentVb = System.Windows.Visibility.Visible;
                }
            }
            #endregion
            // Keys "3" and "4" are hidden when goods may not be paid by card or recharge is off,
            // and key "5" when margin is off. This changes only visibility, not PayTypes.
            if (CacheData.CardPayment.GoodsCost == 0 || !Cache.SysSettings.OpenRecharge) 
            {
                PayTypesAuList["3"].IsSupport = Visibility.Collapsed;
                PayTypesAuList["4"].IsSupport = Visibility.Collapsed;
            }

            if (!Cache.SysSettings.OpenMargin)
            {
                PayTypesAuList["5"].IsSupport = Visibility.Collapsed;
            }
            //如果支付方式为 充值卡+全款 或者 支付终端 是 小票显示价格 或 option 显示价格
            //直接结算   共用其他通道 支付  不走 扫码流程 现金流程
            if (PayTypes == 3 || (PayTypes == 0 && (PayTerminal == 0 || PayTerminal == 3)) || (PayTypes == 4 && string.IsNullOrEmpty(InputCash)) )
            {
                return;
            }
            // Every mode that reaches here recomputes the split, which may also start or stop the
            // scanner.
            RefreshData();  //在改变支付方式  执行刷新订单数据   
        }

        /// <summary>
        /// 扫码定时事件响应
        /// </summary>
        private async void OnTimedEvent(object sender, EventArgs e)
        {
            // Runs the scanner read on a pool thread so the UI timer is not blocked. The lock in
            // HandleScanCode drops ticks that overlap a slow read.
            await Task.Run(new Action(HandleScanCode));
        }

        //扫码支付 线程调用
        private void PayThread(MerchantOrderModel model)
        {
            // Called from HandleScanCode after a customer code is read, with the branch chosen by
            // PayTypes. Any exception is logged and not rethrown.
            try
            {
                if (PayTypes == 6) ///微信、支付宝扫码支付
                {
                    //如果单号为空直接生成单号
                    if (string.IsNullOrEmpty(o2OPayNum))
                    {
                        o2OPayNum = OrderHelperUtil.GenerateOrderNo("P");
                    }
                    else
                    {
                        // An existing number has its first character dropped before being sent
                        // again.
                        o2OPayNum = o2OPayNum.Substring(1, o2OPayNum.Length - 1);
                    }
                    model.orderNumber = o2OPayNum;
                    // NewCreate registers the scan payment with the customer data collected in
                    // Cache.MerOrder. A result without O2O_trade_no counts as a failure, and its
                    // Remark is shown when present.
                    var entity = PaymentBll.Instance.NewCreate(model, 0, 0, 0, 0);
                    if (entity != null)
                    {
                        if (entity != null)
                        {
                            if (!string.IsNullOrEmpty(entity.O2O_trade_no))
                            {
                                Cache.CreatResModel = entity;  //生成二维码成功  赋值
                                //二维码生产成功 直接到切换微信支付
                                OnSettlementCommand(2);
                                O2OPaymentProcess.O2oPayNumber.Add(entity.O2O_trade_no);
                                o2OPayNum = entity.O2O_trade_no;
                                if (MainWindowVModel.DispatcherO2OTick != null && !MainWindowVModel.DispatcherO2OTick.IsEnabled)
                                {
                                    MainWindowVModel.DispatcherO2OTick.Start();
                                }
                            }
                            else
                            {
                                if (entity.Remark == null)
                                {
                                    Messages.ShowMessage("扫码失败！");
                                }
                                else
                                { 
                                    Messages.ShowMessage(entity.Remark); 
                                }
                                OrderModel.ScanCodeInfo = "扫码支付中断，请重试";
                            }
                        }

                    }
                    else
                    {
                        Messages.ShowMessage("结算失败！请重试！");
                    }
                }
                else if (this.PayTypes == 5)  //现金券支付验证
                {
                    // Mode 5 validates the scanned customer's mobile. Codes 1 to 4 show a message,
                    // reset the card and end the attempt. Code 0 stores the card and recomputes,
                    // and any other code does nothing.
                    int verifyResult = new OpenCardRecordBll().ValidateMobilenumber(ref _cardInfo, model.Mobile, Convert.ToInt32(CacheData.MerchantID),0);

                    if (verifyResult == 1)
                    {
                        Messages.ShowMessage("网络连接有误!");

                    }
                    else if (verifyResult == 2)
                    {
                        Messages.ShowMessage("获取用户现金券余额失败!");

                    }
                    else if (verifyResult == 3)
                    {
                        Messages.ShowMessage("现金券余额不足!");
                    }
                    else if (verifyResult == 4)
                    {
                        Messages.ShowMessage("此手机号尚未开充值卡，请先开卡!");
                    }
                    if (verifyResult == 1 || verifyResult == 2 || verifyResult == 3 || verifyResult == 4)
                    {
                        _cardInfo = new OpenCardRecordModel();
                        OrderModel.ScanCodeInfo = "扫码支付中断，请重试";
                        return;
                    }
                    else if (verifyResult == 0)
                    {
                        CardInfo = _cardInfo;
                        RefreshData();
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("SdSettlementVModel->PayThread", ex);
            }

        }

        /// <summary>
        /// 循环查询 微信或支付宝扫码支付
        /// </summary>
        private void WrapOrder(object sender, EventArgs e)
        {
            // Each second polls the status of o2OPayNum. A nonzero status ends polling and
            // finalizes through OnSettlementCommand(1), which saves the trade number, prints and
            // goes home.
            int status = PaymentBll.Instance.GetOrderStatus(o2OPayNum, "0");
            if (status != 0)    //如果状态大于0  表示已经交易成功 
            {
                //打开打印订单
                if (O2OPaymentProcess.DispatherO2OInfo != null && !O2OPaymentProcess.DispatherO2OInfo.IsEnabled)
                {
                    O2OPaymentProcess.DispatherO2OInfo.Start();
                }
               
                //流水号 过滤
                ClosePayStatusTick();

                // Stopping the tick first keeps later ticks from finalizing the same payment
                // again.
                OnSettlementCommand(1);  //扫码支付
            }
        }

        //进入页面  切换支方式式  或者 取消后 清空
        private void ClearOrder(object parameter, bool isclearall)
        {
            // The full clear, used on entry, cancel and success, zeroes the amounts, phone, card,
            // scan text and trade number and unchecks all buttons. It then calls
            // OnSwitchPayCommand(0), which calls back here with isclearall false.
            if (isclearall)
            {
                OrderModel.PayAccount = OrderModel.ShiSAmount = OrderModel.RecCardMoney = 0;
                OrderModel.MobileNum = string.Empty;
                CardInfo = new OpenCardRecordModel();
                OrderModel.ScanCodeInfo = string.Empty;
                Cache.CreatResModel = new CreatResModel();
                // ForAll blocks until every item is done, so all flags are false before
                // OnSwitchPayCommand runs.
                PayTypesAuList.AsParallel().ForAll(x =>
                {
                    x.Value.IsChecked = false;
                });
                OnSwitchPayCommand(0);
            }
            else
            {
                // Typed cash survives only when moving to key "2" or "3". Any other key, including
                // "0", empties it.
                if (parameter.ToString() != "2" && parameter.ToString() != "3" && !string.IsNullOrEmpty(InputCash))   //2016-11-19 支付方式是 充值卡 或 充值卡+全款 使用
                {
                    InputCash = string.Empty;  //清空手动更改的金额
                }
                // Substring test on a single digit. Going from types 2, 3 or 5 to a nonzero key
                // drops the phone and card record, for example type 2 with key "4".
                if ("2,3,5".Contains(this.PayTypes.ToString()) && Convert.ToInt32(parameter) != 0) //如果支付方式从充值卡 或  充值卡+全款   改变其他方式结算 
                {
                    OrderModel.MobileNum = string.Empty;
                    CardInfo = new OpenCardRecordModel();
                }
                //如果支付方式从签单改变其他方式结算 
                if (this.PayTypes == 1 && parameter.ToString() != "0")
                {
                    // Key "0" keeps the chosen signer, because it can turn signer mode 1 into 4.
                    // Any other key forgets the signer.
                    MarCustM = new MarginCustomerModel();
                } 
                OrderModel.PayAccount = OrderModel.ShiSAmount = OrderModel.RecCardMoney = 0;
                OrderModel.ScanCodeInfo = string.Empty;
            }
        }

        //ZXING 控件 窗体关闭执行 关闭二维码订单
        private void CheckQrStatus()
        {
            // Acts only when a trade number exists. A paid order is reported and kept. Otherwise
            // the order is cancelled, the number is forgotten only when cancel returns 1, and the
            // O2O tick is stopped.
            if (!string.IsNullOrEmpty(Cache.CreatResModel.O2O_trade_no))
            {
                int status = PaymentBll.Instance.GetOrderStatus(Cache.CreatResModel.O2O_trade_no, "0");
                if (status != 0)
                {
                    Messages.ShowMessage("该订单已支付！");
                    return;
                }
                status = PaymentBll.Instance.CancelOrder(Cache.CreatResModel.O2O_trade_no);
                if (status == 1)
                {
                    Cache.CreatResModel = new CreatResModel();
                }
                if (MainWindowVModel.DispatcherO2OTick != null && MainWindowVModel.DispatcherO2OTick.IsEnabled)
                {
                    MainWindowVModel.DispatcherO2OTick.Stop();
                }
            }
        }

        /// <summary>
        /// 处理扫码支付
        /// </summary>
        /// <returns></returns>
        private bool IsPayment()
        {
            // Returns true only while o2OPayNum still reports status 0, and stops the O2O tick
            // first. A nonzero status makes OnSettlementCommand refuse a second payment.
            int status = PaymentBll.Instance.GetOrderStatus(o2OPayNum, "0");
            if (status != 0) return false;
            ClosePayStatusTick();
            return true;
        }


        private void RefreshData()
        {
            // Splits the due amount: typed cash goes to PayAccount and the rest to the part for
            // the current mode. For example, due 30 with cash "10" hands 20 to CashShop, CashCode
            // or CashCodeCard.
            double amount = 0; //计算应收现金金额
            OrderModel.PayAccount = Convert.ToDouble(string.IsNullOrEmpty(_inputCash) ? "0" : _inputCash);
            amount = OrderModel.YingSAmount - (OrderModel.PayAccount.HasValue ? OrderModel.PayAccount.Value : 0);
            // Terminals 0 and 3 always treat the rest as cash. Terminal 1 picks the handler by
            // type, and type 0 leaves RecCardMoney unchanged.
            switch (PayTerminal)
            {
                case 0://收银台结算
                case 3://待结算打印模式
                    CashShop(amount);
                    break;
                case 1:       //删单模式
                    switch (PayTypes)
                    {
                        case 1:
                            CashShop(amount);
                            break;
                        case 2://充值卡支付
                            CashCodeCard(amount);
                            break;
                        case 3://充值卡支付+全款
                            CashCodeCard(amount);
                            break;
                        case 4://现金券支付全款
                            CashShop(amount);
                            break;
                        case 5:// APP 支付充值卡
                            CashCodeCard(amount);   //计算充值卡 金额 走流程 跟充值卡支付流程一样
                            break;
                        case 6:
                            CashCode(amount);
                            break;
                    }
                    break;
            }
            // Must follow the split, since paid and change read RecCardMoney.
            SetTotal();
            //如果选择的支付清单中存在APP充值卡或者充值卡支付
            if (PayTypesAuList["2"].IsChecked ||PayTypesAuList["3"].IsChecked)
            {
                //CardInfo.PhoneNum 否则表示 通过电话验证未生成充值卡
                //充值卡支付开启扫码验证逻辑 ，前提是还没有验证手机号信息 
                if (CardInfo.PhoneNum == null)
                {
                    StartScancodeDevice();
                }
            }
            //如果生成二维码 没有返回二维码值  或者未验证APP充值卡信息  扫码器关闭 
            if (string.IsNullOrEmpty(Cache.CreatResModel.O2O_trade_no) && PayTypes != 6 && PayTypes != 5)
            {
                // Keys "2" and "3" set types 6 and 5, so a scanner started above for them is not
                // closed here.
                CloseScancodeDevice();
            }
        }

        //付款时候验证 手机号
        private void OnValidateCommand(object para)
        {

            // Checks run in order: network, empty phone, phone format, then server validation,
            // which fills _cardInfo by reference.
            if (!TelteTix.Billards.Common.Util.InternetState.IsConnectedInternet())
            {
                Messages.ShowMessage("网络异常，请选择其他方式支付！");
                return;
            }
            if (string.IsNullOrEmpty(OrderModel.MobileNum))
            {
                Messages.ShowMessage("请输入手机号码！"); return;
            }
            if (!CaptchaLibrary.IsboolPhones(OrderModel.MobileNum))
            {
                Messages.ShowMessage("请输入正确格式的手机号码！"); return;
            }

            // Code 0 accepts the card and recomputes. Codes 1 to 4 show a message and stop, and
            // any other code leaves everything as it was.
            int verifyResult = new OpenCardRecordBll().ValidateMobilenumber(ref _cardInfo, OrderModel.MobileNum, Convert.ToInt32(CacheData.MerchantID),0);

            if (verifyResult == 1)
            {
                Messages.ShowMessage("网络连接有误!");

            }
            else if (verifyResult == 2)
            {
                Messages.ShowMessage("获取用户充值卡余额失败!");

            }
            else if (verifyResult == 3)
            {
                Messages.ShowMessage("用户已经购买充值项目!");
            }
            else if (verifyResult == 4)
            {
                Messages.ShowMessage("此手机号尚未开充值卡，请先开卡!");
            }
            if (verifyResult == 1 || verifyResult == 2 || verifyResult == 3 || verifyResult == 4)
            {
                return;
            }
            else if (verifyResult == 0)
            {
                CardInfo = _cardInfo;
                RefreshData();
            }
        }

        //充值卡支付时 更改了充值卡手机号   将原来的卡验证信息 清空

        private void OnPhoneChangedCommand(object pard)
        {
            // Only a previously verified card is dropped; editing an unverified phone changes
            // nothing. In card modes the recompute then sets the card share back to zero.
            if (CardInfo != null)
            {
                if (CardInfo.PhoneNum != null)
                {
                    CardInfo = new OpenCardRecordModel();
                    RefreshData();
                }
            }
        }
        /// <summary>
        /// 现金金额
        /// </summary>
        /// <param name="amount"></param>
        private void CashShop(double amount)
        {
            // A rest of zero or less means typed cash covers the bill. For example, due 30 with
            // cash "35" gives -5: the cash or signer button is unchecked, the display strings are
            // emptied and the mode resets to terminal 1, type 0.
            if (amount <= 0)
            {
                OrderModel.RecCardMoney = 0;
                if (PayTerminal == 0)
                {
                    PayTypesAuList["1"].IsChecked = false;
                    PayTypesAuList["1"].ContentVb = Visibility.Collapsed;
                }
                else
                {
                    PayTypesAuList["5"].IsChecked = false;
                    PayTypesAuList["5"].ContentVb = Visibility.Collapsed;
                }
                OrderModel.ShopAccount = OrderModel.JuBaoAccount = OrderModel.MarginAccount = string.Empty;

                PayTerminal = 1;
                PayTypes = 0;
            }
            else
            {
                // Otherwise the rest is shown on the cash line for terminal 0 and as the margin
                // amount for other terminals.
                OrderModel.RecCardMoney = amount;
                if (PayTerminal == 0)
                {
                    OrderModel.JuBaoAccount = Plug.DoubleFormatDount(OrderModel.RecCardMoney).ToString();
                }
                else
                {
                    OrderModel.MarginAccount = Plug.DoubleFormatDount(OrderModel.RecCardMoney).ToString();
                }
            }
        }
        /// <summary>
        /// 扫码支付金额  微信/支付宝
        /// </summary>
        /// <param name="amount"></param>
        private void CashCode(double amount)
        {
            // The scan share is the rest floored at zero, so a rest of -5 becomes 0 and a rest of
            // 20 stays 20.
            if (amount <= 0)
            {
                OrderModel.RecCardMoney = 0;
                OrderModel.RcCodeAccount = Plug.DoubleFormatDount(OrderModel.RecCardMoney).ToString();
            }
            else
            {
                OrderModel.RecCardMoney = amount;
                OrderModel.RcCodeAccount = Plug.DoubleFormatDount(OrderModel.RecCardMoney).ToString();
            }
            // Key "0" is closed and collapsed while scan pay is active.
            PayTypesAuList["0"].IsUnChecked = false;
            PayTypesAuList["0"].IsOpen = false;
            PayTypesAuList["0"].ContentVb = Visibility.Collapsed;
        }

        /// <summary>
        /// 充值卡金额
        /// </summary>
        /// <param name="amount"></param>
        private void CashCodeCard(double amount)
        {

            double totalMoney = 0;   //充值卡可使用总余额
            // With nothing left, the card share is zero, and card plus cash (3) falls back to 0
            // with key "4" collapsed.
            if (amount <= 0)
            {
                OrderModel.RecCardMoney = 0;
                OrderModel.CardAccount = OrderModel.RcCardAccount = OrderModel.RecCardMoney.ToString();
                if (PayTypes == 3)
                {
                    PayTypesAuList["4"].IsChecked = false;
                    PayTypesAuList["4"].ContentVb = Visibility.Collapsed;
                    PayTypes = 0;
                }
            }
            else
            {

                //有验证才触发到这里
                if (_cardInfo != null && _cardInfo.PhoneNum != null)
                {
                    //商品充值本金 支付
                    double first = 0;
                    //商品充值赠送 支付
                    double second = 0;
                    //赠送金支付
                    double donateM = 0;
                    //订单
                    OrdersModel order = new OrdersModel();
                    // Runs only for a verified card, one with PhoneNum set. Cache.CheckCardPay
                    // splits the payable into three parts and sets CardPayIsenough, and their sum
                    // is then capped by the balance and the due amount.
                    ConvertJieToOrder(ref order);
                    //主要计算
                    Cache.CheckCardPay(_cardInfo, order, ref first, ref second, ref donateM,ref  CardPayIsenough);
                    //充值卡付款总额  
                    double cardAmount = (first + second + donateM);
                    //卡内所有金额之和
                    totalMoney = (_cardInfo.CardBalance ?? 0) + _cardInfo.TotalDonateMoney;
                    //如果算出来的实际付款额大于卡内余额 则选实付为卡内总余额
                    if (cardAmount > totalMoney)
                    {
                        cardAmount = totalMoney;
                    }
                    // For example, a card total of 50, a computed 40, due 30 and cash "10": 40 ≥
                    // 30, so the share becomes 30 - 10 = 20. The next check finds 20 + 10 is not
                    // above 30, so it stays 20.
                    cardAmount = cardAmount >= OrderModel.YingSAmount ? OrderModel.YingSAmount - Convert.ToDouble(string.IsNullOrEmpty(InputCash) ? "0" : InputCash) : cardAmount;
                    if (cardAmount + Convert.ToDouble(string.IsNullOrEmpty(InputCash) ? "0" : InputCash) > OrderModel.YingSAmount)
                    { cardAmount = OrderModel.YingSAmount - Convert.ToDouble(string.IsNullOrEmpty(InputCash) ? "0" : InputCash); }
                    cardAmount = Plug.DoubleFormatDount(cardAmount);
                    //最终为实际支付额
                    OrderModel.RecCardMoney = Plug.DoubleFormatDount(cardAmount);
                    // Remaining balance for the receipt, 50 - 20 = 30 in the example above.
                    SdOrderInfo.CardBalance = Convert.ToDecimal((_cardInfo.CardBalance ?? 0) + _cardInfo.TotalDonateMoney - OrderModel.RecCardMoney);
                    // Mode 5 shows the amount on the APP line, and the other modes on the card
                    // line.
                    if (PayTypes == 5)
                    {
                        OrderModel.RcCardAccount = "¥ " + cardAmount;
                    }
                    else
                    {
                        OrderModel.CardAccount = "¥ " + cardAmount;
                    }
                }
                else
                {
                    // An unverified card pays nothing, and both card strings are emptied.
                    OrderModel.RecCardMoney = 0;
                    OrderModel.CardAccount = OrderModel.RcCardAccount = string.Empty;
                }
            }
            if (PayTypes == 5)
            {
                PayTypesAuList["0"].IsUnChecked = false;
                PayTypesAuList["0"].IsOpen = false;
                PayTypesAuList["0"].ContentVb = Visibility.Collapsed;
            }
            // Copies the verified phone into the phone box. For an unverified card this clears it.
            OrderModel.MobileNum = _cardInfo.PhoneNum;
        }

        /// <summary>
        /// 签单
        /// </summary>
        public bool DealMarginCust(MarginCustomerModel para)
        {
            // Called with the chosen signer, and null is refused with false. If an online pay
            // number is pending and its poll is stopped, polling resumes.
            if (para == null) { return false; }
            MarCustM = para;
            if (!string.IsNullOrEmpty(o2OPayNum) && MainWindowVModel.DispatcherO2OTick != null && !MainWindowVModel.DispatcherO2OTick.IsEnabled)
            {
                MainWindowVModel.DispatcherO2OTick.Start();
            }
            return true;
        }
        /// <summary>
        /// ordersmodel被改成了 jiesuanmodel  但结算时最好还是写成 orders
        /// </summary>
        /// <param name="order"></param>
        private void ConvertJieToOrder(ref OrdersModel order)
        {
            // Copies the category amounts that CheckCardPay needs into a scratch order. The saved
            // SdOrderInfo is filled separately.
            order.DrinkAmounts = OrderModel.ShanPinAccount;
            order.StandAmount = OrderModel.KanTaiAccount;
            order.MasterAmmount =OrderModel.PeiLianAccount;
            order.BentoAmount = OrderModel.WaiMaiAccount;
            order.RateAmounts = OrderModel.BallTableAmount;
        }

        /// <summary>
        /// 结算钱
        /// </summary>
        /// <param name="status"></param>
        private void OnSettlementCommand(object status)
        {
            // Null comes from the button. It proceeds only while IsPayment sees the online number
            // still unpaid.
            if (status==null)
            {
                if (!IsPayment())
                {
                    Messages.ShowMessage("订单已支付，请勿重复支付！");
                    return;
                }
            }
            else if (status.ToString() == "1") //如果是微信支付回调触发打印 继续执行 走已付款流程
            {
                // Status 1 comes from WrapOrder. The trade number is saved against the existing
                // order, the stored order is reloaded and printed, and the screen closes without
                // saving again.
                List<Guid> ids = new List<Guid>();
                ids.Add(SdOrderInfo.OrId);
                _orderBll.SaveO2ONo(ids.ToArray(), o2OPayNum, 1);
                var model = new ProductBll().GetOrderInfo(SdOrderInfo.OrId);
                GetSandanBuyBack(true, model);
                GoHomePage();
                return;
            }

            //如果支付单号为 空
            if (status == null && SdOrderInfo.OrId == Guid.Empty)   // 如果是收银台直接结算情况 现在会话消息发出来单号是自动生成 但放入列表的不是。
            {
                SdOrderInfo.OrderNumber = GenerateMaxOrderNo();
            }
            else if (status != null && SdOrderInfo.OrId == Guid.Empty)
            {
                // Status must be a boxed int here. A QR bill (0) and a scan (2) also get a number
                // on first save, and status 1 never reaches this point.
                if ((int)status == 0 || (int)status == 2)
                {
                    SdOrderInfo.OrderNumber = GenerateMaxOrderNo();
                }
            }
            if (status == null)
            {
                // From here, status is the stored order status, and a button press saves as Saled.
                status = (int)WHS_Status.Saled;
            }
            DateTime date = CacheData.StampToDateTime();
            if (SdOrderInfo == null)
            {
                SdOrderInfo = new OrdersModel();
            }
            SdOrderInfo.BuyModelList = BuyedList;
            SdOrderInfo.TranNo = Cache.TranNo;
            SdOrderInfo.CreatedBy = SdOrderInfo.ModifiedBy = CacheData.UserInfo.UserName.ToString(); ;
            SdOrderInfo.MerId = Cache.UserInfo.MerId;
            // DrinkAmounts holds the whole amount due. SaveOrder compares it with ShiSAmount to
            // demand full payment.
            SdOrderInfo.DrinkAmounts = OrderModel.YingSAmount;
            SdOrderInfo.Customer = CustomerType.Retails.ToString();
            SdOrderInfo.CustomerType=(byte)CustomerType.Retails;
            SdOrderInfo.AccountsAmounts = OrderModel.YingSAmount;
            SdOrderInfo.RecCardMoney = OrderModel.RecCardMoney;
            SdOrderInfo.PaidAmounts = OrderModel.ShiSAmount;
            SdOrderInfo.Change = OrderModel.ZhaoLAccount;
            SdOrderInfo.PayNumber =Cache.CreatResModel.O2O_trade_no;
            SdOrderInfo.MobileNum = OrderModel.MobileNum;
            if (PayTypes == 1 || PayTypes == 4)  // 签单结算
            {
                // Signer modes 1 and 4 on terminal 1 record the rest as margin under the signer's
                // id, name and phone, and zero RecCardMoney.
                if (PayTerminal == 1)   //非退台模式
                {
                    SdOrderInfo.Margin = OrderModel.RecCardMoney;
                    SdOrderInfo.MarginId = MarCustM.Gid;
                    SdOrderInfo.MarginName = MarCustM.MarginName;
                    SdOrderInfo.MobileNum = MarCustM.Phone;
                    SdOrderInfo.RecCardMoney = 0;          //避免签单用  充值卡金额一起结算
                }
            }
            SdOrderInfo.PayTerminal = PayTerminal;
            SdOrderInfo.ModifiedOn = SdOrderInfo.CreatedOn = date;
            SdOrderInfo.Status = (int)status;
            // A new id is made only once. Afterwards OnCreatQrCodeCommand sees a non-empty OrId
            // and only restarts status polling.
            if (SdOrderInfo.OrId == Guid.Empty)
            {
                SdOrderInfo.OrId = Guid.NewGuid();
            }


            // Status 0 (a printed QR bill, pay type 9) and status 2 (a scan, pay type 6) store the
            // order unpaid with its pay type; the payment checks in SaveOrder are skipped.
            if ((int)status == 2 || (int)status == 0)  //如果订单状态 是待结账 或 挂单中
            {
                SdOrderInfo.PayType = (int)status == 0 ? 9 : PayTypes;
                new ProductBll().GetSandanBuy(SdOrderInfo);
               
                return;
            }
            // Every other status goes through the validations in SaveOrder.
            SaveOrder();

        }

        //转换 刷卡支付类型为 APP支付类型
        private void ConvertPayType()
        {
            //如果是APP充值卡支付再判定  是否是部分付款如果是送金 走充值卡付款 否则 走APP支付
            if (PayTypes == 5 && OrderModel.RecCardMoney != OrderModel.YingSAmount)
            {
                // APP card pay is saved as card plus cash (3) when the card share differs from the
                // due amount, for example 20 of 30. It is saved as plain card (2) when it covers
                // all 30.
                PayTypes = 3;
            }

            else if (PayTypes == 5)
            {
                PayTypes = 2;
            }
        }
        /// <summary>
        /// 保存订单
        /// </summary>
        private void SaveOrder()
        {
            // Guards run in order. APP mode needs a scanned card, card modes need a phone and a
            // verified card, signer modes on terminal 1 need a signer, and the due amount must be
            // paid.
            if (PayTypes == 5 && _cardInfo.PhoneNum == null)
            {
                Messages.ShowMessage("请扫取APP二维码!"); return;
            }
            if (PayTypes == 3 || PayTypes == 2)
            {
                //将充值卡支付的 支付流程改为 APP充值卡支付流水与充值卡支付流水一致
                if (CardInfo != null)
                {
                    if (string.IsNullOrEmpty(OrderModel.MobileNum))
                    {
                        Messages.ShowMessage("请输入手机号码！"); return;
                    }

                    if (CardInfo.PhoneNum == null)
                    {
                        Messages.ShowMessage("请验证手机号码!");
                        return;
                    }
                }
            }

            if ("1,4".Contains(PayTypes.ToString()) && MarCustM.Gid == Guid.Empty && PayTerminal == 1)  //如果是签单结算并且没有选择签单人
            {
                Messages.ShowMessage("请选择签单人!"); return;
            }

            // An underpayment with a verified card runs CardPayMessage, which explains why the
            // card fell short, instead of the plain demand for full payment.
            if (SdOrderInfo.DrinkAmounts > OrderModel.ShiSAmount)
            {

                if (PayTypes == 2 || PayTypes == 3 || PayTypes == 5)
                {
                    if (!string.IsNullOrEmpty(CardInfo.PhoneNum))    //则表示手机号已经验证过 判断 充值卡信息完整性
                    {
                        CardPayMessage(SdOrderInfo);                 //提示用户是否选择其他支付方式付款

                        return;
                    }
                }
                Messages.ShowMessage("请付清全款"); return;
            }
            #region 付款方式转换
            ConvertPayType();   //转换 刷卡支付方式为 APP支付方式
            #endregion

            // The converted mode is stored. Terminal 0 or 3 with no typed cash stores no pay type.
            SdOrderInfo.PayType = PayTypes;
            if (PayTerminal == 0 || PayTerminal == 3)
            {
                if (string.IsNullOrEmpty(InputCash)) //如果是小票打印 或 打印全部标题  支付方式为 空 已打印小票
                {
                    SdOrderInfo.PayType = null;
                }
            }
           
            // Offline, only card types 2 and 3 are blocked. After conversion this includes the APP
            // mode.
            if (!TelteTix.Billards.Common.Util.InternetState.IsConnectedInternet())
            {
                if (PayTypes == 2 || PayTypes == 3)
                {
                    Messages.ShowMessage("网络异常，请选择其他方式支付！"); return;
                }
            }
            bool bResult = new ProductBll().GetSandanBuy(SdOrderInfo);
            if (bResult)
            {
                // Printing runs on a pool thread while the UI thread shows success and navigates
                // home.
                Task.Run(() => GetSandanBuyBack(bResult, SdOrderInfo));
                GoHomePage();
            }
            else
            {
                Messages.ShowMessage("购买失败,请重试");
            }
        }

        //结算成功  关闭打印机  返回主页 清空Order
        private void GoHomePage()
        {
            // The full clear runs before navigation, so the next visit starts at key "0" with no
            // amounts, and the scanner is closed as well.
            Messages.ShowMessage("购买成功");
            ClearOrder(null,true);

            TelteTix.Billards.Common.Util.InternetState.CloseDevice();
            NavAllCommand.Execute(new Dictionary<string, object> { { "navid", "H001001" } });
        }


        //取消退出结算界面时  清空order 和机器
        private void OnCancelCommand(object parameter)
        {
            // With isclearall true the parameter is not read. After clearing, the goods total is
            // recomputed from BuyedList, since the clear zeroed the paid amounts.
            ClearOrder(0, true);
            CloseScancodeDevice();  //清空扫枪
                GetGoodOrder();     //第二次进入执行OnTimeEvent逻辑 重置标题
          
        }

        /// <summary>
        /// 购买成功后 打印商品小票
        /// </summary>
        /// <param name="result"></param>
        /// <param name="order"></param>
        private void GetSandanBuyBack(bool result, OrdersModel order)
        {
            // Receipts print only when personal drink printing is on, and twice when PrintTwo is
            // set. Each copy is built from the order as saved.
            int printCount = 1;
            if (Cache.SysSettings != null && Cache.SysSettings.IsPersonalDrinkPrint)
            {
                printCount = Cache.SysSettings.PrintTwo ? 2 : 1;   //是否打印两联
                for (int i = 0; i < printCount; i++)
                {
                    PrintModel printModel = new PrintModel();
                    printModel.Drinks = order.BuyModelList.ToList();
                    if (order.BuyModelList.ToList() == null || order.BuyModelList.ToList().Count == 0)
                    {
                        LogHelper.WriteLog(new LogMessage { UserId = 0, UserName = "Print" });
                    }
                    printModel.Order = new ExtendOrdersModel();
                    OrdersModel printOrder = printModel.Order;
                    printOrder.ModifiedOn = order.ModifiedOn;
                    printOrder.MobileNum = order.MobileNum;
                    printOrder.PayType = order.PayType;
                    printOrder.PayTerminal = order.PayTerminal;
                    // The goods total on the receipt is recomputed from the lines, while the
                    // billed amount copies the order's DrinkAmounts.
                    printOrder.DrinkAmounts = order.BuyModelList.Sum(p => p.Price * p.Number);
                    printOrder.AccountsAmounts = order.DrinkAmounts;
                    printOrder.PaidAmounts = order.PaidAmounts;
                    printOrder.Change = order.Change;
                    printOrder.OrderNumber = order.OrderNumber;
                    // Missing card or margin amounts print as 0.
                    printOrder.RecCardMoney = order.RecCardMoney ?? 0;
                    printOrder.Margin = order.Margin ?? 0;
                    printOrder.CardBalance = order.CardBalance;
                    printOrder.PayTypeName = OrderBll.GetPayTypeName(order);
                    PrintHelper.PrintDrinks(printModel, Cache.SysSettings);
                }
            }
        }

        /// <summary>
        /// 生成最大的订单编号
        /// </summary>
        /// <returns></returns>
        public static string GenerateMaxOrderNo()
        {
            // The next number is the stored maximum plus one, so 1024 gives "1025".
            var setb = new SysSettingBll();
            return (setb.GetMaxOrderNumber() + 1).ToString();

        }
        private bool StartScancodeDevice()
        {
            // Opens the scanner and starts the read tick. Results -2 and 6 stop the tick again and
            // show the disconnected-device message; any other result shows the waiting text.
            int result = TelteTix.Billards.Common.Util.InternetState.StartDevice();
            if (MainWindowVModel.DispatcherTick != null && !MainWindowVModel.DispatcherTick.IsEnabled)
            {
                MainWindowVModel.DispatcherTick.Start();
            }
            if (result == -2 || result == 6)
            {
                MainWindowVModel.DispatcherTick.Stop();
                Messages.ShowMessage("设备已断开，请重新连接设备！");
                return false;
            }
            else
            { OrderModel.ScanCodeInfo = "等待扫码...."; }

            return true;

        }

        /// <summary>
        /// 关闭扫码设备
        /// </summary>
        private void CloseScancodeDevice()
        {
            // Closing the device and stopping the tick together keeps HandleScanCode from polling
            // a closed scanner.
            TelteTix.Billards.Common.Util.InternetState.CloseDevice();
                if (MainWindowVModel.DispatcherTick != null && MainWindowVModel.DispatcherTick.IsEnabled)
            {
                MainWindowVModel.DispatcherTick.Stop();
            }

        }
        /// <summary>
        /// 关闭微信支付宝支付等待流水号 支付微信结账 进行 Tick 状态
        /// </summary>
        private void ClosePayStatusTick()
        {
            // Stops only the O2O payment poll. The QR status timer and the shared O2O info timer
            // are left as they are.
            if (MainWindowVModel.DispatcherO2OTick != null && MainWindowVModel.DispatcherO2OTick.IsEnabled)
            {
                MainWindowVModel.DispatcherO2OTick.Stop();
            }
        }

        /// <summary>
        /// 充值卡 支付提醒
        /// </summary>
        private void CardPayMessage(OrdersModel orderModel)
        {

            // Explains a card shortfall. It runs only for a verified card and only when the billed
            // amount exceeds the card share.
            if (string.IsNullOrEmpty(CardInfo.PhoneNum))
            {
                return;
            }
            bool showMes; //提示费用不足框
            if (orderModel.AccountsAmounts > orderModel.RecCardMoney)
            {
                showMes = true;
                // Any category with an amount whose card-payment setting is 0 blocks card pay. For
                // example, goods of 30 with GoodsCost 0 yield the full-payment message.
                if (orderModel.DrinkAmounts > 0 && CacheData.CardPayment.GoodsCost == 0)     //饮料银两  允许充值卡支付吗？
                {
                    showMes = false;
                }
                if (orderModel.MasterAmmount > 0 && CacheData.CardPayment.SparringCost == 0)   //陪练银两  允许充值卡支付吗？
                {
                    showMes = false;
                }
                if (orderModel.BentoAmount>0 && CacheData.CardPayment.TakeawayCost == 0)  //外卖银两  允许充值卡支付吗？
                {
                    showMes = false;
                }
                if (orderModel.StandAmount > 0 && CacheData.CardPayment.KantaiCost == 0)  //看台/包间银两  允许充值卡支付吗？
                {
                    showMes = false;
                }
                if (!showMes)
                {
                    Messages.ShowMessage("部分消费类型不支持充值卡支付，请付清全款！");
                }
                // Independently, CardPayIsenough from the last CashCodeCard run adds the balance
                // warning, so both messages can appear.
                if (!CardPayIsenough)
                {
                    Messages.ShowMessage("充值卡本金或赠送金不足，暂无法支付！");
                }
            }
        }


        private void SearchOrderStaus(object sender, EventArgs e)
        {
            try
            {
                // Offline, this poll stops and the QR status text is cleared.
                if (!TelteTix.Billards.Common.Util.InternetState.IsConnectedInternet())
                {
                    Messages.ShowMessage("网络异常，生成二维码失败！");
                    if (MainWindowVModel.DispatcherOrderStatus != null && MainWindowVModel.DispatcherOrderStatus.IsEnabled)
                    {
                        MainWindowVModel.DispatcherOrderStatus.Stop();
                    }
                    OrderModel.ScanQrCodeInfo = string.Empty;
                    return;
                }
                OrderModel.ScanQrCodeInfo = "生成二维码中...";
                // The data of the sync response is parsed as JSON and its IsSynch flag read. A
                // null parse returns early, and the poll tries again on the next tick.
                var result = CommandBll.GetPayNumSyncStatus(o2OPayNum);
                bool isSynch = false;
                if (result != null)
                {
                    var syncInfo = JsonHelper.JsonLinq(result.data.ToString());
                    if (syncInfo == null) { return; }
                    isSynch = (bool)syncInfo["IsSynch"];
                }

                // Once synced, polling stops, the number is tracked and the QR bill is printed
                // with the saved image path. The trade number is then forgotten and payment
                // polling through WrapOrder begins.
                if (isSynch)
                {
                    if (MainWindowVModel.DispatcherOrderStatus != null && MainWindowVModel.DispatcherOrderStatus.IsEnabled)
                    {
                        MainWindowVModel.DispatcherOrderStatus.Stop();
                    }
                    OrderModel.ScanQrCodeInfo = "打印中...";
                    if (!O2OPaymentProcess.O2oPayNumber.Contains(o2OPayNum))
                    {
                        O2OPaymentProcess.O2oPayNumber.Add(o2OPayNum);
                    }
                    SdOrderInfo.Qrfilepath = QrFilePath;
                    List<OrdersModel> list = new List<OrdersModel>();
                    list.Add(SdOrderInfo);
                    new PrintBll().PrintOrderQr(list);

                    Cache.CreatResModel = new CreatResModel();

                    if (O2OPaymentProcess.DispatherO2OInfo != null && !O2OPaymentProcess.DispatherO2OInfo.IsEnabled)
                    {
                        O2OPaymentProcess.DispatherO2OInfo.Start();
                    }

                    if (MainWindowVModel.DispatcherO2OTick != null && !MainWindowVModel.DispatcherO2OTick.IsEnabled)
                    {
                        MainWindowVModel.DispatcherO2OTick.Start();
                    }
                    OrderModel.ScanQrCodeInfo = string.Empty;
                }
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// 生成二维码
        /// </summary>
        /// <returns></returns>
        private void OnCreatQrCodeCommand(object parameter)
        {
            try
            {
                OrderModel.ScanQrCodeInfo = "生成二维码中... ";
                // An order already saved only restarts the status poll, so repeated presses keep
                // the same number.
                if (SdOrderInfo.OrId != Guid.Empty)
                {
                    if (MainWindowVModel.DispatcherOrderStatus != null && !MainWindowVModel.DispatcherOrderStatus.IsEnabled)
                    {
                        MainWindowVModel.DispatcherOrderStatus.Start();
                    }
                    return;
                }
                // The Z-prefixed number goes into the QR content URL, and the image path is kept
                // for printing.
                o2OPayNum = "Z" + OrderHelperUtil.GenerateOrderNo("P"); ;
                string content = CacheData.O2OServerUrl + "?oid=" + o2OPayNum + "&t=4&o2o";
                QrFilePath = InternetState.CreateCode_Simple(content);
                Cache.CreatResModel.O2O_trade_no = o2OPayNum;
                // OnSettlementCommand(0) saves the order unpaid with pay type 9 before polling
                // starts.
                OnSettlementCommand(0);
                if (MainWindowVModel.DispatcherOrderStatus != null && !MainWindowVModel.DispatcherOrderStatus.IsEnabled)
                {
                    MainWindowVModel.DispatcherOrderStatus.Start();
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported to the user.
                LogHelper.ErrorLog("SdSettlementVModel->OnCreatQrCodeCommand", ex, true);
                Messages.ShowMessage("生成二维码失败！");
                return;
            }


        }
        /// <summary>
        /// Parameterless override, left empty. All setup is in the three-argument LoadData.
        /// </summary>
        public override void LoadData()
        {
        }

        /// <summary>
        /// 响应编码器事件
        /// </summary>
        private static object _onTimeLock = new object();
        private void HandleScanCode()
        {
            // The lock is static and shared across instances. A tick arriving while a read still
            // runs returns at once, and Exit is reached only after TryEnter succeeded.
            if (!Monitor.TryEnter(_onTimeLock))  //独占式锁
            {
                return;
            }
            try
            {
                string code = InternetState.GetDecodeString();
                // An empty read or "-2" means there is nothing to process on this tick.
                if (code.Length > 0 && code != "-2")
                {
                    bool isConnectedInternet = TelteTix.Billards.Common.Util.InternetState.IsConnectedInternet();
                    if (isConnectedInternet)
                    {
                        var userOut = ScanPayHelper.GetUserFromQR(code);  //解析条形码 得到用户信息用户编码非法抛出异常
                        // A null result or one with an empty user name counts as a failed scan and
                        // keeps the device open for another try.
                        if (userOut == null || string.IsNullOrEmpty(userOut.UserName))
                        {
                            OrderModel.ScanCodeInfo = "扫码失败  请重试！";
                            return;
                        }
                        // After a valid code the scanner and read tick stop, so one customer is
                        // handled per scan.
                        InternetState.CloseDevice();                     //关闭编码器
                        MainWindowVModel.DispatcherTick.Stop();          //关闭 Tick 适用于小程序

                        Cache.MerOrder.UserName = userOut.UserName;
                        Cache.MerOrder.UserID = userOut.UserID;
                        Cache.MerOrder.CardNo = userOut.CardNo;
                        Cache.MerOrder.Mobile = userOut.Mobile;
                        Cache.MerOrder.Coupon = OrderModel.YingSTeBi;
                        // The amount is paid minus typed cash, floored at 0. For example, 35 paid
                        // with 10 typed gives 25.
                        Cache.MerOrder.Amount = OrderModel.ShiSAmount - OrderModel.PayAccount <= 0 ? 0 : Plug.DoubleFormatDount(OrderModel.ShiSAmount - (OrderModel.PayAccount ?? 0)); //此处实际为现金
                        OrderModel.ScanCodeInfo = "支付中....  姓名: " + userOut.UserName + " 手机号:  " + userOut.Mobile;
                        OrderModel.MobileNum = userOut.Mobile;
                        // PayThread runs only before a trade number exists, so a second scan after
                        // a payment was created does not create another.
                        if (string.IsNullOrEmpty(Cache.CreatResModel.O2O_trade_no))  //表示没有生成支付二维码
                        {
                            PayThread(Cache.MerOrder);  //扫码 线程调用
                        }

                    }
                    else
                    {
                        Messages.ShowMessage("网络异常，请检查网络状态!");
                        MainWindowVModel.DispatcherTick.Stop();
                        InternetState.CloseDevice();

                    }
                }
            }
            catch (Exception ex)
            {
                // Errors, including an invalid code rejected by GetUserFromQR, are logged, and the
                // lock is still released in finally.
                LogHelper.ErrorLog("SdSettlementVModel->HandleScanCode", ex, true);
            }
            finally
            {
                Monitor.Exit(_onTimeLock);
            }
        }





    }
}
