/*
 * Accepts unsigned decimal text: "12", "12.5" and ".5" pass; "12.", "-1", "" and null fail.
 */
using System.Text.RegularExpressions;

namespace TelteTix.Billards.Common.Util
{
    /// <summary>
    /// 正则校验
    /// </summary>
    public static class RegexHelper
    {
        /// <summary>
        /// 非负金额（整数或小数），空串为false
        /// </summary>
        public static bool IsNumber(string text)
        {
            return text != null && Regex.IsMatch(text, @"^(\d+(\.\d+)?|\.\d+)$");
        }
    }
}
