/*
 * Runs the bookkeeping screen, where the user picks one entry type and one person, enters an
 * amount, and confirms to post a detail row and that person's new balances. Two paged lists (entry
 * types and the merchant's users) are each fully reloaded whenever their pager changes page, and
 * each reload keeps only the rows of the current page. The clicks store the picked type and user
 * in recordmodel and Usermodel, and QueDing reads them together with AccoutMount.
 * LoadData(RelayCommand) must run first: it sets the return command, clears the inputs, moves both
 * pagers to the first page and loads both lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Common.Validates;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Extend;
using TelteTix.Billards.TYControls;

namespace TelteTix.Billards.PC.ViewModels
{
    public class JiZhangVModel : BaseVModel
    {

        private static JiZhangVModel _JiZhangVModel = new JiZhangVModel();

        #region 构造函数

        public JiZhangVModel()
        {
        }
        #endregion

        #region 公用属性
        /// <summary>
        /// 记账余额显示类
        /// </summary>
        public BaseMultiPagerVModel PagerVModel
        {
            // Created on first read with PageIndex as the pager's callback, so a page change on
            // this pager reloads the user list.
            get
            {
                if (_PagerVModel == null)
                {
                    _PagerVModel = new BaseMultiPagerVModel(PageIndex);
                }
                return _PagerVModel;
            }
            set
            {
                _PagerVModel = value;
            }
        }


        private BaseMultiPagerVModel _PagerVModel;

        // 请求数据
        private void PageIndex(object para)
        {
            var mPara = (Dictionary<string, int>)para;
            // The page position comes from PagerVModel.PageIndex and PageSize inside
            // GetPersonLoad, not from the callback argument.
            GetPersonLoad();
        }



        /// <summary>
        /// 交易记录分页展示
        /// </summary>
        public BaseMultiPagerVModel RecordPagerVModel
        {
            get
            {
                if (_recordPagerVModel == null)
                {
                    // Wired to RecordPageIndex, so a page change here reloads the entry-type list,
                    // independent of the user pager.
                    _recordPagerVModel = new BaseMultiPagerVModel(RecordPageIndex);
                }
                return _recordPagerVModel;
            }
            set
            {
                _recordPagerVModel = value;
            }
        }


        private BaseMultiPagerVModel _recordPagerVModel;


        //交易记录
        private void RecordPageIndex(object para)
        {
            var mPara = (Dictionary<string, int>)para;
            // Page position is read from RecordPagerVModel inside GetContextLoad.
            GetContextLoad();
        }




        /// <summary>
        /// 交易记录表类型绑定
        /// </summary>
        public ObservableCollection<RecordAccountModel> RecordAccountModelist
        {
            get { return _recordAccountModelist; }
            set
            {
                _recordAccountModelist = value;
                OnPropertyChanged("RecordAccountModelist");
            }
        }



        private ObservableCollection<RecordAccountModel> _recordAccountModelist;

        /// <summary>
        /// 选中记账类型
        /// </summary>
        public TupleDictionary<Guid, RecordAccountModel> ListSelectedRecordModel { get; set; } = new TupleDictionary<Guid, RecordAccountModel>();
        /// <summary>
        /// 点击选中记账类型
        /// </summary>
        public RelayCommand MoseDownSelectRecord
        {
            get
            {
                return _moseDownSelectRecord ?? (_moseDownSelectRecord = new RelayCommand(SelectedRecordDown));
            }
            set
            {
                _moseDownSelectRecord = value;
            }
        }


        private RelayCommand _moseDownSelectRecord;

        /// <summary>
        /// Holds the entry type last clicked; QueDing posts against it. ClearText sets it to null
        /// on every LoadData, so a click is needed before confirming.
        /// </summary>
        Model.RecordAccountModel recordmodel = new RecordAccountModel();

        private void SelectedRecordDown(object para)
        {

            // The clicked list item itself becomes recordmodel, so QueDing reads its ReaId and
            // RecordType from the bound row.
            RecordAccountModel aRecord = para as RecordAccountModel;
            Guid reaId = aRecord.ReaId;
            recordmodel = aRecord;
            // Clears every row's highlight and sets it on the row whose ReaId matches, so at most
            // one row on the page shows as selected; each row is written by only one worker.
            RecordAccountModelist.AsParallel().ForAll(x =>
            {
                x.IsSeletedItem = false;
                if (x.ReaId == reaId)
                {
                    x.IsSeletedItem = true;
                }
            });


            // A second click on the same type leaves the first stored entry in place, though
            // recordmodel and the highlight were already updated above.
            if (ListSelectedRecordModel.ContainsKey(reaId))
                return;

            // 2. 字典中不存在将其增加进去，并设置选中状态
            RecordAccountModel recordCopy = JsonHelper.JsonDe<RecordAccountModel>(JsonHelper.JsonSe(aRecord));
            // The stored value is the result of a JsonHelper serialize/deserialize round trip of
            // the row, keyed by ReaId.
            ListSelectedRecordModel.Add(reaId, recordCopy);




        }



        /// <summary>
        /// 记账人员表类型绑定
        /// </summary>
        public ObservableCollection<UserInfoModel> UserInfoList
        {
            get { return _UserInfoList; }
            set
            {
                _UserInfoList = value;
                OnPropertyChanged("UserInfoList");
            }
        }



        private ObservableCollection<UserInfoModel> _UserInfoList;

        /// <summary>
        /// 点击选中用户类型
        /// </summary>
        public RelayCommand MoseDownSelectItem
        {
            get
            {
                return _MoseDownSelectItem ?? (_MoseDownSelectItem = new RelayCommand(SelectedMouseDown));
            }
        }



        private RelayCommand _MoseDownSelectItem;

        /// <summary>
        /// 点击确定
        /// </summary>
        public RelayCommand QueDingCommand
        {
            get
            {
                return _QueDingCommand ?? (_QueDingCommand = new RelayCommand(QueDing));
            }
        }



        private RelayCommand _QueDingCommand;

        /// <summary>
        /// 选中用户
        /// </summary>
        public TupleDictionary<Guid, UserInfoModel> ListSelectedUserInfo { get; set; } = new TupleDictionary<Guid, UserInfoModel>();

        /// <summary>
        /// Person last clicked; QueDing uses only its Gid and reloads the balances from UserInfoBll
        /// before changing them.
        /// </summary>
        UserInfoModel Usermodel = new UserInfoModel();

        private MerchantBll _merBll = new MerchantBll();

        private RecordAccountDetailBll _recordAccountDetailBll = new RecordAccountDetailBll();
        #endregion

        #region 私有方法
        /// <summary>
        /// 点击选中用户
        /// </summary>
        /// <param name="para"></param>
        private void SelectedMouseDown(object para)
        {
            UserInfoModel aUser = para as UserInfoModel;
            Guid gid = aUser.Gid;
            Usermodel = aUser;
            // Same single-highlight pass as for entry types, matching on Gid and setting
            // IsUserSelected.
            UserInfoList.AsParallel().ForAll(x =>
            {
                x.IsUserSelected = false;
                if (x.Gid == gid)
                {
                    x.IsUserSelected = true;
                }
            });


            // Repeat clicks on one user keep the entry first stored under that Gid.
            if (ListSelectedUserInfo.ContainsKey(gid))
                return;

            // 2. 字典中不存在将其增加进去，并设置选中状态
            UserInfoModel userCopy = JsonHelper.JsonDe<UserInfoModel>(JsonHelper.JsonSe(aUser));
            ListSelectedUserInfo.Add(gid, userCopy);
        }

        #endregion

        #region 公用方法
        public void LoadData(RelayCommand returnCommand)
        {
            // Kept for NavhomeCommand, which executes it; that command needs this assignment
            // first.
            ReturnCommand = returnCommand;
            ClearText();
            // Both pagers go back to the first page before the loads below, so the slices start at
            // offset 0.
            PagerVModel.PageIndex = RecordPagerVModel.PageIndex = 0;
            GetContextLoad();
            GetPersonLoad();
        }
        /// <summary>
        /// 历史记录加载
        /// </summary>
        private void GetContextLoad()
        {
            // Fetches every entry type for the merchant; paging is done in memory below.
            var rows = _recordAccountDetailBll.GetRecordAccountContentList(MerchantBll.MerModel.MerNumber.Value);
            if (rows != null)
            {
                // 获取总的记录数目
                RecordPagerVModel.PageDataCount = rows.Count;
                // With PageSize 10 and PageIndex 2, rows 21 to 30 are kept (skip 20, take 10), and
                // 20 is passed to AddRowNumbers as the first row's offset.
                rows = rows?.Skip(RecordPagerVModel.PageIndex * RecordPagerVModel.PageSize).Take(RecordPagerVModel.PageSize).ToList();
                this.RecordAccountModelist = new ObservableCollection<RecordAccountModel>(rows);
                // 添加装饰数据
                this.AddRowNumbers(this.RecordAccountModelist, this.RecordPagerVModel.PageSize * this.RecordPagerVModel.PageIndex);
            }

        }

        /// <summary>
        /// 人员信息加载
        /// </summary>
        private void GetPersonLoad()
        {
            var userBll = new UserInfoBll();

            // Fetches all users of the cached merchant, then slices them the same way as the entry
            // types.
            var rows = userBll.GetUserListMerId(Convert.ToInt32(Cache.Merchant.MerId));
            if (rows != null)
            {
                // 获取总的记录数目
                PagerVModel.PageDataCount = rows.Count;
                rows = rows?.Skip(PagerVModel.PageIndex * PagerVModel.PageSize).Take(PagerVModel.PageSize).ToList();
                this.UserInfoList = new ObservableCollection<UserInfoModel>(rows);
                // 添加装饰数据
                this.AddRowNumbers(this.UserInfoList, this.PagerVModel.PageSize * this.PagerVModel.PageIndex);
            }
        }

        /// <summary>
        /// 输入金额
        /// </summary>
        private string _accoutMount;
        /// <summary>
        /// 输入金额
        /// </summary>
        public string AccoutMount
        {
            get
            {
                return _accoutMount;
            }

            set
            {
                _accoutMount = value;
                // Text that fails CaptchaLibrary.ValidateNumber is replaced by an empty string
                // before the change is announced, so the bound box never keeps it.
                if (!CaptchaLibrary.ValidateNumber(_accoutMount))
                    _accoutMount = "";
                OnPropertyChanged("AccoutMount");
            }
        }


        /// <summary>
        /// 弹出记账成功确定
        /// </summary>
        /// <param name="ErrorPara"></param>
        private void QueDing(object ErrorPara)
        {
            if (ErrorPara != null)
            {

            }
            else
            {
                // Checks run in order: empty amount, bad format, not above zero, no type, no
                // person; only the first failing one is shown.
                if (string.IsNullOrEmpty(AccoutMount))
                {
                    Messages.ShowMessage("请输入记账金额!");
                }
                else if (!CaptchaLibrary.ValidateNumber(AccoutMount))
                {
                    Messages.ShowMessage("请输入正确的金额！");
                }
                else if (Convert.ToDecimal(AccoutMount) <= 0)
                {
                    Messages.ShowMessage("请输入大于零的金额！");
                }
                else if (recordmodel == null)
                {
                    Messages.ShowMessage("请选择记账类型!");
                }
                else if(Usermodel == null)
                {
                    Messages.ShowMessage("请选择被记账人!");
                }
                else
                {
                    // Balances are read fresh by Gid, so the arithmetic below starts from stored
                    // values rather than the list row.
                    UserInfoModel user = new UserInfoBll().GetUserModel(Usermodel.Gid);
                    RecordAccountDetailModel detail = new RecordAccountDetailModel();
                    detail.RadId = Guid.NewGuid();
                    detail.TranNo = Cache.TranNo;
                    detail.Gid = user.Gid;
                    detail.CreatedOn = CacheData.StampToDateTime();
                    detail.CreatedBy = Cache.UserInfo.UserName;
                    detail.ReaId = recordmodel.ReaId;
                    // Type 1 adds to both totals: with BorrowAmount 100, OweCashAmount 100 and
                    // amount 30, both become 130.
                    if (recordmodel.RecordType == 1)
                    {
                        user.BorrowAmount =  user.BorrowAmount + Convert.ToDecimal(AccoutMount);
                        user.OweCashAmount = user.OweCashAmount + Convert.ToDecimal(AccoutMount);
                    }
                    else
                    {
                        // Any other type is a repayment: with BorrowAmount 100 and amount 30,
                        // RepaymentAmount rises by 30 and both OweCashAmount and BorrowAmount
                        // become 70. An amount of 120 stops here with a message and writes
                        // nothing.
                        if (user.BorrowAmount >= Convert.ToDecimal(AccoutMount))
                        {
                            user.RepaymentAmount = user.RepaymentAmount + Convert.ToDecimal(AccoutMount);
                            user.OweCashAmount = user.BorrowAmount - Convert.ToDecimal(AccoutMount);
                            user.BorrowAmount = user.BorrowAmount - Convert.ToDecimal(AccoutMount);
                        }else if (user.BorrowAmount < Convert.ToDecimal(AccoutMount))
                        {
                            Messages.ShowMessage("还款超过了借款金额！");
                            return;
                        }
                    }
                    
                    detail.Amount =Convert.ToDecimal(AccoutMount);
                    // The detail row records the balance left owing after this entry.
                    detail.OweCash = user.OweCashAmount;
                    // The detail row and the person's balances are kept together or not at all,
                    // and success is shown only when both are written.
                    var saved = DataStore.InTransaction("JiZhangVModel->QueDing", () =>
                        _recordAccountDetailBll.AddRecord(detail) && new UserInfoBll().UpdateRecordAccountInfo(user));
                    // Because of &&, UpdateRecordAccountInfo runs only if AddRecord returned true;
                    // when the result is false no message is shown and the inputs stay filled.
                    if (saved)
                    {
                        Messages.ShowMessage("记账成功！");
                        // 导航到首页
                        ClearText();
                        // Inputs are cleared before leaving, and navigation goes through
                        // NavHomeCommand, which the owner of this view model assigns.
                        NavHomeCommand.Execute(new Dictionary<string, object> { { "navid", "H001001" } });
                    }
                }

            }



        }


        /// <summary>
        /// 返回登录之前的页面
        /// </summary>
        public RelayCommand ReturnCommand { get; set; }



        /// <summary>
        /// 总的回到首页业务
        /// </summary>

        public RelayCommand NavhomeCommand
        {
            // Executes ReturnCommand with the same navid dictionary, so it depends on
            // LoadData(RelayCommand) having set that command.
            get { return _NavhomeCommand ?? (_NavhomeCommand = new RelayCommand(OnNavhomeCommand)); }
        }


        private RelayCommand _NavhomeCommand;

        /// <summary>
        /// 回到首页
        /// </summary>
        /// <param name="parameter"></param>
        private void OnNavhomeCommand(object parameter)
        {
            ReturnCommand.Execute(new Dictionary<string, object> { { "navid", "H001001" } });
        }
        /// <summary>
        /// 点击回到首页
        /// </summary>
        public RelayCommand NavHomeCommand { get; set; }
        /// <summary>
        /// Left empty; loading for this screen happens in LoadData(RelayCommand).
        /// </summary>
        public override void LoadData()
        {
        }
        /// <summary>
        /// 每次重新进来或者点击确定后清空文本框
        /// </summary>
        private void ClearText()
        {
            // Resets the three inputs QueDing checks; the amount goes through the AccoutMount
            // setter, so the change is announced to the view.
            recordmodel = null;
            Usermodel = null;
            AccoutMount = null;
        }
        #endregion

 
    }


}
