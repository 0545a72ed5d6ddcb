/*
 * Base for table sub-views. It holds the selected table, the order lists passed in, the back
 * command and a pager. InitializeData fills these. EntranceJudge then builds OrIdList from the
 * first non-empty source: the orders, then the no-status orders, else the table's order, or, with
 * no table, the orders settled by now. The default pager calls SetPageControlUC, which runs
 * GetDataByPage on the thread pool. Subclasses override GetDataByPage or replace the pager.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using TelteTix.Billards.Model;
using TelteTix.Billards.PC.ViewModels;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common;
using TelteTix.Billards.TYControls;
using TelteTix.Billards.Common.Util;

namespace TelteTix.Billards.PC.ViewModels.SubViewModels
{
    public class SubViewBaseVModel : BaseVModel
    {
        internal QiuTaiJiLuVModel parentVM;
        private BaseMultiPagerVModel _pagerVModel = null;
        public virtual BaseMultiPagerVModel PagerVModel
        {
            // The pager gets SetPageControlUC as its callback, so page changes reach
            // GetDataByPage.
            get { return _pagerVModel ?? (_pagerVModel = new BaseMultiPagerVModel(SetPageControlUC)); }
            set { _pagerVModel = value; }
        }
        public void SetPageControlUC(object para)
        {
            // Always 0 when passed. The base GetDataByPage only resets the pager total to it.
            int RowCount = 0;
            ThreadPool.QueueUserWorkItem(delegate(object callBack)
            {
                // Runs on a thread-pool thread, so overrides also run off the UI thread.
                GetDataByPage(RowCount);
            });
        }
        public virtual void GetDataByPage(int RowCount)
        {
            PagerVModel.PageDataCount = RowCount;
        }

        private BallTablesModel _currentBallTableModel = null;
        /// <summary>
        /// 球台信息
        /// </summary>
        public BallTablesModel CurrentBallTableModel
        {
            get { return _currentBallTableModel; }
            set { _currentBallTableModel = value; OnPropertyChanged("CurrentBallTableModel"); }
        }

        #region 属性
        /// <summary>
        /// 可用球桌的订单
        /// </summary>
        private List<OrdersModel> _ordersList = null;

        /// <summary>
        /// 订单列表
        /// </summary>
        public List<OrdersModel> OrdersList
        {
            get { return _ordersList; }
            set { _ordersList = value; OnPropertyChanged("OrdersList"); }
        }

        /// <summary>
        /// 没有任何状态的订单
        /// </summary>
        private List<OrdersModel> _noStatusOrderList = null;

        /// <summary>
        /// 买单完成的无状态订单列表
        /// </summary>
        public List<OrdersModel> NoStatusOrderList
        {
            get { return _noStatusOrderList; }
            set { _noStatusOrderList = value; OnPropertyChanged("NoStatusOrderList"); }
        }

        /// <summary>
        /// 订单Id数组
        /// </summary>
        private List<Guid> _orIdList = null;

        /// <summary>
        /// 订单Id数组队列
        /// </summary>
        public List<Guid> OrIdList
        {
            // Never returns null. A null, including the one InitializeData sets, is replaced by a
            // new empty list on the next read.
            get { return _orIdList ?? (_orIdList = new List<Guid>()); }
            set { _orIdList = value; }
        }
        #endregion

        public virtual void InitializeData(BallTablesModel balltablemodel, RelayCommand BackCmd)
        {
            CurrentBallTableModel = balltablemodel;
            NavBackCmd = BackCmd;
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        /// <param name="balltablemodel">球台信息</param>
        /// <param name="OrdersList">订单对象</param>
        public virtual void InitializeData(BallTablesModel balltablemodel, List<OrdersModel> OrdersList, RelayCommand BackCmd, List<OrdersModel> NoStatusOrderList)
        {
            CurrentBallTableModel = balltablemodel;
            // Clears ids from an earlier use so EntranceJudge starts from an empty list.
            OrIdList = null;
            this.OrdersList = OrdersList;
            NavBackCmd = BackCmd;
            this.NoStatusOrderList = NoStatusOrderList;
        }

        /// <summary>
        /// 入口判断
        /// </summary>
        public void EntranceJudge()
        {
            // Ids are appended, so a second call without a new InitializeData adds the same ids
            // again.
            if (OrdersList != null && OrdersList.Count >= 1)
            {
                foreach (OrdersModel model in OrdersList)
                {
                    OrIdList.Add(model.OrId);
                }
            }
            else if (NoStatusOrderList != null && NoStatusOrderList.Count >= 1)
            {
                foreach (OrdersModel m in NoStatusOrderList)
                {
                    OrIdList.Add(m.OrId);
                }
            }
            else
            {
                if (CurrentBallTableModel == null)
                {
                    // With no table, the list is replaced by the orders settled as of the current
                    // time.
                    OrIdList = new OrderBll().GetSettlementedOrdersByTime(DateTime.Now);
                    return;
                }

                OrIdList.Add(CurrentBallTableModel.OrderId);
            }
        }
        public override void LoadData()
        {
            // Returns the pager to the first page whenever the view loads.
            PagerVModel.PageIndex = 0;
        }
    }
}
