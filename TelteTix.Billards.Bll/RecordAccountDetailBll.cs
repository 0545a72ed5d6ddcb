using System;
using System.Collections.Generic;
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
            throw new NotImplementedException();
        }

        public bool AddRecord(RecordAccountDetailModel record)
        {
            throw new NotImplementedException();
        }

        public List<ExtendRecordAccountDetailModel> GetRecordAccountDetailList(int merId)
        {
            throw new NotImplementedException();
        }
    }
}
