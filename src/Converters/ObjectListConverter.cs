/*
 * Wraps the bound value, even null, in a new one-element list on every conversion; converting back
 * throws NotSupportedException, so it only serves one-way bindings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace TelteTix.Billards.PC.Converters
{
    /// <summary>
    /// 把绑定的值放进 List&lt;object&gt;（首页按钮命令的参数，[0] 为按钮键）
    /// </summary>
    public class ObjectListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new List<object> { value };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
