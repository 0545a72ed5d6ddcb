using System;
using System.Collections.Generic;
using System.Linq;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Extend;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Recharge records of member cards.
    /// </summary>
    public class RechargeRecordBll
    {
        /// <summary>
        /// One page (zero-based) of the records of the merchant's cards, newest first, filtered by a part of
        /// the phone number ("" = all); total is the number of matching records.
        /// </summary>
        public List<ExtendRechargeRecordModel> GetRechargeRecordListPage(int merId, string phone, int pageSize, int pageIndex, out int total)
        {
            HashSet<Guid> cards = new HashSet<Guid>(DataStore.Table<OpenCardRecordModel>().FindAll().Where(c => c.MerId == merId).Select(c => c.OcrId));
            List<ExtendRechargeRecordModel> list = DataStore.Db.GetCollection<ExtendRechargeRecordModel>(typeof(RechargeRecordModel).Name).FindAll()
                .Where(r => cards.Contains(r.OcrId) && (string.IsNullOrEmpty(phone) || (r.PhoneNum ?? "").Contains(phone)))
                .OrderByDescending(r => r.CreatedOn).ToList();
            total = list.Count;
            list = list.Skip(pageSize * pageIndex).Take(pageSize).ToList();
            list.ForEach(r => r.TotalDonateMoney = r.DonateBalance ?? 0);
            return list;
        }
    }
}
