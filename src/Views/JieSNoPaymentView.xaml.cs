/*
 * Code-behind for a WPF page that only loads its XAML content.
 */
using System.Windows.Controls;

namespace TelteTix.Billards.PC.Views
{
    public partial class JieSNoPaymentView: Page
    {
        public JieSNoPaymentView()
        {
            this.InitializeComponent();
        }
    }
}
