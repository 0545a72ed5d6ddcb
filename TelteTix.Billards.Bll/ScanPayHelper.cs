using System;
using Newtonsoft.Json.Linq;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Api;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Reads the member code scanned from the partner app.
    /// </summary>
    public static class ScanPayHelper
    {
        /// <summary>
        /// The member of a scanned code; an empty UserName when the platform does not know it or is offline.
        /// </summary>
        public static MerchantOrderModel GetUserFromQR(string code)
        {
            TyResultModel result = ApiHelper.Post("GetUserFromQR", new { code });
            JObject user = result != null && result.code == "0" ? result.data as JObject : null;
            return user == null ? new MerchantOrderModel() : user.ToObject<MerchantOrderModel>();
        }
    }
}
