/*
 * Plain container for one interface log entry; Entity, JsonParams and ResInfo are typed object, so
 * they accept any value unchecked, and a reader must handle whatever shape was stored.
 */
namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 界面操作日志
    /// </summary>
    public class UILogModel
    {
        public object Entity { get; set; }
        public string ClassName { get; set; }
        public string MethodName { get; set; }
        public string MethodFuction { get; set; }
        public object JsonParams { get; set; }
        public object ResInfo { get; set; }
        public string UserID { get; set; }
        public string UserName { get; set; }
        public string Message { get; set; }
    }
}
