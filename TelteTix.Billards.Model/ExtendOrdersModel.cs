/*
 * An order with its merged child orders and a list position. ListMergeOrder has no initializer, so
 * it is null until assigned. IsSelectOrders is the only member added here that raises change
 * notifications.
 */
using System.Collections.Generic;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 订单（含合台子订单与列表显示信息）
    /// </summary>
    public class ExtendOrdersModel : OrdersModel
    {
        private bool _isSelectOrders;

        public List<OrdersModel> ListMergeOrder { get; set; }
        public int ShowPageIndex { get; set; }
        public bool IsSelectOrders { get { return _isSelectOrders; } set { SetProperty(ref _isSelectOrders, value); } }
    }
}
