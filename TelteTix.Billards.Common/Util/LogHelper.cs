/*
 * Writes through one log4net logger named after this class. Every method swallows its own
 * exceptions, so logging never breaks the caller. UI operation entries are written on the thread
 * pool, so their order in the log need not match the order of the calls.
 */
using System;
using System.Threading.Tasks;
using log4net;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Common.Util
{
    /// <summary>
    /// 日志（log4net）；写日志失败时不抛异常
    /// </summary>
    public static class LogHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LogHelper));

        /// <summary>
        /// 错误日志；flag 为调用方的标记，两种情况都只写日志
        /// </summary>
        public static void ErrorLog(string msg = null, Exception exception = null, bool flag = false)
        {
            try
            {
                // flag is not read.
                Log.Error(msg, exception);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 界面操作日志，在线程池上写
        /// </summary>
        public static void UIOperLogAsync(UILogModel model, bool flag)
        {
            // Fire-and-forget. The model is read later on a pool thread, so changes the caller
            // makes after this call may appear in the entry.
            Task.Run(() =>
            {
                try
                {
                    string parameters;
                    try
                    {
                        // If JsonParams cannot be serialised, its ToString text is logged instead.
                        parameters = JsonHelper.JsonSe(model.JsonParams);
                    }
                    catch (Exception)
                    {
                        parameters = Convert.ToString(model.JsonParams);
                    }
                    Log.Info(string.Format("{0}.{1} {2} 用户:{3}({4}) 参数:{5} 结果:{6} {7}",
                        model.ClassName, model.MethodName, model.MethodFuction, model.UserName, model.UserID,
                        parameters, model.ResInfo, model.Message));
                }
                catch (Exception)
                {
                }
            });
        }

        public static void WriteLog(LogMessage message)
        {
            try
            {
                // Only the user name and id of the message are written.
                Log.Info(string.Format("用户:{0}({1})", message.UserName, message.UserId));
            }
            catch (Exception)
            {
            }
        }
    }
}
