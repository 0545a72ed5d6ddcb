/*
 * Lays out slips through PrintBll and PrintHelper with CacheData.PrintFolder set to a per-instance
 * relative folder, then reads back the files written there. The same class also checks the light
 * relay and the code-scanner calls. The constructor sets the operator name and company name that
 * appear on slips. Tests match single lines of text, not whole slips, and Dispose deletes the
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Enum;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Devices;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Extend;
using Xunit;

namespace TelteTix.Billards.Tests
{
    /// <summary>
    /// Listing IDisposable again makes the test runner's Dispose call reach this class's `new`
    /// Dispose, which removes the folder before StoreTest cleans up.
    /// </summary>
    public class DeviceTests : StoreTest, IDisposable
    {
        /// <summary>
        /// The GUID gives each test instance its own folder, so Slips never reads another test's
        /// files.
        /// </summary>
        private readonly string _folder = "print-test-" + Guid.NewGuid().ToString("N");
        private readonly PrintBll _printBll = new PrintBll();

        public DeviceTests()
        {
            CacheData.PrintFolder = _folder;
            CacheData.UserInfo = new UserInfoModel { UserName = "收银员甲" };
            Store(new SysSettingModel { Gid = Guid.NewGuid(), CompanyName = "星光台球" });
        }

        /// <summary>
        /// The slips printed, read from the relative PrintFolder resolved against the program folder.
        /// </summary>
        private string[] Slips()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _folder);
            // File names begin with a millisecond timestamp, so sorting by name gives print order.
            // A missing folder yields an empty array, which the no-slip test relies on.
            return Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(f => f).Select(File.ReadAllText).ToArray() : new string[0];
        }

        public new void Dispose()
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _folder);
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            base.Dispose();
        }

        /// <summary>
        /// Stores a paid cash order whose table fee is due − 10 beside 10 of drinks (for example,
        /// due 46 gives a 36.00 fee) and one line of 2 × 5 named after the table. It returns the
        /// copy read back from the store.
        /// </summary>
        private static OrdersModel PaidOrder(string table, double due, double? paid, double? change)
        {
            OrdersModel order = Store(new OrdersModel
            {
                OrId = Guid.NewGuid(), TableName = table, Status = 1, PayType = 0, PayTypeName = "现金",
                StartTime = new DateTime(2024, 5, 1, 14, 0, 0), EndTime = new DateTime(2024, 5, 1, 15, 30, 0),
                RateAmounts = due - 10, DrinkAmounts = 10, AccountsAmounts = due, PaidAmounts = paid, Change = change
            });
            Store(new BuyModel { Gid = Guid.NewGuid(), OrId = order.OrId, Name = "可乐" + table, Price = 5, Number = 2 });
            return DataStore.Table<OrdersModel>().FindById(order.OrId);
        }

        [Fact]
        public void SettlementSlipHoldsTableLinesAndPaidAmount()
        {
            // JieSuanVModel.PrintInfo after SettleBall: list[0] gets the customer and discount, then OrderListPrint.
            List<OrdersModel> list = new List<OrdersModel> { PaidOrder("A1", 46, 50, 4) };
            // Set only in memory, as the settlement page does before printing; these values are
            // not stored.
            list[0].Customer = "GeneralCustomers";
            list[0].BaseDiscountRate = "0";
            _printBll.OrderListPrint(list);

            string slip = Slips().Single();
            Assert.Contains("星光台球", slip);
            Assert.Contains("球台: A1", slip);
            Assert.Contains("可乐A1  2 x 5.00 = 10.00", slip);
            Assert.Contains("台费: 36.00", slip);
            Assert.Contains("应收: 46.00", slip);
            Assert.Contains("支付方式: 现金", slip);
            Assert.Contains("实收: 50.00", slip);
            // Change 4.00 is 50 paid − 46 due.
            Assert.Contains("找零: 4.00", slip);
            Assert.Contains("操作员: 收银员甲", slip);
        }

        [Fact]
        public void MergedReprintTotalsEveryOrderAndTakesPayFromTheMainOrderLast()
        {
            // JieSuanJiLuVModel.PrintAgin: the merged orders, then the main order last.
            OrdersModel merged = PaidOrder("B2", 30, null, null);
            // The merged order has no payment and a different pay type name; the slip must still
            // show the main order's cash payment because the main order comes last.
            merged.PayTypeName = "扫码";
            OrdersModel main = PaidOrder("B1", 40, 45, 5);
            _printBll.PrintOrderAgin(new List<OrdersModel> { merged, main });

            string slip = Slips().Single();
            Assert.Contains("球台: B2", slip);
            Assert.Contains("可乐B1", slip);
            // 70 due is 30 + 40 over both orders, while paid 45 and change 5 come only from the
            // main order.
            Assert.Contains("应收: 70.00", slip);
            Assert.Contains("实收: 75.00", slip);
            Assert.Contains("找零: 5.00", slip);
            Assert.Contains("支付方式: 现金", slip);
        }

        [Fact]
        public void ShiftSlipHoldsTheShiftsFigures()
        {
            // JiaoBanVModel: DealWithNumber when the page loads, PrintTransition after the handover is saved.
            TransitionModel shift = new TransitionModel
            {
                TranNo = 7, FromUser = "收银员甲", ToUser = "收银员乙", Balances = 200.004,
                OnTime = new DateTime(2024, 5, 1, 9, 0, 0), Time = new DateTime(2024, 5, 1, 18, 0, 0)
            };
            // DealWithNumber runs before the figures are set, so it brings Balances 200.004 to
            // 200.0 while the CounterCash set afterwards is kept as 1350.5.
            _printBll.DealWithNumber(shift);
            shift.CounterCash = 1350.5;
            shift.PaidCash = 1200;
            shift.PaidBalances = 100;
            shift.OweCash = 50.5;
            _printBll.PrintTransition(shift);

            string slip = Slips().Single();
            // Start and end times appear to the minute; every money figure has two decimals.
            foreach (string row in new[] { "班次: 7", "交班人: 收银员甲", "接班人: 收银员乙", "上班时间: 2024-05-01 09:00", "交班时间: 2024-05-01 18:00",
                "备用金: 200.00", "应交金额: 1350.50", "上交现金: 1200.00", "下放备用金: 100.00", "欠款: 50.50" })
            {
                Assert.Contains(row, slip);
            }
            Assert.Equal(200.0, shift.Balances);
            Assert.Equal(1350.5, shift.CounterCash);
        }

        [Fact]
        public void WalkInReceiptReprintListsItsLinesAndPayment()
        {
            // SanDanJiLuVModel.PrintInvoice: the walk-in row (with its lines) to DrinkPrintAgain on a pool thread.
            ExtendOrdersModel row = new ExtendOrdersModel
            {
                OrderNumber = "1024", PayTypeName = "现金", DrinkAmounts = 16, AccountsAmounts = 16, PaidAmounts = 20, Change = 4,
                BuyModelList = new List<BuyModel> { new BuyModel { Name = "矿泉水", Price = 3, Number = 2 }, new BuyModel { Name = "红牛", Price = 5, Number = 2 } }
            };
            // Each line is number × price: 2 × 3 = 6 and 2 × 5 = 10, totalling the 16 due; change
            // 4 = 20 − 16.
            _printBll.DrinkPrintAgain(row);

            string slip = Slips().Single();
            foreach (string text in new[] { "星光台球", "单号: 1024", "矿泉水  2 x 3.00 = 6.00", "红牛  2 x 5.00 = 10.00", "应收: 16.00", "支付方式: 现金", "实收: 20.00", "找零: 4.00" })
            {
                Assert.Contains(text, slip);
            }
        }

        [Fact]
        public void RecordSlipsNameWhatTheRecordPointsAt()
        {
            UserInfoModel user = Store(new UserInfoModel { Gid = Guid.NewGuid(), UserName = "服务员丙" });
            RecordAccountModel lend = Store(new RecordAccountModel { ReaId = Guid.NewGuid(), RecordType = 1 });
            GoodsModel goods = Store(new GoodsModel { Gid = Guid.NewGuid(), Name = "红牛", SellPrice = 6 });
            OrdersModel order = PaidOrder("C3", 20, 20, 0);

            // These slips look up names by id: the user by Gid, the type by ReaId, the goods (3 ×
            // 6 = 18) by GoId, and the table by the order's OrId.
            _printBll.PrintAccountRecord(new ExtendRecordAccountDetailModel { Gid = user.Gid, ReaId = lend.ReaId, Amount = 100, OweCash = 300 });
            _printBll.PrintRefundMess(new List<ExtendRefundGoodsRecordModel> { new ExtendRefundGoodsRecordModel { GoId = goods.Gid, OrId = order.OrId, Number = 3 } });
            _printBll.PrintBentoMess(new List<ExtendBentoModel> { new ExtendBentoModel { OrId = order.OrId, BentoAmount = 25 } });

            string[] slips = Slips();
            // One file per call; the texts are joined because the assertions do not depend on
            // which slip holds a line.
            Assert.Equal(3, slips.Length);
            string all = string.Join("\n", slips);
            foreach (string row in new[] { "员工: 服务员丙", "类型: 借款", "金额: 100.00", "欠款: 300.00", "商品: 红牛", "数量: 3", "金额: 18.00", "球台: C3", "金额: 25.00" })
            {
                Assert.Contains(row, all);
            }
        }

        [Fact]
        public void ASlipThatCannotBeLaidOutIsLoggedNotThrown()
        {
            // Reprint pages pass `row as …` (null when no row) and pool threads catch nothing.
            _printBll.PrintAccountRecord(null);
            _printBll.PrintRefill(null);
            _printBll.PrintFillOrder(new ExtendOrdersModel(), null);
            _printBll.PrintTransition(null);
            _printBll.OrderListPrint(new List<OrdersModel>());
            PrintHelper.PrintDrinks(new PrintModel(), null);
            Assert.Empty(Slips());
        }

        [Fact]
        public void LightOfABusyTableGoesOnAndOffWhenItIsClosed()
        {
            // A table in SettlementInProgress: opening must light it, and closing must turn it
            // off.
            BallTablesModel table = new BallTablesModel { Gid = Guid.NewGuid(), Status = (byte)TableStatus.SettlementInProgress };
            FrontBll frontBll = new FrontBll();
            frontBll.OpenbreakoffLights(new List<BallTablesModel> { table });
            Assert.True(LightRelay.IsOn(table.Gid));
            frontBll.ClosebreakoffLights(new List<BallTablesModel> { table });
            Assert.False(LightRelay.IsOn(table.Gid));
        }

        [Fact]
        public void LampControlSendsEachTableTheStateItsStatusCallsFor()
        {
            // MainWindowVModel cannot load under Mono (WPF fields): its LampControl split, then its two calls.
            var expected = new Dictionary<byte, bool> { { 1, false }, { 2, true }, { 4, true }, { 5, true }, { 6, true }, { 7, true }, { 3, false }, { 8, false } };
            foreach (var status in expected)
            {
                BallTablesModel table = Store(new BallTablesModel { Gid = Guid.NewGuid(), Status = status.Key });
                LightRelay.Switch(table.Gid, !status.Value);
            }
            List<BallTablesModel> tables = Cache.BallTablesList;
            // Tables that are Paying or CardClose go to the closing call; all others go to the
            // opening call.
            new FrontBll().OpenbreakoffLights(tables.Where(b => b.Status != (byte)EnBallTable.Paying && b.Status != (byte)EnBallTable.CardClose).ToList());
            new FrontBll().ClosebreakoffLights(tables.Where(b => b.Status == (byte)EnBallTable.Paying || b.Status == (byte)EnBallTable.CardClose).ToList());

            Assert.All(tables, t => Assert.Equal(expected[t.Status], LightRelay.IsOn(t.Gid)));
        }

        [Fact]
        public void ScannerOpensReadsNothingAndReportsClosedAfterwards()
        {
            // JieSuanVModel/SdSettlementVModel: StartDevice, GetDecodeString on each tick, CloseDevice (also when nothing is open).
            Assert.NotEqual(-2, InternetState.StartDevice());
            Assert.Equal("", InternetState.GetDecodeString());
            InternetState.CloseDevice();
            InternetState.CloseDevice();
            Assert.Equal("-2", InternetState.GetDecodeString());
        }
    }
}
