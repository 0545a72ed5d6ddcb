/*
 * Plain data for one table type: whether combo and practice openings are allowed, and the two
 * hourly rates as doubles.
 */
using System;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 球台类型（Cache.DicBallTypeInfo 的值，键为 BallTablesModel.BatId）及其时租、练球每小时单价
    /// </summary>
    public class BallTypeModel
    {
        public Guid Gid { get; set; }
        public bool IsSupportCombo { get; set; }
        public bool IsSupportPractice { get; set; }
        public double RateByHour { get; set; }
        public double PracticeRateByHour { get; set; }
    }
}
