using System.Windows.Controls;
using System.Windows;

namespace TelteTix.Billards.PC.Views
{
    /// <summary>
    /// Interaction logic for InventoryView.xaml
    /// </summary>
    public partial class InventoryView : Page
    {
        /// <summary>
        /// Loads the XAML layout, which must happen before any named element is touched.
        /// </summary>
        public InventoryView()
        {
            this.InitializeComponent();
        }
    }
}
