/*
 * Drives table checkout through the Bll layer in the order the checkout view models use: Open and
 * Close run the open and collect steps on the constructor's two tables, Bill gathers and prices
 * the orders, Pay builds the pay order that SettleBall saves, and Unpaid reads the unpaid list
 * back. Every bill rests on one ball type charging 60 an hour plus two goods at 10, so a table
 * closed after 60 minutes owes 80 and one closed after 30 owes 50. Merge writes the merge relation
 * directly, so the merged tests can check settlement, printing, scan payment and undoing across a
 * main and a merged order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Model;
using TelteTix.Billards.PC.ViewModels.SubViewModels;
using Xunit;

namespace TelteTix.Billards.Tests
{
    /// <summary>
    /// Table checkout and the unpaid orders (JieSuanVModel and JieSNoPaymentVModel hold WPF types, so their Bll
    /// calls are made here in their order) on orders closed on the test's own tables.
    /// </summary>
    public class SettlementTests : StoreTest
    {
        private readonly FrontBll _front = new FrontBll();
        private readonly OrderBll _orders = new OrderBll();
        private readonly BallTablesModel _a1;
        private readonly BallTablesModel _a2;

        public SettlementTests()
        {
            // Merchant 1 and cashier UsId 1 are set in both caches before any Bll call; the tables
            // and cards below use MerId 1 to match.
            CacheData.MerchantID = "1";
            CacheData.UserInfo = Cache.UserInfo = new UserInfoModel { UsId = 1, MerId = 1, UserName = "cashier" };
            // RateByHour 60 makes each minute of table time cost 1.
            BallTypeModel type = Store(new BallTypeModel { Gid = Guid.NewGuid(), RateByHour = 60 });
            _a1 = Store(new BallTablesModel { Gid = Guid.NewGuid(), Name = "A1", BatId = type.Gid, MerId = 1, Status = 1 });
            _a2 = Store(new BallTablesModel { Gid = Guid.NewGuid(), Name = "A2", BatId = type.Gid, MerId = 1, Status = 1 });
        }

        // HomeVModel.OpenTable, then two goods at 10 (member price 8 + 1 coupon each).
        private Guid Open(BallTablesModel table)
        {
            OrdersModel order = OrderBll.GenerateNewOrder(null, OpenTableTypeTemp.时租开台, table);
            // The opening discount is put on the order before OpenBall saves it.
            order.OldRateByHouer = new OrderCaculate().OpenBallDiscount(table);
            // OpenBall returns the key of the saved order, used for the goods line and a later
            // Close.
            Guid orId = _front.OpenBall(table.Gid, order, OpenTableTypeTemp.时租开台);
            // Two goods: 20 at the normal price, 16 at the member price Pay 8, and TeBi 1 each
            // gives 2 coupons at the member price.
            Store(new BuyModel { Gid = Guid.NewGuid(), OrId = orId, Code = "01", Name = "可乐", Number = 2, Price = 10, Pay = 8, TeBi = 1 });
            return orId;
        }

        // HomeVModel closing the table (CollectTable), the order having run for minutes.
        private Guid Close(BallTablesModel table, double minutes, Guid orId = default(Guid))
        {
            // With no order given a table is opened first; passing the key of a running order
            // closes that one instead.
            orId = orId == Guid.Empty ? Open(table) : orId;
            OrdersModel closed = null;
            // CollectTable returns 1 on success and fills closed with the saved order.
            Assert.Equal(1, _front.CollectTable(table.Gid, orId, 1, ref closed, TerminalType.PC, ""));
            // The start is set back from EndTime so the table time is exactly minutes; 60 minutes
            // gives 60 of table time.
            closed.StartTime = closed.EndTime.Value.AddMinutes(-minutes);
            closed.TotalTime = (int)minutes;
            // Written back because CollectTable saved the order with its real, near-zero duration.
            DataStore.Table<OrdersModel>().Update(closed);
            return orId;
        }

        // JieSuanVModel.LoadData: each order with those merged into it, priced for the customer type (JieSuan).
        private static List<OrdersModel> Bill(OrdersModel total, byte customerType, params Guid[] orIds)
        {
            List<OrdersModel> orders = new List<OrdersModel>();
            foreach (Guid orId in orIds)
            {
                ExtendOrdersModel info = (ExtendOrdersModel)new ProductBll().GetOrderInfo(orId);
                orders.Add(info);
                // A Parent (main) order also brings the orders merged into it, so Bill on main
                // yields two orders after a merge.
                if (info.MergeRole == (int)BallMergeRole.Parent)
                {
                    orders.AddRange(info.ListMergeOrder);
                }
            }
            // The customer type goes on the total and on each order before pricing;
            // GetOrderModelAccount then leaves the bill's totals on total.
            total.CustomerType = customerType;
            orders.ForEach(o => o.CustomerType = customerType);
            new OrderCaculate().GetOrderModelAccount(orders, total);
            return orders;
        }

        // JieSuanVModel.InitOrderInfo: the pay order, and the first order's paid amount and change.
        private static OrdersModel Pay(OrdersModel total, List<OrdersModel> orders, int payType, double shiS, double card = 0, string phone = null)
        {
            // Change is shiS minus the bill, rounded to 2 places: paying 100 on 76 gives 24.
            OrdersModel pay = new OrdersModel
            {
                Customer = ((CustomerType)total.CustomerType).ToString(), CustomerType = total.CustomerType, PayType = payType, PayTerminal = 1,
                TranNo = Cache.TranNo, ModifiedBy = "cashier", Change = Math.Round(shiS - total.AccountsAmounts.Value, 2), PaidAmounts = shiS,
                AccountsAmounts = total.AccountsAmounts, RecCardMoney = card, MobileNum = phone, BaseDiscountRate = total.BaseDiscountRate
            };
            orders[0].Change = pay.Change;
            // With merged orders, orders[0] is credited its own amount plus the change (50 + 10 =
            // 60 on a 130 bill paid with 140); a lone order is credited all of shiS.
            orders[0].PaidAmounts = orders.Count > 1 ? orders[0].AccountsAmounts + pay.Change : shiS;
            return pay;
        }

        private static List<ExtendOrdersModel> Unpaid()
        {
            int total;
            // Page 0 of ten rows; total must equal the row count, so every unpaid order fits on
            // the page.
            List<ExtendOrdersModel> list = new FrontBll().GetNonPaymentListByPager(CacheData.MerID, 0, 10, out total);
            Assert.Equal(list.Count, total);
            return list;
        }

        [Fact]
        public void AClosedOrderPaidInCashIsPaidWithItsChangeAndLeavesTheUnpaidList()
        {
            Guid orId = Close(_a1, 60);
            // A second table left running must not appear: only the closed, unpaid order is
            // listed.
            Open(_a2);
            ExtendOrdersModel row = Unpaid().Single();
            Assert.Equal(orId, row.OrId);
            Assert.Equal(2, row.BuyModelList.Single().Number);
            var view = new CheckOrderVModel();
            view.LoadData(null, null, new Dictionary<string, object> { { "value1", row } });
            Assert.Equal("1小时0分", view.TotleTime);

            // Normal price 60 + 20; the member price (the page's default) 60 + 16 and 2 coupons.
            OrdersModel total = new OrdersModel();
            Bill(total, (byte)CustomerType.GeneralCustomers, orId);
            Assert.Equal(80, total.AccountsAmounts);
            // An advanced member's discount (OnSwitchMember("3") names it on each order) is taken off both.
            Store(new BaseDiscountModel { Gid = Guid.NewGuid(), Name = "八折", Rate = 0.8 });
            List<OrdersModel> orders = Bill(total, (byte)CustomerType.AdvancedMember, orId);
            orders[0].BaseDiscountRate = "八折";
            // Priced again once the discount name is on the order, since Bill priced it without
            // one: 80 at rate 0.8 gives 64.
            new OrderCaculate().GetOrderModelAccount(orders, total);
            Assert.Equal(64, total.AccountsAmounts);
            Assert.Equal("八折", total.BaseDiscountRate);
            // Bill reloads the orders, so the discount set on the earlier list is gone and member
            // pricing gives 60 table time, 16 goods, 76 due and 2 coupons.
            orders = Bill(total, (byte)CustomerType.MemberPrice, orId);
            Assert.Equal(new double?[] { 60, 16, 76 }, new[] { total.RateAmounts, total.DrinkAmounts, total.AccountsAmounts });
            Assert.Equal(2, total.GoTebi);

            // Cash (PayType 0), 100 paid.
            Assert.True(_front.SettleBall(Pay(total, orders, 0, 100), orders, 1, 0));
            OrdersModel paid = DataStore.Table<OrdersModel>().FindById(orId);
            Assert.Equal(new double?[] { 76, 100, 24 }, new[] { paid.AccountsAmounts, paid.PaidAmounts, paid.Change });
            Assert.Equal(new object[] { 1, 0, "MemberPrice" }, new object[] { paid.Status, paid.PayType, paid.Customer });
            Assert.Empty(Unpaid());
            // Settling the same orders again is refused once they are paid.
            Assert.False(_front.SettleBall(Pay(total, orders, 0, 100), orders, 1, 0));
        }

        [Fact]
        public void AStoreCardPaysPrincipalThenDonationAsCheckCardPaySplitsItAndTooSmallABalanceIsRefused()
        {
            // Principal 50 and donation 40, 90 in all.
            OpenCardRecordModel card = Store(new OpenCardRecordModel { OcrId = Guid.NewGuid(), MerId = 1, PhoneNum = "13800000000", CardNum = "C1", CardBalance = 50, TotalDonateMoney = 40 });
            Guid orId = Close(_a1, 60);
            OrdersModel total = new OrdersModel();
            List<OrdersModel> orders = Bill(total, (byte)CustomerType.GeneralCustomers, orId);

            // JieSuanVModel.VerifyScancodeCard: goods 20 and table time 60 on the card.
            double product = 20, master = 0, bento = 0, kanTai = 0, ball = 60;
            bool isEnough = false;
            // Of the 80 due (goods 20, table 60) the principal 50 comes out in product and the
            // donation 30 in bento; isEnough is true since 90 covers 80.
            CacheData.CheckCardPay(card, orders[0], ref product, ref master, ref bento, ref kanTai, ref ball, ref isEnough);
            Assert.Equal(new[] { 50.0, 0, 30 }, new[] { product, master, bento });
            Assert.True(isEnough);
            double onCard = product + master + bento;

            // Card pay (PayType 2) of 80 leaves principal 0 and donation 10.
            Assert.True(_front.SettleBall(Pay(total, orders, 2, onCard, onCard, card.PhoneNum), orders, 1, 0));
            OpenCardRecordModel left = DataStore.Table<OpenCardRecordModel>().FindById(card.OcrId);
            Assert.Equal(50 - product, left.CardBalance);
            Assert.Equal(40 - master - bento, left.TotalDonateMoney);
            Assert.Equal(80, DataStore.Table<OrdersModel>().FindById(orId).RecCardMoney);

            // 10 left for a bill of 80: the card pays only 10, and a debit of the whole bill is refused.
            Guid second = Close(_a2, 60);
            // A new bill of 80 on A2, checked against the card as left by the first payment.
            orders = Bill(total, (byte)CustomerType.GeneralCustomers, second);
            product = 20;
            master = bento = 0;
            ball = 60;
            CacheData.CheckCardPay(left, orders[0], ref product, ref master, ref bento, ref kanTai, ref ball, ref isEnough);
            Assert.Equal(10, product + master + bento);
            Assert.False(isEnough);
            // Debiting the whole 80 from a card holding 10 fails, the order stays unpaid (Status
            // 0) and the donation is untouched.
            Assert.False(_front.SettleBall(Pay(total, orders, 2, 80, 80, card.PhoneNum), orders, 1, 0));
            Assert.Equal(0, DataStore.Table<OrdersModel>().FindById(second).Status);
            Assert.Equal(10, DataStore.Table<OpenCardRecordModel>().FindById(card.OcrId).TotalDonateMoney);

            // Goods the card may not pay stay out of its part.
            CacheData.CardPayment = new CardPaymentModel { GoodsCost = 0, SparringCost = 1, TakeawayCost = 1, KantaiCost = 1 };
            product = 20;
            master = bento = 0;
            ball = 60;
            // With GoodsCost 0 the goods 20 stay off the card and only the table time 60 counts;
            // the setting is put back at once because CacheData.CardPayment is static and outlives
            // this test.
            CacheData.CheckCardPay(card, orders[0], ref product, ref master, ref bento, ref kanTai, ref ball, ref isEnough);
            CacheData.CardPayment = new CardPaymentModel { GoodsCost = 1, SparringCost = 1, TakeawayCost = 1, KantaiCost = 1 };
            Assert.Equal(60, product + master + bento);
        }

        // OrderBll.MergeOrder's relation: the closed order is merged into the running one (MergeBallVModel).
        private static void Merge(Guid child, Guid main)
        {
            OrdersModel merged = DataStore.Table<OrdersModel>().FindById(child);
            merged.MergeToOrder = main;
            // The merged order is marked Party1 and given the merge message by which the undo test
            // picks merged rows from the unpaid list.
            merged.MergeRole = (int)MergeRole.Party1;
            merged.MergeMessage = "已合并";
            DataStore.Table<OrdersModel>().Update(merged);
            OrdersModel target = DataStore.Table<OrdersModel>().FindById(main);
            // The main order becomes Parent, which makes Bill pull in its merged orders.
            target.MergeRole = (int)BallMergeRole.Parent;
            DataStore.Table<OrdersModel>().Update(target);
        }

        [Fact]
        public void TwoOrdersMergedAreSettledTogetherInCash()
        {
            Guid child = Close(_a1, 60);
            Guid main = Open(_a2);
            Merge(child, main);
            // The running main order lists its one merged order.
            Assert.Single(_orders.GetExtendListFromId(main));
            // Closing main after 30 minutes prices it at 30 + 20 = 50.
            Close(_a2, 30, main);
            // The merged order's merge status reads 0 until the bill is paid and 1 after.
            Assert.Equal(0, _orders.GetMergeToStatus(child));

            OrdersModel total = new OrdersModel();
            List<OrdersModel> orders = Bill(total, (byte)CustomerType.GeneralCustomers, main);
            Assert.Equal(2, orders.Count);
            // 80 for the merged order plus 50 for main gives 130.
            Assert.Equal(130, total.AccountsAmounts);
            Assert.True(_front.SettleBall(Pay(total, orders, 0, 140), orders, 1, 0));
            // Main is credited its 50 plus the change of 10 on 140 paid; the merged order is
            // credited its own 80.
            Assert.Equal(new double?[] { 60, 10 }, new[] { DataStore.Table<OrdersModel>().FindById(main).PaidAmounts, DataStore.Table<OrdersModel>().FindById(main).Change });
            Assert.Equal(80, DataStore.Table<OrdersModel>().FindById(child).PaidAmounts);
            Assert.Equal(1, _orders.GetMergeToStatus(child));
            Assert.Empty(Unpaid());
        }

        [Fact]
        public void AnUndoneMergeLeavesTwoUnpaidOrders()
        {
            Guid child = Close(_a1, 60);
            Guid main = Open(_a2);
            Merge(child, main);
            Close(_a2, 30, main);
            // A filter matching no row (a fresh Guid) gives an empty sequence, and cancelling
            // nothing is refused.
            Assert.False(_orders.CancelMergeRelation(Unpaid().Where(o => o.OrId == Guid.NewGuid())));

            // Only the merged order carries a merge message, so it alone is passed to the cancel.
            Assert.True(_orders.CancelMergeRelation(Unpaid().Where(o => !string.IsNullOrEmpty(o.MergeMessage))));
            List<ExtendOrdersModel> rows = Unpaid();
            Assert.Equal(2, rows.Count);
            Assert.All(rows, o => Assert.True(o.MergeToOrder == null && o.MergeRole == 0 && o.Status == 0));
            // Main no longer pulls in a merged order.
            Assert.Single(Bill(new OrdersModel(), (byte)CustomerType.GeneralCustomers, main));
        }

        /// <summary>
        /// JieSuanVModel on a merged bill whose main and merged orders were both chosen in 买单未结: SettleBall by card, then
        /// PrintInfo's slip (OrderListPrint).
        /// </summary>
        [Fact]
        public void AMergedBillChosenWithItsMergedOrderPrintsEachOrderOnceAndTheBillsCardPart()
        {
            OpenCardRecordModel card = Store(new OpenCardRecordModel { OcrId = Guid.NewGuid(), MerId = 1, PhoneNum = "13800000000", CardNum = "C1", CardBalance = 200, TotalDonateMoney = 0 });
            Guid child = Close(_a1, 60);
            Guid main = Open(_a2);
            Merge(child, main);
            Close(_a2, 30, main);
            OrdersModel total = new OrdersModel();
            // Both keys are passed, as when both rows are chosen: main already brings the merged
            // order, so orders holds it twice.
            List<OrdersModel> orders = Bill(total, (byte)CustomerType.GeneralCustomers, main, child);
            Assert.True(_front.SettleBall(Pay(total, orders, 2, 130, 130, card.PhoneNum), orders, 1, 0));

            string slip = PrintedSlip(() => new PrintBll().OrderListPrint(orders));
            // Counting table headers gives two, one per order, although orders lists the merged
            // one twice.
            Assert.Equal(2, slip.Split(new[] { "球台:" }, StringSplitOptions.None).Length - 1);
            // The bill total and the card part each read 130.
            Assert.Contains("应收: 130.00", slip);
            Assert.Contains("卡付: 130.00", slip);
        }

        /// <summary>
        /// JieSuanVModel's scan payment: PayThread saves the bill 支付中 (status 2), WrapOrder marks it paid with SaveO2ONo.
        /// </summary>
        [Fact]
        public void AScanPaymentIsSavedPendingThenPaidForTheMergedOrdersToo()
        {
            Guid child = Close(_a1, 60);
            Guid main = Open(_a2);
            Merge(child, main);
            Close(_a2, 30, main);
            OrdersModel total = new OrdersModel();
            List<OrdersModel> orders = Bill(total, (byte)CustomerType.GeneralCustomers, main);
            // No pay number exists before the scan settlement.
            Assert.Null(_front.GetPayNumByGid(new List<Guid> { main }));
            OrdersModel pay = Pay(total, orders, 6, 130, 130);
            pay.PayNumber = "P1001";
            // Passing 2 saves the orders pending, with status 2, rather than paid.
            Assert.True(_front.SettleBall(pay, orders, 2, 0));
            Assert.Equal(2, Unpaid().Count(o => o.Status == 2));
            Assert.Equal("P1001", _front.GetPayNumByGid(new List<Guid> { main }));

            // SaveO2ONo with the same pay number marks the pending orders paid, which empties the
            // unpaid list.
            Assert.True(_orders.SaveO2ONo(new[] { main }, "P1001", 1));
            Assert.Empty(Unpaid());
            // The scanned part is spread over both orders: none of it is till cash.
            TransitionModel shift = Store(new TransitionModel { TrId = Guid.NewGuid(), TranNo = Cache.TranNo });
            Assert.Equal(0, new UserInfoBll().GetTransition(shift.TrId, 1, 1).CounterCash);
        }
    }
}
