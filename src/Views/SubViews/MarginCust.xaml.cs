/*
 * Code-behind for a WPF page; the constructor just calls InitializeComponent for the XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelteTix.Billards.PC.Views.SubViews
{
    /// <summary>
    /// MarginCust.xaml 的交互逻辑
    /// </summary>
    public partial class MarginCust : Page
    {
        public MarginCust()
        {
            InitializeComponent();
        }
    }
}
