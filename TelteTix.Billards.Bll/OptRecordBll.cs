/*
 * Two-way sync between the local LiteDB store and the cloud platform. Download fetches the
 * platform's rows changed since the time kept in the "download" SyncLogModel entry, upserts them,
 * then raises the Cache refresh flags and RefreshMessAction for the kinds touched. Upload sends
 * every record of UploadTypes whose content digest differs from its SyncLogModel entry, one
 * collection per post. Both share SyncLogModel and report through MessageAction, and each is
 * guarded by its own static lock so that overlapping calls return 0 rather than wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LiteDB;
using Newtonsoft.Json.Linq;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Api;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Upload of local records to the cloud platform and download of its changes.
    /// </summary>
    public class OptRecordBll
    {
        /// <summary>
        /// Static, so the guard spans every instance and thread; only Monitor.TryEnter takes it, so
        /// a second sync is skipped rather than queued.
        /// </summary>
        public static readonly object AsyncUploadLock = new object();

        public static readonly object AsyncDownloadLock = new object();

        /// <summary>
        /// Called with success, the message shown and the caller's isShow flag.
        /// </summary>
        public static Action<bool, string, bool> MessageAction { get; set; }

        /// <summary>
        /// Called once for each kind from 1 to 4 that a download touched.
        /// </summary>
        public Action<int> RefreshMessAction { get; set; }

        /// <summary>
        /// Downloaded collections and the kind each one refreshes (1 tables, 2 users, 3 settings, 4 goods, 0 none).
        /// </summary>
        private static readonly Dictionary<Type, int> DownloadTypes = new Dictionary<Type, int>
        {
            { typeof(BallTablesModel), 1 }, { typeof(BallTypeModel), 1 }, { typeof(UserInfoModel), 2 },
            { typeof(SysSettingModel), 3 }, { typeof(GoodsModel), 4 }, { typeof(ProductTypeModel), 4 },
            { typeof(MerchantModel), 0 }, { typeof(BaseDiscountModel), 0 }, { typeof(RechargeSettingModel), 0 },
            { typeof(ComboModel), 0 }, { typeof(BillardMastModel), 0 }, { typeof(BilliardsBabyModel), 0 }
        };

        /// <summary>
        /// Writes the platform's changes since the last download into the store and refreshes the caches; the count.
        /// </summary>
        public int AsyncGetUnSyncDataList(bool isShow = false)
        {
            // The early return is outside the try, so the finally exits the monitor only when it
            // was entered.
            if (!Monitor.TryEnter(AsyncDownloadLock))
            {
                return 0;
            }
            try
            {
                ILiteCollection<SyncLogModel> log = DataStore.Table<SyncLogModel>();
                // On a first download the new entry's Value is unset, and that is sent as
                // lastTime.
                SyncLogModel last = log.FindById("download") ?? new SyncLogModel { Id = "download" };
                TyResultModel result = ApiHelper.Post("AsyncGetUnSyncDataList", new { merId = CacheData.MerID, lastTime = last.Value });
                // A null result, a non-"0" code or data that is not a JSON object all count as
                // nothing to sync.
                JObject data = result != null && result.code == "0" ? result.data as JObject : null;
                if (data == null)
                {
                    MessageAction?.Invoke(false, "同步0条数据", isShow);
                    return 0;
                }
                int count = 0;
                HashSet<int> kinds = new HashSet<int>();
                foreach (JProperty table in (data["tables"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                {
                    // Tables are matched by class name, so a name the platform sends that is not
                    // in DownloadTypes is skipped.
                    Type type = DownloadTypes.Keys.FirstOrDefault(t => t.Name == table.Name);
                    if (type == null)
                    {
                        continue;
                    }
                    ILiteCollection<BsonDocument> collection = DataStore.Db.GetCollection(type.Name);
                    foreach (JToken row in table.Value)
                    {
                        // Each row goes through the model type before it becomes a BsonDocument,
                        // so it is stored in the mapped form the typed Table<T> reads use.
                        collection.Upsert(DataStore.Db.Mapper.ToDocument(type, row.ToObject(type)));
                        count++;
                    }
                    kinds.Add(DownloadTypes[type]);
                }
                // Saved even when "tables" is missing, so the next download asks only for changes
                // after this time.
                last.Value = (string)data["time"];
                log.Upsert(last);
                // The flags are only set here, never cleared, so a pending refresh survives a
                // later download that touches nothing.
                Cache.IsRefreshBallTables |= kinds.Contains(1);
                Cache.IsRefreshUserInfo |= kinds.Contains(2);
                Cache.IsRefreshSetting |= kinds.Contains(3);
                Cache.IsRefreshGoods |= kinds.Contains(4);
                foreach (int kind in kinds.Where(k => k > 0))
                {
                    // One failing refresh is logged without stopping the other kinds or the
                    // reported count.
                    try
                    {
                        RefreshMessAction?.Invoke(kind);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.ErrorLog("OptRecordBll.RefreshMessAction", ex);
                    }
                }
                MessageAction?.Invoke(true, "同步" + count + "条数据", isShow);
                return count;
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("OptRecordBll.AsyncGetUnSyncDataList", ex);
                return 0;
            }
            finally
            {
                Monitor.Exit(AsyncDownloadLock);
            }
        }

        /// <summary>
        /// Collections of records made here that go up to the platform.
        /// </summary>
        private static readonly Type[] UploadTypes =
        {
            typeof(OrdersModel), typeof(BuyModel), typeof(SwitchRecordModel), typeof(WaveClockModel), typeof(SparringRecordModel),
            typeof(BentoModel), typeof(RefundGoodsRecordModel), typeof(OpenCardRecordModel), typeof(RechargeRecordModel),
            typeof(RecordAccountModel), typeof(RecordAccountDetailModel), typeof(TransitionModel), typeof(MarginCustomerModel),
            typeof(NotifiesModel)
        };

        /// <summary>
        /// Uploads the records not yet synced: a record is synced while the SyncLogModel entry of its key holds the
        /// digest of its present content, so a changed record goes up again. The count uploaded.
        /// </summary>
        public int AsyncUploadLocalList(bool isShow)
        {
            if (!Monitor.TryEnter(AsyncUploadLock))
            {
                return 0;
            }
            int count = 0;
            try
            {
                bool isOk = true;
                ILiteCollection<SyncLogModel> log = DataStore.Table<SyncLogModel>();
                foreach (Type type in UploadTypes)
                {
                    List<string> rows = new List<string>();
                    List<SyncLogModel> marks = new List<SyncLogModel>();
                    foreach (BsonDocument doc in DataStore.Db.GetCollection(type.Name).FindAll())
                    {
                        string json = JsonSerializer.Serialize(doc);
                        // The key is the type name and _id (for an order, "OrdersModel:" plus its
                        // id, the entry OrderBll.ClearOldOrders checks), and the value is the MD5
                        // of the serialized document, so any edit changes it.
                        SyncLogModel mark = new SyncLogModel { Id = type.Name + ":" + doc["_id"].RawValue, Value = Md5Manger.Md5Encrypt(json, Md5EncryptType.Normal) };
                        SyncLogModel old = log.FindById(mark.Id);
                        if (old == null || old.Value != mark.Value)
                        {
                            rows.Add(json);
                            marks.Add(mark);
                        }
                    }
                    if (rows.Count == 0)
                    {
                        continue;
                    }
                    TyResultModel result = ApiHelper.Post("AsyncUploadLocalList", new { merId = CacheData.MerID, table = type.Name, rows });
                    // The first failed post stops the run: later collections wait for the next
                    // call, and this one's marks stay unsaved, so its rows go up again.
                    if (result == null || result.code != "0")
                    {
                        isOk = false;
                        break;
                    }
                    // Marks are written only after the platform accepts the post.
                    log.Upsert(marks);
                    count += rows.Count;
                }
                MessageAction?.Invoke(isOk, "同步" + count + "条数据", isShow);
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("OptRecordBll.AsyncUploadLocalList", ex);
            }
            finally
            {
                Monitor.Exit(AsyncUploadLock);
            }
            // On an exception this returns the rows of the collections already accepted, and
            // MessageAction is not called.
            return count;
        }
    }
}
