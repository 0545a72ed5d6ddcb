/*
 * Same shape as TyResultModel: a string code, a message and untyped data, here from the member
 * platform.
 */
namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 会员平台接口返回结果
    /// </summary>
    public class O2OResultModel
    {
        public string code { get; set; }
        public string msg { get; set; }
        public object data { get; set; }
    }
}
