/*
 * Lists the merchant's refund records page by page and reprints one record's refund receipt.
 * GetDataByPage asks RefundGoodsRecordBll for the current merchant's page, binds JSON-copied
 * results, and passes the total to the base. PrintInvoice sends the chosen record to PrintBll on a
 * thread pool thread.
 */
using System.Collections.Generic;
using System.Windows;
using TelteTix.Billards.Model;
using TelteTix.Billards.Bll;
using System.Collections.ObjectModel;
using TelteTix.Billards.TYControls;
using System.Windows.Controls;
using TelteTix.Billards.Model.Extend;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.PC.ViewModels.SubViewModels;

namespace TelteTix.Billards.PC.ViewModels
{
    /// <summary>
    /// 退货记录
    /// </summary>
    public class TuiHuoJiLuVModel : SubViewBaseVModel
    {

        /// <summary>
        /// 退物品记录集合
        /// </summary>
        private ObservableCollection<ExtendRefundGoodsRecordModel> _refundgoodsRecList;
        public ObservableCollection<ExtendRefundGoodsRecordModel> RefundgoodsRecList
        {
            get { return _refundgoodsRecList; }
            set
            {
                _refundgoodsRecList = value;
                this.OnPropertyChanged("RefundgoodsRecList");
            }
        }


        /// <summary>
        /// 初始化商家退物品记录 逻辑处理
        /// </summary>
        private RefundGoodsRecordBll _refundGoodsRecBll;
        private RefundGoodsRecordBll RefundGoodsRecBll
        {
            get { return _refundGoodsRecBll ?? (_refundGoodsRecBll = new RefundGoodsRecordBll()); }
        }
        private PrintBll _printBll = null;
        /// <summary>
        /// 小票打印逻辑操作。
        /// </summary>
        private PrintBll PrintBll
        {
            get { return _printBll ?? (_printBll = new PrintBll()); }
        }

        /// <summary>
        /// 根据分页参数初始化数据
        /// </summary>
        /// <param name="RowCount"></param>
        public override void GetDataByPage(int RowCount)
        {
            // Records are filtered by Cache.Merchant.MerId rather than by table or order, and this
            // list gets no row numbers.
            RefundgoodsRecList = JsonHelper.JsonDe<ObservableCollection<ExtendRefundGoodsRecordModel>>(JsonHelper.JsonSe(RefundGoodsRecBll.GetReturnRecList(Cache.Merchant.MerId, PagerVModel.PageSize, PagerVModel.PageIndex, out RowCount)));
            base.GetDataByPage(RowCount);
        }


        #region 退单补打小票

        /// <summary>
        /// 退单补打小票单击命令
        /// </summary>
        /// <param name="para"></param>
        private RelayCommand _printInvoiceCmd;
        public RelayCommand PrintInvoiceCmd
        {
            get { return _printInvoiceCmd ?? (_printInvoiceCmd = new RelayCommand(PrintInvoice)); }
        }

        /// <summary>
        /// 退单补打小票 单击 功能  这里使用异步调用的方式 
        /// </summary>
        /// <param name="para"></param>
        private void PrintInvoice(object para)
        {
            // A null parameter prints nothing.
            if (para == null)
            {
                return;
            }
            ExtendRefundGoodsRecordModel selectedItem = (ExtendRefundGoodsRecordModel)para;
            // The record is wrapped in a one-item list because PrintRefundMess takes a list.
            // Queuing it keeps the UI thread free while the printer works.
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(callBack => PrintBll.PrintRefundMess(new List<ExtendRefundGoodsRecordModel>() { selectedItem })));
        }

        #endregion

    }
}
