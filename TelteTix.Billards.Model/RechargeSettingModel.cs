/*
 * One recharge package: the amount paid and the bonus added, with a list position. RechargeAmount
 * is nullable but DonateAmount is not, so a package without a bonus holds 0. Only
 * IsRechargeSelected raises change notifications.
 */
using System;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 充值套餐
    /// </summary>
    public class RechargeSettingModel : ModelBase
    {
        private bool _isRechargeSelected;

        public Guid ResId { get; set; }
        public int MerNumber { get; set; }
        public double? RechargeAmount { get; set; }
        public double DonateAmount { get; set; }
        public int ShowPageIndex { get; set; }
        public bool IsRechargeSelected { get { return _isRechargeSelected; } set { SetProperty(ref _isRechargeSelected, value); } }
    }
}
