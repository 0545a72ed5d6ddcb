/*
 * Code-behind for a WPF page; the constructor only calls InitializeComponent to build the
 * XAML-declared content.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelteTix.Billards.PC.SubViews
{
    /// <summary>
    /// JiaoBanJiLuView.xaml 的交互逻辑
    /// </summary>
    public partial class JiaoBanJiLuView : Page
    {
        public JiaoBanJiLuView()
        {
            InitializeComponent();
        }
    }
}
