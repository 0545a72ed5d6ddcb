using System;
using System.Threading.Tasks;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Api;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// The partner member platform: member look-up and coupon balance.
    /// </summary>
    public static class O2OConnect
    {
        /// <summary>
        /// The partner member of a phone: code "0" with data null when there is none; never null.
        /// </summary>
        public static Task<O2OResultModel> GetTshUserInfo(string phone)
        {
            return Task.Run(() =>
            {
                TyResultModel result = ApiHelper.Post("GetTshUserInfo", new { phone });
                if (result == null)
                {
                    return new O2OResultModel { code = "-1", msg = "无法连接会员平台，请检查网络！" };
                }
                return new O2OResultModel { code = result.code, msg = result.msg, data = result.data };
            });
        }

        /// <summary>
        /// Adds coupons (negative: deducts) to the partner account of a card.
        /// </summary>
        public static bool AddTshTeBi(string cardNum, string merNumber, string merchantName, string amount)
        {
            TyResultModel result = ApiHelper.Post("AddTshTeBi", new { cardNum, merNumber, merchantName, amount });
            return result != null && result.code == "0";
        }
    }
}
