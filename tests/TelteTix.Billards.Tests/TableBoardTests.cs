/*
 * Drives the table board's Bll calls against a fresh store, in the order HomeVModel makes them,
 * and checks table status, the relay light, reminders and billing. The constructor stores one ball
 * type with hourly rate 30, practice rate 12 and a two-hour package at 50, plus one idle table A1
 * of that type, which the tests open, pause, switch or close. Open, StartedAgo and Cost work as a
 * chain: open an order, backdate its start so the elapsed minutes are exact, then bill it up to a
 * chosen end. Each expected amount can therefore be traced from a rate and a count of minutes.
 */
using System;
using System.Linq;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Devices;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Extend;
using Xunit;

namespace TelteTix.Billards.Tests
{
    /// <summary>
    /// The table board (HomeVModel holds WPF types, so its Bll calls are made here in its order).
    /// </summary>
    public class TableBoardTests : StoreTest
    {
        /// <summary>
        /// xunit builds a new instance for each test, so these Bll objects and, through StoreTest,
        /// the store file are never shared between tests.
        /// </summary>
        private readonly FrontBll _front = new FrontBll();
        private readonly NotifiesBll _notifies = new NotifiesBll();
        /// <summary>
        /// This is the model as it was stored; assertions on status and order id read the stored
        /// record through Row instead.
        /// </summary>
        private readonly BallTablesModel _table;

        public TableBoardTests()
        {
            // RateByHour 30 is 0.5 per minute and PracticeRateByHour 12 is 0.2 per minute, the
            // figures the expected amounts below are built from.
            BallTypeModel type = Store(new BallTypeModel { Gid = Guid.NewGuid(), IsSupportCombo = true, IsSupportPractice = true, RateByHour = 30, PracticeRateByHour = 12 });
            // A two-hour package priced 50; GetComboModel finds it by the table's BatId in the
            // package test.
            Store(new ComboModel { Gid = Guid.NewGuid(), BatId = type.Gid, TotalHours = 2, Price = 50 });
            // Status 1 is the idle state that the close and light tests expect to return to; ReId
            // is the key the temporary-light calls take.
            _table = Store(new BallTablesModel { Gid = Guid.NewGuid(), Name = "A1", BatId = type.Gid, ReId = Guid.NewGuid(), Status = 1, IsAllowCombo = true, IsAllowPractice = true });
        }

        // HomeVModel.OpenTable: new order, frozen rate, OpenBall.
        private Guid Open(OpenTableTypeTemp type)
        {
            OrdersModel order = OrderBll.GenerateNewOrder(null, type, _table);
            // OpenBallDiscount is applied to the order before OpenBall sees it.
            order.OldRateByHouer = new OrderCaculate().OpenBallDiscount(_table);
            // Returns the new order's id, or Guid.Empty when the opening is refused, as the
            // practice test expects.
            return _front.OpenBall(_table.Gid, order, type);
        }

        // Moves the order's start back by minutes, as if it had been opened then.
        private static DateTime StartedAgo(Guid orId, double minutes)
        {
            // OpenBall created the order, so it is read back, edited and updated in the store,
            // where GetOrderInfo and GetTotalPauseTime read it.
            OrdersModel order = DataStore.Table<OrdersModel>().FindById(orId);
            order.StartTime = DateTime.Now.AddMinutes(-minutes);
            DataStore.Table<OrdersModel>().Update(order);
            // The new start is returned so tests can place pauses and end times relative to it.
            return order.StartTime.Value;
        }

        // HomeVModel.LoadCostPresent: the order billed up to end.
        private static BallAccountModel Cost(Guid orId, DateTime end)
        {
            // The cast is needed because GetOrderInfo is declared to return an OrdersModel.
            ExtendOrdersModel order = (ExtendOrdersModel)new ProductBll().GetOrderInfo(orId);
            // EndTime is set on this object only, so billing runs to a fixed instant instead of
            // the clock.
            order.EndTime = end;
            return new OrderCaculate().GetOrderAccount(order, 1);
        }

        private BallTablesModel Row()
        {
            // Reads the stored table by id, so status and order id show what the Bll calls wrote.
            return DataStore.Table<BallTablesModel>().FindById(_table.Gid);
        }

        [Fact]
        public void HourlyTableIsBilledForItsTimeLessThePauseWithItsGoods()
        {
            Guid orId = Open(OpenTableTypeTemp.时租开台);
            // Status 2 is the running state after an hourly opening, with the table's relay
            // switched on.
            Assert.Equal(2, Row().Status);
            Assert.True(LightRelay.IsOn(_table.Gid));
            DateTime start = StartedAgo(orId, 90);
            // Two goods at price 10, pay 8 and TeBi 1 each: Buy is 2 × 10 = 20, paidTeRmb gains 2
            // × 8 = 16 and paidTeBi is 2 × 1 = 2.
            Store(new BuyModel { Gid = Guid.NewGuid(), OrId = orId, Code = "01", Number = 2, Price = 10, Pay = 8, TeBi = 1 });

            // Pausing sets status 5; a second pause on the paused table returns false.
            Assert.True(_front.SuspendBall(orId, _table.Gid));
            Assert.Equal(5, Row().Status);
            Assert.False(_front.SuspendBall(orId, _table.Gid));
            // RestartBall works from the table model, so the order id is put on it first.
            _table.OrderId = orId;
            Assert.True(_front.RestartBall(_table));
            Assert.Equal(2, Row().Status);
            // The pause is the single switch record SuspendBall wrote; it is moved to minutes 30
            // to 50 so it lasts exactly 20 minutes.
            SwitchRecordModel pause = DataStore.Table<SwitchRecordModel>().FindAll().Single();
            pause.StartTime = start.AddMinutes(30);
            pause.EndTime = start.AddMinutes(50);
            DataStore.Table<SwitchRecordModel>().Update(pause);

            BallAccountModel cost = Cost(orId, start.AddMinutes(90));
            Assert.Equal(20, _front.GetTotalPauseTime(orId, start, start.AddMinutes(90)), 3);
            // 90 minutes less the 20 paused leave 70 at 30/h, which is 35; adding the goods gives
            // Account 35 + 20 and paidTeRmb 35 + 16.
            Assert.Equal(35 + 20, cost.Account);
            Assert.Equal(35 + 16, cost.paidTeRmb);
            Assert.Equal(2, cost.paidTeBi);
            Assert.Equal(20, cost.Buy);
            Assert.Equal(0, cost.MasterAmmount);
            // A pause still open counts up to the end.
            pause.EndTime = null;
            DataStore.Table<SwitchRecordModel>().Update(pause);
            // The open pause now runs from minute 30 to the end at minute 90, which is 60 minutes.
            Assert.Equal(60, _front.GetTotalPauseTime(orId, start, start.AddMinutes(90)), 3);
        }

        [Fact]
        public void TemporaryBillsTimeLeavesThePauseOutAsItsCharge()
        {
            Guid orId = Open(OpenTableTypeTemp.时租开台);
            DateTime start = StartedAgo(orId, 90);
            // SwitchType 2 marks a pause; it is stored directly for minutes 30 to 50 without
            // calling SuspendBall.
            Store(new SwitchRecordModel { Gid = Guid.NewGuid(), OrId = orId, SwitchType = 2, FromNo = "A1", StartTime = start.AddMinutes(30), EndTime = start.AddMinutes(50) });

            // HomeVModel.TemporaryPrint: the order billed up to now, then its slip.
            ExtendOrdersModel order = (ExtendOrdersModel)new ProductBll().GetOrderInfo(orId);
            order.EndTime = start.AddMinutes(90);
            string slip = PrintedSlip(() => new PrintBll().PrintFillOrder(order, new OrderCaculate().GetOrderAccount(order, 1)));
            // 90 minutes less the 20 paused print as one hour ten, and 70 minutes at 30/h make 35
            // due, so the slip leaves the pause out of both.
            Assert.Contains("用时: 1小时10分", slip);
            Assert.Contains("应付: 35.00", slip);
        }

        [Fact]
        public void EndedSparringAndSpectatorSessionsArePricedWithoutThePause()
        {
            Guid orId = Open(OpenTableTypeTemp.时租开台);
            // Both the partner and the spectator cost 60 per hour, one per minute.
            BillardMastModel partner = Store(new BillardMastModel { MastId = Guid.NewGuid(), Name = "小王", Rate = 60, OrId = orId });
            BilliardsBabyModel baby = Store(new BilliardsBabyModel { BabyId = Guid.NewGuid(), Name = "小李", FullTimeRate = 60 });
            // AddMastOrder and AddRecord each write one record, read back below as the single
            // SparringRecordModel and ExtendWatchBallRecordModel.
            Assert.True(new MastBll().AddMastOrder(partner));
            Assert.True(new BillradsBabyBll().AddRecord(orId, baby, true));
            // Both began an hour ago; the table was paused for 30 minutes of it.
            SparringRecordModel sparring = DataStore.Table<SparringRecordModel>().FindAll().Single();
            sparring.StartTime = DateTime.Now.AddMinutes(-60);
            Store(sparring);
            ExtendWatchBallRecordModel watching = DataStore.Table<ExtendWatchBallRecordModel>().FindAll().Single();
            watching.StartTime = sparring.StartTime;
            Store(watching);
            // The pause covers minutes 10 to 40 of the hour the sessions ran, 30 minutes.
            Store(new SwitchRecordModel { Gid = Guid.NewGuid(), OrId = orId, SwitchType = 2, FromNo = "A1", StartTime = DateTime.Now.AddMinutes(-50), EndTime = DateTime.Now.AddMinutes(-20) });

            Assert.True(new MastBll().EndMastOrder(sparring));
            Assert.True(new BillradsBabyBll().EndWatchTable(orId, baby.BabyId));
            OrdersModel order = DataStore.Table<OrdersModel>().FindById(orId);
            // Ending each session writes its charge to the order: 60 minutes less 30 paused at
            // 60/h give 30 in MasterAmmount and in StandAmount.
            Assert.Equal(30, order.MasterAmmount.Value, 1);
            Assert.Equal(30, order.StandAmount, 1);
        }

        [Fact]
        public void AfterASwitchToADearerTypeItsTimeIsBilledAtThatTypesRate()
        {
            BallTypeModel vip = Store(new BallTypeModel { Gid = Guid.NewGuid(), RateByHour = 60 });
            // V1 is stored with the dearer type so the switch record's ToNo can be resolved to its
            // rate.
            Store(new BallTablesModel { Gid = Guid.NewGuid(), Name = "V1", BatId = vip.Gid, Status = 1 });
            Guid orId = Open(OpenTableTypeTemp.时租开台);
            DateTime start = StartedAgo(orId, 60);
            // SwitchType 1 is a move at minute 30; only the record is stored and the order itself
            // is not changed.
            Store(new SwitchRecordModel { Gid = Guid.NewGuid(), OrId = orId, SwitchType = 1, FromNo = "A1", ToNo = "V1", StartTime = start.AddMinutes(30) });
            // 30 minutes at 30/h give 15, then 30 minutes at V1's 60/h give 30.
            Assert.Equal(15 + 30, Cost(orId, start.AddMinutes(60)).Account);
        }

        [Fact]
        public void PackageTableGetsItsReminderWhichAPauseHoldsAndMoves()
        {
            // HomeVModel.ComboOpenTable
            ComboModel combo = new ComboBll().GetComboModel(_table.BatId);
            Guid orId = Open(OpenTableTypeTemp.套餐开台);
            DateTime now = DateTime.Now;
            // TotalHours 2 puts the reminder 120 minutes after now.
            _notifies.FixedTbTime(new NotifiesModel { Gid = Guid.NewGuid(), BtId = _table.Gid, TimeLength = 120, NotifyTime = now.AddMinutes(combo.TotalHours * 60), NotifyStatus = 1, CreatedOn = now, NotiContent = "套餐开台定时", TypeId = 12 });
            // Once the reminder is set the table shows status 7, and the reminder sits in
            // Cache.NotifyList.
            Assert.Equal(7, Row().Status);
            NotifiesModel notify = _notifies.GetSingleNotify(_table.Gid);
            Assert.Equal(12, Cache.NotifyList.Single().TypeId);

            // Due reminders close tables; a paused one does not, and resuming moves it by the pause.
            Assert.True(_notifies.ChangeNotifyStatus(notify.Gid, NotifyType.挂起台桌, 0));
            // The cached reminder is moved to now, so only its paused state can keep
            // TimingCloseTableCondition from matching it.
            NotifiesModel due = Cache.NotifyList.Single();
            due.NotifyTime = now;
            Assert.Empty(new[] { due }.AsQueryable().Where(NotifiesBll.TimingCloseTableCondition));
            Assert.True(_notifies.ChangeNotifyStatus(notify.Gid, NotifyType.启动台桌, 10));
            Assert.True(_notifies.ChangeNotifyStatus(notify.Gid, NotifyType.启动台桌, 25));
            // Each 启动台桌 call adds its minutes to NotifyTime: 120 + 10 + 25 = 145 minutes after
            // now.
            Assert.Equal(now.AddMinutes(145), Cache.NotifyList.Single().NotifyTime.Value, TimeSpan.FromMilliseconds(1));
            Assert.Single(Cache.NotifyListOnShow);

            // The package price covers two hours; the rest is billed by the hour.
            DateTime start = StartedAgo(orId, 150);
            // Of 150 minutes the package price 50 covers the first 120; the last 30 at 30/h add
            // 15.
            Assert.Equal(50 + 15, Cost(orId, start.AddMinutes(150)).Account);
        }

        [Fact]
        public void PracticeTableIsBilledAtThePracticeRateAndAnOpenTableIsRefused()
        {
            Guid orId = Open(OpenTableTypeTemp.练球开台);
            Assert.NotEqual(Guid.Empty, orId);
            // A practice opening gives status 6.
            Assert.Equal(6, Row().Status);
            // A second opening of the busy table, as practice or hourly, returns Guid.Empty and
            // stores no second order.
            Assert.Equal(Guid.Empty, Open(OpenTableTypeTemp.练球开台));
            Assert.Equal(Guid.Empty, Open(OpenTableTypeTemp.时租开台));
            Assert.Single(DataStore.Table<OrdersModel>().FindAll());
            DateTime start = StartedAgo(orId, 60);
            // 60 minutes at the practice rate 12/h give 12, not the 30 of the hourly rate.
            Assert.Equal(12, Cost(orId, start.AddMinutes(60)).Account);
        }

        [Fact]
        public void DueTimerClosesTheTableLeavingAClosedUnpaidOrderAndANotice()
        {
            Guid orId = Open(OpenTableTypeTemp.时租开台);
            StartedAgo(orId, 30);
            _notifies.FixedTbTime(new NotifiesModel { BtId = _table.Gid, TimeLength = 30, NotifyTime = DateTime.Now, CreatedOn = DateTime.Now });
            // With a 30-minute length due now on an order open 30 minutes,
            // TimingCloseTableCondition picks the reminder.
            Assert.Single(Cache.NotifyList.AsQueryable().Where(NotifiesBll.TimingCloseTableCondition));

            // HomeVModel.DealWithNotifies -> CloseBall
            OrdersModel closed = new OrdersModel();
            // CollectTable returns 1 and hands back the closed order through the ref parameter.
            Assert.Equal(1, _front.CollectTable(_table.Gid, orId, 0, ref closed, TerminalType.收银前台, ""));
            OrdersModel order = DataStore.Table<OrdersModel>().FindById(orId);
            Assert.Equal(orId, closed.OrId);
            Assert.NotNull(order.EndTime);
            Assert.Equal(0, order.Status);
            Assert.Equal(0, order.PaidAmounts);
            // The order is closed but unpaid: 30 minutes at 30/h give AccountsAmounts 15 with
            // PaidAmounts 0 and Status 0.
            Assert.Equal(15, order.AccountsAmounts.Value, 1);
            Assert.Equal(30, order.TotalTime);
            // The table is freed: idle status, no order, light off, and the reminder gone from the
            // store and the cache.
            Assert.Equal(1, Row().Status);
            Assert.Equal(Guid.Empty, Row().OrderId);
            Assert.False(LightRelay.IsOn(_table.Gid));
            Assert.Null(_notifies.GetSingleNotify(_table.Gid));
            Assert.Empty(Cache.NotifyList);
            Assert.True(_front.IsOrderVeriable(orId));
            // Closing the same order again returns 0.
            Assert.Equal(0, _front.CollectTable(_table.Gid, orId, 0, ref closed, TerminalType.收银前台, ""));
            new CommandBll().AddNotify(Guid.Empty, _table.Gid, "u", "定时时间到", NotifyType.定时到期提醒);
            // The expiry notice is shown once with type 8, and no stored reminder matches
            // NotifiesOfClosedTableCondition.
            Assert.Equal(8, Cache.NotifyListOnShow.Single().TypeId);
            Assert.Empty(Cache.NotifyList.AsQueryable().Where(NotifiesBll.NotifiesOfClosedTableCondition));
        }

        [Fact]
        public void TableClosedWithoutCostHasNothingToSettle()
        {
            Guid orId = Open(OpenTableTypeTemp.时租开台);
            OrdersModel closed = new OrdersModel();
            Assert.Equal(1, _front.CollectTable(_table.Gid, orId, 0, ref closed, TerminalType.收银前台, ""));
            // Closed right after opening, the order has no billed time, so IsOrderVeriable returns
            // false.
            Assert.False(_front.IsOrderVeriable(orId));
        }

        [Fact]
        public void TemporaryLightGoesOnAndOffOnlyOnAnIdleTable()
        {
            // Addressed by ReId, the temporary light turns on and sets status 4; turning it off
            // returns the table to status 1.
            Assert.True(_front.LinShiOpenLight(_table.ReId));
            Assert.True(LightRelay.IsOn(_table.Gid));
            Assert.Equal(4, Row().Status);
            Assert.True(_front.LinShiCloseLight(_table.ReId));
            Assert.False(LightRelay.IsOn(_table.Gid));
            Assert.Equal(1, Row().Status);
            Open(OpenTableTypeTemp.时租开台);
            // Once an order runs, LinShiCloseLight returns false and the light stays on.
            Assert.False(_front.LinShiCloseLight(_table.ReId));
            Assert.True(LightRelay.IsOn(_table.Gid));
        }
    }
}
