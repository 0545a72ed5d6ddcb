/*
 * Moves a table's open order onto another free table. LoadData with two arguments must run first:
 * it takes the table list, the source table, the parent view model and the parent's refresh method
 * name from the dictionary. A click goes through SetCurrentBall, which accepts only free tables
 * without segments and keeps at most one selected as the destination. SwitchBall confirms and asks
 * FrontBll to record the switch; then UpdateStatus moves order and timing state from source to
 * destination, the parent refresh is invoked by reflection, the operation is logged and the view
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model;
using TelteTix.Billards.TYControls;

namespace TelteTix.Billards.PC.ViewModels
{
    public class ZhuanTaiVModel : BaseVModel
    {
        #region 属性
        /// <summary>
        /// One FrontBll instance serves every switch made from this view model.
        /// </summary>
        FrontBll _frontBll = new FrontBll();
        /// <summary>
        ///球台集合 /// </summary>
        private ObservableCollection<BallTablesModel> _observBallTables;
        /// <summary>
        /// 球台集合
        /// </summary>
        public ObservableCollection<BallTablesModel> ObservBallTables
        {
            get { return _observBallTables; }
            set { _observBallTables = value; OnPropertyChanged("ObservBallTables"); }
        }

        /// <summary>
        /// 目的台
        /// </summary>
        private BallTablesModel _currentTableInfo;

        /// <summary>
        /// 目的台
        /// </summary>
        public BallTablesModel CurrentTableInfo
        {
            get { return _currentTableInfo; }
            set { _currentTableInfo = value; OnPropertyChanged("CurrentTableInfo"); }
        }

        /// <summary>
        /// The table the order is moved away from, taken from currentball; CurrentTableInfo is the
        /// destination.
        /// </summary>
        private BallTablesModel _originalTableInfo; 
        public BallTablesModel OriginalTableInfo
        {
            get
            {
                return _originalTableInfo;
            }

            set
            {
                _originalTableInfo = value;
                OnPropertyChanged("OriginalTableInfo");
            }
        }

        /// <summary>
        /// 父页面
        /// </summary>
        private BaseVModel parentVM;

        /// <summary>
        /// 父页面刷新方法名
        /// </summary>
        private string methodName;
        #endregion
         

        public override void LoadData()
        {
        }
        public void LoadData(RelayCommand navback,object para)
        {
            NavBackCmd = navback;
            Dictionary<string, object> dict = (Dictionary<string, object>)para;
            IEnumerable<BallTablesModel> ballTables = (IEnumerable<BallTablesModel>)dict["balltables"];
            // Wrapped in a new collection holding the same table objects, so selection flags set
            // here show on those objects.
            ObservBallTables = new ObservableCollection<BallTablesModel>(ballTables);
            OriginalTableInfo = (BallTablesModel)dict["currentball"];
            // Cleared so a destination from an earlier use is never reused.
            CurrentTableInfo = null;
            parentVM = (BaseVModel)dict["parentVM"];
            methodName = (string)dict["refreshName"];
        }
        #region 命令
        private RelayCommand _switchBallCommand;
        /// <summary>
        /// 转台命令
        /// </summary>
        public RelayCommand SwitchBallCommand
        {
            get
            {
                return _switchBallCommand ?? (_switchBallCommand = new RelayCommand(SwitchBall));
            }
        }

        private RelayCommand _mouseDownCommand;
        /// <summary>
        /// 单击转台命令
        /// </summary>
        public RelayCommand MouseDownCommand
        {
            get
            {
                return _mouseDownCommand ?? (_mouseDownCommand = new RelayCommand(SetCurrentBall));
            }
        }
        #endregion

        /// <summary>
        /// 单击转台
        /// </summary>
        private void SetCurrentBall(object obj)
        {
            BallTablesModel model = (BallTablesModel)obj;
            // Clicks on occupied tables or on tables with segments are ignored, so only a free
            // table can become the destination.
            if (model.Status != (Byte)TableStatus.STATUS_FREE || model.IsWaveClock)
            {
                return;
            }
            // A second click toggles the selection off and leaves no destination.
            model.IsSelected = !model.IsSelected;
            CurrentTableInfo = model.IsSelected ? model : null;
            //将之前选择的台取消选择
            ObservBallTables.Where(b => b.Gid != model.Gid && b.IsSelected == true).AsParallel().ForAll(x => { x.IsSelected = false; });
        }

        /// <summary>
        /// 转台
        /// </summary>
        private void SwitchBall()
        {
            MessageInfo msginfo = new MessageInfo();
            // Confirmation is asked before the destination check, so the user confirms even when
            // no destination is chosen yet.
            if (!Messages.ShowMessageDialog("确定要转台吗？"))
            {
                return;
            }
            if (CurrentTableInfo == null)
            {
                Messages.ShowMessage("请选择目的台");
                return;
            }
            msginfo.MakeMessageInfo("[订单号]:" + OriginalTableInfo.OrderId);
            // Passes the source and destination ids, the source's last switch id, the current time
            // and the order id; an empty Guid returned means the switch failed, and nothing local
            // changes.
            Guid swithId = _frontBll.SwitchBallTable(OriginalTableInfo.Gid, CurrentTableInfo.Gid, OriginalTableInfo.LastSwitchId, CacheData.StampToDateTime(), OriginalTableInfo.OrderId);
            if (swithId == Guid.Empty)
            {
                //转台失败
                Messages.ShowMessage("转台失败，请重试!");
                return;
            }
            //转台成功
            Messages.ShowMessage("转台成功!");
            msginfo.MakeMessageInfo("[转前球台]:" + this.OriginalTableInfo.Gid);
            msginfo.MakeMessageInfo("[转后球台]:" + this.CurrentTableInfo.Gid);
            // Local state is updated only after the switch is recorded, and before the parent
            // refresh, so the parent sees the moved order.
            UpdateStatus(swithId);
            // The parent's public method named methodName is called with the destination table and
            // the parent; an unknown name leaves method null, and Invoke throws.
            MethodInfo method = parentVM.GetType().GetMethod(methodName);
            method.Invoke(parentVM, new object[] { CurrentTableInfo, parentVM });
            //调用 转台日志记录
            LogHelper.UIOperLogAsync(new UILogModel()
            {
                Entity = this,
                MethodName = "SwitchBall",
                MethodFuction = "确认转台",
                JsonParams = OriginalTableInfo.Gid,
                ResInfo = swithId,
                UserName = Cache.UserInfo.UserName,
                UserID = Cache.UserInfo.UsId.ToString(),
                ClassName = "ZhuanTaiVModel",
                Message = msginfo.theMessageInfo
            }, false);
            // Returns to the previous view only after the parent has been refreshed.
            NavBackCmd.Execute(null);

        }

        /// <summary>
        /// 更新转台之后的状态
        /// </summary>
        /// <param name="swithId"></param>
        private void UpdateStatus(Guid swithId)
        {
            //去掉选择
            Cache.BallTablesList.AsParallel().ForAll(x => { x.IsSelected = false; });
            //目的台
            BallTablesModel destBallTable = CurrentTableInfo;
            // destBallTable and CurrentTableInfo are one object, so each double assignment below
            // sets one value once; the destination takes the segment flag, timing and order from
            // the source.
            destBallTable.IsSelected = true;
            destBallTable.IsWaveClock = CurrentTableInfo.IsWaveClock = OriginalTableInfo.IsWaveClock;
            destBallTable.TimingTime = CurrentTableInfo.TimingTime = OriginalTableInfo.TimingTime;
            destBallTable.IsTiming = CurrentTableInfo.IsTiming = OriginalTableInfo.IsTiming;
            // Requires OriginalTableInfo.OrderModelInfo to be non-null; the order id comes from
            // that model rather than from OriginalTableInfo.OrderId.
            destBallTable.OrderId = CurrentTableInfo.OrderId = OriginalTableInfo.OrderModelInfo.OrId;
            destBallTable.OrderModelInfo = OriginalTableInfo.OrderModelInfo;
            destBallTable.LastSwitchId = CurrentTableInfo.LastSwitchId = swithId;
            // The destination's start time is the moment of the switch, not the order's original
            // start.
            destBallTable.StartTime = CurrentTableInfo.StartTime = CacheData.StampToDateTime();
            // Status follows the order's open-table type through TableStatusManagement rather than
            // a fixed value.
            destBallTable.Status = CurrentTableInfo.Status = (Byte)TableStatusManagement.ReturnTableStatus((OpenTableTypeTemp)OriginalTableInfo.OrderModelInfo.OpenTableType);
            //源台
            BallTablesModel originalBallTable = OriginalTableInfo;
            // The source is reset only after every destination field has been copied, since those
            // copies read the source's values; its OrderModelInfo is left in place.
            originalBallTable.OrderId = OriginalTableInfo.OrderId = Guid.Empty;
            originalBallTable.LastSwitchId = OriginalTableInfo.LastSwitchId = Guid.Empty;
            originalBallTable.StartTime = OriginalTableInfo.StartTime = null;
            originalBallTable.Status = OriginalTableInfo.Status = (Byte)TableStatus.STATUS_FREE;
            originalBallTable.IsWaveClock = OriginalTableInfo.IsWaveClock = false;
            originalBallTable.TimingTime = OriginalTableInfo.TimingTime = 0;
            originalBallTable.IsTiming = OriginalTableInfo.IsTiming = false;
            //刷新定时通知
            Cache.IsRefreshNotifies = true;
        }
    }
}
