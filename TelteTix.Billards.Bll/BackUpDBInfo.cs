using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LiteDB;
using TelteTix.Billards.Common.Util;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Backup of the local database file: once a day a copy in the "backup" folder beside it, named
    /// by date; the last KeepCount copies are kept.
    /// </summary>
    public class BackUpDBInfo
    {
        private const int KeepCount = 7;

        /// <summary>
        /// Makes today's backup on a pool thread unless it exists; never throws.
        /// </summary>
        public Task AsyncCheckBackUpData()
        {
            return Task.Run(() =>
            {
                try
                {
                    BackUpData();
                }
                catch (Exception ex)
                {
                    LogHelper.ErrorLog("BackUpDBInfo->AsyncCheckBackUpData", ex);
                }
            });
        }

        private static void BackUpData()
        {
            string source = DataStore.FilePath;
            string folder = Path.Combine(Path.GetDirectoryName(source), "backup");
            string name = Path.GetFileNameWithoutExtension(source);
            string extension = Path.GetExtension(source);
            string target = Path.Combine(folder, name + "_" + DateTime.Now.ToString("yyyyMMdd") + extension);
            if (File.Exists(target))
            {
                return;
            }
            Directory.CreateDirectory(folder);
            // The copy is made through LiteDB, document by document, so the open store is read
            // consistently; it is built in memory and written out whole, then renamed.
            MemoryStream copy = new MemoryStream();
            using (LiteDatabase backup = new LiteDatabase(copy))
            {
                foreach (string collection in DataStore.Db.GetCollectionNames().ToList())
                {
                    backup.GetCollection(collection).InsertBulk(DataStore.Db.GetCollection(collection).FindAll());
                }
                backup.Checkpoint();
            }
            string temp = target + ".tmp";
            File.WriteAllBytes(temp, copy.ToArray());
            File.Move(temp, target);
            foreach (string old in Directory.GetFiles(folder, name + "_*" + extension).OrderByDescending(f => f).Skip(KeepCount))
            {
                File.Delete(old);
            }
        }
    }
}
