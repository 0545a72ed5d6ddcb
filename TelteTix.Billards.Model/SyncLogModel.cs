namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 云平台同步记录：Id 为 "集合名:主键" 时 Value 是已上传内容的摘要；Id 为 "download" 时 Value 是上次下载的时间
    /// </summary>
    public class SyncLogModel
    {
        public string Id { get; set; }
        public string Value { get; set; }
    }
}
