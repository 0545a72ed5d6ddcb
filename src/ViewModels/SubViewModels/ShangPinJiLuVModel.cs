/*
 * Lists the goods bought on a table's orders and lets the user return a whole line, take one off
 * or add one. InitializeData stores the parent and sets WindowType and the add button according to
 * whether a table is open, then runs EntranceJudge and resets the pager. Every quantity change
 * goes through UpdateChangedData. It sets the static IsBusy gate, flags the parent, runs
 * BuyBll.UpdateBuy on a background delegate, and reloads the page on success or shows an error
 * through the dispatcher. The gate clears when that work completes. Because IsBusy is static, one
 * pending change blocks these commands in every instance.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using TelteTix.Billards.Model;
using TelteTix.Billards.Bll;
using System.Collections.ObjectModel;
using TelteTix.Billards.TYControls;
using System.Windows.Controls;
using TelteTix.Billards.Common.Util;

namespace TelteTix.Billards.PC.ViewModels.SubViewModels
{
    public class ShangPinJiLuVModel : SubViewBaseVModel
    {
        #region 操作进行中时屏蔽按键
        /// <summary>
        /// Set by UpdateChangedData and cleared in its completion callback; while it is true, all
        /// three goods commands return at once.
        /// </summary>
        private static bool IsBusy = false;
        #endregion

        /// <summary>
        /// 商品记录集合
        /// </summary>
        private ObservableCollection<BuyModel> _buyRecordList;
        public ObservableCollection<BuyModel> BuyRecordList
        {
            get { return _buyRecordList ?? (_buyRecordList = new ObservableCollection<BuyModel>()); }
            set
            {
                _buyRecordList = value;
                this.OnPropertyChanged("BuyRecordList");
            }
        }

        #region 增加窗口类按键屏蔽处理
        private bool _isShowAddBtn = true;
        public bool IsShowAddBtn
        {
            get { return _isShowAddBtn; }
            set
            {
                this._isShowAddBtn = value;
                this.OnPropertyChanged("IsShowAddBtn");
            }
        }

        private int _WindowType;//0:开台 1:未开台
        public int WindowType
        {
            get { return _WindowType; }
            set
            {
                this._WindowType = value;
                this.OnPropertyChanged("WindowType");
            }
        }
        #endregion

        private ProductBll _productBll;
        private ProductBll ProductBll
        {
            get { return _productBll ?? (_productBll = new ProductBll()); }
        }
        private BuyBll _buyBll;
        private BuyBll BuyBll
        {
            get { return _buyBll ?? (_buyBll = new BuyBll()); }
        }

        private InventoryBll _inventoryBll;
        private InventoryBll InventoryBll
        {
            get { return _inventoryBll ?? (_inventoryBll = new InventoryBll()); }
        }

        /// <summary>
        /// 商品记录页面初始化
        /// </summary>
        /// <param name="balltablemodel"></param>
        public void InitializeData(BallTablesModel balltablemodel, List<OrdersModel> OrdersList, RelayCommand BackCmd, List<OrdersModel> NoStatusOrderList, QiuTaiJiLuVModel _parentVM)
        {
            this.parentVM = _parentVM; //退单自动刷新页面
            base.InitializeData(balltablemodel, OrdersList, BackCmd, NoStatusOrderList);
            BuyRecordList = null;
            WindowType = 0;
            IsShowAddBtn = true;
            // A null table means none is open. The add button is hidden and WindowType 1 makes
            // decreases ask for confirmation.
            if (this.CurrentBallTableModel == null)//表示未开台
            {
                this.IsShowAddBtn = false;
                this.WindowType = 1;
            }
            EntranceJudge();
            PagerVModel.PageIndex = 0;
        }

        /// <summary>
        /// 根据订单获取商品记录并分页。
        /// </summary>
        /// <param name="RowCount"></param>
        public override void GetDataByPage(int RowCount)
        {
            // The JSON round trip binds the grid to separate copies instead of the objects BuyBll
            // returned.
            BuyRecordList = JsonHelper.JsonDe<ObservableCollection<BuyModel>>(JsonHelper.JsonSe(BuyBll.GetTableBuyByPage(OrIdList, PagerVModel.PageSize, PagerVModel.PageIndex, out RowCount)));
            AddRowNumbers(BuyRecordList, PagerVModel.PageSize * PagerVModel.PageIndex);
            base.GetDataByPage(RowCount);
        }

        #region 退货

        /// <summary>
        /// 点击thumbs.up出现的退货命令
        /// </summary>
        private RelayCommand _returnGoodsCmd;
        public RelayCommand ReturnGoodsCmd
        {
            get
            {
                return _returnGoodsCmd ?? (_returnGoodsCmd = new RelayCommand(ReturnGoods));
            }
        }

        /// <summary>
        /// 退货功能
        /// </summary>
        /// <param name="para"></param>
        private void ReturnGoods(object para)
        {
            if (para == null || IsBusy)
            {
                return;
            }
            if (Messages.ShowMessageDialog("您确定要退掉所选的商品么？"))
            {
                // The change is the negative of the whole quantity, so a line of 3 is updated by
                // -3. This requires Number to have a value.
                UpdateChangedData((BuyModel)para, -(((BuyModel)para).Number.Value), true);
            }
        }

        #endregion

        #region 减少

        /// <summary>
        /// 点击thumbs.up出现的减少命令
        /// </summary>
        private RelayCommand _decreaseGoodsCmd;
        public RelayCommand DecreaseGoodsCmd
        {
            get
            {
                return _decreaseGoodsCmd ?? (_decreaseGoodsCmd = new RelayCommand(DecreaseGoods));
            }
        }

        /// <summary>
        /// 减少功能
        /// </summary>
        /// <param name="para"></param>
        private void DecreaseGoods(object para)
        {
            if (para == null || IsBusy)
            {
                return;
            }
            //如果减掉下一个数量是1或0，则直接退掉
            if (((BuyModel)para).Number <= 1 && ((BuyModel)para).Number != null)
            {
                ReturnGoods(para);
                return;
            }
            // With no table open (WindowType 1), taking one off is confirmed and treated as a
            // return. With a table open, it is applied at once.
            if (this.WindowType == 1)
            {
                if (Messages.ShowMessageDialog("您确定要退掉一个商品么？"))
                {
                    UpdateChangedData((BuyModel)para, -1, true);
                }
            }
            else
            {
                UpdateChangedData((BuyModel)para, -1, false);
            }
        }

        #endregion

        #region 增加

        /// <summary>
        /// 点击thumbs.up出现的增加命令
        /// </summary>
        private RelayCommand _increaseGoodsCmd;
        public RelayCommand IncreaseGoodsCmd
        {
            get
            {
                return _increaseGoodsCmd ?? (_increaseGoodsCmd = new RelayCommand(IncreaseGoods));
            }
        }

        /// <summary>
        /// 增加功能
        /// </summary>
        /// <param name="para"></param>
        private void IncreaseGoods(object para)
        {
            if (para == null || IsBusy)
            {
                return;
            }
            UpdateChangedData((BuyModel)para, 1, false);
        }

        #endregion

        /// <summary>
        /// 修改发生变化的数据
        /// </summary>
        /// <param name="SelecteBuyModel">修改的实体</param>
        /// <param name="change">变更数量</param>
        /// <param name="IsReturn">是否退单</param>
        private void UpdateChangedData(BuyModel SelecteBuyModel, int change, bool IsReturn)
        {
            // The gate is set before the async work starts, so further clicks are ignored until
            // the callback clears it.
            IsBusy = true;
            // The parent is flagged before the outcome is known.
            this.parentVM.IsGoodsChanged = true;
            Action act = () =>
            {
                var results = BuyBll.UpdateBuy(SelecteBuyModel, change);
                if (results)
                {
                    //重新读取页面数据库
                    int RowCount = 0;
                    // The reload runs on the same background thread that made the update.
                    GetDataByPage(RowCount);
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(
                  () =>
                  {
                      Messages.ShowMessage("操作失败!请联系系统服务人员！");
                  }));
                }
            };
            // The completion callback clears the gate once the delegate finishes, on success or
            // failure.
            act.BeginInvoke(new AsyncCallback(callback => { IsBusy = false; }), null);
        }
    }
}
