/*
 * Extends an account-detail record with a list position, a user name and record text.
 */
namespace TelteTix.Billards.Model.Extend
{
    /// <summary>
    /// 记账明细列表行
    /// </summary>
    public class ExtendRecordAccountDetailModel : RecordAccountDetailModel
    {
        public int ShowPageIndex { get; set; }
        public string UserName { get; set; }
        public string RecordContent { get; set; }
    }
}
