/*
 * Pairs an order with its bought goods lines as the content of one receipt.
 */
using System.Collections.Generic;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 散单商品小票打印内容
    /// </summary>
    public class PrintModel
    {
        public OrdersModel Order { get; set; }
        public List<BuyModel> Drinks { get; set; }
    }
}
