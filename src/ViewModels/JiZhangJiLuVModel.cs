/*
 * Shows a merchant's bookkeeping records and reprints a selected one, paging them in memory. The
 * view model owns its BaseMultiPagerVModel and gives it PageIndex as the page-change callback.
 * That callback ignores its dictionary argument and calls GetData. GetData reloads the full list
 * and cuts out the page given by the pager's own PageIndex and PageSize. LoadData only sets the
 * pager to page 0.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Model.Extend;
using TelteTix.Billards.Common.Cache;

namespace TelteTix.Billards.PC.ViewModels
{
    /// <summary>
    /// 记账记录视图模型对象
    /// </summary>
    public class JiZhangJiLuVModel : BaseVModel
    {
        #region 私有字段

        private BaseMultiPagerVModel _PagerVModel;
        private ObservableCollection<ExtendRecordAccountDetailModel> _RecordAccountDetailList;

        private RelayCommand _PrintAginCommand;

        #endregion

        #region 公共属性

        /// <summary>
        /// 分页模型对象
        /// </summary>
        public BaseMultiPagerVModel PagerVModel
        {
            // Created on first access with PageIndex as its callback, so both exist before
            // LoadData sets page 0.
            get { return _PagerVModel ?? (_PagerVModel = new BaseMultiPagerVModel(PageIndex)); }
            set { this._PagerVModel = value; }
        }

        private void PageIndex(object para)
        {
            // A parameter of any other type makes this cast throw, though the dictionary itself is
            // never read.
            var DicStringPara = (Dictionary<string, int>)para;
            GetData();
        }
        /// <summary>
        /// 记账记录列表
        /// </summary>
        public ObservableCollection<ExtendRecordAccountDetailModel> RecordAccountDetailList
        {
            get { return _RecordAccountDetailList; }
            set { _RecordAccountDetailList = value; OnPropertyChanged("RecordAccountDetailList"); }
        }

        /// <summary>
        /// 加载后
        /// </summary>
        private void JiZhangJiLuVModel_Loaded()
        {
            this.LoadData();
        }

        #endregion

        #region 实现父类基础方法

        /// <summary>
        /// 加载数据
        /// </summary>
        public override void LoadData()
        {
            this.PagerVModel.PageIndex = 0;
        }

        #endregion

        #region 加载数据

        /// <summary>
        /// 获取数据
        /// </summary>
        private void GetData()
        {
            // Every record of the merchant is fetched on each page change; a null result leaves
            // the previous page and count in place.
            var list = new RecordAccountDetailBll().GetRecordAccountDetailList(Cache.Merchant.MerId);
            if (list != null)
            {
                // The count is the size of the full list, taken before Skip/Take. For example, 45
                // records with page size 20 at index 2 skip 40 and keep 5.
                this.PagerVModel.PageDataCount = list.Count;
                list = list.Skip(this.PagerVModel.PageIndex * this.PagerVModel.PageSize).Take(this.PagerVModel.PageSize).ToList();
                this.RecordAccountDetailList = new ObservableCollection<ExtendRecordAccountDetailModel>(list);
                this.AddRowNumbers(this.RecordAccountDetailList, this.PagerVModel.PageSize * this.PagerVModel.PageIndex);
            }
        }
        #endregion

        #region 公共命令

        /// <summary>
        /// 重打单命令
        /// </summary>
        public RelayCommand PrintAginCommand
        {
            get { return _PrintAginCommand ?? (_PrintAginCommand = new RelayCommand(PrintAgin)); }
        }
        #endregion

        #region 方法

        /// <summary>
        /// 重打单事件
        /// </summary>
        /// <param name="para"></param>
        private void PrintAgin(object para)
        {
            //获取记录
            var model = para as ExtendRecordAccountDetailModel;
            //调用打印方法
            new PrintBll().PrintAccountRecord(model);
        }

        #endregion
    }
}
