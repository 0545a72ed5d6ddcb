/*
 * Holds the bindable state of a pay-switch view: two independent check flags, an open flag and two
 * Visibility values, each setter storing the value and then raising change notification under the
 * property's own name. LoadData does nothing.
 */
using System.Windows;

namespace TelteTix.Billards.PC.ViewModels
{
    /// <summary>
    /// 继续支付切换
    /// </summary>
    public class SwitchPay : BaseVModel
    {
        /// <summary>
        /// 是否选中
        /// </summary>
        private bool _ischecked;

        /// <summary>
        /// 获取或设置是否选中
        /// </summary>
        public bool IsChecked
        {
            get { return _ischecked; }
            // Notification is raised on every set, even when the value is unchanged.
            set { _ischecked = value; this.OnPropertyChanged("IsChecked"); }
        }

        /// <summary>
        /// Kept apart from _ischecked; nothing here keeps the two flags opposite, so callers must
        /// set both.
        /// </summary>
        private bool _isUnChecked;
        /// <summary>
        /// 是否未选中
        /// </summary>
        public bool IsUnChecked
        {
            get { return _isUnChecked; }
            set { _isUnChecked = value; this.OnPropertyChanged("IsUnChecked"); }
        }

        /// <summary>
        /// 是否打开
        /// </summary>
        private bool _isOpen;
        /// <summary>
        /// 获取或设置是否打开
        /// </summary>
        public bool IsOpen
        {
            get { return _isOpen; }
            set { _isOpen = value; this.OnPropertyChanged("IsOpen"); }
        }

        private System.Windows.Visibility _contentVb;
        /// <summary>
        /// 展示内容的显示方式
        /// </summary>
        public System.Windows.Visibility ContentVb
        {
            get { return _contentVb; }
            set { _contentVb = value; OnPropertyChanged("ContentVb"); }
        }

        /// <summary>
        /// Holds a Visibility rather than a bool, so a view can bind it straight to an element's
        /// Visibility.
        /// </summary>
        private System.Windows.Visibility _isSupport;
        /// <summary>
        /// 是否支持联机支付
        /// </summary>
        public System.Windows.Visibility IsSupport
        {
            get { return _isSupport; }
            set { _isSupport = value; OnPropertyChanged("IsSupport"); }
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        public override void LoadData()
        {
        }
    }
}
