/*
 * Tests member cards: opening and recharging through RechargeVModel and OpenCardRecordBll,
 * refusing a second card for a phone within one merchant, importing a sheet, and paging recharge
 * records, cards and margin customers. The constructor makes merchant 1001 (MerNumber 5001)
 * current in both CacheData and MerchantBll.MerModel. It also clears ProgressMsgAction so that a
 * callback set by an earlier test does not run. Card stores cards with fixed opening fields, so a
 * test can check which fields an update keeps. Records reads a phone's recharge records for
 * merchant 1001.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Extend;
using TelteTix.Billards.PC.ViewModels;
using Xunit;

namespace TelteTix.Billards.Tests
{
    public class MemberCardTests : StoreTest
    {
        private readonly OpenCardRecordBll _bll = new OpenCardRecordBll();
        /// <summary>
        /// A no-op command passed wherever a view model asks for navigation.
        /// </summary>
        private readonly RelayCommand _nav = new RelayCommand(o => { });

        public MemberCardTests()
        {
            CacheData.MerchantID = "1001";
            // MerNumber 5001 is the key that recharge packages are matched on in the first test.
            MerchantBll.MerModel = Store(new MerchantModel { Gid = Guid.NewGuid(), MerId = 1001, MerNumber = 5001 });
            Cache.UserInfo = CacheData.UserInfo = new UserInfoModel { UserName = "cashier" };
            CacheData.ProgressMsgAction = null;
        }

        private static OpenCardRecordModel Card(string phone, double balance, DateTime createdOn, int merId = 1001)
        {
            // CreatedBy "opener", Name "old" and 5 donated are fixed, so later tests can tell
            // original card fields from replaced ones.
            return Store(new OpenCardRecordModel { OcrId = Guid.NewGuid(), MerId = merId, PhoneNum = phone, Name = "old", CardBalance = balance,
                TotalDonateMoney = 5, CreatedBy = "opener", CreatedOn = createdOn, ModifiedOn = createdOn });
        }

        private static List<ExtendRechargeRecordModel> Records(string phone)
        {
            int total;
            // The total count is not needed and is discarded.
            return new RechargeRecordBll().GetRechargeRecordListPage(1001, phone, 10, 0, out total);
        }

        [Fact]
        public void NewPhoneOpensCardWithPackageAndOneRechargeRecord()
        {
            Store(new RechargeSettingModel { ResId = Guid.NewGuid(), MerNumber = 5001, RechargeAmount = 200, DonateAmount = 60 });
            Store(new RechargeSettingModel { ResId = Guid.NewGuid(), MerNumber = 5001, RechargeAmount = 100, DonateAmount = 20 });
            // Only the two packages of merchant number 5001 are listed, in ascending amount (100,
            // 200). The package for merchant number 9 is left out.
            Store(new RechargeSettingModel { ResId = Guid.NewGuid(), MerNumber = 9, RechargeAmount = 50 });
            RechargeVModel vm = new RechargeVModel();
            vm.LoadData(_nav, 2, _nav);
            Assert.Equal(new double?[] { 100, 200 }, vm.ListRecordModels.Select(p => p.RechargeAmount));
            // Selects the package of 100 with 20 donated.
            vm.MouseDownCommand.Execute(vm.ListRecordModels[0]);
            vm.InputPhoneNum = "13800138000";
            vm.ValidateCommand.Execute(null);
            // A phone with no card gives IsRecharge 0.
            Assert.Equal(0, vm.IsRecharge);

            // OpenCard with no platform user: the card SetOpenCard builds goes to MemberImport.
            RechargeSettingModel package = vm.SelectedRecharges;
            // The card gets the package values: balance 100 and 20 donated.
            OpenCardRecordModel card = new OpenCardRecordModel { PhoneNum = vm.InputPhoneNum, Name = "无名", MerId = CacheData.MerID,
                CardBalance = package.RechargeAmount, TotalDonateMoney = package.DonateAmount, OpenCardTerminal = 1, DredgeStatus = 1,
                CreatedBy = "cashier", CreatedOn = DateTime.Now };
            string message;
            Assert.True(_bll.MemberImport(new List<OpenCardRecordModel> { card }, TerminalType.Yd, out message));

            vm.ValidateCommand.Execute(null);
            // After the import, the same phone is found and gives IsRecharge 1 with the stored
            // card.
            Assert.Equal(1, vm.IsRecharge);
            Assert.Equal(100, vm.CardRecordModel.CardBalance);
            Assert.Equal(20, vm.CardRecordModel.TotalDonateMoney);
            ChongZhiJiLuVModel records = new ChongZhiJiLuVModel { PhoneNumber = "13800138000" };
            records.SearchRechargeCommand.Execute(null);
            // The search loads off the test thread. SpinUntil waits up to 5 seconds for the list
            // to be set.
            Assert.True(SpinWait.SpinUntil(() => records.RechargeRecordModelList != null, 5000));
            ExtendRechargeRecordModel record = records.RechargeRecordModelList.Single();
            Assert.Equal(new double?[] { 100, 20, 100 }, new[] { record.RechargeMoney, record.DonateMoney, record.RecBalance });
            Assert.Equal(card.OcrId, record.OcrId);
        }

        [Fact]
        public void TopUpAddsToBalanceAndKeepsOpeningFields()
        {
            DateTime opened = new DateTime(2023, 5, 1, 10, 0, 0);
            // A card with balance 30 and 5 donated, opened at a fixed time by "opener".
            Card("13900139000", 30, opened);
            RechargeVModel vm = new RechargeVModel();
            vm.InputPhoneNum = "13900139000";
            vm.ValidateCommand.Execute(null);
            Assert.Equal(1, vm.IsRecharge);

            // Recharge: SetRecharge and SetOpenCard(null) build the record and the card with the new totals.
            OpenCardRecordModel looked = vm.CardRecordModel;
            // New totals: 30 + 100 = 130 balance and 5 + 20 = 25 donated.
            RechargeRecordModel record = new RechargeRecordModel { RecId = Guid.NewGuid(), OcrId = looked.OcrId, PhoneNum = looked.PhoneNum,
                RechargeMoney = 100, DonateMoney = 20, RecBalance = 130, DonateBalance = 25, CreatedOn = DateTime.Now, RechargeTerminal = 1 };
            OpenCardRecordModel card = new OpenCardRecordModel { OcrId = looked.OcrId, PhoneNum = looked.PhoneNum, MerId = 1001, CardBalance = 130,
                TotalDonateMoney = 25, CreatedBy = "cashier", CreatedOn = DateTime.Now, OpenCardTerminal = 1 };
            Assert.True(_bll.AddRechargeRecord(record, card));

            OpenCardRecordModel stored = _bll.IsExitCardByPhone("13900139000", 1001);
            Assert.Equal(130, stored.CardBalance);
            Assert.Equal(25, stored.TotalDonateMoney);
            // The card passed in carries a new CreatedOn and CreatedBy, yet the stored card keeps
            // the opening ones.
            Assert.Equal(opened, stored.CreatedOn);
            Assert.Equal("opener", stored.CreatedBy);
            Assert.Single(Records("13900139000"));
            card.OcrId = Guid.NewGuid();
            // A card id that is not stored makes AddRechargeRecord return false.
            Assert.False(_bll.AddRechargeRecord(new RechargeRecordModel { RecId = Guid.NewGuid() }, card));
        }

        [Fact]
        public void SecondCardForSamePhoneIsRefused()
        {
            Card("13700137000", 0, DateTime.Now);
            // The second card belongs to merchant 2002.
            Card("13600136000", 0, DateTime.Now, 2002);
            OpenCardRecordModel card = new OpenCardRecordModel { OcrId = Guid.NewGuid(), PhoneNum = "13700137000", MerId = 1001, CardBalance = 50 };
            // Add and MemberImport both refuse a phone that already has a card for this merchant.
            // The import message names the phone, and no record is written.
            Assert.False(_bll.Add(card, new RechargeRecordModel { RecId = Guid.NewGuid(), RechargeMoney = 50 }));
            string message;
            Assert.False(_bll.MemberImport(new List<OpenCardRecordModel> { card }, TerminalType.Yd, out message));
            Assert.Contains("13700137000", message);
            Assert.Empty(Records("13700137000"));

            // Another merchant's card does not count; the platform-user branch stores the card with its record, which
            // SetRecharge built from the empty look-up: it takes the card's phone, card number and name.
            card.PhoneNum = "13600136000";
            card.CardNum = "T01";
            card.Name = "会员";
            Assert.True(_bll.Add(card, new RechargeRecordModel { RecId = Guid.NewGuid(), RechargeMoney = 50, CreatedOn = DateTime.Now }));
            ExtendRechargeRecordModel record = Records("13600136000").Single();
            Assert.Equal(new object[] { card.OcrId, "T01", "会员" }, new object[] { record.OcrId, record.CardNum, record.Name });
            // There are now two cards with this phone, one for merchant 2002 and one for 1001.
            Assert.Equal(2, DataStore.Table<OpenCardRecordModel>().Count(c => c.PhoneNum == "13600136000"));
        }

        [Fact]
        public void ImportsTheGoodRowsOfThisMerchantsSheet()
        {
            Card("13500135000", 0, DateTime.Now);
            NPOIHelper npoi = new NPOIHelper();
            // The template's header row 0 is left as it is; the data rows start at row 1.
            string path = npoi.BuildEmptyExcel();
            try
            {
                HSSFWorkbook workbook;
                using (FileStream stream = File.OpenRead(path))
                {
                    workbook = new HSSFWorkbook(stream);
                }
                string[][] rows =
                {
                    new[] { "13100131000", "张三", "A01", "88.5", "10", "1990-02-03" },
                    new[] { "13200132000", "", "", "", "", "" },
                    new[] { "1234", "bad phone" },
                    new[] { "13300133000", "x", "", "abc" },
                    new[] { "13500135000", "has a card" },
                    new[] { "13100131000", "twice in the sheet" }
                };
                ISheet sheet = workbook.GetSheetAt(0);
                for (int i = 0; i < rows.Length; i++)
                {
                    IRow row = sheet.CreateRow(i + 1);
                    for (int j = 0; j < rows[i].Length; j++)
                    {
                        row.CreateCell(j).SetCellValue(rows[i][j]);
                    }
                }
                // Row 7 holds the phone and the card number as numeric cells rather than text.
                sheet.CreateRow(7).CreateCell(2).SetCellValue(13400134000d);
                sheet.GetRow(7).CreateCell(0).SetCellValue(13400134000d);
                using (FileStream stream = File.Create(path))
                {
                    workbook.Write(stream);
                }
                string msg;
                // The sheet passes the merchant check while merchant 1001 is current.
                Assert.True(npoi.VerificationMerid(path, out msg));
                List<double[]> progress = new List<double[]>();
                CacheData.ProgressMsgAction = (done, total) => progress.Add(new[] { done, total });
                TransitionModel shift = Store(new TransitionModel { TrId = Guid.NewGuid(), TranNo = Cache.TranNo });

                Assert.True(_bll.OpenImportFile(path, out msg));
                // Rows 1, 2 and 7 are imported: 3 rows. The bad phone, the "abc" balance, the
                // existing card and the repeat fail: 4 rows. Progress ends at 7 of 7.
                Assert.Equal(3, _bll.ImportTotal);
                Assert.Equal(4, _bll.FailTotal);
                Assert.Equal(new double[] { 7, 7 }, progress.Last());
                OpenCardRecordModel card = _bll.IsExitCardByPhone("13100131000", 1001);
                Assert.Equal(new object[] { "张三", "A01", 88.5, 10.0, new DateTime(1990, 2, 3) },
                    new object[] { card.Name, card.CardNum, card.CardBalance, card.TotalDonateMoney, card.Birthday });
                // The numeric card number is stored as the plain digits "13400134000".
                Assert.Equal("13400134000", _bll.IsExitCardByPhone("13400134000", 1001).CardNum);
                Assert.Single(Records("13100131000"));
                // The row with amounts gets one recharge record. The phone-only row gets none.
                Assert.Empty(Records("13200132000"));
                // A sheet import takes no cash: the handover's expected till cash stays as it was.
                Assert.Equal(0, new UserInfoBll().GetTransition(shift.TrId, 1001, 1).CounterCash);

                CacheData.MerchantID = "2002";
                // The same sheet fails the check once another merchant is current, and a message
                // is given.
                Assert.False(npoi.VerificationMerid(path, out msg));
                Assert.NotEmpty(msg);
                // A file that is not a workbook fails both the check and the import.
                File.WriteAllText(path, "not a workbook");
                Assert.False(npoi.VerificationMerid(path, out msg));
                Assert.False(_bll.OpenImportFile(path, out msg));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void RechargeRecordsOpenUnfilteredAndASearchStartsOnItsFirstPage()
        {
            DateTime day = new DateTime(2024, 1, 1);
            // 25 cards with phones ending 1000 to 1024, each with one recharge on a later day.
            for (int i = 0; i < 25; i++)
            {
                Store(new RechargeRecordModel { RecId = Guid.NewGuid(), OcrId = Card("1390000" + (1000 + i), 0, day).OcrId,
                    PhoneNum = "1390000" + (1000 + i), RechargeMoney = i, CreatedOn = day.AddDays(i) });
            }
            // The phone set before LoadData does not filter the first load, which counts all 25.
            ChongZhiJiLuVModel vm = new ChongZhiJiLuVModel { PhoneNumber = "13900001024" };
            ManualResetEventSlim loaded = new ManualResetEventSlim();
            // A change of PageDataCount marks the end of each off-thread load, which the event
            // waits for.
            vm.PagerVModel.PropertyChanged += (s, e) => { if (e.PropertyName == "PageDataCount") loaded.Set(); };
            vm.LoadData();
            Assert.True(loaded.Wait(5000));
            Assert.Equal(25, vm.PagerVModel.PageDataCount);

            loaded.Reset();
            // Moving to page 2 first makes the search's return to page 0 visible.
            vm.PagerVModel.PageIndex = 2;
            Assert.True(loaded.Wait(5000));
            loaded.Reset();
            // The prefix "1390000101" matches the phones ending 1010 to 1019: 10 records.
            vm.PhoneNumber = "1390000101";
            vm.SearchRechargeCommand.Execute(null);
            Assert.True(loaded.Wait(5000));
            Assert.Equal(0, vm.PagerVModel.PageIndex);
            Assert.Equal(10, vm.RechargeRecordModelList.Count);
        }

        [Fact]
        public void CardListFiltersByPhoneNewestFirst()
        {
            DateTime day = new DateTime(2024, 1, 1);
            for (int i = 0; i < 12; i++)
            {
                // 12 cards for merchant 1001 with the same phone prefix, each opened a day later
                // than the one before.
                Card("1380000" + (1000 + i), 0, day.AddDays(i));
            }
            Card("13900009999", 0, day);
            // This card matches the prefix but belongs to merchant 2002, so it is not counted.
            Card("13800001999", 0, day.AddDays(30), 2002);
            int total = 0;
            List<OpenCardRecordModel> page = _bll.GetCardListPager("1380000", 10, 1, ref total);
            Assert.Equal(12, total);
            // With newest first, page 1 of size 10 holds the two oldest cards: 1001, then 1000.
            Assert.Equal(new[] { "13800001001", "13800001000" }, page.Select(c => c.PhoneNum));
            Assert.Equal(10, _bll.GetCardListPager("", 10, 0, ref total).Count);
            // An empty filter counts all 13 cards of merchant 1001.
            Assert.Equal(13, total);
        }

        [Fact]
        public void MarginCustomerIsChosenFromAPageAndHandedToTheParent()
        {
            for (int i = 0; i < 12; i++)
            {
                // Names "ma" to "ml".
                Store(new MarginCustomerModel { Gid = Guid.NewGuid(), MarginName = "m" + (char)('a' + i) });
            }
            Parent parent = new Parent();
            int backs = 0;
            MarginCustVModel vm = new MarginCustVModel();
            // value1 is the parent, and value2 names the parent method that receives the chosen
            // customer.
            vm.LoadData(new Dictionary<string, object> { { "value1", parent }, { "value2", "Take" } }, new RelayCommand(o => backs++));
            Assert.Equal(12, vm.PagerVModel.PageDataCount);
            Assert.Equal("ma", vm.MarginCustModelList[0].MarginName);
            vm.PagerVModel.PageIndex = 1;
            // With 10 customers per page, page 1 holds the last two.
            Assert.Equal(new[] { "mk", "ml" }, vm.MarginCustModelList.Select(m => m.MarginName));
            vm.SelectedCommand.Execute(vm.MarginCustModelList[1]);
            vm.MarginCustCommand.Execute(null);
            // Confirming calls the back command once and passes the selected customer to
            // Parent.Take.
            Assert.Equal(1, backs);
            Assert.Equal("ml", parent.Chosen.MarginName);
        }

        /// <summary>
        /// A minimal parent whose Take method records the customer that MarginCustVModel hands
        /// back.
        /// </summary>
        private class Parent : BaseVModel
        {
            public MarginCustomerModel Chosen { get; private set; }

            public bool Take(MarginCustomerModel model)
            {
                Chosen = model;
                return true;
            }

            public override void LoadData()
            {
            }
        }
    }
}
