/*
 * Lists the available partners, those with MastStatus 0, page by page, and places a partner order
 * on the current table for the one the user picks. SetPageControlUC installs a page action on the
 * pager that reloads BillardMastList and the row count, and it runs that action once right away;
 * each later page change runs it again. Picking a partner runs AddMast off the UI thread. AddMast
 * refuses if the table already holds a partner with status 1; otherwise it stamps the table,
 * merchant, order and user on the partner, saves it, and reports the result through the
 * dispatcher.
 */
using System;
using System.Linq;
using TelteTix.Billards.Model;
using TelteTix.Billards.Bll;
using System.Collections.ObjectModel;
using TelteTix.Billards.TYControls;
using TelteTix.Billards.Common.Cache;
using System.Windows;

namespace TelteTix.Billards.PC.ViewModels
{
    public class PeiLianVModel : SubViewModels.SubViewBaseVModel
    {
        private MastBll _mastBll;
        public MastBll MastBll
        {
            get
            {
                return this._mastBll ?? (this._mastBll = new MastBll());
            }
        }

        private ObservableCollection<BillardMastModel> _billardMastList;
        public ObservableCollection<BillardMastModel> BillardMastList
        {
            get { return _billardMastList; }
            set
            {
                _billardMastList = value;
                OnPropertyChanged("BillardMastList");
            }
        }
        #region LoadData

        private void LoadMasterData(int PageSize, int PageIndex, out int RowCount)
        {
            // MastBll.GetMastList already pages and counts free partners only, so the status filter
            // here keeps every row.
            BillardMastList = new ObservableCollection<BillardMastModel>(MastBll.GetMastList(Cache.Merchant.MerId, PageSize, PageIndex, out RowCount).Where(m=>m.MastStatus==0).ToList());
        }
        public override void InitializeData(BallTablesModel balltablemodel, RelayCommand BackCmd)
        {
            base.InitializeData(balltablemodel, BackCmd);

            SetPageControlUC();
        }
        #endregion

        #region Command

        private RelayCommand _trainingCmd;
        public RelayCommand TrainingCmd
        {
            get
            {
                return _trainingCmd ?? (_trainingCmd = new RelayCommand(Training));
            }
        }

        /// <summary>
        /// A null parameter does nothing; otherwise AddMast runs on a thread-pool thread through
        /// the delegate's BeginInvoke, so the partner query and the save happen off the UI thread.
        /// </summary>
        private void Training(object para)
        {
            if (para == null) { return; }
            Action addAction = (() =>
            {
                AddMast((BillardMastModel)para);
            });
            addAction.BeginInvoke(null, null);
        }
          
        private void AddMast(BillardMastModel selectedMaster)
        {
            if (CurrentBallTableModel == null)
            {
                Messages.ShowMessage("没有球台信息，无法添加陪练！");
                return;
            }
            int total = 0;
            // Checks all partners for one already on this table with status 1, the status this
            // method sets when ordering; any such match blocks a second order.
            var masterlist = new MastBll().GetMastList("", ref total).Where(m=>m.BtId==CurrentBallTableModel.Gid&& m.MastStatus == 1).ToList();
            if (masterlist.Count == 0)
            {
                selectedMaster.BtId = CurrentBallTableModel.Gid;
                selectedMaster.MerId = CurrentBallTableModel.MerId;
                selectedMaster.MastStatus = 1;
                selectedMaster.OrId = CurrentBallTableModel.OrderId;
                selectedMaster.CreatedBy= CacheData.UserInfo.UserName.ToString();
                // The save result is captured here and shown later on the UI thread, because when
                // called from Training this code runs off it.
                var result=MastBll.AddMastOrder(selectedMaster);

                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (result)
                    {
                        Messages.ShowMessage("陪练下单成功!");
                        NavBackCmd.Execute(null);
                    }
                    else
                    {
                        Messages.ShowMessage("陪练下单失败,请重试！");
                    }

                }), new object[0]);
                
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    Messages.ShowMessage("此球台已经有陪练!");

                                }), new object[0]);
            }
        }
        #endregion


        #region 分页

        private BaseMultiPagerVModel _pagerVModel;
        public override BaseMultiPagerVModel PagerVModel
        {
            // Created lazily, so SetPageControlUC can set AcPageIndex on it even if no pager was
            // assigned.
            get { return _pagerVModel ?? (_pagerVModel = new BaseMultiPagerVModel()); }
            set
            {
                _pagerVModel = value;
                OnPropertyChanged("PagerVModel");
            }
        }
        /// <summary>
        /// 设置分页中的操作方法
        /// </summary>
        private void SetPageControlUC()
        {
            int DataCount = 0;
            // DataCount is a captured local that LoadMasterData fills before it is copied to
            // PageDataCount; the action reads PageSize and PageIndex on each run, so it always
            // loads the pager's current page.
            PagerVModel.AcPageIndex = new Action<object>(para =>
            {
                LoadMasterData(PagerVModel.PageSize, PagerVModel.PageIndex, out DataCount);
                PagerVModel.PageDataCount = DataCount;
            });
            PagerVModel.AcPageIndex.BeginInvoke(null, null, null);
        }
        #endregion
    }
}
