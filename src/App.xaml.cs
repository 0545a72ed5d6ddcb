/*
 * Starts the desktop client by running a startup check first and showing the login window, bound
 * to its view model, only after that check returns true. The check refuses a second running
 * instance, renames and restores local files, loads log4net settings from the config folder and
 * hooks global exception logging. It then runs the update and licence checks inside a waiting
 * message. Those checks share two static flags that the wait loop polls. Every path that launches
 * the updater or the registration program ends this process with Environment.Exit.
 */
using System;
using System.Windows;
using TelteTix.Billards.PC.ViewModels;
using TelteTix.Billards.TYControls;
using System.Diagnostics;
using System.Threading;
using TelteTix.Billards.Common.Util;
using System.IO;
using TelteTix.Billards.UpdateClient.BCode;
using TelteTix.Billards.Bll;
using System.Windows.Threading;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.UpdateClient;
using TelteTix.Billards.Common;


namespace TelteTix.Billards.PC
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    { 
        /// <summary>
        /// Shared by LoadUpdateAndRegister and CheckRegister to start the asynchronous upload of
        /// unsynced records.
        /// </summary>
        readonly OptRecordBll _optBll = new OptRecordBll();

        /// <summary>
        /// Static flags polled by the wait loop in Check, which keeps sleeping while either is
        /// true. Registration starts out pending; CheckRegister clears it on a hardware match, and
        /// CheckUpdate or IsAllowUpdate clear the update flag.
        /// </summary>
        static bool _isRunRegister = true;
        static bool _isRunUpdate = true;
        /// <summary>
        /// Hardware fingerprint of this machine, read once when the type is initialized;
        /// CheckRegister compares it with the hardware value stored on the cached merchant.
        /// </summary>
        static string _strHd = Cache.HardWareMd5;

        public delegate void Defaultdelegate();
        /// <summary>
        /// Check runs before base.OnStartup, so a failed check ends the process before any window
        /// exists. The view model's close and back-to-login delegates are wired to the window
        /// before the model becomes its DataContext, so calls raised by the model reach this
        /// window.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                // A false result covers both a second running instance and any exception caught
                // inside Check.
                if (!Check())
                {
                    //CurrentDomain_UnhandledException单列会启动多个启动，退出不了
                    Environment.Exit(0);
                }

                LoginView loginWindow = new LoginView();
                var model = new LoginVModel();
                model.Closedelegate += loginWindow.CloseWindow;
                model.BackLogindelegate += loginWindow.BackLogin;
                loginWindow.DataContext = model;
                base.OnStartup(e);
                loginWindow.Show();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Looks for another process with the same process name as the current one, and a different
        /// Id counts as a second instance. Only the name is matched, so any program whose
        /// executable has the same name also counts.
        /// </summary>
        public bool IsExist()
        {
            Process[] ps;
            ps = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
            foreach (Process p in ps)
            {
                if (p.Id != Process.GetCurrentProcess().Id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 检查是否启动程序
        /// </summary>
        /// <returns></returns>
        bool Check()
        {
            try
            {
                // When another instance is found, the message stays up for two seconds before
                // Check returns false and OnStartup exits.
                if (IsExist())
                {
                    Messages.ShowMessage("程序已运行！");
                    Thread.Sleep(2000);
                    return false;
                }
                ChangeCompactFilesName();//修改sdf文件名
                CheckConfigContent();
                string path = System.AppDomain.CurrentDomain.BaseDirectory;
                // If the local log4net config file is missing, File.Open throws, the catch below
                // logs it and returns false, and startup stops.
                using (FileStream fs = File.Open(path + "/config/log4net_local.config", FileMode.Open))
                {
                    log4net.Config.XmlConfigurator.Configure(fs);
                }

                // Handlers are bound after logging is configured and before the update and licence
                // work starts.
                BindExceptionHandler();
                // The waiting function runs LoadUpdateAndRegister, then polls the two flags every
                // 500 ms for at most 30 rounds, about 15 seconds, and returns true whether or not
                // both flags cleared.
                Messages.WaitingFunc = () =>
                {
                    LoadUpdateAndRegister();
                    //加载子更新和注册，必须分2个线程，子线程启动后，主线程必须等子线程加载以后才继续
                    for (int i = 0; (_isRunRegister || _isRunUpdate) && i < 30; i++)
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                    return true;
                };
                // The result of the waiting dialog becomes the result of Check and decides whether
                // the login window is shown.
                return Messages.ShowMessageWaiting();
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("Check", ex);
                return false;
            }
        }

        /// <summary>
        /// 绑定异常处理事件
        /// </summary>
        void BindExceptionHandler()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            DispatcherUnhandledException += App_DispatcherUnhandledException;
        }

        /// <summary>
        /// Only logs. The exception object is cast with as, so a thrown object that is not an
        /// Exception is logged as null.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            LogHelper.ErrorLog(exception: e.ExceptionObject as Exception);
        }

        /// <summary>
        /// Marking the exception handled keeps the application running after an exception on the UI
        /// thread; the exception is only logged.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LogHelper.ErrorLog(exception: e.Exception);
            e.Handled = true;
        }



        /// <summary>
        /// Order is: upload unsynced records when a merchant id is known, then the update check,
        /// then the licence check. CheckUpdate may end the process before the licence is checked.
        /// </summary>
        void LoadUpdateAndRegister()
        {

            // Heartbeat is forced true here, so the network-dependent branches below see a
            // connected state at this point.
            CacheData.HasHeartbeat = true;//外网是否连通状态TRUE才能调用，否则会导致状态panding
            if (CacheData.HasHeartbeat && CacheData.MerID > 0)//外网连接上和商户启动后，同步未上传的交易记录做用户行为统计
            {
                _optBll.AsyncGetUnSyncDataList();
            }
            // When updates are not allowed, or the request times out, the update flag is cleared
            // so the wait loop only waits on registration.
            if (IsAllowUpdate())//外网连接获取更新状态后是否允许更新
            {
                CheckUpdate();
            }
            else
            {
                _isRunUpdate = false;
            }
            if (_isRunRegister)//本地状态验证
            {
                CheckRegister();
            }
        }

        /// <summary>
        /// 系统更新进程
        /// </summary>
        public static void CheckUpdate()
        {
            try
            {
                string filePath = AppDomain.CurrentDomain.BaseDirectory + "TelteTix.Billards.UpdateClient.exe";
                // With no updater executable, the user is told, registration stays pending and the
                // update flag is cleared, so registration still runs.
                if (!File.Exists(filePath))
                {
                    Messages.ShowMessageConfirm("更新程序不存在或被损坏！");
                    _isRunRegister = true;
                    _isRunUpdate = false;
                    return;
                }

                // On a new version the updater starts with "-e", without a window and with output
                // redirected, and this process exits right after starting it.
                if (VersionCompare.Instance.HasNewVersion())//如果有新版本
                {
                    Process p = new Process();
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.FileName = filePath;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.Arguments = "-e";
                    // Mandatory updates start without asking. Otherwise the updater starts only if
                    // the user confirms the dialog.
                    if (AppGlobalPool.IsMandatoryUpdate)//修复补丁，不提示强制更新
                    {
                        p.Start();
                        Environment.Exit(0);

                    }
                    else
                    {
                        if (Messages.ShowMessageDialog("有新的版本，请问是否立刻更新？"))
                        {
                            p.Start();
                            Environment.Exit(0);

                        }
                    }
                    _isRunUpdate = true;
                }
                // This runs even after the _isRunUpdate = true above, so a declined update also ends
                // with _isRunUpdate false and releases the wait loop.
                _isRunUpdate = false;

            }
            catch (Exception ex)
            {
                // An exception leaves _isRunUpdate unchanged. If the flag was still true, the wait
                // loop in Check runs until its 30-round limit.
                Messages.ShowMessageConfirm("更新异常：" + ex.Message);
                LogHelper.ErrorLog("frmLogin->CheckUpdate", ex);
            }
        }


        /// <summary>
        ///验证授权
        /// </summary>

        void CheckRegister()
        {
            try
            {
                CommandBll bll = new CommandBll();
                var result = false;
                // No cached merchant starts the registration program in "-e" mode. A hardware
                // match ends the check. A mismatch while offline exits to the registration
                // program. A mismatch while online goes to server verification.
                if (Cache.Merchant != null)//如果已经加载了授权信息
                {
                    if (_strHd == Cache.Merchant.HardwareInfo)// 授权的硬件信息和正在启动的软件一致
                    {
                        _isRunRegister = false;
                        return;
                    }
                    if (!CacheData.HasHeartbeat)//断网情况下
                    {
                        //本地有授权信息，硬件不一致，包含的导致授权有漏洞，跟踪是否有状态，如果没有不能启动，退出,弹出注册窗口
                        _isRunRegister = false;
                        // ExecRegister ends the process, so the online verification below is not
                        // reached from this branch.
                        ExecRegister("-e");
                    }
                    //需要联网验证该信息状态是否有效
                    string tips = "";
                    // VerificationMerInfo fills tips by reference, and that message is shown to
                    // the user when verification fails.
                    result = bll.VerificationMerInfo(_strHd, ref tips);
                    if (result)
                    {
                        _optBll.AsyncGetUnSyncDataList();
                        // The hardware comparison is repeated while holding
                        // OptRecordBll.AsyncDownloadLock, after the download has been started. A
                        // match clears the flag; otherwise ExecRegister starts the registration
                        // program with no arguments and exits. Exceptions inside the lock are
                        // swallowed.
                        lock (OptRecordBll.AsyncDownloadLock)
                        {
                            try
                            {
                                if (_strHd == Cache.Merchant.HardwareInfo)
                                {
                                    _isRunRegister = false;
                                    return;
                                }
                                //将会启动子窗口授权通过后再启动主程序（验证复制授权信息时是否完整，绕过主程序运行的漏洞）
                                ExecRegister("");
                            }
                            catch { }
                        }
                        return;
                    }
                    //如果验证获取信息后的状态无效
                    Messages.ShowMessageConfirm(tips);
                    ExecRegister("");
                }
                else//如果没有授权信息
                {
                    ExecRegister("-e");//弹出窗体并设置模式下载授权信息或使用兑换码授权
                }

            }
            catch (Exception ex)
            {
                // Any exception in the licence check shows a message, logs it and ends the
                // process.
                Messages.ShowMessageConfirm("验证异常：" + ex.Message);
                LogHelper.ErrorLog("frmLogin->CheckRegister", ex);
                Environment.Exit(0);
            }
        }
        //启动注册进程
        void ExecRegister(string arguments, string exeFilePath = "TelteTix.Billards.Register.exe")
        {
            // Launches an executable from the base directory, the registration program by default,
            // with the given arguments and no window. It then exits this process in every case,
            // even when the file is missing.
            string filePath = AppDomain.CurrentDomain.BaseDirectory + exeFilePath;
            if (File.Exists(filePath))
            {
                Process p = new Process();
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.FileName = filePath;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.Arguments = arguments;
                p.Start();
            }
            else
            {
                Messages.ShowMessageConfirm("验证程序不存在或被损坏！");
            }
            _isRunRegister = true;
            Environment.Exit(0);
        }

        bool IsAllowUpdate()
        {
            // If the updater executable is missing but a copy with ".del" appended exists, that
            // copy is renamed back before anything else.
            string filePath = AppDomain.CurrentDomain.BaseDirectory + "TelteTix.Billards.UpdateClient.exe";

            if (!File.Exists(filePath))
            {
                string delPath = filePath + ".del";
                if (File.Exists(delPath))
                {
                    File.Move(delPath, filePath);
                }
            }

            // Offline, no request is made and updates are refused.
            if (!CacheData.HasHeartbeat)//如果网络不通
            {
                _isRunUpdate = false;
                return false;
            }

            //单线程线程请求
            Func<bool> func = new Func<bool>(MerchantBll.IsAllowUpdate);
            // MerchantBll.IsAllowUpdate runs on a thread-pool thread through the delegate's
            // BeginInvoke, and the caller waits at most 8000 ms. On a timeout, false is returned
            // without calling EndInvoke.
            var iar = func.BeginInvoke(null, null);
            var result = iar.AsyncWaitHandle.WaitOne(8000);
            if (result)
            {
                if (iar.IsCompleted)
                {
                    // EndInvoke returns the answer of the call and rethrows any exception raised
                    // inside it.
                    result = func.EndInvoke(iar);
                    return result;
                }
                return false;
            }
            return result;
        }
        /// <summary>
        /// 修改sdf数据库名
        /// </summary>
        void ChangeCompactFilesName()
        {
            // Renames billiards.sdf to billiard.sdf only when the first exists and the second does
            // not, so an existing billiard.sdf is never overwritten. Failures are logged, not
            // thrown.
            try
            {
                string filePath = AppDomain.CurrentDomain.BaseDirectory + "billiards.sdf";
                if (!File.Exists(filePath))
                {
                    return;
                }
                string filePath2 = AppDomain.CurrentDomain.BaseDirectory + "billiard.sdf";
                if (File.Exists(filePath2))
                {
                    return;
                }
                File.Move(filePath, filePath2);
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("frmLogin->ChangeCompactFilesName", ex,false);
            }
        }

        void CheckConfigContent()
        {

            // When CacheData.IsCover is false, the content of wpf.xml is written to the default
            // config path with FileMode.Create, which truncates any existing file. The invited
            // code and merchant id held in CacheData are then set through ConfigHelper.
            if (!CacheData.IsCover)
            {
                string filePath = AppDomain.CurrentDomain.BaseDirectory + "wpf.xml";
                var configContent = FilesIOHelper.Read(filePath);
                FilesIOHelper.Write(AppDomain.CurrentDomain.BaseDirectory + CacheData.DefaultConfigPath, configContent, System.IO.FileMode.Create);
                ConfigHelper.SetCongfig("InvitedCode", CacheData.InvitedCode);
                ConfigHelper.SetCongfig("MerchantID", CacheData.MerchantID);
            }

            // Two other client executables in the base directory are deleted on every start, when
            // present.
            string filePath1 = AppDomain.CurrentDomain.BaseDirectory + "TelteTix.Register.Client.exe";

            if (File.Exists(filePath1))
            {
                File.Delete(filePath1);
            }

            string filePath2 = AppDomain.CurrentDomain.BaseDirectory + "TelteTix.UpdateSystem.Client.exe";

            if (File.Exists(filePath2))
            {
                File.Delete(filePath2);
            }
        }
    }
}
