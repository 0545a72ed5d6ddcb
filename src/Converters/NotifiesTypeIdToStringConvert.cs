/*
 * Maps a notification type code to its Chinese label by comparing the value's ToString text with
 * the digits 0 through 8. Any other text yields an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using TelteTix.Billards.Bll;

namespace TelteTix.Billards.PC.Converters
{
    public class NotifiesTypeIdToStringConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Matching is done on text, so the int 3 and the string "3" give the same label. The
            // value must not be null, because ToString is called on it directly.
            string typeId = value.ToString();
            string res = string.Empty;
            switch(typeId)
            {
                case "0":
                    res = "定时";
                    break;
                case "1":
                    res = "预约";
                    break;
                case "2":
                    res = "开台";
                    break;
                case "3":
                    res = "收台";
                    break;
                case "4":
                    res = "酒水";
                    break;
                case "5":
                    res = "充值卡结算";
                    break;
                case "6":
                    res = "会员结算";
                    break;
                case "7":
                    res = "呼叫服务";
                    break;
                case "8":
                    res = "定时收台";
                    break;
            }
            // res keeps string.Empty when no case matches, for example for the code 9 or a
            // negative number.
            return res;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
