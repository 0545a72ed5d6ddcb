/*
 * Lets a logged-in stock keeper browse the goods held in the shared cache, filter them, and record
 * stock moving in or out for one item at a time. The goods grid is filled page by page from
 * Cache.ProductListByNotDelete through the static where filter and the pager view model. Login
 * must succeed before any change, because the user name it stores is written on every stock change
 * and record. Opening the in or out dialog sets OperationType and SelectedGoods, and Operation
 * then reads both on a background thread. After each change it records the movement, queues a
 * printed slip, closes the dialog and shows a result message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Extend;
using TelteTix.Billards.PC.Pub;
using TelteTix.Billards.TYControls;

namespace TelteTix.Billards.PC.ViewModels
{
    /// <summary>
    /// View model behind the inventory screen; the bound window uses its commands for login,
    /// search, paging, opening the in/out dialog, and navigating home.
    /// </summary>
    public class InventoryVModel : BaseVModel
    {
        UserInfoBll _userBll = new UserInfoBll();
        PrintBll _prtBll = new PrintBll();
        /// <summary>
        /// Direction of the pending stock change: true subtracts the entered quantity (out), false
        /// adds it (in); set only by PopPutOutWin and PopPutInWin.
        /// </summary>
        public bool OperationType;

        bool _isLogined;
        public bool IsLogined
        {
            get { return _isLogined; }
            set
            {
                _isLogined = value;
                OnPropertyChanged("IsLogined");
            }
        }

        ObservableCollection<GoodsModel> _listGoodsModel;
        public ObservableCollection<GoodsModel> ListGoodsModel
        {
            get { return _listGoodsModel; }
            set
            {
                _listGoodsModel = value;
                OnPropertyChanged("ListGoodsModel");
            }            
        }

        List<ExtendWarehousingRecordModel> _wareHousingRec;
        /// <summary>
        /// Movements waiting to be printed; the getter recreates an empty list after the field is
        /// set to null, so callers never receive null.
        /// </summary>
        List<ExtendWarehousingRecordModel> WareHousingRec
        {
            get {
                if (_wareHousingRec == null)
                    _wareHousingRec = new List<ExtendWarehousingRecordModel>();
                return _wareHousingRec; }
            set { _wareHousingRec = value; }
        }

        /// <summary>   
        /// 初始化窗体   
        /// </summary>   
        public void InitWindow(RelayCommand NavBackCmd)
        {
            // Kept for OnNavhomeCommand, so InitWindow must run before any navigation command
            // fires; clearing Condition also resets the shared filter, so the first load shows
            // every goods item.
            this.NavBackCmd = NavBackCmd;

            Condition = string.Empty;
            LoadData();
        }

        /// <summary>   
        /// 加载数据
        /// </summary>   
        public override void LoadData()
        {
            SetPageControlUC();
        }
      
        #region 登陆
        #region 用户名   
        string _userNumber;
        /// <summary>
        /// Filled only by a successful Login and later passed as the operator to
        /// InventoryChangeInventory and as CreatedBy on each record; it stays empty until then.
        /// </summary>
        string UserName = string.Empty;
        public string UserNumber
        {
            get { return _userNumber; }
            set
            {
                 _userNumber = value;
                 OnPropertyChanged("UserNumber");                
            }
        }        
        #endregion

        /// <summary>   
        /// 密码   
        /// </summary>   
        string _password;
        public string Password
        {
            get { return _password; }
            set
            {
                 _password = value;
                 OnPropertyChanged("Password");
            }
        }

        /// <summary>   
        /// 登录按钮   
        /// </summary>   
        RelayCommand _loginCmd;
        public RelayCommand LoginCmd
        {
            get
            {
                if (_loginCmd == null)
                    _loginCmd = new RelayCommand(p => Login());
                return _loginCmd;
            }
        }
        private void Login()
        {
            // The checks and the lookup run on a thread-pool thread through BeginInvoke, so the UI
            // stays free while the user is looked up; results come back only through bound
            // properties.
            Action action = () =>
            {
                if (string.IsNullOrEmpty(UserNumber))
                {
                    ErrorMess = "请输入账户！";
                    return;
                }
                if (string.IsNullOrEmpty(Password))
                {
                    ErrorMess = "请输入密码！";
                    return;
                }
                // Only the MD5 hash (Bit32 form) of the typed password is passed to the lookup,
                // together with the account and the current merchant id.
                string pwd = Md5Manger.Md5Encrypt(Password, Md5EncryptType.Bit32);
                UserInfoModel user = _userBll.GetUserModel(UserNumber, pwd, Cache.Merchant.MerId);
                if (user == null)
                {
                    ErrorMess = "密码或用户名错误！请重试！";
                    return;
                }
                // A user whose Type is not 6 is refused with a message saying they are not an
                // inventory manager, even when the password matched.
                if (user.Type != 6 ||
                    user.Type == null)
                {
                    ErrorMess = "您不是库存管理员，无法进行库存管理！";
                    return;
                }

                // Only this path sets UserName and IsLogined, and then it asks the view to close
                // the login dialog.
                UserName = user.UserName;
                IsLogined = true;                
                CloosDialogWin();
            };
            action.BeginInvoke(null, null); 
        }
        #endregion

        #region 错误提示信息
        string _errorMess;
        public string ErrorMess
        {
            get { return _errorMess; }
            set
            {
                _errorMess = value;
                OnPropertyChanged("ErrorMess");
            }
        }
        #endregion

        #region 退出登陆
        RelayCommand _logOutCmd;
        public RelayCommand LogOutCmd
        {
            get
            {
                if (_logOutCmd == null)
                    _logOutCmd = new RelayCommand(p => LogOut(p));
                return _logOutCmd;
            }
        }
        private void LogOut(object para)
        {            
            IsLogined = false;
            // Pending records are printed before navigating home, so a movement not yet printed
            // still gets its slip on logout.
            PrintInvoice(WareHousingRec);
            OnNavhomeCommand(null);
        }

        private void PrintInvoice(List<ExtendWarehousingRecordModel> wareHousingRec)
        {
            WaitCallback asynTask = null;

            // An empty or null list queues nothing, so no blank slip is printed.
            if (wareHousingRec != null && wareHousingRec.Count > 0)
            {
                if (asynTask == null)
                {
                    asynTask = new WaitCallback(delegate(object callBack)
                    {
                        // 此处为异步正文                        
                        _prtBll.PrintInventoryMess(wareHousingRec);
                    }
                    );
                }
                // Printing runs on the thread pool with the list passed in, so replacing the
                // WareHousingRec field afterwards does not change what this job prints.
                ThreadPool.QueueUserWorkItem(asynTask);
            }            
        }
        #endregion

        #region 关闭对话信息
        /// <summary>
        /// Static hook shared by every instance and assigned by the view; while it is unset,
        /// closing requests are ignored.
        /// </summary>
        public static Action CloseDialogWinAction;
        RelayCommand _closeDialogWinCmd;
        public RelayCommand CloseDialogWinCmd
        {
            get
            {
                if (_closeDialogWinCmd == null)
                    _closeDialogWinCmd = new RelayCommand(p => CloosDialogWin());
                return _closeDialogWinCmd;
            }
        }
        private void CloosDialogWin()
        {
            if (CloseDialogWinAction == null)
                return;
            CloseDialogWinAction.BeginInvoke(null, null);
        }
        #endregion

        #region 出入库操作

        public GoodsModel SelectedGoods;
        #region 数量
        string _number;
        public string Number
        {
            get { return _number; }
            set
            {
                _number = value;
                OnPropertyChanged("Number");
            }
        }
        #endregion

        #region 出入库操作命令
        RelayCommand _operationCommand;
        public RelayCommand OperationCommand
        {
            get
            {
                if (_operationCommand == null)
                    _operationCommand = new RelayCommand(p => Operation(p));
                return _operationCommand;
            }
        }
        /// <summary>
        /// Runs the stock change for SelectedGoods; the command parameter counts as an error flag,
        /// and any non-null value stops the operation.
        /// </summary>
        private void Operation(object ErrorPara)
        {
            if (ErrorPara != null)
                return;

            // Nothing happens without a selected item or a typed quantity; the parse below happens
            // on the calling thread before the background work starts.
            if (SelectedGoods == null ||
                string.IsNullOrWhiteSpace(Number))
                return;

            bool Resualt = false;
            int number = Convert.ToInt32(Number);

            Action actionOperation = () =>
            {
                //删除原有历史记录
                WareHousingRec.Clear();
                // Worked example: with Inventory 10 and number 3, an out operation gives 7 and an
                // in operation gives 13; the Remark below then reads "10/7" or "10/13".
                int newInventory = OperationType ? SelectedGoods.Inventory - number : SelectedGoods.Inventory + number;
                // Both the old and the new inventory are passed along with the operator name;
                // Result tells whether the change was stored.
                Resualt = new InventoryBll().InventoryChangeInventory(SelectedGoods.Gid, SelectedGoods.Inventory, newInventory, UserName);
                if (Resualt)
                {
                    // Rebuilding the collection from the same items raises the ListGoodsModel
                    // change notice, so the grid refreshes and shows the inventory set a few lines
                    // below.
                    ListGoodsModel = new ObservableCollection<GoodsModel>(ListGoodsModel);
                    WareHousingRec.Add(new ExtendWarehousingRecordModel
                    {
                        Name = SelectedGoods.Name,
                        HandleType = OperationType,
                        Remark = SelectedGoods.Inventory + "/" + newInventory,
                        CreatedBy = UserName,
                        CreatedOn = CacheData.StampToDateTime(),
                        Number = number,
                    });

                    // The local item is updated only after the record has captured the old value
                    // for its Remark.
                    SelectedGoods.Inventory = newInventory;
                    Cache.IsRefreshGoods = true;  //通知其他界面刷新商品缓存
                }

                // The print job is queued even when the change failed, but it prints nothing then,
                // because the list was cleared and stays empty.
                PrintInvoice(WareHousingRec);  //打印凭条记录                
                WareHousingRec = null; //已打印，清空历史记录
                Number = string.Empty;
                CloosDialogWin();  //关闭对话框 
                // The values are passed in as captured here, so the message describes this
                // operation even if the user picks other goods meanwhile.
                ShowMessages(Resualt, SelectedGoods, OperationType, number);
            };
            actionOperation.BeginInvoke(null, null);  
           
        }
        
        //展示弹出框消息
        private void ShowMessages(bool Resualt,GoodsModel SelectedGoods,bool OperationType,int Number)
        {
            // With no goods there is no name to show, so no message appears.
            if (SelectedGoods == null)
                return;
            if (Resualt)
            {
                // The direction flag chooses between the "out of stock succeeded" and "into stock
                // succeeded" texts; both add the quantity.
                if (OperationType)
                {
                    Messages.ShowMessage(SelectedGoods.Name + "出库成功！" + "数量：" + Number);                    
                }
                else
                {
                    Messages.ShowMessage(SelectedGoods.Name + "入库成功！" + "数量：" + Number);                    
                }
            }
            else
            {
                // A failure shows a retry message for the same direction and leaves the inventory
                // as it was.
                if (OperationType)
                {
                    Messages.ShowMessage(SelectedGoods.Name + "出库失败！请重试！");
                    return;
                }
                Messages.ShowMessage(SelectedGoods.Name + "入库失败！请重试！");
            }
        }
        #endregion

        #region 弹出入库对话框
        RelayCommand _popPutInWinCmd;
        public RelayCommand PopPutInWinCmd
        {
            get
            {
                if (_popPutInWinCmd == null)
                    _popPutInWinCmd = new RelayCommand(p => PopPutInWin(p));
                return _popPutInWinCmd;
            }
        }  
        public void PopPutInWin(object goodsObject)
        {
            // False marks the dialog as stock-in before it opens, and Operation reads this flag
            // later.
            OperationType = false;
            ShowOperationDialog(goodsObject);
        }
        #endregion

        #region 弹出出库对话框
        RelayCommand _popPutOutWinCmd;
        public RelayCommand PopPutOutWinCmd
        {
            get
            {
                if (_popPutOutWinCmd == null)
                    _popPutOutWinCmd = new RelayCommand(p => PopPutOutWin(p));
                return _popPutOutWinCmd;
            }
        }
        #endregion


        public void PopPutOutWin(object goodsObject)
        {
            // True marks the dialog as stock-out before it opens.
            OperationType = true;
            ShowOperationDialog(goodsObject);
        }

        private void ShowOperationDialog(object goodsObject)
        {
            SelectedGoods = (GoodsModel)goodsObject;
            // The highlight on every listed item is cleared in parallel, and only an item whose
            // Gid equals the selected goods' Gid is marked.
            ListGoodsModel.AsParallel().ForAll(x =>
            {
                x.IsGoodsSelected = false;
                if (x.Gid == SelectedGoods?.Gid)
                    x.IsGoodsSelected = true;
            });

            // A null argument still clears the selection above, but no dialog opens.
            if (goodsObject == null)
                return;
            Number = string.Empty;
            TYWin4InventoryInOut win = new TYWin4InventoryInOut(this);
            // ShowDialog blocks until the in/out window closes; the window receives this view
            // model so it can bind Number and OperationCommand.
            win.ShowDialog();
        }
        #endregion

        #region 查询

        #region 查询条件
        string _condition;
        public string Condition
        {
            get { return _condition; }
            set
            {
                // Setting the text to empty drops the shared filter, so the next page load lists
                // all goods again; any other value leaves the filter alone until a search runs.
                if (value == string.Empty)
                    where = null;
                _condition = value;
                OnPropertyChanged("Condition");
            }
        }
        #endregion

        #region 执行模糊查询
        RelayCommand _researchGoodsCmd;
        public RelayCommand ResearchGoodsCmd
        {
            get
            {
                if (_researchGoodsCmd == null)
                    _researchGoodsCmd = new RelayCommand(p => ResearchGoods());
                return _researchGoodsCmd;
            }
        }
        private void ResearchGoods()
        {
            if (string.IsNullOrEmpty(Condition))
                return;
            string condition = Condition;
            // A condition made only of ASCII letters is treated as a short-code search; anything
            // else, digits or other characters included, searches by number and name.
            Regex reg = new Regex("^[a-zA-Z]+$");
            //判断是否是英文
            if (reg.IsMatch(Condition))//拼音搜索
            {
                // Case is ignored on both sides, so "Ab" matches a ShortCode such as "xABy"; goods
                // with no ShortCode never match.
                condition = condition.ToLower(); 
               where = (g => !string.IsNullOrEmpty(g.ShortCode) && g.ShortCode.ToLower().IndexOf(condition) >= 0);
            }
            else//商品名称搜索
                where = (g => g.Number.StartsWith(condition) || g.Number.EndsWith(condition) || g.Name.IndexOf(condition) >= 0);
            // A new search always restarts at the first page.
            SetPageControlUC();
        }
        #endregion

        #region 取消查询
        RelayCommand _cancelResearchCmd;
        public RelayCommand CancelResearchCmd
        {
            get
            {
                if (_cancelResearchCmd == null)
                    _cancelResearchCmd = new RelayCommand(p => CancelResearch());
                return _cancelResearchCmd;
            }
        }
        private void CancelResearch()
        {
            // Clearing the text already drops the filter, and setting where again keeps the reset
            // explicit before the first page is reloaded.
            Condition = string.Empty;
            where = null;
            SetPageControlUC();
        }
        #endregion

        #endregion

        #region 返回
        RelayCommand _myNavBackCmd;
        public RelayCommand MyNavBackCmd
        {
            get
            {
                if (_myNavBackCmd == null)
                    _myNavBackCmd = new RelayCommand(p => NavBack(p));
                return _myNavBackCmd;
            }
        }
        RelayCommand _NavhomeCommand;
        public RelayCommand NavhomeCommand
        {
            get
            {
                if (_NavhomeCommand == null)
                    _NavhomeCommand = new RelayCommand(OnNavhomeCommand);
                return _NavhomeCommand;
            }
        }

        private void OnNavhomeCommand(object parameter)
        {
            Dictionary<string, object> objParm = new Dictionary<string, object>();
            // The "navid" entry in the dictionary tells the command passed to InitWindow where to
            // go.
            objParm.Add("navid", "H001001");
            NavBackCmd.Execute(objParm);
        }

        private void NavBack(object para)
        {
            // Leaving the screen prints any pending records first, then clears them so they are
            // not printed a second time.
            PrintInvoice(WareHousingRec);  //打印凭条记录 
            WareHousingRec = null; //清空历史记录
            OnNavhomeCommand(null);
        }
        #endregion

        #region 数据列表分页
        BaseMultiPagerVModel _pagerVModel;
        public BaseMultiPagerVModel PagerVModel
        {
            get
            {
                if (_pagerVModel == null)
                    _pagerVModel = new BaseMultiPagerVModel(PageIndex);
                return _pagerVModel;
            }
            set
            {
                _pagerVModel = value;
            }
        }

        #region 数据分页事件
        public void PageIndex(object para)
        {
            PageIndexPrivate(para);
        }

        private  void SetPageControlUC()
        {
            // Goes back to page 0 and loads that page asynchronously on a thread-pool thread
            // through the pager's callback.
            PagerVModel.PageIndex = 0;
            PagerVModel.AcPageIndex = PageIndexPrivate;
            PagerVModel.AcPageIndex.BeginInvoke(null, null,null);
        }

        private void PageIndexPrivate(object para)
        {
            if (where != null)
            {
                // The page is ordered by CreatedOn and sliced by size and index; with PageSize 10
                // and PageIndex 2 it skips 20 and takes items 20 to 29. The JSON round trip gives
                // the grid new GoodsModel objects instead of the cached ones.
                ListGoodsModel = JsonHelper.JsonDe<ObservableCollection<GoodsModel>>(JsonHelper.JsonSe(
                                                                        Cache.ProductListByNotDelete.AsQueryable()
                                                                         .Where(where).OrderBy(g => g.CreatedOn)
                                                                         .Skip(PagerVModel.PageSize * (PagerVModel.PageIndex))
                                                                         .Take(PagerVModel.PageSize).ToList()));
                // The total number of matches, not the page count, is given to the pager so it can
                // compute its pages.
                PagerVModel.PageDataCount = Cache.ProductListByNotDelete.AsQueryable().Where(where).Count();
            }
            else
            {
                ListGoodsModel = JsonHelper.JsonDe<ObservableCollection<GoodsModel>>(JsonHelper.JsonSe(
                                                                         Cache.ProductListByNotDelete.AsQueryable()
                                                                         .OrderBy(g => g.CreatedOn)
                                                                         .Skip(PagerVModel.PageSize * (PagerVModel.PageIndex))
                                                                         .Take(PagerVModel.PageSize).ToList()));
                PagerVModel.PageDataCount = Cache.ProductListByNotDelete.AsQueryable().Count();
            }
        }
        #endregion
        #endregion
        /// <summary>
        /// Static, so every instance of this view model shares one filter; a search on one instance
        /// also changes what another instance loads.
        /// </summary>
        static Expression<Func<GoodsModel,bool>> where = null;
    }
}
