/*
 * Code-behind for a WPF page; its constructor only loads the page's XAML content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelteTix.Billards.PC.SubViews
{
    /// <summary>
    /// ChuRuKuJiLuView.xaml 的交互逻辑
    /// </summary>
    public partial class ChuRuKuJiLuView : Page
    {
        public ChuRuKuJiLuView()
        {

            InitializeComponent();
        }
    }
}
