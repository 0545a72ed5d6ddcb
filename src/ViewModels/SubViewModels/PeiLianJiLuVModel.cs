/*
 * Shows the sparring records for the current table's orders, with the fee of an unfinished session
 * computed from its running time, and lets the table owner end a session. InitializeData clears
 * the list, runs EntranceJudge and resets the pager. GetDataByPage fetches the records, updates
 * MastRate for open sessions, sorts them by CreatedOn and cuts the page. EndTableMast calls
 * MastBll on a background delegate and moves the result to the UI thread, where a success stamps
 * EndTime and reloads the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Media.Animation;
using TelteTix.Billards.Model;
using TelteTix.Billards.Bll;
using TelteTix.Billards.TYControls;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;

namespace TelteTix.Billards.PC.ViewModels.SubViewModels
{
    /// <summary>
    /// 陪练记录
    /// </summary>
    public class PeiLianJiLuVModel : SubViewBaseVModel
    {
        /// <summary>
        /// 陪练记录集合
        /// </summary>
        private ObservableCollection<SparringRecordModel> _sparringRecordList;
        public ObservableCollection<SparringRecordModel> SparringRecordList
        {
            // Never null: reading it after it was cleared yields a new empty collection.
            get { return _sparringRecordList ?? (_sparringRecordList = new ObservableCollection<SparringRecordModel>()); }
            set
            {
                _sparringRecordList = value;
                this.OnPropertyChanged("SparringRecordList");
            }
        }

        private MastBll _mastBll;
        private MastBll MastBll
        {
            get { return _mastBll ?? (_mastBll = new MastBll()); }
        }

        /// <summary>
        /// 陪练记录页面初始化
        /// </summary>
        /// <param name="balltablemodel"></param>
        public override void InitializeData(BallTablesModel balltablemodel, List<OrdersModel> OrdersList, RelayCommand BackCmd, List<OrdersModel> NoStatusOrderList)
        {
            base.InitializeData(balltablemodel, OrdersList, BackCmd, NoStatusOrderList);
            // Old rows are cleared so rows from the previous table do not show while the new load
            // runs.
            SparringRecordList = null;
            EntranceJudge();
            PagerVModel.PageIndex = 0;
        }

        /// <summary>
        /// 当前页面台号的陪陪练记录集合
        /// </summary>
        public List<SparringRecordModel> MastRecList = new List<SparringRecordModel>();


        /// <summary>
        /// 根据订单获取陪练记录并分页。
        /// </summary>
        /// <param name="RowCount"></param>
        public override void GetDataByPage(int RowCount)
        {
            // The total reported to the base is the count of the returned list, not MastBll's out
            // value, and the page is cut in memory below.
            MastRecList = MastBll.GetTableMastRec(OrIdList, PagerVModel.PageSize, PagerVModel.PageIndex, out RowCount);
            RowCount = MastRecList.Count;
            DiscountBll dcBll = new DiscountBll();
            foreach (SparringRecordModel item in MastRecList)
            {
                if (!item.EndTime.HasValue)//如果陪练尚未结束
                {
                    // For an open session, the running time is measured from StartTime to the
                    // current time from CacheData, and MastBll turns it into the fee shown in
                    // MastRate.
                    double usingtime = dcBll.GetAllUsingTime(item.OrId, item.StartTime, CacheData.StampToDateTime());
                    item.MastRate = MastBll.CalculateUnEndSparring(item.MastId, usingtime);
                }
            }
            // Example: 8 records with size 5 on page 1 give Skip(5).Take(3), in CreatedOn order.
            SparringRecordList = new ObservableCollection<SparringRecordModel>(MastRecList.OrderBy(m => m.CreatedOn).Skip(PagerVModel.PageSize * PagerVModel.PageIndex).Take(PagerVModel.PageSize));
            AddRowNumbers(SparringRecordList, PagerVModel.PageSize * PagerVModel.PageIndex);//初始化陪练数据
            base.GetDataByPage(RowCount);

        }

        #region 台主结束陪练

        /// <summary>
        /// 台主结束陪练按键命令
        /// </summary>
        private RelayCommand _endTableMastCmd;
        public RelayCommand EndTableMastCmd
        {
            get { return _endTableMastCmd ?? (_endTableMastCmd = new RelayCommand(EndTableMast)); }
        }

        /// <summary>
        /// 台主结束陪练方法
        /// </summary>
        /// <param name="para"></param>
        private void EndTableMast(object para)
        {
            if (para == null)
            {
                return;
            }
            Action act = () =>
               {
                   SparringRecordModel selectmast = (SparringRecordModel)para;
                   // A failure that throws is logged and shown as a failed end.
                   var isEnded = false;
                   try
                   {
                       isEnded = new MastBll().EndMastOrder(selectmast);
                   }
                   catch (Exception ex)
                   {
                       LogHelper.ErrorLog("PeiLianJiLuVModel->EndTableMast", ex, true);
                   }
                   // Messages and bound state are updated on the UI dispatcher, not on the
                   // background thread.
                   Application.Current.Dispatcher.BeginInvoke(new Action(
                  () =>
                  {
                      if (isEnded)
                      {
                          Messages.ShowMessage("结束陪练成功!");
                          // EndTime is set locally so the row reads as ended before the reload
                          // finishes.
                          selectmast.EndTime = CacheData.StampToDateTime();
                          // Reruns the pager's load callback asynchronously to pick up the ended
                          // record.
                          PagerVModel.AcPageIndex.BeginInvoke(null, null, null);
                      }
                      else
                      {
                          Messages.ShowMessage("结束陪练失败!");
                      }                      
                  }));
               };
            // Starting the delegate this way keeps the database call off the UI thread.
            act.BeginInvoke(null, null);
        }

        #endregion
    }
}
