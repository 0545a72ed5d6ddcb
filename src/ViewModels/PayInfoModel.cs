/*
 * Holds one payment option's bindable state: its type code, whether it is enabled, checked or
 * unchecked, and whether it is shown. Each bound setter raises a change notification for its own
 * name. OldIsChecked and IsNeedClearCash are plain auto-properties and raise none.
 */
using System.Windows;

namespace TelteTix.Billards.PC.ViewModels
{
    public class PayInfoModel : Model.ModelBase
    {
        private int _PayType;
        private bool _IsEnabled;
        private bool _IsChecked;
        private bool _IsUnChecked;
        private Visibility _isSupport;
        public int PayType
        {
            get { return _PayType; }
            set { _PayType = value; OnPropertyChanged("PayType"); }
        }
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set { _IsEnabled = value; OnPropertyChanged("IsEnabled"); }
        }
        public bool IsChecked
        {
            get { return _IsChecked; }
            set { _IsChecked = value; OnPropertyChanged("IsChecked"); }
        }
        public bool IsUnChecked
        {
            get { return _IsUnChecked; }
            set { _IsUnChecked = value; OnPropertyChanged("IsUnChecked"); }
        }

        public bool OldIsChecked { get; set; }
        public bool IsNeedClearCash { get; set; }

        #region 是否是自己支付宝付款

        /// <summary>
        /// A Visibility value rather than a bool, so it can bind straight to a control's
        /// Visibility.
        /// </summary>
        public Visibility IsSupport
        {
            get { return _isSupport; }
            set
            {
                _isSupport = value;
                OnPropertyChanged("IsSupport");
            }
        }

        #endregion
    }
}
