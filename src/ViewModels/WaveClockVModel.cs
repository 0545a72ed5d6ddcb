/*
 * Records time segments for customer groups on a table's open order and can then settle the table.
 * LoadData with four arguments must run first: it stores the table, the navigation commands and
 * the parent dictionary, resets the customer choice, and loads the order's existing segments and
 * order details. Both commands read the checked group through YanZhen, then AddWaveClock builds a
 * segment from the last segment's end (or the order start) to now, saves it and appends it. After
 * a plain add, the parent's refresh method is called by reflection and the view returns; after a
 * settle, the table is reset and the settled order is passed on through NavAllCommand.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Model;
using TelteTix.Billards.TYControls;
using TelteTix.Billards.Common.Cache;
using System.Windows.Input;
using TelteTix.Billards.Common.Util;
using System.Windows.Documents;

namespace TelteTix.Billards.PC.ViewModels
{
    public class WaveClockVModel : BaseVModel
    {
        #region 属性

        #region 订单集合
        /// <summary>
        /// 订单集合
        /// </summary>
        private List<OrdersModel> orderlist = new List<OrdersModel>();
        #endregion

        /// <summary>
        /// 父页面参数
        /// </summary>
        private Dictionary<string, object> dicParent;

        #region 球台信息
        /// <summary>
        /// 球台信息
        /// </summary>
        private BallTablesModel _TableInfo;

        /// <summary>
        /// 球台信息对应
        /// </summary>
        public BallTablesModel TableInfo
        {
            get { return _TableInfo; }
            set { _TableInfo = value; OnPropertyChanged("TableInfo"); }
        }
        #endregion

        #region 刻钟集合
        private ObservableCollection<WaveClockModel> _waveClockLst;

        /// <summary>
        /// 刻钟集合
        /// </summary>
        public ObservableCollection<WaveClockModel> WaveClockLst
        {
            get { return _waveClockLst; }
            set { _waveClockLst = value; this.OnPropertyChanged("WaveClockLst"); }
        }
        #endregion

        #region 订单信息
        /// <summary>
        /// 订单信息
        /// </summary>
        private OrdersModel _OrderInfo;

        /// <summary>
        /// 订单信息
        /// </summary>
        public OrdersModel OrderInfo
        {
            get { return _OrderInfo; }
            // Unlike the other properties, this setter raises no change notification, so bindings
            // to OrderInfo do not update.
            set { _OrderInfo = value; }
        }
        #endregion

        #region 客户选择
        /// <summary>
        /// An empty string means no group is chosen; YanZhen fills it from IsCheckedItems just
        /// before each command acts.
        /// </summary>
        private string customerGroup = "";

        private Dictionary<string, bool> _IsCheckedItems;
        /// <summary>
        /// 客户选择
        /// </summary>
        public Dictionary<string, bool> IsCheckedItems
        {
            get
            {
                // Built on first read with keys A to E, all unchecked; YanZhen and ClearItem read
                // and reset these values by key.
                if (_IsCheckedItems == null)
                {
                    _IsCheckedItems = new Dictionary<string, bool>();
                    _IsCheckedItems.Add("A", false);
                    _IsCheckedItems.Add("B", false);
                    _IsCheckedItems.Add("C", false);
                    _IsCheckedItems.Add("D", false);
                    _IsCheckedItems.Add("E", false);
                }
                return _IsCheckedItems;
            }
            set
            {
                _IsCheckedItems = value;
             }
        }
        #endregion      

        #region 命令

        private RelayCommand _WaveClockCommand;
        /// <summary>
        /// 刻钟命令
        /// </summary>
        public RelayCommand WaveClockCommand
        {
            get
            {
                return _WaveClockCommand ?? (_WaveClockCommand = new RelayCommand(WaveClock));
            }
        }

        private RelayCommand _WaveClockJiesuanCommand;
        /// <summary>
        /// 刻钟结算命令
        /// </summary>
        public RelayCommand WaveClockJiesuanCommand
        {
            get
            {
                return _WaveClockJiesuanCommand ?? (_WaveClockJiesuanCommand = new RelayCommand(WaveClockJieSuan));
            }
        }


        /// <summary>
        /// 返回之前的页面
        /// </summary>
        public RelayCommand ReturnBack { get; set; }

         

        /// <summary>
        /// Set by LoadData; WaveClockJieSuan executes it with a dictionary holding navid and value1
        /// to move on with the settled order.
        /// </summary>
        public RelayCommand NavAllCommand { get; set; }
        #endregion

        #endregion

        /// <summary>
        /// 刻钟方法
        /// </summary>
        public void WaveClock()
        {
            if (TableInfo == null)
            {
                Messages.ShowMessage("没有球台信息，无法添加刻钟！");
                return;
            }
            //客户类型
            YanZhen();
            // When several groups are checked, YanZhen keeps the last checked key in enumeration
            // order, so only one group is recorded per segment.
            if (customerGroup == "")
            {
                Messages.ShowMessage("请选择客户类型!");
                return;
            }
            bool isAdded = AddWaveClock();
            if (isAdded)
            {
                Messages.ShowMessage("刻钟成功!");
                ClearItem();
                TableInfo.IsWaveClock = true;
                HomeVModel home = dicParent["parentVM"] as HomeVModel;
                string refreshName = (string)dicParent["refreshName"];
                // Looks up the public method named by refreshName on the parent and calls it with
                // this table and the parent itself; a name the parent lacks yields null from
                // GetMethod, and the Invoke call then throws.
                home.GetType().GetMethod(refreshName).Invoke(home, new object[] { TableInfo, home });
                ReturnBack.Execute(null);
            }
            else
            {
                Messages.ShowMessage("刻钟失败!");
            }
        }

        /// <summary>
        /// 刻钟结算
        /// </summary>
        public void WaveClockJieSuan()
        {
            if (TableInfo == null)
            {
                Messages.ShowMessage("没有球台信息，无法添加刻钟！");
                return;
            }
            //客户类型
            YanZhen();
            if (customerGroup == "")
            {
                Messages.ShowMessage("请选择客户类型!");
                return;
            }
            // Confirmation comes after validation and before anything is saved, so cancelling
            // leaves no segment behind.
            if (!Messages.ShowMessageDialog("确定刻钟并结算吗？"))
            {
                return;
            }
            //刻钟
            bool isAdded = AddWaveClock();
            if (isAdded)
            {
                OrdersModel collectOrderInfo = null;

                // A JSON round-trip copy is taken before settlement: ClearBallInfo later nulls
                // OrderModelInfo, and the copy still holds the order id needed for the check
                // below.
                BallTablesModel tableCopy = JsonHelper.JsonDe<BallTablesModel>(JsonHelper.JsonSe(TableInfo));

                //调动结算接口
                FrontBll frontBll = new FrontBll();
                // A non-zero result counts as success; collectOrderInfo is filled through the ref
                // argument and becomes the single entry of orderlist.
                int result = frontBll.CollectTable(TableInfo.Gid, TableInfo.OrderId, Convert.ToInt32(Cache.Merchant.MerId), ref collectOrderInfo, TerminalType.PC,"");
                //调用结算接口成功
                if (result != 0)
                {
                    orderlist.Clear();
                    orderlist.Add(collectOrderInfo);
                    //将客户类型checkbox清除
                    ClearItem();
                    ClearBallInfo(TableInfo);
                    TableInfo.IsWaveClock = false;
                    TableInfo.Status = (Byte)TableStatus.STATUS_FREE;
                    TableInfo.OrderId = Guid.Empty;
                    // When the order has produced no charge, the user is told so and the view
                    // returns without opening the next page.
                    bool isVeriable = new FrontBll().IsOrderVeriable(tableCopy.OrderModelInfo.OrId);
                    if (!isVeriable)
                    {
                        Messages.ShowMessage("球台未产生费用，无须结算");
                        NavBackCmd.Execute(null);
                        return;
                    }

                    this.NavAllCommand.Execute(new Dictionary<string, object>() { { "navid", "H001010" }, { "value1", orderlist } });


                }
                else
                {
                    Messages.ShowMessage("结算失败，请重试！");
                }
            }
            else
            {
                Messages.ShowMessage("刻钟失败!");
            }
        }

        /// <summary>
        /// 添加刻钟
        /// </summary>
        /// <returns></returns>
        private bool AddWaveClock()
        {
            try
            {
                // One timestamp serves as the segment end, creation and modification time, so all
                // three agree.
                DateTime nowTime = CacheData.StampToDateTime();
                DateTime startTime = OrderInfo.StartTime ?? DateTime.MinValue;
                if (WaveClockLst != null && WaveClockLst.Count > 0)
                {
                    // Segments run back to back: with saved segments ending at 14:00 and 15:30,
                    // the new one starts at 15:30; with none, it starts at the order start, and a
                    // missing time becomes DateTime.MinValue.
                    startTime = WaveClockLst.OrderBy(r => r.EndTime).LastOrDefault().EndTime ?? DateTime.MinValue;
                }
                WaveClockModel waveClock = new WaveClockModel();
                waveClock.OrId = TableInfo.OrderId;
                waveClock.StartTime = startTime;
                //记录换台信息
                if (OrderInfo.SwitchRecordList != null)
                {
                    var switchRecords = OrderInfo.SwitchRecordList.Where(o => o.SwitchType == 1).ToList();
                    //之前有换台记录 没有客户类型的话
                    if (switchRecords != null && switchRecords.Count > 0 && WaveClockLst.Count() <= 0)
                    {
                        waveClock.CusName = "无";
                    }else
                    {
                        waveClock.CusName = "客户" + customerGroup;
                    }
                }
                else
                {
                    waveClock.CusName = "客户" + customerGroup;
                }

                waveClock.MerId = Cache.Merchant.MerId;
                waveClock.EndTime = nowTime;
                // Whole minutes, truncated: 15:30:00 to 16:05:40 gives 35.
                waveClock.TotalTime = (int)(waveClock.EndTime.Value - waveClock.StartTime.Value).TotalMinutes;
                waveClock.CreatedOn = nowTime;
                waveClock.ModifiedOn = nowTime;
                waveClock.Gid = Guid.NewGuid();
                waveClock.CreatedBy = Cache.UserInfo.Name;
                // The segment is saved before the timing notify is touched; the notify reset below
                // runs whether or not the save succeeded.
                bool isAdded = new WaveClockBll().AddClock(waveClock);
                //TableInfo 对象找不到对应的通知，只能从全局拿
                NotifiesBll notifiesBll = new NotifiesBll();
                NotifiesModel timingNotify = notifiesBll.GetTimingNotifyByBtid(TableInfo.Gid);
                if (timingNotify != null)
                {
                    // The table's timing fields are cleared in memory only when the notify status
                    // change succeeds.
                    if (notifiesBll.ChangeNotifyStatus(timingNotify.Gid, NotifyType.NOTIFY_TIMING_TIME, 0))
                    {
                        TableInfo.TimingTime = 0;
                        TableInfo.IsTiming = false;
                    }
                }

                if (isAdded)
                {
                    WaveClockLst.Add(waveClock);
                    // The index is the 1-based position just taken in the list, e.g. 3 for the
                    // third segment.
                    waveClock.ShowPageIndex = WaveClockLst.Count;
                }
                return isAdded;
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown after the segment was saved, is logged and
                // reported as false.
                LogHelper.ErrorLog("WaveClockVModel->AddClock", ex, true);
            }
            return false;
        }

        /// <summary>
        /// 获取对应球台的刻钟信息
        /// </summary>
        private void GetWaveClockList()
        {
            List<WaveClockModel> waveClocks = new WaveClockBll().GetWaveClockLst(TableInfo.OrderId);
            WaveClockLst = new ObservableCollection<WaveClockModel>(waveClocks);
            AddRowNumbers(WaveClockLst, 0);
            // TotalTime is recomputed in whole minutes for each loaded segment; both times must be
            // present, or Value throws.
            WaveClockLst.AsParallel().ForAll(x =>
            {
                x.TotalTime = (int)(x.EndTime.Value - x.StartTime.Value).TotalMinutes;
            });

            // AddWaveClock reads StartTime and SwitchRecordList from this order, so it must be
            // loaded before either command runs.
            OrderInfo = new ProductBll().GetOrderInfo(TableInfo.OrderId);
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        /// <param name="ballCurrent">球台</param>
        /// <param name="returnBack">返回命令</param>
        public void LoadData(BallTablesModel ballCurrent, RelayCommand navAllCommand, RelayCommand returnBack, object para)
        {
            TableInfo = ballCurrent;
            // The commands and parent dictionary are stored before the null check, so navigation
            // back still works when no table was given.
            ReturnBack = returnBack;
            NavBackCmd = returnBack;
            this.NavAllCommand = navAllCommand;
            dicParent = (Dictionary<string, object>)para;
            // Resets any group left checked from an earlier use.
            ClearItem();
            if (TableInfo == null)
            {
                Messages.ShowMessage("没有球台信息，无法添加刻钟!");
                return;
            }
            GetWaveClockList();
        }
        /// <summary>
        /// 界面显示数据的获取
        /// </summary>
        public override void LoadData()
        {
        }
        /// <summary>
        /// RadioButton 选中后清除数据
        /// </summary>
        private void ClearItem()
        {
            // If no group is stored yet, the checked key is found first; that single key is then
            // removed and re-added as false, and the stored group is emptied. For example, with B
            // checked, B becomes false and customerGroup becomes empty.
            if (customerGroup != "" || IsCheckedItems != null)
            {
                if (IsCheckedItems != null && customerGroup == "")
                {
                    foreach (var item in IsCheckedItems)
                    {
                        if (item.Value)
                        {
                            customerGroup = item.Key;
                        }
                    }
                }
                var selected = customerGroup;
                IsCheckedItems.Remove(selected);
                IsCheckedItems.Add(selected, false);
                customerGroup = "";
            }
        }

        /// <summary>
        /// Puts the table object back into a free state and drops its order, switch and timing
        /// data; it changes only the in-memory model.
        /// </summary>
        private void ClearBallInfo(BallTablesModel ballModel)
        {
            ballModel.Status = (Byte)TableStatus.STATUS_FREE;
            ballModel.StartTime = null;
            ballModel.OrderId = Guid.Empty;
            ballModel.OrderModelInfo = null;
            ballModel.LastSwitchId = Guid.Empty;
            ballModel.ListSwitchRecord = null;
            ballModel.TimingTime = 0;
            ballModel.IsTiming = false;
            ballModel.PlayTime = null;
        }

        /// <summary>
        /// 验证
        /// </summary>
        private void YanZhen()
        {
            // Reset first so an earlier choice cannot survive when nothing is checked now.
            customerGroup = "";
            foreach (var item in IsCheckedItems)
            {
                if (item.Value)
                {
                    customerGroup = item.Key;
                }
            }
        }
    }
}
