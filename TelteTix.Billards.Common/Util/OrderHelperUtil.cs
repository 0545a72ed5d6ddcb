/*
 * Builds payment numbers from a prefix, the local time to the millisecond, and a three-digit
 * counter shared by the whole process.
 */
using System;
using System.Threading;

namespace TelteTix.Billards.Common.Util
{
    /// <summary>
    /// 支付单号生成
    /// </summary>
    public static class OrderHelperUtil
    {
        private static int _sequence;

        /// <summary>
        /// 前缀 + 时间到毫秒 + 三位流水号，如 P20240101120000123001
        /// </summary>
        public static string GenerateOrderNo(string prefix)
        {
            // Interlocked keeps concurrent callers from getting the same counter value. The modulo
            // wraps it, so 1000 gives "000" and 1001 gives "001".
            int seq = Interlocked.Increment(ref _sequence) % 1000;
            return prefix + DateTime.Now.ToString("yyyyMMddHHmmssfff") + seq.ToString("000");
        }
    }
}
