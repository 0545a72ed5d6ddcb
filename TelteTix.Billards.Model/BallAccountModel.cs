/*
 * Plain property bag for a table-order charge result. Buy and MasterAmmount are nullable, so an
 * absent part can be told apart from zero.
 */
namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 球台订单费用计算结果
    /// </summary>
    public class BallAccountModel
    {
        public double Account { get; set; }
        public double paidTeRmb { get; set; }
        public int paidTeBi { get; set; }
        public double? Buy { get; set; }
        public double? MasterAmmount { get; set; }
        public double StandAmount { get; set; }
        public double BentoAmount { get; set; }
    }
}
