using System;
using System.IO;
using System.Linq;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common.Cache;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelteTix.Billards.Tests
{
    /// <summary>
    /// Base of the tests that use the data store: each test gets a new, empty store file and fresh caches.
    /// </summary>
    public abstract class StoreTest : IDisposable
    {
        protected StoreTest()
        {
            // The path first: a pool thread of an earlier test that opens the store after Close opens this one.
            CacheData.DbPath = Path.Combine(Path.GetTempPath(), "billiard-test-" + Guid.NewGuid().ToString("N") + ".db");
            DataStore.Close();
            Cache.IsRefreshBallTables = Cache.IsRefreshGoods = Cache.IsRefreshNotifies = true;
            Cache.IsRefreshSetting = Cache.IsRefreshUserInfo = Cache._IsRefreshAuth = true;
        }

        protected static T Store<T>(T model)
        {
            DataStore.Table<T>().Upsert(model);
            return model;
        }

        /// <summary>
        /// The one slip that print sends to the receipt printer, in a print folder of its own.
        /// </summary>
        protected static string PrintedSlip(Action print)
        {
            string folder = CacheData.PrintFolder;
            CacheData.PrintFolder = Path.Combine(Path.GetTempPath(), "slips-" + Guid.NewGuid().ToString("N"));
            try
            {
                print();
                return File.ReadAllText(Directory.GetFiles(CacheData.PrintFolder).Single());
            }
            finally
            {
                Directory.Delete(CacheData.PrintFolder, true);
                CacheData.PrintFolder = folder;
            }
        }

        public void Dispose()
        {
            DataStore.Close();
            File.Delete(CacheData.DbPath);
            File.Delete(Path.ChangeExtension(CacheData.DbPath, null) + "-log.db");
        }
    }
}
