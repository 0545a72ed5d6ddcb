/*
 * Identifies the user behind a log entry by id and name.
 */
namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 日志消息
    /// </summary>
    public class LogMessage
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
    }
}
