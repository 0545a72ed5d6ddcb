/*
 * Extends a recharge record with a total donated amount and a list position, ShowPageIndex.
 */
namespace TelteTix.Billards.Model.Extend
{
    /// <summary>
    /// 充值记录列表行及小票内容
    /// </summary>
    public class ExtendRechargeRecordModel : RechargeRecordModel
    {
        public double TotalDonateMoney { get; set; }
        public int ShowPageIndex { get; set; }
    }
}
