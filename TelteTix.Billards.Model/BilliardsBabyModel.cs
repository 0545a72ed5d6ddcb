/*
 * Plain record of one attendant, keyed by BabyId, with separate part-time and full-time hourly
 * rates held as doubles.
 */
using System;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 球台宝贝（看台；PartTimeRate 兼职陪打、FullTimeRate 全职陪看的每小时价格）
    /// </summary>
    public class BilliardsBabyModel
    {
        public Guid BabyId { get; set; }
        public int? MerNumber { get; set; }
        public string Name { get; set; }
        public double PartTimeRate { get; set; }
        public double FullTimeRate { get; set; }
    }
}
