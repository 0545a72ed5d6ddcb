/*
 * One member stored-value card with holder details, balance and cumulative donated money. Only
 * IsCardSelected notifies, so selection shows at once in bound lists while other edits do not.
 * CardBalance is a nullable double here, but OrdersModel.CardBalance is a nullable decimal, so
 * moving a value between them needs an explicit conversion.
 */
using System;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 会员充值卡
    /// </summary>
    public class OpenCardRecordModel : ModelBase
    {
        private bool _isCardSelected;

        public Guid OcrId { get; set; }
        public int? MerId { get; set; }
        public string PhoneNum { get; set; }
        public string CardNum { get; set; }
        public string Name { get; set; }
        public DateTime? Birthday { get; set; }
        public double? CardBalance { get; set; }
        public double TotalDonateMoney { get; set; }
        public int OpenCardTerminal { get; set; }
        public int DredgeStatus { get; set; }
        public int? TranNo { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? CreatedOn { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public int ShowPageIndex { get; set; }
        public bool IsCardSelected { get { return _isCardSelected; } set { SetProperty(ref _isCardSelected, value); } }
    }
}
