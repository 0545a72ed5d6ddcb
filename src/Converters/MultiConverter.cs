/*
 * Packs the values of a multi-binding into a string-keyed dictionary, naming the first two entries
 * "username" and "password" and numbering any further ones.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace TelteTix.Billards.PC.Converters
{
    /// <summary>
    /// 多值转换器（包括密码框）
    /// </summary>
    public class MultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or empty values array yields null, not an empty dictionary.
            if (values == null || values.Count() == 0)
            {
                return null;
            }
            Dictionary<string, object> dic = new Dictionary<string, object>();
            for (int i = 0; i < values.Count(); i++)
            {
                // The default key uses i-1, so four values produce the keys username, password,
                // value1 and value2. The switch replaces the default only for indices 0 and 1, so
                // the keys stay unique and Add does not throw.
                string key = "value" + (i-1).ToString();
                switch (i)
                {
                    case 0:
                        key = "username";
                        break;
                    case 1:
                        key = "password";
                        break;
                    default:
                        break;
                }
                dic.Add(key, values[i]);
            }
            return dic;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
