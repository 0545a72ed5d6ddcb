/*
 * Lists the watch records of the current table's orders that are still shown as not ended, one
 * page at a time, and lets the user end one. InitializeData clears the list and moves the pager to
 * the first page. For each record without an EndTime, GetDataByPage works out the time used so far
 * and the amount due so far. EndAttend calls the business layer on a background delegate, then
 * moves back to the UI dispatcher to show the outcome and reload the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Extend;
using TelteTix.Billards.PC.ViewModels.SubViewModels;
using TelteTix.Billards.TYControls;

namespace TelteTix.Billards.PC.ViewModels
{
    public class KanTaiJiLuVModel : SubViewBaseVModel
    {

        private BillradsBabyBll _BabyBll;

        private BillradsBabyBll BabyBll
        {
            get { return _BabyBll ?? (_BabyBll = new BillradsBabyBll()); }

        }
        private ObservableCollection<ExtendWatchBallRecordModel> _watchBallRecordList;



        public ObservableCollection<ExtendWatchBallRecordModel> WatchBallRecordList
        {
            get { return _watchBallRecordList ?? (_watchBallRecordList = new ObservableCollection<ExtendWatchBallRecordModel>()); }
            set { _watchBallRecordList = value; OnPropertyChanged("WatchBallRecordList"); }
        }

        public override void InitializeData(BallTablesModel balltablemodel, List<OrdersModel> OrdersList, RelayCommand BackCmd, List<OrdersModel> NoStatusOrderList)
        {
            base.InitializeData(balltablemodel, OrdersList, BackCmd, NoStatusOrderList);
            // Dropping the old list first means rows from a previously opened table are not shown
            // while the new data loads.
            WatchBallRecordList = null;
            EntranceJudge();
            PagerVModel.PageIndex = 0;
        }

        #region 数据列表分页支持
        /// <summary>
        /// 分页展示
        /// </summary>
        public override void GetDataByPage(int RowCount)
        {
            // RowCount is passed by reference so the call can fill in the total number of records
            // before it goes to the base pager.
            var watchRecords = BabyBll.GetUnEndWatchRecList(OrIdList, PagerVModel.PageSize, PagerVModel.PageIndex, ref RowCount);
            if (watchRecords == null)
                return;
            var disBll = new DiscountBll();
            foreach (var watchBallRecordModel in watchRecords)
            {
                // Open records get a running total: time from StartTime to the current time, and
                // an amount priced from the baby, the watch type and that time.
                if (watchBallRecordModel.EndTime == null)
                {
                    watchBallRecordModel.TempTotalTime = disBll.GetAllUsingTime(watchBallRecordModel.OrId, watchBallRecordModel.StartTime, CacheData.StampToDateTime());
                    watchBallRecordModel.WatchAmount = (decimal)BabyBll.CalculateUnEndAttend(watchBallRecordModel.BabyId,
                        watchBallRecordModel.WatchType, watchBallRecordModel.TempTotalTime);
                }

            }

            WatchBallRecordList = new ObservableCollection<ExtendWatchBallRecordModel>(watchRecords);
            // Row numbers continue across pages; for example page 3 of size 10 gets offset 20.
            this.AddRowNumbers(WatchBallRecordList, PagerVModel.PageSize * PagerVModel.PageIndex);


            base.GetDataByPage(RowCount);
        }
        #endregion

        #region 结束看台

        private RelayCommand _endAttendCmd;

        /// <summary>
        /// 启动结束看台命令
        /// </summary>
        public RelayCommand EndAttendCmd
        {
            get { return _endAttendCmd ?? (_endAttendCmd = new RelayCommand(EndAttend)); }
        }

        private void EndAttend(object para)
        {
            // The command parameter must be the clicked ExtendWatchBallRecordModel; with no
            // parameter nothing happens.
            if (para == null)
                return;


            // The business call runs off the UI thread through the delegate's BeginInvoke, so the
            // screen stays responsive while it works.
            var endAction = new Action(() =>
            {
                var wModel = (ExtendWatchBallRecordModel)para;
                // A failure that throws is logged and shown as a failed end.
                var isEnded = false;
                try
                {
                    // A false return or an exception both leave isEnded false, so either one is
                    // reported as a failed end.
                    isEnded = BabyBll.EndWatchTable(wModel.OrId, wModel.BabyId);
                }
                catch (Exception ex)
                {
                    LogHelper.ErrorLog("KanTaiJiLuVModel->EndAttend", ex, true);
                }
                // The message and the refresh touch bound UI state, so they are queued on the
                // application dispatcher rather than run on the worker.
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (isEnded)
                    {
                        Messages.ShowMessage("结束看台成功!");
                        // Invokes the pager's page callback asynchronously, so the ended record
                        // drops off the reloaded page.
                        PagerVModel.AcPageIndex.BeginInvoke(null, null, null);//刷新
                    }
                    else
                    {
                        Messages.ShowMessage("结束看台失败,请重试!");
                    }
                }));
            });

            endAction.BeginInvoke(null, null);
        }

        #endregion
    }
}
