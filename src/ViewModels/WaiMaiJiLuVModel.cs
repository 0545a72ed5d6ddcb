/*
 * Lists the takeaway records of a set of orders one page at a time and lets the user delete or
 * reprint a single record. InitializeData stores the table, orders and parent view model and picks
 * whether delete or print is offered. GetDataByPage then fills ExtendBentoRecordList from
 * WaiMaiBll for the pager's current page. A delete runs on a background delegate and returns to
 * the UI thread through the dispatcher to update the list and the parent, while printing is queued
 * on the thread pool and reports nothing back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Extend;
using TelteTix.Billards.PC.ViewModels.SubViewModels;
using TelteTix.Billards.TYControls;

namespace TelteTix.Billards.PC.ViewModels
{
    public class WaiMaiJiLuVModel : SubViewBaseVModel
    {
        /// <summary>
        /// Backing list for the grid; the getter creates an empty collection whenever the field is
        /// null, so reads never return null even after null is assigned.
        /// </summary>
        private ObservableCollection<ExtendBentoModel> _extendBentoRecordList;

        public ObservableCollection<ExtendBentoModel> ExtendBentoRecordList
        {
            get
            {
                return _extendBentoRecordList ?? (_extendBentoRecordList = new ObservableCollection<ExtendBentoModel>());
            }
            set
            {
                _extendBentoRecordList = value;
                OnPropertyChanged("ExtendBentoRecordList");
            }
        }

        private bool _isShowDeleteBtn;

        public bool IsShowDeleteBtn
        {
            get { return _isShowDeleteBtn; }
            set
            {
                _isShowDeleteBtn = value;
                OnPropertyChanged("IsShowDeleteBtn");
            }
        }
        private bool _isShowPrintBtn;

        public bool IsShowPrintBtn
        {
            get { return _isShowPrintBtn; }
            set
            {
                _isShowPrintBtn = value;
                OnPropertyChanged("IsShowPrintBtn");
            }
        }

        /// <summary>
        /// Created on first use and kept for the view model's life; only GetDataByPage goes through
        /// this property, since delete makes its own instance.
        /// </summary>
        private WaiMaiBll _waiMaiBll;

        private WaiMaiBll WaiMaiBll
        {
            get { return _waiMaiBll ?? (_waiMaiBll = new WaiMaiBll()); }
        }

        private PrintBll _printBll;

        private PrintBll PrintBll
        {
            get { return _printBll ?? (_printBll = new PrintBll()); }
        }

        /// <summary>
        /// RowCount is passed by ref to GetBentoList, so the total it reports is the value
        /// base.GetDataByPage receives for the pager.
        /// </summary>
        public override void GetDataByPage(int RowCount)
        {
            // The JSON serialize and deserialize round trip turns whatever GetBentoList returns
            // into a fresh ObservableCollection of ExtendBentoModel.
            ExtendBentoRecordList = JsonHelper.JsonDe<ObservableCollection<ExtendBentoModel>>(JsonHelper.JsonSe(
                 WaiMaiBll.GetBentoList(OrIdList, PagerVModel.PageSize, PagerVModel.PageIndex, ref RowCount)));
            // The offset is the number of rows on earlier pages: with PageSize 20 and PageIndex 2
            // it is 40.
            this.AddRowNumbers(ExtendBentoRecordList, PagerVModel.PageSize * PagerVModel.PageIndex);//显示序列号时添加序号
            base.GetDataByPage(RowCount);
        }

        QiuTaiJiLuVModel parentVM = null;
        /// <summary>
        /// _parentVM is kept for DeleteBento, which sets its IsGoodsChanged flag after a successful
        /// delete, so it has to be non-null whenever a delete can succeed.
        /// </summary>
        public void InitializeData(Model.BallTablesModel balltablemodel, List<Model.OrdersModel> OrdersList, RelayCommand BackCmd, List<Model.OrdersModel> NoStatusOrderList, QiuTaiJiLuVModel _parentVM)
        {
            base.InitializeData(balltablemodel, OrdersList, BackCmd, NoStatusOrderList);
            parentVM = _parentVM;
            //如果是球台
            IsShowDeleteBtn = CurrentBallTableModel == null && NoStatusOrderList == null ? false : true;
            // Print is the exact opposite, so exactly one of the two buttons is visible.
            IsShowPrintBtn = !IsShowDeleteBtn;
            EntranceJudge();
            // The first page loads once the order ids are known, so reopening for another table never
            // starts on a stale page.
            PagerVModel.PageIndex = 0;
        }

        #region 删除外卖记录
        private RelayCommand _deleteBentoCmd;

        public RelayCommand DeleteBentoCmd
        {
            get
            {
                return _deleteBentoCmd ?? (_deleteBentoCmd = new RelayCommand(DeleteBento));
            }
        }

        /// <summary>
        /// para is the row's ExtendBentoModel; a null parameter does nothing.
        /// </summary>
        private void DeleteBento(object para)
        {
            try
            {
                if (para == null)
                {
                    return;
                }
                // The delete runs inside this delegate, started asynchronously below, so the
                // service call stays off the UI thread.
                Action act = (() =>
                {
                    ExtendBentoModel selectedbento = (ExtendBentoModel)para;

                    BentoModel delModel = new BentoModel()
                    {
                        BentoId = selectedbento.BentoId
                    };

                    // A new WaiMaiBll instance is used here rather than the cached property.
                    // A failure that throws is logged and shown as a failed delete.
                    var resualt = false;
                    try
                    {
                        resualt = new WaiMaiBll().DeleteRecord(delModel);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.ErrorLog("WaiMaiJiLuVModel-->DeleteBento", ex, true);
                    }
                    // The outcome is handed to the dispatcher because the collection bound to the
                    // grid and the message boxes must be touched on the UI thread.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (!resualt)
                        {
                            Messages.ShowMessage("删除外卖记录失败!");
                            return;
                        }
                        parentVM.IsGoodsChanged = true;
                        Messages.ShowMessage("删除外卖记录成功!");
                        // The row is removed from the current page only; nothing is refetched, so
                        // the pager's total is not recalculated here.
                        ExtendBentoRecordList.Remove(selectedbento);
                    }));
                });
                // The surrounding catch covers only starting the delegate, not the work it does
                // later on another thread.
                act.BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("WaiMaiJiLuVModel-->DeleteBento", ex, true);
            }
        }
        #endregion

        #region 打印外卖小票
        private RelayCommand _printInvoiceCmd;

        public RelayCommand PrintInvoiceCmd
        {
            get
            {
                return _printInvoiceCmd ?? (_printInvoiceCmd = new RelayCommand(PrintInvoice));
            }
        }

        /// <summary>
        /// Prints the receipt for one row by queuing the print call on the thread pool with a
        /// one-item list; null does nothing, and no result or message comes back to the user.
        /// </summary>
        private void PrintInvoice(object para)
        {
            if (para == null)
            {
                return;
            }
            ExtendBentoModel selectedItem = (ExtendBentoModel)para;

            System.Threading.ThreadPool.QueueUserWorkItem((object callBack) =>
            {
                PrintBll.PrintBentoMess(new List<ExtendBentoModel>() { selectedItem });
            });
        }
        #endregion
    }
}
