using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Data loaded from the local store and kept for the whole process; a list is reloaded on its
    /// next read once its IsRefresh… flag is set. A reloaded table takes its timer length and mark
    /// from its running or paused timer.
    /// </summary>
    public static class Cache
    {
        private static string _hardWareMd5;
        private static UserInfoModel _userInfo;
        private static Dictionary<string, bool> _dicAuthority;
        private static SysSettingModel _sysSettings;
        private static List<BallTablesModel> _ballTablesList;
        private static Dictionary<Guid, BallTypeModel> _dicBallTypeInfo;
        private static List<NotifiesModel> _notifyList;
        private static List<GoodsModel> _productList;
        private static Dictionary<string, GoodsModel> _dicProductList;
        private static List<ProductTypeModel> _productTypeList;
        private static CreatResModel _creatResModel = new CreatResModel();

        /// <summary>
        /// Fingerprint of this computer, computed on first read (no database, no config).
        /// </summary>
        public static string HardWareMd5
        {
            get
            {
                if (_hardWareMd5 == null)
                {
                    string text = Environment.MachineName + Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER")
                        + Environment.ProcessorCount + Environment.OSVersion + GetMacAddresses();
                    using (MD5 md5 = MD5.Create())
                    {
                        byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                        _hardWareMd5 = BitConverter.ToString(hash).Replace("-", "");
                    }
                }
                return _hardWareMd5;
            }
        }

        private static string GetMacAddresses()
        {
            try
            {
                return string.Join(",", NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet || n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                    .Select(n => n.GetPhysicalAddress().ToString())
                    .Where(a => a.Length > 0)
                    .OrderBy(a => a));
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static bool IsRefreshUserInfo { get; set; } = true;

        public static bool IsRefreshBallTables { get; set; } = true;

        public static bool IsRefreshSetting { get; set; } = true;

        public static bool IsRefreshGoods { get; set; } = true;

        public static bool IsRefreshNotifies { get; set; } = true;

        public static bool _IsRefreshAuth { get; set; } = true;

        /// <summary>
        /// Current cashier; reread from the store (by UsId) once IsRefreshUserInfo is set.
        /// </summary>
        public static UserInfoModel UserInfo
        {
            get
            {
                if (IsRefreshUserInfo && _userInfo != null)
                {
                    int usId = _userInfo.UsId;
                    _userInfo = DataStore.Table<UserInfoModel>().FindOne(u => u.UsId == usId) ?? _userInfo;
                    CacheData.UserInfo = _userInfo;
                    IsRefreshUserInfo = false;
                }
                return _userInfo;
            }
            set { _userInfo = value; }
        }

        public static Guid TransitionId { get; set; }

        /// <summary>
        /// Current shift number, kept in CacheData.TranNo as well.
        /// </summary>
        public static int TranNo
        {
            get { return CacheData.TranNo; }
            set { CacheData.TranNo = value; }
        }

        /// <summary>
        /// The current scan or QR trade; never null ("no trade" is an empty O2O_trade_no).
        /// </summary>
        public static CreatResModel CreatResModel
        {
            get { return _creatResModel; }
            set { _creatResModel = value ?? new CreatResModel(); }
        }

        public static MerchantOrderModel MerOrder { get; } = new MerchantOrderModel();

        public static MerchantModel Merchant
        {
            get { return DataStore.Table<MerchantModel>().FindAll().FirstOrDefault(); }
        }

        public static SysSettingModel SysSettings
        {
            get
            {
                if (IsRefreshSetting || _sysSettings == null)
                {
                    _sysSettings = DataStore.Table<SysSettingModel>().FindAll().FirstOrDefault();
                    CacheData.SysSettings = _sysSettings;
                    CacheData.CardPayment = DataStore.Table<CardPaymentModel>().FindAll().FirstOrDefault()
                        ?? new CardPaymentModel { GoodsCost = 1, SparringCost = 1, TakeawayCost = 1, KantaiCost = 1 };
                    IsRefreshSetting = _sysSettings == null;
                }
                return _sysSettings;
            }
        }

        /// <summary>
        /// Permissions of the current user by nav key. The store keeps no permission records, so the
        /// dictionary is empty and Auth / MultiAuthConverter use their own fallbacks; rebuilt after _IsRefreshAuth.
        /// </summary>
        public static Dictionary<string, bool> DicAuthority
        {
            get
            {
                if (_IsRefreshAuth || _dicAuthority == null)
                {
                    _dicAuthority = new Dictionary<string, bool>();
                    _IsRefreshAuth = false;
                }
                return _dicAuthority;
            }
        }

        public static List<BallTablesModel> BallTablesList
        {
            get
            {
                if (IsRefreshBallTables || _ballTablesList == null)
                {
                    _ballTablesList = DataStore.Table<BallTablesModel>().FindAll().ToList();
                    NotifiesBll notifies = new NotifiesBll();
                    _ballTablesList.ForEach(t => { NotifiesModel timer = notifies.GetTimingNotifyByBtid(t.Gid); t.TimingTime = timer?.TimeLength ?? 0; t.IsTiming = timer != null; });
                    _dicBallTypeInfo = DataStore.Table<BallTypeModel>().FindAll().ToDictionary(t => t.Gid);
                    IsRefreshBallTables = false;
                }
                return _ballTablesList;
            }
        }

        public static Dictionary<Guid, BallTypeModel> DicBallTypeInfo
        {
            get { return BallTablesList != null ? _dicBallTypeInfo : null; }
        }

        public static List<NotifiesModel> NotifyList
        {
            get
            {
                if (IsRefreshNotifies || _notifyList == null)
                {
                    _notifyList = DataStore.Table<NotifiesModel>().FindAll().ToList();
                    IsRefreshNotifies = false;
                }
                return _notifyList;
            }
        }

        public static List<NotifiesModel> NotifyListOnShow
        {
            get { return NotifyList.AsQueryable().Where(NotifiesBll.OnShowNotifiesCondition).ToList(); }
        }

        public static List<GoodsModel> ProductListByNotDelete
        {
            get
            {
                if (IsRefreshGoods || _productList == null)
                {
                    _productList = DataStore.Table<GoodsModel>().FindAll().ToList();
                    _dicProductList = _productList.Where(g => g.Number != null).GroupBy(g => g.Number).ToDictionary(g => g.Key, g => g.First());
                    _productTypeList = DataStore.Table<ProductTypeModel>().FindAll().OrderBy(t => t.OrderBy).ToList();
                    IsRefreshGoods = false;
                }
                return _productList;
            }
        }

        public static Dictionary<string, GoodsModel> DicProductListByNotDelete
        {
            get { return ProductListByNotDelete != null ? _dicProductList : null; }
        }

        public static List<ProductTypeModel> ProductTypeList
        {
            get { return ProductListByNotDelete != null ? _productTypeList : null; }
        }

        public static List<BaseDiscountModel> BaseDiscountInfo
        {
            get { return DataStore.Table<BaseDiscountModel>().FindAll().ToList(); }
        }

        /// <summary>
        /// Loads the merchant record into Merchant and MerchantBll.MerModel and returns its identifier.
        /// </summary>
        public static string GetObnoToUserM()
        {
            MerchantModel merchant = Merchant;
            MerchantBll.MerModel = merchant;
            return merchant != null ? merchant.MerId.ToString() : null;
        }

        /// <summary>
        /// Next shift number: one more than the highest in the store, 1 for the first shift.
        /// </summary>
        public static int? GetTranNo()
        {
            return (DataStore.Table<TransitionModel>().FindAll().Max(t => t.TranNo) ?? 0) + 1;
        }

        /// <summary>
        /// The card pays the goods (and the sparring, takeaway and stand amounts) that CacheData.CardPayment
        /// allows, from its principal first (first), then from its donated money: second for the goods,
        /// donateM for the rest. isEnough is false when the card cannot pay all it is allowed to.
        /// </summary>
        public static void CheckCardPay(OpenCardRecordModel card, OrdersModel order, ref double first, ref double second, ref double donateM, ref bool isEnough)
        {
            CardPaymentModel allowed = CacheData.CardPayment;
            double goods = allowed.GoodsCost == 0 ? 0 : order.DrinkAmounts ?? 0;
            double others = (allowed.SparringCost == 0 ? 0 : order.MasterAmmount ?? 0)
                + (allowed.TakeawayCost == 0 ? 0 : order.BentoAmount)
                + (allowed.KantaiCost == 0 ? 0 : order.StandAmount);
            double principal = Math.Max(card.CardBalance ?? 0, 0);
            double donated = Math.Max(card.TotalDonateMoney, 0);
            first = Math.Round(Math.Min(principal, goods + others), 2);
            double goodsLeft = Math.Max(goods - first, 0);
            second = Math.Round(Math.Min(donated, goodsLeft), 2);
            donateM = Math.Round(Math.Min(donated - second, goods + others - first - goodsLeft), 2);
            isEnough = Math.Round(first + second + donateM, 2) >= Math.Round(goods + others, 2);
        }
    }
}
