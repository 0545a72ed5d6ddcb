/*
 * Lists stock in/out records page by page, filtered either by a default six-month window or by a
 * search term, and reprints a chosen record in the background. The active filter lives in the
 * static field where, so every instance shares it. ResearchGoods builds it from Condition, while
 * CancelResearch, LoadData and any empty Condition clear it. GetDataByPage uses the six-month
 * query when where is null and the search expression otherwise. ResearchLogic resets to page 0 and
 * calls GetDataByPage directly.
 */
#region using

using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Threading;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Extend;
using TelteTix.Billards.PC.ViewModels.SubViewModels;
using System.Collections.Generic;
using System.Linq.Expressions;

#endregion

namespace TelteTix.Billards.PC.ViewModels
{
    /// <summary>
    /// 物品出入库记录的视图模型
    /// </summary>
    public class ChuRuKuJiLuVModel : SubViewBaseVModel
    {
        #region 字段成员

        private InventoryBll _inventoryRecBll;
        private PrintBll _printBll;
        private ObservableCollection<ExtendWarehousingRecordModel> _listInventoryRecModel;
        private string _condition;
        /// <summary>
        /// Static, so a filter set in one instance applies to every instance of this view model
        /// until it is cleared.
        /// </summary>
        private static Expression<Func<ExtendWarehousingRecordModel, bool>> where;

        #endregion

        #region 公共属性

        /// <summary>
        /// 出入库记录业务对象
        /// </summary>
        public InventoryBll InventoryRecBll
        {
            get { return _inventoryRecBll ?? (_inventoryRecBll = new InventoryBll()); }
        }

        /// <summary>
        /// 打印业务逻辑对象
        /// </summary>
        private PrintBll PrintBll
        {
            get { return _printBll ?? (_printBll = new PrintBll()); }
        }

        /// <summary>
        /// 出入库记录的列表
        /// </summary>
        public ObservableCollection<ExtendWarehousingRecordModel> ListInventoryRecModel
        {
            get { return _listInventoryRecModel; }
            set { _listInventoryRecModel = value; OnPropertyChanged("ListInventoryRecModel"); }
        }

        /// <summary>
        /// 备用查询条件
        /// </summary>
        public string Condition
        {
            get { return _condition; }
            // Only an exact empty string clears where; setting null leaves the last search filter
            // in force.
            set { if (value == String.Empty) where = null; _condition = value; OnPropertyChanged("Condition"); }
        }

        #endregion

        #region 方法

        /// <summary>
        /// 加载数据
        /// </summary>
        public override void LoadData()
        {
            this.Condition = string.Empty;
            base.LoadData();
        }

        /// <summary>
        /// 获取分页数据
        /// </summary>
        /// <param name="RowCount">数据总行数</param>
        public override void GetDataByPage(int RowCount)
        {
            if (where == null)
            {
                // With no search, only records created within six months before
                // CacheData.StampToDateTime() are queried.
                var limitDate = CacheData.StampToDateTime().AddMonths(-6);
                // The BLL result is serialized to JSON and read back as an ObservableCollection.
                // This converts it to the bound type and yields new objects, separate from those
                // the BLL returned.
                this.ListInventoryRecModel =
                    JsonHelper.JsonDe<ObservableCollection<ExtendWarehousingRecordModel>>(
                        JsonHelper.JsonSe(this.InventoryRecBll.InventoryGetRec(ir => ir.CreatedOn >= limitDate,
                                                                               this.PagerVModel.PageSize,
                                                                               this.PagerVModel.PageIndex,
                                                                               out RowCount)));
            }
            else
            {
                this.ListInventoryRecModel =
                    JsonHelper.JsonDe<ObservableCollection<ExtendWarehousingRecordModel>>(
                        JsonHelper.JsonSe(this.InventoryRecBll.InventoryGetRec(where,
                                                                               this.PagerVModel.PageSize,
                                                                               this.PagerVModel.PageIndex,
                                                                               out RowCount)));
            }

            //基类处理
            base.GetDataByPage(RowCount);
        }

        #endregion

        #region 命令

        private RelayCommand _researchGoodsCmd;
        private RelayCommand _cancelResearchCmd;
        private RelayCommand _printInvoiceCmd;

        /// <summary>
        /// 查询出入库记录的命令
        /// </summary>
        public RelayCommand ResearchGoodsCmd
        {
            get { return _researchGoodsCmd ?? (_researchGoodsCmd = new RelayCommand(ResearchGoods)); }
        }

        /// <summary>
        /// 取消查询的命令
        /// </summary>
        public RelayCommand CancelResearchCmd
        {
            get { return _cancelResearchCmd ?? (_cancelResearchCmd = new RelayCommand(CancelResearch)); }
        }

        /// <summary>
        /// 重新打印出入库的记录
        /// </summary>
        public RelayCommand PrintInvoiceCmd
        {
            get { return _printInvoiceCmd ?? (_printInvoiceCmd = new RelayCommand(PrintInvoice)); }
        }

        /// <summary>
        /// 查询出入库记录的命令实现
        /// </summary>
        private void ResearchGoods()
        {
            // An empty Condition does nothing, leaving the current filter and page as they are.
            if (string.IsNullOrEmpty(Condition))
            {
                return;
            }
            var condition = Condition;
            var regex = new Regex("^[a-zA-Z]+$");
            // A term made only of Latin letters is matched case-insensitively as a substring of
            // ShortCode, and records without a ShortCode are skipped. For example, ABC becomes abc
            // and matches ShortCode xAbCy. Any other term, digits included, matches when it
            // appears anywhere in No or Name. Each lambda captures the local copy, so later edits
            // to Condition do not change the filter.
            if (regex.IsMatch(Condition))
            {
                //是英文字母 全部小写处理
                condition = condition.ToLower();
                where = x => !string.IsNullOrEmpty(x.ShortCode) && x.ShortCode.ToLower().IndexOf(condition) >= 0;
            }
            else
            {
                where = g => g.No.StartsWith(condition) || g.No.EndsWith(condition) || g.No.IndexOf(condition) >= 0 || g.Name.IndexOf(condition) >= 0;
            }
            ResearchLogic();
        }

        /// <summary>
        /// 取消查询的命令实现
        /// </summary>
        private void CancelResearch()
        {
            // Setting Condition to empty already clears where; ResearchLogic then reloads page 0
            // with the six-month query.
            this.Condition = String.Empty;
            where = null;
            ResearchLogic();
        }

        /// <summary>
        /// 重新打印的命令实现
        /// </summary>
        /// <param name="para"></param>
        private void PrintInvoice(object para)
        {
            if (para == null)
            {
                return;
            }
            
            // A non-null parameter of any other type makes this cast throw.
            var selectedItem = (ExtendWarehousingRecordModel)para;
            // Printing runs on a pool thread, so the command returns at once. The record is
            // wrapped in a one-item list because PrintInventoryMess takes a list.
            ThreadPool.QueueUserWorkItem(callBack =>
            {
                var warehousingRecordModeList = new List<ExtendWarehousingRecordModel>() { selectedItem };

                PrintBll.PrintInventoryMess(warehousingRecordModeList);
            });
        }


        #endregion

        #region 辅助逻辑

        /// <summary>
        /// 查询逻辑封装
        /// </summary>
        private void ResearchLogic()
        {
            int rowCount = 0;
            // Resets to page 0 before fetching. The value of rowCount is never read, because
            // GetDataByPage passes it on as an out argument.
            this.PagerVModel.PageIndex = 0;
            GetDataByPage(rowCount);
        }

        #endregion
    }
}
