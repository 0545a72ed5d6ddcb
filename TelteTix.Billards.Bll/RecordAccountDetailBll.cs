/*
 * Reads and writes staff credit entries and the entry types they refer to. Every access to entries
 * goes through Details, which first maps RadId as their key, because Gid on an entry holds the
 * owning user rather than the entry's own id. The list method loads the merchant's users and all
 * entry types into dictionaries and joins them to the entries in memory, so only entries of that
 * merchant's users are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiteDB;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Extend;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Staff credit entries (lend and repay).
    /// </summary>
    public class RecordAccountDetailBll
    {
        public List<RecordAccountModel> GetRecordAccountContentList(int merNumber)
        {
            // The merchant filter runs in the store; the ordering by RecordType runs in memory.
            return DataStore.Table<RecordAccountModel>().Find(r => r.MerNumber == merNumber).OrderBy(r => r.RecordType).ToList();
        }

        public bool AddRecord(RecordAccountDetailModel record)
        {
            // Details sets up the mapping first, and automatic ids are turned off, so RadId is
            // stored exactly as the caller set it.
            Details().Insert(record);
            return true;
        }

        /// <summary>
        /// The entries, keyed by RadId (their Gid is the user's).
        /// </summary>
        private static ILiteCollection<RecordAccountDetailModel> Details()
        {
            // This runs on every call, so the key mapping is in place before any use of the
            // collection.
            DataStore.Db.Mapper.Entity<RecordAccountDetailModel>().Id(r => r.RadId, false);
            return DataStore.Table<RecordAccountDetailModel>();
        }

        /// <summary>
        /// Every entry of the merchant's users with the user and type names, newest first.
        /// </summary>
        public List<ExtendRecordAccountDetailModel> GetRecordAccountDetailList(int merId)
        {
            Dictionary<Guid, UserInfoModel> users = DataStore.Table<UserInfoModel>().Find(u => u.MerId == merId).ToDictionary(u => u.Gid);
            Dictionary<Guid, RecordAccountModel> types = DataStore.Table<RecordAccountModel>().FindAll().ToDictionary(r => r.ReaId);
            // An entry whose Gid is not one of this merchant's users is dropped. An entry whose
            // ReaId matches no type gets a null RecordContent.
            return Details().FindAll().Where(d => users.ContainsKey(d.Gid)).OrderByDescending(d => d.CreatedOn)
                .Select(d => new ExtendRecordAccountDetailModel
                {
                    RadId = d.RadId,
                    Gid = d.Gid,
                    ReaId = d.ReaId,
                    Amount = d.Amount,
                    OweCash = d.OweCash,
                    TranNo = d.TranNo,
                    CreatedBy = d.CreatedBy,
                    CreatedOn = d.CreatedOn,
                    UserName = users[d.Gid].UserName,
                    RecordContent = types.ContainsKey(d.ReaId) ? types[d.ReaId].RecordContent : null
                }).ToList();
        }
    }
}
