/*
 * Drives the credit-entry and shift-handover view models against the store. The constructor seeds
 * merchant 7 (number 70), users A and B, credit types 1 and 2, and an open shift 5 for A with a
 * float of 100, then points the caches at A and that shift. Steps that end in a message box go
 * through UpToMessageBox, which takes the expected PresentationFramework load failure to mean the
 * box was reached. The assertions after such a step check what was saved before the box.
 */
using System;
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
    /// Credit entries (记账) and shift handover (交班) with their record pages.
    /// </summary>
    public class CreditShiftTests : StoreTest
    {
        /// <summary>
        /// Seeded rows kept so tests can reload them by Gid or TrId and compare them with the
        /// stored copies.
        /// </summary>
        private readonly UserInfoModel _cashier;
        private readonly UserInfoModel _colleague;
        private readonly TransitionModel _shift;

        public CreditShiftTests()
        {
            // The credit types are matched by MerNumber 70, while the users and shifts are matched
            // by MerId 7.
            MerchantBll.MerModel = Store(new MerchantModel { Gid = Guid.NewGuid(), MerId = 7, MerNumber = 70 });
            _cashier = Store(new UserInfoModel { Gid = Guid.NewGuid(), UsId = 1, MerId = 7, UserName = "A" });
            // B's password is stored as the login MD5 of "123", so Handover("123") matches and
            // "bad" does not.
            _colleague = Store(new UserInfoModel { Gid = Guid.NewGuid(), UsId = 2, MerId = 7, UserName = "B", Password = Md5Manger.Md5Encrypt("123", Md5EncryptType.Login) });
            Store(new RecordAccountModel { ReaId = Guid.NewGuid(), RecordType = 1, RecordContent = "借款", MerNumber = 70 });
            Store(new RecordAccountModel { ReaId = Guid.NewGuid(), RecordType = 2, RecordContent = "还款", MerNumber = 70 });
            // Open shift: Time is unset, it started two hours ago, and Balances 100 is the opening
            // float.
            _shift = Store(new TransitionModel { TrId = Guid.NewGuid(), MerId = 7, TranNo = 5, FromUser = "A", FromUserId = 1, Balances = 100, OnTime = DateTime.Now.AddHours(-2) });
            Cache.UserInfo = CacheData.UserInfo = _cashier;
            Cache.TransitionId = _shift.TrId;
            Cache.TranNo = 5;
        }

        /// <summary>
        /// Runs a step that ends in a Messages box: under Mono the box cannot load PresentationFramework,
        /// so reaching it throws; any other exception fails the test.
        /// </summary>
        private static void UpToMessageBox(Action step)
        {
            Exception ex = Record.Exception(step);
            // When nothing is thrown, the message is "no message box"; an unrelated exception
            // fails the test with its full text.
            Assert.True(ex != null && ex.ToString().Contains("PresentationFramework"), ex == null ? "no message box" : ex.ToString());
        }

        private static void Enter(int recordType, string amount)
        {
            var vm = new JiZhangVModel();
            // LoadData fills the type and user lists; Single throws if the seeded type or user A
            // is missing or duplicated.
            vm.LoadData(new RelayCommand(p => { }));
            vm.MoseDownSelectRecord.Execute(vm.RecordAccountModelist.Single(r => r.RecordType == recordType));
            vm.MoseDownSelectItem.Execute(vm.UserInfoList.Single(u => u.UserName == "A"));
            vm.AccoutMount = amount;
            UpToMessageBox(() => vm.QueDingCommand.Execute(null));
        }

        private UserInfoModel StoredCashier
        {
            // Reads the stored row on every use, so the assertions see what was saved and not the
            // in-memory _cashier.
            get { return DataStore.Table<UserInfoModel>().FindById(_cashier.Gid); }
        }

        [Fact]
        public void LoanRaisesWhatTheUserOwesAndWritesOneEntry()
        {
            // A loan of 100 raises both BorrowAmount and OweCashAmount by 100, and its entry
            // records the debt that follows it (OweCash 100).
            Enter(1, "100");

            Assert.Equal(100m, StoredCashier.BorrowAmount);
            Assert.Equal(100m, StoredCashier.OweCashAmount);
            RecordAccountDetailModel entry = new RecordAccountDetailBll().GetRecordAccountDetailList(7).Single();
            Assert.Equal(100m, entry.Amount);
            Assert.Equal(100m, entry.OweCash);
            Assert.Equal(_cashier.Gid, entry.Gid);
        }

        [Fact]
        public void RepaymentLowersTheDebtAndOneOverTheLoanIsRefused()
        {
            Enter(1, "100");
            // Repaying 30 after the 100 loan leaves 70 owed and 70 borrowed, with RepaymentAmount
            // at 30.
            Enter(2, "30");
            Assert.Equal(70m, StoredCashier.OweCashAmount);
            Assert.Equal(70m, StoredCashier.BorrowAmount);
            Assert.Equal(30m, StoredCashier.RepaymentAmount);

            // 80 is more than the 70 owed, so the debt stays at 70 and no third entry is written.
            Enter(2, "80");
            Assert.Equal(70m, StoredCashier.OweCashAmount);
            Assert.Equal(2, new RecordAccountDetailBll().GetRecordAccountDetailList(7).Count);
        }

        [Fact]
        public void CreditRecordsListNewestFirstWithNames()
        {
            var bll = new RecordAccountDetailBll();
            var types = bll.GetRecordAccountContentList(70);
            // Amount 1 is dated yesterday and amount 2 today, so newest-first lists 2 and then 1.
            // The first row shows its type's content and the user's name.
            bll.AddRecord(new RecordAccountDetailModel { RadId = Guid.NewGuid(), Gid = _cashier.Gid, ReaId = types[0].ReaId, Amount = 1, CreatedOn = DateTime.Now.AddDays(-1) });
            bll.AddRecord(new RecordAccountDetailModel { RadId = Guid.NewGuid(), Gid = _cashier.Gid, ReaId = types[1].ReaId, Amount = 2, CreatedOn = DateTime.Now });

            var vm = new JiZhangJiLuVModel();
            vm.LoadData();

            Assert.Equal(new[] { 2m, 1m }, vm.RecordAccountDetailList.Select(d => d.Amount));
            Assert.Equal(new[] { "还款", "A" }, new[] { vm.RecordAccountDetailList[0].RecordContent, vm.RecordAccountDetailList[0].UserName });
        }

        [Fact]
        public void ExpectedTillCashIsOpeningBalancePlusTheShiftsCash()
        {
            // The 400 asserted below is opening 100 + (100 − 20 change) + (60 − 40 card money) +
            // 200 recharge. The status-0 order, the pay-type-1 order with Margin 90, and the
            // shift-4 rows add nothing.
            Store(new OrdersModel { OrId = Guid.NewGuid(), TranNo = 5, Status = 1, PayType = 0, PaidAmounts = 100, Change = 20 });
            Store(new OrdersModel { OrId = Guid.NewGuid(), TranNo = 5, Status = 1, PayType = 3, PaidAmounts = 60, RecCardMoney = 40 });
            Store(new OrdersModel { OrId = Guid.NewGuid(), TranNo = 5, Status = 1, PayType = 1, PaidAmounts = 90, Margin = 90 });
            Store(new OrdersModel { OrId = Guid.NewGuid(), TranNo = 5, Status = 0, PaidAmounts = 500 });
            Store(new OrdersModel { OrId = Guid.NewGuid(), TranNo = 4, Status = 1, PayType = 0, PaidAmounts = 500 });
            Store(new RechargeRecordModel { RecId = Guid.NewGuid(), TranNo = 5, RechargeMoney = 200 });
            Store(new RechargeRecordModel { RecId = Guid.NewGuid(), TranNo = 4, RechargeMoney = 500 });

            var vm = new JiaoBanVModel();
            vm.LoadData(new RelayCommand(p => { }));
            vm.ShangJiaoCash = "300";
            // OweCash = 400 − 300 handed in − 50 float left = 50.
            vm.XiaFangCash = "50";
            // "50#" is not a number, so both figures stay as they were after "50".
            vm.XiaFangCash = "50#";

            Assert.Equal(400.0, vm.TransitionModel.CounterCash);
            Assert.Equal(50.0, vm.TransitionModel.OweCash);
        }

        /// <summary>
        /// Hands 80 in cash and leaves a 20 float, so with no orders the shift owes 100 − 80 − 20 =
        /// 0.
        /// </summary>
        private static JiaoBanVModel Handover(string password)
        {
            var vm = new JiaoBanVModel();
            vm.LoadData(new RelayCommand(p => { }));
            vm.ShangJiaoCash = "80";
            vm.XiaFangCash = "20";
            vm.Username = "B";
            vm.Pw = password;
            return vm;
        }

        [Fact]
        public void HandoverToAColleagueClosesTheShiftAndOpensTheirs()
        {
            // The old shift is closed with B, 80, 20 and 0 owed. A new open shift starts with
            // Balances 20 (the float left) and TranNo 5 + 1 = 6. The cache switches to B.
            Handover("123").CashCommand.Execute(null);

            TransitionModel closed = DataStore.Table<TransitionModel>().FindById(_shift.TrId);
            TransitionModel opened = DataStore.Table<TransitionModel>().FindById(Cache.TransitionId);
            Assert.NotNull(closed.Time);
            Assert.Equal(new object[] { "B", 80.0, 20.0, 0.0 }, new object[] { closed.ToUser, closed.PaidCash, closed.PaidBalances, closed.OweCash });
            Assert.NotEqual(_shift.TrId, opened.TrId);
            Assert.Null(opened.Time);
            Assert.Equal(new object[] { "B", 20.0, 6 }, new object[] { opened.ToUser, opened.Balances, opened.TranNo });
            Assert.Equal("B", Cache.UserInfo.UserName);
            Assert.Equal(6, Cache.TranNo);
        }

        [Theory]
        [InlineData("bad", 1)]
        [InlineData("123", 2)]
        public void WrongPasswordOrAnOrderBeingPaidRefusesTheHandover(string password, int orderStatus)
        {
            // One case is a wrong password with an order of status 1; the other is the right
            // password with an order of status 2. Both must be refused.
            Store(new OrdersModel { OrId = Guid.NewGuid(), TranNo = 5, Status = orderStatus });

            UpToMessageBox(() => Handover(password).JiaoBanAct(2));

            // Refusal leaves shift 5 open, no second shift and A still logged in.
            Assert.Null(DataStore.Table<TransitionModel>().FindById(_shift.TrId).Time);
            Assert.Equal(1, DataStore.Table<TransitionModel>().Count());
            Assert.Equal("A", Cache.UserInfo.UserName);
        }

        [Fact]
        public void ShiftRecordsListNewestFirst()
        {
            // A closed earlier shift 4 of merchant 7, and a newer shift of merchant 8 that must
            // not be listed. The list is therefore 5 then 4, newest OnTime first.
            Store(new TransitionModel { TrId = Guid.NewGuid(), MerId = 7, TranNo = 4, OnTime = DateTime.Now.AddDays(-1), Time = DateTime.Now.AddHours(-2) });
            Store(new TransitionModel { TrId = Guid.NewGuid(), MerId = 8, TranNo = 9, OnTime = DateTime.Now });

            var vm = new JiaoBanJiLuVModel();
            vm.LoadData();

            Assert.Equal(new int?[] { 5, 4 }, vm.TransitionModelList.Select(t => t.TranNo));
        }
    }
}
