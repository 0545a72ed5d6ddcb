/*
 * Handover record whose four cash amounts have backing fields set through the base class's
 * SetProperty, while every other member is a plain auto-property. All amounts here are nullable
 * double, unlike the decimal amounts of RecordAccountDetailModel and UserInfoModel, so combining
 * them needs a conversion and handling of null.
 */
using System;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 交班记录
    /// </summary>
    public class TransitionModel : ModelBase
    {
        /// <summary>
        /// These fields start null, so an amount that was never set reads as null rather than 0.
        /// </summary>
        private double? _counterCash;
        private double? _paidCash;
        private double? _paidBalances;
        private double? _oweCash;

        public Guid TrId { get; set; }
        public int? MerId { get; set; }
        public int? TranNo { get; set; }
        public string FromUser { get; set; }
        public int FromUserId { get; set; }
        public string ToUser { get; set; }
        public int ToUserId { get; set; }
        public DateTime? OnTime { get; set; }
        public DateTime? Time { get; set; }
        public double? Balances { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? CreatedOn { get; set; }
        public int ShowPageIndex { get; set; }
        public double? CounterCash { get { return _counterCash; } set { SetProperty(ref _counterCash, value); } }
        public double? PaidCash { get { return _paidCash; } set { SetProperty(ref _paidCash, value); } }
        public double? PaidBalances { get { return _paidBalances; } set { SetProperty(ref _paidBalances, value); } }
        public double? OweCash { get { return _oweCash; } set { SetProperty(ref _oweCash, value); } }
    }
}
