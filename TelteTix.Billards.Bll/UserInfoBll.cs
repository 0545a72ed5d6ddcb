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
            throw new NotImplementedException();
        }

        public List<UserInfoModel> GetUserListMerId(int merId)
        {
            throw new NotImplementedException();
        }

        public bool UpdateRecordAccountInfo(UserInfoModel user)
        {
            throw new NotImplementedException();
        }

        public TyResultModel GetUserPassword(int merId, string userName, string phone)
        {
            throw new NotImplementedException();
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

        public TransitionModel GetTransition(Guid trId, int merId, int usId)
        {
            throw new NotImplementedException();
        }

        public List<TransitionModel> GetTransitionList(int merId)
        {
            throw new NotImplementedException();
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

        public bool UpdateTransition(TransitionModel transition)
        {
            throw new NotImplementedException();
        }
    }
}
