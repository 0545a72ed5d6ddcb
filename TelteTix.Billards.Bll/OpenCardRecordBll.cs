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

        /// <summary>
        /// Looks up the member card of this phone for paying: 0 found (card filled in), 1 no answer from the
        /// platform, 2 coupon balance not given, 3 fewer coupons than couponsNeeded, 4 no card for this phone.
        /// The platform is asked only when coupons are needed; on failure card is left as it was.
        /// </summary>
        public int ValidateMobilenumber(ref OpenCardRecordModel card, string mobile, int merId, int couponsNeeded)
        {
            OpenCardRecordModel found = DataStore.Table<OpenCardRecordModel>().FindOne(c => c.PhoneNum == mobile && c.MerId == merId);
            if (found == null)
            {
                return 4;
            }
            if (couponsNeeded > 0)
            {
                TelteTix.Billards.Model.Api.TyResultModel result = TelteTix.Billards.Common.Util.ApiHelper.Post("GetTshTeBi", new { CardNum = found.CardNum, MerchantID = merId });
                if (result == null)
                {
                    return 1;
                }
                int coupons;
                if (result.code != "0" || result.data == null || !int.TryParse(result.data.ToString(), out coupons))
                {
                    return 2;
                }
                if (coupons < couponsNeeded)
                {
                    return 3;
                }
            }
            card = found;
            return 0;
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
