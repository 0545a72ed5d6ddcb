using System;
using System.Collections.Generic;
using System.Linq;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Signers (membership customers) who may settle on credit.
    /// </summary>
    public class MarginBll
    {
        /// <summary>
        /// One page (zero-based) of the signers in the store, by name; total is their count.
        /// </summary>
        public List<MarginCustomerModel> GetMarginList(int pageSize, int pageIndex, out int total)
        {
            List<MarginCustomerModel> list = DataStore.Table<MarginCustomerModel>().FindAll().OrderBy(m => m.MarginName).ToList();
            total = list.Count;
            return list.Skip(pageSize * pageIndex).Take(pageSize).ToList();
        }
    }
}
