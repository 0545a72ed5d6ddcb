/*
 * Shows a merchant's recharge records one page at a time, optionally narrowed to a phone number,
 * and lets any record be reprinted. GetDataByPage passes the merchant id, the PhoneNumber filter
 * and the pager's size and index to RechargeRecordBll. It then numbers the rows and hands the
 * total count to the base class. LoadData, search and cancel never query by themselves: they set
 * or clear PhoneNumber and then move the pager or invoke its AcPageIndex delegate.
 */
using System.Collections.ObjectModel;
using System.Linq;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Model.Extend;
using TelteTix.Billards.PC.ViewModels.SubViewModels;
using TelteTix.Billards.TYControls;

namespace TelteTix.Billards.PC.ViewModels
{
    /// <summary>
    /// 充值记录视图模型对象
    /// </summary>
    public class ChongZhiJiLuVModel : SubViewBaseVModel
    {
        #region 私有字段

        private ObservableCollection<ExtendRechargeRecordModel> _rechargeRecordModelList;
        private string _phoneNumber;
        private RelayCommand _PrintAginCommand;
        private RelayCommand _SearchRechargeCommand;
        private RelayCommand _CancelResearchCmd;
        #endregion


        #region 公共属性
        /// <summary>
        /// 充值记录列表
        /// </summary>
        public ObservableCollection<ExtendRechargeRecordModel> RechargeRecordModelList
        {
            get { return _rechargeRecordModelList; }
            set { _rechargeRecordModelList = value; OnPropertyChanged("RechargeRecordModelList"); }
        }

        /// <summary>
        /// 手机号码
        /// </summary>
        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set { _phoneNumber = value; OnPropertyChanged("PhoneNumber"); }
        }
        #endregion

        #region 方法
        /// <summary>
        /// The phone filter is cleared before the base load.
        /// </summary>
        public override void LoadData()
        {
            // Cleared first so that any fetch made during the base load starts without a phone
            // filter left over from an earlier search.
            this.PhoneNumber = string.Empty;
            base.LoadData();
        }
        /// <summary>
        /// 分页获取数据
        /// </summary>
        /// <param name="RowCount">数据总行数</param>
        public override void GetDataByPage(int RowCount)
        {

            // RowCount is written by the BLL through out, so the value passed into this method is
            // never read. The sort runs after paging, so it orders only the rows of this page:
            // newest CreatedOn first, with ties broken by oldest ModifiedOn.
            this.RechargeRecordModelList = new ObservableCollection<ExtendRechargeRecordModel>(new RechargeRecordBll().GetRechargeRecordListPage(Cache.Merchant.MerId, this.PhoneNumber, this.PagerVModel.PageSize, this.PagerVModel.PageIndex, out RowCount).OrderByDescending(s => s.CreatedOn).ThenBy(s => s.ModifiedOn).ToList());//获取充值记录
            // The offset is the number of rows on earlier pages; for example, page size 20 at
            // index 2 gives 40.
            this.AddRowNumbers(this.RechargeRecordModelList, this.PagerVModel.PageSize * this.PagerVModel.PageIndex);
            base.GetDataByPage(RowCount);
        }
        #endregion

        #region 命令

        /// <summary>
        /// 重打单命令
        /// </summary>
        public RelayCommand PrintAginCommand
        {
            get { return _PrintAginCommand ?? (_PrintAginCommand = new RelayCommand(PrintAgin)); }
        }

        /// <summary>
        /// 查询命令
        /// </summary>
        public RelayCommand SearchRechargeCommand
        {
            get { return _SearchRechargeCommand ?? (_SearchRechargeCommand = new RelayCommand(OnSearchRechargeCommand)); }
        }

        public RelayCommand CancelResearchCmd
        {
            get { return _CancelResearchCmd ?? (_CancelResearchCmd = new RelayCommand(OnCancelResearchCmd)); }
        }
        #endregion

        #region 方法
        /// <summary>
        /// 重打单事件
        /// </summary>
        /// <param name="para"></param>
        private void PrintAgin(object para)
        {
            // The parameter is cast with as, so anything other than an ExtendRechargeRecordModel
            // reaches PrintRefill as null.
            var model = para as ExtendRechargeRecordModel;
            new PrintBll().PrintRefill(model);
        }


        /// <summary>
        /// 查询充值记录的命令实现
        /// </summary>
        /// <param name="parameter"></param>
        private void OnSearchRechargeCommand(object parameter)
        {
            // An empty phone number is refused with a message, but the pager is still sent back to
            // page 0, just as in a real search.
            if (string.IsNullOrEmpty(this.PhoneNumber))
            {
                Messages.ShowMessage("请输入手机号！");
                this.PagerVModel.PageIndex = 0;
                return;
            }
            // A search starts on the first page, which loads on a pool thread after this method
            // returns.
            this.PagerVModel.PageIndex = 0;
        }

        /// <summary>
        /// 取消查询的命令实现
        /// </summary>
        /// <param name="parameter"></param>
        private void OnCancelResearchCmd(object parameter)
        {
            this.PhoneNumber = "";
            // BeginInvoke runs the pager's delegate asynchronously with a null argument. Whatever
            // that delegate does therefore runs after this command returns, and it sees the
            // now-empty PhoneNumber.
            this.PagerVModel.AcPageIndex.BeginInvoke(null, null, null);
        }
        #endregion

    }
}
