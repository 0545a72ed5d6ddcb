/*
 * One recharge entry for a card, linked by OcrId, which also carries the holder's name, phone and
 * card number. Money figures are nullable doubles, while DonateTeBi is a non-nullable int, so a
 * missing TeBi bonus reads as 0.
 */
using System;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 充值记录
    /// </summary>
    public class RechargeRecordModel
    {
        public Guid RecId { get; set; }
        public Guid OcrId { get; set; }
        public string Name { get; set; }
        public string PhoneNum { get; set; }
        public string CardNum { get; set; }
        public double? RechargeMoney { get; set; }
        public double? DonateMoney { get; set; }
        public double? DonateBalance { get; set; }
        public double? RecBalance { get; set; }
        public int DonateTeBi { get; set; }
        public int RechargeTerminal { get; set; }
        public int? TranNo { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? CreatedOn { get; set; }
        public DateTime? ModifiedOn { get; set; }
    }
}
