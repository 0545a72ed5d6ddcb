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

        /// <summary>
        /// The platform part of MemberImport: registers the card's member on the platform; message is the reason when not.
        /// </summary>
        private bool RegisterPlatformMember(OpenCardRecordModel card, TerminalType terminal, out string message)
        {
            Model.Api.TyResultModel result = Common.Util.ApiHelper.Post("AddMember", new
            {
                merId = Common.Cache.CacheData.MerID,
                terminal = (int)terminal,
                card.PhoneNum,
                card.CardNum,
                card.Name,
                card.Birthday,
                card.CardBalance,
                card.TotalDonateMoney
            });
            message = result == null ? "网络异常，请检查网络连接！" : result.msg;
            return result != null && result.code == "0";
        }
    }
}
