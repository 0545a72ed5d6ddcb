/*
 * Code-behind for a WPF page; its constructor only loads the XAML-defined content.
 */
using System.Windows.Controls;

namespace TelteTix.Billards.PC.Views.SubViews
{
    /// <summary>
    /// CheckOrderView.xaml 的交互逻辑
    /// </summary>
    public partial class CheckOrderView : Page
    {
        public CheckOrderView()
        {
            InitializeComponent();
        }
    }
}
