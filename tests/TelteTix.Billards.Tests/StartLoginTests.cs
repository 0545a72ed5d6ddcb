using System;
using System.IO;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model;
using TelteTix.Billards.PC.ViewModels;
using Xunit;

namespace TelteTix.Billards.Tests
{
    /// <summary>
    /// The start's licence condition and the login with its shift. Login() itself opens the main window, so
    /// the tests stop at GetLoginUser, which does the user lookup and opens or reuses the shift.
    /// </summary>
    public class StartLoginTests : StoreTest
    {
        public StartLoginTests()
        {
            // Under Mono the test domain's BaseDirectory has no trailing separator, so the login window's
            // BaseDirectory + "UpdateConfig.xml" names a file beside the output folder: the shipped one is put there.
            string path = AppDomain.CurrentDomain.BaseDirectory + "UpdateConfig.xml";
            if (!File.Exists(path))
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateConfig.xml"), path);
            }
        }

        private static void StoreMerchantAndCashier()
        {
            Store(new MerchantModel { Gid = Guid.NewGuid(), MerId = 7, MerchantsName = "星光球城", HardwareInfo = Cache.HardWareMd5 });
            Store(new UserInfoModel { Gid = Guid.NewGuid(), UsId = 1, MerId = 7, UserName = "cashier", Password = Md5Manger.Md5Encrypt("123456", Md5EncryptType.Normal) });
        }

        private static UserInfoModel Login(string userName, string password)
        {
            return new LoginVModel { UserName = userName, PassWord = password }.GetLoginUser();
        }

        [Fact]
        public void WithAnEmptyStoreTheLicenceCheckFindsNoMerchant()
        {
            // App.CheckRegister starts the registration tool and exits when Cache.Merchant is null.
            Assert.Null(Cache.Merchant);
            Assert.Null(Cache.GetObnoToUserM());
            Assert.Null(MerchantBll.MerModel);
        }

        [Fact]
        public void LoginOpensAShiftAndTheNextLoginReusesIt()
        {
            StoreMerchantAndCashier();
            var vm = new LoginVModel { UserName = "cashier", PassWord = "123456" };
            Assert.Equal("星光球城", vm.CompanyName);
            Assert.NotNull(vm.GetLoginUser());
            Guid shift = Cache.TransitionId;
            Assert.NotEqual(Guid.Empty, shift);
            Assert.Equal("cashier", CacheData.UserInfo.UserName);
            Assert.Equal(1, Cache.TranNo);

            Cache.TransitionId = Guid.Empty;
            Assert.NotNull(Login("cashier", "123456"));
            Assert.Equal(shift, Cache.TransitionId);
            Assert.Equal(1, DataStore.Table<TransitionModel>().Count());
        }

        [Fact]
        public void AfterAHandoverTheNextLoginOpensTheNextShiftWithTheCashLeft()
        {
            StoreMerchantAndCashier();
            DateTime now = DateTime.Now;
            Store(new TransitionModel { TrId = Guid.NewGuid(), MerId = 7, TranNo = 4, OnTime = now.AddHours(-8), Time = now.AddHours(-1), PaidBalances = 50 });
            Store(new TransitionModel { TrId = Guid.NewGuid(), MerId = 7, TranNo = 3, OnTime = now.AddHours(-9) });

            Assert.NotNull(Login("cashier", "123456"));
            TransitionModel shift = DataStore.Table<TransitionModel>().FindById(Cache.TransitionId);
            Assert.Equal(5, shift.TranNo);
            Assert.Equal(50.0, shift.Balances);
            Assert.Null(shift.Time);
        }

        [Theory]
        [InlineData("cashier", "654321")]
        [InlineData("cashier", "")]
        [InlineData("", "123456")]
        public void AWrongPasswordOrAnEmptyFieldIsRefused(string userName, string password)
        {
            StoreMerchantAndCashier();
            Assert.Null(Login(userName, password));
            Assert.Equal(0, DataStore.Table<TransitionModel>().Count());
        }
    }
}
