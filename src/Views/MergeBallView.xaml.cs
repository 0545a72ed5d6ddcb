/*
 * Code-behind for a WPF page whose constructor just builds the XAML-declared content.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelteTix.Billards.PC.Views
{
    /// <summary>
    /// MergeBallView.xaml 的交互逻辑
    /// </summary>
    public partial class MergeBallView : Page
    {
        public MergeBallView()
        {
            InitializeComponent();
        }
    }
}
