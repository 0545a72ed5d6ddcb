/*
 * Holds a cloud platform API response as a string code, a message and an untyped data payload.
 */
namespace TelteTix.Billards.Model.Api
{
    /// <summary>
    /// 云平台接口返回结果
    /// </summary>
    public class TyResultModel
    {
        public string code { get; set; }
        public string msg { get; set; }
        public object data { get; set; }
    }
}
