/*
 * Names three rounding modes for merchant amounts, numbered 0 to 2.
 */
namespace TelteTix.Billards.Common
{
    /// <summary>
    /// 金额取整方式（商户设置）
    /// </summary>
    public enum BalanceType
    {
        Normal = 0,
        Cut = 1,
        Raise = 2
    }
}
