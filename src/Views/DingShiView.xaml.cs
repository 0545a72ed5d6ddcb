/*
 * Code-behind for a WPF page whose constructor only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelteTix.Billards.PC.Views
{
    public partial class DingShiView: Page
    {
        public DingShiView()
        {
            this.InitializeComponent();
        }
    }
}
