using System;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 球台宝贝（看台）
    /// </summary>
    public class BilliardsBabyModel
    {
        public Guid BabyId { get; set; }
    }
}
