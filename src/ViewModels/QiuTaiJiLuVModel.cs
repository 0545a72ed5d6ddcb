/*
 * Hosts a set of record sub-views for one table's order, or for a group of orders when no table is
 * given, inside a WPF Frame. InitWindow resets the navigation state and maps five navigation ids
 * each to a sub-view model, a load action and a page path. NavAll navigates the frame to the page
 * for an id, and frame_Navigated then runs that id's load action and sets the page's DataContext.
 * The order lists are static, so the window initialized last decides what every sub-view loads.
 * NavBackBranch picks the way back from whether goods changed, and marks orders whose combined
 * amount is zero with status 3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Model;
using TelteTix.Billards.PC.ViewModels.SubViewModels;
using TelteTix.Billards.TYControls;

namespace TelteTix.Billards.PC.ViewModels
{
    public class QiuTaiJiLuVModel : BaseVModel
    {
        #region Initialize

        /// <summary>
        /// Static fields: OrderList holds the table's order plus any merged orders, and NoStatus
        /// holds the order list handed to InitWindow; each load action passes both to its sub-view.
        /// </summary>
        public static List<OrdersModel> OrderList;
        public static List<OrdersModel> NoStatus;
        private BallTablesModel _currentTableModel;
        public BallTablesModel CurrentTableModel
        {
            get { return _currentTableModel; }
            set
            {
                _currentTableModel = value;
                OnPropertyChanged("CurrentTableModel");
            }
        }

        /// <summary>
        /// Reset to false by InitWindow and read by NavBackBranch to choose between the two back
        /// commands.
        /// </summary>
        private bool _IsGoodsChanged;
        public bool IsGoodsChanged
        {
            get { return _IsGoodsChanged; }
            set
            {
                _IsGoodsChanged = value;
                OnPropertyChanged("IsGoodsChanged");
            }
        }

        private ShangPinJiLuVModel _shangPinJiLuVM;
        public ShangPinJiLuVModel ShangPinJiLuVM
        {
            get
            {
                return this._shangPinJiLuVM ?? (this._shangPinJiLuVM = new ShangPinJiLuVModel());
            }
        }

        /// <summary>
        /// Sub-view models are created once and reused, and each navigation initializes them again
        /// with the current table and order lists; this one, KeZhongJiLuVM and WaiMaiJiLuVM also
        /// receive this view model, while the other two do not.
        /// </summary>
        private void ShangPinJiLuVM_load()
        {
            ShangPinJiLuVM.InitializeData(CurrentTableModel, OrderList, NavBackCmd, NoStatus,this);
        }

        private KeZhongJiLuVModel _keZhongJiLuVM;
        public KeZhongJiLuVModel KeZhongJiLuVM
        {
            get
            {
                return this._keZhongJiLuVM ?? (this._keZhongJiLuVM = new KeZhongJiLuVModel());
            }
        }

        private void KeZhongJiLuVM_load()
        {
            KeZhongJiLuVM.InitializeData(CurrentTableModel, OrderList, NavBackCmd, NoStatus, this);
        }

        private KanTaiJiLuVModel _kanTaiJiLuVM;
        public KanTaiJiLuVModel KanTaiJiLuVM
        {
            get
            {
                return this._kanTaiJiLuVM ?? (this._kanTaiJiLuVM = new KanTaiJiLuVModel());
            }
        }

        private void KanTaiJiLuVM_load()
        {
            KanTaiJiLuVM.InitializeData(CurrentTableModel, OrderList, NavBackCmd, NoStatus);
        }

        private PeiLianJiLuVModel _peiLianJiLuVM;
        public PeiLianJiLuVModel PeiLianJiLuVM
        {
            get
            {
                return this._peiLianJiLuVM ?? (this._peiLianJiLuVM = new PeiLianJiLuVModel());
            }
        }

        private void PeiLianJiLuVM_load()
        {
            PeiLianJiLuVM.InitializeData(CurrentTableModel, OrderList, NavBackCmd, NoStatus);
        }
        
        private WaiMaiJiLuVModel _waiMaiJiLuVM;
        public WaiMaiJiLuVModel WaiMaiJiLuVM
        {
            get
            {
                return this._waiMaiJiLuVM ?? (this._waiMaiJiLuVM = new WaiMaiJiLuVModel());
            }
        }

        private void WaiMaiJiLuVM_load()
        {
            WaiMaiJiLuVM.InitializeData(CurrentTableModel, OrderList, NavBackCmd, NoStatus, this);
        }
        /// <summary>
        /// Clearing dicNav lets Add run again without a duplicate-key exception, clearing frame
        /// makes the next NavAll attach the Navigated handler again, and clearing navid lets the
        /// first NavAll navigate even to the id used last time.
        /// </summary>
        public void InitWindow(BallTablesModel balltablemodel, RelayCommand BackCmd, RelayCommand BackNoHisCmd, RelayCommand navAll, List<OrdersModel> orderLists)
        {
            dicNav.Clear();
            IsGoodsChanged = false;
            frame = null;
            navid = string.Empty;
            this.NavAllParent = navAll;
            #region SubViewsNav

            dicNav.Add("SUB1001", new Tuple<BaseVModel, Action, string>(this.ShangPinJiLuVM, this.ShangPinJiLuVM_load, "Views/SubViews/ShangPinJiLuView.xaml"));
            dicNav.Add("SUB1002", new Tuple<BaseVModel, Action, string>(this.KeZhongJiLuVM, this.KeZhongJiLuVM_load, "Views/SubViews/KeZhongJiLuView.xaml"));
            dicNav.Add("SUB1003", new Tuple<BaseVModel, Action, string>(this.KanTaiJiLuVM, this.KanTaiJiLuVM_load, "Views/SubViews/KanTaiJiLuView.xaml"));
            dicNav.Add("SUB1004", new Tuple<BaseVModel, Action, string>(this.PeiLianJiLuVM, this.PeiLianJiLuVM_load, "Views/SubViews/PeiLianJiLuView.xaml"));
            dicNav.Add("SUB1005", new Tuple<BaseVModel, Action, string>(this.WaiMaiJiLuVM, this.WaiMaiJiLuVM_load, "Views/SubViews/WaiMaiJiLuView.xaml"));

            #endregion

            // Order matters here: CurrentTableModel must be set before GetOrderList reads it, and
            // NoStatus and OrderList must be set before GetBallName reads them.
            CurrentTableModel = balltablemodel;
            NoStatus = orderLists;
            GetOrderList();
            NavBackCmd = BackCmd;
            NavBackNoHisCmd = BackNoHisCmd;
            GetBallName();
        }
        /// <summary>
        /// With no table, OrderList stays null; otherwise it holds the table's order first and,
        /// when that order is a merge parent, each merged order after it, so a parent with two
        /// merged orders gives three entries. GetOrderInfo's result must be an ExtendOrdersModel or
        /// the cast throws.
        /// </summary>
        private void GetOrderList(){
            if (CurrentTableModel == null)
            {
                OrderList = null;
            }
            else
            {
                OrderList = new List<OrdersModel>();
                ExtendOrdersModel tempOrder = (ExtendOrdersModel)_productBll.GetOrderInfo(CurrentTableModel.OrderId);
                OrderList.Add(tempOrder);
                if (tempOrder.MergeRole == (int)BallMergeRole.Parent)
                {
                    OrderList.AddRange(tempOrder.ListMergeOrder);
                }
            }
        }
        private string _BallName;
        public string BallName
        {
            get { return _BallName; }
            set { _BallName = value; OnPropertyChanged("BallName"); }
        }
        private void GetBallName()
        {
            // Prefers the table names from NoStatus and falls back to OrderList; at least one of
            // them must be non-null, since Select on a null list throws.
            if (NoStatus != null)
                BallName = string.Join(",", NoStatus.Select(x => x.TableName));
            else
            {
                BallName = string.Join(",", OrderList.Select(x => x.TableName));
            }
        }
        #endregion

        #region Commands
        private RelayCommand _NavAllCmd;
        public RelayCommand NavAllCmd
        {
            get
            {
                return _NavAllCmd ?? (_NavAllCmd = new RelayCommand(NavAll));
            }
        }
        private RelayCommand NavAllParent;
        private RelayCommand _NavBackBranchCmd;
        public RelayCommand NavBackBranchCmd
        {
            get
            {
                return _NavBackBranchCmd ?? (_NavBackBranchCmd = new RelayCommand(NavBackBranch));
            }
        }
        private Dictionary<string, Tuple<BaseVModel, Action, string>> dicNav = new Dictionary<string, Tuple<BaseVModel, Action, string>>();
        private ProductBll _productBll = new ProductBll();
        /// <summary>
        /// Static, so the frame and its handler are shared by every instance.
        /// </summary>
        private static Frame frame;
        private string navid = string.Empty;
        private string oldnavid = string.Empty;

        /// <summary>
        /// The parameter must be a dictionary holding the keys "frame" and "navid"; any other
        /// object returns at once, and a missing key throws KeyNotFoundException, which is thrown
        /// again.
        /// </summary>
        private void NavAll(object para)
        {
            Dictionary<string, object> parameter = para as Dictionary<string, object>;
            if (parameter == null) { return; }


            try
            {
                // The Navigated handler is attached only when a different frame arrives, and taken
                // off first, so one frame never gets it twice.
                if (frame != parameter["frame"])
                {
                    frame = parameter["frame"] as Frame;
                    frame.Navigated -= new System.Windows.Navigation.NavigatedEventHandler(frame_Navigated);
                    frame.Navigated += new System.Windows.Navigation.NavigatedEventHandler(frame_Navigated);
                }
                string tempNavId = parameter["navid"].ToString();

                // An unknown id returns before navid changes, so the current page stays selected.
                if (!dicNav.ContainsKey(tempNavId))
                {
                    return;
                }
                oldnavid = navid;
                navid = tempNavId;

                // navid is updated before this check, so asking again for the current page does
                // nothing and does not run its load action again.
                if (oldnavid == tempNavId) { return; }
                frame.NavigationService.Navigate(new Uri(dicNav[navid].Item3, UriKind.Relative));

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Uses navid as it stands when the event fires; the load action runs before DataContext is
        /// set, so the page binds to an already initialized view model, and the frame content must
        /// be a Page or the assignment throws.
        /// </summary>
        void frame_Navigated(object sender, NavigationEventArgs e)
        {
            Frame currentFrame = sender as Frame;
            Page page = currentFrame.Content as Page;
            Action loadData = dicNav[navid].Item2;
            loadData();
            page.DataContext = dicNav[navid].Item1;
        }
        private void NavBackBranch()
        {
           
            // Only when goods changed and there is no current table: every order in NoStatus is
            // fetched again and summed by OrderCaculate into sumOrder.
            if ( IsGoodsChanged&& CurrentTableModel==null)
            {
                List<OrdersModel> OrderModelList=new List<OrdersModel>();
                foreach (var item in NoStatus)
                {
                    ExtendOrdersModel extendmodel = (ExtendOrdersModel)_productBll.GetOrderInfo(item.OrId);
                    OrderModelList.Add(extendmodel);
                }
                OrdersModel sumOrder = new OrdersModel();
                new OrderCaculate().GetOrderModelAccount(OrderModelList, sumOrder);
                // total is declared nullable; when every amount is 0, total is 0, and each order
                // is then set to status 3 with a note and timestamp and saved, and the parent
                // navigates to H001001 instead of going back.
                double? total = sumOrder.RateAmounts.Value + sumOrder.DrinkAmounts + sumOrder.MasterAmmount.Value + sumOrder.StandAmount + sumOrder.BentoAmount;
                if (total == 0.0 && total != null)
                {
                    Messages.ShowMessage("订单需要支付的金额为0，无需结算");
                    OrderBll orderBll = new OrderBll();
                    OrderModelList.ForEach(x => { x.Status = 3; x.ModifiedBy = "订单金额为0，无效订单"; x.ModifiedOn = CacheData.StampToDateTime(); orderBll.Update(x); });
                    NavAllParent.Execute(new Dictionary<string, object> { { "navid", "H001001" } });
                    return;
                }   
            }
     
            // Otherwise a goods change goes back through NavBackNoHisCmd, and no change goes back
            // through NavBackCmd.
            if (IsGoodsChanged)
            {

                NavBackNoHisCmd.Execute(null);
            }
            else
            {     
                NavBackCmd.Execute(null);
            }
       
        }
        #endregion

        #region LoadData
        public override void LoadData()
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
