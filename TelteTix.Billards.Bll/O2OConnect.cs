using System;
using System.Threading.Tasks;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// The partner member platform: member look-up and coupon balance.
    /// </summary>
    public static class O2OConnect
    {
        public static Task<O2OResultModel> GetTshUserInfo(string phone)
        {
            throw new NotImplementedException();
        }

        public static bool AddTshTeBi(string cardNum, string merNumber, string merchantName, string amount)
        {
            throw new NotImplementedException();
        }
    }
}
