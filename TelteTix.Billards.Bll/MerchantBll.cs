using System;
using System.Threading.Tasks;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// The merchant of this installation.
    /// </summary>
    public class MerchantBll
    {
        public static MerchantModel MerModel { get; set; }

        public static bool IsAllowUpdate()
        {
            throw new NotImplementedException();
        }

        public static Task<bool> GetInvitedCode()
        {
            throw new NotImplementedException();
        }
    }
}
