/*
 * Backs the member card search page. Searching by phone number loads one page of open-card records
 * into MemberDataSource, and a click marks one record selected. Members can be imported from an
 * .xls file, or a template can be opened. LoadData(int, RelayCommand) sets the back command and
 * the import progress callback, so it must run before navigating home or importing. Search and
 * cancel reload through GetMemberSource(0), which returns the pager to the first page, while pager
 * changes pass 1 and keep the pager's page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model;
using TelteTix.Billards.TYControls;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using TelteTix.Billards.Register;

namespace TelteTix.Billards.PC.ViewModels
{
    public class SearchMemberVModel: BaseVModel
    {
        /// <summary>
        /// Used by the import, whose ImportTotal and FailTotal are read after it ends; searches
        /// create their own OpenCardRecordBll.
        /// </summary>
        private OpenCardRecordBll _openCardBll= new OpenCardRecordBll();
        private NPOIHelper _npoiHelper = new NPOIHelper();
        public SearchMemberVModel()
        {
        }

        private string _phoneNumber;

        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set
            {
                _phoneNumber = value;
                OnPropertyChanged("PhoneNumber");
            }
        }
        private ObservableCollection<OpenCardRecordModel> _memberDataSource;//开卡信息集合。

        public ObservableCollection<OpenCardRecordModel> MemberDataSource
        {
            get { return _memberDataSource; }
            set
            {
                _memberDataSource = value;
                OnPropertyChanged("MemberDataSource");
            }
        }
        /// <summary>
        /// 鼠标点击选中某一条信息
        /// </summary>
        private RelayCommand _MouseDownCommand;
        /// <summary>
        /// 查询会员
        /// </summary>
        private RelayCommand _SearchMerberCommand;

        #region 分页

        private BaseMultiPagerVModel _PagerVModel;
        public BaseMultiPagerVModel PagerVModel
        {
            get
            {
                // Created on first read, with PageIndex as the callback for page changes.
                return _PagerVModel ?? (_PagerVModel = new BaseMultiPagerVModel(PageIndex));
            }
            set
            {
                _PagerVModel = value;
            }
        }
        #endregion
        /// <summary>
        /// 开卡导入
        /// </summary>
        private RelayCommand _openRechargeCommand;
        /// <summary>
        /// 开卡导入
        /// </summary>
        public RelayCommand OpenRechargeCommand
        {
            get
            {
                return _openRechargeCommand ?? (_openRechargeCommand = new RelayCommand(() => { MemberImport(); }));
            }
        }
        /// <summary>
        /// Hidden once the file dialog closes, and set back to Visible on every later exit from
        /// MemberImport.
        /// </summary>
        private Visibility _visibleImport;

        public Visibility VisibleImport
        {
            get { return _visibleImport; }
            set
            {
                _visibleImport = value;
                OnPropertyChanged("VisibleImport");
            }
        }
        private string _importMsg;

        public string ImportMsg
        {
            get { return _importMsg; }
            set
            {
                _importMsg = value;
                OnPropertyChanged("ImportMsg");
            }
        }
        /// <summary>
        /// Everything except the import itself runs on the UI thread. It stops when there is no
        /// heartbeat or no invited code. Otherwise it asks for an .xls file and checks it with
        /// VerificationMerid. It then imports the file on a background thread and reports either
        /// the error message or the success and failure counts.
        /// </summary>
        private async void MemberImport()
        {
            if (!CacheData.HasHeartbeat)
            {
                Messages.ShowMessage("当前网络异常，无法执行该操作，请查询网络后再试！");
                return;
            }
            bool bResult = false;
            string msg;
            string fileName = "";
            bResult = await VerificationInvited();
            if (!bResult)
            {   return;   }

            OpenFileDialog opFile = new OpenFileDialog();
            opFile.Filter = "Execl files (*.xls)|*.xls";
            opFile.FilterIndex = 0;
            opFile.RestoreDirectory = true;
            opFile.Title = "请选择导入文件的路径";
            opFile.FileName = null;
            opFile.ShowDialog();
            fileName = opFile.FileName;
            VisibleImport = Visibility.Hidden;
            ImportMsg = "导入中...0%";
            // A cancelled dialog leaves FileName empty, so the display is restored and nothing is
            // imported.
            if (string.IsNullOrEmpty(fileName))
            {
                VisibleImport = Visibility.Visible;
                ImportMsg = "";
                return;
            }

            bResult = _npoiHelper.VerificationMerid(fileName, out msg);
            if (!bResult)
            {
                VisibleImport = Visibility.Visible;
                ImportMsg = "";
                Messages.ShowMessage(msg);
                return;
            }
            // bResult and msg are written inside the lambda and read only after the await
            // finishes; progress text during the import comes from the CacheData.ProgressMsgAction
            // set in LoadData.
            await Task.Run(() => {
                bResult = _openCardBll.OpenImportFile(fileName, out msg);

            });
            if (!bResult)
            {
                // A failed import with an empty message shows nothing.
                if (!string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(msg))
                {
                    Messages.ShowMessageConfirm("错误 " + msg);
                }
               
            }
            else
            {
                Messages.ShowMessageConfirm(string.Format("成功导入{0}条,失败{1}条", _openCardBll.ImportTotal, _openCardBll.FailTotal));
            }
            VisibleImport = Visibility.Visible;
            ImportMsg = "";
        }

        /// <summary>
        /// 判断是否有邀请码，没有弹出邀请码窗体
        /// </summary>
        private async Task<bool> VerificationInvited()
        {
            if (!string.IsNullOrEmpty(CacheData.InvitedCode))
            {
                return true;
            }

            // The answer depends only on whether CacheData.InvitedCode holds a code after the
            // server call or after the modal window closes.
            var bResult = await MerchantBll.GetInvitedCode();
            if (!bResult || string.IsNullOrEmpty(CacheData.InvitedCode))
            {
                OpenInvitedFrom();
            }

            if (string.IsNullOrEmpty(CacheData.InvitedCode))
            {
                return false;
            }
            return true;
        }
        private void OpenInvitedFrom()
        {
            InvitedCodeView invited = new InvitedCodeView();
            invited.IsInvitedCode = true;

            invited.ShowDialog();
        }
        /// <summary>
        /// 会员模板下载
        /// </summary>
        private RelayCommand _loadMemberTemplateCommand;
        /// <summary>
        /// 会员模板下载
        /// </summary>
        public RelayCommand LoadMemberTemplateCommand
        {
            get
            {
                return _loadMemberTemplateCommand ?? (_loadMemberTemplateCommand = new RelayCommand(() => { OpenMemberTemplate(); }));
            }
        }
        /// <summary>
        /// 开卡模板下载
        /// </summary>
        private void OpenMemberTemplate()
        {
            try
            {
                NPOIHelper npoiHelper = new NPOIHelper();
                var filePath = npoiHelper.BuildEmptyExcel();
                if (string.IsNullOrEmpty(filePath))
                {
                    filePath = AppDomain.CurrentDomain.BaseDirectory + @"Templates\MemberImport.xls";
                    npoiHelper.SetSheetName(filePath);

                }
                System.Diagnostics.Process.Start(filePath);
            }
            catch (System.IO.FileNotFoundException )
            {
                Messages.ShowMessage("指定的excel文件不存在或已损坏,请联系技术人员");  
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("SearchMemberVModel->OpenMemberTemplate", ex);
            }

        }
        public RelayCommand MouseDownCommand
        {
            get { return _MouseDownCommand ?? (_MouseDownCommand = new RelayCommand(OnMouseDownCommand)); }
        }
        public RelayCommand SearchMerberCommand
        {
            get { return _SearchMerberCommand ?? (_SearchMerberCommand = new RelayCommand(OnSearchMerberCommand)); }
        }
        /// <summary>
        /// 返回功能首页
        /// </summary>
        public RelayCommand BackHomeCommand { get; set; }
        /// <summary>
        /// 导航到首页。
        /// </summary>
        private RelayCommand _NavhomeCommand;
        public RelayCommand NavhomeCommand
        {
            get { return _NavhomeCommand ?? (_NavhomeCommand = new RelayCommand(OnNavhomeCommand)); }
        }
        /// <summary>
        /// BackHomeCommand is set by LoadData(int, RelayCommand); before that call it is null and
        /// this throws.
        /// </summary>
        private void OnNavhomeCommand(object parameter)
        {

            BackHomeCommand.Execute(new Dictionary<string, object>() {
                { "navid", "H001001" }
            });
        }
        public void LoadData(int wintype, RelayCommand relayCommand)
        {
            BackHomeCommand = relayCommand;
            PhoneNumber = "";
            // Installs the progress callback used during import: 25 of 200 rows gives (25/200)*100
            // = 12.5, truncated to 12%.
            CacheData.ProgressMsgAction = new Action<double, double>((double current, double total) => {
                int percent = (int)((current / total) * 100);
                ImportMsg = string.Format(" 已导入...{0}%", percent.ToString());
            });
        }

        /// <summary>
        /// Does nothing; the page is set up through the two-argument overload.
        /// </summary>
        public override void LoadData()
        {
        }

        /// <summary>
        /// 取消查询
        /// </summary>
        private RelayCommand _CancleSearchMemberCommand;
        public RelayCommand CancleSearchMemberCommand
        {
            get { return _CancleSearchMemberCommand ?? (_CancleSearchMemberCommand = new RelayCommand(OnCancleSearchMemberCommand)); }
        }
        /// <summary>
        /// Pager callback; the dictionary must hold "PageSize" and "PageIndex" or a
        /// KeyNotFoundException is thrown. GetMemberSource(1) then takes size and index from
        /// PagerVModel.
        /// </summary>
        private void PageIndex(Object para)
        {
            var valuePair = (Dictionary<string, int>)para;
            var pageSize = valuePair["PageSize"];
            var pageIndex = valuePair["PageIndex"];
            GetMemberSource(1);
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="index"></param>
        private void GetMemberSource(int index = 1)
        {
            int total = 0;

            int pagesize = PagerVModel.PageSize;
            int pageindex = PagerVModel.PageIndex;
            if (index == 0)
            {
                pageindex = PagerVModel.PageIndex = 0;
            }

          
            MemberDataSource =
                new ObservableCollection<OpenCardRecordModel>(
                    new OpenCardRecordBll().GetCardListPager(PhoneNumber, pagesize, pageindex, ref total)
                        .OrderByDescending(s => s.CreatedOn).ThenBy(s => s.ModifiedOn).ToList());
            this.AddRowNumbers(MemberDataSource, pagesize*pageindex);
            PagerVModel.PageDataCount = total;

        }
        #region 实现逻辑.

        /// <summary>
        /// 鼠标点击某条信息
        /// </summary>
        /// <param name="parameter"></param>
        private void OnMouseDownCommand(object parameter)
        {
            // parameter must be an OpenCardRecordModel, or model is null and this throws. The
            // PLINQ pass clears every row and marks each row whose OcrId matches, so every row
            // sharing that id is selected.
            var model = parameter as OpenCardRecordModel;
            var resId = model.OcrId;
            MemberDataSource.AsParallel().ForAll(x =>
            {
                x.IsCardSelected = false;
                if (x.OcrId == resId)
                {
                    x.IsCardSelected = true;
                }
            });
        }
        /// <summary>
        /// 查询会员
        /// </summary>
        /// <param name="parameter"></param>
        private void OnSearchMerberCommand(object parameter)
        {
            // A search needs a phone number and always starts from the first page.
            if (string.IsNullOrEmpty(PhoneNumber))
            {
                Messages.ShowMessage("请输入" + "手机号" + "！");
                return;
            }

            GetMemberSource(0);
        }
        private void OnCancleSearchMemberCommand(object parameter)
        {
            // Clears the phone number and reloads from the first page.
            PagerVModel.PageIndex = 0;
            PhoneNumber = "";
            GetMemberSource(0);
        }
        #endregion
    }
}
