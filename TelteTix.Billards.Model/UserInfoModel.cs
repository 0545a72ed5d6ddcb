/*
 * User record that also carries three decimal totals: BorrowAmount, OweCashAmount and
 * RepaymentAmount. Nothing here derives one total from the others. Only IsUserSelected goes
 * through SetProperty with a backing field.
 */
using System;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 用户（收银员），含记账金额
    /// </summary>
    public class UserInfoModel : ModelBase
    {
        private bool _isUserSelected;

        public Guid Gid { get; set; }
        public int UsId { get; set; }
        public int? MerId { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public int? Type { get; set; }
        public decimal BorrowAmount { get; set; }
        public decimal OweCashAmount { get; set; }
        public decimal RepaymentAmount { get; set; }
        public int ShowPageIndex { get; set; }
        public bool IsUserSelected { get { return _isUserSelected; } set { SetProperty(ref _isUserSelected, value); } }
    }
}
