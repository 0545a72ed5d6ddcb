using System;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Reads the member code scanned from the partner app.
    /// </summary>
    public static class ScanPayHelper
    {
        public static MerchantOrderModel GetUserFromQR(string code)
        {
            throw new NotImplementedException();
        }
    }
}
