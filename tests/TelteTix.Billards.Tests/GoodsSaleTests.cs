/*
 * Tests goods sold to a table and over the counter, returns, walk-in checkout and store-card
 * payment against the store that StoreTest provides. Store writes a record and DataStore reads it
 * back. xUnit builds a new instance for each test, so the constructor seeds every test with the
 * same state: a cashier of merchant 1, goods 1001 with stock 20, goods 1002 with stock 10, and an
 * open table order. Stock assertions are therefore read as differences from 20 and 10. The
 * view-model tests build a page with SalePage and select goods with Pick. They then pass what the
 * view model produced to the business layer in the order the settlement view model calls it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model;
using TelteTix.Billards.PC.ViewModels;
using Xunit;

namespace TelteTix.Billards.Tests
{
    /// <summary>
    /// Goods sold to a table and over the counter (SanDanVModel), returns, and the walk-in checkout's
    /// saving and card rules (SdSettlementVModel's calls, in its order: its pay buttons need WPF).
    /// </summary>
    public class GoodsSaleTests : StoreTest
    {
        /// <summary>
        /// The order that table-sale lines are attached to. Its BtId is reused as the Gid of the
        /// table stored in the constructor, which links the two.
        /// </summary>
        private readonly OrdersModel _tableOrder = new OrdersModel { OrId = Guid.NewGuid(), BtId = Guid.NewGuid(), TableName = "1号台" };

        public GoodsSaleTests()
        {
            // Both caches get the same user, so code that reads either one sees merchant 1.
            CacheData.UserInfo = Cache.UserInfo = new UserInfoModel { UsId = 1, MerId = 1, UserName = "cashier" };
            Store(new MerchantModel { Gid = Guid.NewGuid(), MerId = 1 });
            // Goods 1001 costs 10, split as Rmb 8 plus TeBi 2. The later totals of "¥10" and "2"
            // for one unit come from these values.
            Store(new GoodsModel { Gid = Guid.NewGuid(), Number = "1001", Name = "可乐", SellPrice = 10, Rmb = 8, TeBi = 2, Inventory = 20 });
            Store(new GoodsModel { Gid = Guid.NewGuid(), Number = "1002", Name = "矿泉水", SellPrice = 5.5, Inventory = 10 });
            Store(_tableOrder);
            Store(new BallTablesModel { Gid = _tableOrder.BtId, Name = "1号台", OrderModelInfo = _tableOrder });
        }

        /// <summary>
        /// Reads the current stored inventory of a goods number, so assertions see what the
        /// business layer wrote rather than a cached copy.
        /// </summary>
        private static int Stock(string number)
        {
            return DataStore.Table<GoodsModel>().FindOne(g => g.Number == number).Inventory;
        }

        /// <summary>
        /// A sale page whose goods list is shown (what LoadData does before it needs the main window).
        /// </summary>
        private static SanDanVModel SalePage()
        {
            // CostModel is set first because the add and minus commands write their totals into
            // it, and AQuantityNeverGoesBelowOne reads those totals.
            var vm = new SanDanVModel { CostModel = new CostPresentModel() };
            // The goods list is filled when the page index changes. Without this step
            // ListGoodsModel is empty and Pick cannot find any goods.
            vm.PagerVModel.PageIndex = 0;
            return vm;
        }

        /// <summary>
        /// A click on a goods tile selects it with quantity 1, keyed by goods number. The returned
        /// pair is the argument that the add and minus commands take.
        /// </summary>
        private static KeyValuePair<string, BuyModel> Pick(SanDanVModel vm, string number)
        {
            vm.MouseDownCommand.Execute(vm.ListGoodsModel.First(g => g.Number == number));
            return vm.DicSelectedGoods.First(x => x.Key == number);
        }

        [Fact]
        public void GoodsBoughtForAnOpenTableAreOnItsOrderAndStockFalls()
        {
            var vm = SalePage();
            // One click plus one add gives quantity 2, so the saved line has Number 2 and stock
            // falls from 20 to 18.
            vm.AddGoodsCommand.Execute(Pick(vm, "1001"));
            List<BuyModel> lines = vm.DicSelectedGoods.Values;
            // Selected lines carry no order yet, so the test gives them the table's order id as a
            // table sale would.
            lines.ForEach(b => b.OrId = _tableOrder.OrId);

            // GetTableBuy saves the lines for the merchant and takes their quantity out of stock.
            Assert.True(new ProductBll().GetTableBuy(lines, Cache.Merchant.MerId));
            BuyModel saved = DataStore.Table<BuyModel>().FindOne(b => b.OrId == _tableOrder.OrId);
            Assert.Equal(2, saved.Number);
            Assert.Equal(18, Stock("1001"));

            // Reopened (OldNumber = Number) and changed: the line is updated, stock follows the change.
            saved.OldNumber = saved.Number;
            saved.Number = 5;
            Assert.True(new ProductBll().GetTableBuy(new List<BuyModel> { saved }, 1));
            saved.Number = 1;
            Assert.True(new ProductBll().GetTableBuy(new List<BuyModel> { saved }, 1));
            // Whatever the intermediate edit to 5, the end state is one line of quantity 1 and
            // stock 19, which is 20 minus the last saved quantity.
            Assert.Equal(1, DataStore.Table<BuyModel>().Find(b => b.OrId == _tableOrder.OrId).Single().Number);
            Assert.Equal(19, Stock("1001"));

            // Goods unknown to the store or an order that is not stored: nothing is kept.
            var unknown = new BuyModel { OrId = _tableOrder.OrId, Code = "9999", Number = 1 };
            var noOrder = new BuyModel { OrId = Guid.NewGuid(), Code = "1002", Number = 1 };
            Assert.False(new ProductBll().GetTableBuy(new List<BuyModel> { new BuyModel { OrId = _tableOrder.OrId, Code = "1002", Number = 1 }, unknown }, 1));
            Assert.False(new ProductBll().GetTableBuy(new List<BuyModel> { noOrder }, 1));
            Assert.Equal(10, Stock("1002"));
            // Only the line saved at the start of the test remains.
            Assert.Single(DataStore.Table<BuyModel>().FindAll());
        }

        [Fact]
        public void ASavedLineReturnedPutsStockBackAndWritesAReturnRecord()
        {
            // A saved line of 2 units for 1001.
            var line = Store(new BuyModel { Gid = Guid.NewGuid(), OrId = _tableOrder.OrId, Code = "1001", Number = 2 });
            // Storing goods under the existing Gid with stock 18 sets up the state after the
            // 2-unit sale.
            Store(new GoodsModel { Gid = DataStore.Table<GoodsModel>().FindOne(g => g.Number == "1001").Gid, Number = "1001", Inventory = 18 });

            // Raised to 5 on screen before the return: the 2 saved go back, not 5.
            Assert.True(new ProductBll().GetReturnGoods("1001", 5, line.Gid, true, 1));
            // The 2 saved units go back, so stock is 18 + 2 = 20, and the line itself is removed.
            Assert.Equal(20, Stock("1001"));
            Assert.Null(DataStore.Table<BuyModel>().FindById(line.Gid));
            // A second return of the same line fails because the line is gone, and stock stays at
            // 20.
            Assert.False(new ProductBll().GetReturnGoods("1001", 2, line.Gid, true, 1));
            Assert.Equal(20, Stock("1001"));

            // The refund record points at the goods id taken from the cache of goods that are not
            // deleted.
            var goods = Cache.ProductListByNotDelete.Find(g => g.Number == "1001");
            Assert.True(new RefundGoodsRecordBll().AddRefundGoodsRec(new RefundGoodsRecordModel
            {
                OrId = _tableOrder.OrId, GoId = goods.Gid, MerId = 1, Number = 2, CreatedOn = DateTime.Now, CreatedBy = "cashier"
            }));
            var record = DataStore.Table<RefundGoodsRecordModel>().FindAll().Single();
            Assert.Equal(2, record.Number);
            // The record gets an id on save even though none was given.
            Assert.NotEqual(Guid.Empty, record.RgrId);
        }

        /// <summary>
        /// SdSettlementVModel.OnSettlementCommand(null) for cash: GetGoodOrder's total, SetTotal's change,
        /// GenerateMaxOrderNo, the order fields, GetSandanBuy (saved again as on a second press).
        /// </summary>
        [Fact]
        public void AWalkInSalePaidInCashIsSavedOnceAsPaidWithChange()
        {
            Store(new OrdersModel { OrId = Guid.NewGuid(), OrderNumber = "7", CustomerType = (byte)CustomerType.Retails, Status = 1 });
            Store(new OrdersModel { OrId = Guid.NewGuid(), OrderNumber = "99", CustomerType = (byte)CustomerType.GeneralCustomers, Status = 1 });
            var vm = SalePage();
            vm.AddGoodsCommand.Execute(Pick(vm, "1001"));
            // 1002 is picked once (quantity 1). 1001 was picked and added (quantity 2).
            Pick(vm, "1002");
            object nav = null;
            // The navigation command is replaced so the test can catch what BuyGoodsCommand hands
            // to the checkout page: a dictionary whose "good" entry holds the lines.
            vm.NavSandCommand = new RelayCommand(p => nav = p);
            vm.BuyGoodsCommand.Execute(null);
            var goods = (List<BuyModel>)((Dictionary<string, object>)nav)["good"];

            // due = 2 × 10 + 1 × 5.5 = 25.5. Paying 30 in cash gives change 4.5.
            double due = goods.Sum(b => (b.Number ?? 0) * (b.Price ?? 0));
            double cash = 30;
            var order = new OrdersModel
            {
                OrId = Guid.NewGuid(), OrderNumber = SdSettlementVModel.GenerateMaxOrderNo(), BuyModelList = goods,
                MerId = 1, DrinkAmounts = due, AccountsAmounts = due, Customer = "Retails", CustomerType = (byte)CustomerType.Retails,
                RecCardMoney = 0, PaidAmounts = cash, Change = Plug.DoubleFormatDount(cash - due), PayTerminal = 1, PayType = 0, Status = 1
            };
            Assert.True(new ProductBll().GetSandanBuy(order));
            // A second save of the same order, as on a second press, still leaves one order and
            // two lines. Stock falls only once (18 and 9), and BuyModelList is not doubled.
            Assert.True(new ProductBll().GetSandanBuy(order));

            var saved = DataStore.Table<OrdersModel>().FindById(order.OrId);
            Assert.Equal("8", saved.OrderNumber);
            Assert.Equal(1, saved.Status);
            Assert.Equal(25.5, saved.AccountsAmounts);
            Assert.Equal(4.5, saved.Change);
            Assert.Equal(2, DataStore.Table<BuyModel>().Count(b => b.OrId == order.OrId));
            Assert.Equal(18, Stock("1001"));
            Assert.Equal(9, Stock("1002"));
            Assert.Equal(2, order.BuyModelList.Count);
            // Pay type 0 paid at terminal 1 is named as cash.
            Assert.Equal("现金", OrderBll.GetPayTypeName(saved));
        }

        /// <summary>
        /// The store-card path of SdSettlementVModel: OnValidateCommand, CashCodeCard's Cache.CheckCardPay, SaveOrder.
        /// </summary>
        [Fact]
        public void AStoreCardWhoseBalanceIsTooSmallIsRefused()
        {
            // The merchant id is set as a string and read back below as CacheData.MerID.
            CacheData.MerchantID = "1";
            // A card with balance 10 and 5 donated.
            Store(new OpenCardRecordModel { OcrId = Guid.NewGuid(), MerId = 1, PhoneNum = "13800000000", CardNum = "C1", CardBalance = 10, TotalDonateMoney = 5 });
            var card = new OpenCardRecordModel();
            // An unknown phone returns 4 and leaves the card unfilled. The known phone returns 1
            // when the last argument is 3 and returns 0 when it is 0; only the 0 call fills the
            // card.
            Assert.Equal(4, new OpenCardRecordBll().ValidateMobilenumber(ref card, "13900000000", CacheData.MerID, 0));
            Assert.Null(card.PhoneNum);
            Assert.Equal(1, new OpenCardRecordBll().ValidateMobilenumber(ref card, "13800000000", CacheData.MerID, 3));
            Assert.Equal(0, new OpenCardRecordBll().ValidateMobilenumber(ref card, "13800000000", CacheData.MerID, 0));
            Assert.Equal("C1", card.CardNum);

            double first = 0, second = 0, donateM = 0;
            bool isEnough = true;
            // The 25.5 due is more than 10 + 5, so the check takes the whole balance as first, the
            // whole donation as second, and 0 as donateM, and reports the card as not enough.
            Cache.CheckCardPay(card, new OrdersModel { DrinkAmounts = 25.5 }, ref first, ref second, ref donateM, ref isEnough);
            Assert.Equal(new[] { 10.0, 5.0, 0.0 }, new[] { first, second, donateM });
            Assert.False(isEnough);

            var order = new OrdersModel
            {
                OrId = Guid.NewGuid(), BuyModelList = new List<BuyModel> { new BuyModel { Code = "1001", Number = 2, Price = 10 } },
                MobileNum = card.PhoneNum, DrinkAmounts = 20, AccountsAmounts = 20, RecCardMoney = 20, PaidAmounts = 20, PayType = 2, Status = 1
            };
            // Paying all 20 by card at pay type 2 is refused. No order is stored and stock stays
            // at 20.
            Assert.False(new ProductBll().GetSandanBuy(order));
            Assert.Null(DataStore.Table<OrdersModel>().FindById(order.OrId));
            Assert.Equal(20, Stock("1001"));

            // With 12 from the card at pay type 3, the balance of 10 is used up and 2 comes from
            // the donation, leaving 5 − 2 = 3.
            order.RecCardMoney = 12;
            order.PayType = 3;
            Assert.True(new ProductBll().GetSandanBuy(order));
            var left = DataStore.Table<OpenCardRecordModel>().FindOne(c => c.PhoneNum == card.PhoneNum);
            Assert.Equal(0, left.CardBalance);
            Assert.Equal(3, left.TotalDonateMoney);

            // Goods may not be paid by card: the card pays nothing.
            CacheData.CardPayment = new CardPaymentModel { GoodsCost = 0, SparringCost = 1, TakeawayCost = 1, KantaiCost = 1 };
            Cache.CheckCardPay(card, new OrdersModel { DrinkAmounts = 5 }, ref first, ref second, ref donateM, ref isEnough);
            Assert.Equal(0, first + second + donateM);
            // The all-1 settings are put back because CacheData is static and shared with the
            // other tests.
            CacheData.CardPayment = new CardPaymentModel { GoodsCost = 1, SparringCost = 1, TakeawayCost = 1, KantaiCost = 1 };
        }

        [Fact]
        public void AQuantityNeverGoesBelowOne()
        {
            var vm = SalePage();
            var line = Pick(vm, "1001");
            // A line whose goods left the catalogue is left out of the totals, the lines after it are not.
            vm.DicSelectedGoods.Insert("9999", new BuyModel { Code = "9999", Number = 1, Price = 3 });
            // Minus at quantity 1 keeps 1, add makes 2, then two more minuses bring it back to 1,
            // not 0.
            vm.MinusGoodsCommand.Execute(line);
            vm.AddGoodsCommand.Execute(line);
            vm.MinusGoodsCommand.Execute(line);
            vm.MinusGoodsCommand.Execute(line);

            Assert.Equal(1, line.Value.Number);
            // The shown stock follows the selection: 20 − 1 = 19.
            Assert.Equal(19, vm.ListGoodsModel.First(g => g.Number == "1001").Inventory);
            Assert.Equal("¥10", vm.CostModel.NormalCost);
            Assert.Equal("2", vm.CostModel.TSHCost);
        }

        /// <summary>
        /// SdSettlementVModel's walk-in QR bill (OnSettlementCommand(0), then O2OPaymentProcess's SaveO2OPayType once paid)
        /// and scan sale (PayThread's OnSettlementCommand(2), then WrapOrder's SaveO2ONo): each keeps the pay type it chose.
        /// </summary>
        [Fact]
        public void AWalkInQrBillAndScanSaleKeepTheirPayTypeOncePaidAndAreNoTillCash()
        {
            // An unpaid QR bill (status 0, pay type 9) found by its pay number "ZP1".
            var qr = new OrdersModel
            {
                OrId = Guid.NewGuid(), TranNo = Cache.TranNo, BuyModelList = new List<BuyModel> { new BuyModel { Code = "1001", Number = 2, Price = 10 } },
                AccountsAmounts = 20, PaidAmounts = 0, RecCardMoney = 0, PayTerminal = 1, PayType = 9, PayNumber = "ZP1", Status = 0
            };
            // A scan sale that is already paid (status 2, pay type 6).
            var scan = new OrdersModel
            {
                OrId = Guid.NewGuid(), TranNo = Cache.TranNo, BuyModelList = new List<BuyModel> { new BuyModel { Code = "1002", Number = 1, Price = 5.5 } },
                AccountsAmounts = 5.5, PaidAmounts = 5.5, RecCardMoney = 5.5, PayTerminal = 1, PayType = 6, Status = 2
            };
            Assert.True(new ProductBll().GetSandanBuy(qr) && new ProductBll().GetSandanBuy(scan));
            // The QR bill is settled by its pay number with the amount 20, and the scan sale by
            // its order id.
            Assert.True(new OrderBll().SaveO2OPayType("ZP1", 20, 1));
            Assert.True(new OrderBll().SaveO2ONo(new[] { scan.OrId }, "P2", 1));

            // After settling, each stored order still gives the name of the pay type it started
            // with.
            Assert.Equal(new[] { "二维码支付", "扫码支付" }, new[] { qr, scan }.Select(o => OrderBll.GetPayTypeName(new ProductBll().GetOrderInfo(o.OrId))));
            TransitionModel shift = Store(new TransitionModel { TrId = Guid.NewGuid(), TranNo = Cache.TranNo });
            // A shift with the same TranNo expects no till cash, because neither order was paid in
            // cash.
            Assert.Equal(0, new UserInfoBll().GetTransition(shift.TrId, 1, 1).CounterCash);
        }

        [Fact]
        public void AfterAnArrowThePagesAndASearchStayInThatCategoryAndAShortCodeIsFoundInAnyCase()
        {
            var snacks = Store(new ProductTypeModel { Gid = Guid.NewGuid(), TypeName = "零食" });
            Store(new GoodsModel { Gid = Guid.NewGuid(), Number = "2001", Name = "薯片", ShortCode = "sp", TypeId = snacks.Gid, SellPrice = 8, Inventory = 5 });
            Store(new GoodsModel { Gid = Guid.NewGuid(), Number = "2002", Name = "虾条", ShortCode = "xt", TypeId = snacks.Gid, SellPrice = 6, Inventory = 5 });
            var vm = SalePage();
            // The category list holds an "all" entry followed by the snacks category.
            vm.ProductTypeList = new List<ProductTypeModel> { new ProductTypeModel { TypeName = "全部" }, snacks };

            // The arrow selects snacks. Setting the page index afterwards shows only the two snack
            // goods.
            vm.PrevTypeCommand.Execute(null);
            vm.PagerVModel.PageIndex = 0;
            Assert.Equal(new[] { "2001", "2002" }, vm.ListGoodsModel.Select(g => g.Number).OrderBy(n => n));
            // The search text is upper case while the short code is stored lower case. The single
            // match also shows the search stays within snacks.
            vm.Condition = "SP";
            vm.SearchGoodsCommand.Execute(null);
            Assert.Equal("薯片", vm.ListGoodsModel.Single().Name);
        }

        [Fact]
        public void ANewBoughtLineGoesFirstOnTheShownPageAndAFullPageKeepsTheOnePickedBefore()
        {
            Store(new GoodsModel { Gid = Guid.NewGuid(), Number = "1003", Name = "雪碧", SellPrice = 6, Inventory = 10 });
            var vm = SalePage();
            // With a bought-list page size of 2, the third pick pushes the first one off the shown
            // page.
            vm.PagerVModelBuyed.PageSize = 2;
            Pick(vm, "1001");
            Pick(vm, "1002");
            Pick(vm, "1003");
            // The newest pick comes first, so 1003 and 1002 are shown and 1001 is not.
            Assert.Equal(new[] { "1003", "1002" }, vm.DicShowGoods.Select(x => x.Key));
        }

        [Fact]
        public void APrintedQrOrderGetsAPngOfItsPayLink()
        {
            string path = InternetState.CreateCode_Simple("http://127.0.0.1/pay?oid=ZP1&t=4&o2o");
            byte[] png = File.ReadAllBytes(path);
            // The file is deleted before the assertion, so a failing check does not leave it
            // behind.
            File.Delete(path);
            // These are the first four bytes of the PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4).ToArray());
        }
    }
}
