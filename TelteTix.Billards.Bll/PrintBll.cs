/*
 * Builds receipt slips as text in a StringBuilder through PrintHelper (Head for the title, Row for
 * each label and value, Lines for goods) and sends each finished slip to PrintHelper.Print
 * together with the name of whoever it is printed under. Each public method catches its own
 * exceptions, directly or through RechargeSlip, and hands them to LogHelper.ErrorLog under a
 * "PrintBll->" tag. Settlement, reprint and QR slips share OrdersSlip: it reduces the orders to
 * one per OrId, then prints each order's head and amounts and the total due. SettlementSlip then
 * adds the payment lines, which it takes from a chosen main order and from sums over the orders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Common.Util;
using TelteTix.Billards.Model;
using TelteTix.Billards.Model.Extend;

namespace TelteTix.Billards.Bll
{
    /// <summary>
    /// Receipt slips sent to the printer. A slip that fails is logged, never thrown: most are printed on worker threads.
    /// </summary>
    public class PrintBll
    {
        /// <summary>
        /// Provisional bill of a running order, billed up to its EndTime.
        /// </summary>
        public void PrintFillOrder(ExtendOrdersModel order, BallAccountModel account)
        {
            try
            {
                // The heading carries the merchant name from MerchantName (null when none is
                // cached) and the slip title.
                StringBuilder slip = PrintHelper.Head(MerchantName(), "临时账单");
                OrderHead(slip, order);
                // GetOrderAccount leaves sparring, stand and takeaway out of Account and
                // paidTeRmb, so they are summed here and added to both totals below.
                double others = (account.MasterAmmount ?? 0) + account.StandAmount + account.BentoAmount;
                PrintHelper.Row(slip, "商品", PrintHelper.NonZero(account.Buy));
                PrintHelper.Row(slip, "陪练", PrintHelper.NonZero(account.MasterAmmount));
                PrintHelper.Row(slip, "看台", PrintHelper.NonZero(account.StandAmount));
                PrintHelper.Row(slip, "外卖", PrintHelper.NonZero(account.BentoAmount));
                // For example, Account 50 with sparring 20, stand 0 and takeaway 10 prints 80 as
                // the amount due.
                PrintHelper.Row(slip, "应付", PrintHelper.Money(account.Account + others));
                // Member price is the money part plus the same extras, followed by the coupon
                // count from paidTeBi. For example, paidTeRmb 45 with extras 30 and paidTeBi 2
                // prints 75 plus 2 coupons.
                PrintHelper.Row(slip, "会员价", PrintHelper.Money(account.paidTeRmb + others) + " + " + account.paidTeBi + "现金券");
                PrintHelper.Print(slip, OperatorName());
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("PrintBll->PrintFillOrder", ex);
            }
        }

        /// <summary>
        /// The CompanyName from the system settings wins when it is non-empty; otherwise the cached
        /// merchant's name is used; null when neither is cached.
        /// </summary>
        private static string MerchantName()
        {
            SysSettingModel settings = Cache.SysSettings;
            if (settings != null && !string.IsNullOrEmpty(settings.CompanyName))
            {
                return settings.CompanyName;
            }
            MerchantModel merchant = Cache.Merchant;
            return merchant == null ? null : merchant.MerchantsName;
        }

        private static string OperatorName()
        {
            // Null when no user is logged in; Print then gets a null operator.
            return CacheData.UserInfo == null ? null : CacheData.UserInfo.UserName;
        }

        /// <summary>
        /// Table, order number, times (用时 less the pauses) and goods lines of an order.
        /// </summary>
        private static void OrderHead(StringBuilder slip, OrdersModel order)
        {
            PrintHelper.Row(slip, "球台", order.TableName);
            PrintHelper.Row(slip, "单号", order.OrderNumber);
            PrintHelper.Row(slip, "开台", PrintHelper.Time(order.StartTime));
            PrintHelper.Row(slip, "结束", PrintHelper.Time(order.EndTime));
            // The duration row is printed only when both times are known, because an open order
            // has no end to measure to.
            if (order.StartTime.HasValue && order.EndTime.HasValue)
            {
                // The stored TotalTime in minutes is preferred. GetAllUsingTime is asked only when
                // TotalTime is null, and the cast to int drops any fraction of a minute.
                int minutes = order.TotalTime ?? (int)new DiscountBll().GetAllUsingTime(order.OrId, order.StartTime, order.EndTime.Value);
                PrintHelper.Row(slip, "用时", Plug.TimeSpanFullFormat(TimeSpan.FromMinutes(minutes)));
            }
            // The goods lines go last in the head, so on settlement slips they come before that
            // order's amounts.
            PrintHelper.Lines(slip, BuyLines(order));
        }

        /// <summary>
        /// The goods lines the order carries, else those stored for it.
        /// </summary>
        private static List<BuyModel> BuyLines(OrdersModel order)
        {
            // Any non-null list is used as it is, even an empty one. Only a null list triggers the
            // store lookup below.
            if (order.BuyModelList != null)
            {
                return order.BuyModelList;
            }
            // All stored goods lines whose OrId matches this order's OrId are returned.
            Guid? orId = order.OrId;
            return DataStore.Table<BuyModel>().Find(b => b.OrId == orId).ToList();
        }

        /// <summary>
        /// Settlement receipt; the first order carries the change and the paid amount of the whole bill.
        /// </summary>
        public void OrderListPrint(List<OrdersModel> orders)
        {
            try
            {
                // orders[0] is taken as the main order. An empty list throws here, and the
                // exception is caught and logged, so nothing prints.
                PrintHelper.Print(SettlementSlip("结账单", orders, orders[0]), OperatorName());
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("PrintBll->OrderListPrint", ex);
            }
        }

        /// <summary>
        /// Each order (once) with its amounts, the bill's total, then how it was paid (the pay type from the main order).
        /// </summary>
        private static StringBuilder SettlementSlip(string title, List<OrdersModel> orders, OrdersModel main)
        {
            // Only the first entry for each OrId is kept, so an order listed twice adds once to
            // the paid, change, card and credit sums below.
            orders = orders.GroupBy(o => o.OrId).Select(g => g.First()).ToList();
            StringBuilder slip = OrdersSlip(title, orders);
            // The discount row is left out when BaseDiscountRate is null, empty or "0". "0" is the
            // value GetOrderModelAccount writes when there is no discount or package.
            if (!string.IsNullOrEmpty(main.BaseDiscountRate) && main.BaseDiscountRate != "0")
            {
                PrintHelper.Row(slip, "优惠", main.BaseDiscountRate);
            }
            // A pay type name already set on the main order is printed. Otherwise it is worked out
            // by OrderBll.GetPayTypeName.
            PrintHelper.Row(slip, "支付方式", string.IsNullOrEmpty(main.PayTypeName) ? OrderBll.GetPayTypeName(main) : main.PayTypeName);
            // For each order the amount paid falls back to its amount due only when PaidAmounts is
            // null. For example, order A with PaidAmounts null and AccountsAmounts 30, plus order
            // B with PaidAmounts 50, prints 80.
            PrintHelper.Row(slip, "实收", PrintHelper.Money(orders.Sum(o => o.PaidAmounts ?? o.AccountsAmounts ?? 0)));
            PrintHelper.Row(slip, "找零", PrintHelper.Money(orders.Sum(o => o.Change ?? 0)));
            PrintHelper.Row(slip, "卡付", PrintHelper.NonZero(orders.Sum(o => o.RecCardMoney ?? 0)));
            // Card balance is printed only when the main order has one; the other orders' balances
            // are not shown.
            PrintHelper.Row(slip, "卡余额", main.CardBalance.HasValue ? PrintHelper.Money((double)main.CardBalance.Value) : null);
            PrintHelper.Row(slip, "签单", PrintHelper.NonZero(orders.Sum(o => o.Margin ?? 0)));
            // The credit signer comes from the main order alone, while the credit amount above is
            // summed over all orders.
            PrintHelper.Row(slip, "签单人", main.MarginName);
            return slip;
        }

        /// <summary>
        /// Each order (once) with its amounts, then the total due.
        /// </summary>
        private static StringBuilder OrdersSlip(string title, List<OrdersModel> orders)
        {
            // Repeated here because PrintOrderQr calls this method directly without
            // SettlementSlip's reduction.
            orders = orders.GroupBy(o => o.OrId).Select(g => g.First()).ToList();
            StringBuilder slip = PrintHelper.Head(MerchantName(), title);
            foreach (OrdersModel order in orders)
            {
                // Each order gets its own head, so the goods lines are printed per order.
                OrderHead(slip, order);
                PrintHelper.Row(slip, "台费", PrintHelper.NonZero(order.RateAmounts));
                PrintHelper.Row(slip, "商品", PrintHelper.NonZero(order.DrinkAmounts));
                PrintHelper.Row(slip, "陪练", PrintHelper.NonZero(order.MasterAmmount));
                PrintHelper.Row(slip, "看台", PrintHelper.NonZero(order.StandAmount));
                PrintHelper.Row(slip, "外卖", PrintHelper.NonZero(order.BentoAmount));
                // The subtotal is the order's stored AccountsAmounts, not a sum of the rows above
                // it; a null prints as 0.
                PrintHelper.Row(slip, "小计", PrintHelper.Money(order.AccountsAmounts ?? 0));
                slip.AppendLine();
            }
            // The total due adds the subtotals of the reduced list, with null counted as 0.
            PrintHelper.Row(slip, "应收", PrintHelper.Money(orders.Sum(o => o.AccountsAmounts ?? 0)));
            return slip;
        }

        /// <summary>
        /// Bill to be paid by scanning the QR code whose image is at the first order's Qrfilepath.
        /// </summary>
        public void PrintOrderQr(List<OrdersModel> orders)
        {
            try
            {
                // Same body as a settlement slip, but with no payment lines, since the bill has
                // not been paid yet.
                StringBuilder slip = OrdersSlip("扫码支付单", orders);
                // Only orders[0]'s Qrfilepath is printed, as a text row holding the path.
                PrintHelper.Row(slip, "二维码", orders[0].Qrfilepath);
                slip.AppendLine("请扫描二维码支付");
                PrintHelper.Print(slip, OperatorName());
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("PrintBll->PrintOrderQr", ex);
            }
        }

        /// <summary>
        /// Reprint of a settlement receipt; the main order is last, after the orders merged into it.
        /// </summary>
        public void PrintOrderAgin(List<OrdersModel> orders)
        {
            try
            {
                // The main order is the last entry here, unlike OrderListPrint, which takes the
                // first.
                OrdersModel main = orders[orders.Count - 1];
                // The reprint is printed under the main order's ModifiedBy when it is set, else
                // under the current user.
                PrintHelper.Print(SettlementSlip("结账单（补打）", orders, main), main.ModifiedBy ?? OperatorName());
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("PrintBll->PrintOrderAgin", ex);
            }
        }

        /// <summary>
        /// Reprint of a walk-in goods receipt.
        /// </summary>
        public void DrinkPrintAgain(OrdersModel order)
        {
            try
            {
                // The name is written back onto the caller's order object, so it stays set after
                // the reprint.
                if (string.IsNullOrEmpty(order.PayTypeName))
                {
                    order.PayTypeName = OrderBll.GetPayTypeName(order);
                }
                // Goods come from the order's list when present, else from the store, as with
                // BuyLines elsewhere.
                PrintHelper.PrintDrinks(new PrintModel { Order = order, Drinks = BuyLines(order) }, Cache.SysSettings);
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("PrintBll->DrinkPrintAgain", ex);
            }
        }

        /// <summary>
        /// Opening a card and recharging share one slip layout and differ only in the title.
        /// </summary>
        public void PrintOpen(ExtendRechargeRecordModel record)
        {
            RechargeSlip("开卡", record);
        }

        public void PrintRefill(ExtendRechargeRecordModel record)
        {
            RechargeSlip("充值", record);
        }

        /// <summary>
        /// The title builds the heading (for example "开卡单"), labels the amount row and tags the
        /// error log.
        /// </summary>
        private static void RechargeSlip(string title, ExtendRechargeRecordModel record)
        {
            try
            {
                // A null record returns with nothing printed and nothing logged.
                if (record == null)
                {
                    return;
                }
                StringBuilder slip = PrintHelper.Head(MerchantName(), title + "单");
                PrintHelper.Row(slip, "会员", record.Name);
                PrintHelper.Row(slip, "手机", record.PhoneNum);
                PrintHelper.Row(slip, "卡号", record.CardNum);
                PrintHelper.Row(slip, title + "金额", PrintHelper.Money(record.RechargeMoney ?? 0));
                PrintHelper.Row(slip, "赠送金额", PrintHelper.Money(record.DonateMoney ?? 0));
                PrintHelper.Row(slip, "卡余额", PrintHelper.Money(record.RecBalance));
                // The gift balance prefers DonateBalance and falls back to TotalDonateMoney when
                // it is null.
                PrintHelper.Row(slip, "赠送余额", PrintHelper.Money(record.DonateBalance ?? record.TotalDonateMoney));
                PrintHelper.Row(slip, "时间", PrintHelper.Time(record.CreatedOn));
                // Printed under the record's creator rather than the logged-in user.
                PrintHelper.Print(slip, record.CreatedBy);
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("PrintBll->" + title, ex);
            }
        }

        /// <summary>
        /// Credit slip of a staff member's lend or repay entry.
        /// </summary>
        public void PrintAccountRecord(ExtendRecordAccountDetailModel record)
        {
            try
            {
                if (record == null)
                {
                    return;
                }
                // The staff member is found by the record's Gid and the entry type by ReaId. A
                // missing lookup leaves that row's value null rather than failing.
                UserInfoModel user = DataStore.Table<UserInfoModel>().FindById(record.Gid);
                RecordAccountModel type = DataStore.Table<RecordAccountModel>().FindById(record.ReaId);
                StringBuilder slip = PrintHelper.Head(MerchantName(), "记账单");
                PrintHelper.Row(slip, "员工", user == null ? null : user.UserName);
                // RecordType 1 prints as a loan; any other value of a found type prints as a
                // repayment.
                PrintHelper.Row(slip, "类型", type == null ? null : type.RecordType == 1 ? "借款" : "还款");
                PrintHelper.Row(slip, "金额", PrintHelper.Money((double)record.Amount));
                PrintHelper.Row(slip, "欠款", PrintHelper.Money((double)record.OweCash));
                PrintHelper.Row(slip, "时间", PrintHelper.Time(record.CreatedOn));
                PrintHelper.Print(slip, record.CreatedBy);
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("PrintBll->PrintAccountRecord", ex);
            }
        }

        /// <summary>
        /// Rounds the shift's float to cents for the handover page and slip; the cash figures the page works out are left alone.
        /// </summary>
        public void DealWithNumber(TransitionModel transition)
        {
            try
            {
                // A null float is left null; PrintTransition later prints it as 0.
                if (transition.Balances.HasValue)
                {
                    transition.Balances = Plug.DoubleFormatDount(transition.Balances.Value);
                }
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("PrintBll->DealWithNumber", ex);
            }
        }

        /// <summary>
        /// Shift handover slip.
        /// </summary>
        public void PrintTransition(TransitionModel transition)
        {
            try
            {
                StringBuilder slip = PrintHelper.Head(MerchantName(), "交班单");
                // A missing shift number gives a null value for the row.
                PrintHelper.Row(slip, "班次", transition.TranNo.HasValue ? transition.TranNo.Value.ToString() : null);
                PrintHelper.Row(slip, "交班人", transition.FromUser);
                PrintHelper.Row(slip, "接班人", transition.ToUser);
                PrintHelper.Row(slip, "上班时间", PrintHelper.Time(transition.OnTime));
                PrintHelper.Row(slip, "交班时间", PrintHelper.Time(transition.Time));
                // Each money field prints 0 when null.
                PrintHelper.Row(slip, "备用金", PrintHelper.Money(transition.Balances ?? 0));
                PrintHelper.Row(slip, "应交金额", PrintHelper.Money(transition.CounterCash ?? 0));
                PrintHelper.Row(slip, "上交现金", PrintHelper.Money(transition.PaidCash ?? 0));
                PrintHelper.Row(slip, "下放备用金", PrintHelper.Money(transition.PaidBalances ?? 0));
                PrintHelper.Row(slip, "欠款", PrintHelper.Money(transition.OweCash ?? 0));
                // The handover slip is printed under the handing-over user, not the logged-in one.
                PrintHelper.Print(slip, transition.FromUser);
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("PrintBll->PrintTransition", ex);
            }
        }

        /// <summary>
        /// Stock movement slip: one entry per record.
        /// </summary>
        public void PrintInventoryMess(List<ExtendWarehousingRecordModel> records)
        {
            try
            {
                StringBuilder slip = PrintHelper.Head(MerchantName(), "出入库单");
                foreach (ExtendWarehousingRecordModel record in records)
                {
                    PrintHelper.Row(slip, "商品", record.No + " " + record.Name);
                    // HandleType true labels the quantity as stock out, false as stock in.
                    PrintHelper.Row(slip, record.HandleType ? "出库" : "入库", record.Number.ToString());
                    // The record's Remark is printed under the stock label.
                    PrintHelper.Row(slip, "库存", record.Remark);
                    PrintHelper.Row(slip, "经手人", record.CreatedBy);
                    PrintHelper.Row(slip, "时间", PrintHelper.Time(record.CreatedOn));
                    slip.AppendLine();
                }
                PrintHelper.Print(slip, OperatorName());
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("PrintBll->PrintInventoryMess", ex);
            }
        }

        /// <summary>
        /// Goods-return slip: the goods, how many, what they were worth, who took them back and when.
        /// </summary>
        public void PrintRefundMess(List<ExtendRefundGoodsRecordModel> records)
        {
            try
            {
                StringBuilder slip = PrintHelper.Head(MerchantName(), "退货单");
                foreach (ExtendRefundGoodsRecordModel record in records)
                {
                    // Goods are looked up one record at a time. A missing goods entry leaves both
                    // the name and the amount null.
                    GoodsModel goods = DataStore.Table<GoodsModel>().FindById(record.GoId);
                    PrintHelper.Row(slip, "商品", goods == null ? null : goods.Name);
                    PrintHelper.Row(slip, "数量", record.Number.ToString());
                    // The value uses the goods' current SellPrice, with null treated as 0, times
                    // the returned number. For example, price 5 and number 3 print 15.
                    PrintHelper.Row(slip, "金额", goods == null ? null : PrintHelper.Money((goods.SellPrice ?? 0) * record.Number));
                    PrintHelper.Row(slip, "经手人", record.CreatedBy);
                    PrintHelper.Row(slip, "时间", PrintHelper.Time(record.CreatedOn));
                    slip.AppendLine();
                }
                PrintHelper.Print(slip, OperatorName());
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("PrintBll->PrintRefundMess", ex);
            }
        }

        /// <summary>
        /// Takeaway slip: the table of the order it was charged to, the amount, who and when.
        /// </summary>
        public void PrintBentoMess(List<ExtendBentoModel> records)
        {
            try
            {
                StringBuilder slip = PrintHelper.Head(MerchantName(), "外卖单");
                foreach (ExtendBentoModel record in records)
                {
                    // The order the takeaway was charged to is looked up only for its table name,
                    // which is null when the order is not found.
                    OrdersModel order = DataStore.Table<OrdersModel>().FindById(record.OrId);
                    PrintHelper.Row(slip, "球台", order == null ? null : order.TableName);
                    PrintHelper.Row(slip, "金额", PrintHelper.Money((double)record.BentoAmount));
                    PrintHelper.Row(slip, "经手人", record.CreatedBy);
                    PrintHelper.Row(slip, "时间", PrintHelper.Time(record.CreatedOn));
                    slip.AppendLine();
                }
                PrintHelper.Print(slip, OperatorName());
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("PrintBll->PrintBentoMess", ex);
            }
        }
    }
}
