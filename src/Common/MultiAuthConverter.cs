/*
 * Multi-binding converter that picks one permission key by position and turns it into a
 * visibility. values[0] is a semicolon-separated key list and values[1] is an index. For example,
 * "setting;viht" with index 1 checks "viht".
 */
using TelteTix.Billards.Bll;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;


namespace TelteTix.Billards.PC.Common
{
    //用于当同时用到AUTH 和 RadioButton 的Tag属性是，进行复合绑定权限
    public class MultiAuthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var keys = values[0].ToString().Split(';');
            var index = System.Convert.ToInt32(values[1]);
            // An out-of-range index shows the element. A key missing from the permission map is
            // shown only when it is "all", compared case-insensitively.
            if (keys.Count() <= index || index < 0)
            {
                return Visibility.Visible;
            }
            var key = keys[index];
            var result = Visibility.Visible;
            if (Cache.DicAuthority.ContainsKey(key))//如果包括 setting;viht[index=1]
            {
                result = Cache.DicAuthority[key] ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                result = key.ToLower() == "all" ? Visibility.Visible : Visibility.Collapsed;
            }
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
