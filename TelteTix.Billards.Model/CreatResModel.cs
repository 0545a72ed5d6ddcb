/*
 * Result of creating a scan-to-pay order: the O2O trade number and a remark.
 */
namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 扫码支付下单结果
    /// </summary>
    public class CreatResModel
    {
        public string O2O_trade_no { get; set; }
        public string Remark { get; set; }
    }
}
