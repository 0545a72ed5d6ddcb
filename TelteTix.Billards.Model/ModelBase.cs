/*
 * Base class for observable models. Derived property setters call SetProperty, which stores the
 * value and then raises PropertyChanged with the calling property's name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TelteTix.Billards.Model
{
    /// <summary>
    /// 模型基类，提供属性变更通知
    /// </summary>
    public abstract class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising the event when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// SetProperty always raises the event, even when the new value equals the old one.
        /// CallerMemberName fills propertyName, so a call from the Status setter reports "Status".
        /// </summary>
        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
