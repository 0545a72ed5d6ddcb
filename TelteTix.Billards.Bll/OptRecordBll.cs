using System;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Upload of local records to the cloud platform and download of its changes.
    /// </summary>
    public class OptRecordBll
    {
        public static readonly object AsyncUploadLock = new object();

        public static readonly object AsyncDownloadLock = new object();

        public static Action<bool, string, bool> MessageAction { get; set; }

        public Action<int> RefreshMessAction { get; set; }

        public int AsyncGetUnSyncDataList(bool isShow = false)
        {
            throw new NotImplementedException();
        }

        public int AsyncUploadLocalList(bool isShow)
        {
            throw new NotImplementedException();
        }
    }
}
