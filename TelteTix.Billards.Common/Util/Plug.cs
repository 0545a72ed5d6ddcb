using System;

namespace TelteTix.Billards.Common.Util
{
    /// <summary>
    /// 金额和时长格式化
    /// </summary>
    public static class Plug
    {
        /// <summary>
        /// 最多两位小数的金额文本，如 12.5、0
        /// </summary>
        public static string DoubleFormat(double value)
        {
            return Math.Round(value, 2).ToString("0.##");
        }

        /// <summary>
        /// 金额保留两位小数
        /// </summary>
        public static double DoubleFormatDount(double value)
        {
            return Math.Round(value, 2);
        }

        /// <summary>
        /// 时长文本，如 135分钟 为 "2小时15分"
        /// </summary>
        public static string TimeSpanFullFormat(TimeSpan span)
        {
            return (int)span.TotalHours + "小时" + span.Minutes + "分";
        }
    }
}
