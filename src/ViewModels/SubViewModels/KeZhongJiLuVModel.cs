/*
 * Lists the clock charge records of a table and lets the user cancel one. InitializeData stores
 * the parent QiuTaiJiLuVModel, passes the rest to the base and resets the pager. The pager holds
 * PageIndex as its callback, which reloads through GetData. GetData picks the source list and
 * mode, and DataLoad fetches and pages on a background delegate. cancelledClockIds is shared by
 * these calls, so a cancelled record stays excluded on every later reload by this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelteTix.Billards.Model;
using TelteTix.Billards.Bll;
using System.Windows;
using System.Collections.ObjectModel;
using TelteTix.Billards.TYControls;
using TelteTix.Billards.Common.Util;

namespace TelteTix.Billards.PC.ViewModels.SubViewModels
{
    public class KeZhongJiLuVModel : SubViewBaseVModel
    {
        /// <summary>
        /// 刻钟记录分页辅助类
        /// </summary>
        private BaseMultiPagerVModel _PagerVModel;
        public override BaseMultiPagerVModel PagerVModel
        {
            // Created lazily with PageIndex as the callback the pager uses to load data.
            get { return _PagerVModel ?? (_PagerVModel = new BaseMultiPagerVModel(PageIndex)); }
            set { _PagerVModel = value; }
        }
        // 分页方法，根据当前台号、分页重新加载数据
        public void PageIndex(object obj)
        {
            Dictionary<string, int> dic = (Dictionary<string, int>)obj;
            var initPageCount = dic["PageSize"];
            var currentPageIndex = dic["PageIndex"];
            GetData(cancelledClockIds);
        }
        private bool _isShowReturn;

        public bool IsShowReturn
        {
            get { return _isShowReturn; }
            set
            {
                this._isShowReturn = value;
                this.OnPropertyChanged("IsShowReturn");
            }
        }

        private static KeZhongJiLuVModel _KeZhongVModel = new KeZhongJiLuVModel();
        private ProductBll _productBll = new ProductBll();
        /// <summary>
        /// 初始化变量
        /// </summary>
        private Visibility isVisibility;

        public Visibility IsVisibility
        {
            get { return isVisibility; }
            set
            {
                isVisibility = value;
                OnPropertyChanged("IsVisibility");
            }
        }
        private ObservableCollection<WaveClockModel> _waveClockList;
        public ObservableCollection<WaveClockModel> WaveClockList
        {
            get { return _waveClockList; }
            set
            {
                _waveClockList = value;
                this.OnPropertyChanged("WaveClockList");
            }
        }
        /// <summary>
        /// 刻钟记录页面初始化
        /// </summary>
        /// <param name="balltablemodel"></param>
        public void InitializeData(BallTablesModel balltablemodel, List<OrdersModel> orderList, RelayCommand BackCmd, List<OrdersModel> NostatusList, QiuTaiJiLuVModel vmodel)
        {
            parentVM = vmodel;
            base.InitializeData(balltablemodel, orderList, BackCmd, NostatusList);
            this.PagerVModel.PageIndex = 0;
        }
        /// <summary>
        /// Only grows: each successful cancel adds its Gid, and nothing shown clears it.
        /// </summary>
        private List<Guid> cancelledClockIds = new List<Guid>();//退掉的刻钟集合
        /// <summary>
        /// 获取刻钟列表
        /// </summary>
        private void GetData(List<Guid> excludeGids)
        {
            List<OrdersModel> list = new List<OrdersModel>();
            // NoStatusOrderList takes priority and loads in mode 2 with the return column hidden.
            // Otherwise OrdersList loads in mode 1. If both are null, nothing is fetched and
            // WaveClockList keeps its old rows.
            if (this.NoStatusOrderList != null)
            {
                this.IsVisibility = Visibility.Collapsed;
                this.IsShowReturn = false;
                list = this.NoStatusOrderList;
                DataLoad(list, 2, excludeGids);
            }
            else
            {
                this.IsVisibility = Visibility.Visible;
                this.IsShowReturn = true;
                if (this.OrdersList != null)
                {
                    list = this.OrdersList;
                    DataLoad(list, 1, excludeGids);
                }
            }

        }
        private void DataLoad(List<OrdersModel> list, int mode, List<Guid> excludeGids)
        {
            // The table is captured before the delegate runs, so the later null check uses the
            // table from when the load started.
            BallTablesModel ballModel = this.CurrentBallTableModel;
            Action act = () =>
            {
                WaveClockBll waveclockbll = new WaveClockBll();
                // PageDataCount is set from the count of the list that comes back, and the page is
                // then cut locally. For example, 13 records with size 5 on page 2 give
                // Skip(10).Take(3).
                List<WaveClockModel> tempList = waveclockbll.GetDatas(list, mode, PagerVModel.PageSize, PagerVModel.PageIndex, excludeGids);

                PagerVModel.PageDataCount = tempList.Count;
                tempList = tempList.Skip(PagerVModel.PageIndex * PagerVModel.PageSize).Take(PagerVModel.PageSize).ToList();
                WaveClockList = new ObservableCollection<WaveClockModel>(tempList);
                AddRowNumbers(WaveClockList, PagerVModel.PageSize * PagerVModel.PageIndex);
                // No records left on any page means the table has no clock charges left, so the
                // flag is cleared and the parent is told to refresh.
                if (PagerVModel.PageDataCount == 0)
                {
                    if (ballModel != null)
                    {
                        if (this.CurrentBallTableModel.IsWaveClock)
                        {
                            this.CurrentBallTableModel.IsWaveClock = false;
                            // Flagging the parent makes it treat the table's charges as changed.
                            this.parentVM.IsGoodsChanged = true;
                        }
                    }
                }

            };
            // The work runs on a thread pool thread, so the caller returns before WaveClockList is
            // replaced.
            act.BeginInvoke(null, null);
        }

        #region 刻钟记录退单

        /// <summary>
        /// 遗留刻钟退单 单击 命令
        /// </summary>
        private RelayCommand _cancelCommand;
        public RelayCommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(CancelClick)); }

        }
        /// <summary>
        /// 遗留刻钟退单方法
        /// </summary>
        /// <param name="pro"></param>
        public void CancelClick(object pro)
        {
            try
            {
                // A parameter that is not a WaveClockModel does nothing.
                WaveClockModel wclock = pro as WaveClockModel;
                if (wclock != null)
                {
                    // When the delete fails, the user sees a message and the list and exclusions
                    // stay as they were.
                    var deleted = new WaveClockBll().DelClock(wclock.Gid);
                    if (!deleted)
                    {
                        Messages.ShowMessage("退掉刻钟失败，请重试！");
                        return;
                    }
                    Messages.ShowMessage("退掉成功！");

                    // Adding the Gid before reloading hides the cancelled row even if the fetch
                    // still returns it.
                    cancelledClockIds.Add(wclock.Gid);
                    GetData(cancelledClockIds);
                }

            }
            catch (Exception e)
            {
                // Any exception is logged rather than rethrown to the command.
                LogHelper.ErrorLog("KeZhongJiLuVModel->CancelClick", e, true);
            }
        }

        #endregion
    }
}
