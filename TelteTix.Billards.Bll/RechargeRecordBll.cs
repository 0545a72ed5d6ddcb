using System;
using System.Collections.Generic;
using TelteTix.Billards.Model.Extend;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Recharge records of member cards.
    /// </summary>
    public class RechargeRecordBll
    {
        public List<ExtendRechargeRecordModel> GetRechargeRecordListPage(int merId, string phone, int pageSize, int pageIndex, out int total)
        {
            throw new NotImplementedException();
        }
    }
}
