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

        public bool RegistPassword(string password, string userName)
        {
            throw new NotImplementedException();
        }

        public TransitionModel GetFinishedTrans(int merId)
        {
            throw new NotImplementedException();
        }

        public TransitionModel GetUnFinishedTrans(int merId)
        {
            throw new NotImplementedException();
        }

        public TransitionModel GetTransition(Guid trId, int merId, int usId)
        {
            throw new NotImplementedException();
        }

        public List<TransitionModel> GetTransitionList(int merId)
        {
            throw new NotImplementedException();
        }

        public Guid AddTransition(TransitionModel transition)
        {
            throw new NotImplementedException();
        }

        public bool UpdateTransition(TransitionModel transition)
        {
            throw new NotImplementedException();
        }
    }
}
