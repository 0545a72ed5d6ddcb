using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LiteDB;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// The local data store: one LiteDB file at the DbPath setting, a collection per model type, keyed by
    /// the model's Gid, else by its first Guid or int property whose name ends in "Id".
    /// </summary>
    public static class DataStore
    {
        private static readonly object _lock = new object();
        private static LiteDatabase _db;

        public static string FilePath
        {
            get { return Path.IsPathRooted(CacheData.DbPath) ? CacheData.DbPath : AppDomain.CurrentDomain.BaseDirectory + CacheData.DbPath; }
        }

        public static LiteDatabase Db
        {
            get
            {
                lock (_lock)
                {
                    if (_db == null)
                    {
                        KeyMapper mapper = new KeyMapper();
                        // LiteDB maps a type on its first use, which is not safe across threads: map every model now.
                        foreach (Type type in typeof(OrdersModel).Assembly.GetTypes()
                            .Where(t => t.IsClass && t.IsPublic && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
                        {
                            mapper.ToDocument(type, Activator.CreateInstance(type));
                        }
                        _db = new LiteDatabase(new ConnectionString { Filename = FilePath, Connection = ConnectionType.Direct }, mapper);
                        // No checkpoint while open (the log is written into the file when it is opened or closed):
                        // under Mono a checkpoint while open leaves the engine reading stale pages.
                        _db.CheckpointSize = 0;
                    }
                    return _db;
                }
            }
        }

        public static ILiteCollection<T> Table<T>()
        {
            return Db.GetCollection<T>(typeof(T).Name);
        }

        /// <summary>
        /// Runs a change of the store as one transaction: all of it is kept when it returns true, none otherwise
        /// (an exception is logged under where).
        /// </summary>
        public static bool InTransaction(string where, Func<bool> change)
        {
            LiteDatabase db = Db;
            db.BeginTrans();
            try
            {
                if (change())
                {
                    db.Commit();
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(where, ex);
            }
            db.Rollback();
            return false;
        }

        /// <summary>
        /// Closes the file; the next use opens the file the DbPath setting names then.
        /// </summary>
        public static void Close()
        {
            lock (_lock)
            {
                if (_db != null)
                {
                    _db.Dispose();
                    _db = null;
                }
            }
        }

        private class KeyMapper : BsonMapper
        {
            protected override MemberInfo GetIdMember(IEnumerable<MemberInfo> members)
            {
                List<MemberInfo> list = members.ToList();
                return list.FirstOrDefault(m => m.Name == "Gid")
                    ?? base.GetIdMember(list)
                    ?? list.FirstOrDefault(m => m.Name.EndsWith("Id") && m is PropertyInfo
                        && (((PropertyInfo)m).PropertyType == typeof(Guid) || ((PropertyInfo)m).PropertyType == typeof(int)));
            }
        }
    }
}
