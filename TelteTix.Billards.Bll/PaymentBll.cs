using System;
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

        public CreatResModel NewCreate(MerchantOrderModel order, int arg1, int arg2, int arg3, int arg4)
        {
            throw new NotImplementedException();
        }

        public int GetOrderStatus(string payNumber, string type)
        {
            throw new NotImplementedException();
        }

        public int CancelOrder(string payNumber)
        {
            throw new NotImplementedException();
        }

        public TyResultModel GetOrderPayInfo(string payNumber)
        {
            throw new NotImplementedException();
        }
    }
}
