using System;
using System.Collections.Generic;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Signers (membership customers) who may settle on credit.
    /// </summary>
    public class MarginBll
    {
        public List<MarginCustomerModel> GetMarginList(int pageSize, int pageIndex, out int total)
        {
            throw new NotImplementedException();
        }
    }
}
