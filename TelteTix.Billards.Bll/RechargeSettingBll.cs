using System;
using System.Collections.Generic;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Recharge packages of the merchant.
    /// </summary>
    public class RechargeSettingBll
    {
        public List<RechargeSettingModel> GetRechargeSettingByMerId(int merNumber, int pageSize, int pageIndex, out int total)
        {
            throw new NotImplementedException();
        }
    }
}
