using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Data loaded from the local store and kept for the whole process; a list is reloaded on its
    /// next read once its IsRefresh… flag is set.
    /// </summary>
    public static class Cache
    {
        private static string _hardWareMd5;

        /// <summary>
        /// Fingerprint of this computer, computed on first read (no database, no config).
        /// </summary>
        public static string HardWareMd5
        {
            get
            {
                if (_hardWareMd5 == null)
                {
                    string text = Environment.MachineName + Environment.ProcessorCount + Environment.OSVersion;
                    using (MD5 md5 = MD5.Create())
                    {
                        byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                        _hardWareMd5 = BitConverter.ToString(hash).Replace("-", "");
                    }
                }
                return _hardWareMd5;
            }
        }

        public static bool IsRefreshUserInfo { get; set; } = true;

        public static bool IsRefreshBallTables { get; set; } = true;

        public static bool IsRefreshSetting { get; set; } = true;

        public static bool IsRefreshGoods { get; set; } = true;

        public static bool IsRefreshNotifies { get; set; } = true;

        public static bool _IsRefreshAuth { get; set; } = true;

        public static UserInfoModel UserInfo { get; set; }

        public static Guid TransitionId { get; set; }

        /// <summary>
        /// Current shift number, kept in CacheData.TranNo as well.
        /// </summary>
        public static int TranNo
        {
            get { return CacheData.TranNo; }
            set { CacheData.TranNo = value; }
        }

        public static CreatResModel CreatResModel { get; set; } = new CreatResModel();

        public static MerchantOrderModel MerOrder { get; } = new MerchantOrderModel();

        public static MerchantModel Merchant
        {
            get { throw new NotImplementedException(); }
        }

        public static SysSettingModel SysSettings
        {
            get { throw new NotImplementedException(); }
        }

        public static Dictionary<string, bool> DicAuthority
        {
            get { throw new NotImplementedException(); }
        }

        public static List<BallTablesModel> BallTablesList
        {
            get { throw new NotImplementedException(); }
        }

        public static Dictionary<Guid, BallTypeModel> DicBallTypeInfo
        {
            get { throw new NotImplementedException(); }
        }

        public static List<NotifiesModel> NotifyList
        {
            get { throw new NotImplementedException(); }
        }

        public static List<NotifiesModel> NotifyListOnShow
        {
            get { throw new NotImplementedException(); }
        }

        public static List<GoodsModel> ProductListByNotDelete
        {
            get { throw new NotImplementedException(); }
        }

        public static Dictionary<string, GoodsModel> DicProductListByNotDelete
        {
            get { throw new NotImplementedException(); }
        }

        public static List<ProductTypeModel> ProductTypeList
        {
            get { throw new NotImplementedException(); }
        }

        public static List<BaseDiscountModel> BaseDiscountInfo
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Loads the merchant record into Merchant and MerchantBll.MerModel and returns its identifier.
        /// </summary>
        public static string GetObnoToUserM()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Next shift number.
        /// </summary>
        public static int? GetTranNo()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Splits what a member card may pay for a walk-in order into principal, donated part and donation money.
        /// </summary>
        public static void CheckCardPay(OpenCardRecordModel card, OrdersModel order, ref double first, ref double second, ref double donateM, ref bool isEnough)
        {
            throw new NotImplementedException();
        }
    }
}
