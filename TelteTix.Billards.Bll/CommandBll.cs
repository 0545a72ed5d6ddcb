using System;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Api;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Heartbeat, licence check and the command loop of the cloud platform, with the hooks the
    /// table board registers for commands from the app.
    /// </summary>
    public class CommandBll
    {
        public static ManualResetEvent EventHeartbeat { get; set; } = new ManualResetEvent(false);

        public static Func<Guid, string, long, Guid> OpenTableFunc { get; set; }

        public static Func<Guid, Guid, TerminalType, string, int> CloseTableFunc { get; set; }

        public static Action<BallTablesModel> RefreshTableAction { get; set; }

        public static ExtendOrdersModel SaveOrExtendModel { get; set; }

        public static bool IsCompletedPay { get; set; }

        /// <summary>
        /// True when the platform answers the heartbeat, false when it does not; sets EventHeartbeat.
        /// </summary>
        public static bool? Heartbeat()
        {
            TyResultModel result = ApiHelper.Post("Heartbeat", new { merId = CacheData.MerID, terminal = (int)TerminalType.PC });
            EventHeartbeat?.Set();
            return result != null && result.code == "0";
        }

        /// <summary>
        /// Whether the order with this pay number has reached the platform (data {"IsSynch": bool}); null when offline.
        /// </summary>
        public static TyResultModel GetPayNumSyncStatus(string payNumber)
        {
            TyResultModel result = ApiHelper.Post("GetPayNumSyncStatus", new { merId = CacheData.MerID, payNumber });
            return result != null && result.code == "0" && result.data != null ? result : null;
        }

        public bool VerificationMerInfo(string hardwareMd5, ref string tips)
        {
            TyResultModel result = ApiHelper.Post("VerificationMerInfo", new { merId = CacheData.MerID, hardwareInfo = hardwareMd5 });
            if (result != null && result.code == "0")
            {
                return true;
            }
            tips = result == null ? "无法连接云平台，授权验证失败！" : string.IsNullOrEmpty(result.msg) ? "授权验证未通过！" : result.msg;
            return false;
        }

        private static readonly object _processLock = new object();

        /// <summary>
        /// Fetches the platform's pending commands (1 open, 2 close, 3 refresh a table), runs them and reports each result.
        /// </summary>
        public void GetProcessCenterData()
        {
            if (!Monitor.TryEnter(_processLock))
            {
                return;
            }
            try
            {
                TyResultModel result = ApiHelper.Post("GetProcessCenterData", new { merId = CacheData.MerID });
                JArray commands = result != null && result.code == "0" ? result.data as JArray : null;
                if (commands == null)
                {
                    return;
                }
                foreach (JToken command in commands)
                {
                    ApiHelper.Post("SaveProcessResult", new { merId = CacheData.MerID, id = (string)command["id"], result = RunCommand(command) });
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("CommandBll.GetProcessCenterData", ex);
            }
            finally
            {
                Monitor.Exit(_processLock);
            }
        }

        private static int RunCommand(JToken command)
        {
            Guid btId = (Guid)command["btId"];
            switch ((int)command["type"])
            {
                case 1:
                    return OpenTableFunc != null && OpenTableFunc(btId, (string)command["mobile"], (long?)command["userId"] ?? 0) != Guid.Empty ? 1 : 0;
                case 2:
                    return CloseTableFunc == null ? 0 : CloseTableFunc((Guid?)command["orId"] ?? Guid.Empty, btId, TerminalType.Yd, (string)command["phone"]);
                case 3:
                    Cache.IsRefreshBallTables = true;
                    BallTablesModel table = Cache.BallTablesList.FirstOrDefault(t => t.Gid == btId);
                    if (table == null || RefreshTableAction == null)
                    {
                        return 0;
                    }
                    RefreshTableAction(table);
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Pushes the closed order of an app-opened table to the platform; the order, or null when not pushed.
        /// </summary>
        public ExtendOrdersModel SaveOrdersResult(Guid btId, Guid orId)
        {
            OrdersModel order = DataStore.Table<OrdersModel>().FindById(orId);
            if (order == null)
            {
                return null;
            }
            ExtendOrdersModel result = JsonHelper.JsonDe<ExtendOrdersModel>(JsonHelper.JsonSe(order));
            TyResultModel answer = ApiHelper.Post("SaveOrdersResult", new { merId = CacheData.MerID, btId, order = result });
            return answer != null && answer.code == "0" ? result : null;
        }

        /// <summary>
        /// Writes a notice for the table (shown in the notice list and spoken until it is handled).
        /// </summary>
        public bool AddNotify(Guid merGid, Guid btId, string userName, string content, NotifyType type)
        {
            DateTime now = CacheData.StampToDateTime();
            DataStore.Table<NotifiesModel>().Insert(new NotifiesModel
            {
                Gid = Guid.NewGuid(),
                BtId = btId,
                MerId = CacheData.MerID,
                TypeId = (int)type,
                NotifyStatus = 0,
                NotifyTime = now,
                NotiContent = content,
                CreatedBy = userName,
                CreatedOn = now,
                ModifiedBy = userName,
                ModifiedOn = now
            });
            Cache.IsRefreshNotifies = true;
            return true;
        }
    }
}
