/*
 * Code-behind for a WPF page; the constructor does nothing except call InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelteTix.Billards.PC.Views
{
    /// <summary>
    /// PeiLianView.xaml 的交互逻辑
    /// </summary>
    public partial class PeiLianView : Page
    {
        public PeiLianView()
        {
            InitializeComponent();
        }
    }
}
