using System;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Merchant settings and counters.
    /// </summary>
    public class SysSettingBll
    {
        public int GetMaxOrderNumber()
        {
            throw new NotImplementedException();
        }
    }
}
