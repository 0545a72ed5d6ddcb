using System;
using System.Collections.Generic;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Member cards: look-up, opening, recharge and import.
    /// </summary>
    public class OpenCardRecordBll
    {
        public int ImportTotal { get; private set; }

        public int FailTotal { get; private set; }

        public OpenCardRecordModel IsExitCardByPhone(string phone, int merId)
        {
            throw new NotImplementedException();
        }

        public int ValidateMobilenumber(ref OpenCardRecordModel card, string mobile, int merId, int couponsNeeded)
        {
            throw new NotImplementedException();
        }

        public List<OpenCardRecordModel> GetCardListPager(string phone, int pageSize, int pageIndex, ref int total)
        {
            throw new NotImplementedException();
        }

        public bool Add(OpenCardRecordModel card, RechargeRecordModel record)
        {
            throw new NotImplementedException();
        }

        public bool AddRechargeRecord(RechargeRecordModel record, OpenCardRecordModel card)
        {
            throw new NotImplementedException();
        }

        public bool MemberImport(List<OpenCardRecordModel> cards, TerminalType terminal, out string message)
        {
            throw new NotImplementedException();
        }

        public bool OpenImportFile(string path, out string message)
        {
            throw new NotImplementedException();
        }
    }
}
