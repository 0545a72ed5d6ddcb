using System;
using System.Threading.Tasks;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Api;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// The merchant of this installation.
    /// </summary>
    public class MerchantBll
    {
        public static MerchantModel MerModel { get; set; }

        /// <summary>
        /// Whether the platform lets this merchant update now; false when offline.
        /// </summary>
        public static bool IsAllowUpdate()
        {
            TyResultModel result = ApiHelper.Post("IsAllowUpdate", new { merId = CacheData.MerID });
            return result != null && result.code == "0" && Equals(result.data, true);
        }

        /// <summary>
        /// Fetches the merchant's invite code into CacheData.InvitedCode (and the config); false when there is none.
        /// </summary>
        public static Task<bool> GetInvitedCode()
        {
            return Task.Run(() =>
            {
                if (CacheData.MerID <= 0)
                {
                    return false;
                }
                TyResultModel result = ApiHelper.Post("GetInvitedCode", new { merId = CacheData.MerID });
                string code = result != null && result.code == "0" ? result.data as string : null;
                if (string.IsNullOrEmpty(code))
                {
                    return false;
                }
                CacheData.InvitedCode = code;
                ConfigHelper.SetCongfig("InvitedCode", code);
                return true;
            });
        }
    }
}
