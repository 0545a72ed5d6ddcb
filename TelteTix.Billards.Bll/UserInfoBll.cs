using System;
using System.Collections.Generic;
using System.Linq;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Api;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Users (cashiers) and their shifts.
    /// </summary>
    public class UserInfoBll
    {
        /// <summary>
        /// The user of the merchant with that name and password hash, or null.
        /// </summary>
        public UserInfoModel GetUserModel(string userName, string password, int merId)
        {
            return DataStore.Table<UserInfoModel>().FindOne(u => u.UserName == userName && u.Password == password && u.MerId == merId);
        }

        public UserInfoModel GetUserModel(Guid gid)
        {
            return DataStore.Table<UserInfoModel>().FindById(gid);
        }

        public List<UserInfoModel> GetUserListMerId(int merId)
        {
            return DataStore.Table<UserInfoModel>().Find(u => u.MerId == merId).OrderBy(u => u.UsId).ToList();
        }

        /// <summary>
        /// Saves the borrowed, owed and repaid amounts of the user.
        /// </summary>
        public bool UpdateRecordAccountInfo(UserInfoModel user)
        {
            var users = DataStore.Table<UserInfoModel>();
            UserInfoModel stored = users.FindById(user.Gid);
            if (stored == null)
            {
                return false;
            }
            stored.BorrowAmount = user.BorrowAmount;
            stored.OweCashAmount = user.OweCashAmount;
            stored.RepaymentAmount = user.RepaymentAmount;
            return users.Update(stored);
        }

        /// <summary>
        /// Asks the platform to reset the user's password and send it to the phone; never null (code "-1" offline).
        /// </summary>
        public TyResultModel GetUserPassword(int merId, string userName, string phone)
        {
            TyResultModel result = Common.Util.ApiHelper.Post("GetUserPassword", new { merId, userName, phone });
            return result ?? new TyResultModel { code = "-1", msg = "无法连接云平台" };
        }

        /// <summary>
        /// Stores the new password hash of the user with that name.
        /// </summary>
        public bool RegistPassword(string password, string userName)
        {
            var users = DataStore.Table<UserInfoModel>();
            UserInfoModel user = users.FindOne(u => u.UserName == userName);
            if (user == null)
            {
                return false;
            }
            user.Password = password;
            return users.Update(user);
        }

        /// <summary>
        /// The shift handed over last, or null.
        /// </summary>
        public TransitionModel GetFinishedTrans(int merId)
        {
            return DataStore.Table<TransitionModel>().Find(t => t.MerId == merId && t.Time != null)
                .OrderByDescending(t => t.Time).FirstOrDefault();
        }

        /// <summary>
        /// The shift opened last that is not handed over yet, or null.
        /// </summary>
        public TransitionModel GetUnFinishedTrans(int merId)
        {
            return DataStore.Table<TransitionModel>().Find(t => t.MerId == merId && t.OnTime != null && t.Time == null)
                .OrderByDescending(t => t.OnTime).FirstOrDefault();
        }

        /// <summary>
        /// The shift with CounterCash, the cash the till should hold: its opening balance plus its
        /// recharges and the cash of its paid orders (paid less change and the card, scan or credit
        /// part; printed-QR orders are paid online).
        /// </summary>
        public TransitionModel GetTransition(Guid trId, int merId, int usId)
        {
            TransitionModel transition = DataStore.Table<TransitionModel>().FindById(trId)
                ?? new TransitionModel { TrId = trId, MerId = merId, FromUserId = usId };
            int? tranNo = transition.TranNo;
            double cash = DataStore.Table<OrdersModel>().Find(o => o.TranNo == tranNo && (o.Status == 1 || o.Status == 4) && o.PayType != 9)
                .Sum(o => Math.Max(0, (o.PaidAmounts ?? 0) - (o.Change ?? 0) - (o.RecCardMoney ?? 0) - (o.Margin ?? 0)));
            cash += DataStore.Table<RechargeRecordModel>().Find(r => r.TranNo == tranNo).Sum(r => r.RechargeMoney ?? 0);
            transition.CounterCash = Math.Round((transition.Balances ?? 0) + cash, 2);
            return transition;
        }

        public List<TransitionModel> GetTransitionList(int merId)
        {
            return DataStore.Table<TransitionModel>().Find(t => t.MerId == merId).OrderByDescending(t => t.OnTime).ToList();
        }

        /// <summary>
        /// Stores a new shift (a new id when TrId is empty) and returns its id; Guid.Empty on failure.
        /// </summary>
        public Guid AddTransition(TransitionModel transition)
        {
            try
            {
                if (transition.TrId == Guid.Empty)
                {
                    transition.TrId = Guid.NewGuid();
                }
                DataStore.Table<TransitionModel>().Insert(transition);
                return transition.TrId;
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("UserInfoBll->AddTransition", ex);
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Saves the shift as given, closing fields included.
        /// </summary>
        public bool UpdateTransition(TransitionModel transition)
        {
            return DataStore.Table<TransitionModel>().Update(transition);
        }
    }
}
