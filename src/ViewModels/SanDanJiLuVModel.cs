/*
 * Shows today's walk-in (san dan) orders page by page, reprints an order's receipt, and opens a
 * goods-detail window that has its own six-row pager over one order's purchases. GetDataByPage
 * fills SanDanOrderList from OrderBll, numbers the rows and passes the total on to the base.
 * CheckDetials stores the chosen order's BuyModelList, resets the sub pager, wires its callback to
 * slice that list, and shows a new window bound to this view model. CloosDialogWin runs the
 * registered close action and drops the window. IsShow and CloseDialogWinAction are static, so
 * every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TelteTix.Billards.Model;
using System.Collections.ObjectModel;
using TelteTix.Billards.Bll;
using TelteTix.Billards.PC.Pub;
using System.Windows.Media.Animation;
using System.Threading;
using TelteTix.Billards.PC.ViewModels.SubViewModels;

namespace TelteTix.Billards.PC.ViewModels
{
    /// <summary>
    /// 散单记录ViewModel
    /// </summary>
    public class SanDanJiLuVModel:SubViewBaseVModel
    {
        /// <summary>
        /// 今日散单集合
        /// </summary>
        private ObservableCollection<ExtendOrdersModel> _sanDanOrderList;
        public ObservableCollection<ExtendOrdersModel> SanDanOrderList
        {
            get { return _sanDanOrderList; }
            set
            {
                _sanDanOrderList = value;
                this.OnPropertyChanged("SanDanOrderList");
            }
        }

        /// <summary>
        /// 当前选中散点，点击详情按键，为当前选中Model中的BuyList属性赋值，
        /// 供物品详情框显示
        /// </summary>
        private ObservableCollection<BuyModel> _selectedOrderBuyedList;
        public ObservableCollection<BuyModel> SelectedOrderBuyedList
        {
            get { return _selectedOrderBuyedList; }
            set
            {
                _selectedOrderBuyedList = value;
                this.OnPropertyChanged("SelectedOrderBuyedList");
            }
        }

        private OrderBll _orderBll;
        private OrderBll OrderBll
        {
            get { return _orderBll ?? (_orderBll = new OrderBll()); }
        }

        private PrintBll _printBll;
        private PrintBll PrintBll
        {
            get { return _printBll ?? (_printBll = new PrintBll()); }
        }

        /// <summary>
        /// 根据订单获取散单记录
        /// </summary>
        /// <param name="RowCount"></param>
        public override void GetDataByPage(int RowCount)
        {
            // The incoming RowCount is replaced by the out value from OrderBll. The rows are then
            // numbered from the page offset, and the total goes to the base.
            SanDanOrderList = new ObservableCollection<ExtendOrdersModel>(OrderBll.GetTodaySanDanList(PagerVModel.PageSize, PagerVModel.PageIndex, out RowCount));
            AddRowNumbers(SanDanOrderList, PagerVModel.PageSize * PagerVModel.PageIndex);
            base.GetDataByPage(RowCount);
        }

        #region 打印小票

        /// <summary>
        /// 小票补打单击 命令 
        /// </summary>
        /// <param name="para"></param>
        private RelayCommand _printInvoiceCmd;
        public RelayCommand PrintInvoiceCmd
        {
            get { return _printInvoiceCmd ?? (_printInvoiceCmd = new RelayCommand(PrintInvoice)); }
        }

        /// <summary>
        /// 小票补打 单击 功能  这里使用异步调用的方式 
        /// </summary>
        /// <param name="para"></param>
        private void PrintInvoice(object para)
        {
            if (para == null)
            {
                return;
            }
            OrdersModel selectedItem = (OrdersModel)para;
            // The reprint is queued on the thread pool, so a slow printer does not block the UI
            // thread, and the command returns at once.
            System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(callBack => PrintBll.DrinkPrintAgain(selectedItem)));
        }

        #endregion

        #region 详情按键

        private IEnumerable<BuyModel> _selectedOrderTotalBuyedList;
        /// <summary>
        /// Never null: it reads as an empty list until CheckDetials assigns an order's purchases.
        /// </summary>
        private IEnumerable<BuyModel> SelectedOrderTotalBuyedList
        {
            get { return _selectedOrderTotalBuyedList ?? (_selectedOrderTotalBuyedList = new List<BuyModel>()); }
            set { _selectedOrderTotalBuyedList = value; }
        }
        /// <summary>
        /// 获取散单选中的散单项详情集合赋值于订单消费集合
        /// </summary>
        /// <param name="PageSize"></param>
        /// <param name="PageIndex"></param>
        /// <param name="RowCount"></param>
        private void GetSelectedOrderBuyList(int PageSize, int PageIndex, out int RowCount)
        {
            // Slices the stored purchase list in memory. For example, 14 items with page size 6 on
            // page 2 give Skip(12).Take(6), which is 2 rows. An empty list sets the bound
            // collection to null so the grid shows nothing.
            RowCount = SelectedOrderTotalBuyedList.Count();
            if (RowCount == 0)
                this.SelectedOrderBuyedList = null;
            else this.SelectedOrderBuyedList = new ObservableCollection<BuyModel>(SelectedOrderTotalBuyedList.Skip(PageSize * PageIndex).Take(PageSize).ToList());
            // The offset uses SubPagerVModel values. The caller passes those same values, so the
            // numbering matches the slice.
            AddRowNumbers(SelectedOrderBuyedList, SubPagerVModel.PageSize * SubPagerVModel.PageIndex);
        }
        #endregion


        #region 消费详情 Command

        /// <summary>
        /// 详情 单击  命令
        /// </summary>
        private RelayCommand _checkDetialsCmd;
        public RelayCommand CheckDetialsCmd
        {
            get { return _checkDetialsCmd ?? (_checkDetialsCmd = new RelayCommand(CheckDetials)); }
        }

        /// <summary>
        /// 详情按键 单击 处理 
        /// </summary>
        /// <param name="para"></param>
        private void CheckDetials(object para)
        {
            if (para == null)
            {
                return;
            }
            ExtendOrdersModel selectOrder = (ExtendOrdersModel)para;

            // Keeps a reference to the order's own list, not a copy.
            SelectedOrderTotalBuyedList = selectOrder.BuyModelList;
            // Returns to the first page so a previous order's page index is not carried over.
            this.SubPagerVModel.PageIndex = 0;
            SetSubPageControlUC();
            // Clearing the field makes the getter build a new window with DataContext set to this,
            // so each open shows a fresh window.
            GoodsDetailsWin = null;
            GoodsDetailsWin.Show();
            IsShow = true;
        }

        /// <summary>
        /// 物品消费详情框
        /// </summary>
        private TelteTix.Billards.PC.Pub.GoodsDetialsWin _goodsDetailsWin;
        private TelteTix.Billards.PC.Pub.GoodsDetialsWin GoodsDetailsWin
        {
            // The window binds to this view model, so its grid reads SelectedOrderBuyedList and
            // SubPagerVModel.
            get { return _goodsDetailsWin ?? (_goodsDetailsWin = new Pub.GoodsDetialsWin() { DataContext = this }); }
            set { _goodsDetailsWin = value; }
        }

        public static bool IsShow = false;
        public static Action CloseDialogWinAction;
        /// <summary>
        /// 关闭褂子窗口 单击  命令 
        /// </summary>
        /// <param name="para"></param>
        private RelayCommand _closeDialogWinCmd;
        public RelayCommand CloseDialogWinCmd
        {
            get { return _closeDialogWinCmd ?? (_closeDialogWinCmd = new RelayCommand(CloosDialogWin)); }
        }

        /// <summary>
        /// 关闭褂子窗口 单击 功能
        /// </summary>
        private void CloosDialogWin()
        {//这里是异步的调用方式
            // The window is closed and dropped only when a close action has been registered;
            // otherwise IsShow stays true.
            if (CloseDialogWinAction != null)
            {
                // The action is started asynchronously, and the flag and window are cleared
                // without waiting for it to finish.
                CloseDialogWinAction.BeginInvoke(null, null);
                IsShow = false;
                GoodsDetailsWin = null;
            }
        }
        #endregion

        /// <summary>
        /// 消费详情记录分页类，只是一个临时的业务逻辑。不走订阅。
        /// </summary>
        private BaseMultiPagerVModel _subPagerVModel;
        public BaseMultiPagerVModel SubPagerVModel
        {
            get
            {
                // Created with six rows per page and without a load callback; SetSubPageControlUC
                // supplies the callback later.
                return _subPagerVModel ?? (_subPagerVModel = new BaseMultiPagerVModel { PageSize = 6 });
            }
            set
            {
                _subPagerVModel = value;
                this.OnPropertyChanged("SubPagerVModel");
            }
        }
        /// <summary>
        /// The callback reads the sub pager's current PageSize and PageIndex each time it runs, so
        /// later page changes reuse it to reslice the stored list and update PageDataCount.
        /// </summary>
        private void SetSubPageControlUC()
        {
            int RowCount = 0;
            SubPagerVModel.AcPageIndex = (obj) =>
                {
                    GetSelectedOrderBuyList(SubPagerVModel.PageSize, SubPagerVModel.PageIndex, out RowCount);
                    SubPagerVModel.PageDataCount = RowCount;
                };
            // The first slice is computed asynchronously instead of on the calling thread.
            SubPagerVModel.AcPageIndex.BeginInvoke(null, null, null);//异步调用解决界面加载慢的问题。
        }
    }
}
