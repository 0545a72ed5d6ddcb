/*
 * Tests the notices view model and two background tasks the main window starts, backup and
 * old-order clean-up, against the StoreTest store. Notice loading and cancelling finish off the
 * test thread, so those checks poll with WaitFor. The backup task is awaited with Wait and its
 * output file is opened directly with LiteDB. Clean-up is called synchronously and checked by what
 * is left in the store.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using LiteDB;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Model;
using TelteTix.Billards.PC.ViewModels;
using Xunit;

namespace TelteTix.Billards.Tests
{
    /// <summary>
    /// The notices page and the local background tasks the main window starts (backup, old-order clean-up).
    /// </summary>
    public class MainWindowTaskTests : StoreTest
    {
        /// <summary>
        /// Polls up to 100 times at 50 ms, about 5 seconds in all, then asserts once more so that a
        /// timeout fails the test.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        [Fact]
        public void ANoticeCancelledThroughTheViewModelLeavesTheList()
        {
            // The kept notice is the older of two notices of different types.
            NotifiesModel kept = Store(new NotifiesModel { Gid = Guid.NewGuid(), TypeId = (int)NotifyType.预约, PhoneNo = "13800000000", CreatedOn = DateTime.Now.AddMinutes(-2) });
            NotifiesModel cancelled = Store(new NotifiesModel { Gid = Guid.NewGuid(), TypeId = (int)NotifyType.定时, CreatedOn = DateTime.Now.AddMinutes(-1) });
            var vm = new NotifiesVModel();
            vm.LoadData();
            WaitFor(() => vm.ObservNotifyList != null && vm.ObservNotifyList.Count == 2);

            // Cancelling by Gid removes that notice from both the list and the pager count.
            vm.CancelCmd.Execute(cancelled.Gid);
            WaitFor(() => vm.ObservNotifyList.Count == 1);
            Assert.Equal(kept.Gid, vm.ObservNotifyList[0].Gid);
            Assert.Equal(1, vm.PagerVModel.PageDataCount);
        }

        [Fact]
        public void TheBackupCopiesTheStoreToADatedFile()
        {
            OrdersModel order = Store(new OrdersModel { OrId = Guid.NewGuid(), TableName = "1号台" });
            // Wait blocks until the backup has been written.
            new BackUpDBInfo().AsyncCheckBackUpData().Wait();
            // The backup path is a "backup" folder beside the store file, with the db name plus
            // "_" plus today's yyyyMMdd date.
            string file = Path.Combine(Path.GetDirectoryName(DataStore.FilePath), "backup",
                Path.GetFileNameWithoutExtension(CacheData.DbPath) + "_" + DateTime.Now.ToString("yyyyMMdd") + ".db");
            try
            {
                using (var backup = new LiteDatabase(file))
                {
                    // The backup is read as raw documents by collection name, so the check does
                    // not depend on how the model is mapped.
                    Assert.Equal("1号台", backup.GetCollection("OrdersModel").FindById(order.OrId)["TableName"].AsString);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ClearOldOrdersDeletesOnlyOldClosedUploadedOrdersWithTheirGoods()
        {
            DateTime old = DateTime.Now.AddDays(-200);
            OrdersModel oldPaid = Store(new OrdersModel { OrId = Guid.NewGuid(), Status = 1, EndTime = old });
            OrdersModel oldUnpaid = Store(new OrdersModel { OrId = Guid.NewGuid(), Status = 0, EndTime = old });
            OrdersModel oldNotUploaded = Store(new OrdersModel { OrId = Guid.NewGuid(), Status = 1, EndTime = old });
            // A sync log entry "OrdersModel:" + id marks an order as uploaded. oldNotUploaded gets
            // no entry.
            foreach (OrdersModel order in new[] { oldPaid, oldUnpaid })
            {
                Store(new SyncLogModel { Id = "OrdersModel:" + order.OrId, Value = "" });
            }
            OrdersModel recentPaid = Store(new OrdersModel { OrId = Guid.NewGuid(), Status = 1, EndTime = DateTime.Now.AddDays(-1) });
            Store(new BuyModel { Gid = Guid.NewGuid(), OrId = oldPaid.OrId });
            Store(new BuyModel { Gid = Guid.NewGuid(), OrId = recentPaid.OrId });

            new OrderBll().ClearOldOrders();
            // Only oldPaid is removed, because it is the only order that is closed, older than the
            // cut-off and uploaded. The unpaid, not uploaded and recent orders stay.
            Assert.Equal(new[] { oldUnpaid.OrId, oldNotUploaded.OrId, recentPaid.OrId }.OrderBy(g => g),
                DataStore.Table<OrdersModel>().FindAll().Select(o => o.OrId).OrderBy(g => g));
            // The goods line of the deleted order goes with it.
            Assert.Equal(recentPaid.OrId, DataStore.Table<BuyModel>().FindAll().Single().OrId);
        }
    }
}
