/*
 * Drives the login window: it checks the entered credentials against the merchant's users, opens
 * or resumes a shift record, then shows the main window. The constructor calls
 * Cache.GetObnoToUserM and reads the displayed version from UpdateConfig.xml. Login calls
 * GetLoginUser, which sends the MD5 hash of the password. On a match it fills both user caches and
 * runs AddTransition. Login then continues only if Cache.SysSettings is set and Cache.TransitionId
 * is not empty. A separate command resets a forgotten password by user name and phone number, then
 * returns to the login view through BackLogindelegate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml;
using Newtonsoft.Json.Linq;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Common.Validates;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Api;
using TelteTix.Billards.TYControls;

namespace TelteTix.Billards.PC.ViewModels
{
    public class LoginVModel : BaseVModel
    {
        private UserInfoBll _userBll = new UserInfoBll();
        //时时登陆窗口关闭的回调
        public Action Closedelegate;
        /// <summary>
        /// Called after a successful password reset to switch back to the login view. Like
        /// Closedelegate, it must be set by the owner before it is needed.
        /// </summary>
        public Action BackLogindelegate;

        #region 属性

        /// <summary>
        /// Starts with the last user name saved by CacheData.SetLastvisit after an earlier
        /// successful login.
        /// </summary>
        private string _userName = CacheData.Lastvisit;
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; OnPropertyChanged("UserName"); }
        }

        private string _passWord = "000000";
        public string PassWord
        {
            get { return _passWord; }
            set { _passWord = value; OnPropertyChanged("PassWord"); }
        }

        private string _phoneNum;
        public string PhoneNum
        {
            get { return _phoneNum; }
            set { _phoneNum = value; OnPropertyChanged("PhoneNum"); }
        }

        private string _companyName;
        public string CompanyName
        {
            get { return _companyName; }
            set { _companyName = value; OnPropertyChanged("CompanyName"); }
        }

        private string _version;
        public string Version
        {
            get { return _version; }
            set { _version = value; OnPropertyChanged("Version"); }
        }
        #endregion

        #region 构造函數
        public LoginVModel()
        {
            // Its return value is discarded here. GetLoginUser calls it again before each lookup.
            Cache.GetObnoToUserM();
            CompanyName = MerchantBll.MerModel.MerchantsName;
            // GetVersionNo returns null when the file or node is missing or the load fails, and
            // then "1.0.0" is shown. A CurrentVersion text of 2.1 displays as "V 2.1".
            Version = GetVersionNo() ?? "1.0.0";
        }
        #endregion

        #region 登录

        private RelayCommand _loginCommand = null;
        public RelayCommand LoginCommand
        {
            get { return _loginCommand ?? (_loginCommand = new RelayCommand(OnLoginCommand)); }
        }
        private RelayCommand _keyDownCommand = null;
        public RelayCommand KeyDownCommand
        {
            // The key-down binding uses the same handler as the login button.
            get { return _keyDownCommand ?? (_keyDownCommand = new RelayCommand(OnLoginCommand)); }
        }


        public override void LoadData()
        {
        }

        /// <summary>
        /// The empty-field checks live only here. Code that calls Login directly skips them.
        /// </summary>
        private void OnLoginCommand(object para)
        {
            if (String.IsNullOrEmpty(UserName))
            {
                Messages.ShowMessage("请输入用户名!");
                return;
            }
            if (String.IsNullOrEmpty(PassWord))
            {
                Messages.ShowMessage("请输入密码!");
                return;
            }
            Login();
        }

        public UserInfoModel GetLoginUser()
        {
            string uri = Cache.GetObnoToUserM();
            // Only the MD5 hash is passed to GetUserModel; the plain text is not passed on.
            string pwd = Md5Manger.Md5Encrypt(PassWord, Md5EncryptType.Normal);
            // Both the merchant key string and Cache.Merchant must be present. Otherwise null is
            // returned, and Login then also shows its wrong-password message.
            if (string.IsNullOrEmpty(uri) || Cache.Merchant == null)
            {
                Messages.ShowMessage("本电脑初始化商家信息失败，请联系技术人员支持！");
                return null;
            }
            UserInfoModel uModel = _userBll.GetUserModel(UserName, pwd, Convert.ToInt32(Cache.Merchant.MerId));
            // A user from another merchant is still returned, but nothing is cached and no shift
            // is opened here.
            if (uModel != null && uModel.MerId == Convert.ToInt32(Cache.Merchant.MerId))
            {
                Cache.UserInfo = uModel;
                Cache.IsRefreshUserInfo = false;
                CacheData.UserInfo = uModel;
                // Runs only after Cache.UserInfo and CacheData.UserInfo are set, because
                // AddTransition reads both to build a new shift.
                AddTransition();
            }
            return uModel;
        }

        private string GetVersionNo()
        {
            string strVersion = null;
            string configFileName = AppDomain.CurrentDomain.BaseDirectory + "UpdateConfig.xml";//配置文件
            if (File.Exists(configFileName))
            {
                XmlDocument doc = new XmlDocument();
                // A null resolver stops external DTDs and entities from being resolved while the
                // file loads.
                doc.XmlResolver = null;
                try
                {
                    doc.Load(configFileName);
                    // Expects a root UpdateInfo element with a CurrentVersion child.
                    XmlNode xn = doc.SelectSingleNode("UpdateInfo/CurrentVersion");
                    if (xn != null)
                    {
                        strVersion = "V " + xn.InnerText;
                    }
                }
                catch (Exception ex)
                {
                    Messages.ShowMessage(" 读取版本失败！");
                    LogHelper.ErrorLog("GuanYuVModel->GetVersionNo", ex, false);
                }
            }
            else
            {
                Messages.ShowMessage(" 读取版本失败！");
            }
            return strVersion;
        }

        public void Login()
        {
            UserInfoModel model = GetLoginUser();
            if (model == null)
            {
                Messages.ShowMessage("用户名密码错误！");
                return;
            }
            // A null here stops login even though the user and shift are already cached.
            if (Cache.SysSettings == null)
            {
                Messages.ShowMessage("设置信息获取失败，请重试！");
                return;
            }

            //提交交班信息。
            if (Cache.TransitionId == Guid.Empty)
            {
                // Empty means AddTransition neither resumed a shift nor got an id back, or it
                // threw and only logged.
                Messages.ShowMessage("提交上班信息失败，请重试！");
                return;
            }

            //提交交班信息。
            if (Cache.TransitionId == Guid.Empty)
            {
                Messages.ShowMessage("提交上班信息失败，请重试！");
                return;
            }
            else
            {
                // Saved so the next launch pre-fills UserName.
                CacheData.SetLastvisit(UserName);
                MainWindow main = new MainWindow();
                MainWindowVModel mainModel = new MainWindowVModel();
                main.DataContext = mainModel;
                main.Show();
                // The login window is closed only after the main window is shown.
                Closedelegate();
            }
        }

        /// <summary>
        /// An unfinished shift is resumed when there is no finished one, or when the finished one's
        /// Time is not later than the unfinished one's OnTime. Otherwise a new shift is added.
        /// Example: finished at 18:00 and unfinished opened at 09:00 gives a new shift, while
        /// unfinished opened at 19:00 is resumed. Any exception is logged and leaves TransitionId
        /// unchanged.
        /// </summary>
        private void AddTransition()
        {
            try
            {
                Guid trId = Guid.Empty;
                DateTime StartDateTime = CacheData.StampToDateTime();
                TransitionModel modelFinished = _userBll.GetFinishedTrans(Cache.Merchant.MerId);//刚刚交接班的对象
                TransitionModel modelUnfinished = _userBll.GetUnFinishedTrans(Cache.Merchant.MerId);//未交接班的对象

                if (modelUnfinished != null)
                {
                    if (modelFinished == null)
                    {
                        trId = modelUnfinished.TrId;
                        Cache.TranNo = modelUnfinished.TranNo.Value;
                    }
                    else
                    {
                        if (modelFinished.Time > modelUnfinished.OnTime)
                        {
                            trId = Guid.Empty;
                        }
                        else
                        {
                            trId = modelUnfinished.TrId;
                            Cache.TranNo = modelUnfinished.TranNo.Value;
                        }
                    }
                }
                // A resumed shift sets TransitionId and returns without writing any new record.
                if (trId != Guid.Empty)
                {
                    Cache.TransitionId = trId;
                    return;
                }

                //新添数据
                TransitionModel newTransition = new TransitionModel();
                newTransition.TrId = Guid.Empty;
                newTransition.MerId = Cache.UserInfo.MerId;
                newTransition.ToUser = Cache.UserInfo.UserName;
                newTransition.ToUserId = Cache.UserInfo.UsId;
                newTransition.OnTime = StartDateTime;
                newTransition.TranNo = Cache.GetTranNo();
                newTransition.CreatedBy = CacheData.UserInfo.UserName.ToString();
                newTransition.CreatedOn = CacheData.StampToDateTime();
                // The opening balance carries over the last finished shift's PaidBalances. It is 0
                // when there is no finished shift or its value is null.
                newTransition.Balances = modelFinished != null ? modelFinished.PaidBalances.HasValue ? modelFinished.PaidBalances.Value : 0 : 0;
                // TrId goes out as Guid.Empty, and the id the BLL returns becomes this session's
                // shift id.
                Cache.TransitionId = _userBll.AddTransition(newTransition);
                Cache.TranNo = newTransition.TranNo.Value;
                // Records the current shift locally for this user. A missing OnTime would be
                // stored as DateTime.MaxValue.
                ConfigHelper.MarkCurTrans(Cache.UserInfo.UsId, Cache.TransitionId, newTransition.OnTime.HasValue ? newTransition.OnTime.Value : DateTime.MaxValue);
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("frmLogin->AddTransition", ex, true);
            }
        }

        #endregion
        #region 關閉
        /// <summary>
        /// 關閉窗口
        /// </summary>
        private RelayCommand _closeCommand;
        public RelayCommand CloseCommand
        {
            get { return _closeCommand ?? (_closeCommand = new RelayCommand(OnCloseCommand)); }
        }
        private void OnCloseCommand(object para)
        {
            // Shuts down the whole application, not just this window.
            Application.Current.Shutdown();
        }
        #endregion
        #region 重置密碼
        /// <summary>
        /// 密碼重置
        /// </summary>
        private RelayCommand _confirmCommand;
        public RelayCommand ConfirmCommand
        {
            get { return _confirmCommand ?? (_confirmCommand = new RelayCommand(OnConfirmCommand)); }
        }
        /// <summary>
        /// parameter must be a dictionary with "username" and "password" keys. The "password" entry
        /// holds the phone number that is checked below.
        /// </summary>
        private void OnConfirmCommand(object parameter)
        {
            var dic = parameter as Dictionary<string, Object>;
            string userName = dic["username"].ToString();
            string phone = dic["password"].ToString();
            try
            {
                // The network check comes first, so no input is validated while offline.
                if (InternetState.IsConnectedInternet())
                {
                    if (String.IsNullOrEmpty(userName))
                    {
                        Messages.ShowMessage("请输入账号！");
                        return;
                    }
                    if (!CaptchaLibrary.IsboolPhones(phone))
                    {
                        Messages.ShowMessage("请输入正确格式的手机号码！");
                        return;
                    }
                    string uri = Cache.GetObnoToUserM();
                    if (string.IsNullOrEmpty(uri) || Cache.Merchant == null)
                    {
                        Messages.ShowMessage("本电脑初始化商家信息失败，请联系技术人员支持！");
                        return;
                    }
                    // data carries JSON with IsTrue and uPsw. code "1" means the reset failed, "2"
                    // means the phone and user do not match, and any other code is a general
                    // failure.
                    TyResultModel tyResult = _userBll.GetUserPassword(Cache.Merchant.MerId, userName, phone);
                    if (tyResult.data != null && tyResult != null)
                    {
                        JObject jo = JsonHelper.JsonLinq(tyResult.data.ToString());
                        bool IsTrue = (bool)jo["IsTrue"];
                        string uPsw = (string)jo["uPsw"];
                        if (!IsTrue)
                        {
                            if (tyResult.code == "1")
                            {
                                Messages.ShowMessage("您的密码重置失败,请联系桌球城联盟项目组技术人员！");
                            }
                            else if (tyResult.code == "2")
                            {
                                Messages.ShowMessage("手机号与当前商家的用户名不匹配！");
                            }
                            else
                            {
                                Messages.ShowMessage("找回密码失败，请联系技术人员！");
                            }
                            return;
                        }
                        // The new password from the server is hashed the same way GetLoginUser
                        // hashes, so it is stored in the form a later login sends.
                        string pwd = Md5Manger.Md5Encrypt(uPsw, Md5EncryptType.Normal);
                        _userBll.RegistPassword(pwd, userName);
                        Messages.ShowMessage("您的密码已重置,新密码已经发送至您的手机请查阅！");
                        PhoneNum = string.Empty;
                        // Clears the phone field and returns to the login view.
                        BackLogindelegate();
                    }
                    else
                    {
                        // Uses the same code-to-message mapping as the IsTrue false branch, for
                        // when no data came back.
                        if (tyResult.code == "1")
                        {
                            Messages.ShowMessage("您的密码重置失败,请联系桌球城联盟项目组技术人员！");
                        }
                        else if (tyResult.code == "2")
                        {
                            Messages.ShowMessage("手机号与当前商家的用户名不匹配！");
                        }
                        else
                        {
                            Messages.ShowMessage("找回密码失败，请联系技术人员！");
                        }
                    }
                }
                else
                {
                    Messages.ShowMessage("无网络链接，请检查网络");
                    return;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("frmRetrievePassword->密码找回", ex, true);
            }
        }
        #endregion

    }
}
