/*
 * Reads config/settings.config under the program directory once, when the type is first used, and
 * exposes each appSettings entry as a static property. A missing key, or an integer that does not
 * parse, falls back to the default written in the static constructor. Other code fills in the
 * runtime state: current user, merchant settings, shift number, card payment flags and the
 * progress callback. SetLastvisit changes both the property and the file through ConfigHelper.
 * CheckCardPay works only from CardPayment and the card and amounts it is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Common.Cache
{
    /// <summary>
    /// 全局缓存：主配置文件中的设置（类型初始化时读入）和当前登录、班次、商户设置等运行状态
    /// </summary>
    public static class CacheData
    {
        /// <summary>
        /// 主配置文件，相对于程序目录
        /// </summary>
        public const string DefaultConfigPath = "config/settings.config";

        /// <summary>
        /// Runs before the first member access. If the file exists but is not valid XML, doc.Load
        /// throws here, and every later access to CacheData fails with TypeInitializationException.
        /// </summary>
        static CacheData()
        {
            Dictionary<string, string> settings = ReadSettings(AppDomain.CurrentDomain.BaseDirectory + DefaultConfigPath);
            // True only for the text "true" in any letter case; a missing key or any other text
            // gives false.
            IsCover = string.Equals(GetValue(settings, "IsCover", "false"), "true", StringComparison.OrdinalIgnoreCase);
            InvitedCode = GetValue(settings, "InvitedCode", "");
            MerchantID = GetValue(settings, "MerchantID", "");
            Lastvisit = GetValue(settings, "Lastvisit", "");
            // A non-integer value such as "6s" fails TryParse and gives the default shown, here
            // 6000.
            HeartbeatPeriod = GetInt(settings, "HeartbeatPeriod", 6000);
            SyncUploadPeriod = GetInt(settings, "SyncUploadPeriod", 60000);
            SyncDownPeriod = GetInt(settings, "SyncDownPeriod", 60000);
            ProcessPeriod = GetInt(settings, "ProcessPeriod", 10000);
            ApiUrl = GetValue(settings, "ApiUrl", "");
            O2OServerUrl = GetValue(settings, "O2OServerUrl", "");
            DbPath = GetValue(settings, "DbPath", "billiard.db");
            PrintFolder = GetValue(settings, "PrintFolder", "print");
            // Every flag starts at 1, so all types may be paid by card until this is replaced;
            // CheckCardPay treats only 0 as not allowed.
            CardPayment = new CardPaymentModel { GoodsCost = 1, SparringCost = 1, TakeawayCost = 1, KantaiCost = 1 };
        }

        /// <summary>
        /// 配置文件是否已由wpf.xml重建过
        /// </summary>
        public static bool IsCover { get; private set; }

        public static string InvitedCode { get; set; }

        public static string MerchantID { get; set; }

        /// <summary>
        /// MerchantID 的整数值，未注册时为0
        /// </summary>
        public static int MerID
        {
            get
            {
                // Empty or non-numeric MerchantID gives 0; "1024" gives 1024.
                int merId;
                return int.TryParse(MerchantID, out merId) ? merId : 0;
            }
        }

        /// <summary>
        /// 上次登录的用户名
        /// </summary>
        public static string Lastvisit { get; private set; }

        public static bool HasHeartbeat { get; set; }

        public static int HeartbeatPeriod { get; private set; }

        public static int SyncUploadPeriod { get; private set; }

        public static int SyncDownPeriod { get; private set; }

        public static int ProcessPeriod { get; private set; }

        /// <summary>
        /// 云平台接口地址
        /// </summary>
        public static string ApiUrl { get; set; }

        /// <summary>
        /// 二维码支付页地址
        /// </summary>
        public static string O2OServerUrl { get; private set; }

        /// <summary>
        /// 本地数据文件路径（相对路径时相对于程序目录）
        /// </summary>
        public static string DbPath { get; set; }

        /// <summary>
        /// 小票输出目录
        /// </summary>
        public static string PrintFolder { get; set; }

        /// <summary>
        /// 当前收银员
        /// </summary>
        public static UserInfoModel UserInfo { get; set; }

        /// <summary>
        /// 商户设置（与 Bll.Cache.SysSettings 相同）
        /// </summary>
        public static SysSettingModel SysSettings { get; set; }

        /// <summary>
        /// 当前班次号（与 Bll.Cache.TranNo 相同）
        /// </summary>
        public static int TranNo { get; set; }

        /// <summary>
        /// 各消费类型是否允许充值卡支付（商户设置读入时由 Bll.Cache.SysSettings 从本地数据读出，没有时全部允许）
        /// </summary>
        public static CardPaymentModel CardPayment { get; set; }

        /// <summary>
        /// 会员导入进度（当前条数，总条数）
        /// </summary>
        public static Action<double, double> ProgressMsgAction { get; set; }

        public static void SetLastvisit(string userName)
        {
            // The in-memory value is set before the file write, so it changes even if writing the
            // file throws.
            Lastvisit = userName;
            ConfigHelper.SetCongfig("Lastvisit", userName);
        }

        /// <summary>
        /// 当前时间（本地时间）
        /// </summary>
        public static DateTime StampToDateTime()
        {
            // Takes no stamp and always returns the local clock.
            return DateTime.Now;
        }

        /// <summary>
        /// 按充值卡支付设置（CardPayment，0 为该类不可卡付；台费总可卡付）计算一单中卡可支付的金额及其本金、赠送金部分。
        /// 传入各类应收：商品、陪练、外卖、看台、台费；传出 productAmount 为本金支付部分，masterAmount 为赠送金支付的商品部分，
        /// bentoAmount 为赠送金支付的其余部分（三者之和即卡可付总额，本金先付），kanTaiAmount、ballAmount 为看台、台费中可卡付的部分。
        /// 卡余额（本金+赠送金）不足以支付可卡付总额时 isEnough 为 false。
        /// </summary>
        public static void CheckCardPay(OpenCardRecordModel card, OrdersModel order, ref double productAmount, ref double masterAmount,
            ref double bentoAmount, ref double kanTaiAmount, ref double ballAmount, ref bool isEnough)
        {
            // Goods count as 0 when card payment for goods is off; productAmount is reused below
            // as an output.
            double goods = CardPayment.GoodsCost == 0 ? 0 : productAmount;
            // kanTaiAmount is overwritten, so the caller sees 0 when kantai is not card-payable.
            // ballAmount is always included unchanged.
            kanTaiAmount = CardPayment.KantaiCost == 0 ? 0 : kanTaiAmount;
            double others = (CardPayment.SparringCost == 0 ? 0 : masterAmount) + (CardPayment.TakeawayCost == 0 ? 0 : bentoAmount) + kanTaiAmount + ballAmount;
            // A null or negative balance counts as 0.
            double principal = Math.Max(card.CardBalance ?? 0, 0);
            double donated = Math.Max(card.TotalDonateMoney, 0);
            // Principal is spent first, over goods and the other types together, capped by the
            // principal balance.
            productAmount = Math.Round(Math.Min(principal, goods + others), 2);
            // Treats principal as having gone to goods first. Example: goods 50, others 30,
            // principal 20, donated 40 gives productAmount 20, goodsLeft 30, masterAmount 30,
            // bentoAmount min(10, 30) = 10, total 60 < 80, so isEnough is false.
            double goodsLeft = Math.Max(goods - productAmount, 0);
            masterAmount = Math.Round(Math.Min(donated, goodsLeft), 2);
            // The donated money left after masterAmount pays the non-goods remainder. With
            // principal 60 instead: productAmount 60, goodsLeft 0, masterAmount 0, bentoAmount
            // min(40, 20) = 20, total 80, so isEnough is true.
            bentoAmount = Math.Round(Math.Max(Math.Min(donated - masterAmount, goods + others - productAmount - goodsLeft), 0), 2);
            // Both sides are rounded to 2 places, so floating-point residue cannot flip the
            // result.
            isEnough = Math.Round(productAmount + masterAmount + bentoAmount, 2) >= Math.Round(goods + others, 2);
        }

        /// <summary>
        /// A missing file or a missing appSettings element gives an empty dictionary, so every
        /// property takes its default.
        /// </summary>
        private static Dictionary<string, string> ReadSettings(string path)
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();
            if (!File.Exists(path))
            {
                return settings;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            // The indexer finds only a direct child element named appSettings of the root, and the
            // first one if there are several.
            XmlElement appSettings = doc.DocumentElement["appSettings"];
            if (appSettings == null)
            {
                return settings;
            }
            foreach (XmlNode node in appSettings.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element != null && element.Name == "add")
                {
                    // A repeated key keeps its last value. An add element without a key attribute
                    // is stored under the empty string.
                    settings[element.GetAttribute("key")] = element.GetAttribute("value");
                }
            }
            return settings;
        }

        private static string GetValue(Dictionary<string, string> settings, string key, string defaultValue)
        {
            string value;
            return settings.TryGetValue(key, out value) ? value : defaultValue;
        }

        private static int GetInt(Dictionary<string, string> settings, string key, int defaultValue)
        {
            int value;
            // Passing null as the default makes a missing key fail TryParse and return
            // defaultValue.
            return int.TryParse(GetValue(settings, key, null), out value) ? value : defaultValue;
        }
    }
}
