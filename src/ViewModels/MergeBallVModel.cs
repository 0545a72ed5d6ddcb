/*
 * Merges one or more source orders into the order on a chosen target table. LoadData reads the
 * open type of the first source order. It keeps as candidates only the cached tables in the
 * matching status whose order has no phone, shows the source table names, and preselects the main
 * window's current table if it is a candidate. Clicking a table makes it the single selection and
 * CurrentTableInfo. The confirm command sends every source order id and the target order id to
 * OrderBll.MergeOrder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Common.Validates;
using TelteTix.Billards.Model;
using TelteTix.Billards.TYControls;

namespace TelteTix.Billards.PC.ViewModels
{
    public class MergeBallVModel : BaseVModel
    {
        #region 属性
        OrderBll _orderBll = new OrderBll();

        #region CurrentTableInfo -> 当前选中球台信息
        /// <summary>
        /// 当前选中球台信息
        /// </summary>
        private BallTablesModel _currentTableInfo;
        /// <summary>
        /// 当前选中球台信息
        /// </summary>
        public BallTablesModel CurrentTableInfo
        {
            get { return _currentTableInfo; }
            set
            {
                _currentTableInfo = value;
                OnPropertyChanged("CurrentTableInfo");
            }
        }
        #endregion

        #region OriginalTableInfo -> 原始球桌数据(IsSelected必须是绑定VM的进行选择)
        /// <summary>
        /// 原始球桌数据
        /// </summary>
        private ObservableCollection<BallTablesModel> _originalTableInfo;

        /// <summary>
        /// 原始球桌数据
        /// </summary>
        public ObservableCollection<BallTablesModel> OriginalTableInfo
        {
            get
            {
                // Copies _ballTables on first read. LoadControl replaces the collection with a
                // fresh copy on every load.
                if (_originalTableInfo == null)
                {
                    _originalTableInfo = new ObservableCollection<BallTablesModel>(_ballTables);
                }
                return _originalTableInfo;
            }
            set
            {
                _originalTableInfo = value;
                OnPropertyChanged("OriginalTableInfo");
            }
        }
        #endregion

        #region OriginalOrderInfo -> 需要合并的订单
        /// <summary>
        /// 需要合并的订单
        /// </summary>
        public List<OrdersModel> OriginalOrderInfo { get; set; }
        #endregion

        #region FormTableName -> 来自于哪些球台
        /// <summary>
        /// 来自于哪些球台
        /// </summary>
        private string _formTableName;
        /// <summary>
        /// 来自于哪些球台
        /// </summary>
        public string FormTableName
        {
            get { return _formTableName; }
            set
            {
                _formTableName = value;
                OnPropertyChanged("FormTableName");
            }
        }
        #endregion

        #region MergeBallCommand
        /// <summary>
        /// 合并转台(确认)
        /// </summary>
        private RelayCommand _mergeBallCommand;
        /// <summary>
        /// 合并转台(确认)
        /// </summary>
        public RelayCommand MergeBallCommand
        {
            get { return _mergeBallCommand ?? (_mergeBallCommand = new RelayCommand(AffirmMerge)); }
        }
        #endregion

        #endregion
        private OpenTableTypeTemp _openType = OpenTableTypeTemp.HalfHour;
        TableStatus _tbStatus = TableStatus.SettlementInProgress;
        private List<BallTablesModel> _ballTables;
        /// <summary>
        /// 控件加载
        /// </summary>
        private void LoadControl()
        {
            // Only the first source order decides the type, so every source is treated as having
            // that open type.
            _openType = (OpenTableTypeTemp)OriginalOrderInfo[0].OpenTableType;
            // 时租开台 maps to SettlementInProgress, 套餐开台 to GroupSettlement, and 练球开台 to WholeDay.
            // Any other type keeps the previous _tbStatus, which starts as SettlementInProgress.
            switch (_openType)
            {
                case OpenTableTypeTemp.时租开台:
                    _tbStatus = TableStatus.SettlementInProgress;
                    break;
                case OpenTableTypeTemp.套餐开台:
                    _tbStatus = TableStatus.GroupSettlement;
                    break;
                case OpenTableTypeTemp.练球开台:
                    _tbStatus = TableStatus.WholeDay;
                    break;
            }
            // A candidate must have exactly that status byte and an empty or null OpenTablePhone
            // on its order.
            _ballTables = Cache.BallTablesList.Where(b => b.Status == (byte)_tbStatus && string.IsNullOrEmpty(b.OrderModelInfo.OpenTablePhone)).ToList();
            OriginalTableInfo = new ObservableCollection<BallTablesModel>(_ballTables);
        }

        private void SetName()
        {
            if (OriginalOrderInfo != null)
            {
                List<string> nameList = OriginalOrderInfo.Select(t => t.TableName).ToList();
                // Source tables "A1" and "A2" show as "A1,A2".
                FormTableName = string.Join(",", nameList);
            }
        }

        /// <summary>
        /// 页面数据加载
        /// </summary>
        public override void LoadData()
        {
            // OriginalOrderInfo must be set before LoadData. An empty list leaves the candidates
            // and names unloaded.
            if (OriginalOrderInfo.Count <= 0)
            {
                return;
            }
            LoadControl();
            SetName();
            // The main window's current table is preselected only if its Gid is among the
            // candidates.
            if (this.OriginalTableInfo.Count(b => b.Gid == MainWindowVModel.CurrentModel.Gid) > 0)
            {
                SetCurrentModel(MainWindowVModel.CurrentModel);
            }
        }

        /// <summary>
        /// The target must carry an order. mergedCount is filled by MergeOrder. On failure, a count
        /// of 5 or more is reported as over the five-order limit, and any smaller count as a plain
        /// failure.
        /// </summary>
        private void AffirmMerge()//点击确认按钮后的动作
        {
            try
            {
                if (OriginalOrderInfo == null)
                {
                    Messages.ShowMessage("请选择源球台");
                    return;
                }
                if (CurrentTableInfo == null || CurrentTableInfo.OrderModelInfo == null)
                {
                    Messages.ShowMessage("请选择要合并的球台");
                    return;
                }

                int mergedCount = 0;
                if (_orderBll.MergeOrder(
                    OriginalOrderInfo.Select(b => b.OrId).ToList(),
                    CurrentTableInfo.OrderModelInfo.OrId, ref mergedCount))
                {
                    Messages.ShowMessage("合并成功！");
                    NavBackCmd.Execute(null);//点击确认按钮后合并成功后跳出该界面，如果不加这一句则需要手动的重新进入界面
                }
                else
                {
                    if (mergedCount >= 5)
                    {
                        Messages.ShowMessage("合并的订单不能超过5个！");
                    }
                    else
                    {
                        Messages.ShowMessage("合并失败！");
                    }

                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("AffirmMerge", ex,true);
            }
        }


        private RelayCommand _MouseDownCommand;
        /// <summary>
        /// 选中或取消选中球台
        /// </summary>
        public RelayCommand MouseDownCommand
        {
            get { return _MouseDownCommand ?? (_MouseDownCommand = new RelayCommand(OnMouseDown)); }
        }
        private void OnMouseDown(object paramater)
        {
            BallTablesModel ballTableInfo = (BallTablesModel)paramater;
            // The toggle is overwritten by SetCurrentModel. A clicked candidate always ends up
            // selected, so a second click does not deselect it.
            ballTableInfo.IsSelected = !ballTableInfo.IsSelected;
            SetCurrentModel(ballTableInfo);
        }

        private void SetCurrentModel(BallTablesModel model)
        {
            Guid gid = model.Gid;
            // Clears every candidate and selects only the one with the same Gid, in parallel over
            // the items. If the model is not in the list, nothing stays selected and
            // CurrentTableInfo is unchanged.
            this.OriginalTableInfo.AsParallel().ForAll(x =>
                {
                    x.IsSelected = false;
                    if (gid == x.Gid)
                    {
                        x.IsSelected = true;
                        this.CurrentTableInfo = model;
                    }
                });
        }

        private void UpdateStatus(Guid result)
        {
            // Only Guid.Empty shows the failure message; any other value does nothing.
            if (result == Guid.Empty)
            {
                Messages.ShowMessage("合并失败，请重试!");
                return;
            }
        }
    }
}
