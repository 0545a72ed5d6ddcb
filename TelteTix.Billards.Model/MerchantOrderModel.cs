/*
 * Data for a scan-to-pay order: the payer's id, name, card and mobile, an int coupon, the amount
 * and the order number. MerID here is a string, while MerchantModel.MerId is an int.
 */
namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 扫码支付订单（扫码用户与支付金额）
    /// </summary>
    public class MerchantOrderModel
    {
        public string MerID { get; set; }
        public long UserID { get; set; }
        public string UserName { get; set; }
        public string CardNo { get; set; }
        public string Mobile { get; set; }
        public int Coupon { get; set; }
        public double Amount { get; set; }
        public string orderNumber { get; set; }
    }
}
