/*
 * Shows the merchant's shift handover records, paged in memory, and reprints a selected one
 * through a PrintBll kept for the view model's lifetime. The pager is created lazily with
 * PageIndex as its callback, and PageIndex calls GetData. LoadData just sets the pager back to
 * page 0.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Extend;
using TelteTix.Billards.Common.Cache;

namespace TelteTix.Billards.PC.ViewModels
{
    /// <summary>
    /// 交班记录视图模型对象
    /// </summary>
    public class JiaoBanJiLuVModel : BaseVModel
    {
        #region 私有字段

        private ObservableCollection<TransitionModel> _TransitionModelList;
        /// <summary>
        /// UserInfoBll and PrintBll are created once per view model and reused for every page load
        /// and reprint.
        /// </summary>
        private UserInfoBll _UserBll = new UserInfoBll();

        private BaseMultiPagerVModel _PagerVModel;

        private PrintBll _printBll = new PrintBll();

        private RelayCommand _PrintAginCommand;

        #endregion

        #region 公共属性

        /// <summary>
        /// 交班记录列表
        /// </summary>
        public ObservableCollection<TransitionModel> TransitionModelList
        {
            get { return _TransitionModelList; }
            set { _TransitionModelList = value; OnPropertyChanged("TransitionModelList"); }
        }

        /// <summary>
        /// 分页模型对象
        /// </summary>
        public BaseMultiPagerVModel PagerVModel
        {
            get { return _PagerVModel ?? (_PagerVModel = new BaseMultiPagerVModel(PageIndex)); }
            set { this._PagerVModel = value; }
        }

        private void PageIndex(object para)
        {
            // The dictionary argument is cast but not read; the page comes from the pager's own
            // properties.
            var DicStringPara = (Dictionary<string, int>)para;
            GetData();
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
            // Convert.ToInt32 turns the merchant id into the int the query takes, and it throws if
            // the id cannot be converted.
            var list = _UserBll.GetTransitionList(Convert.ToInt32(Cache.Merchant.MerId));//获取交班记录
            if (list != null)
            {
                // The total is set from the whole list before the page is cut out. For example, 12
                // handovers with page size 10 at index 1 leave 2 rows, numbered after an offset of
                // 10.
                this.PagerVModel.PageDataCount = list.Count;
                list = list.Skip(this.PagerVModel.PageIndex * this.PagerVModel.PageSize).Take(this.PagerVModel.PageSize).ToList();
                this.TransitionModelList = new ObservableCollection<TransitionModel>(list);
                this.AddRowNumbers(this.TransitionModelList, this.PagerVModel.PageSize * this.PagerVModel.PageIndex);
            }
        }
        #endregion


        #region 命令调用执行方法

        /// <summary>
        /// 重打单事件
        /// </summary>
        /// <param name="para"></param>
        private void PrintAgin(object para)
        {
            //获取记录
            _printBll.PrintTransition(para as TransitionModel);
        }

        #endregion
    }
}
