using System;
using Newtonsoft.Json.Linq;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Api;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Scan-to-pay trades on the O2O payment platform.
    /// </summary>
    public class PaymentBll
    {
        public static PaymentBll Instance { get; } = new PaymentBll();

        private PaymentBll()
        {
        }

        /// <summary>
        /// Creates a scan-to-pay trade for order.orderNumber; an empty O2O_trade_no with the reason in Remark when
        /// refused, null when offline.
        /// </summary>
        public CreatResModel NewCreate(MerchantOrderModel order, int arg1, int arg2, int arg3, int arg4)
        {
            TyResultModel result = ApiHelper.Post("NewCreate", new { merId = CacheData.MerID, order });
            if (result == null)
            {
                return null;
            }
            JObject data = result.code == "0" ? result.data as JObject : null;
            return data != null ? data.ToObject<CreatResModel>() : new CreatResModel { Remark = result.msg };
        }

        /// <summary>
        /// 0 while the trade is not paid (or unknown, or offline), else paid.
        /// </summary>
        public int GetOrderStatus(string payNumber, string type)
        {
            return AskInt("GetOrderStatus", payNumber);
        }

        /// <summary>
        /// 1 when the unpaid trade was cancelled.
        /// </summary>
        public int CancelOrder(string payNumber)
        {
            return AskInt("CancelOrder", payNumber);
        }

        private static int AskInt(string method, string payNumber)
        {
            if (string.IsNullOrEmpty(payNumber))
            {
                return 0;
            }
            TyResultModel result = ApiHelper.Post(method, new { merId = CacheData.MerID, payNumber });
            return result != null && result.code == "0" && result.data != null ? Convert.ToInt32(result.data) : 0;
        }

        /// <summary>
        /// The trade's payment (data {"payAmount", "status", "payWay": -1 while unpaid}); null when offline.
        /// </summary>
        public TyResultModel GetOrderPayInfo(string payNumber)
        {
            TyResultModel result = ApiHelper.Post("GetOrderPayInfo", new { merId = CacheData.MerID, payNumber });
            return result != null && result.code == "0" && result.data != null ? result : null;
        }
    }
}
