/*
 * Plain holder of system settings with no logic or defaults of its own: every flag starts false,
 * BalanceType starts at 0, and MerId stays null until it is set.
 */
using System;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 系统设置（Cache.SysSettings、CacheData.SysSettings）
    /// </summary>
    public class SysSettingModel
    {
        public Guid Gid { get; set; }
        public int? MerId { get; set; }
        public string CompanyName { get; set; }
        public int BalanceType { get; set; }
        public bool CloseLight { get; set; }
        public bool IsAllowPause { get; set; }
        public bool IsTemporaryOpenLight { get; set; }
        public bool IsTurnPrint { get; set; }
        public bool IsPersonalDrinkPrint { get; set; }
        public bool PrintTwo { get; set; }
        public bool OpenRecharge { get; set; }
        public bool OpenMargin { get; set; }
    }
}
