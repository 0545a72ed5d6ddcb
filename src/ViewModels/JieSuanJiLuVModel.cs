/*
 * Lists today's settled orders with server-side paging, reprints an order together with the orders
 * merged into it, and tracks which orders the user has picked. Clicking an order marks only that
 * row as selected in the list. It also stores a deep copy of the order in ListSelectedOrders,
 * keyed by order id. BuyRecordDetailVModel shows the purchases of one order and its merged orders,
 * paged in memory.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model;
using System;
using TelteTix.Billards.Model.Extend;
using TelteTix.Billards.Common.Cache;

namespace TelteTix.Billards.PC.ViewModels
{
    /// <summary>
    /// 结算业务员绑定数据
    /// </summary>
    public class JieSuanJiLuVModel : BaseVModel
    {
        private BaseMultiPagerVModel _pagerVModel;
        //订单列表绑定
        private ObservableCollection<ExtendOrdersModel> _extendOrdersModelList;

        //打印
        private RelayCommand _PrintAginCommand;

        //订单选择
        private RelayCommand _SelectCommand;

        /// <summary>
        /// Holds one deep copy per selected order id; this class never removes entries.
        /// </summary>
        private TupleDictionary<Guid, ExtendOrdersModel> _ListSelectedOrders = new TupleDictionary<Guid, ExtendOrdersModel>();

        public JieSuanJiLuVModel()
        {
        }

        /// <summary>
        /// 分页模型对象
        /// </summary>
        public BaseMultiPagerVModel PagerVModel
        {
            get { return _pagerVModel ?? (_pagerVModel = new BaseMultiPagerVModel(PageIndex)); }
            set { this._pagerVModel = value; }
        }

        /// <summary>
        /// 分页触发事件
        /// </summary>
        /// <param name="para"></param>
        public void PageIndex(object para)
        {
            // The PageSize and PageIndex keys must be present or the lookup throws; GetData still
            // reads the pager's own properties.
            var DicStringPara = (Dictionary<string, int>)para;
            int pageSize = DicStringPara["PageSize"];
            int pageIndex = DicStringPara["PageIndex"];

            GetData();
        }

        /// <summary>
        /// 结算记录绑定值
        /// </summary>
        public ObservableCollection<ExtendOrdersModel> ExtendOrdersModelList
        {
            get { return _extendOrdersModelList; }
            set
            {
                _extendOrdersModelList = value;
                OnPropertyChanged("ExtendOrdersModelList");
            }
        }

        #region 实现父类基础方法

        /// <summary>
        /// 加载数据
        /// </summary>
        public override void LoadData()
        {
            this.PagerVModel.PageIndex = 0;
        }

        #endregion

        #region 加载数据

        /// <summary>
        /// 获取数据
        /// </summary>
        private void GetData()
        {
            int rowCount = 0;
            // Only orders settled today are loaded, paged on the server, with the total returned
            // through rowCount.
            var list = new OrderBll().GetTodayPaidOrderList(this.PagerVModel.PageSize, this.PagerVModel.PageIndex, out rowCount);//获取今日结算订单
            // A null list leaves the previous page, row numbers and count unchanged.
            if (list == null)
            {
                return;
            }

            ExtendOrdersModelList = new ObservableCollection<ExtendOrdersModel>(list);
            AddRowNumbers(ExtendOrdersModelList, PagerVModel.PageSize * PagerVModel.PageIndex);
            // rowCount is the server's total across all pages, not the length of this page.
            PagerVModel.PageDataCount = rowCount;
        }
        #endregion


        #region 公共命令

        /// <summary>
        /// 重打单命令
        /// </summary>
        public RelayCommand PrintAginCommand
        {
            get { return _PrintAginCommand ?? (_PrintAginCommand = new RelayCommand(PrintAgin)); }
            set { _PrintAginCommand = value; }
        }

        /// <summary>
        /// 重打单事件
        /// </summary>
        /// <param name="para"></param>
        private void PrintAgin(object para)
        {
            try
            {
                // The parameter must be an ExtendOrdersModel. Exceptions rethrown by the catch
                // reach the caller unchanged.
                if (para == null)
                {
                    return;
                }
                var orderInfo = para as ExtendOrdersModel;
                // Fetches the orders merged with this one. A null result becomes an empty list, so
                // the selected order is still printed on its own.
                var orders = new OrderBll().GetMergeLst(orderInfo.OrId);
                if (orders == null)
                {
                    orders = new List<OrdersModel>();
                }

                // The selected order goes last, after its merged orders, and all of them are
                // printed in one call.
                orders.Add(orderInfo);
                new PrintBll().PrintOrderAgin(orders);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region 勾选逻辑操作

        /// <summary>
        /// 选择订单命令
        /// </summary>
        public RelayCommand SelectCommand
        {
            get { return _SelectCommand ?? (_SelectCommand = new RelayCommand(SelectOrdersItem)); }
            set { _SelectCommand = value; }
        }

        /// <summary>
        /// 选择包含的订单的集合
        /// </summary>
        public TupleDictionary<Guid, ExtendOrdersModel> ListSelectedOrders
        {
            get { return _ListSelectedOrders; }
            set { _ListSelectedOrders = value; }
        }

        /// <summary>
        /// 选择订单的命令实现
        /// </summary>
        /// <param name="para">要选择的订单</param>
        private void SelectOrdersItem(object para)
        {
            // The parameter must be an ExtendOrdersModel; its OrId identifies the row to mark.
            var orderInfo = para as ExtendOrdersModel;
            var guid = orderInfo.OrId;

            //先把所有订单设为未选状态
            ExtendOrdersModelList.AsParallel().ForAll(x =>
            {
                // This runs through PLINQ, so items are updated on several threads in no set
                // order. Each item ends with IsSelectOrders true only if its OrId matches.
                x.IsSelectOrders = false;
                if (x.OrId == guid)
                {
                    x.IsSelectOrders = true;
                }
            });

            // An order that is already stored keeps its first copy; selecting it again only moves
            // the row marker.
            if (ListSelectedOrders.ContainsKey(guid))
            {
                return;
            }

            // Serializing and deserializing gives an independent copy, so later changes to the
            // list row, such as clearing IsSelectOrders, do not reach the stored entry.
            var orderCopy = JsonHelper.JsonDe<ExtendOrdersModel>(JsonHelper.JsonSe(orderInfo));//使用深复制
            ListSelectedOrders.Add(guid, orderCopy);
        }

        #endregion
        #region 账单详情

        /// <summary>
        /// 显示买小票的命令
        /// </summary>
        private RelayCommand _showBuyWinCommand;

        /// <summary>
        /// 显示购物单的弹窗
        /// </summary>
        public RelayCommand ShowBuyWinCommand
        {
            // ShowBuyWin passes the command parameter unchanged to the secondary window's
            // NavigateToPager.
            get { return _showBuyWinCommand ?? (_showBuyWinCommand = new RelayCommand(ShowBuyWin)); }
        }

        /// <summary>
        /// 显示购物单的实现
        /// </summary>
        public void ShowBuyWin(object obj)
        {
            //跳转看订单详情

            MainWindowVModel.SecWind.NavigateToPager(obj);

        }
        #endregion
    }

    /// <summary>
    /// Shows the purchase records of one order plus those of every order merged with it, paged in
    /// memory. It is filled only through LoadData(object), because the parameterless override is
    /// empty.
    /// </summary>
    public class BuyRecordDetailVModel : BaseVModel
    {
        /// <summary>
        /// 绑定的账单记录详情
        /// </summary>
        private ObservableCollection<BuyModel> _buyList;

        private BaseMultiPagerVModel _pagerVModel;

        private object _data;

        public ObservableCollection<BuyModel> BuyList
        {
            get { return _buyList; }
            set { _buyList = value; OnPropertyChanged("BuyList"); }
        }

        /// <summary>
        /// 分页模型对象
        /// </summary>
        public BaseMultiPagerVModel PagerVModel
        {
            get { return _pagerVModel ?? (_pagerVModel = new BaseMultiPagerVModel(PageIndex)); }
            set { this._pagerVModel = value; }
        }

        /// <summary>
        /// 分页触发事件
        /// </summary>
        /// <param name="para"></param>
        public void PageIndex(object para)
        {
            var DicStringPara = (Dictionary<string, int>)para;
            int pageSize = DicStringPara["PageSize"];
            int pageIndex = DicStringPara["PageIndex"];
            GetData();
        }
        /// <summary>
        /// 获取数据
        /// </summary>
        public void LoadData(object data)
        {
            // Stores the argument for every later page load, then resets the pager to page 0.
            _data = data;
            this.PagerVModel.PageIndex = 0;
        }

        private void GetData()
        {
            var dic = _data as Dictionary<string, object>;
            if (dic == null)
            {
                if (_data != null)
                    dic = _data as Dictionary<string, object>;
            }

            // _data must be a Dictionary<string, object> whose value1 entry is an
            // ExtendOrdersModel; otherwise this line throws.
            ExtendOrdersModel orderInfo = (ExtendOrdersModel)dic["value1"];

            var buyList = new List<BuyModel>();
            var orders = new OrderBll().GetMergeLst(orderInfo.OrId);
            if (orders != null)
            {
                List<BuyModel> minBuyLst;
                // Merged orders contribute their purchases first, in the order GetMergeLst returns
                // them.
                foreach (OrdersModel item in orders)
                {
                    minBuyLst = new BuyBll().GetBuyModelListByOrid(item.OrId);
                    buyList.AddRange(minBuyLst);
                }
            }


            var cpBuyList = new BuyBll().GetBuyModelListByOrid(orderInfo.OrId);//获取购买记录
            // Paging and display happen only when the order's own purchase list is non-null.
            // Otherwise the purchases gathered from merged orders are discarded and the view keeps
            // its previous page.
            if (cpBuyList != null)
            {
                buyList.AddRange(cpBuyList);
                // For example, 12 merged purchases plus 3 of the order's own make 15; page size 10
                // at index 1 skips 10 and shows the last 5.
                this.PagerVModel.PageDataCount = buyList.Count;
                // The purchases are paged in memory; each page change reloads them.
                buyList = buyList.Skip(this.PagerVModel.PageIndex * this.PagerVModel.PageSize).Take(this.PagerVModel.PageSize).ToList();
                this.BuyList = new ObservableCollection<BuyModel>(buyList);
                this.AddRowNumbers(this.BuyList, this.PagerVModel.PageSize * this.PagerVModel.PageIndex);
            }

        }

        public override void LoadData()
        {

        }
    }
}
