/*
 * Code-behind for a WPF page whose constructor only loads the content declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelteTix.Billards.PC.Views.SubViews
{
    /// <summary>
    /// KeZhongJiLuView.xaml 的交互逻辑
    /// </summary>
    public partial class KeZhongJiLuView : Page
    {
        public KeZhongJiLuView()
        {
            InitializeComponent();
        }
    }
}
