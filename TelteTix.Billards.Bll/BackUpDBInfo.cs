using System;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Backup of the local database file.
    /// </summary>
    public class BackUpDBInfo
    {
        public void AsyncCheckBackUpData()
        {
            throw new NotImplementedException();
        }
    }
}
