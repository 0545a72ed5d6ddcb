/*
 * Shows the billiards babies for the current table one page at a time, and lets the operator
 * attach one to the table's order as a full-time or part-time attendant. InitializeData stores the
 * table and back command through the base class. It then sets the pager's AcPageIndex delegate to
 * LoadBabyData and runs it once on a background thread. Each of the two commands passes the
 * clicked baby to AddWatchTableRec on a background delegate. That method rejects duplicates, adds
 * the record through BillradsBabyBll, and sends its messages and the back navigation to the
 * dispatcher.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using TelteTix.Billards.Model;
using TelteTix.Billards.TYControls;
using TelteTix.Billards.Bll;
using TelteTix.Billards.PC.ViewModels.SubViewModels;
using TelteTix.Billards.Common;
using TelteTix.Billards.Common.Util;

namespace TelteTix.Billards.PC.ViewModels
{
    /// <summary>
    /// 看台VM
    /// </summary>
    public class KanTaiVModel : SubViewBaseVModel
    {
        #region 属性
        /// <summary>
        /// Created on first access through BabyBll and reused for every later query and insert.
        /// </summary>
        private BillradsBabyBll _babyBll = null;
        /// <summary>
        /// 球台宝贝
        /// </summary>
        public BillradsBabyBll BabyBll
        {
            get { return _babyBll ?? (_babyBll = new BillradsBabyBll()); }
        }

        private ObservableCollection<BilliardsBabyModel> _billiardBabyList = null;
        /// <summary>
        /// 球台宝贝列表
        /// </summary>
        public ObservableCollection<BilliardsBabyModel> BilliardBabyList
        {
            get { return _billiardBabyList; }
            set { _billiardBabyList = value; OnPropertyChanged("BilliardBabyList"); }
        }
        #endregion

        #region 初始化数据
        /// <summary>
        /// 初始化数据
        /// </summary>
        /// <param name="balltablemodel">球台信息</param>
        public override void InitializeData(BallTablesModel balltablemodel, RelayCommand BackCmd)
        {
            base.InitializeData(balltablemodel, BackCmd);
            // Loads the first page at once instead of waiting for a page change.
            SetPageControlUC();
        }

        /// <summary>
        /// 拿到数据列表
        /// </summary>
        /// <param name="PageSize">分页条数</param>
        /// <param name="PageIndex">分页索引</param>
        /// <param name="RowCount">数据总条数</param>
        private void LoadBabyData(int PageSize, int PageIndex, out int RowCount)
        {
            // Replaces the whole collection so the setter raises BilliardBabyList and bound lists
            // rebind. RowCount passes straight out from the query so the caller can set the pager
            // total.
            BilliardBabyList = new ObservableCollection<BilliardsBabyModel>(BabyBll.GetBilliradBabyList(Bll.Cache.Merchant.MerNumber.Value, PageSize, PageIndex, out RowCount));
        }
        #endregion

        #region 添加桌台宝贝记录

        /// <summary>
        /// WatchType is true for full-time and false for part-time, matching the two commands. It
        /// runs off the UI thread, so the duplicate and success messages go through
        /// Dispatcher.BeginInvoke. para must be a BilliardsBabyModel; any other type throws on the
        /// cast, and the catch logs it.
        /// </summary>
        private void AddWatchTableRec(bool WatchType, object para)
        {
            try
            {
                if (CurrentBallTableModel == null)
                {
                    Messages.ShowMessage("没有球台信息，无法添加看台！");
                    return;
                }
                BilliardsBabyModel baby = (BilliardsBabyModel)para;

                // A baby already serving this order is reported, and nothing is added.
                if (BabyBll.IsExist(CurrentBallTableModel.OrderId, baby.BabyId))
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Messages.ShowMessage("该球台宝贝已在为该球台服务!");
                    }));
                    return;
                }
                // A false result from AddRecord shows nothing. Only true shows the message and
                // navigates back.
                if (BabyBll.AddRecord(CurrentBallTableModel.OrderId, baby, WatchType))
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Messages.ShowMessage("球台宝贝添加成功！");
                        // Runs inside the dispatched action, so navigation happens on the UI
                        // thread after the message.
                        NavBackCmd.Execute(null);
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("KanTaiVModel-->AddWatchTableRec", ex,true);
            }
        }

        #endregion

        #region 兼职陪打

        private RelayCommand _partTimeAttendCmd = null;
        /// <summary>
        /// 兼职陪打
        /// </summary>
        public RelayCommand PartTimeAttendCmd
        {
            get { return _partTimeAttendCmd ?? (_partTimeAttendCmd = new RelayCommand(PartTimeAttend)); }
        }
        private void PartTimeAttend(object para)
        {
            // Null clicks are ignored before any background work starts.
            if (para == null)
            {
                return;
            }
            Action addAction = new Action(() =>
            {
                AddWatchTableRec(false, para);
            });
            // Delegate BeginInvoke queues the add on a thread-pool thread, so the command returns
            // at once with no callback.
            addAction.BeginInvoke(null, null);
        }

        #endregion

        #region 全职陪看

        private RelayCommand _fullTimeAttendCmd = null;
        /// <summary>
        /// 全职陪看
        /// </summary>
        public RelayCommand FullTimeAttendCmd
        {
            get { return _fullTimeAttendCmd ?? (_fullTimeAttendCmd = new RelayCommand(FullTimeAttend)); }
        }
        private void FullTimeAttend(object para)
        {
            if (para == null)
            {
                return;
            }
            Action addAction = new Action(() =>
            {
                AddWatchTableRec(true, para);
            });
            // Same as the part-time path, but passes true so the record is added as full-time.
            addAction.BeginInvoke(null, null);
        }

        #endregion

        #region 分页功能

        private BaseMultiPagerVModel _pagerVModel = null;
        /// <summary>
        /// Overrides the base pager with one built without the base SetPageControlUC callback.
        /// Paging here runs only through the AcPageIndex delegate set below.
        /// </summary>
        public override BaseMultiPagerVModel PagerVModel
        {
            get { return _pagerVModel ?? (_pagerVModel = new BaseMultiPagerVModel()); }
            set { _pagerVModel = value; OnPropertyChanged("PagerVModel"); }
        }
        private void SetPageControlUC()
        {
            // Captured by the closure. Each page load writes the row count here, and it is then
            // copied to PageDataCount.
            Int32 pagedatacount = 0;
            PagerVModel.AcPageIndex = delegate(object para)
            {
                LoadBabyData(PagerVModel.PageSize, PagerVModel.PageIndex, out pagedatacount);
                PagerVModel.PageDataCount = pagedatacount;
            };
            // Runs the first load on a thread-pool thread. Later calls of AcPageIndex reuse the
            // same closure and read the pager's current PageSize and PageIndex.
            PagerVModel.AcPageIndex.BeginInvoke(null, null, null);
        }
        #endregion
    }
}
