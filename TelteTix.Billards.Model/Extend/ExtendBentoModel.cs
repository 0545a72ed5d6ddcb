/*
 * Adds a ShowPageIndex to the takeaway record for list display.
 */
namespace TelteTix.Billards.Model.Extend
{
    /// <summary>
    /// 外卖记录列表行
    /// </summary>
    public class ExtendBentoModel : BentoModel
    {
        public int ShowPageIndex { get; set; }
    }
}
