/*
 * Merchant identity: a Guid, an int MerId, an optional MerNumber, the merchant name and hardware
 * info.
 */
using System;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 商家（Cache.Merchant、MerchantBll.MerModel）
    /// </summary>
    public class MerchantModel
    {
        public Guid Gid { get; set; }
        public int MerId { get; set; }
        public int? MerNumber { get; set; }
        public string MerchantsName { get; set; }
        public string HardwareInfo { get; set; }
    }
}
