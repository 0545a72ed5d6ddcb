using System;
using System.Collections.Generic;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Goods lines bought on orders.
    /// </summary>
    public class BuyBll
    {
        public List<BuyModel> GetBuyModelListByOrid(Guid orId)
        {
            throw new NotImplementedException();
        }

        public List<BuyModel> GetTableBuyByPage(List<Guid> orIds, int pageSize, int pageIndex, out int total)
        {
            throw new NotImplementedException();
        }

        public bool UpdateBuy(BuyModel buy, int change)
        {
            throw new NotImplementedException();
        }
    }
}
