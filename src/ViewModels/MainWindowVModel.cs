/*
 * Runs the main window of a billiards front-desk client. A table maps each navigation ID to a page
 * view model, a loader action and a XAML path, and a WPF Frame is moved between these pages.
 * NavAll records history on two parallel stacks, one of (page, main menu) pairs and one of
 * parameter dictionaries. When the Frame raises Navigated, the page's loader runs and the view
 * model is bound as the page's DataContext. The constructor clears static state, starts the
 * status-bar clock, fills the table, and then LoadAll starts timers for heartbeat, update checks,
 * data sync and command processing. The Frame, the current table, the dispatcher timers and the
 * notify model are static and shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Reflection;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Model;
using System.Windows.Controls;
using System.Windows.Navigation;
using TelteTix.Billards.PC.ViewModels.SubViewModels;
using System.Windows.Threading;
using TelteTix.Billards.PC.Common;
using TelteTix.Billards.Model.MainWModel;
using TelteTix.Billards.Common.Enum;
using System.Threading;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.TYControls;
using TelteTix.Billards.Common;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.PC.Views.SubViews;
using TelteTix.Billards.PC.Pub;
using TelteTix.Billards.UpdateClient.BCode;

namespace TelteTix.Billards.PC.ViewModels
{
    /// <summary>
    /// 主界面ViewModel类
    /// </summary>
    public class MainWindowVModel
    {
        #region 页面ViewModel类定义

        /// <summary>
        /// 首页
        /// </summary>
        HomeVModel _homeVModel = new HomeVModel();
        /// <summary>
        /// 点了桌子后加载单人/多人的Vmodel
        /// </summary>
        SanDanVModel _SanVModel = new SanDanVModel();
        /// <summary>
        /// 记账VModel
        /// </summary>
        JiZhangVModel _jiZhangVm = new JiZhangVModel();
        /// <summary>
        /// 充值VModel
        /// </summary>
        RechargeVModel _rechargeVm = new RechargeVModel();
        /// <summary>
        /// 转台VModel
        /// </summary>
        ZhuanTaiVModel _zhuanTaiVm = new ZhuanTaiVModel();
        /// <summary>
        /// 交班VModel
        /// </summary>
        JiaoBanVModel _jiaoBanVm = new JiaoBanVModel();
        /// <summary>
        /// 盘点VModel
        /// </summary>
        InventoryVModel _inventoryVm = new InventoryVModel();
        /// <summary>
        /// 买单未结VModel
        /// </summary>
        JieSNoPaymentVModel _jieSNoPaymentVm = new JieSNoPaymentVModel();
        /// <summary>
        /// 查询会员VModel
        /// </summary>
        SearchMemberVModel _searchMemberVm = new SearchMemberVModel();
        /// <summary>
        /// 经营记录VModel
        /// </summary>
        JingYingJiLuVModel _manageRecordVm = new JingYingJiLuVModel();
        /// <summary>
        /// 波波钟ViewModel
        /// </summary>
        WaveClockVModel _WaveClockVM = new WaveClockVModel();
        /// <summary>
        /// 合台ViewModel
        /// </summary>
        MergeBallVModel _MerBallVM = new MergeBallVModel();
        /// <summary>
        /// 外卖订单
        /// </summary>
        WaiMaiVModel _waiMaiVM = new WaiMaiVModel();
        /// <summary>
        /// 看台ViewModel
        /// </summary>
        KanTaiVModel _kanTaiVM = new KanTaiVModel();
        /// <summary>
        /// 陪练ViewModel
        /// </summary>
        PeiLianVModel _peiLianVM = new PeiLianVModel();
        /// <summary>
        /// 定时计费ViewModel
        /// </summary>
        DingShiVModel _dingShiVM = new DingShiVModel();
        /// <summary>
        /// 球台记录
        /// </summary>
        QiuTaiJiLuVModel _qiuTaiJiLuVM = new QiuTaiJiLuVModel();
        /// <summary>
        /// 结算ViewModel
        /// </summary>               
        JieSuanVModel _jieSuanVModel = new JieSuanVModel();
        /// <summary>
        /// 通知ViewModel
        /// </summary> 
        NotifiesVModel _notifVModel = new NotifiesVModel();

        // 结算(租台)
        SdSettlementVModel _sdSettlementVModel = new SdSettlementVModel();
        /// <summary>
        /// 增加会籍ViewModle
        /// </summary>               
        MarginCustVModel _MarginCustVM = new MarginCustVModel();
        /// <summary>
        /// 关于中间的信息
        /// </summary>
        private GuanYuVModel _guanYuVModel = new GuanYuVModel();
        /// <summary>
        /// 查看订单中间的界面
        /// </summary>
        private CheckOrderVModel _checkOrderVModel = new CheckOrderVModel();
        /// <summary>
        /// 导航字典.Tuple\ViewModel\Action\XMLPath
        /// </summary>
        Dictionary<string, Tuple<BaseVModel, Action<object>, string>> dicNav = new Dictionary<string, Tuple<BaseVModel, Action<object>, string>>();
        /// <summary>
        /// 主导航ID
        /// </summary>
        string mainNavid = string.Empty;
        /// <summary>
        /// 导航ID
        /// </summary>
        string navid = string.Empty;
        /// <summary>
        /// 上次页面的xml
        /// </summary>
        string oldnavid = string.Empty;
        /// <summary>
        /// 页面写回退记录的栈
        /// </summary>
        Stack<Tuple<string, string>> NavRecord = new Stack<Tuple<string, string>>();
        /// <summary>
        /// 导航参数记录的栈
        /// </summary>
        Stack<Dictionary<string, object>> dicParaRecord = new Stack<Dictionary<string, object>>();
        #endregion 页面ViewModel类定义

        /// <summary>
        /// 已选中的菜单ID
        /// </summary>
        public TupleDictionary<string, bool> DicNavSelected
        {
            get
            {
                // Built on first read with home (H001001) selected and seven other top-level menu
                // IDs unselected. Only IDs added here are treated as main menus. Others, such as
                // H001010, are never highlighted and never become mainNavid.
                if (this._DicNavSelected == null)
                {
                    this._DicNavSelected = new TupleDictionary<string, bool>();
                    //首页
                    this._DicNavSelected.Add("H001001", true);
                    //计费
                    this._DicNavSelected.Add("H002001", false);
                    //记账
                    this._DicNavSelected.Add("H003001", false);
                    //结算
                    this._DicNavSelected.Add("H004001", false);
                    //历史订单
                    this._DicNavSelected.Add("H005001", false);
                    //球台记录
                    this._DicNavSelected.Add("H007001", false);
                    //菜单维护
                    this._DicNavSelected.Add("H009001", false);
                    //会员管理
                    this._DicNavSelected.Add("H003002", false);

                }
                return this._DicNavSelected;
            }
            // Replacing the map drops these defaults, so NavAll and DealCurrentSelected then
            // recognise only the keys present in the new map.
            set
            {
                this._DicNavSelected = value;
            }
        }

        /// <summary>
        /// 订单计算
        /// </summary>
        OrderCaculate _orCaculate = new OrderCaculate();

        /// <summary>
        /// Order list handed to the table-record page when its navigation parameters do not hold
        /// exactly five entries.
        /// </summary>
        List<OrdersModel> list;

        TupleDictionary<string, bool> _DicNavSelected;

        /// <summary>
        /// The four command fields are created on first use by their properties and then reused, so
        /// every page receives the same command instances.
        /// </summary>
        RelayCommand _NavAllCmd;

        RelayCommand _NavBackCmd;

        RelayCommand _SelMenuCommand;

        RelayCommand _NavBackNoHisCmd;

        /// <summary>
        /// Parameters of the navigation in progress. NavAll or NavBackCommon sets it, and
        /// frame_Navigated consumes it and then clears it.
        /// </summary>
        Dictionary<string, object> dicPara;

        /// <summary>
        /// Parameters of the page now shown. They are pushed onto dicParaRecord when that page is
        /// left, so a later back navigation can hand them to its loader again.
        /// </summary>
        Dictionary<string, object> oldDicPara;

        /// <summary>
        /// Set to true by NavBack so that frame_Navigated skips the loader and rebinds the view
        /// model in its existing state. NavAll and NavBackNoHis set it to false.
        /// </summary>
        bool IsNeedOldVM;

        /// <summary>
        /// Created lazily by SecWind. ClearStaticInfo does not reset it, so it outlives any single
        /// instance of this class.
        /// </summary>
        private static SecondWindow _SecWind;

        /// <summary>
        /// 同步上传服务时钟
        /// </summary>
        private System.Threading.Timer _timerSyncUpload;

        /// <summary>
        /// 同步下传服务时钟
        /// </summary>
        private System.Threading.Timer _timerSyncDown;

        /// <summary>
        /// 进程中心时钟
        /// </summary>
        private System.Threading.Timer _timerAsyncGetCommandList;

        /// <summary>
        /// 心跳数据时钟
        /// </summary>
        private System.Threading.Timer _timerHeartbeat;

        /// <summary>
        /// Reset and handed to CommandBll before each heartbeat. AsyncGetHeartbeat then blocks on
        /// it with no timeout until it is signalled.
        /// </summary>
        private ManualResetEvent _eventHeartbeat = new ManualResetEvent(false);
        /// <summary>
        /// 前厅套餐接口
        /// </summary>
        private ComboBll _comboBll = new ComboBll();
        /// <summary>
        /// 订单接口
        /// </summary>
        private OrderBll _orderBll = new OrderBll();
        /// <summary>
        /// 操作记录接口
        /// </summary>
        private OptRecordBll _optBll;

        /// <summary>
        /// 处理指令接口
        /// </summary>
        private CommandBll _cmdBll;

        /// <summary>
        /// 前厅接口
        /// </summary>
        private FrontBll _frontBll = new FrontBll();
        /// <summary>
        /// 数据库类
        /// </summary>
        private BackUpDBInfo _backService = new BackUpDBInfo();
        /// <summary>
        /// 版本检查时钟
        /// </summary>
        private System.Threading.Timer _timerCheckUpdate = null;
        /// <summary>
        /// 检查更新时间，2分钟
        /// </summary>
        private int _checkUpdatePeriod = 2 * 60 * 1000;
        /// <summary>
        /// 检查更新锁
        /// </summary>
        private object _checkUpdateLock = new object();
        /// <summary>
        /// 心跳锁
        /// </summary>
        private static object _HeartbeatLock = new object();
        /// <summary>
        /// 同步数据锁
        /// </summary>
        private static object _syncDataLock = new object();
        /// <summary>
        /// 重启系统
        /// </summary>
        private bool _isReboot;

        /// <summary>
        /// 球台项ViewModel
        /// </summary>
        private static BallTableItemVModel _sbtVModel = new BallTableItemVModel();

        /// <summary>
        /// 页面导航控件
        /// </summary>
        private static Frame frame = null;

        /// <summary>
        /// 当前点击的球台
        /// </summary>
        public static BallTablesModel CurrentModel = null;

        /// <summary>
        /// 上传套餐锁
        /// </summary>
        public static object TickLock = new object(); //上传套餐普通锁

        /// <summary>
        /// 上传反套餐
        /// </summary>
        public static object O2OTickLock = new object();

        /// <summary>
        /// 同步进程
        /// </summary>
        public static object OrderStatusTickLock = new object();

        /// <summary>
        /// 下载
        /// </summary>
        Task<int> _downTask;
        /// <summary>
        /// 上传
        /// </summary>
        Task<int> _uploadTask;

        #region 构造方法

        /// <summary>
        /// 构造
        /// </summary>
        public MainWindowVModel()
        {

            //清除静态变量
            ClearStaticInfo();

            //右下角状态图标
            NotifyProperty();

            //页面字典属性
            dicNav.Add("H001001", new Tuple<BaseVModel, Action<object>, string>(_homeVModel, HomeVM_load, "HomePage.xaml"));//首页
            // Each navigation ID must be unique. Dictionary.Add throws ArgumentException on a
            // duplicate key, which would stop construction before LoadAll runs.
            dicNav.Add("H002001", new Tuple<BaseVModel, Action<object>, string>(_SanVModel, SanVModel_Loaded, "Views/SanDan.xaml"));//计费
            dicNav.Add("H002002", new Tuple<BaseVModel, Action<object>, string>(_sdSettlementVModel, SdSettlementVModel_Loaded, "Views/SdSettlementView.xaml"));//计费

            // Shares _SanVModel and SanDan.xaml with H002001. Only the loader differs: billing
            // passes mode 0 and goods sales passes mode 1 to the same LoadData.
            dicNav.Add("H001009", new Tuple<BaseVModel, Action<object>, string>(_SanVModel, ShangPinVModel_Loaded, "Views/SanDan.xaml"));//商品售卖
            dicNav.Add("H003001", new Tuple<BaseVModel, Action<object>, string>(_rechargeVm, RechargeVM_load, "Views/RechargeView.xaml"));//充值
            dicNav.Add("H004001", new Tuple<BaseVModel, Action<object>, string>(_jiZhangVm, JiZhangVM_load, "Views/JiZhangView.xaml"));//记账
            dicNav.Add("H005001", new Tuple<BaseVModel, Action<object>, string>(_jieSNoPaymentVm, NoPaymentVM_load, "Views/JieSNoPaymentView.xaml"));//买单未结
            dicNav.Add("H005002", new Tuple<BaseVModel, Action<object>, string>(_MerBallVM, MerBallVM_Loaded, "Views/MergeBallView.xaml"));//合台
            // Unlike most entries, this page and the membership page (H001016) live under
            // Views/SubViews.
            dicNav.Add("H005003", new Tuple<BaseVModel, Action<object>, string>(_checkOrderVModel, CheckOrderVM_load, "Views/SubViews/CheckOrderView.xaml"));//查看订单
            dicNav.Add("H006001", new Tuple<BaseVModel, Action<object>, string>(_jiaoBanVm, JiaoBanVM_load, "Views/JiaoBanView.xaml"));//交班        
            dicNav.Add("H007001", new Tuple<BaseVModel, Action<object>, string>(_manageRecordVm, ManageRecordVM_load, "Views/JingYingJiLuView.xaml"));//经营记录
            dicNav.Add("H003002", new Tuple<BaseVModel, Action<object>, string>(_searchMemberVm, SearchMemberVM_load, "Views/SearchMemberView.xaml"));//查询会员
            dicNav.Add("H009001", new Tuple<BaseVModel, Action<object>, string>(_inventoryVm, InventoryVM_load, "Views/InventoryView.xaml"));//菜单维护        
            dicNav.Add("H001010", new Tuple<BaseVModel, Action<object>, string>(_jieSuanVModel, JieSuanVM_Loaded, "Views/JieSuanView.xaml"));//结算
            dicNav.Add("H001011", new Tuple<BaseVModel, Action<object>, string>(_kanTaiVM, KanTaiVM_load, "Views/KanTaiView.xaml"));//看台
            dicNav.Add("H001012", new Tuple<BaseVModel, Action<object>, string>(_peiLianVM, PeiLianVM_load, "Views/PeiLianView.xaml"));//陪练
            dicNav.Add("H001013", new Tuple<BaseVModel, Action<object>, string>(_dingShiVM, DingShiVM_load, "Views/DingShiView.xaml"));//定时计费
            dicNav.Add("H001014", new Tuple<BaseVModel, Action<object>, string>(_WaveClockVM, WaveClockVM_Loaded, "Views/WaveClockView.xaml"));//波波钟
            dicNav.Add("H001015", new Tuple<BaseVModel, Action<object>, string>(_waiMaiVM, WaiMaiVM_load, "Views/WaiMaiView.xaml"));//外卖订单      

            dicNav.Add("H001016", new Tuple<BaseVModel, Action<object>, string>(_MarginCustVM, MarginCustVM_Loaded, "Views/SubViews/MarginCust.xaml"));//会籍用户
            dicNav.Add("H001008", new Tuple<BaseVModel, Action<object>, string>(_zhuanTaiVm, ZhuanTaiVM_load, "Views/ZhuanTaiView.xaml"));//转台
            dicNav.Add("H001018", new Tuple<BaseVModel, Action<object>, string>(_qiuTaiJiLuVM, QiuTaiJiLuVM_load, "Views/QiuTaiJiLuView.xaml"));//球台记录
            // Last entry. Every ID that NavAll or the menu can request must be registered here,
            // because NavAll returns without navigating for unknown IDs.
            dicNav.Add("H010001", new Tuple<BaseVModel, Action<object>, string>(_notifVModel, NotifiVM_Loaded, "Views/NotifiesView.xaml"));//通知  
            //初始化整个系统
            LoadAll();
        }

        #endregion 构造方法

        #region 页面加载

        /// <summary>
        /// 球台记录加载
        /// </summary>
        /// <param name="para"></param>
        private void QiuTaiJiLuVM_load(object para)
        {
            // para must be a non-null dictionary. The entry count alone selects the branch, and a
            // five-entry dictionary must hold "qiu" and "orderlist", or the indexer throws
            // KeyNotFoundException.
            Dictionary<string, object> dicParaEntity = para as Dictionary<string, object>;
            if (dicParaEntity.Count == 5)
            {
                _qiuTaiJiLuVM.InitWindow(dicParaEntity["qiu"] as BallTablesModel, NavBackCmd, NavBackNoHisCmd, NavAllCmd, dicParaEntity["orderlist"] as List<OrdersModel>);
                return;
            }
            // Any other count falls back to the static CurrentModel and the instance list.
            _qiuTaiJiLuVM.InitWindow(CurrentModel, NavBackCmd, NavBackNoHisCmd, NavAllCmd, list);
        }

        /// <summary>
        /// 外卖订单加载
        /// </summary>
        /// <param name="para"></param>
        private void WaiMaiVM_load(object para)
        {
            // The takeaway, stand and coach pages ignore para and work on the table in the static
            // CurrentModel. They get only the back command.
            _waiMaiVM.InitializeData(CurrentModel, NavBackCmd);
        }

        /// <summary>
        /// 看台加载
        /// </summary>
        /// <param name="para"></param>
        private void KanTaiVM_load(object para)
        {
            _kanTaiVM.InitializeData(CurrentModel, NavBackCmd);
        }

        /// <summary>
        /// 陪练加载
        /// </summary>
        /// <param name="para"></param>
        private void PeiLianVM_load(object para)
        {
            _peiLianVM.InitializeData(CurrentModel, NavBackCmd);
        }

        /// <summary>
        /// 定时计费加载
        /// </summary>
        /// <param name="para"></param>
        private void DingShiVM_load(object para)
        {
            // Timed billing is the only one of these table pages that also receives the navigation
            // parameters.
            _dingShiVM.InitializeWin(CurrentModel, NavBackCmd, para);
        }

        /// <summary>
        /// 首页加载
        /// </summary>
        /// <param name="para"></param>
        private void HomeVM_load(object para)
        {
            // Home gets only the forward command, because navigating home empties both history
            // stacks and leaves nothing to go back to.
            _homeVModel.LoadData(NavAllCmd);
        }

        /// <summary>
        /// 查看订单加载
        /// </summary>
        /// <param name="para"></param>
        private void CheckOrderVM_load(object para)
        {
            _checkOrderVModel.LoadData(NavAllCmd, NavBackCmd, para);
        }

        /// <summary>
        /// 买单未结加载
        /// </summary>
        /// <param name="para"></param>
        private void NoPaymentVM_load(object para)
        {
            // The unpaid-orders page gets both back commands: one keeps the previous view model
            // and one reloads it.
            _jieSNoPaymentVm.LoadData(NavAllCmd, NavBackCmd, NavBackNoHisCmd);
        }

        /// <summary>
        /// 充值加载
        /// </summary>
        /// <param name="para"></param>
        private void RechargeVM_load(object para)
        {
            _rechargeVm.LoadData(NavAllCmd, 2, NavBackCmd);
        }

        /// <summary>
        /// 交班加载
        /// </summary>
        /// <param name="para"></param>
        private void JiaoBanVM_load(object para)
        {
            _jiaoBanVm.LoadData(NavBackCmd);
        }

        /// <summary>
        /// 记账加载
        /// </summary>
        /// <param name="para"></param>
        private void JiZhangVM_load(object para)
        {
            // The home command is stored on the view model as well as passed to LoadData.
            _jiZhangVm.NavHomeCommand = NavAllCmd;
            _jiZhangVm.LoadData(NavAllCmd);
        }

        /// <summary>
        /// 转台加载
        /// </summary>
        /// <param name="para"></param>
        private void ZhuanTaiVM_load(object para)
        {
            _zhuanTaiVm.LoadData(NavBackCmd, para);
        }

        /// <summary>
        /// 菜单维护加载
        /// </summary>
        /// <param name="para"></param>
        private void InventoryVM_load(object para)
        {
            _inventoryVm.InitWindow(NavAllCmd);
        }

        /// <summary>
        /// 经营记录加载
        /// </summary>
        /// <param name="para"></param>
        private void ManageRecordVM_load(object para)
        {
            _manageRecordVm.InitialWin(NavAllCmd);
        }

        /// <summary>
        /// 查询会员加载
        /// </summary>
        /// <param name="para"></param>
        private void SearchMemberVM_load(object para)
        {
            _searchMemberVm.LoadData(3, NavAllCmd);
        }

        /// <summary>
        /// 计费加载
        /// </summary>
        /// <param name="para"></param>
        private void SanVModel_Loaded(object para)
        {
            // Mode 0 loads SanDan as billing. ShangPinVModel_Loaded passes 1 for goods sales on
            // the same view model.
            _SanVModel.LoadData(0, NavAllCmd, NavBackCmd, para);
        }

        /// <summary>
        /// 结算(租台)加载
        /// </summary>
        /// <param name="para"></param>
        private void SdSettlementVModel_Loaded(object para)
        {
            _sdSettlementVModel.LoadData(NavAllCmd, NavBackCmd, para);
        }

        /// <summary>
        /// 商品售卖加载
        /// </summary>
        /// <param name="para"></param>
        private void ShangPinVModel_Loaded(object para)
        {
            _SanVModel.LoadData(1, NavAllCmd, NavBackCmd, para);
        }

        /// <summary>
        /// 波波钟加载
        /// </summary>
        /// <param name="para"></param>
        private void WaveClockVM_Loaded(object para)
        {
            _WaveClockVM.LoadData(CurrentModel, NavAllCmd, NavBackCmd, para);
        }

        /// <summary>
        /// 合台加载
        /// </summary>
        /// <param name="para"></param>
        private void MerBallVM_Loaded(object para)
        {
            // The direct cast throws InvalidCastException when para is not this dictionary type,
            // so this page must be reached with dictionary parameters.
            Dictionary<string, object> dicParaEntity = (Dictionary<string, object>)para;
            // The order list is found by its runtime type rather than by key, so the first entry
            // whose value is a List<OrdersModel> wins; entries with a null value are skipped.
            KeyValuePair<string, object> orderPair = dicParaEntity.Where(d => d.Value is List<OrdersModel>).FirstOrDefault();
            // With no list in the parameters, FirstOrDefault yields a default pair whose Value is
            // null. OriginalOrderInfo then keeps what an earlier load set.
            if (orderPair.Value != null)
            {
                _MerBallVM.OriginalOrderInfo = (List<OrdersModel>)orderPair.Value;
            }
            // Going back from the merge page uses the no-keep variant, so the previous page's
            // loader runs again with its recorded parameters and shows fresh data.
            _MerBallVM.NavBackCmd = NavBackNoHisCmd;
            _MerBallVM.LoadData();
        }

        /// <summary>
        /// 结算加载
        /// </summary>
        /// <param name="para"></param>
        private void JieSuanVM_Loaded(object para)
        {
            _jieSuanVModel.LoadData(NavBackCmd, NavBackNoHisCmd, NavAllCmd, para);
        }

        /// <summary>
        /// 通知加载
        /// </summary>
        /// <param name="para"></param>
        private void NotifiVM_Loaded(object para)
        {
            // The pager is cleared before each load, so LoadData starts without the previous
            // visit's paging state.
            _notifVModel.PagerVModel = null;
            _notifVModel.NavBackCmd = NavBackCmd;
            _notifVModel.LoadData();
        }

        /// <summary>
        /// 会籍用户加载
        /// </summary>
        /// <param name="para"></param>
        private void MarginCustVM_Loaded(object para)
        {
            // Membership loading receives the raw parameters and only the keep-state back command.
            _MarginCustVM.LoadData(para, NavBackCmd);
        }

        #endregion 页面加载

        #region 命令属性
        /// <summary>
        /// 导航至相应页面的命令。
        /// </summary>
        public RelayCommand NavAllCmd
        {
            get
            {
                // Created once and cached. Each loader passes this same instance, so every page
                // navigates through NavAll.
                return _NavAllCmd ?? (_NavAllCmd = new RelayCommand(NavAll));
            }
        }
        /// <summary>
        /// 导航返回上一页的命令。
        /// </summary>
        public RelayCommand NavBackCmd
        {
            get
            {
                // Back with the previous view model kept. NavBackNoHisCmd is the variant that
                // reruns the loader.
                return _NavBackCmd ?? (_NavBackCmd = new RelayCommand(NavBack));
            }
        }

        /// <summary>
        /// 左侧菜单栏的命令
        /// </summary>
        public RelayCommand SelMenuCommand
        {
            get
            {
                // Menu clicks reach the target through reflection in DealWithSelectedMenu rather
                // than through a direct call.
                return _SelMenuCommand ?? (_SelMenuCommand = new RelayCommand(DealWithSelectedMenu));
            }
        }

        /// <summary>
        /// 导航返回上一页且不添加历史记录的命令。
        /// </summary>
        public RelayCommand NavBackNoHisCmd
        {
            get
            {
                return _NavBackNoHisCmd ?? (_NavBackNoHisCmd = new RelayCommand(NavBackNoHis));
            }
        }
        #endregion 命令属性


        /// <summary>
        /// 导航
        /// </summary>
        /// <param name="para"></param>
        public void NavAll(object para)
        {
            //是否获取上一个VM
            IsNeedOldVM = false;

            // A null or non-dictionary parameter ends navigation silently. dicPara is overwritten
            // first, so it becomes null in that case.
            Dictionary<string, object> dicParaEntity = para as Dictionary<string, object>;
            dicPara = dicParaEntity;
            if (dicParaEntity == null)
            {
                return;
            }
            //导航期间的异常则抛出异常拦截
            try
            {
                //关闭记时器
                CloseDispatcherTimer();
                //定义框架
                if (frame == null)
                {
                    // The Frame comes from the first navigation's "frame" entry and is kept in a
                    // static field, and its handlers are attached only while it is null. Later
                    // "frame" entries are ignored until ClearStaticInfo resets it.
                    frame = dicParaEntity["frame"] as Frame;
                    frame.Navigated += frame_Navigated;
                    frame.Navigating += frame_Navigating;
                }
                //如果不是视图
                string targetNavid = dicParaEntity["navid"].ToString();
                // Unknown IDs return here, after the timers were stopped but before the menu
                // selection or history changes.
                if (!dicNav.ContainsKey(targetNavid))
                {
                    return;
                }

                //处理当前选中的菜单参数
                DealCurrentSelected(targetNavid);

                //导航记录（只记录非同类型的页面）
                if (navid != targetNavid)
                {
                    //此处添加导航历史记录
                    if (DicNavSelected.ContainsKey(navid) == true)
                    {
                        // Leaving a main-menu page makes it the menu to highlight on return.
                        // Leaving a sub-page keeps the last main menu. For example, home → billing
                        // → settlement (H001010) pushes (H001001, H001001) and then (H002001,
                        // H002001). Going back pops the latter and highlights billing.
                        mainNavid = navid;
                    }
                    // Each record holds the page being left and the main menu in effect then. The
                    // matching parameters are pushed in step on dicParaRecord, so the two stacks
                    // always have equal depth.
                    NavRecord.Push(new Tuple<string, string>(navid, mainNavid));
                    //参数历史记录
                    dicParaRecord.Push(oldDicPara);
                    // Home is the root of history. Reaching it empties both stacks, so a back
                    // command issued from home has nothing to pop.
                    if (targetNavid == "H001001")
                    {
                        NavRecord.Clear();
                        dicParaRecord.Clear();
                    }
                }
                // Re-navigating to the current ID adds no history, but it still replaces the
                // parameters and reruns the loader.
                navid = targetNavid;
                // These parameters will be pushed when the page is later left.
                oldDicPara = dicPara;
                //跳转
                frame.NavigationService.Navigate(new Uri(dicNav[navid].Item3, UriKind.Relative));
            }
            catch (Exception ex)
            {
                // Navigation errors propagate to the caller of the command.
                throw ex;
            }
        }

        void frame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            Frame frame = sender as Frame;
            // Only journal back navigations are stopped. NavBackCommon navigates to a fresh Uri,
            // so its NavigationMode is New and it is not affected here.
            if (e.NavigationMode == NavigationMode.Back)
            {
                //如果要返回，则停止该框架的页面加载
                frame.StopLoading();
            }
        }

        /// <summary>
        /// 导航页面完成时命令
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void frame_Navigated(object sender, NavigationEventArgs e)
        {
            Frame frame = sender as Frame;
            // Every XAML registered in dicNav must have a Page root, because the DataContext is
            // set on the result of this cast.
            Page tPage = frame.Content as Page;
            // During NavBack the loader is skipped, so the page binds to the view model exactly as
            // it was left.
            if (!IsNeedOldVM)
            {
                // The loader receives the stored parameters. After NavBackNoHis these are whatever
                // was recorded for that page, which can be null.
                dicNav[navid].Item2(dicPara);
            }
            // Cleared so that a later navigation cannot reuse this parameter set.
            dicPara = null;
            //绑定仓库
            tPage.DataContext = dicNav[navid].Item1;
        }



        /// <summary>
        /// 导航返回没有历史记录时
        /// </summary>
        private void NavBackCommon()
        {
            //关闭记时器
            CloseDispatcherTimer();


            // Needs at least one history record. Stack.Pop throws InvalidOperationException on an
            // empty stack, which is the case right after reaching home.
            var dicNavPara = NavRecord.Pop();
            // Item2 is the main menu when the page was left, and Item1 is the page itself. The
            // menu is restored for highlighting and the page for navigation.
            mainNavid = dicNavPara.Item2;//跳转到的页面
            navid = dicNavPara.Item1; //上一个跳转的页面
            // An empty or sub-page menu ID leaves the current highlight unchanged.
            DealCurrentSelected(mainNavid);//把跳转到的页面设成选中
                                           //导航携带参数
            dicPara = dicParaRecord.Pop();

            // The returning page's parameters become current again, so leaving it re-pushes them.
            oldDicPara = dicPara;
            // Navigating raises Navigated, and frame_Navigated then decides from IsNeedOldVM
            // whether to rerun the loader.
            frame.NavigationService.Navigate(new Uri(dicNav[navid].Item3, UriKind.Relative));
        }

        /// <summary>
        /// 导航返回
        /// </summary>
        private void NavBack()
        {
            //是否获取上一个VM
            IsNeedOldVM = true;
            //公共部分
            NavBackCommon();
        }

        /// <summary>
        /// 返回上一个页面不添加记录
        /// </summary>
        private void NavBackNoHis()
        {
            // The only difference from NavBack: the loader reruns with the recorded parameters
            // instead of keeping the view model's state.
            IsNeedOldVM = false;
            //公共部分
            NavBackCommon();
        }
        #region  菜单

        /// <summary>
        /// 菜单单击事件逻辑处理
        /// </summary>
        /// <param name="para"></param>
        private void DealWithSelectedMenu(object para)
        {
            // The command parameter must be a TyComboboxData. Any other type makes the cast throw.
            TyComboboxData model = (TyComboboxData)para;
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("navid", model.NavId);
            // GetMethod(string) finds only public methods, so NavMethodName must name a public
            // method of this class that takes one parameter, such as NavAll. The private loaders
            // cannot be reached this way.
            MethodInfo method = this.GetType().GetMethod(model.NavMethodName);
            if (method != null)
            {
                // The dictionary carries only "navid". NavAll reads "frame" only while the static
                // frame is null, so a menu click works only after an earlier navigation has
                // supplied the Frame.
                method.Invoke(this, new[] { dic });
            }
        }

        /// <summary>
        /// 处理当前选中的菜单
        /// </summary>
        /// <param name="navid"></param>
        private void DealCurrentSelected(string navid)
        {
            if (string.IsNullOrEmpty(navid) || !DicNavSelected.ContainsKey(navid))
            {
                //此处约定，连接桌子不能出现的回首页，还是留在点击的桌子不设置状态
                return;
            }
            // Every entry is cleared and then the requested one is set, leaving exactly one main
            // menu marked selected.
            foreach (var key in DicNavSelected.Keys)
            {
                DicNavSelected[key] = false;
            }
            DicNavSelected[navid] = true;
        }

        /// <summary>
        /// 显示关于界面
        /// </summary>
        /// <param name="obj"></param>
        public void ShowSecondWin(object obj)
        {
            // A new About window is created on each call around the shared view model. ShowDialog
            // blocks until it closes.
            GuanYuView guanYuView = new GuanYuView(_guanYuVModel);
            guanYuView.ShowDialog();
        }

        #endregion

        /// <summary>
        /// 按球台状态开关灯
        /// </summary>
        /// <param name="obj"></param>
        public void LampControl(object obj)
        {
            List<BallTablesModel> listopentables = new List<BallTablesModel>();
            List<BallTablesModel> listclosetables = new List<BallTablesModel>();
            // The two filters are exact complements: tables that are paying or card-closed get
            // their lights switched off, and all others get the light their status calls for
            // (free tables off).
            listopentables = (TelteTix.Billards.Bll.Cache.BallTablesList.Where((BallTablesModel b) => { return b.Status != (byte)EnBallTable.Paying && b.Status != (byte)EnBallTable.CardClose; })).ToList();
            // Tables that are paying or card-closed have their lights switched off. All others go
            // to the open list.
            listclosetables = (TelteTix.Billards.Bll.Cache.BallTablesList.Where((BallTablesModel b) => { return b.Status == (byte)EnBallTable.Paying || b.Status == (byte)EnBallTable.CardClose; })).ToList();
            // Switching runs on a thread-pool thread over the lists captured here, so the caller
            // does not wait for the lamp hardware.
            System.Threading.ThreadPool.QueueUserWorkItem((callBack) =>
            {
                _frontBll.OpenbreakoffLights(listopentables);
                _frontBll.ClosebreakoffLights(listclosetables);
            }
            );

        }

        /// <summary>
        /// 关闭记时器
        /// </summary>
        private void CloseDispatcherTimer()
        {
            try
            {
                // Each timer is stopped only if it exists and is running. Only stopping the
                // per-second tick also closes the device.
                if (DispatcherTick != null && DispatcherTick.IsEnabled)
                {
                    DispatcherTick.Stop();
                    TelteTix.Billards.Common.Util.InternetState.CloseDevice();
                }
                if (DispatcherO2OTick != null && DispatcherO2OTick.IsEnabled)
                {
                    DispatcherO2OTick.Stop();
                }
                if (DispatcherOrderStatus != null && DispatcherOrderStatus.IsEnabled)
                {
                    DispatcherOrderStatus.Stop();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, so navigation continues even if a timer fails
                // to stop.
                LogHelper.ErrorLog("MainWindowVModel-->CloseDispatcherTimer", ex, true);
            }
        }

        /// <summary>
        /// 二级窗体
        /// </summary>
        public static SecondWindow SecWind
        {
            get
            {
                // Created on first access and shared through the static field by all instances.
                return _SecWind ?? (_SecWind = new SecondWindow());
            }
        }

        #region  定时器

        /// <summary>
        /// 默认间隔一秒刷一次
        /// </summary>
        public static DispatcherTimer DispatcherTick
        {
            // The dispatcher timers are static and assigned outside this class. ClearStaticInfo
            // nulls DispatcherTick, DispatcherO2OTick and DisRefreshCost but not
            // DispatcherOrderStatus.
            get;
            set;
        }

        /// <summary>
        /// 外卖订单定时器
        /// </summary>
        public static DispatcherTimer DispatcherO2OTick
        {
            get;
            set;
        }
        /// <summary>
        /// 查看订单状态的方法
        /// </summary>
        public static DispatcherTimer DispatcherOrderStatus
        {
            get;
            set;
        }

        /// <summary>
        /// 通知定时器
        /// </summary>
        private DispatcherTimer NotifyTimer
        {
            // Private per instance. It is created and started by NotifyProperty to drive the
            // status-bar clock.
            get;
            set;
        }

        #endregion

        /// <summary>
        /// 刷新记时
        /// </summary>
        public static DispatcherTimer DisRefreshCost
        {
            get;
            set;
        }

        /// <summary>
        /// 通知静态变量
        /// </summary>
        public static MainNotifyModel MainNotifyModel
        {
            get;
            set;
        }

        /// <summary>
        /// 异步刷新球台数据
        /// </summary>
        public static void AsyncRefreshData(Action ac, object sender)
        {
            // Runs the action on the thread pool with sender as its lock. TryEnter does not wait,
            // so a refresh arriving while another holds the same sender is dropped, not queued.
            // sender must be a non-null reference used consistently, such as TickLock.
            Task.Run(() =>
            {
                if (!Monitor.TryEnter(sender)) return;
                try
                {
                    ac();
                }
                catch (Exception ex)
                {
                    LogHelper.ErrorLog("MainWindowVModel->AsyncRefreshData", ex, true);
                }
                finally
                {
                    // Reached only after the lock was taken, because a failed TryEnter returns
                    // before the try block.
                    Monitor.Exit(sender);
                }
            });
        }

        /// <summary>
        /// 初始化整个系统
        /// </summary>
        private void LoadAll()
        {
            O2OPaymentProcess.DispatherO2OInfo.Stop();
            O2OPaymentProcess.GoToMaintake();
            #region  清除旧订单
            Action ac = new Action(() =>
            {
                new OrderBll().ClearOldOrders();
            });
            // Fire-and-forget: construction continues without waiting for old orders to be
            // cleared.
            ac.BeginInvoke(null, null);

            #endregion
            
            // These are created before the timers below because their callbacks call into them,
            // and the heartbeat timer fires at once.
            _optBll = new OptRecordBll();
            _cmdBll = new CommandBll();

            #region  启动任务
            //1.心跳，6秒
            _timerHeartbeat = new System.Threading.Timer(new TimerCallback((callback) =>
            {
                // Due time 0 runs the first heartbeat immediately on a thread-pool thread, then
                // every 6000 ms. Overlapping ticks are held off by the lock in AsyncGetHeartbeat.
                AsyncGetHeartbeat();
            }), null, 0, 6000);

            //2.检查程序版本更新
            _timerCheckUpdate = new System.Threading.Timer(new TimerCallback((callback) =>
            {
                // The first check runs after 120000 ms (2 × 60 × 1000), and later checks follow at
                // that period.
                CheckRebootSystem();
            }), null, _checkUpdatePeriod, _checkUpdatePeriod);

            //当前消息有操作是立刻执行一次
            if (OptRecordBll.MessageAction == null)
            {
                // The handler is static and registered only if none is set, so the first
                // instance's handler is kept when another MainWindowVModel is constructed.
                OptRecordBll.MessageAction = AsyncAutoUpDownInfo;
            }

            //刷新球台
            if (_optBll.RefreshMessAction == null)
            {
                _optBll.RefreshMessAction = RefreshMore;
            }
            //上传订单
            if (CacheData.SyncUploadPeriod > 0)
            {
                // A period of zero or less creates no upload timer, which disables periodic
                // upload. Otherwise the first run comes after 5 ms.
                _timerSyncUpload = new System.Threading.Timer(new System.Threading.TimerCallback((obj) =>
                {
                    _optBll.AsyncUploadLocalList(false);
                }), null, 5, CacheData.SyncUploadPeriod);
            }

            //同步本地数据
            if (CacheData.SyncDownPeriod > 0)
            {
                // Same rule for downloading unsynced data: it is skipped when the period is not
                // positive.
                _timerSyncDown = new System.Threading.Timer(new System.Threading.TimerCallback((obj) =>
                {
                    _optBll.AsyncGetUnSyncDataList(false);
                }), null, 5, CacheData.SyncDownPeriod);
            }

            //进程中心
            if (CacheData.ProcessPeriod > 0)
            {
                // Command processing starts 1000 ms after construction and then repeats at the
                // configured period.
                _timerAsyncGetCommandList = new System.Threading.Timer(new TimerCallback((callback) =>
                {
                    _cmdBll.GetProcessCenterData();
                }), null, 1000, CacheData.ProcessPeriod);
            }
            #endregion

            #region 检测是否需要备份数据库

            _backService.AsyncCheckBackUpData();
            #endregion
        }
        /// <summary>
        /// 刷新球台等基本信息
        /// </summary>
        /// <param name="type"></param>
        private void RefreshMore(int type)
        {
            // Type codes: 1 marks ball tables for refresh and refreshes the current table, 2 marks
            // user info, 3 marks settings and 4 marks goods. Any other value is ignored.
            switch (type)
            {
                case 1:
                    TelteTix.Billards.Bll.Cache.IsRefreshBallTables = true;
                    CommandBll.RefreshTableAction(CurrentModel);
                    break;
                case 2:
                    TelteTix.Billards.Bll.Cache.IsRefreshUserInfo = true;
                    break;
                case 3:
                    TelteTix.Billards.Bll.Cache.IsRefreshSetting = true;
                    var info = TelteTix.Billards.Bll.Cache.SysSettings;
                    break;
                case 4:
                    TelteTix.Billards.Bll.Cache.IsRefreshGoods = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 定时异步获取心跳
        /// </summary>
        private void AsyncGetHeartbeat()
        {
            // Waits up to one heartbeat period for the lock. If the previous heartbeat still holds
            // it, this tick is dropped.
            if (!Monitor.TryEnter(_HeartbeatLock, CacheData.HeartbeatPeriod))
            {
                return;
            }
            try
            {
                // Reset before it is handed over, so a signal left from an earlier round cannot
                // release the wait below early.
                _eventHeartbeat.Reset();
                CommandBll.EventHeartbeat = _eventHeartbeat;
                var hasHeartbeat = CommandBll.Heartbeat();
                // A null result leaves HasHeartbeat and the status icon unchanged and skips the
                // wait.
                if (hasHeartbeat == null)
                {
                    return;
                }
                CacheData.HasHeartbeat = hasHeartbeat.Value;
                // Infinite wait while holding the lock. Until the event is signalled, later ticks
                // give up after their timed TryEnter.
                _eventHeartbeat.WaitOne(-1, true);

                // The icon flag is written only when it differs, avoiding redundant updates to the
                // bound model.
                if (MainNotifyModel.IsHeartbeatImage != (CacheData.HasHeartbeat == true))
                {
                    MainNotifyModel.IsHeartbeatImage = (CacheData.HasHeartbeat == true);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("frmHome->AsyncGetHeartbeat", ex, false);
            }
            finally
            {
                Monitor.Exit(_HeartbeatLock);
            }
        }

        /// <summary>
        ///异步下载结果显示用户界面 
        /// </summary>
        /// <param name="isOk"></param>
        /// <param name="message"></param>
        private void AsyncAutoUpDownInfo(bool isOk, string message, bool isShow)
        {
            // Nothing is shown unless the caller asks for it.
            if (isShow)
            {
                var okMsg = (isOk ? "" : "");
                // A result reporting zero synced records gets no suffix.
                if (message.Contains("同步0条数据"))
                {
                    okMsg = string.Empty;
                }
                var endMessage = string.Format("{0}{1}", message, okMsg);
                // Without a heartbeat, the sync result is replaced by a prompt to connect to the
                // network.
                if (!CacheData.HasHeartbeat)
                {
                    endMessage = "请连接网络后再操作！";
                }
                Messages.ShowMessage(endMessage);
            }
        }

        /// <summary>
        /// 检查系统重启
        /// </summary>
        private void CheckRebootSystem()
        {
            // Update checks are skipped while the heartbeat reports no connection.
            if (!CacheData.HasHeartbeat)
            {
                return;
            }
            // A tick that arrives while the previous check or its dialog is still open returns at
            // once.
            if (!Monitor.TryEnter(_checkUpdateLock))
            {
                return;
            }
            try
            {
                // Once a new version is found, _isReboot stays true, so each later tick skips the
                // version query and goes straight to the prompt.
                if (!_isReboot && MerchantBll.IsAllowUpdate())
                {
                    _isReboot = UpdateClient.BCode.VersionCompare.Instance.HasNewVersion();
                }
                if (!_isReboot)
                {
                    return;
                }
                //这里增加时间，点击取消之前执行的定时器不会在1分钟之后弹窗
                _checkUpdatePeriod = CacheData.HeartbeatPeriod;
                // Only a confirmed dialog starts the update, and the period field is then set back
                // to 2 minutes.
                if (Messages.ShowMessageDialog("有新的版本，请问是否立刻更新？"))
                {
                    _checkUpdatePeriod = 2 * 60 * 1000;
                    App.CheckUpdate();
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("frmHome->CheckRebootSystem", ex, false);
            }
            finally
            {
                Monitor.Exit(_checkUpdateLock);
            }
        }

        /// <summary>
        /// 同步下载和上传数据
        /// </summary>
        /// <returns></returns>
        async public Task SyncData(object para)
        {
            // A concurrent call returns at once, and no sync or message happens for it.
            if (!Monitor.TryEnter(_syncDataLock))
            {
                return;
            }
            try
            {
                try
                {
                    // Download and upload run in parallel on separate thread-pool tasks.
                    _downTask = new TaskFactory().StartNew(() => _optBll.AsyncGetUnSyncDataList(false));
                    _uploadTask = new TaskFactory().StartNew(() => _optBll.AsyncUploadLocalList(false));

                    // WhenAll returns results in argument order, so results[0] is the download
                    // count and results[1] the upload count. For example, 3 and 5 produce
                    // "成功下载3条，上传5条数据！".
                    int[] results = await Task.WhenAll(_downTask, _uploadTask);
                    Messages.ShowMessage(string.Format("成功下载{0}条，上传{1}条数据！", results[0], results[1]));
                }
                catch (Exception ex)
                {
                    // A failure in either task is rethrown to the caller of SyncData, and no
                    // success message is shown.
                    throw ex;
                }
            }
            finally
            {
                Monitor.Exit(_syncDataLock);
            }
        }

        #region 状态栏通知
        /// <summary>
        /// 定时更改通知时间
        /// </summary>
        private void NotifyProperty()
        {
            // Replaces the notify model that ClearStaticInfo set to null, so the model must be
            // created before anything binds to it.
            MainNotifyModel = new MainNotifyModel();

            // Ticks every 1000 ms at Normal priority on the dispatcher of the constructing thread.
            NotifyTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(1000), DispatcherPriority.Normal, OnTimedEvent, Dispatcher.CurrentDispatcher);

            // The timer is disabled while the company line is set and is started again right
            // after.
            NotifyTimer.IsEnabled = false;
            // SysSettings and UserInfo in CacheData must already be loaded when the main window
            // model is built.
            MainNotifyModel.CompanyName = CacheData.SysSettings.CompanyName + "   收银员： " + CacheData.UserInfo.UserName;
            NotifyTimer.Start();
        }

        private void OnTimedEvent(object sender, EventArgs e)
        {
            // The clock text comes from CacheData.StampToDateTime, converted to local time.
            MainNotifyModel.NowTime = CacheData.StampToDateTime().ToLocalTime().ToString();
        }
        #endregion

        /// <summary>
        /// 清除静态信息
        /// </summary>
        public void ClearStaticInfo()
        {
            // Resets the shared statics so a newly built main window does not reuse timers, the
            // model or the table from an earlier one.
            DispatcherO2OTick = null;
            DispatcherTick = null;
            DisRefreshCost = null;
            MainNotifyModel = null;
            // With frame null, the next NavAll takes the Frame from its parameters and attaches
            // the handlers again.
            frame = null;
            CurrentModel = null;
            _sbtVModel = null;
        }

    }
}
