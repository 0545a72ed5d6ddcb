/*
 * Covers moving a running order between tables, merging closed orders into a running one, the
 * fixed timer and wave clock segments, each test on its own store with tables built by Table at a
 * chosen hourly rate. Orders are opened through OpenAgo already backdated; state is then read from
 * the store through Row or from Cache.BallTablesList through Cached, the models the view models
 * are given. Private view-model members are reached by reflection: a private field is polled until
 * loading ends, the wave clock's private steps are invoked one by one, and a static timer's tick
 * handler is called directly. Steps that end in a message box run through UpToMessageBox, which
 * expects the PresentationFramework load failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Devices;
using TelteTix.Billards.Model;
using TelteTix.Billards.PC.ViewModels;
using Xunit;

namespace TelteTix.Billards.Tests
{
    /// <summary>
    /// Switching a table, merging orders, the fixed timer and the wave clock: through ZhuanTaiVModel,
    /// DingShiVModel and WaveClockVModel where Mono loads their code, else through their Bll calls in order.
    /// </summary>
    public class TableMoveTests : StoreTest
    {
        private readonly FrontBll _front = new FrontBll();
        private readonly OrderBll _orders = new OrderBll();
        private readonly NotifiesBll _notifies = new NotifiesBll();

        public TableMoveTests()
        {
            // CollectTable calls in these tests pass 7, the MerId stored here; the same user model
            // is put into both caches.
            Store(new MerchantModel { Gid = Guid.NewGuid(), MerId = 7 });
            Cache.UserInfo = CacheData.UserInfo = new UserInfoModel { UsId = 1, UserName = "A", Name = "A" };
        }

        private static BallTablesModel Table(string name, double rate)
        {
            // Each table gets a type of its own, so its rate alone prices time on that table.
            BallTypeModel type = Store(new BallTypeModel { Gid = Guid.NewGuid(), RateByHour = rate });
            return Store(new BallTablesModel { Gid = Guid.NewGuid(), Name = name, BatId = type.Gid, ReId = Guid.NewGuid(), Status = 1 });
        }

        // HomeVModel.OpenTable, with the order started minutes ago.
        private Guid OpenAgo(BallTablesModel table, double minutes)
        {
            OrdersModel order = OrderBll.GenerateNewOrder(null, OpenTableTypeTemp.时租开台, table);
            order.OldRateByHouer = new OrderCaculate().OpenBallDiscount(table);
            // The start is set before OpenBall stores the order, so no later rewrite of the stored
            // order is needed.
            order.StartTime = DateTime.Now.AddMinutes(-minutes);
            // Table writes straight to the store, so the cached table list is marked for reload
            // and Cached can find the new table.
            Cache.IsRefreshBallTables = true;
            return _front.OpenBall(table.Gid, order, OpenTableTypeTemp.时租开台);
        }

        private static BallTablesModel Row(BallTablesModel table)
        {
            return DataStore.Table<BallTablesModel>().FindById(table.Gid);
        }

        private static BallTablesModel Cached(BallTablesModel table)
        {
            // Single throws unless the cache holds exactly one table with this id.
            return Cache.BallTablesList.Single(t => t.Gid == table.Gid);
        }

        // The reminder DingShiVModel.Timing stores on a table without pauses or switches: due at its start plus minutes.
        private bool SetTimer(BallTablesModel table, int minutes)
        {
            // Returns FixedTbTime's result; the due time uses the cached StartTime, so the table
            // must already be open.
            return _notifies.FixedTbTime(new NotifiesModel
            {
                Gid = Guid.NewGuid(), BtId = table.Gid, TypeId = (int)NotifyType.定时, NotifyStatus = 0, TimeLength = minutes,
                NotifyTime = Cached(table).StartTime.Value.AddMinutes(minutes), CreatedOn = DateTime.Now
            });
        }

        // A step that ends in a Messages box, which cannot load PresentationFramework under Mono.
        private static void UpToMessageBox(Action step)
        {
            // Record.Exception runs the step and captures what it throws instead of failing.
            Exception ex = Record.Exception(step);
            // Passes only when the exception mentions PresentationFramework; otherwise the failure
            // shows the exception or "no message box".
            Assert.True(ex != null && ex.ToString().Contains("PresentationFramework"), ex == null ? "no message box" : ex.ToString());
        }

        // DingShiVModel: InitializeWin, then, once LoadDingShiData has read the table's timer, Timing up to "定时成功！".
        private DingShiVModel Timing(BallTablesModel table, string minutes)
        {
            DingShiVModel vm = new DingShiVModel();
            // If the table already has a reminder the page is expected to open in edit mode.
            bool edit = _notifies.GetSingleNotify(table.Gid) != null;
            vm.InitializeWin(Cached(table), null, new Dictionary<string, object> { { "parentVM", null }, { "refreshName", "SetCurrentModel" } });
            FieldInfo notifyField = typeof(DingShiVModel).GetField("_notifiesModel", BindingFlags.NonPublic | BindingFlags.Instance);
            // _notifiesModel is private and filled by loading that InitializeWin starts; the spin
            // waits up to 5 seconds for it and for IsEdit, failing the test on timeout.
            Assert.True(SpinWait.SpinUntil(() => notifyField.GetValue(vm) != null && vm.IsEdit == edit, 5000));
            // TimingLength is the typed text; the command is expected to end in a message box,
            // whether it stores the reminder or refuses the length.
            vm.TimingLength = minutes;
            UpToMessageBox(() => vm.TimingBtnCmd.Execute(null));
            return vm;
        }

        // HomeVModel.DealWithNotifies: the reminders that close their table now.
        private static List<NotifiesModel> DueToClose(BallTablesModel table)
        {
            // Only reminders of this table that the closing condition matches.
            return Cache.NotifyList.AsQueryable().Where(NotifiesBll.TimingCloseTableCondition).Where(n => n.BtId == table.Gid).ToList();
        }

        [Fact]
        public void SwitchedOrderBillsOnAtTheNewTableAndFreesTheFirst()
        {
            // A1 costs 60/h and A2 120/h; the order has run 90 minutes with a 120-minute timer.
            BallTablesModel a1 = Table("A1", 60), a2 = Table("A2", 120);
            Guid orId = OpenAgo(a1, 90);
            Assert.True(SetTimer(a1, 120));
            Assert.True(_front.SuspendBall(orId, a1.Gid));
            SwitchRecordModel pause = DataStore.Table<SwitchRecordModel>().FindAll().Single();
            // The pause is moved to start at minute 50 and left open, so it lasts until the
            // switch, 40 minutes.
            pause.StartTime = Cached(a1).StartTime.Value.AddMinutes(50);
            DataStore.Table<SwitchRecordModel>().Update(pause);

            ZhuanTaiVModel vm = new ZhuanTaiVModel();
            vm.LoadData(null, new Dictionary<string, object>
            {
                { "balltables", new[] { Cached(a2) } }, { "currentball", Cached(a1) }, { "parentVM", null }, { "refreshName", "SetCurrentModel" }
            });
            // Clicking A2 makes it CurrentTableInfo, the destination the switch call below reads.
            vm.MouseDownCommand.Execute(Cached(a2));
            // The switch takes the view model's original and chosen tables, the original's
            // LastSwitchId and order id, and the time from CacheData.StampToDateTime.
            Guid switchId = _front.SwitchBallTable(vm.OriginalTableInfo.Gid, vm.CurrentTableInfo.Gid, vm.OriginalTableInfo.LastSwitchId, CacheData.StampToDateTime(), vm.OriginalTableInfo.OrderId);

            Assert.NotEqual(Guid.Empty, switchId);
            // A1 is idle with no order and light off; A2 runs the order with the new switch id as
            // LastSwitchId and its light on.
            Assert.Equal(1, Row(a1).Status);
            Assert.Equal(Guid.Empty, Row(a1).OrderId);
            Assert.False(LightRelay.IsOn(a1.Gid));
            Assert.Equal(2, Row(a2).Status);
            Assert.Equal(orId, Row(a2).OrderId);
            Assert.Equal(switchId, Row(a2).LastSwitchId);
            Assert.True(LightRelay.IsOn(a2.Gid));
            // The timer follows the order from A1 to A2.
            Assert.Null(_notifies.GetSingleNotify(a1.Gid));
            Assert.NotNull(_notifies.GetSingleNotify(a2.Gid));
            ExtendOrdersModel order = (ExtendOrdersModel)new ProductBll().GetOrderInfo(orId);
            Assert.Equal("A2", order.TableName);
            SwitchRecordModel move = order.SwitchRecordList.Single(r => r.SwitchType == 1);
            // The open pause is ended at the start of the SwitchType 1 move record.
            Assert.Equal(move.StartTime, order.SwitchRecordList.Single(r => r.SwitchType == 2).EndTime);

            // 50 minutes at A1 (90 less the 40-minute pause up to the switch) at 60/h, then 30 at A2 at 120/h.
            order.EndTime = move.StartTime.Value.AddMinutes(30);
            // 50 minutes at 60/h give 50, and 30 minutes at 120/h give 60.
            Assert.Equal(50 + 60, new OrderCaculate().GetOrderAccount(order, 1).Account);
            OrdersModel closed = null;
            Assert.Equal(1, _front.CollectTable(a2.Gid, orId, 7, ref closed, TerminalType.收银前台, ""));
        }

        [Fact]
        public void SwitchHasNoDestinationAfterASecondClickOrOnANewOpening()
        {
            BallTablesModel a1 = Table("A1", 60), a2 = Table("A2", 60);
            OpenAgo(a1, 10);
            ZhuanTaiVModel vm = new ZhuanTaiVModel();
            Dictionary<string, object> para = new Dictionary<string, object>
            {
                { "balltables", new[] { Cached(a2) } }, { "currentball", Cached(a1) }, { "parentVM", null }, { "refreshName", "SetCurrentModel" }
            };
            vm.LoadData(null, para);
            vm.MouseDownCommand.Execute(Cached(a2));
            Assert.Same(Cached(a2), vm.CurrentTableInfo);
            // A second click on the chosen table clears the choice.
            vm.MouseDownCommand.Execute(Cached(a2));
            Assert.Null(vm.CurrentTableInfo);
            vm.MouseDownCommand.Execute(Cached(a2));
            // The third click chose A2 again, and reloading the page clears it.
            vm.LoadData(null, para);
            Assert.Null(vm.CurrentTableInfo);
        }

        [Fact]
        public void SwitchedPausedTableRunsItsTimerOnMovedByThePause()
        {
            BallTablesModel a1 = Table("A1", 60), a2 = Table("A2", 60);
            Guid orId = OpenAgo(a1, 30);
            Assert.True(SetTimer(a1, 60));
            NotifiesModel timer = _notifies.GetSingleNotify(a1.Gid);
            // HomeVModel.DealWithSuspend, then the switch 20 minutes into the pause.
            Assert.True(_front.SuspendBall(orId, a1.Gid));
            Assert.True(_notifies.ChangeNotifyStatus(timer.Gid, NotifyType.挂起台桌, 0));
            // The switch is dated 20 minutes into the pause that started now.
            Assert.NotEqual(Guid.Empty, _front.SwitchBallTable(a1.Gid, a2.Gid, Guid.Empty, DateTime.Now.AddMinutes(20), orId));

            NotifiesModel moved = _notifies.GetSingleNotify(a2.Gid);
            Assert.Equal(0, moved.NotifyStatus);
            // The moved reminder keeps status 0 and is due 20 minutes after the original, the time
            // the pause had run.
            Assert.Equal(timer.NotifyTime.Value.AddMinutes(20), moved.NotifyTime.Value, TimeSpan.FromSeconds(1));
        }

        [Fact]
        public void SwitchIsRefusedFromATableWithoutTheOrderAndToABusyTable()
        {
            BallTablesModel a1 = Table("A1", 60), a2 = Table("A2", 60), a3 = Table("A3", 60);
            Guid orId = OpenAgo(a1, 10);
            OpenAgo(a2, 10);
            // A2 is busy, so moving onto it is refused.
            Assert.Equal(Guid.Empty, _front.SwitchBallTable(a1.Gid, a2.Gid, Guid.Empty, DateTime.Now, orId));
            // A3 does not hold the order, so moving from it is refused; A1 keeps the order and no
            // switch record is written.
            Assert.Equal(Guid.Empty, _front.SwitchBallTable(a3.Gid, a1.Gid, Guid.Empty, DateTime.Now, orId));
            Assert.Equal(orId, Row(a1).OrderId);
            Assert.Empty(DataStore.Table<SwitchRecordModel>().FindAll());
        }

        // A closed unpaid order of a new table, billed for minutes at 60/h.
        private Guid ClosedOrder(string table, double minutes)
        {
            BallTablesModel t = Table(table, 60);
            Guid orId = OpenAgo(t, minutes);
            OrdersModel closed = null;
            // The result is not checked; the closed order costs its minutes at 60/h, 60 for an
            // hour.
            _front.CollectTable(t.Gid, orId, 7, ref closed, TerminalType.收银前台, "");
            return orId;
        }

        [Fact]
        public void MergedOrderIsSettledWithTheRunningOneAndASixthIsRefused()
        {
            // Rate 0 keeps the running order's own amount at 0, so any amount due after closing
            // comes from the merged order.
            BallTablesModel a1 = Table("A1", 0);
            Guid running = OpenAgo(a1, 5);
            Guid b1 = ClosedOrder("B1", 60);
            int count = 0;
            Assert.True(_orders.MergeOrder(new List<Guid> { b1 }, running, ref count));
            // count is passed by ref and tells how many orders are merged into the target.
            Assert.Equal(1, count);

            ExtendOrdersModel target = (ExtendOrdersModel)new ProductBll().GetOrderInfo(running);
            // The target becomes Parent and the merged order Party1 with a merge message.
            Assert.Equal((int)BallMergeRole.Parent, target.MergeRole);
            OrdersModel merged = target.ListMergeOrder.Single();
            Assert.Equal(b1, merged.OrId);
            Assert.Equal((int)MergeRole.Party1, merged.MergeRole);
            Assert.False(string.IsNullOrEmpty(merged.MergeMessage));
            OrdersModel closed = null;
            Assert.Equal(1, _front.CollectTable(a1.Gid, running, 7, ref closed, TerminalType.收银前台, ""));
            // The closed running order's own AccountsAmounts is 0, yet IsOrderVeriable is true
            // with the merged order's 60.
            Assert.Equal(0, closed.AccountsAmounts);
            Assert.True(_front.IsOrderVeriable(running));

            Guid runningToo = OpenAgo(a1, 5);
            List<Guid> four = new[] { "C1", "C2", "C3", "C4" }.Select(n => ClosedOrder(n, 10)).ToList();
            count = 0;
            // Four merges, then a fifth in a second call; count reaches 5 across both.
            Assert.True(_orders.MergeOrder(four, runningToo, ref count));
            Assert.Equal(4, count);
            Assert.True(_orders.MergeOrder(new List<Guid> { ClosedOrder("C5", 10) }, runningToo, ref count));
            Assert.Equal(5, count);
            count = 0;
            // A sixth is refused; count was reset to 0 yet comes back at least 5, so the call
            // writes count itself.
            Assert.False(_orders.MergeOrder(new List<Guid> { ClosedOrder("C6", 10) }, runningToo, ref count));
            Assert.True(count >= 5);
        }

        [Fact]
        public void MergeTakesOnlyClosedUnmergedOrdersIntoARunningOne()
        {
            Guid running = OpenAgo(Table("A1", 60), 5), other = OpenAgo(Table("A2", 60), 5);
            Guid b1 = ClosedOrder("B1", 10), b2 = ClosedOrder("B2", 10);
            int count = 0;
            // A running order cannot be merged, and a closed order cannot take a merge.
            Assert.False(_orders.MergeOrder(new List<Guid> { other }, running, ref count));
            Assert.False(_orders.MergeOrder(new List<Guid> { b2 }, b1, ref count));
            Assert.True(_orders.MergeOrder(new List<Guid> { b1 }, running, ref count));
            // b1 is already merged, so the whole batch is refused and b2 stays unmerged, leaving
            // count at 1.
            Assert.False(_orders.MergeOrder(new List<Guid> { b1, b2 }, other, ref count));
            Assert.Equal(1, count);
            Assert.Null(DataStore.Table<OrdersModel>().FindById(b2).MergeToOrder);
        }

        [Fact]
        public void FixedTimerIsDueWhenThePagesCountdownEndsAndACancelledOneNoLongerClosesTheTable()
        {
            BallTablesModel a1 = Table("A1", 60);
            Guid orId = OpenAgo(a1, 40);
            DateTime start = Cached(a1).StartTime.Value;
            // A 15-minute pause within the 40 minutes elapsed.
            Store(new SwitchRecordModel { Gid = Guid.NewGuid(), OrId = orId, SwitchType = 2, FromNo = "A1", StartTime = start.AddMinutes(10), EndTime = start.AddMinutes(25) });

            DingShiVModel vm = Timing(a1, "30");
            // Used time is 40 less the 15 paused, 25.
            Assert.Equal(25, vm.UsedTimeLength);
            Assert.Equal(25, vm.TotalTimeLength);
            NotifiesModel timer = _notifies.GetSingleNotify(a1.Gid);
            Assert.Equal(30, timer.TimeLength);
            // The countdown's 30 less the 25 used, from now (not 30 from the start).
            Assert.Equal(DateTime.Now.AddMinutes(5), timer.NotifyTime.Value, TimeSpan.FromSeconds(5));
            Assert.Empty(DueToClose(a1));

            timer.NotifyTime = DateTime.Now;
            Store(timer);
            Cache.IsRefreshNotifies = true;
            // A reminder stored as due now is matched once the notify cache is marked for reload.
            Assert.Single(DueToClose(a1));

            // Marked handled with ChuLi, it no longer closes the table and the table has no
            // reminder.
            Assert.True(_notifies.ChangeNotifyStatus(timer.Gid, NotifyType.ChuLi, 0));
            Assert.Empty(DueToClose(a1));
            Assert.Null(_notifies.GetSingleNotify(a1.Gid));
        }

        [Fact]
        public void ChangedTimerIsMovedOnlyByPausesTakenSinceItWasSet()
        {
            BallTablesModel a1 = Table("A1", 60);
            OpenAgo(a1, 10);
            Timing(a1, "60");
            // HomeVModel.DealWithSuspend on a resume: 15 minutes paused since the timer was set.
            Assert.True(_notifies.ChangeNotifyStatus(_notifies.GetSingleNotify(a1.Gid).Gid, NotifyType.启动台桌, 15));
            // The table already has a reminder, so this is an edit of it.
            Timing(a1, "90");
            NotifiesModel changed = _notifies.GetSingleNotify(a1.Gid);
            Assert.True(_notifies.ChangeNotifyStatus(changed.Gid, NotifyType.启动台桌, 5));
            // Changing the length starts a new count of pauses: the 5-minute resume moves it by 5,
            // not also by the earlier 15.
            Assert.Equal(changed.NotifyTime.Value.AddMinutes(5), _notifies.GetSingleNotify(a1.Gid).NotifyTime.Value, TimeSpan.FromMilliseconds(1));

            // A length that is no whole number is refused; the minute tick reaches the view opened last.
            DingShiVModel latest = Timing(a1, "1.5");
            // The refused length leaves the same reminder in place.
            Assert.Equal(changed.Gid, _notifies.GetSingleNotify(a1.Gid).Gid);
            int used = latest.UsedTimeLength;
            // CountDownTimer is a static field shared by every DingShiVModel; its private Tick
            // delegate field is read and invoked to fire one tick at once.
            object timer = typeof(DingShiVModel).GetField("CountDownTimer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            ((EventHandler)timer.GetType().GetField("Tick", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(timer))(timer, EventArgs.Empty);
            // One tick adds a minute to the latest view's UsedTimeLength and leaves CountDownTime
            // at 0.
            Assert.Equal(used + 1, latest.UsedTimeLength);
            Assert.Equal(0, latest.CountDownTime);
        }

        [Fact]
        public void ReloadedTableShowsItsTimerUntilAWaveClockSegmentEndsIt()
        {
            BallTablesModel a1 = Table("A1", 60);
            OpenAgo(a1, 10);
            Assert.True(SetTimer(a1, 60));
            Cache.IsRefreshBallTables = true;
            // Reloaded from the store, the cached table shows the 60-minute timer.
            Assert.True(Cached(a1).IsTiming);
            Assert.Equal(60, Cached(a1).TimingTime);

            WaveClockVModel vm = new WaveClockVModel();
            vm.LoadData(Cached(a1), null, null, new Dictionary<string, object>());
            Assert.True(Segment(vm, "A"));
            // Adding a segment ends the timer on the cached table.
            Assert.Equal(0, Cached(a1).TimingTime);
            Assert.False(Cached(a1).IsTiming);
        }

        // WaveClockVModel.WaveClock up to its message: YanZhen, AddWaveClock, ClearItem.
        private static bool Segment(WaveClockVModel vm, string customer)
        {
            // The customer key is marked checked before the private steps run.
            vm.IsCheckedItems[customer] = true;
            // Invokes a private parameterless instance method by name and returns its result.
            Func<string, object> call = name => typeof(WaveClockVModel).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vm, null);
            call("YanZhen");
            bool added = (bool)call("AddWaveClock");
            call("ClearItem");
            return added;
        }

        [Fact]
        public void WaveClockSegmentRunsFromTheLastEndToNowAndACancelledOneLeavesTheList()
        {
            BallTablesModel a1 = Table("A1", 60);
            Guid orId = OpenAgo(a1, 30);
            Assert.True(SetTimer(a1, 60));
            WaveClockVModel vm = new WaveClockVModel();
            vm.LoadData(Cached(a1), null, null, new Dictionary<string, object>());

            Assert.True(Segment(vm, "A"));
            Assert.True(Segment(vm, "B"));
            List<WaveClockModel> stored = new WaveClockBll().GetWaveClockLst(orId);
            Assert.Equal(new[] { "客户A", "客户B" }, stored.Select(w => w.CusName));
            Assert.Equal(Cached(a1).StartTime, stored[0].StartTime);
            // The first segment runs from the table's start to now, the 30 minutes the order has
            // run.
            Assert.Equal(30, stored[0].TotalTime);
            // Each later segment starts where the previous one ended and ends no later than now.
            Assert.Equal(stored[0].EndTime, stored[1].StartTime);
            Assert.InRange(stored[1].EndTime.Value, stored[1].StartTime.Value, DateTime.Now);
            // Segments remove the table's reminder and set IsWaveClock on the stored table.
            Assert.Null(_notifies.GetSingleNotify(a1.Gid));
            Assert.True(Row(a1).IsWaveClock);

            // KeZhongJiLuVModel: the records less those cancelled on the page, and a cancel.
            List<OrdersModel> orders = new List<OrdersModel> { new ProductBll().GetOrderInfo(orId) };
            WaveClockBll clocks = new WaveClockBll();
            // GetDatas leaves out the ids listed as cancelled on the page.
            Assert.Equal(new[] { stored[1].Gid }, clocks.GetDatas(orders, 1, 10, 0, new List<Guid> { stored[0].Gid }).Select(w => w.Gid));
            // DelClock removes the record; a second delete of the same id returns false.
            Assert.True(clocks.DelClock(stored[1].Gid));
            Assert.Equal(new[] { stored[0].Gid }, clocks.GetDatas(orders, 1, 10, 0, new List<Guid>()).Select(w => w.Gid));
            Assert.False(clocks.DelClock(stored[1].Gid));

            // WaveClockJieSuan: close, then check there is something to pay.
            OrdersModel closed = null;
            // Closing clears IsWaveClock, and the closed order has something to pay.
            Assert.Equal(1, _front.CollectTable(a1.Gid, orId, 7, ref closed, TerminalType.PC, ""));
            Assert.False(Row(a1).IsWaveClock);
            Assert.True(_front.IsOrderVeriable(closed.OrId));
        }
    }
}
