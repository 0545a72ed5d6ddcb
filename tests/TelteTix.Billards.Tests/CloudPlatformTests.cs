/*
 * Runs the cloud-platform calls (heartbeat, record upload, update check, licence verification and
 * QR payment polling) against a local CloudPlatformServer on loopback, with CacheData.ApiUrl
 * pointed at it by the constructor and cleared by Dispose. A "down" URL uses a port that was free
 * a moment ago, so connections to it are refused. The server URL is resolved once per process and
 * shared by every test through a static field. The QR test starts the O2O timer on the test
 * thread's dispatcher, so its ticks only run while Pump spins that dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;
using TelteTix.Billards.Bll;
using TelteTix.Billards.CloudPlatform;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model;
using TelteTix.Billards.PC.Common;
using Xunit;

namespace TelteTix.Billards.Tests
{
    /// <summary>
    /// The cloud platform calls against the stand-in server: the one .ci/run started (CLOUD_PLATFORM_URL), else one
    /// started here; "down" is a port nothing listens on.
    /// </summary>
    public class CloudPlatformTests : StoreTest, IDisposable
    {
        /// <summary>
        /// Null until UpUrl is first read; being static, it makes one server serve every instance
        /// of this class rather than one server per test.
        /// </summary>
        private static string _upUrl;

        private static string UpUrl
        {
            get
            {
                if (_upUrl == null)
                {
                    _upUrl = Environment.GetEnvironmentVariable("CLOUD_PLATFORM_URL");
                    // With the variable unset or empty, a server is started on a free loopback
                    // port; nothing here stops it, so it lives for the rest of the process.
                    if (string.IsNullOrEmpty(_upUrl))
                    {
                        int port = FreePort();
                        new CloudPlatformServer(port).Start();
                        _upUrl = "http://127.0.0.1:" + port + "/";
                    }
                }
                return _upUrl;
            }
        }

        private static string DownUrl
        {
            // Each read asks for a new port, so every "down" URL is a fresh one.
            get { return "http://127.0.0.1:" + FreePort() + "/"; }
        }

        /// <summary>
        /// Binding to port 0 makes the system pick a free port; the listener is stopped at once, so
        /// the port is known but nothing listens on it.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public CloudPlatformTests()
        {
            // Every test starts against the answering server; tests that need it offline switch
            // ApiUrl themselves.
            CacheData.ApiUrl = UpUrl;
        }

        /// <summary>
        /// Because this class lists IDisposable again, the interface maps to this `new` method
        /// rather than to StoreTest's, so the test runner reaches this reset before base.Dispose.
        /// </summary>
        public new void Dispose()
        {
            CacheData.ApiUrl = "";
            base.Dispose();
        }

        /// <summary>
        /// The heartbeat round of MainWindowVModel.AsyncGetHeartbeat.
        /// </summary>
        private static void Heartbeat(string url)
        {
            CacheData.ApiUrl = url;
            ManualResetEvent round = new ManualResetEvent(false);
            // The test passes only if Heartbeat signals this event before it returns, because the
            // check at the end waits zero milliseconds.
            CommandBll.EventHeartbeat = round;
            bool? hasHeartbeat = CommandBll.Heartbeat();
            // A null result leaves HasHeartbeat as it was; only true or false changes it.
            if (hasHeartbeat != null)
            {
                CacheData.HasHeartbeat = hasHeartbeat.Value;
            }
            Assert.True(round.WaitOne(0));
        }

        [Fact]
        public void HeartbeatSetsHasHeartbeatWhileTheStandInAnswers()
        {
            // Starting from false proves that the first round set the flag rather than finding it
            // already set.
            CacheData.HasHeartbeat = false;
            Heartbeat(UpUrl);
            Assert.True(CacheData.HasHeartbeat);
            // Against the refused port the round must return false (not null), otherwise the flag
            // would stay true.
            Heartbeat(DownUrl);
            Assert.False(CacheData.HasHeartbeat);
        }

        [Fact]
        public void UploadSendsTheUnsyncedRecordsOnce()
        {
            // Two unsynced rows in different tables: the first upload reports 2, and the second
            // reports 0 because both are then marked as sent.
            Store(new OrdersModel { OrId = Guid.NewGuid(), MerId = 7 });
            Store(new BuyModel { Gid = Guid.NewGuid(), Name = "可乐" });
            OptRecordBll bll = new OptRecordBll();
            Assert.Equal(2, bll.AsyncUploadLocalList(false));
            Assert.Equal(0, bll.AsyncUploadLocalList(false));
        }

        [Fact]
        public void UploadKeepsRecordsUnsyncedWhileOfflineAndSendsAChangedRecordAgain()
        {
            OrdersModel order = Store(new OrdersModel { OrId = Guid.NewGuid(), MerId = 7 });
            OptRecordBll bll = new OptRecordBll();
            // While offline nothing is counted as sent, so the order is still pending when the
            // server answers again (1).
            CacheData.ApiUrl = DownUrl;
            Assert.Equal(0, bll.AsyncUploadLocalList(false));
            CacheData.ApiUrl = UpUrl;
            Assert.Equal(1, bll.AsyncUploadLocalList(false));
            // Storing the changed order makes it pending again, so a third upload sends it once
            // more.
            order.Status = 1;
            Store(order);
            Assert.Equal(1, bll.AsyncUploadLocalList(false));
        }

        [Fact]
        public void WhileThePlatformAnswersTheStartsUpdateCheckAllowsNoUpdate()
        {
            // App.CheckUpdate: were an update allowed, it would warn that the updater, which does not ship, is missing.
            Assert.NotNull(ApiHelper.Post("Heartbeat", new { }));
            // The non-null heartbeat shows the server answered, so false here is the server's
            // answer and not a failed call.
            Assert.False(MerchantBll.IsAllowUpdate());
        }

        [Fact]
        public void LicenceVerificationIsRefusedWithTips()
        {
            // The answering server and the refused port must both refuse, and each must leave a
            // non-empty tip.
            foreach (string url in new[] { UpUrl, DownUrl })
            {
                CacheData.ApiUrl = url;
                string tips = "";
                Assert.False(new CommandBll().VerificationMerInfo(Cache.HardWareMd5, ref tips));
                Assert.NotEmpty(tips);
            }
        }

        /// <summary>
        /// A printed-QR bill of two merged orders (JieSuanVModel.SaveOrderInfo) is saved unpaid and uploaded, then paid
        /// online for the amount uploaded.
        /// </summary>
        [Fact]
        public void QrPaymentStaysUnpaidUntilMarkedPaidThenO2OPaymentProcessSavesIt()
        {
            Store(new SysSettingModel { Gid = Guid.NewGuid(), MerId = 7 });
            // The orders below carry MerId 7, so the setting must already be in the cache before
            // SettleBall runs.
            Assert.Equal(7, Cache.SysSettings.MerId);
            // This pay number is the key used later both to ask for the payment status and to mark
            // it paid.
            string payNumber = "Z" + OrderHelperUtil.GenerateOrderNo("P");
            OrdersModel order = Store(new OrdersModel { OrId = Guid.NewGuid(), MerId = 7, EndTime = DateTime.Now, PaidAmounts = 0, AccountsAmounts = 30, MergeRole = (int)BallMergeRole.Parent });
            OrdersModel merged = Store(new OrdersModel { OrId = Guid.NewGuid(), MerId = 7, EndTime = DateTime.Now, PaidAmounts = 0, AccountsAmounts = 10, MergeToOrder = order.OrId });
            // PaidAmounts 40 covers the parent's 30 plus the merged order's 10.
            OrdersModel bill = new OrdersModel { PayType = 9, PayTerminal = 1, Change = 0, PaidAmounts = 40, RecCardMoney = 40, PayNumber = payNumber };
            Assert.True(new FrontBll().SettleBall(bill, new List<OrdersModel> { order, merged }, 0, 1));
            // Right after settling, the merged order still has nothing paid, so the payment counts
            // as pending until the platform confirms it.
            Assert.Equal(0, DataStore.Table<OrdersModel>().FindById(merged.OrId).PaidAmounts);
            Assert.True(new OptRecordBll().AsyncUploadLocalList(false) > 0);

            // First a platform that never answers: a poll outlasting the timer is not started again while it runs.
            TcpListener slow = new TcpListener(IPAddress.Loopback, 0);
            slow.Start();
            CacheData.ApiUrl = "http://127.0.0.1:" + ((IPEndPoint)slow.LocalEndpoint).Port + "/";
            O2OPaymentProcess.DispatherO2OInfo = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
            O2OPaymentProcess.GoToMaintake();
            try
            {
                // Up to 5 s for the first poll to connect, then 500 ms, about ten 50 ms intervals,
                // in which a restarted poll would queue further connections.
                Pump(slow.Pending, 5000);
                Pump(() => false, 500);
                int polls = 0;
                // Counts the queued connections; closing each one ends the hung poll.
                for (; slow.Pending(); polls++)
                {
                    slow.AcceptSocket().Close();
                }
                slow.Stop();
                Assert.Equal(1, polls);
                CacheData.ApiUrl = UpUrl;
                // About six ticks against the answering server while the payment is still unpaid:
                // both the platform status and the stored order must stay 0.
                Pump(() => false, 300);
                Assert.Equal(0, PaymentBll.Instance.GetOrderStatus(payNumber, "0"));
                Assert.Equal(0, DataStore.Table<OrdersModel>().FindById(order.OrId).Status);

                ApiHelper.Post("MarkPaid", new { payNumber });
                Assert.NotEqual(0, PaymentBll.Instance.GetOrderStatus(payNumber, "0"));
                // After MarkPaid the poll must save the order within 5 s; the 40 is split by
                // AccountsAmounts into 30 for the parent and 10 for the merged order.
                Pump(() => DataStore.Table<OrdersModel>().FindById(order.OrId).Status == 1, 5000);
                OrdersModel saved = DataStore.Table<OrdersModel>().FindById(order.OrId);
                Assert.Equal(1, saved.Status);
                Assert.Equal(30, saved.PaidAmounts);
                Assert.Equal(10, DataStore.Table<OrdersModel>().FindById(merged.OrId).PaidAmounts);
            }
            finally
            {
                // Stopped in finally so the timer cannot tick in later tests that run on this
                // thread's dispatcher.
                O2OPaymentProcess.DispatherO2OInfo.Stop();
            }
        }

        /// <summary>
        /// Runs this thread's dispatcher (the O2O timer's) until done or the time is up.
        /// </summary>
        private static void Pump(Func<bool> done, int milliseconds)
        {
            // Each pass queues a Background-priority callback that ends the frame, so PushFrame
            // first runs the higher-priority work already queued (such as timer ticks) and then
            // returns. The 20 ms sleep lets the next tick come due. Nothing fails on timeout, so
            // callers assert afterwards.
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < milliseconds)
            {
                DispatcherFrame frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                Thread.Sleep(20);
            }
        }
    }
}
