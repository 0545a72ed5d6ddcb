/*
 * Value converters and a validation rule used by the WPF views. They turn booleans, status codes
 * and nulls into visibility or text, and round amounts by the merchant's balance setting. They
 * also check cash text, build a table status label that may query merged orders, and pack
 * multi-binding values into a dictionary for navigation. ConvertBack throws everywhere except in
 * ConverterVisibility and NegationConverter, which return the value unchanged.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows;
using TelteTix.Billards.Model;
using TelteTix.Billards.Common.Util;
using System.Windows.Controls;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Common;
using System.Collections.Generic;

namespace TelteTix.Billards.PC.Converters
{
    public class ConverterVisibility : IValueConverter
    {
        /// <summary>
        /// The text "True" or "False" is checked first, so booleans never reach the int casts. Any
        /// other non-null value must be a boxed int for the casts below.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Visibility.Collapsed;
            }
            string p = parameter == null ? "false" : parameter.ToString();
            if (value.ToString() == "True")
            {
                return Visibility.Visible;
            }
            else if (value.ToString() == "False")
            {
                return Visibility.Collapsed;
            }
            else if ((int)value == 1 && p == "OpenStaus")
            {
                return "已开通";
            }
            else if ((int)value == 0 && p == "OpenStaus")
            {
                return "未开通";
            }

            else if ((int)value == 1 && p == "NameStaus")
            {
                return false;
            }
            else if ((int)value == 0 && p == "NameStaus")
            {
                return true;
            }else if ((int)value == -1)
            {
                return Visibility.Collapsed;
            }
            else if ((int)value == 1)
            {
                return Visibility.Visible;
            }
            else
            {
                return p == "true" ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string str = value.ToString();
            return value;
        }
    }

    public class NegationConverter : IValueConverter
    {
        /// <summary>
        /// Parameter "True" shows the element only when the value is null. "False", or no
        /// parameter, shows it only when the value is non-null. Any other parameter collapses it,
        /// and the comparison is case-sensitive.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string p = parameter == null ? "False" : parameter.ToString();
            switch (p)
            {
                case "True":
                    {
                        if (value == null)
                        {
                            return Visibility.Visible;
                        }
                        return Visibility.Collapsed;
                    }
                case "False":
                    {
                        if (null != value)
                        {
                            return Visibility.Visible;
                        }
                        return Visibility.Collapsed;
                    }
                default:
                    return Visibility.Collapsed;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string str = value.ToString();
            return value;
        }
    }
    /// <summary>
    /// 计费类型转换
    /// </summary>
    public class BalanceTypeConverter : IValueConverter
    {
        /// <summary>
        /// The value must be a boxed double. Null gives the string "0", while every other input
        /// gives a double.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return "0";
            }
            double rounded = 0;
            double amount = (double)value;
            // The setting is read on every conversion, and unknown setting values fall back to two
            // decimals.
            switch ((BalanceType)Cache.SysSettings.BalanceType)
            {
                case BalanceType.Normal:
                    rounded = Math.Round(amount, 2);
                    break;
                case BalanceType.Cut:
                    // Math.Round without a mode rounds midpoints to even, so 2.5 becomes 2 and 3.5
                    // becomes 4.
                    rounded = Math.Round(amount, 0);
                    break;
                case BalanceType.Raise:
                    // Raise rounds up to the next whole amount: 2.1 becomes 3 and an exact 3 stays 3.
                    rounded = Math.Ceiling(amount);
                    break;
                default:
                    rounded = Math.Round(amount, 2);
                    break;
            }
            return rounded;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    /// <summary>
    /// 现金输入错误验证
    /// </summary>
    public class CashValidationRule : ValidationRule
    {
        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        {
            var result = new ValidationResult(true, null);

            // Empty input counts as valid; otherwise RegexHelper.IsNumber decides.
            if (value == null || string.IsNullOrEmpty(value.ToString()))
            {
                return result;
            }
            //正则表达式验证现金输入格式是否正确
            if (!RegexHelper.IsNumber(value.ToString()))
            {
                result = new ValidationResult(false, "现金格式错误!");
            }
            return result;
        }
    }

    /// <summary>
    /// 台状态转换
    /// </summary>
    public class StatusToString : IMultiValueConverter
    {
        OrderBll _orderBll = new OrderBll();
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string status = "未收台";
            // A null values array gives the default label.
            if (values == null)
            {
                return status;
            }
            // Expects values as order status int, MergeRole and order Guid; the Guid is read only
            // for a Party1 order with status 3. Such an order takes its label from
            // OrderBll.GetMergeToStatus, a query run on every conversion, instead of its own
            // status 3.
            var role = (MergeRole)values[1];//合并角色
            var orderStatus = (int)values[0];//订单状态
            if (role == MergeRole.Party1 && orderStatus == 3)//如果是合并表单号，并为已关单状态
            {
                var orderId = (Guid)values[2];//订单ID
                var statusNumber = _orderBll.GetMergeToStatus(orderId);//获取合并表单号所属的合并表单最小状态
                status = GetStatusString(statusNumber);
            }
            else
            {
                status = GetStatusString(orderStatus);//单表根据当前状态直接获取状态文本
            }
            return status;
        }

        private string GetStatusString(int status)
        {
            string result = "未收台";
            // Codes 0 to 4 map to labels, and any other code, such as 5, keeps the default label.
            switch (status)
            {
                case 0:
                    result = "未支付";
                    break;
                case 1:
                    result = "已支付";
                    break;
                case 2:
                    result = "支付中";
                    break;
                case 3:
                    result = "0费用";
                    break;
                case 4:
                    result = "已评价";
                    break;
            }
            return result;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class NaviConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or empty input returns null.
            if (values == null || values.Count() == 0)
            {
                return null;
            }
            Dictionary<string, object> result = new Dictionary<string, object>();
            for (int i = 0; i < values.Count(); i++)
            {
                // The first value is stored under "frame" and the second under "navid". The rest
                // use the index minus one, so the third value (i = 2) becomes "value1".
                var key = "value" + (i - 1).ToString();
                if (i == 0)
                {
                    key = "frame";
                }
                if (i == 1)
                {
                    key = "navid";
                }
                result.Add(key, values[i]);
            }
            return result;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
