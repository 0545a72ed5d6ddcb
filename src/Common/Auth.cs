/*
 * Attached property NavId that shows or collapses a XAML element according to the permission map
 * in Cache.DicAuthority. The callback only runs when the value changes, so visibility is decided
 * when the id is set and is not re-evaluated when the map changes later. Ids absent from the map
 * leave the element visible, and ids mapped to false collapse it.
 */
using TelteTix.Billards.Bll;
using System.Windows;

namespace TelteTix.Billards.PC.Common
{
    public class Auth
    {
        public static readonly DependencyProperty NavIdProperty =
            DependencyProperty.RegisterAttached("NavId", typeof(string), typeof(Auth), new PropertyMetadata(string.Empty, PropertyChanged));

        static void PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == e.OldValue)
            {
                return;
            }
            // A null or empty id is ignored and leaves the element's current visibility.
            if (d == null || string.IsNullOrEmpty(e.NewValue.ToString()))
            {
                return;
            }
            // d must be a FrameworkElement; on other types element is null and setting Visibility
            // throws.
            var element = d as FrameworkElement;
            if (Cache.DicAuthority.ContainsKey(e.NewValue.ToString()))
            {
                element.Visibility = Cache.DicAuthority[e.NewValue.ToString()] ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                element.Visibility = Visibility.Visible;
            }

        }
        public static string GetNavId(DependencyObject obj)
        {
            return (string)obj.GetValue(NavIdProperty);
        }

        public static void SetNavId(DependencyObject obj, string value)
        {
            obj.SetValue(NavIdProperty, value);
        }
    }
}
