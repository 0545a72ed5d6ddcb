/*
 * Exercises the record pages and the Bll calls behind them against the data store: each test
 * stores its models through Store, drives a Bll method or a view model, and reads back either the
 * stored rows or the view model's lists. The constructor seeds merchant 7 with one table, an open
 * order linked to that table, and a cashier in Cache.UserInfo, so tests that work on _table find
 * its order through Order. Pages that load on a pool thread are awaited either through Open, which
 * waits for the pager's count, or by spinning until a list or flag is set, each with a five-second
 * limit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Extend;
using TelteTix.Billards.PC.ViewModels;
using TelteTix.Billards.PC.ViewModels.SubViewModels;
using Xunit;

namespace TelteTix.Billards.Tests
{
    /// <summary>
    /// Inventory, business records, takeaway, table records, sparring partners and spectators.
    /// </summary>
    public class RecordsTests : StoreTest
    {
        /// <summary>
        /// The seeded table; its OrderId is the key of the open order stored in the constructor,
        /// which the table-scoped record pages and Bll calls look up.
        /// </summary>
        private readonly BallTablesModel _table;

        public RecordsTests()
        {
            Store(new MerchantModel { Gid = Guid.NewGuid(), MerId = 7, MerNumber = 70 });
            // Store hands the table back, so _table carries the same Gid and OrderId that the
            // order row below refers to.
            _table = Store(new BallTablesModel { Gid = Guid.NewGuid(), Name = "1号台", MerId = 7, OrderId = Guid.NewGuid() });
            // The open order uses the table's OrderId as its key and points back through BtId; its
            // Status is left unset, so it is not among the settled orders the settlement test
            // expects.
            Store(new OrdersModel { OrId = _table.OrderId, BtId = _table.Gid, MerId = 7, TableName = "1号台", StartTime = DateTime.Now });
            // The login test later swaps this user to show that a stock change is not recorded
            // under the cached cashier.
            Cache.UserInfo = new UserInfoModel { UserName = "kc", MerId = 7 };
        }

        private static OrdersModel Order(Guid orId)
        {
            // Reads the order back from the store by key, so asserts see the amounts a Bll call
            // saved.
            return DataStore.Table<OrdersModel>().FindById(orId);
        }

        /// <summary>
        /// Opens a record page and waits for the pool-thread load of its page to end (it sets the pager's count last).
        /// </summary>
        private static void Open(SubViewBaseVModel page, Action open)
        {
            ManualResetEventSlim loaded = new ManualResetEventSlim();
            // The handler is attached before open() runs so that a count set quickly on the pool
            // thread is not missed; only PageDataCount releases the wait.
            page.PagerVModel.PropertyChanged += (s, e) => { if (e.PropertyName == "PageDataCount") loaded.Set(); };
            open();
            // Fails the test if the page load does not finish within five seconds.
            Assert.True(loaded.Wait(5000));
        }

        [Fact]
        public void StockPutInAndTakenOutChangesTheGoodsAndListsBothRecords()
        {
            GoodsModel cola = Store(new GoodsModel { Gid = Guid.NewGuid(), Number = "A01", Name = "可乐", ShortCode = "kl", Inventory = 10 });
            var bll = new InventoryBll();
            // Each call passes the stock the caller believes current (10) and the new stock (15);
            // the second goes from 15 to 12.
            Assert.True(bll.InventoryChangeInventory(cola.Gid, 10, 15, "kc"));
            Assert.True(bll.InventoryChangeInventory(cola.Gid, 15, 12, "kc"));
            Assert.Equal(12, DataStore.Table<GoodsModel>().FindById(cola.Gid).Inventory);

            var records = new ChuRuKuJiLuVModel();
            records.GetDataByPage(0);
            // Each change is listed as HandleType, quantity and old/new remark: 10 to 15 is a
            // put-in of 5 with HandleType False, 15 to 12 a take-out of 3 with True; sorting makes
            // the check independent of list order.
            Assert.Equal(new[] { "False 5 10/15", "True 3 15/12" },
                records.ListInventoryRecModel.Select(r => r.HandleType + " " + r.Number + " " + r.Remark).OrderBy(r => r));
            Assert.Equal(2, records.PagerVModel.PageDataCount);
            // No carries the goods' Number A01 on both rows.
            Assert.All(records.ListInventoryRecModel, r => Assert.Equal("A01", r.No));

            // An empty quantity, no change, a stock changed meanwhile, or one that would fall below 0 changes nothing.
            var inventory = new InventoryVModel { SelectedGoods = DataStore.Table<GoodsModel>().FindById(cola.Gid), Number = "" };
            // The quantity is empty, so the command is expected to change nothing; the stock check
            // below still reads 12.
            inventory.OperationCommand.Execute(null);
            Assert.False(bll.InventoryChangeInventory(cola.Gid, 12, 12, "kc"));
            Assert.False(bll.InventoryChangeInventory(cola.Gid, 10, 13, "kc"));
            Assert.False(bll.InventoryChangeInventory(cola.Gid, 12, -1, "kc"));
            Assert.Equal(12, DataStore.Table<GoodsModel>().FindById(cola.Gid).Inventory);
            // Still two warehousing rows, so none of the four refused attempts above wrote a
            // record.
            Assert.Equal(2, DataStore.Table<ExtendWarehousingRecordModel>().Count());

            // The goods page asked for is the one listed.
            for (int i = 0; i < 10; i++) Store(new GoodsModel { Gid = Guid.NewGuid(), Number = "B" + i, Name = "b" });
            // Raised before the view model is built, as the goods page is expected to reload and
            // see the ten goods just stored.
            Cache.IsRefreshGoods = true;
            var goodsPage = new InventoryVModel();
            // Eleven goods are stored (A01 plus B0 to B9); page index 1 is the second page and is
            // expected to hold only the eleventh.
            goodsPage.PagerVModel.PageIndex = 1;
            Assert.True(SpinWait.SpinUntil(() => goodsPage.ListGoodsModel != null, 5000));
            Assert.Single(goodsPage.ListGoodsModel);
        }

        [Fact]
        public void OnlyTheInventoryManagerLogsIn()
        {
            // Both users share the 32-bit MD5 of 123, so only their Type decides which login is
            // accepted.
            string hash = Md5Manger.Md5Encrypt("123", Md5EncryptType.Bit32);
            Store(new UserInfoModel { Gid = Guid.NewGuid(), UserName = "sy", Password = hash, MerId = 7, Type = 1 });
            Store(new UserInfoModel { Gid = Guid.NewGuid(), UserName = "kc", Password = hash, MerId = 7, Type = 6 });
            var vm = new InventoryVModel { UserNumber = "sy", Password = "123" };
            vm.LoginCmd.Execute(null);
            // Login runs off the calling thread; ErrorMess being set marks its end for user sy,
            // whose refusal message is checked for the role name.
            Assert.True(SpinWait.SpinUntil(() => vm.ErrorMess != null, 5000));
            Assert.Contains("库存管理员", vm.ErrorMess);
            Assert.False(vm.IsLogined);

            vm.UserNumber = "kc";
            vm.LoginCmd.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => vm.IsLogined, 5000));

            // A stock change is recorded under the manager who logged in here, not the cashier.
            Cache.UserInfo = new UserInfoModel { UsId = 9, UserName = "sy", MerId = 7 };
            vm.SelectedGoods = Store(new GoodsModel { Gid = Guid.NewGuid(), Number = "A01", Name = "可乐", Inventory = 10 });
            // SelectedGoods is also put in ListGoodsModel so the command finds the selection in
            // the page's list.
            vm.ListGoodsModel = new ObservableCollection<GoodsModel> { vm.SelectedGoods };
            // A quantity of 3 on stock 10 is applied on a pool thread; one warehousing row
            // appearing marks the change as done.
            vm.Number = "3";
            vm.OperationCommand.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => DataStore.Table<ExtendWarehousingRecordModel>().Count() == 1, 5000));
            Assert.Equal("kc", DataStore.Table<ExtendWarehousingRecordModel>().FindAll().Single().CreatedBy);
        }

        [Fact]
        public void TodaysSettlementsAndWalkInSalesListWhatWasPaidTodayOnly()
        {
            DateTime now = DateTime.Now, yesterday = now.AddDays(-1);
            Guid paid = Guid.NewGuid(), walkIn = Guid.NewGuid();
            // Settled today on the table with PayType 6: the only order expected in the settlement
            // list.
            Store(new OrdersModel { OrId = paid, BtId = _table.Gid, Status = 1, ModifiedOn = now, PayType = 6 });
            // Settled today but merged into paid: left out of the list yet returned by GetMergeLst
            // for paid.
            Store(new OrdersModel { OrId = Guid.NewGuid(), BtId = _table.Gid, Status = 1, ModifiedOn = now, MergeToOrder = paid });
            // Settled yesterday, so excluded.
            Store(new OrdersModel { OrId = Guid.NewGuid(), BtId = _table.Gid, Status = 1, ModifiedOn = yesterday });
            // Still open (Status 0), so excluded.
            Store(new OrdersModel { OrId = Guid.NewGuid(), BtId = _table.Gid, Status = 0, ModifiedOn = now });
            // No BtId marks a walk-in sale: it is expected in the walk-in list but not among the
            // table settlements.
            Store(new OrdersModel { OrId = walkIn, Status = 1, ModifiedOn = now, PayType = 3 });
            // A walk-in sale settled yesterday, kept out of today's walk-in list.
            Store(new OrdersModel { OrId = Guid.NewGuid(), Status = 1, ModifiedOn = yesterday });
            // A line of 2 at 3 on the walk-in order, read back through BuyModelList.
            Store(new BuyModel { Gid = Guid.NewGuid(), OrId = walkIn, Code = "A01", Number = 2, Price = 3 });

            var settlements = new JieSuanJiLuVModel();
            settlements.LoadData();
            Assert.Equal(new[] { paid }, settlements.ExtendOrdersModelList.Select(o => o.OrId));
            // ShowPageIndex numbers the rows of a page from 1.
            Assert.Equal(1, settlements.ExtendOrdersModelList[0].ShowPageIndex);
            Assert.Equal("扫码支付", settlements.ExtendOrdersModelList[0].PayTypeName);
            Assert.Single(new OrderBll().GetMergeLst(paid));

            int total;
            // Ten rows per page, page index 0; total receives the count of all matching sales.
            List<ExtendOrdersModel> sales = new OrderBll().GetTodaySanDanList(10, 0, out total);
            Assert.Equal(new[] { walkIn }, sales.Select(o => o.OrId));
            Assert.Equal(2, sales[0].BuyModelList.Single().Number);
            Assert.Equal("充值卡+现金", sales[0].PayTypeName);
        }

        [Fact]
        public void RecordPagesOpenWithTheRowsOfTheirOrders()
        {
            // 经营记录's takeaway page lists the takeaways of today's settled orders; a table's pages those of its order.
            Guid paid = Guid.NewGuid();
            Store(new OrdersModel { OrId = paid, Status = 1, ModifiedOn = DateTime.Now });
            Store(new BentoModel { BentoId = Guid.NewGuid(), OrId = paid, BentoAmount = 12m, CreatedOn = DateTime.Now });
            Store(new SparringRecordModel { Gid = Guid.NewGuid(), OrId = _table.OrderId, StartTime = DateTime.Now.AddHours(-1), EndTime = DateTime.Now, MastRate = 40 });

            var takeaways = new WaiMaiJiLuVModel();
            // All null arguments open the page from 経営记录 rather than for a table, so the 12
            // takeaway on paid order is the single row.
            Open(takeaways, () => takeaways.InitializeData(null, null, null, null, null));
            Assert.Equal(12m, takeaways.ExtendBentoRecordList.Single().BentoAmount);
            var sparring = new PeiLianJiLuVModel();
            // With a table and its order list the sparring page shows that order's records only;
            // the seeded record has MastRate 40.
            Open(sparring, () => sparring.InitializeData(_table, new List<OrdersModel> { Order(_table.OrderId) }, null, null));
            Assert.Equal(40, sparring.SparringRecordList.Single().MastRate);
        }

        [Fact]
        public void TheGoodsRecordsAddButtonShowsAgainForATable()
        {
            var orders = new List<OrdersModel> { Order(_table.OrderId) };
            var goods = new ShangPinJiLuVModel();
            // Opened with no table (the orders passed in another position) the add button is
            // hidden.
            Open(goods, () => goods.InitializeData(null, null, null, orders, null));
            Assert.False(goods.IsShowAddBtn);
            // Reopening the same view model with the table shows the button again, so the flag is
            // set anew on each InitializeData.
            Open(goods, () => goods.InitializeData(_table, orders, null, null, null));
            Assert.True(goods.IsShowAddBtn);
        }

        [Fact]
        public void TheBillDetailWindowShowsTheLinesOfTheChosenPage()
        {
            for (int i = 0; i < 12; i++)
            {
                Store(new BuyModel { Gid = Guid.NewGuid(), OrId = _table.OrderId, Code = "A" + i, Number = 1, Price = 5 });
            }
            var detail = new BuyRecordDetailVModel();
            // The order arrives under the key value1 of the parameters dictionary.
            detail.LoadData(new Dictionary<string, object> { { "value1", new ExtendOrdersModel { OrId = _table.OrderId } } });
            Assert.Equal(10, detail.BuyList.Count);
            // Changing PageIndex reloads BuyList at once; ShowPageIndex counts on across pages, so
            // the second page starts at 11.
            detail.PagerVModel.PageIndex = 1;
            Assert.Equal(new[] { 11, 12 }, detail.BuyList.Select(b => b.ShowPageIndex));
        }

        [Fact]
        public void InventorysBackAndLogOutGoToTheHomePage()
        {
            // MainWindowVModel hands InitWindow its NavAllCmd, which ignores anything but a navid dictionary.
            var navIds = new List<object>();
            // The command records the navid of each dictionary it gets, or null for any other
            // parameter.
            var inventory = new InventoryVModel { NavBackCmd = new RelayCommand(p => navIds.Add((p as Dictionary<string, object>)?["navid"])) };
            inventory.MyNavBackCmd.Execute(null);
            inventory.LogOutCmd.Execute(null);
            // Back and log-out both pass the same home navid.
            Assert.Equal(new object[] { "H001001", "H001001" }, navIds);
        }

        [Fact]
        public void ATakeawayIsInTheTablesTakeawayTotalUntilDeleted()
        {
            var bll = new WaiMaiBll();
            // Adding to the table's open order succeeds and raises the order's BentoAmount to
            // 25.5.
            Assert.True(bll.AddRecord(new BentoModel { BentoId = Guid.NewGuid(), BentoAmount = 25.5m, CreatedOn = DateTime.Now, OrId = _table.OrderId }));
            // An OrId with no stored order is refused.
            Assert.False(bll.AddRecord(new BentoModel { BentoId = Guid.NewGuid(), BentoAmount = 9m, OrId = Guid.NewGuid() }));
            Assert.Equal(25.5, Order(_table.OrderId).BentoAmount);

            var records = new WaiMaiJiLuVModel { CurrentBallTableModel = _table };
            // With CurrentBallTableModel set, EntranceJudge scopes the page to the table's order
            // before GetDataByPage loads page 0.
            records.EntranceJudge();
            records.GetDataByPage(0);
            ExtendBentoModel row = records.ExtendBentoRecordList.Single();
            Assert.Equal(25.5m, row.BentoAmount);

            // Deleting by BentoId alone takes the 25.5 back off the order, leaving 0, and removes
            // the row from the page.
            Assert.True(bll.DeleteRecord(new BentoModel { BentoId = row.BentoId }));
            Assert.Equal(0, Order(_table.OrderId).BentoAmount);
            records.GetDataByPage(0);
            Assert.Empty(records.ExtendBentoRecordList);
        }

        [Fact]
        public void ASparringPartnerAndASpectatorEndedAreBilledOnTheOrderForTheirTime()
        {
            BillardMastModel partner = Store(new BillardMastModel { MastId = Guid.NewGuid(), Name = "小王", Rate = 40, MerId = 7 });
            // Full-time watching at 60 an hour is the rate expected, as AddRecord below is passed
            // true.
            BilliardsBabyModel baby = Store(new BilliardsBabyModel { BabyId = Guid.NewGuid(), Name = "小李", MerNumber = 70, PartTimeRate = 30, FullTimeRate = 60 });

            var peiLian = new PeiLianVModel();
            peiLian.InitializeData(_table, null);
            // Partners load on a pool thread; the list being non-null marks the load done.
            Assert.True(SpinWait.SpinUntil(() => peiLian.BillardMastList != null, 5000));
            BillardMastModel chosen = peiLian.BillardMastList.Single();
            // The chosen partner is bound to the table's order and marked busy (MastStatus 1)
            // before it is added.
            chosen.BtId = _table.Gid;
            chosen.MerId = _table.MerId;
            chosen.MastStatus = 1;
            chosen.OrId = _table.OrderId;
            Assert.True(new MastBll().AddMastOrder(chosen));
            // Adding the same partner a second time is refused.
            Assert.False(new MastBll().AddMastOrder(chosen));

            var kanTai = new KanTaiVModel();
            kanTai.InitializeData(_table, null);
            Assert.True(SpinWait.SpinUntil(() => kanTai.BilliardBabyList != null, 5000));
            var babyBll = new BillradsBabyBll();
            // IsExist reports whether this spectator already watches on the order: false before
            // AddRecord, true after.
            Assert.False(babyBll.IsExist(_table.OrderId, baby.BabyId));
            Assert.True(babyBll.AddRecord(_table.OrderId, kanTai.BilliardBabyList.Single(), true));
            Assert.True(babyBll.IsExist(_table.OrderId, baby.BabyId));

            // 90 minutes of sparring at 40 an hour, 30 minutes of full-time watching at 60 an hour.
            SparringRecordModel sparring = DataStore.Table<SparringRecordModel>().FindAll().Single();
            // The start is rewritten after the record is created so the billed time is a fixed 90
            // minutes rather than the few milliseconds the test took.
            sparring.StartTime = DateTime.Now.AddMinutes(-90);
            Store(sparring);
            ExtendWatchBallRecordModel watching = DataStore.Table<ExtendWatchBallRecordModel>().FindAll().Single();
            watching.StartTime = DateTime.Now.AddMinutes(-30);
            Store(watching);

            var peiLianJiLu = new PeiLianJiLuVModel { CurrentBallTableModel = _table };
            peiLianJiLu.EntranceJudge();
            int total;
            // The sparring record is found through the page's OrIdList, filled by EntranceJudge,
            // and ended; ending frees the partner, whose MastStatus returns to 0.
            Assert.True(new MastBll().EndMastOrder(new MastBll().GetTableMastRec(peiLianJiLu.OrIdList, 10, 0, out total).Single()));
            Assert.True(babyBll.EndWatchTable(_table.OrderId, baby.BabyId));

            OrdersModel order = Order(_table.OrderId);
            // Compared to one decimal place because the minutes are measured against DateTime.Now
            // and drift slightly.
            Assert.Equal(60, order.MasterAmmount.Value, 1);
            Assert.Equal(30, order.StandAmount, 1);
            Assert.Equal(0, DataStore.Table<BillardMastModel>().FindById(partner.MastId).MastStatus);

            peiLianJiLu.GetDataByPage(0);
            // Once ended, the record's MastRate holds the billed 60 rather than the hourly 40.
            Assert.Equal(60, peiLianJiLu.SparringRecordList.Single().MastRate.Value, 1);
            var kanTaiJiLu = new KanTaiJiLuVModel { CurrentBallTableModel = _table };
            kanTaiJiLu.EntranceJudge();
            kanTaiJiLu.GetDataByPage(0);
            // WatchAmount is rounded to a whole 30 for the same timing drift.
            Assert.Equal(30m, Math.Round(kanTaiJiLu.WatchBallRecordList.Single().WatchAmount));
        }

        [Fact]
        public void GoodsTakenOffATablesBillGoBackInStockAndShowAsReturns()
        {
            // Stock 7 with 3 on the table's bill: returning all 3 brings the stock to 10.
            GoodsModel cola = Store(new GoodsModel { Gid = Guid.NewGuid(), Number = "A01", Name = "可乐", Inventory = 7, SellPrice = 5 });
            Store(new BuyModel { Gid = Guid.NewGuid(), OrId = _table.OrderId, Code = "A01", Name = "可乐", Number = 3, Price = 5 });
            var goods = new ShangPinJiLuVModel { CurrentBallTableModel = _table };
            goods.EntranceJudge();
            goods.GetDataByPage(0);
            BuyModel line = goods.BuyRecordList.Single();

            var bll = new BuyBll();
            // -1 returns one cola: the line drops to 2 and the stock rises to 8.
            Assert.True(bll.UpdateBuy(line, -1));
            Assert.Equal(2, bll.GetBuyModelListByOrid(_table.OrderId).Single().Number);
            // -2 empties the line, which is then removed from the order.
            Assert.True(bll.UpdateBuy(line, -2));
            Assert.Empty(bll.GetBuyModelListByOrid(_table.OrderId));
            // The line is gone, so a further change on it is refused.
            Assert.False(bll.UpdateBuy(line, 1));
            Assert.Equal(10, DataStore.Table<GoodsModel>().FindById(cola.Gid).Inventory);

            var returns = new TuiHuoJiLuVModel();
            returns.GetDataByPage(0);
            // Each return is its own refund record, of 1 and of 2, carrying the goods and table
            // name.
            Assert.Equal(new[] { 1, 2 }, returns.RefundgoodsRecList.Select(r => r.Number).OrderBy(n => n));
            Assert.All(returns.RefundgoodsRecList, r => Assert.Equal("可乐 1号台", r.Name + " " + r.TableName));
        }
    }
}
