/*
 * Code-behind for a WPF page whose constructor does nothing beyond loading its XAML-declared
 * content.
 */
using System.Windows;

namespace TelteTix.Billards.PC.Views
{
    using System.Windows.Controls;
    public partial class SdSettlementView : Page
    {

        public SdSettlementView()
        {
            this.InitializeComponent();
        }
    }
}
