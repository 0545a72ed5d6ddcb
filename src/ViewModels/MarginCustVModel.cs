/*
 * Lets the user pick one signer (MarginCustomerModel) from a paged list and hands that choice back
 * to the view model that opened this screen. LoadData(para, back) has to run first. It reads the
 * caller and the name of one of the caller's methods from the dictionary keys "value1" and
 * "value2", stores the back command, clears any earlier pick and resets the pager. Clicking a row
 * marks it selected and keeps a copy in ListMarginCustomer. MarginCustCommand then navigates back
 * and calls the named caller method by reflection, passing the picked model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TelteTix.Billards.Model;
using System.Collections.ObjectModel;
using TelteTix.Billards.Bll;
using TelteTix.Billards.TYControls;
using System.Reflection;
using TelteTix.Billards.Common.Util;

namespace TelteTix.Billards.PC.ViewModels
{
    /// <summary>
    /// 选择责任人VModel
    /// </summary>
    public class MarginCustVModel : BaseVModel
    {
        /// <summary>
        /// 调用方VModel
        /// </summary>
        private BaseVModel parentVM;

        /// <summary>
        /// 当前选中的签单人
        /// </summary>
        private MarginCustomerModel marginModel;

        /// <summary>
        /// 签单人集合
        /// </summary>
        private ObservableCollection<MarginCustomerModel> _marginCustModelList;
        public ObservableCollection<MarginCustomerModel> MarginCustModelList
        {
            get { return _marginCustModelList; }
            set
            {
                _marginCustModelList = value;
                this.OnPropertyChanged("MarginCustModelList");
            }
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        public override void LoadData()
        {

        }


        /// <summary>
        /// 单击行选中当前行
        /// </summary>
        private RelayCommand _selectedCommand;
        public RelayCommand SelectedCommand
        {
            // Built on first use and reused afterwards, so bindings always get the same command
            // instance.
            get { return _selectedCommand ?? (_selectedCommand = new RelayCommand(OnSelectedCommand)); }
        }

        /// <summary>
        /// 单击行选中当前行
        /// </summary>
        /// <param name="parameter"></param>
        private void OnSelectedCommand(object parameter)
        {
            // A parameter of any other type is ignored, and the previous pick stays in
            // marginModel.
            if (parameter is MarginCustomerModel)
            {
                marginModel = parameter as MarginCustomerModel;
                var gid = marginModel.Gid;
                // Every row's flag is cleared and set again only where the Gid matches, so only
                // the clicked signer's rows show as selected; each item is written by a single
                // thread.
                MarginCustModelList.AsParallel().ForAll(
                    x =>
                    {
                        x.IsSelected = false;
                        if (x.Gid == gid)
                            x.IsSelected = true;
                    });
                // When the Gid is already a key, the earlier stored copy is kept and is not
                // refreshed from this row.
                if (ListMarginCustomer.ContainsKey(gid))//没有付款的签单消费，再次签单，如果 重新添加就会出现两条一样的记录，只保留一天记录 
                    return;
                // The JSON round trip yields a separate instance, so later changes to the list
                // row, such as IsSelected flipping, do not alter the stored entry.
                var signerCopy = JsonHelper.JsonDe<MarginCustomerModel>(JsonHelper.JsonSe(marginModel));
                ListMarginCustomer.Add(gid, signerCopy);//保存选中的
            }
        }

        /// <summary>
        /// Nothing in this class removes entries, so every signer clicked during this view model's
        /// life stays here, keyed by Gid.
        /// </summary>
        private TupleDictionary<Guid, MarginCustomerModel> _ListMarginCustomer = new TupleDictionary<Guid, MarginCustomerModel>();
        /// <summary>
        /// 签字人列表
        /// </summary>
        public TupleDictionary<Guid, MarginCustomerModel> ListMarginCustomer
        {
            get { return _ListMarginCustomer; }
            set { _ListMarginCustomer = value; }
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        /// <param name="para"></param>
        /// <param name="back"></param>
        public void LoadData(object para, RelayCommand back)
        {
            Dictionary<string, object> dic = para as Dictionary<string, object>;
            this.parentVM = (BaseVModel)dic["value1"];
            methodName = (string)dic["value2"];
            this.NavBackCmd = back;
            marginModel = null;
            // The pager was given PageIndex as its page callback, so resetting the index to 0 is
            // what loads the first page of signers.
            this.PagerVModel.PageIndex = 0;
        }

        /// <summary>
        /// 分页辅助类
        /// </summary>
        private BaseMultiPagerVModel _pagerVModel;
        public BaseMultiPagerVModel PagerVModel
        {
            // Created lazily with PageIndex as the callback that loads page data.
            get { return _pagerVModel ?? (_pagerVModel = new BaseMultiPagerVModel(PageIndex)); }
            set { _pagerVModel = value; }
        }
        /// <summary>
        /// Asks MarginBll for one page and stores the returned total on the pager for its page
        /// count. Rows are numbered from PageSize × PageIndex, so with size 10 on page 2 the offset
        /// is 20.
        /// </summary>
        public void PageIndex(object para)
        {
            int pagedatacount = 0;
            List<MarginCustomerModel> list = new MarginBll().GetMarginList(PagerVModel.PageSize, PagerVModel.PageIndex, out pagedatacount);

            PagerVModel.PageDataCount = pagedatacount;
            MarginCustModelList = new ObservableCollection<MarginCustomerModel>(list);
            AddRowNumbers(MarginCustModelList, PagerVModel.PageSize * PagerVModel.PageIndex);
        }

        #region 签单人

        /// <summary>
        /// 方法名称
        /// </summary>
        private string methodName = "";
      
        /// <summary>
        /// 选择责任人 单击  命令 
        /// </summary>
        private RelayCommand _MarginCustCommand;
        public RelayCommand MarginCustCommand
        {
            get { return _MarginCustCommand ?? (_MarginCustCommand = new RelayCommand(MarginCust)); }
        }
        /// <summary>
        /// 选择责任人 单击 
        /// </summary>
        private void MarginCust(object para)
        {
            // Without a picked signer the command only warns, and the screen stays open.
            if (marginModel == null)
            {
                Messages.ShowMessage("请选择一条签单人信息!");
                return;
            }
            // Navigation back happens before the callback, so the caller's method runs after this
            // view has been left.
            NavBackCmd.Execute(null);
            // The method is looked up by name on the caller's runtime type. To be found it must be
            // public, and the invocation needs it to take one MarginCustomerModel and return bool.
            MethodInfo method = parentVM.GetType().GetMethod(methodName);
            bool isChange = (bool)method.Invoke(parentVM, new object[] { marginModel }); 

        }
        #endregion
    }
}
