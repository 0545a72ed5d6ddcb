/*
 * Observable state for the checkout screen's figures and texts. Each property is backed by a
 * private field and routed through ModelBase.SetProperty, so any assignment notifies bound views.
 * The model performs no arithmetic: totals, change and texts are computed elsewhere and assigned.
 * Callers must therefore keep the number and text forms of each figure consistent themselves.
 */
namespace TelteTix.Billards.Model.Custom
{
    /// <summary>
    /// 结算界面显示的金额与支付信息
    /// </summary>
    public class JieSuanModel : ModelBase
    {
        /// <summary>
        /// The backing fields are private and written only by their own property setters below, so
        /// every change raises PropertyChanged.
        /// </summary>
        private string _ballName;
        private string _allCostTime;
        private string _discountName;
        private string _huiYuanType;
        private string _zhiFuType;
        private string _mobileNum;
        /// <summary>
        /// The table charge comes as a triple: a double amount, an int TeBi count and a string
        /// Account. YingS and ShiS repeat that pattern. The string is not derived from the two
        /// numbers here, so setting one member leaves the other two unchanged.
        /// </summary>
        private double _ballTableAmount;
        private int _ballTableTeBi;
        private string _ballTableAccount;
        /// <summary>
        /// These four per-category totals are doubles even though their names end in Account,
        /// unlike the string Account fields around them.
        /// </summary>
        private double _shanPinAccount;
        private double _peiLianAccount;
        private double _kanTaiAccount;
        private double _waiMaiAccount;
        private double _yingSAmount;
        private int _yingSTeBi;
        private string _yingSAccount;
        private double _shiSAmount;
        private int _shiSTeBi;
        private string _shiSAccount;
        private double _zhaoLAccount;
        /// <summary>
        /// _payAccount is nullable, so an empty entry can be held as null, which is distinct from
        /// zero.
        /// </summary>
        private double? _payAccount;
        private double _recCardMoney;
        /// <summary>
        /// The string fields from here to _scanQrCodeInfo have no initializer. Each starts as null,
        /// so a bound view shows nothing until it is set.
        /// </summary>
        private string _cardAccount;
        private string _rcCardAccount;
        private string _rcCodeAccount;
        private string _juBaoAccount;
        private string _scanCodeAccount;
        private string _shopAccount;
        private string _marginAccount;
        private string _scanCodeInfo;
        private string _scanQrCodeInfo;

        /// <summary>
        /// Every setter assigns and raises PropertyChanged even when the value is unchanged,
        /// because ModelBase.SetProperty does not compare the old and new values.
        /// </summary>
        public string BallName { get { return _ballName; } set { SetProperty(ref _ballName, value); } }
        public string AllCostTime { get { return _allCostTime; } set { SetProperty(ref _allCostTime, value); } }
        public string DiscountName { get { return _discountName; } set { SetProperty(ref _discountName, value); } }
        public string HuiYuanType { get { return _huiYuanType; } set { SetProperty(ref _huiYuanType, value); } }
        public string ZhiFuType { get { return _zhiFuType; } set { SetProperty(ref _zhiFuType, value); } }
        public string MobileNum { get { return _mobileNum; } set { SetProperty(ref _mobileNum, value); } }
        public double BallTableAmount { get { return _ballTableAmount; } set { SetProperty(ref _ballTableAmount, value); } }
        public int BallTableTeBi { get { return _ballTableTeBi; } set { SetProperty(ref _ballTableTeBi, value); } }
        public string BallTableAccount { get { return _ballTableAccount; } set { SetProperty(ref _ballTableAccount, value); } }
        public double ShanPinAccount { get { return _shanPinAccount; } set { SetProperty(ref _shanPinAccount, value); } }
        public double PeiLianAccount { get { return _peiLianAccount; } set { SetProperty(ref _peiLianAccount, value); } }
        public double KanTaiAccount { get { return _kanTaiAccount; } set { SetProperty(ref _kanTaiAccount, value); } }
        public double WaiMaiAccount { get { return _waiMaiAccount; } set { SetProperty(ref _waiMaiAccount, value); } }
        public double YingSAmount { get { return _yingSAmount; } set { SetProperty(ref _yingSAmount, value); } }
        public int YingSTeBi { get { return _yingSTeBi; } set { SetProperty(ref _yingSTeBi, value); } }
        public string YingSAccount { get { return _yingSAccount; } set { SetProperty(ref _yingSAccount, value); } }
        public double ShiSAmount { get { return _shiSAmount; } set { SetProperty(ref _shiSAmount, value); } }
        public int ShiSTeBi { get { return _shiSTeBi; } set { SetProperty(ref _shiSTeBi, value); } }
        public string ShiSAccount { get { return _shiSAccount; } set { SetProperty(ref _shiSAccount, value); } }
        public double ZhaoLAccount { get { return _zhaoLAccount; } set { SetProperty(ref _zhaoLAccount, value); } }
        /// <summary>
        /// Check PayAccount for null before arithmetic: adding a null double? to any sum makes the
        /// whole result null.
        /// </summary>
        public double? PayAccount { get { return _payAccount; } set { SetProperty(ref _payAccount, value); } }
        public double RecCardMoney { get { return _recCardMoney; } set { SetProperty(ref _recCardMoney, value); } }
        public string CardAccount { get { return _cardAccount; } set { SetProperty(ref _cardAccount, value); } }
        public string RcCardAccount { get { return _rcCardAccount; } set { SetProperty(ref _rcCardAccount, value); } }
        public string RcCodeAccount { get { return _rcCodeAccount; } set { SetProperty(ref _rcCodeAccount, value); } }
        public string JuBaoAccount { get { return _juBaoAccount; } set { SetProperty(ref _juBaoAccount, value); } }
        public string ScanCodeAccount { get { return _scanCodeAccount; } set { SetProperty(ref _scanCodeAccount, value); } }
        public string ShopAccount { get { return _shopAccount; } set { SetProperty(ref _shopAccount, value); } }
        public string MarginAccount { get { return _marginAccount; } set { SetProperty(ref _marginAccount, value); } }
        public string ScanCodeInfo { get { return _scanCodeInfo; } set { SetProperty(ref _scanCodeInfo, value); } }
        public string ScanQrCodeInfo { get { return _scanQrCodeInfo; } set { SetProperty(ref _scanQrCodeInfo, value); } }
    }
}
