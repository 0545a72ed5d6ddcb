/*
 * Joins message pieces into one string with single spaces; the first piece has no leading space,
 * so "a" then "b" gives "a b".
 */
namespace TelteTix.Billards.Common.Util
{
    /// <summary>
    /// 操作日志的说明文字，逐条追加
    /// </summary>
    public class MessageInfo
    {
        public string theMessageInfo { get; private set; } = string.Empty;

        public void MakeMessageInfo(string message)
        {
            theMessageInfo = theMessageInfo.Length == 0 ? message : theMessageInfo + " " + message;
        }
    }
}
