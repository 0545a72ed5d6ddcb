/*
 * Backs a paged list of unpaid orders in which the operator picks orders to merge, pay together or
 * unmerge. GetData loads one page off the UI thread through FrontBll, marks again the orders
 * already in SelectOrderModel by OrId, and republishes ObservOrders with row numbers.
 * OnSelectedCommand toggles orders in SelectOrderModel, the shared state that the merge, payment
 * and cancel-merge paths read. OperationTable checks the selection for the requested navid through
 * MergeBall or SurePayment and then forwards the same dictionary to NavAllCmd. LoadData with three
 * commands must run before any navigating command, because NavAllCmd is only assigned there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.TYControls;
using TelteTix.Billards.Model;
using TelteTix.Billards.Common;
using TelteTix.Billards.Common.Util;
using System.Collections.ObjectModel;
using TelteTix.Billards.Bll;
using System.Threading.Tasks;

namespace TelteTix.Billards.PC.ViewModels
{
    public class JieSNoPaymentVModel : BaseMultiPagerVModel
    {
        #region 链接命令
        /// <summary>
        /// Bound to the operation buttons; OperationTable receives a dictionary whose "navid" picks
        /// the check to run.
        /// </summary>
        public RelayCommand NavCurrentCmd
        {
            get { return _navCurrentCmd ?? (_navCurrentCmd = new RelayCommand(new Action<object>(OperationTable))); }
        }
        /// <summary>
        /// Supplied by the caller through LoadData and null until then, so the navigating commands
        /// need LoadData to have run first.
        /// </summary>
        public RelayCommand NavAllCmd { set; get; }       
        private RelayCommand _navCurrentCmd;
        #endregion

        #region 回到首页
        public RelayCommand NavhomeCommand
        {
            get { return _NavhomeCommand ?? (_NavhomeCommand = new RelayCommand(new Action<object>(OnNavhomeCommand))); }
        }
        private RelayCommand _NavhomeCommand;

        /// <summary>
        /// Sends the home navid through the injected NavAllCmd instead of navigating from this
        /// class.
        /// </summary>
        private void OnNavhomeCommand(object parameter)
        {
            NavAllCmd.Execute(new Dictionary<string, object>() { { "navid", "H001001" } });
        }
       
        #endregion

        private OrderBll _orderBll = new OrderBll();
        FrontBll _frontBll = new FrontBll();

        private ObservableCollection<ExtendOrdersModel> _observOrders;
        /// <summary>
        /// Holds the rows of the last fetched page; GetData reassigns it on the worker thread and
        /// reads it back after the await.
        /// </summary>
        private List<ExtendOrdersModel> _listOrders = new List<ExtendOrdersModel>();

        /// <summary>
        /// The selection across pages; entries are the order objects from the page they were picked
        /// on, so later pages match them by OrId, not by reference.
        /// </summary>
        private List<OrdersModel> _selectOrderModel=new List<OrdersModel>();
        private System.Windows.Visibility _cancelMergeVisibility=System.Windows.Visibility.Collapsed;
        

        public JieSNoPaymentVModel()
        {
            // Each page change starts GetData without awaiting it, so the command returns before
            // the new page arrives.
            PageIndexChangedCommand = new RelayCommand((obj) =>
                {
                    Task.FromResult(GetData());
                });
        }

        public ObservableCollection<ExtendOrdersModel> ObservOrders
        {
            // The first read creates the collection through the setter, so bindings get a change
            // notification.
            get { return _observOrders ?? (ObservOrders = new ObservableCollection<ExtendOrdersModel>()); }
            set
            {
                _observOrders = value;
                OnPropertyChanged("ObservOrders");
            }
        }

        public List<OrdersModel> SelectOrderModel
        {
            get { return _selectOrderModel; }
            set { _selectOrderModel = value;
            OnPropertyChanged("SelectOrderModel");
            }
        }

        public System.Windows.Visibility CancelMergeVisibility
        {
            get { return _cancelMergeVisibility; }
            set { _cancelMergeVisibility = value;
            OnPropertyChanged("CancelMergeVisibility");
            }
        }

        /// <summary>
        /// Stores the navigation commands and resets the selection state; it does not fetch a page,
        /// which happens through PageIndexChangedCommand.
        /// </summary>
        public void LoadData(RelayCommand navAllCommand, RelayCommand backRelayCommand, RelayCommand backNoHisCmd)
        {
            ObservOrders.Clear();
            NavAllCmd = navAllCommand;
            //NavBackCmd为从其他模块（如结算页面）返回未结算页面时触发的命令
            NavBackCmd = backRelayCommand;
            NavBackNoHisCmd = backNoHisCmd;//从添加明细或者无时返回

            #region
            // A new list replaces the old selection instead of clearing it, so a list already
            // handed on as "value1" by OnOtherpayCommand is left as it was.
            SelectOrderModel = new List<OrdersModel>();
            CancelMergeVisibility = System.Windows.Visibility.Collapsed;
            if (ObservOrders != null)
            {
                ObservOrders.AsParallel().ForAll(t =>
                {
                    t.IsSelectOrders = false;
                });
            }
            #endregion
        }

        public override void LoadData()
        {

        }
        
        /// <summary>
        /// Runs the BLL call on the thread pool, then builds a new ObservableCollection after the
        /// await, replacing the bound collection as a whole instead of editing it.
        /// </summary>
        private async Task GetData()
        {
            await Task.Run(new Action(() =>
            {

                try
                {
                    int total = 0;

                    _listOrders = _frontBll.GetNonPaymentListByPager(CacheData.MerID, PageIndex,
                        PageSize, out total);

                    #region 已经选择的         
                    // Keeps ticks across paging: if the order with OrId 17 was selected and its
                    // page is loaded again, the new object with OrId 17 gets IsSelectOrders set to
                    // true.
                    if (SelectOrderModel.Count > 0)
                    {
                        var selectedList = _listOrders.Where(s => SelectOrderModel.Select(o => o.OrId).Contains(s.OrId));
                        if (selectedList != null && selectedList.Count() > 0)
                        {
                            foreach (var item in selectedList)
                            {
                                item.IsSelectOrders = true;
                            }
                        }
                    }                  
                    #endregion

                    // On failure total stays at its last value and _listOrders keeps the previous
                    // page, which is shown again.
                    PageDataCount = total;
                }
                catch (Exception ex)
                {
                    LogHelper.ErrorLog("JieSNoPaymentVModel->GetData", ex);
                }
            }));

            ObservOrders = new ObservableCollection<ExtendOrdersModel>(_listOrders);
            // The offset is PageIndex times PageSize, so with PageIndex 2 and PageSize 10
            // AddRowNumbers gets 20.
            this.AddRowNumbers(ObservOrders, this.PageIndex * PageSize);
        }

        /// <summary>
        /// 判断选择的球台开台类型是否一致
        /// </summary>
        /// <returns></returns>
        private bool ValidateSureInfo(string msg= "不同开台类型的球台不能一起合并支付！")
        {
            // An empty selection or one with a single OpenTableType passes; two or more distinct
            // types show msg and return false.
            var openTypes = SelectOrderModel.Select(r => r.OpenTableType).Distinct();
            if (openTypes.Count()>1)
            {
                Messages.ShowMessage(msg);
                return false;
            }
            return true;

        }
        public RelayCommand SelectedCommand
        {
            get { return _selectedCommand ?? (_selectedCommand = new RelayCommand(new Action<object>(OnSelectedCommand))); }
        }
        private RelayCommand _selectedCommand;
        public RelayCommand OtherpayCommand
        {
            get { return _otherpayCommand ?? (_otherpayCommand = new RelayCommand(new Action<object>(OnOtherpayCommand))); }
        }
        private RelayCommand _otherpayCommand;
        public RelayCommand NavBackCommand
        {
            get;
            set;
        }

        /// <summary>
        /// An order with Status 2 replaces the whole selection with itself alone; any other order
        /// leaves the current selection as it is and only triggers navigation with it.
        /// </summary>
        private void OnOtherpayCommand(object parameter)
        {
            if (!(parameter is ExtendOrdersModel)) return;
            var model = parameter as ExtendOrdersModel;
            if (model.Status==2)
            {
                SelectOrderModel.Clear();
                SelectOrderModel.Add(model);
            }
            // Navigates to payment with a null frame and the selection list itself as "value1";
            // this path does not run SurePayment.
            NavAllCmd.Execute(new Dictionary<string, object>() { { "frame", null }, { "navid", "H001010" }, { "value1", SelectOrderModel } });

        }

        /// <summary>
        /// Orders with Status 2 cannot be toggled; others are added or removed by OrId, so picking
        /// the same order twice removes it instead of adding a duplicate.
        /// </summary>
        private void OnSelectedCommand(object parameter)
        {
            if (!(parameter is ExtendOrdersModel)) return;
            var orderModel = parameter as ExtendOrdersModel;
            if(orderModel.Status==2)
            {
                return;
            }
            if (SelectOrderModel.Exists(s => s.OrId == orderModel.OrId))//说明已经选择了
            {
                orderModel.IsSelectOrders = false;
                SelectOrderModel.RemoveAll(s => s.OrId == orderModel.OrId);
            }
            else
            {
                orderModel.IsSelectOrders = true;
                SelectOrderModel.Add(orderModel);
            }
            // The cancel-merge button shows while at least one selected order has a non-empty
            // MergeMessage; an empty selection makes Exists false and collapses it.
            CancelMergeVisibility = SelectOrderModel.Exists(s => !string.IsNullOrEmpty(s.MergeMessage)) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }
        
        //取消已经合并的订单
        public RelayCommand CancelMargeCommand
        {

            get
            {
                return _cancelMargeCommand
                    ?? (_cancelMargeCommand = new RelayCommand(() =>
                        {
                            if (Messages.ShowMessageDialog("确定要解除所选内容的合并关系？"))
                            {

                                // A deferred query over SelectOrderModel; it is handed on before
                                // the selection is cleared below, since evaluating it after Clear
                                // would find nothing.
                                var mergedOrders = SelectOrderModel.Where(s => !string.IsNullOrEmpty(s.MergeMessage));
                                var isOk = _orderBll.CancelMergeRelation(mergedOrders);
                                if (isOk)
                                {
                                    Messages.ShowMessage("已解除合并关系！");
                                    SelectOrderModel.Clear();
                                    CancelMergeVisibility = SelectOrderModel.Exists(s => !string.IsNullOrEmpty(s.MergeMessage)) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                                    // Reloads the current page without awaiting, so merge flags
                                    // come back from GetNonPaymentListByPager.
                                    Task.FromResult(GetData());
                                }
                                else
                                {
                                    Messages.ShowMessage("解除合并关系操作失败！");
                                }
                            }
                        }));
            }
        }
        private RelayCommand _cancelMargeCommand;


        /// <summary>
        /// Expects a dictionary with a "navid" key; a parameter that is not a dictionary, or a
        /// missing key, throws instead of showing a message.
        /// </summary>
        private void OperationTable(object parameter)
        {
            Dictionary<string, object> dic = parameter as Dictionary<string, object>;
            var tag = dic["navid"].ToString();
            // H005003 is the only navid allowed with nothing selected; H005002 must pass
            // MergeBall, H001010 must pass SurePayment, and any other navid goes through once
            // something is selected.
            if (SelectOrderModel.Count == 0 && tag != "H005003")
            {
                Messages.ShowMessage("请选中需要操作的球台！");
                return;
            }
            switch (tag)
            {
                case "H005003":
                    break;
                case "H005002"://合并
                    if (!MergeBall()) return;
                    break;

                case "H001010":
                    if (!SurePayment()) return;
                    break;
            }
            NavAllCmd.Execute(parameter);

        }

        #region 合并台组操作

        /// <summary>
        /// Checks run in order and stop at the first failure with its own message: one open type,
        /// one to five orders, then for each order a table still in the cache, no MergeToOrder, no
        /// MobileNum and no existing extend list, and last a matching table. Six orders of one type
        /// fail at the count check before any table lookup.
        /// </summary>
        private bool MergeBall()
        {              
            if (!ValidateSureInfo("不同开台类型的球台不能合并！")) return false;
            if (SelectOrderModel.Count < 1)
            {
                Messages.ShowMessage("请选择需要合并的球台！");
                return false;
            }
            if (SelectOrderModel.Count>5)
            {
                Messages.ShowMessage("合并的订单不能超过5个！");
                return false;
            }
            BallTablesModel table = null;
            for (int i = 0; i < SelectOrderModel.Count; i++)
            {
                // SingleOrDefault throws if two cached tables share a Gid, unlike the
                // FirstOrDefault used in SurePayment.
                table = Bll.Cache.BallTablesList.SingleOrDefault(b => b.Gid == SelectOrderModel[i].BtId);

                if ( table==null)
                {
                     Messages.ShowMessage(SelectOrderModel[i].TableName + "球台不存在！");
                    return false;
                }
                if (SelectOrderModel[i].MergeToOrder == null)
                {
                    if (string.IsNullOrEmpty(SelectOrderModel[i].MobileNum))
                    {
                        if (_orderBll.GetExtendListFromId(SelectOrderModel[i].OrId).Count > 0)
                        {
                             Messages.ShowMessage(SelectOrderModel[i].TableName + "球台已被合并过，不能执行该操作！");
                            return false;
                        }
                    }
                    else
                    {
                         Messages.ShowMessage("手机开台的定单不能执行该操作！");
                        return false;
                    }

                }
                else
                {
                     Messages.ShowMessage(SelectOrderModel[i].TableName + "球台已合并过，不能再执行该操作！");
                    return false;
                }
            }

            if (SelectOrderModel.Count > 0)
            {
                // Checking the first order covers all of them, because ValidateSureInfo has
                // already made every OpenTableType equal and IsExitNormalBall depends only on that
                // type.
                if (!IsExitNormalBall(SelectOrderModel[0]))
                {
                     Messages.ShowMessage("开台中的球台没有当前类型的球台，不支持合并");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 判断是否存在与订单开台类型对应状态的球台
        /// </summary>
        /// <param name="orModel"></param>
        /// <returns></returns>
        private bool IsExitNormalBall(OrdersModel orModel)
        {
            // Types not listed keep the TimeNormalTable status, the same as TimeNormal.
            OpenTableTypeTemp openType = (OpenTableTypeTemp)(orModel.OpenTableType);
            TableStatus tableStatus = TableStatus.TimeNormalTable;
            switch (openType)
            {
                case OpenTableTypeTemp.TimeNormal:                    
                    tableStatus  = TableStatus.TimeNormalTable;
                    break;
                case OpenTableTypeTemp.TimeLeisure:                   
                    tableStatus = TableStatus.TimeLeisureTable;
                    break;
                case OpenTableTypeTemp.TimeHoliday:                    
                     tableStatus = TableStatus.TimeHolidayTable;
                    break;                
            }

            // A cached table counts when its Status equals the mapped status and its order info
            // has no OpenTablePhone.
            var tbList = Bll.Cache.BallTablesList
                .Where(b => b.Status == (int)tableStatus
                    && string.IsNullOrEmpty(b.OrderModelInfo.OpenTablePhone))
                .ToList();
            
            return tbList.Count > 0;
        }

        #endregion
        #region 支付处理

        /// <summary>
        /// Each selected order's table must still be in Bll.Cache.BallTablesList, then all open
        /// types must match; an empty selection fails with its own message.
        /// </summary>
        private bool SurePayment()
        {
            if (SelectOrderModel.Count > 0)
            {               
                foreach (var item in SelectOrderModel)
                {
                    var table = Bll.Cache.BallTablesList.FirstOrDefault(p => p.Gid == item.BtId);
                    if (table == null)
                    {
                        Messages.ShowMessage(item.TableName + "已经被删除了，无法结算!");
                        return false;
                    }
                }
                return ValidateSureInfo("不同开台类型的球台不能一起合并支付！");
            }
            else
            {
                Messages.ShowMessage("请选择需要结算的球台！");
                return false;
            }
           
        }
        
        #endregion
    }
}
