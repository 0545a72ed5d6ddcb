/*
 * Thin wrappers over Newtonsoft.Json with default settings. Only JsonLinq catches errors.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TelteTix.Billards.Common.Util
{
    /// <summary>
    /// JSON序列化帮助类
    /// </summary>
    public static class JsonHelper
    {
        public static string JsonSe(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T JsonDe<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// 解析为JObject，不是合法的JSON对象时返回null
        /// </summary>
        public static JObject JsonLinq(string json)
        {
            try
            {
                // Text that is not valid JSON, or JSON that is not an object (such as an array),
                // makes Parse throw a JsonException, which gives null.
                return JObject.Parse(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
