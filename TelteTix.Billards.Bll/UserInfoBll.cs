using System;
using System.Collections.Generic;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Api;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Users (cashiers) and their shifts.
    /// </summary>
    public class UserInfoBll
    {
        public UserInfoModel GetUserModel(string userName, string password, int merId)
        {
            throw new NotImplementedException();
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

        /// <summary>
        /// Asks the platform to reset the user's password and send it to the phone; never null (code "-1" offline).
        /// </summary>
        public TyResultModel GetUserPassword(int merId, string userName, string phone)
        {
            TyResultModel result = Common.Util.ApiHelper.Post("GetUserPassword", new { merId, userName, phone });
            return result ?? new TyResultModel { code = "-1", msg = "无法连接云平台" };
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
