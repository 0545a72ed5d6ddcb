/*
 * The values are explicit, so casting a stored state number of 3 or 8 gives these members.
 */
namespace TelteTix.Billards.Common.Enum
{
    /// <summary>
    /// 球台状态中灯控需关灯的状态
    /// </summary>
    public enum EnBallTable
    {
        Paying = 3,
        CardClose = 8
    }
}
