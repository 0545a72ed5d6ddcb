/*
 * Builds the display text for a notification. Timed and reservation entries get a countdown or an
 * overdue label in minutes, measured against CacheData.StampToDateTime(). Every other type shows
 * its stored content. The value must be a NotifiesModel, because the direct cast throws for
 * anything else.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using TelteTix.Billards.Bll;
using TelteTix.Billards.Model;
using TelteTix.Billards.Common.Cache;

namespace TelteTix.Billards.PC.Converters
{
    public class NotifiesContentConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            NotifiesModel m = (NotifiesModel)value;
            string label = "";
            // Casting TotalMinutes to int truncates toward zero. So 90.7 minutes left gives 90,
            // and 0.5 minutes past due gives 0, which still takes the not-yet-due branch. A null
            // NotifyTime is replaced by the reference time itself.
            int leftMinute = (int)((m.NotifyTime ?? CacheData.StampToDateTime()) - CacheData.StampToDateTime()).TotalMinutes;
            NotifyType typeId =(NotifyType)(m.TypeId);
            switch (typeId)
            {
                case NotifyType.定时:
                    if (leftMinute >= 0)
                    {
                        // TimeLength is split into hours and remaining minutes, so 135 becomes 2
                        // and 15; a null TimeLength counts as 0.
                        label = string.Format("定时{0}小时{1}分钟，还有{2}分钟到时", (m.TimeLength ?? 0) / 60, (m.TimeLength ?? 0) % 60, leftMinute);
                    }
                    else
                    {
                        label = string.Format("定时{0}小时{1}分钟，已超时{2}分钟", (m.TimeLength ?? 0) / 60, (m.TimeLength ?? 0) % 60, Math.Abs(leftMinute));
                    }
                    break;
                case NotifyType.预约:
                    if (leftMinute >= 0)
                    {
                        label = string.Format("{0},预约还有{1}分钟到期",m.PhoneNo, leftMinute);
                    }
                    else
                    {
                        // Overdue minutes are shown as a positive number through Math.Abs.
                        label = string.Format("{0},预约已超时{1}分钟", m.PhoneNo,Math.Abs(leftMinute));
                    }
                    break;
                default:             
                    label = string.Format("{0}",m.NotiContent);
                    break;
            }            
            return label;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
