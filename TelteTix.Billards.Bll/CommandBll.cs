using System;
using System.Threading;
using TelteTix.Billards.Common.Cache;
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

        public static bool? Heartbeat()
        {
            throw new NotImplementedException();
        }

        public static TyResultModel GetPayNumSyncStatus(string payNumber)
        {
            throw new NotImplementedException();
        }

        public bool VerificationMerInfo(string hardwareMd5, ref string tips)
        {
            throw new NotImplementedException();
        }

        public void GetProcessCenterData()
        {
            throw new NotImplementedException();
        }

        public ExtendOrdersModel SaveOrdersResult(Guid btId, Guid orId)
        {
            throw new NotImplementedException();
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
