/*
 * One card-payment setting, identified by Gid, with a separate int switch for each of four
 * spending types.
 */
using System;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 充值卡可支付的消费类型（0 为不允许）
    /// </summary>
    public class CardPaymentModel
    {
        public Guid Gid { get; set; }
        public int GoodsCost { get; set; }
        public int SparringCost { get; set; }
        public int TakeawayCost { get; set; }
        public int KantaiCost { get; set; }
    }
}
