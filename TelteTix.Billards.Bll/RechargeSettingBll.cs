using System;
using System.Collections.Generic;
using System.Linq;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Recharge packages of the merchant.
    /// </summary>
    public class RechargeSettingBll
    {
        /// <summary>
        /// One page (zero-based) of the merchant's packages, cheapest first; total is their count.
        /// </summary>
        public List<RechargeSettingModel> GetRechargeSettingByMerId(int merNumber, int pageSize, int pageIndex, out int total)
        {
            List<RechargeSettingModel> list = DataStore.Table<RechargeSettingModel>().Find(r => r.MerNumber == merNumber)
                .OrderBy(r => r.RechargeAmount).ThenBy(r => r.DonateAmount).ToList();
            total = list.Count;
            return list.Skip(pageSize * pageIndex).Take(pageSize).ToList();
        }
    }
}
