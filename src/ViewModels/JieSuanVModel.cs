/*
 * Runs the settlement (checkout) screen for one or more unpaid billiards orders and the change,
 * card, coupon and O2O payment steps around it. LoadData loads the orders and their merged child
 * orders, and JieSuan recomputes totals into AllOrderInfo through OrderCaculate.
 * SetBasicPaymentInfo copies those totals into JieSModel, and DealZhaoLin then derives change and
 * amount received from InputCash and the checked pay options. Ticking pay options in DicPayTypes
 * goes through DealSwitchPayInfo, which fixes ZhiFuType and PayTerminal via SetPayType and starts
 * or stops the scanner poll. Three disabled DispatcherTimers held on MainWindowVModel poll the
 * scanner, the O2O trade status and the QR sync status; they share o2OPayNum, Cache.CreatResModel
 * and Cache.MerOrder with the command handlers. DealAccount validates the input, builds
 * TempOrderInfo and calls FrontBll.SettleBall, so LoadData must run before any command because it
 * creates JieSModel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using TelteTix.Billards.Model;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Common.Validates;
using TelteTix.Billards.TYControls;
using TelteTix.Billards.Common.Cache;
using System.Windows;
using TelteTix.Billards.Model.Custom;
using TelteTix.Billards.PC.Common;
using TelteTix.Billards.Model.Api;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;


namespace TelteTix.Billards.PC.ViewModels
{
    /// <summary>
    /// Nearly every member reads or writes JieSModel, so the four-argument LoadData has to be
    /// called before any command or property setter runs.
    /// </summary>
    public class JieSuanVModel : BaseVModel
    {
        /// <summary>
        /// 结算显示数据
        /// </summary>
        public JieSuanModel JieSModel { get; set; }

        /// <summary>
        /// A background task reads this after a successful settlement in DealAccount to decide
        /// whether receipts print; _isPrint starts as true.
        /// </summary>
        public bool IsPrint
        {
            get { return _isPrint; }
            set
            {
                _isPrint = value;
                this.OnPropertyChanged("IsPrint");
            }
        }

        /// <summary>
        /// CardPayIsenough 是否有足够的金额支付结算金额
        /// </summary>
        bool CardPayIsenough = true;

        /// <summary>
        ///未付款订单
        /// </summary>
        List<OrdersModel> NoPaymentOrders { get; set; }

        /// <summary>
        /// 所有需要付款的订单 包括子订单
        /// </summary>
        public List<OrdersModel> AllNeedPayOrders { get; set; }

        /// <summary>
        /// 订单金额计算
        /// </summary>
        OrderCaculate _orderCalc = new OrderCaculate();

        /// <summary>
        /// 全部订单信息
        /// </summary>
        OrdersModel AllOrderInfo = new OrdersModel();

        /// <summary>
        /// 临时订单信息
        /// </summary>
        OrdersModel TempOrderInfo = new OrdersModel();

        /// <summary>
        /// VerifyMobile and PayThread pass this field by ref to ValidateMobilenumber, so it can be
        /// replaced without a change notice until it is assigned to CardRecModel.
        /// </summary>
        private OpenCardRecordModel _cardInfo;
        private BaseDiscountModel _CurDisM;
        private MarginCustomerModel _MarCustM;

        /// <summary>
        /// 当前选择的高级会员
        /// </summary>
        public BaseDiscountModel CurDisM { get { return _CurDisM; } set { _CurDisM = value; OnPropertyChanged("CurDisM"); } }
        public MarginCustomerModel MarCustM
        {
            get { return _MarCustM; }
            set { _MarCustM = value; OnPropertyChanged("MarCustM"); }
        }

        /// <summary>
        /// The getter creates an empty record on first read, so callers get an object whose
        /// PhoneNum stays null until a mobile number passes verification. Throughout the class,
        /// PhoneNum != null is the test for "card verified".
        /// </summary>
        public OpenCardRecordModel CardRecModel
        {
            get
            {
                if (_cardInfo == null)
                {
                    _cardInfo = new OpenCardRecordModel();
                }
                return _cardInfo;
            }
            set { _cardInfo = value; OnPropertyChanged("CardRecModel"); }
        }

        ObservableCollection<BaseDiscountModel> _discountSource;
        /// <summary>
        /// Created empty on first read; LoadData replaces it with a copy of Cache.BaseDiscountInfo,
        /// and OnSwitchMember checks its Count before it allows member type 3.
        /// </summary>
        public ObservableCollection<BaseDiscountModel> DiscountSource { get { if (_discountSource == null) { _discountSource = new ObservableCollection<BaseDiscountModel>(); } return _discountSource; } 
            set { _discountSource = value; OnPropertyChanged("DiscountSource"); } }

        private string _InputCashStr;
        /// <summary>
        /// The text box and InputCash feed each other. Text that CaptchaLibrary.IsNumber accepts is
        /// pushed into InputCash, and an empty string counts as 0. Other text only has its ASCII
        /// letters removed, and InputCash keeps its last value.
        /// </summary>
        public string InputCashStr
        {
            get { return _InputCashStr; }
            set
            {
                _InputCashStr = value;
                if (CaptchaLibrary.IsNumber(_InputCashStr))
                {
                    this.InputCash = string.IsNullOrEmpty(_InputCashStr) ? 0 : Convert.ToDouble(_InputCashStr);
                }
                else if (_InputCashStr != null)
                {
                    // For example, "12a" is rejected and stored as "12", but InputCash is not
                    // updated from that text during this call.
                    _InputCashStr = _InputCashStr.Length > 0 ? System.Text.RegularExpressions.Regex.Replace(_InputCashStr, "[a-zA-Z]", "") : _InputCashStr ;
                }
                OnPropertyChanged("InputCashStr");
            }
        }

        /// <summary>
        /// 支付接口需要的原始数据
        /// </summary>
        private double? _InputCash;
        /// <summary>
        /// InputCash is what the payment code reads. It writes back to InputCashStr only when the
        /// text is not numeric, parses to a different value, or the new value is null. A null value
        /// turns the text into "", because Nullable.ToString gives "" when there is no value.
        /// </summary>
        public double? InputCash
        {
            get { return _InputCash; }
            set
            {
                _InputCash = value;
                // This guard stops the two setters from calling each other without end. Once
                // InputCashStr has pushed the same number back, the condition is false and the
                // round trip ends.
                if (!CaptchaLibrary.IsNumber(_InputCashStr ?? "") || _InputCash != (string.IsNullOrEmpty(_InputCashStr) ? 0 : Convert.ToDouble(_InputCashStr)) || (!_InputCash.HasValue))
                {
                    this.InputCashStr = _InputCash.ToString();
                }
                // Change and amount received are recalculated on every assignment, including the
                // null written by LoadData and by DealSwitchPayInfo.
                this.DealZhaoLin();
            }
        }
        

        /// <summary>
        /// 折扣选中项的下标
        /// </summary>
        private int _DisSelectIndex;
        public int DisSelectIndex { get { return _DisSelectIndex; } set { _DisSelectIndex = value; OnPropertyChanged("DisSelectIndex"); } }


        /// <summary>
        ///  会员字典
        /// </summary>

        private TupleDictionary<int, bool> _DicHuiYuan;
        /// <summary>
        /// Built on first read with keys 1, 2 and 3 all false. LoadData sets key 2 to true, and
        /// InitOrderInfo and SaveOrderInfo take the first key whose flag is true as the order's
        /// CustomerType.
        /// </summary>
        public TupleDictionary<int, bool> DicHuiYuan
        {
            get
            {
                if (this._DicHuiYuan == null)
                {
                    _DicHuiYuan = new TupleDictionary<int, bool>();
                    _DicHuiYuan.Add(1, false);
                    _DicHuiYuan.Add(2, false);
                    _DicHuiYuan.Add(3, false);
                }
                return _DicHuiYuan;
            }
            set { _DicHuiYuan = value; }
        }

        /// <summary>
        /// 支付方式字典
        /// </summary>
        private TupleDictionary<int, PayInfoModel> _DicPayTypes;
        /// <summary>
        /// Built on first read with one PayInfoModel for each key from 0 to 5; keys 2 and 3 start
        /// disabled, and IsNeedClearCash is true only for keys 1, 4 and 5. LoadData sets the field
        /// to null so every visit starts again from these defaults.
        /// </summary>
        public TupleDictionary<int, PayInfoModel> DicPayTypes
        {
            get
            {
                if (this._DicPayTypes == null)
                {
                    _DicPayTypes = new TupleDictionary<int, PayInfoModel>();
                    _DicPayTypes.Add(0, new PayInfoModel { IsEnabled = true, IsUnChecked = true, IsChecked = false, IsNeedClearCash = false, IsSupport = Visibility.Visible }); //IsUnChecked判断是否可以选中
                    _DicPayTypes.Add(1, new PayInfoModel { IsEnabled = true, IsUnChecked = true, IsChecked = false, IsNeedClearCash = true, IsSupport = Visibility.Visible });  //IsEnabled判断是否可用
                    _DicPayTypes.Add(2, new PayInfoModel { IsEnabled = false, IsUnChecked = true, IsChecked = false, IsNeedClearCash = false, IsSupport = Visibility.Visible });
                    _DicPayTypes.Add(3, new PayInfoModel { IsEnabled = false, IsUnChecked = true, IsChecked = false, IsNeedClearCash = false, IsSupport = Visibility.Visible });
                    _DicPayTypes.Add(4, new PayInfoModel { IsEnabled = true, IsUnChecked = true, IsChecked = false, IsNeedClearCash = true, IsSupport = Visibility.Visible });
                    _DicPayTypes.Add(5, new PayInfoModel { IsEnabled = true, IsUnChecked = true, IsChecked = false, IsNeedClearCash = true, IsSupport = Visibility.Visible });
                }
                return _DicPayTypes;
            }
            set { _DicPayTypes = value; }
        }

        #region Command

        private RelayCommand _switchMemberCommand;
        /// <summary>
        /// 同顾客名切换
        /// </summary>
        public RelayCommand SwitchMemberCommand
        {
            get
            {
                if (_switchMemberCommand == null)
                {
                    // The parameter is the member type key ("1", "2" or "3"), which OnSwitchMember
                    // stores in JieSModel.HuiYuanType.
                    _switchMemberCommand = new RelayCommand(OnSwitchMember);
                }
                return _switchMemberCommand;
            }
        }

        private RelayCommand _switchPayCommand;
        /// <summary>
        /// 同支付方式切换
        /// </summary>
        public RelayCommand SwitchPayCommand
        {
            get
            {
                if (_switchPayCommand == null)
                {
                    // The parameter is the DicPayTypes key of the option that was clicked;
                    // CanclePay reuses the same handler.
                    _switchPayCommand = new RelayCommand(DealSwitchPayInfo);
                }
                return _switchPayCommand;
            }
        }

        /// <summary>
        /// 球台换台的Command
        /// </summary>
        private RelayCommand _QiuTaiCommand;
        public RelayCommand QiuTaiCommand
        {
            get { if (_QiuTaiCommand == null) { _QiuTaiCommand = new RelayCommand(this.OnQiuTai); } return _QiuTaiCommand; }
        }
        private RelayCommand _DealAccountCommand;
        public RelayCommand DealAccountCommand
        {
            get
            {
                if (_DealAccountCommand == null)
                {
                    // A null parameter is the normal checkout. PayThread calls DealAccount(2) and
                    // WrapOrder calls DealAccount(1) directly for the O2O stages.
                    _DealAccountCommand = new RelayCommand(DealAccount);
                }
                return _DealAccountCommand;
            }
        }
        private RelayCommand _VerifyNumberCommand;
        public RelayCommand VerifyNumberCommand
        {
            get
            {
                if (_VerifyNumberCommand == null)
                {
                    _VerifyNumberCommand = new RelayCommand(VerifyNumber);
                }
                return _VerifyNumberCommand;
            }
        }
        private RelayCommand _phoneChangedCommand;
        public RelayCommand PhoneChangedCommand
        {
            get { if (_phoneChangedCommand == null) { _phoneChangedCommand = new RelayCommand(this.OnPhoneChangedCommand); } return _phoneChangedCommand; }
        }
        private RelayCommand _CanclePayCommand;
        public RelayCommand CanclePayCommand
        {
            get
            {
                if (_CanclePayCommand == null)
                {
                    // CanclePay works by clicking the last checked pay option a second time.
                    _CanclePayCommand = new RelayCommand(CanclePay);
                }
                return _CanclePayCommand;
            }
        }

        private RelayCommand _CreatQrCodeCommand;
        public RelayCommand CreatQrCodeCommand
        {
            get { return _CreatQrCodeCommand ?? (_CreatQrCodeCommand = new RelayCommand(OnCreatQrCodeCommand)); }
        }

        private RelayCommand _DiscountCommand;
        public RelayCommand DiscountCommand
        {
            get { return _DiscountCommand ?? (_DiscountCommand = new RelayCommand(OnDiscountCommand)); }
        }

        private RelayCommand _NavNoPaymentCommand;
        public RelayCommand NavNoPaymentCommand
        {
            get
            {
                return _NavNoPaymentCommand ?? (_NavNoPaymentCommand = new RelayCommand(OnNavNoPaymentCommand));
            }
        }

        /// <summary>
        /// Set only by LoadData; every screen change in this class runs through it with a "navid"
        /// entry.
        /// </summary>
        public RelayCommand NavAllCommand { get; set; }

        private RelayCommand _PrintOrderCommand;
        public RelayCommand PrintOrderCommand
        {
            get
            {
                return _PrintOrderCommand ??
                       (_PrintOrderCommand = new RelayCommand(OnPrintOrderCommand));
            }
        }

        #endregion

        #region 处理逻辑

        private ProductBll _productBll = new ProductBll();

        /// <summary>
        /// frontbll
        /// </summary>
        private FrontBll _frontBll = new FrontBll();
        private OrderBll _orderBll = new OrderBll();
        private PrintBll _printBll = new PrintBll();
        private OpenCardRecordBll _openBll = new OpenCardRecordBll();
        /// <summary>
        /// SetPayType overwrites this each time the pay options change, and InitOrderInfo and
        /// SaveOrderInfo copy it onto TempOrderInfo.
        /// </summary>
        int PayTerminal = 1;
        private int PayTypes;

        //唯一锁定对象
        public static object taskobject2 = new object();
        private object _printLock = new object();

        /// <summary>
        /// 未支付订单O2O订单
        /// </summary>
        List<string> unpayo2OPayNum = new List<string>();
        /// <summary>
        /// 当前支付对象O2O
        /// </summary>
        string o2OPayNum = "";
        /// <summary>
        /// Image path returned by CreateCode_Simple. SearchOrderStaus attaches it to the first
        /// order when it prints the QR receipt.
        /// </summary>
        string QrFilePath = "";
        /// <summary>
        /// 外部初始化时传递值
        /// </summary>
        public override void LoadData()
        {
        }

        /// <summary>
        /// The order of steps matters: JieSModel and the pay dictionary are reset before the orders
        /// load, and GetOrderInfo has to fill AllNeedPayOrders before the pay-number list and the
        /// default cash selection are derived from it.
        /// </summary>
        public void LoadData(RelayCommand navBack, RelayCommand navBackNoHis, RelayCommand navall, object para)
        {
            this.NavBackCmd = navBack;
            this.NavBackNoHisCmd = navBackNoHis;
            this.NavAllCommand = navall;
            this.IsShowAdvancedDiscountDrop = true;
            #region timer
            // 500 ms scanner poll that runs HandleScanCode under TickLock. It is created disabled,
            // and StartScancodeDevice starts it. Each LoadData call replaces the timer
            // MainWindowVModel held before.
            MainWindowVModel.DispatcherTick = new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.Normal,
                        (o, e) =>
                        {
                            MainWindowVModel.AsyncRefreshData(HandleScanCode, MainWindowVModel.TickLock);
                        },
                        Dispatcher.CurrentDispatcher)
            {
                IsEnabled = false
            };

            // 3 s O2O status poll that runs WrapOrder. It is started by PayThread, DealMarginCust
            // and SearchOrderStaus, and stopped by ClosePayStatusTick.
            MainWindowVModel.DispatcherO2OTick = new DispatcherTimer(TimeSpan.FromMilliseconds(3000), DispatcherPriority.Normal,
                        (o, e) =>
                        {
                            MainWindowVModel.AsyncRefreshData(WrapOrder, MainWindowVModel.O2OTickLock);
                        },
                        Dispatcher.CurrentDispatcher)
            {
                IsEnabled = false
            };

            // 1 s poll that runs SearchOrderStaus. OnCreatQrCodeCommand starts it, and
            // SearchOrderStaus stops it once the QR payment has synced.
            MainWindowVModel.DispatcherOrderStatus = new DispatcherTimer(TimeSpan.FromMilliseconds(1000), DispatcherPriority.Normal,
                        (o, e) =>
                        {
                            MainWindowVModel.AsyncRefreshData(SearchOrderStaus, MainWindowVModel.OrderStatusTickLock);
                        },
                        Dispatcher.CurrentDispatcher)
            {
                IsEnabled = false
            };
            #endregion
            // GetOrderInfo appends to this list, so it is recreated on every entry to keep the
            // previous settlement's orders out.
            AllNeedPayOrders = new List<OrdersModel>();
            AllOrderInfo = new OrdersModel();
            //需要清空的字段
            this.JieSModel = new JieSuanModel();
            // The defaults are member type "2" and pay type "0"; DicHuiYuan[2] is set to match so
            // InitOrderInfo reads the same member type.
            this.JieSModel.HuiYuanType = "2";
            this.JieSModel.ZhiFuType = "0";
            o2OPayNum = "";
            DicHuiYuan[2] = true;
            // Clearing the backing field makes the next DicPayTypes read rebuild every option
            // unchecked and with its default enabled state.
            _DicPayTypes = null;
            // This runs DealZhaoLin with nothing checked yet, so it only resets change and the
            // received amount to zero on the new JieSModel.
            this.InputCash = null;
            // para has to be a Dictionary<string, object>. "currentball" is checked second, so its
            // single table order wins when "value1" is also present.
            Dictionary<string, object> dic = (Dictionary<string, object>)para;
            if (dic.ContainsKey("value1"))
            {
                this.NoPaymentOrders = (List<OrdersModel>)dic["value1"];
            }
            if (dic.ContainsKey("currentball"))
            {
                NoPaymentOrders = new List<OrdersModel>() { ((BallTablesModel)dic["currentball"]).OrderModelInfo };
            }
            ClearQrCodeInfo();
            // The first order's open type decides whether the advanced discount drop-down stays
            // visible.
            OpenTypeJudge(NoPaymentOrders == null ? null : NoPaymentOrders[0]);
            DiscountSource = new ObservableCollection<BaseDiscountModel>(Cache.BaseDiscountInfo);
            // Loads each distinct order plus any merged children, then runs JieSuan, which fills
            // the totals.
            this.GetOrderInfo(NoPaymentOrders.Select(x => x.OrId).ToArray());
            // Any pay number already on an order is kept, so IsPayment can ask the payment service
            // about it before a second payment is taken.
            unpayo2OPayNum = AllNeedPayOrders.Where(t => t.PayNumber != null).Select(t => t.PayNumber).ToList();
            // Selects cash as the default. With key 0 and nothing checked, DealSwitchPayInfo ends
            // up checking and enabling key 0, and SetPayType("0") gives ZhiFuType "0" and
            // PayTerminal 1.
            this.DealSwitchPayInfo(0);
        }
        #region NewProperty
        /// <summary>
        /// 是否显示折扣下拉
        /// </summary>
        bool _isShowAdvancedDiscountDrop = true;
        private bool _isPrint = true;

        public bool IsShowAdvancedDiscountDrop
        {
            get { return _isShowAdvancedDiscountDrop; }
            set
            {
                _isShowAdvancedDiscountDrop = value;
                this.OnPropertyChanged("IsShowAdvancedDiscountDrop");
            }
        }
        #endregion
        /// <summary>
        /// 下单类型判断
        /// </summary>
        private void OpenTypeJudge(OrdersModel OrderInfo)
        {
            // The drop-down is only ever hidden here; LoadData sets IsShowAdvancedDiscountDrop to
            // true first, so each visit starts visible.
            if (OrderInfo != null)
            {
                if (OrderInfo.OpenTableType == (int)OpenTableType.OpenMeal
                    || OrderInfo.OpenTableType == (int)OpenTableType.OpenProduct)
                {
                    this.IsShowAdvancedDiscountDrop = false;
                }
            }
        }
        #region 透传
        /// <summary>
        /// 获取选中的下标
        /// </summary>
        /// <returns></returns>
        private string GetSelectedIndex()
        {
            // Joins the checked keys in enumeration order, for example "0,4". SetPayType and
            // DealZhaoLin compare the result with exact strings, so they rely on keys coming out
            // in the order 0 to 5 in which they were added.
            return string.Join(",", DicPayTypes.Where(x => x.Value.IsChecked).Select(x => x.Key));
        }
        #endregion

        /// <summary>
        /// 找零是设置找零金额和实收金额
        /// </summary>
        private void DealZhaoLin()
        {
            // Everything is reset first, so the early return for "nothing checked" leaves zeros
            // instead of stale figures.
            this.JieSModel.ZhaoLAccount = 0;
            this.JieSModel.ShiSAmount = 0;
            this.JieSModel.ShiSTeBi = 0;
            JieSModel.ShiSAccount = "¥ 0";
            string selectedIndex = GetSelectedIndex();
            if (string.IsNullOrEmpty(selectedIndex))
            {
                return;
            }
            // Cash only: change = input − due. For example, due 85 and input 100 give change 15
            // and received 100; input 50 gives change −35.
            if (selectedIndex == "0")
            {
                this.JieSModel.ZhaoLAccount = Plug.DoubleFormatDount(Convert.ToDouble(InputCash) - this.JieSModel.YingSAmount); //找零 = 输入金额 - 应收金额
                this.JieSModel.ShiSAmount = Convert.ToDouble(InputCash);//实收 = 输入金额
                this.JieSModel.PayAccount = Convert.ToDouble(InputCash);
                this.JieSModel.ShiSTeBi = this.JieSModel.YingSTeBi;//实收特币 =  应收特币
                this.JieSModel.ShiSAccount = String.Format("¥ {0} + {1} 现金券", Plug.DoubleFormatDount(this.JieSModel.ShiSAmount), this.JieSModel.ShiSTeBi);
                return;
            }
            //Credit card
            if ("3,2,5,7".Contains(this.JieSModel.ZhiFuType))
            {
                // With a verified card, VerifyScancodeCard first sets RecCardMoney to the card's
                // share. Received is card share plus cash. For example, due 100, cash 30 and a
                // card share of 70 give received 100 and change 0.
                if ((CardRecModel != null) && (CardRecModel.PhoneNum != null))  //判断手机号是否验证
                {
                    VerifyScancodeCard();
                    double chargesAmount = this.JieSModel.RecCardMoney + (this.InputCash ?? 0);
                    this.JieSModel.ZhaoLAccount = Plug.DoubleFormatDount(chargesAmount - this.JieSModel.YingSAmount); //找零
                    this.JieSModel.ShiSAmount = chargesAmount;//** 充值金额 
                    this.JieSModel.PayAccount = Convert.ToDouble(InputCash);
                    this.JieSModel.ShiSTeBi = this.JieSModel.YingSTeBi;//实收特币 =  应收特币
                    this.JieSModel.ShiSAccount = String.Format("¥ {0} + {1} 现金券", Plug.DoubleFormatDount(this.JieSModel.ShiSAmount), this.JieSModel.ShiSTeBi);
                }
                else
                {
                    // With no verified card, the card labels are cleared and the input is treated
                    // as plain cash, as in the cash-only case.
                    this.JieSModel.CardAccount = JieSModel.RcCardAccount = string.Empty;
                    this.JieSModel.ZhaoLAccount = Plug.DoubleFormatDount(Convert.ToDouble(InputCash) - this.JieSModel.YingSAmount); //找零 = 输入金额 - 应收金额
                    this.JieSModel.ShiSAmount = Convert.ToDouble(InputCash);//实收 = 输入金额
                    this.JieSModel.ShiSTeBi = this.JieSModel.YingSTeBi;//实收特币 =  应收特币
                    this.JieSModel.ShiSAccount = String.Format("¥ {0} + {1} 现金券", Plug.DoubleFormatDount(this.JieSModel.ShiSAmount), this.JieSModel.ShiSTeBi);
                }
                return;
            }

            // Every other selection: received is the larger of input and due, so change here is
            // never negative. For example, due 100 with input 120 gives received 120 and change
            // 20, and input 40 gives received 100 and change 0.
            double Realcash = ((Convert.ToDouble(InputCash) - this.JieSModel.YingSAmount) > 0 ? Convert.ToDouble(InputCash) : this.JieSModel.YingSAmount);  //找零 = 输入金额 - 应收金额
            this.JieSModel.ZhaoLAccount = Plug.DoubleFormatDount(Realcash - this.JieSModel.YingSAmount); //找零 = 输入金额 - 应收金额
            this.JieSModel.ShiSAmount = Realcash;//实收 = 输入金额
            this.JieSModel.ShiSTeBi = this.JieSModel.YingSTeBi;//实收特币 =  应收特币
            this.JieSModel.PayAccount = Convert.ToDouble(InputCash);
            this.JieSModel.ShiSAccount = String.Format("¥ {0} + {1} 现金券", Plug.DoubleFormatDount(this.JieSModel.ShiSAmount), this.JieSModel.ShiSTeBi);
            // The part not covered by cash, floored at 0, becomes RecCardMoney and is shown on
            // each non-cash label. For example, due 100 and input 40 give 60.
            double RestAmount = Plug.DoubleFormatDount((this.JieSModel.YingSAmount - (InputCash ?? 0)) > 0 ? this.JieSModel.YingSAmount - (InputCash ?? 0) : 0);
            this.JieSModel.RecCardMoney = RestAmount;  //扫码支付
            this.JieSModel.JuBaoAccount = JieSModel.ScanCodeAccount = JieSModel.RcCodeAccount = JieSModel.ShopAccount = JieSModel.MarginAccount =
                string.Format("¥ {0} + {1}现金券", (RestAmount), this.JieSModel.YingSTeBi);
        }

        /// <summary>
        /// 设置基础支付信息
        /// </summary>
        private void SetBasicPaymentInfo()
        {
            // Copies the totals GetOrderModelAccount wrote into AllOrderInfo; null amounts count
            // as 0.
            JieSModel.BallName = string.Join(",", this.AllNeedPayOrders.Select(x => x.TableName).ToArray());
            JieSModel.BallTableAmount = AllOrderInfo.RateAmounts ?? 0;
            JieSModel.BallTableTeBi = AllOrderInfo.TeBi ?? 0;
            JieSModel.BallTableAccount = string.Format("¥ {0} + {1} 现金券", Plug.DoubleFormatDount(JieSModel.BallTableAmount), JieSModel.BallTableTeBi);
            JieSModel.ShanPinAccount = AllOrderInfo.DrinkAmounts ?? 0;
            JieSModel.PeiLianAccount = AllOrderInfo.MasterAmmount ?? 0;
            JieSModel.KanTaiAccount = AllOrderInfo.StandAmount;
            JieSModel.WaiMaiAccount = AllOrderInfo.BentoAmount;
            // YingSAmount is the amount due that DealZhaoLin, VerifyScancodeCard, InitOrderInfo
            // and SaveOrderInfo all work from.
            JieSModel.YingSAmount = AllOrderInfo.AccountsAmounts ?? 0;
            if (AllOrderInfo.OpenTableType == (int)OpenTableType.OpenMeal)
            {
                // For meal-type orders the label shows BaseDiscountRate after the package-name
                // prefix.
                JieSModel.DiscountName = "套餐名：" + AllOrderInfo.BaseDiscountRate;
            }
            // At member price the coupons due are the table's TeBi plus GoTebi; for other customer
            // types only GoTebi counts. For example, TeBi 3 and GoTebi 2 give 5 at member price
            // and 2 otherwise.
            if (AllOrderInfo.CustomerType == (int)CustomerType.MemberPrice)
            {
                JieSModel.YingSTeBi = (AllOrderInfo.TeBi ?? 0) + (AllOrderInfo.GoTebi ?? 0);
            }
            else
            {
                JieSModel.YingSTeBi = AllOrderInfo.GoTebi ?? 0;
            }
            JieSModel.YingSAccount = String.Format("¥ {0} + {1} 现金券", JieSModel.YingSAmount, JieSModel.YingSTeBi);
            // TotalTime is read as minutes; for example, 135 becomes a TimeSpan of 2 h 15 min
            // before formatting.
            JieSModel.AllCostTime = Plug.TimeSpanFullFormat(new TimeSpan(0, AllOrderInfo.TotalTime ?? 0, 0));

            // Change and received are recomputed here so they always match the new totals.
            this.DealZhaoLin();
        }

        /// <summary>
        /// 获取某订单信息
        /// </summary>
        /// <param name="order_guids"></param>
        private void GetOrderInfo(Guid[] order_guids)
        {
            // With no order ids JieSuan is not called, so the totals keep their defaults.
            if (order_guids.Count() == 0)
            {
                return;
            }
            // Distinct stops an order passed twice from being charged twice. The result is cast to
            // ExtendOrdersModel, so GetOrderInfo has to return that type.
            foreach (var item in order_guids.Distinct())
            {
                var order_info = (ExtendOrdersModel)_productBll.GetOrderInfo(item);
                AllNeedPayOrders.Add(order_info);
                //添加球桌合并订单
                if (order_info.MergeRole == (int)BallMergeRole.Parent)
                {
                    // A parent table brings in its merged orders so they are all settled together;
                    // the children's own merged orders are not expanded.
                    AllNeedPayOrders.AddRange(order_info.ListMergeOrder);
                }
            }
            JieSuan();
        }

        /// <summary>
        /// 结算
        /// </summary>
        private void JieSuan()
        {
            // Copies the current member type, the ZhiFuType parsed as an int, and the mobile onto
            // AllOrderInfo and onto every order before the totals are recalculated. int.Parse
            // throws if ZhiFuType is empty.
            AllOrderInfo.CustomerType = Convert.ToByte(JieSModel.HuiYuanType);
            AllOrderInfo.PayTerminal = int.Parse(JieSModel.ZhiFuType);
            AllOrderInfo.MobileNum = JieSModel.MobileNum;
            foreach (var order in AllNeedPayOrders)
            {
                order.CustomerType = AllOrderInfo.CustomerType;
                order.PayTerminal = AllOrderInfo.PayTerminal;
                order.MobileNum = AllOrderInfo.MobileNum;
            }
            // Recalculates AllOrderInfo from the order list, then SetBasicPaymentInfo copies the
            // result into JieSModel and recomputes change.
            _orderCalc.GetOrderModelAccount(this.AllNeedPayOrders, AllOrderInfo);
            this.SetBasicPaymentInfo();
        }

        /// <summary>
        /// 处理支付方式切换
        /// </summary>
        /// <param name="parameter"></param>
        private void DealSwitchPayInfo(object parameter)
        {
            // These amounts are reset before the new selection is applied; SetBasicPaymentInfo at
            // the end fills them again.
            this.JieSModel.PayAccount
               = this.JieSModel.ShiSAmount = this.JieSModel.RecCardMoney = 0;
            int curIndex = Convert.ToInt32(parameter);
            string old = GetSelectedIndex();
            //需要等待订单成功之后，再执行切换回去。
            if ("6,8".Contains(JieSModel.ZhiFuType) && Cache.CreatResModel.O2O_trade_no != null)
            {
                // While an O2O trade (pay type 6 or 8) is pending, switching needs confirmation.
                // Declining restores the OldIsChecked snapshot saved at the end of the last switch
                // and returns with ZhiFuType unchanged.
                if (!Messages.ShowMessageDialog("您确定要切换其他支付方式支付吗？"))
                {
                    DicPayTypes.AsParallel().ForAll(x =>
                    {
                        x.Value.IsChecked = x.Value.OldIsChecked;
                    });
                    return;
                }
                // After confirmation the pending trade is dropped from the cache, so InitOrderInfo
                // no longer copies its number.
                Cache.CreatResModel = new CreatResModel();
            }
            this.JieSModel.ScanCodeInfo = string.Empty;
            // A non-cash click toggles the clicked key, and every other non-cash key is unchecked
            // and disabled. Cash is disabled here and enabled again below when needed.
            if (curIndex != 0)
            {
                DicPayTypes.AsParallel().ForAll(x =>
                {
                    if (x.Key == 0)
                    {
                        x.Value.IsEnabled = false;
                    }
                    else if (x.Key == curIndex)
                    {
                        x.Value.IsChecked = !x.Value.IsChecked;
                    }
                    else
                    {
                        x.Value.IsEnabled = false;
                        x.Value.IsChecked = false;
                    }
                });

            }

            // Snapshot of the new check states, which the confirmation branch above restores when
            // the user declines.
            DicPayTypes.AsParallel().ForAll(x =>
            {
                x.Value.OldIsChecked = x.Value.IsChecked;
            });
            // Choosing margin (key 5) starts with a fresh MarginCustomerModel, so VerifyMarginCust
            // insists on a signer chosen for this payment.
            if (DicPayTypes[5].IsChecked && curIndex == 5)  //需要判断是否为清单支付
            {
                MarCustM = new MarginCustomerModel();
            }
            // Leaving key 4 unchecked clears the mobile and any verified card, so a card verified
            // for an earlier choice is not carried into another method.
            if (!DicPayTypes[4].IsChecked)
            {
                //输入会员号码
                this.JieSModel.MobileNum = string.Empty;
                CardRecModel = new OpenCardRecordModel();
            }

            // Keys 2 and 3 are scan methods: they open the scanner and its 500 ms poll, and cash
            // cannot be unchecked while they are active.
            if (DicPayTypes[3].IsChecked || DicPayTypes[2].IsChecked)
            {
                //线下使用开启扫码
                StartScancodeDevice();
                DicPayTypes[0].IsUnChecked = false;
            }
            else
            {
                CloseScancodeDevice();
                DicPayTypes[0].IsUnChecked = true;
            }
            bool isAll = false;
            // isAll is true for keys 0, 1, 4 and 5, found by looking for "key," in "0,1,4,5,". For
            // key 2 or 3, cash takes its enabled state from the clicked key.
            if (("0,1,4,5,").Contains(parameter.ToString() + ","))
            {
                isAll = true;
            }
            if (!isAll)
            {
                DicPayTypes[0].IsEnabled = DicPayTypes[curIndex].IsEnabled;
            }
            // When key 1, 4 or 5 has just been checked, cash is unchecked and the input cleared,
            // so the chosen method covers the whole amount.
            if (DicPayTypes[curIndex].IsChecked && DicPayTypes[curIndex].IsNeedClearCash)
            {
                if (isAll || JieSModel.ZhaoLAccount <= 0)
                {
                    DicPayTypes[0].IsChecked = false;
                    this.InputCash = null;
                }
            }
            else if (this.InputCash <= 0 && this.InputCash != null)
            {
                // A zero or negative cash entry unchecks cash; a null entry does not.
                DicPayTypes[0].IsChecked = false;
            }
            // Unchecking the clicked method falls back to cash. For example, "0,4" clicked on 4
            // becomes "0".
            if (!DicPayTypes[curIndex].IsChecked)
            {
                DicPayTypes[0].IsChecked = true;
                DicPayTypes[0].IsEnabled = true;
            }
            // These settings only hide options; once collapsed they stay hidden until LoadData
            // rebuilds the dictionary.
            if (!Cache.SysSettings.OpenRecharge)
            {
                DicPayTypes[3].IsSupport = Visibility.Collapsed;
                DicPayTypes[4].IsSupport = Visibility.Collapsed;
            }
            if (!Cache.SysSettings.OpenMargin)
            {
                DicPayTypes[5].IsSupport = Visibility.Collapsed;
            }
            // Same join as GetSelectedIndex; its exact string chooses the case in SetPayType.
            string index = string.Join(",", DicPayTypes.Where(x => x.Value.IsChecked).Select(x => x.Key));

            // SetPayType also sets PayTerminal as a side effect, which InitOrderInfo later copies.
            this.JieSModel.ZhiFuType = SetPayType(index);
            this.SetBasicPaymentInfo();
        }


        /// <summary>
        /// 转化成接口需要的支付方式
        /// </summary>
        /// <param name="selectedIndex"></param>
        /// <returns></returns>
        private string SetPayType(string selectedIndex)
        {
            // Maps the joined checked keys to the ZhiFuType code, for example "0,4" → "3" and
            // "0,2" → "8". PayTerminal starts at 1 on every call.
            var payType = string.Empty;
            PayTerminal = 1;
            switch (selectedIndex)
            {
                case "0":
                    payType = "0";
                    PayTerminal = 1;
                    break;
                case "1":
                    payType = "0";
                    PayTerminal = 0;
                    break;
                // Cash together with key 1 is sent the same way as key 1 alone: pay type "0" with
                // PayTerminal 0.
                case "0,1":
                    payType = "0";
                    PayTerminal = 0;
                    break;
                case "2":
                    payType = "6"; //线下-微信
                    break;
                case "3":
                    payType = "5";//线下-支付宝
                    break;
                case "4":
                    payType = "2";//本店充值
                    break;
                case "5":
                    payType = "1";//签单
                    break;
                case "0,2":
                    payType = "8";
                    break;
                case "0,3":
                    payType = "7";
                    break;
                case "0,4":
                    payType = "3"; //3是充值卡
                    break;
                case "0,5":
                    payType = "4";
                    break;
                case "6":
                case "0,6":
                    payType = "0";  //现金
                    this.PayTerminal = 3;
                    break;
                // Any other combination returns an empty code and leaves PayTerminal at 1.
                default:
                    break;
            }
            return payType;
        }
        /// <summary>
        /// 切换切换会员
        /// </summary>
        /// <param name="parameter"></param>
        private void OnSwitchMember(object parameter)
        {
            // Every member switch resets the discount selection to the first entry when there is
            // one.
            if (DiscountSource.Count > 0)
            {
                DisSelectIndex = 0;
            }
            // Advanced member type "3" writes the current discount's name onto every order before
            // recalculation.
            if (parameter.ToString() == "3" && DiscountSource.Count > 0)
            {
                foreach (var item in AllNeedPayOrders)
                {
                    item.BaseDiscountRate = CurDisM.Name;
                }
            }
            else if (parameter.ToString() == "3" && DiscountSource.Count == 0)
            {
                // With no discounts configured, type 3 is refused and the choice falls back to
                // member type 2 with its flag set.
                Messages.ShowMessage("请到后台配置高级折扣！");
                DicHuiYuan[2] = true;
                parameter = 2;
            }
            // The chosen type is stored as a string; JieSuan converts it with Convert.ToByte.
            this.JieSModel.HuiYuanType = parameter.ToString();
            this.JieSuan();
        }

        private void OnDiscountCommand(object parameter)
        {
            // A null selection is ignored. Otherwise the discount name goes onto every order and
            // member type 3 is forced before the totals are recomputed.
            if (parameter == null) return;
            var cur = parameter as BaseDiscountModel;
            foreach (var item in AllNeedPayOrders)
            {
                item.BaseDiscountRate = cur.Name;
            }
            JieSModel.HuiYuanType = "3";
            this.JieSuan();
        }

        private void OnQiuTai(object parameter)
        {
            // Passes the current order list and the back command so the target screen can return
            // here.
            NavAllCommand.Execute(new Dictionary<string, object> { { "navid", "H001018" }, { "qiu", null }, { "back", this.NavBackCmd }, { "orderlist", this.AllNeedPayOrders }, { "jiesuan", "结算" } });
        }

        private void OnNavNoPaymentCommand(object parameter)
        {
            NavAllCommand.Execute(new Dictionary<string, object> { { "navid", "H005001" } });
        }
        #region 取消取消结算后台操作逻辑
        /// <summary>
        /// 取消支付
        /// </summary>
        /// <param name="para"></param>
        private void CanclePay(object para)
        {
            // Clicks the last checked key again, which unchecks it and falls back to cash. For
            // example, "0,4" passes "4" and ends as "0". With nothing checked, "0" is passed and
            // cash is selected.
            string selectedIndex = GetSelectedIndex();
            DealSwitchPayInfo(string.IsNullOrEmpty(selectedIndex) ? "0" : selectedIndex.Split(',').Last());
        }
        #endregion

        #region 各种方式
        #region 签单
        public bool DealMarginCust(MarginCustomerModel cusModel)
        {
            // A null signer returns false and leaves MarCustM unchanged.
            if (cusModel == null)
            {
                return false;
            }
            MarCustM = cusModel;
            // If an O2O pay number is already pending, the 3 s O2O poll is started so WrapOrder
            // can complete it.
            if (!string.IsNullOrEmpty(o2OPayNum))
            {
                if (MainWindowVModel.DispatcherO2OTick != null && !MainWindowVModel.DispatcherO2OTick.IsEnabled)
                {
                    MainWindowVModel.DispatcherO2OTick.Start();//开启O2O协助线程
                }
            }
            return true;
        }
        #endregion
        #region ***扫码***
        private bool StartScancodeDevice()
        {
            // The poll is started before the device is opened; JieSModel.ScanCodeInfo is then set
            // to the waiting text.
            if (MainWindowVModel.DispatcherTick != null && !MainWindowVModel.DispatcherTick.IsEnabled)
            {
                MainWindowVModel.DispatcherTick.Start();
            }
            int result = InternetState.StartDevice();
            JieSModel.ScanCodeInfo = "等待扫码...";
            // A result of -2 or 6 stops the poll, shows a disconnect message and returns false.
            if (result == -2 || result == 6)
            {
                MainWindowVModel.DispatcherTick.Stop();
                Messages.ShowMessage("设备已断开，请重新连接设备！");
                return false;
            }
            return true;
        }

        #region 关闭扫码设备
        /// <summary>
        /// 关闭扫码设备
        /// </summary>
        private void CloseScancodeDevice()
        {
            // The device is closed even when the poll is not running.
            InternetState.CloseDevice();
            if ((MainWindowVModel.DispatcherTick != null) && MainWindowVModel.DispatcherTick.IsEnabled)
            {
                MainWindowVModel.DispatcherTick.Stop();
            }
        }

        /// <summary>
        /// 关闭订单状态Tick
        /// </summary>
        private void ClosePayStatusTick()
        {
            // Stops only the 3 s O2O poll; the scanner and QR-status timers are not touched.
            if (MainWindowVModel.DispatcherO2OTick != null)
            {
                MainWindowVModel.DispatcherO2OTick.Stop();
            }
        }
        #endregion


        /// <summary>
        /// 验证手机号码回车事件
        /// </summary>
        private void VerifyNumber()
        {
            // Runs from the enter key; the bool result of VerifyMobile is not used here.
            VerifyMobile();
        }

        private void OnPhoneChangedCommand(object parameter)
        {
            // Editing the phone after it was verified drops the verified card and recomputes, so
            // the old card's balance is not applied to a new number.
            if ((CardRecModel != null) && (CardRecModel.PhoneNum != null))  //判断手机号是否验证
            {
                CardRecModel = new OpenCardRecordModel();
                SetBasicPaymentInfo();
            }
        }
        /// <summary>
        /// 验证手机号码
        /// </summary>
        private bool VerifyMobile()
        {
            // Checks that the number is present, then its format, then asks ValidateMobilenumber.
            // That call fills _cardInfo by ref and also receives the coupons due.
            if (string.IsNullOrEmpty(JieSModel.MobileNum))
            {
                Messages.ShowMessage("请输入手机号码！");
                return false;
            }
            if (!CaptchaLibrary.IsboolPhones(JieSModel.MobileNum))
            {
                Messages.ShowMessage("请输入正确格式的手机号码！");
                return false;
            }

            //***查询充值卡工位
            int verifyResult = _openBll.ValidateMobilenumber(ref _cardInfo, JieSModel.MobileNum, Convert.ToInt32(CacheData.MerchantID), Convert.ToInt32(JieSModel.YingSTeBi));
            //**对应充值卡返回编码
            if (verifyResult == 1) Messages.ShowMessage("网络异常，请选择其他方式支付！");
            else if (verifyResult == 2) Messages.ShowMessage("获取用户现金券余额失败!");
            else if (verifyResult == 3) Messages.ShowMessage("现金券余额不足!");
            else if (verifyResult == 4) Messages.ShowMessage("此手机号尚未开充值卡，请先开卡!");
            else if (verifyResult == 5) Messages.ShowMessage("未查到会员信息，请检查网络!");
            // Codes 1 to 5 show their message, reset _cardInfo and return false. Any code other
            // than 0 to 5 also returns false, with no message.
            if (verifyResult == 1 || verifyResult == 2 || verifyResult == 3 || verifyResult == 4 || verifyResult == 5)
            {
                _cardInfo = new OpenCardRecordModel();  //验证失败则
                return false;
            }
            // On success the record is published through CardRecModel so the UI is notified, then
            // the card share and change are recomputed.
            if (verifyResult == 0)//验证成功
            {   
                CardRecModel = _cardInfo;
                VerifyScancodeCard();
                DealZhaoLin();
                return true;
            }
            return false;
        }

        /// <summary>
        /// 签单验证
        /// </summary>
        /// <returns></returns>
        private bool VerifyMarginCust()
        {
            // MarCustM is replaced with an empty model when margin is chosen, so this fails until
            // DealMarginCust supplies a signer with a name.
            if (string.IsNullOrEmpty(MarCustM.MarginName))
            {
                Messages.ShowMessage("请选中签单人员！");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 验证充值卡
        /// </summary>
        private bool VerifyScancodeCard()
        {
            // Works out how much of the due amount the card must cover after cash. For example,
            // due 100 and input 30 leave 70.
            double zhaoLing = Plug.DoubleFormatDount(this.JieSModel.YingSAmount - (this.InputCash ?? 0));
            int teBi = this.JieSModel.YingSTeBi;
            // When cash already covers the due amount, the card share is 0 and the label shows 0,
            // plus the coupons at member price.
            if (zhaoLing <= 0) //应收金额为0时不需要查询
            {
                this.JieSModel.RcCardAccount = AllOrderInfo.CustomerType == (int)CustomerType.MemberPrice ? "¥ " + 0 + "+" + teBi + "现金券" : "¥ " + 0;
                AllOrderInfo.RecCardMoney = 0;
            }
            else if ((CardRecModel != null) && (CardRecModel.PhoneNum != null))
            {
                //充值卡现金支付检查
                double ballAmount = this.JieSModel.BallTableAmount;
                // CheckCardPay takes these category amounts by ref, can change them, and sets
                // CardPayIsenough for CardPayMessage.
                double BentToAmount = this.JieSModel.WaiMaiAccount;
                double KanTaiAmount = this.JieSModel.KanTaiAccount;//看台费
                double ProductAmount = this.JieSModel.ShanPinAccount;
                double MasterAmount = this.JieSModel.PeiLianAccount;
                OrdersModel order = new OrdersModel();
                // CheckCardPay receives the order amounts through this temporary order built from
                // JieSModel.
                ConvertJieToOrder(ref order);
                CacheData.CheckCardPay(CardRecModel, order, ref ProductAmount,
                    ref MasterAmount, ref BentToAmount, ref KanTaiAmount, ref ballAmount, ref CardPayIsenough);
                // The usable card amount is the sum of the adjusted ProductAmount, MasterAmount
                // and BentToAmount.
                double realAmount = ProductAmount + MasterAmount + BentToAmount;//可用总金额

                // The usable amount is capped at principal plus donated balance. For example,
                // usable 90 with a balance of 60 + 20 becomes 80.
                double CardRealamout = (CardRecModel.CardBalance ?? 0) + CardRecModel.TotalDonateMoney;
                if (realAmount > CardRealamout)
                {
                    realAmount = CardRealamout;
                }
                // Usable at or above the due amount means the card pays everything not paid in
                // cash. For example, usable 120, due 100 and input 30 give 70.
                realAmount = (realAmount >= Convert.ToDouble(this.JieSModel.YingSAmount) ? this.JieSModel.YingSAmount - (this.InputCash ?? 0) : realAmount);
                // Card plus cash may not exceed the due amount. For example, usable 90 and input
                // 30 against due 100 give 120 > 100, so the share becomes 70.
                if (realAmount + (this.InputCash ?? 0) > this.JieSModel.YingSAmount)
                {
                    realAmount = this.JieSModel.YingSAmount - (this.InputCash ?? 0);
                }
                realAmount = Plug.DoubleFormatDount(realAmount);
                this.JieSModel.RecCardMoney = Plug.DoubleFormatDount(realAmount);
                AllOrderInfo.RecCardMoney = Plug.DoubleFormatDount(realAmount);
                // The remaining balance after this payment is recorded. For example, 200 total
                // balance minus a 70 share leaves 130.
                AllOrderInfo.CardBalance =Convert.ToDecimal(((_cardInfo.CardBalance ?? 0) + _cardInfo.TotalDonateMoney) - AllOrderInfo.RecCardMoney);       //充值卡状态
                // Pay types 5 and 7 show the share on CardAccount; the others show it on
                // RcCardAccount.
                if ("5,7".Contains(this.JieSModel.ZhiFuType))
                {
                    this.JieSModel.CardAccount = AllOrderInfo.CustomerType == (int)CustomerType.MemberPrice ? "¥ " + realAmount + "+" + teBi + "现金券" : "¥ " + realAmount;
                }
                else
                {
                    this.JieSModel.RcCardAccount = AllOrderInfo.CustomerType == (int)CustomerType.MemberPrice ? "¥ " + realAmount + "+" + teBi + "现金券" : "¥ " + realAmount;
                }
            }
            else
            {
                // Without a verified card both labels are cleared and the card covers nothing.
                JieSModel.CardAccount = JieSModel.RcCardAccount = null;
                this.JieSModel.RecCardMoney = 0;
            }
            // On every path MobileNum takes the card's PhoneNum, which is null when no card has
            // been verified.
            this.JieSModel.MobileNum = CardRecModel.PhoneNum;

            // Every path returns true.
            return true;
        }

        /// <summary>
        /// 转换Jie到Order Inof
        /// </summary>
        private void ConvertJieToOrder(ref OrdersModel order)
        {
            // Only the amounts CheckCardPay needs are copied, from JieSModel's current totals.
            order.DrinkAmounts = JieSModel.ShanPinAccount;
            order.StandAmount = JieSModel.KanTaiAccount;
            order.MasterAmmount = JieSModel.PeiLianAccount;
            order.BentoAmount = JieSModel.WaiMaiAccount;
            order.RateAmounts = JieSModel.BallTableAmount;
        }

        /// <summary>
        /// 验证线上扫码
        /// </summary>
        private bool VerifyScancodeOnline()
        {
            return true;
        }



        #endregion


        /// <summary>
        /// 订单结算
        /// </summary>
        private void DealAccount(object status)
        {
            // When cash is checked, the typed text has to pass RegexHelper.IsNumber before
            // anything is saved.
            if (!RegexHelper.IsNumber(InputCashStr) && DicPayTypes[0].IsChecked)
            {
                Messages.ShowMessage("现金格式错误，无法结算！");
                return;
            }
            if (status == null)
            {
                // Normal checkout first asks about every recorded pay number; any non-zero status
                // is treated as already paid and stops here.
                if (!IsPayment())
                {
                    Messages.ShowMessage("订单已支付，请勿重复支付！");
                    return;
                }
            }
            else if (status.ToString() == "1")
            {
                // Status 1 arrives from WrapOrder once the O2O trade is paid. The pay number is
                // saved against the orders, and the orders are reloaded, printed and left without
                // calling SettleBall.
                _orderBll.SaveO2ONo(NoPaymentOrders.Select(x => x.OrId).ToArray(), o2OPayNum, 1);
                AllNeedPayOrders.Clear();
                for (int i = 0; i < NoPaymentOrders.Count; i++)
                {
                    AllNeedPayOrders.Add(_productBll.GetOrderInfo(NoPaymentOrders[i].OrId));
                }
                PrintInfo(AllNeedPayOrders);
                Messages.ShowMessage("结算成功！");
                NavAllCommand.Execute(new Dictionary<string, object> { { "navid", "H001001" } });
                return;
            }
            
            #region
            if (status == null)
            {
                // The normal checkout continues as status 1. Status 2 from PayThread takes the
                // same checks but returns straight after SettleBall.
                status = 1;
            }
            var selectedIndex = GetSelectedIndex();
            // Pay type "5" needs a card already read by the scanner.
            if (JieSModel.ZhiFuType == "5" && _cardInfo.PhoneNum == null)
            {
                Messages.ShowMessage("请扫取APP二维码!");
                return;
            }
            // Keys 3 and 4 need a mobile number that has been entered and then verified.
            if ((selectedIndex.Contains("4") || selectedIndex.Contains("3")) && (CardRecModel != null))
            {
                if (string.IsNullOrEmpty(this.JieSModel.MobileNum))
                {
                    Messages.ShowMessage("请输入手机号码！");
                    return;
                }
                if (CardRecModel.PhoneNum == null)
                {
                    Messages.ShowMessage("请验证手机号码!");
                    return;
                }
            }
            // InitOrderInfo builds TempOrderInfo and rejects underpayment; a false result ends
            // settlement after its own message.
            if ((int)status != 0 && !InitOrderInfo())
            {
                return;
            }

            //检查网络连接
            if (!InternetState.IsConnectedInternet() && (TempOrderInfo.PayType == 2 || TempOrderInfo.PayType == 3))
            {
                // PayType has already gone through ConvertPayType here, so 5 and 7 have become 2
                // or 3 and are covered by this network check.
                Messages.ShowMessage("网络异常，请检查网络状态!");
                return;
            }
            if (!InternetState.IsConnectedInternet() && (PayTypes == 2 || PayTypes == 3))
            {
                Messages.ShowMessage("网络异常，请选择其他方式支付！");
                return;
            }
            //签单验证
            if (selectedIndex.Contains("5"))
            {
                if (!VerifyMarginCust())
                {
                    return;
                }
            }
            //验证线上支付
            if (selectedIndex.Contains("2"))
            {
                if (!VerifyScancodeOnline())
                {
                    return;
                }
            }
            if(JieSModel.ZhiFuType == "3" || JieSModel.ZhiFuType == "2")
            {
                // For codes 2 and 3, the coupons due are taken from the card before settling; if
                // that fails, settlement stops.
                if (!PayCashCoupons(-1)) return;
            }
            #endregion
            {
                // Saves the settlement with the current status and the full order list, merged
                // children included.
                bool result = _frontBll.SettleBall(TempOrderInfo, AllNeedPayOrders, (int)status, 0);
                // Only status 1 goes on to result handling; status 2 leaves the saved pending
                // settlement for WrapOrder to finish.
                if ((int)status != 1) return;
                if (!result)
                {
                    // On failure the coupons just deducted are returned with the opposite sign.
                    if (JieSModel.ZhiFuType == "3" || JieSModel.ZhiFuType == "2") PayCashCoupons(1); //退回已扣的现金券
                    Messages.ShowMessage("结算失败！请重试！");
                    return;
                }
                else
                {
                    // Printing runs on a pool thread so the success message and navigation do not
                    // wait for the printer.
                    System.Threading.Tasks.Task.Run(() => {
                        if (IsPrint)
                            PrintInfo(AllNeedPayOrders);
                    });
                    
                    Messages.ShowMessage("结算成功！");
                }
                // Reached only after a successful save, because the failure branch returns
                // earlier.
                NavAllCommand.Execute(new Dictionary<string, object>() { { "navid", "H001001" } });
            }
        }
        #endregion
        /// <summary>
        /// 计时中结算是否已支付
        /// </summary>
        /// <returns></returns>
        private bool IsPayment()
        {
            // Each number recorded in unpayo2OPayNum is asked about with GetOrderStatus; the first
            // non-zero status returns false.
            int o2Status = 0;
            foreach (string item in unpayo2OPayNum)
            {
                o2Status = PaymentBll.Instance.GetOrderStatus(item, "0");
                if (o2Status != 0)
                {
                    return false;
                }
            }
            // When no number reports a status, the O2O poll is stopped and true is returned; an
            // empty list also returns true.
            ClosePayStatusTick();
            return true;
        }

        /// <summary>
        /// 初始化OrderInfo信息
        /// </summary>
        private bool InitOrderInfo()
        {
            // A fresh TempOrderInfo is built on every settlement attempt, so nothing is left over
            // from a failed attempt.
            TempOrderInfo = new OrdersModel();
            #region 会员信息
            TempOrderInfo.BaseDiscountRate = "0";
                //会员信息的保存
            if (DicPayTypes[4].IsChecked || DicPayTypes[2].IsChecked || DicPayTypes[3].IsChecked)
            {
                // Card and scan keys carry the card share and the mobile on the saved order.
                TempOrderInfo.RecCardMoney = JieSModel.RecCardMoney;
                TempOrderInfo.MobileNum = this.JieSModel.MobileNum;
            }
            // The customer label follows HuiYuanType; type 3 uses the selected discount's name.
            if (this.JieSModel.HuiYuanType == "1")
            {
                TempOrderInfo.Customer = CustomerType.GeneralCustomers.ToString();
            }
            if (this.JieSModel.HuiYuanType == "2")
            {
                TempOrderInfo.Customer = CustomerType.MemberPrice.ToString();
            }
            if (this.JieSModel.HuiYuanType == "3")
            {
                TempOrderInfo.Customer = this.CurDisM.Name;
                TempOrderInfo.BaseDiscountRate = TempOrderInfo.Customer;
            }
            // CustomerType comes from the first flagged DicHuiYuan key, not from the HuiYuanType
            // string.
            TempOrderInfo.CustomerType = (byte)DicHuiYuan.Where(x => x.Value).FirstOrDefault().Key;
            #endregion
            #region 支付方式

            // ConvertPayType rewrites JieSModel.ZhiFuType in place (5, 7 and 8 to their base
            // codes) before it is parsed.
            ConvertPayType();
            TempOrderInfo.PayType = int.Parse(this.JieSModel.ZhiFuType);
            // For PayTerminal 0 or 3 with input cash of zero or less, no PayType is sent; a null
            // input fails the comparison and keeps PayType.
            if ((this.PayTerminal == 0 || this.PayTerminal == 3) &&
                this.InputCash <= 0)
            {
                TempOrderInfo.PayType = null;
            }
            TempOrderInfo.PayTerminal = this.PayTerminal;
            TempOrderInfo.TranNo = Cache.TranNo;
            TempOrderInfo.ModifiedBy = CacheData.UserInfo.UserName.ToString();
            TempOrderInfo.Change = JieSModel.ZhaoLAccount;
            TempOrderInfo.PaidAmounts = JieSModel.ShiSAmount;
            if (AllNeedPayOrders != null && AllNeedPayOrders.Count > 0)
            {
                // The first order carries the change. With several orders and the first not
                // overpaid, its paid amount is its own due plus change; for example, due 60 and
                // change 15 give 75.
                AllNeedPayOrders[0].Change = TempOrderInfo.Change;
                AllNeedPayOrders[0].PaidAmounts = AllNeedPayOrders.Count > 1 &&
                                                  AllNeedPayOrders[0].PaidAmounts <=
                                                  AllNeedPayOrders[0].AccountsAmounts
                    ? Plug.DoubleFormatDount(AllNeedPayOrders[0].AccountsAmounts ?? 0) +
                      Plug.DoubleFormatDount(TempOrderInfo.Change ?? 0)
                    : TempOrderInfo.PaidAmounts;
            }
            #endregion
            #region 实体对象保存金额
            // The header amounts come from JieSModel's current totals and figures.
            TempOrderInfo.PaidAmounts = JieSModel.ShiSAmount;
            TempOrderInfo.AccountsAmounts = JieSModel.YingSAmount;
            TempOrderInfo.RateAmounts = JieSModel.BallTableAmount;
            TempOrderInfo.StandAmount = JieSModel.KanTaiAccount;
            TempOrderInfo.DrinkAmounts = JieSModel.ShanPinAccount;
            TempOrderInfo.BentoAmount = JieSModel.WaiMaiAccount;
            TempOrderInfo.MasterAmmount = JieSModel.PeiLianAccount;
            // Holds the pending O2O trade number, if any, so the saved settlement can be matched
            // to that payment.
            TempOrderInfo.PayNumber = Cache.CreatResModel.O2O_trade_no;
            TempOrderInfo.RecCardMoney = JieSModel.RecCardMoney;
            TempOrderInfo.BaseDiscountRate = AllOrderInfo.BaseDiscountRate;
            TempOrderInfo.CardBalance = AllOrderInfo.CardBalance;
            //获取签单人的信息
            if (DicPayTypes[5].IsChecked)
            {
                // Margin records the signer and replaces the mobile with the signer's phone.
                TempOrderInfo.MarginId = MarCustM.Gid;
                TempOrderInfo.MarginName = this.MarCustM.MarginName;
                TempOrderInfo.MobileNum = this.MarCustM.Phone;
                // The signed amount is due minus cash, floored at 0. For example, due 100 and
                // input 30 give 70; the card share is forced to 0.
                TempOrderInfo.Margin = Plug.DoubleFormatDount((JieSModel.YingSAmount - (this.InputCash ?? 0)) > 0 ? JieSModel.YingSAmount - (this.InputCash ?? 0) : 0);
                TempOrderInfo.RecCardMoney =0;

            }
            #endregion
            // Underpayment blocks settlement. For example, due 100 against a received amount of 90
            // returns false.
            if (this.JieSModel.YingSAmount > this.JieSModel.ShiSAmount)
            {
                //使用充值卡支付
                if (("2,3,5").Contains(JieSModel.ZhiFuType) && !string.IsNullOrEmpty(this.CardRecModel.PhoneNum))
                {
                    // For card codes 2, 3 and 5 with a card number, CardPayMessage explains which
                    // card limit blocked payment.
                    this.CardPayMessage(TempOrderInfo);
                    return false;  //账户余额不足
                }
                else
                {
                    Messages.ShowMessage("请付清全款");
                    return false;  //账户余额不足
                }
            }
            return true;
        }

        #region 扫码支付
        public void HandleScanCode()
        {
            // Runs on each 500 ms tick; an empty result or "-2" means there is nothing to handle.
            string code = InternetState.GetDecodeString();
            if ((code.Length > 0) && (code != "-2"))
            {
                if (InternetState.IsConnectedInternet())
                {
                    // If the code does not resolve to a user, the device and poll keep running so
                    // the customer can scan again.
                    var scanOrder = ScanPayHelper.GetUserFromQR(code);

                    if (scanOrder == null || string.IsNullOrEmpty(scanOrder.UserName))
                    {
                        this.JieSModel.ScanCodeInfo = "扫码失败  请重试！";
                        return;
                    }
                    // The scanner and poll stop before paying, so no further code is read while
                    // this payment runs.
                    InternetState.CloseDevice(); //关闭扫码设备
                    MainWindowVModel.DispatcherTick.Stop(); //停止读取扫码
                    // Cache.MerOrder is the shared request object PayThread sends; ClearQrCodeInfo
                    // resets it on each LoadData.
                    Cache.MerOrder.UserName = scanOrder.UserName;
                    Cache.MerOrder.UserID = scanOrder.UserID;
                    Cache.MerOrder.CardNo = scanOrder.CardNo;
                    Cache.MerOrder.Mobile = scanOrder.Mobile;
                    Cache.MerOrder.Coupon = this.JieSModel.YingSTeBi;
                    // The amount is received minus what was paid in cash, floored at 0. For
                    // example, ShiSAmount 100 and PayAccount 40 give 60.
                    Cache.MerOrder.Amount = (this.JieSModel.ShiSAmount - this.JieSModel.PayAccount) <= 0 ? 0 : Plug.DoubleFormatDount(this.JieSModel.ShiSAmount - (this.JieSModel.PayAccount ?? 0));
                    this.JieSModel.ScanCodeInfo = "支付中...." + "姓名:" + scanOrder.UserName + "  手机号:" + scanOrder.Mobile;
                    this.JieSModel.MobileNum = scanOrder.Mobile;
                    // Runs inline on this tick, even though the method is named PayThread.
                    PayThread(Cache.MerOrder); //使用O2O充值卡支付
                    return;
                }
                // Without internet, the message shows and the scanner and poll stop; the user has
                // to choose the method again to restart them.
                Messages.ShowMessage("网络异常，请检查网络状态!");
                MainWindowVModel.DispatcherTick.Stop();
                InternetState.CloseDevice();//关闭扫码设备
            }
        }
        #endregion


        private void PayThread(MerchantOrderModel model)
        {
            try
            {
                // Pay types 6 and 8 create an O2O trade; every other type treats the scanned code
                // as a card lookup.
                if (JieSModel.ZhiFuType == "6" || JieSModel.ZhiFuType == "8")
                {
                    CommandBll.IsCompletedPay = false; //初始化支付标志
                    // A pay number already stored for these orders is reused; otherwise a new one
                    // is generated with the "P" prefix.
                    o2OPayNum = _frontBll.GetPayNumByGid(NoPaymentOrders.Select(x => x.OrId).ToList());
                    if (string.IsNullOrEmpty(o2OPayNum))
                    {
                        o2OPayNum = OrderHelperUtil.GenerateOrderNo("P");
                    }
                    else
                    {
                        // Removes the first character of the stored pay number before it is sent.
                        o2OPayNum = o2OPayNum.Substring(1, o2OPayNum.Length - 1);
                    }
                    model.orderNumber = o2OPayNum;

                    // A result with a trade number counts as success; a result without one shows
                    // its Remark or a generic failure.
                    CreatResModel resData = PaymentBll.Instance.NewCreate(model, 0, 0, 0, 0);
                    if (resData != null)
                    {
                        if (!string.IsNullOrEmpty(resData.O2O_trade_no))
                        {
                            // Caching the trade number makes DealSwitchPayInfo ask for
                            // confirmation before switching away, and InitOrderInfo copies it onto
                            // the order.
                            Cache.CreatResModel = resData;
                            o2OPayNum = resData.O2O_trade_no;
                            // The number is recorded once, so a later IsPayment check can detect
                            // that this trade was paid.
                            if (!unpayo2OPayNum.Contains(o2OPayNum))
                            {
                                unpayo2OPayNum.Add(o2OPayNum);
                            }
                            // Saves the pending settlement with status 2 before the payment
                            // completes; WrapOrder later finishes it with status 1.
                            DealAccount(2);
                            // Also registered with O2OPaymentProcess, whose O2oPayNumber list
                            // SearchOrderStaus adds to as well.
                            O2OPaymentProcess.O2oPayNumber.Add(resData.O2O_trade_no);

                            // Starts the 3 s poll, which calls WrapOrder until the trade reports a
                            // non-zero status.
                            if ((MainWindowVModel.DispatcherO2OTick != null) && !MainWindowVModel.DispatcherO2OTick.IsEnabled)
                            {
                                MainWindowVModel.DispatcherO2OTick.Start();//开启O2O协助线程
                            }
                        }
                        else
                        {
                            // No trade number: shows Remark if present, otherwise a generic
                            // message, and leaves the scanner closed.
                            if (resData.Remark == null)
                            {
                                Messages.ShowMessage("扫码失败！");
                            }
                            else
                                Messages.ShowMessage(resData.Remark);
                            JieSModel.ScanCodeInfo = "扫码支付中断，请重试";
                        }
                    }
                    else
                    {
                        Messages.ShowMessage("结算失败！请重试！");
                        JieSModel.ScanCodeInfo = "扫码支付中断，请重试";
                    }
                }
                else
                {
                    //***查询充值卡工位
                    int result = _openBll.ValidateMobilenumber(ref _cardInfo, model.Mobile,
                        Convert.ToInt32(CacheData.MerchantID), 0);
                    //**对应充值卡返回编码
                    if (result == 1) Messages.ShowMessage("网络连接有误!");
                    else if (result == 2) Messages.ShowMessage("获取用户现金券余额失败!");
                    else if (result == 3) Messages.ShowMessage("现金券余额不足!");
                    else if (result == 4) Messages.ShowMessage("此手机号尚未开充值卡，请先开卡!");
                    // Codes 1 to 4 abort the card scan and reset _cardInfo. Code 0 publishes the
                    // card and recomputes the shares. Any other code changes nothing and shows no
                    // message.
                    if (result == 1 || result == 2 || result == 3 || result == 4)
                    {
                        _cardInfo = new OpenCardRecordModel(); //验证失败则
                        JieSModel.ScanCodeInfo = "扫码支付中断，请重试";
                        return;
                    }
                    if (result == 0)//验证成功
                    {
                        CardRecModel = _cardInfo;
                        VerifyScancodeCard();
                        DealZhaoLin();
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions from the payment calls are logged, and the screen shows that scanning
                // was interrupted.
                LogHelper.ErrorLog("JieSuanVModel->PayThread", e, true);
                JieSModel.ScanCodeInfo = "扫码支付中断，请重试";
            }
        }
        #endregion
        #region UIOperation
        private void WrapOrder()
        {
            // Any non-zero status for the pending trade is taken as paid, and the settlement is
            // completed with status 1.
            int o2OStatus = PaymentBll.Instance.GetOrderStatus(o2OPayNum, "0");
            if (o2OStatus != 0)
            {
                DealAccount(1);
                if (O2OPaymentProcess.DispatherO2OInfo != null
                    && !O2OPaymentProcess.DispatherO2OInfo.IsEnabled)
                {
                    // Starts O2OPaymentProcess's own timer if it is not already running.
                    O2OPaymentProcess.DispatherO2OInfo.Start();
                }
                // The pay number and cached trade are cleared so the next tick or screen does not
                // reuse them.
                o2OPayNum = "";
                ClosePayStatusTick();
                Cache.CreatResModel = new CreatResModel();
            }
        }
        #endregion

        private void CardPayMessage(OrdersModel orderModel)
        {
            // Only a verified card is explained; otherwise nothing is shown.
            if (string.IsNullOrEmpty(this.CardRecModel.PhoneNum))
            {
                return;
            }
            bool result = true;
            // Runs only when the order's due amount exceeds the card share: each category with a
            // positive amount whose CacheData.CardPayment setting is 0 marks the card as not
            // allowed.
            if (orderModel.AccountsAmounts > orderModel.RecCardMoney)
            {
                result = true;
                if (orderModel.DrinkAmounts > 0 && CacheData.CardPayment.GoodsCost == 0)
                {
                    result = false;
                }
                if (orderModel.MasterAmmount > 0 && CacheData.CardPayment.SparringCost == 0)
                {
                    result = false;
                }
                if (orderModel.BentoAmount > 0 && CacheData.CardPayment.TakeawayCost == 0)
                {
                    result = false;
                }
                if (orderModel.StandAmount > 0 && CacheData.CardPayment.KantaiCost == 0)
                {
                    result = false;
                }
                if (!result)
                {
                    Messages.ShowMessage("部分消费类型不支持充值卡支付，请付清全款！");
                }
                // CardPayIsenough was last set by CheckCardPay in VerifyScancodeCard; both
                // messages can appear for the same attempt.
                if (!CardPayIsenough)
                {
                    Messages.ShowMessage("充值卡本金或赠送金不足，暂无法支付！");
                }
            }
        }
        private void ClearQrCodeInfo()
        {
            // Clears the mobile, the card and the shared Cache.MerOrder identity and amounts, so a
            // previous customer's scan is not reused.
            this.JieSModel.MobileNum = string.Empty;
            CardRecModel = new OpenCardRecordModel();
            Cache.MerOrder.UserName = Cache.MerOrder.CardNo = Cache.MerOrder.Mobile = string.Empty;
            Cache.MerOrder.UserID = Cache.MerOrder.Coupon = 0;
            Cache.MerOrder.Amount = 0;
        }
        private void ConvertPayType()
        {

            // Combined codes are reduced to base codes. "5" becomes "3" when the card share
            // differs from the due amount (for example 70 against 100) and "2" when they are
            // equal; "7" becomes "3" and "8" becomes "6".
            if ((this.JieSModel.ZhiFuType == "5" && this.JieSModel.RecCardMoney != this.JieSModel.YingSAmount) || this.JieSModel.ZhiFuType == "7")
            {
                this.JieSModel.ZhiFuType = "3";
            }
            else if (this.JieSModel.ZhiFuType == "5")
            {
                this.JieSModel.ZhiFuType = "2";
            }
            else if (this.JieSModel.ZhiFuType == "8")
            {
                this.JieSModel.ZhiFuType = "6";
            }
        }
        #region 本店支付办法
        /// <summary>
        /// 打印订单信息
        /// </summary>
        private void PrintInfo(List<OrdersModel> list)
        {
            // The list must not be empty; the first order takes TempOrderInfo's customer label and
            // discount for the receipt.
            list[0].Customer = TempOrderInfo.Customer;
            list[0].BaseDiscountRate = TempOrderInfo.BaseDiscountRate;
            // TempOrderInfo is whatever the last InitOrderInfo or SaveOrderInfo built.
            _printBll.OrderListPrint(list);
        }

        private void OnPrintOrderCommand(object parameter)
        {
            // After confirmation, each order is reloaded and an interim bill printed on a pool
            // thread, without saving anything.
            if (!Messages.ShowMessageDialog("确定临时打印票据吗？")) return;
            // The loop walks AllNeedPayOrders on the pool thread while the screen stays open.
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(state =>
            {
                foreach (var orderinfo in AllNeedPayOrders)
                {
                    var order = (ExtendOrdersModel)_productBll.GetOrderInfo(orderinfo.OrId);
                    BallAccountModel accountModel = _orderCalc.GetOrderAccount(order, 1);
                    _printBll.PrintFillOrder(order, accountModel);
                }
            }));
        }

        /// <summary>
        /// 认证是否支付
        /// </summary>
        void SearchOrderStaus()
        {
            try
            {
                // Runs every second after a QR code is created; without internet it shows a
                // message on every tick and checks nothing.
                if (!InternetState.IsConnectedInternet())
                {
                    Messages.ShowMessage("网络异常，生成二维码失败！");
                    return;
                }
                JieSModel.ScanQrCodeInfo = "生成二维码中...";
                // Asks whether o2OPayNum has synced, reading the IsSynch flag from the JSON in the
                // result's data. A null result counts as not synced, so polling continues.
                TyResultModel tyResult = CommandBll.GetPayNumSyncStatus(o2OPayNum);
                bool isStatus = false;
                if (tyResult != null)
                {
                    JObject jResult = JsonHelper.JsonLinq(tyResult.data.ToString());
                    if (jResult == null) return;
                    isStatus = (bool)jResult["IsSynch"];
                }
                // Once synced, the poll stops, the QR receipt prints with the saved image path on
                // the first order, and the pending trade is cleared.
                if (isStatus)
                {
                    // Checking IsEnabled first means a timer that is already stopped is not
                    // stopped again.
                    if(MainWindowVModel.DispatcherOrderStatus != null && MainWindowVModel.DispatcherOrderStatus.IsEnabled)
                    {
                        MainWindowVModel.DispatcherOrderStatus.Stop();
                    }
                    JieSModel.ScanQrCodeInfo = "打印中...";
                    if (!O2OPaymentProcess.O2oPayNumber.Contains(o2OPayNum))
                    {
                        O2OPaymentProcess.O2oPayNumber.Add(o2OPayNum);
                    }
                    // QrFilePath was set by OnCreatQrCodeCommand when the QR image was generated.
                    AllNeedPayOrders[0].Qrfilepath = QrFilePath;
                    _printBll.PrintOrderQr(AllNeedPayOrders);
                    Cache.CreatResModel = new CreatResModel();
                    o2OPayNum = "";
                    if ((O2OPaymentProcess.DispatherO2OInfo != null) && !O2OPaymentProcess.DispatherO2OInfo.IsEnabled)
                    {
                        O2OPaymentProcess.DispatherO2OInfo.Start();
                    }
                    if ((MainWindowVModel.DispatcherO2OTick != null) && !MainWindowVModel.DispatcherO2OTick.IsEnabled)
                    {
                        MainWindowVModel.DispatcherO2OTick.Start();//开启O2O协助线程
                    }
                    JieSModel.ScanQrCodeInfo = string.Empty;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        private void OnCreatQrCodeCommand(object parameter)
        {
            try
            {
                JieSModel.ScanQrCodeInfo = "生成二维码中... ";
                // The QR flow reuses a pay number stored for these orders, or generates one.
                o2OPayNum = _frontBll.GetPayNumByGid(NoPaymentOrders.Select(x => x.OrId).ToList());
                if (string.IsNullOrEmpty(o2OPayNum))
                {
                    o2OPayNum = OrderHelperUtil.GenerateOrderNo("P");
                }
                // A number starting with "P" gets a "Z" prefix, so "P1001" becomes "ZP1001"; a
                // number that already starts differently is left alone.
                if (o2OPayNum.Substring(0, 1) == "P")
                {
                    o2OPayNum = "Z" + o2OPayNum;
                }
                // The QR payload is the configured O2O server URL with the pay number as its oid
                // query value.
                string strCode = CacheData.O2OServerUrl + "?oid=" + o2OPayNum + "&t=4&o2o";
                QrFilePath = InternetState.CreateCode_Simple(strCode);
                // Records the number as the pending trade, which SaveOrderInfo copies onto the
                // order.
                Cache.CreatResModel.O2O_trade_no = o2OPayNum;
                // Saves a pending settlement with status 0 before the customer pays.
                SaveOrderInfo(0);
                // Starts the 1 s poll that waits for the QR payment to sync.
                if ((MainWindowVModel.DispatcherOrderStatus != null) && !MainWindowVModel.DispatcherOrderStatus.IsEnabled)
                {
                    MainWindowVModel.DispatcherOrderStatus.Start();
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("JieSuanVModel->OnCreatQrCodeCommand", ex, true);
                Messages.ShowMessage("生成二维码失败！");
            }

        }
        private void SaveOrderInfo(object status)
        {
            // Mirrors InitOrderInfo for the QR flow, but with PayType 9, zero change, and both
            // paid and card amounts equal to the due amount.
            TempOrderInfo = new OrdersModel();
            if (this.JieSModel.HuiYuanType == "1")
            {
                TempOrderInfo.Customer = CustomerType.GeneralCustomers.ToString();
            }
            if (this.JieSModel.HuiYuanType == "2")
            {
                TempOrderInfo.Customer = CustomerType.MemberPrice.ToString();
            }
            if (this.JieSModel.HuiYuanType == "3")
            {
                TempOrderInfo.Customer = CustomerType.AdvancedMember.ToString();
            }
            #region 会员信息
            // The customer type comes from the first flagged DicHuiYuan key, as in InitOrderInfo.
            TempOrderInfo.CustomerType = (byte)DicHuiYuan.Where(x => x.Value).FirstOrDefault().Key;
            #endregion
            #region 支付方式
            // A fixed pay type for the QR flow; PayTerminal still comes from the last SetPayType
            // call.
            TempOrderInfo.PayType = 9;
            TempOrderInfo.PayTerminal = this.PayTerminal;
            TempOrderInfo.TranNo = Cache.TranNo;
            TempOrderInfo.ModifiedBy = CacheData.UserInfo.UserName;
            TempOrderInfo.Change = 0;
            // The order is recorded as fully paid at the due amount, so no change or underpayment
            // check applies.
            TempOrderInfo.PaidAmounts = this.JieSModel.YingSAmount;
            #endregion
            #region 实体对象保存金额
            TempOrderInfo.BaseDiscountRate = "0";
            TempOrderInfo.AccountsAmounts = JieSModel.YingSAmount;
            TempOrderInfo.RateAmounts = JieSModel.BallTableAmount;
            TempOrderInfo.StandAmount = JieSModel.KanTaiAccount;
            TempOrderInfo.DrinkAmounts = JieSModel.ShanPinAccount;
            TempOrderInfo.BentoAmount = JieSModel.WaiMaiAccount;
            TempOrderInfo.MasterAmmount = JieSModel.PeiLianAccount;
            TempOrderInfo.PayNumber = Cache.CreatResModel.O2O_trade_no;
            // The whole due amount is recorded as the card money for this settlement.
            TempOrderInfo.RecCardMoney = JieSModel.YingSAmount;//结算金额 
            #endregion
            // The final argument here is 1, where DealAccount passes 0.
            _frontBll.SettleBall(TempOrderInfo, AllNeedPayOrders, (int)status, 1);
        }


        private bool PayCashCoupons(int sign)
        {
            // Coupons due of zero or less need no card call and count as success.
            int tobi = Convert.ToInt32(this.JieSModel.YingSTeBi);
            if (tobi <= 0)
            {
                return true;
            }
            // sign -1 deducts and +1 returns. For example, 5 coupons give "-5" when paying and "5"
            // when refunding after a failed settlement.
            int signedTobi = sign * tobi;
            // The adjustment goes to the verified card's number together with the merchant's
            // number and name; a false result shows a message that depends on the sign.
            if (!O2OConnect.AddTshTeBi(CardRecModel.CardNum, MerchantBll.MerModel.MerNumber.ToString(), MerchantBll.MerModel.MerchantsName, Convert.ToString(signedTobi)))
            {
                Messages.ShowMessage(sign < 0 ? "扣除现金券失败！" : "退回现金券失败！");
                return false;
            }
            return true;
        }
        #endregion
    }
}
