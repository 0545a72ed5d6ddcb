/*
 * Static regex checks on raw input strings: an 11-digit mainland mobile number, an amount still
 * being typed, and a finished non-negative amount with at most two decimals. A null input always
 * returns false.
 */
using System.Text.RegularExpressions;

namespace TelteTix.Billards.Common.Validates
{
    /// <summary>
    /// 输入校验（手机号、金额）
    /// </summary>
    public static class CaptchaLibrary
    {
        /// <summary>
        /// 11位大陆手机号
        /// </summary>
        public static bool IsboolPhones(string phone)
        {
            return phone != null && Regex.IsMatch(phone, @"^1[3-9]\d{9}$");
        }

        /// <summary>
        /// 正在输入的金额：空串或非负数字（可带小数点）为true，null为false
        /// </summary>
        public static bool IsNumber(string text)
        {
            // The whole group is optional, so an empty string matches. Partial input such as "12."
            // or ".5" passes, while "-1" and "1.2.3" fail.
            return text != null && Regex.IsMatch(text, @"^(\d+\.?\d*|\.\d+)?$");
        }

        /// <summary>
        /// 非负金额，最多两位小数
        /// </summary>
        public static bool ValidateNumber(string text)
        {
            // "12" and "12.5" pass; "12." and "12.345" fail.
            return text != null && Regex.IsMatch(text, @"^\d+(\.\d{1,2})?$");
        }
    }
}
