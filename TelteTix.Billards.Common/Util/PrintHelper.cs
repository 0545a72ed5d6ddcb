/*
 * Builds receipt text line by line in a StringBuilder and hands it to ReceiptPrinter. Head starts
 * the text, Row and Lines add to it, and Print adds the footer and sends it. Row drops empty
 * values, and Money, NonZero and Time return null for missing data, so absent data leaves out its
 * line instead of printing a blank. PrintDrinks logs errors instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TelteTix.Billards.Common.Cache;
using TelteTix.Billards.Devices;
using TelteTix.Billards.Model;

namespace TelteTix.Billards.Common.Util
{
    /// <summary>
    /// 小票打印：小票文本的排版和送打印机
    /// </summary>
    public static class PrintHelper
    {
        /// <summary>
        /// 打印商品小票
        /// </summary>
        public static void PrintDrinks(PrintModel model, SysSettingModel settings)
        {
            try
            {
                OrdersModel order = model.Order;
                // Null settings or an empty company name leaves out the merchant line.
                StringBuilder slip = Head(settings == null ? null : settings.CompanyName, "商品小票");
                Row(slip, "单号", order.OrderNumber);
                Row(slip, "时间", Time(order.ModifiedOn));
                Row(slip, "会员", order.MobileNum);
                Lines(slip, model.Drinks);
                Row(slip, "商品合计", Money(order.DrinkAmounts));
                Row(slip, "应收", Money(order.AccountsAmounts));
                Row(slip, "支付方式", order.PayTypeName);
                Row(slip, "实收", Money(order.PaidAmounts));
                Row(slip, "找零", Money(order.Change));
                Row(slip, "卡付", NonZero(order.RecCardMoney));
                // A null card balance leaves out the line.
                Row(slip, "卡余额", order.CardBalance.HasValue ? Money((double)order.CardBalance.Value) : null);
                Row(slip, "签单", NonZero(order.Margin));
                // With no logged-in user the operator line is left out.
                Print(slip, CacheData.UserInfo == null ? null : CacheData.UserInfo.UserName);
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog("PrintHelper->PrintDrinks", ex);
            }
        }

        /// <summary>
        /// 小票抬头：商家名称和标题
        /// </summary>
        public static StringBuilder Head(string merchantName, string title)
        {
            StringBuilder slip = new StringBuilder();
            if (!string.IsNullOrEmpty(merchantName))
            {
                slip.AppendLine(merchantName);
            }
            slip.AppendLine(title);
            // The same 32-dash separator that Print puts above the footer.
            slip.AppendLine(new string('-', 32));
            return slip;
        }

        /// <summary>
        /// 一行“名称: 值”；值为空时不打印
        /// </summary>
        public static void Row(StringBuilder slip, string label, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                slip.AppendLine(label + ": " + value);
            }
        }

        /// <summary>
        /// 商品明细：名称、数量 x 单价 = 金额
        /// </summary>
        public static void Lines(StringBuilder slip, IEnumerable<BuyModel> lines)
        {
            if (lines == null)
            {
                return;
            }
            foreach (BuyModel line in lines)
            {
                // A missing price or quantity counts as 0; e.g. 3 at 12.5 prints "3 x 12.50 =
                // 37.50".
                double price = line.Price ?? 0;
                int number = line.Number ?? 0;
                slip.AppendLine(line.Name + "  " + number + " x " + Money(price) + " = " + Money(price * number));
            }
        }

        public static string Money(double? value)
        {
            // Always two decimals, so 0 prints as "0.00", unlike NonZero.
            return value.HasValue ? Math.Round(value.Value, 2).ToString("0.00") : null;
        }

        /// <summary>
        /// 金额，为空或为0时返回null（不打印）
        /// </summary>
        public static string NonZero(double? value)
        {
            // Rounds before comparing, so 0.004 counts as zero and is not printed.
            return value.HasValue && Math.Round(value.Value, 2) != 0 ? Money(value) : null;
        }

        public static string Time(DateTime? time)
        {
            return time.HasValue ? time.Value.ToString("yyyy-MM-dd HH:mm") : null;
        }

        /// <summary>
        /// 加上操作员和打印时间，送到打印机（PrintFolder 为相对路径时相对于程序目录），返回小票文件路径
        /// </summary>
        public static string Print(StringBuilder slip, string operatorName)
        {
            slip.AppendLine(new string('-', 32));
            Row(slip, "操作员", operatorName);
            // The print time comes from the local clock at the moment of sending, not from the
            // order.
            Row(slip, "打印时间", CacheData.StampToDateTime().ToString("yyyy-MM-dd HH:mm:ss"));
            string folder = CacheData.PrintFolder;
            // A relative PrintFolder such as the default "print" is taken under the program
            // directory.
            if (!Path.IsPathRooted(folder))
            {
                folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);
            }
            return ReceiptPrinter.Print(folder, slip.ToString());
        }
    }
}
