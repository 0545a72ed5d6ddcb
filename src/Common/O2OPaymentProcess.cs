/*
 * Tracks pay numbers of unsettled delivery orders and polls their payment status on a 5-second
 * dispatcher timer. GoToMaintake resets the list, hooks the tick handler and loads the merchant's
 * unsettled numbers, starting the timer only if there are any. Each tick starts a thread-pool poll
 * that saves the pay info for every number and drops the numbers whose save succeeded. A poll that
 * finds the list empty stops the timer, so GoToMaintake must run before any tick or poll.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model.Api;
using Newtonsoft.Json.Linq;

namespace TelteTix.Billards.PC.Common
{
    /// <summary>
    /// 定义支付进程
    /// </summary>
    public class O2OPaymentProcess
    {
        /// <summary>
        /// Backing list; it is null until GoToMaintake creates it, and GetNoPayInfo and the poll
        /// both use it directly.
        /// </summary>
        private static List<string> o2o_Pay_Number;
        /// <summary>
        /// o2o订单未结算单号
        /// </summary>
        public static List<string> O2oPayNumber
        {
            get
            {
                return o2o_Pay_Number;
            }
            set
            {
                o2o_Pay_Number = value;
            }
        }

        static readonly OrderBll _orderBll = new OrderBll();
        static readonly FrontBll _frontBll = new FrontBll();
        /// <summary>
        /// Created on first access with a 5000 ms interval and disabled. If the setter replaces it,
        /// the new timer does not carry the handler attached by GoToMaintake.
        /// </summary>
        static DispatcherTimer _dispatherO2OInfo;
        /// <summary>
        /// 请求O2o订单状态定时器
        /// </summary>
        public static DispatcherTimer DispatherO2OInfo
        {
            get
            {
                _dispatherO2OInfo = _dispatherO2OInfo ?? new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(5000),
                    IsEnabled = false,
                };
                return _dispatherO2OInfo;
            }
            set
            {
                _dispatherO2OInfo = value;
            }
        }
        /// <summary>
        /// 开启定时器
        /// </summary>
        public static void GoToMaintake()
        {
            o2o_Pay_Number = new List<string>();
            DispatherO2OInfo.Tick += AsyncGetOrderPayInfo;
            GetNoPayInfo();
        }

        /// <summary>
        /// 加载赋值外送订单
        /// </summary>
        private static void GetNoPayInfo()
        {
            // A null merchant id is passed as 0. A null or empty result leaves the timer stopped.
            var orderPayNumber = _frontBll.GetNoSettlementOrder(CacheData.SysSettings.MerId ?? 0);

            if (orderPayNumber != null && orderPayNumber.Count > 0)
            {
                O2oPayNumber.AddRange(orderPayNumber);
                DispatherO2OInfo.Start();//开启对外送订单的监控定时器
            }
        }
        private static object pollLock = new Object();
        static Action Ac_AsyncGetOrderPayInfo;

        /// <summary>
        /// 异步请求定时器触发对外送订单监控
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void AsyncGetOrderPayInfo(object sender, EventArgs e)
        {
            // The pool-thread poll holds the same lock, so a tick while a poll runs starts no
            // second one.
            if (!Monitor.TryEnter(pollLock))
            {
                return;//防止重入
            }
            try
            {
                if (Ac_AsyncGetOrderPayInfo == null)
                {
                    // The delegate is created once and reused, and the lambda holds the same lock
                    // for the whole poll.
                    Ac_AsyncGetOrderPayInfo = new Action(() => { lock (pollLock) { GetOrderPayInfo(); } });
                }
                // BeginInvoke returns at once, so the tick releases the lock immediately and only
                // the pool-thread poll holds it while it runs.
                Ac_AsyncGetOrderPayInfo.BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("O2OPaymentProcess.AsyncGetOrderPayInfo", ex, true);
            }
            finally
            {
                Monitor.Exit(pollLock);
            }
        }

        /// <summary>
        /// 请求订单支付状态
        /// </summary>
        private static void GetOrderPayInfo()
        {
            // Numbers to drop are collected first and removed after the loop, because removing
            // from a List while enumerating it with foreach throws.
            var removePayNumber = new List<string>();

            if (O2oPayNumber.Count > 0)
            {
                foreach (var payNumber in O2oPayNumber)
                {
                    TyResultModel revModel = PaymentBll.Instance.GetOrderPayInfo(payNumber);
                    // A null response, or empty data, keeps the number for the next tick.
                    if (revModel == null)
                    {
                        continue;
                    }
                    double payAmount = 0;
                    int paymentStatus = 0;
                    if (!string.IsNullOrEmpty(revModel.data.ToString()))
                    {
                        // payAmount, status and payWay are read from the parsed JSON. A payWay of
                        // -1 leaves the number in the list, and a number is dropped only when
                        // SaveO2OPayType reports success.
                        JObject payInfo = JsonHelper.JsonLinq(revModel.data.ToString());

                        if (payInfo != null)
                        {
                            payAmount = Convert.ToDouble(payInfo["payAmount"]);
                            paymentStatus = Convert.ToInt32(payInfo["status"].ToString());

                            var paytype = Convert.ToInt32(payInfo["payWay"].ToString());
                            if (paytype != -1)
                            {
                                //保存支付信息
                                var isok = _orderBll.SaveO2OPayType(payNumber, payAmount, paymentStatus);
                                if (isok)
                                {
                                    removePayNumber.Add(payNumber);
                                }
                            }
                        }
                    }
                }

                foreach (var remove in removePayNumber)
                {
                    o2o_Pay_Number.Remove(remove);
                }
            }
            else
            {
                DispatherO2OInfo.Stop();
            }
        }
    }
}
