using System.Windows.Controls;

namespace TelteTix.Billards.PC.Views
{
    /// <summary>
    /// Interaction logic for SearchMemberView.xaml
    /// </summary>
    public partial class SearchMemberView : Page
    {
        /// <summary>
        /// Loads the XAML layout, so named elements exist only after this call.
        /// </summary>
        public SearchMemberView()
        {
            this.InitializeComponent();
        }
    }
}
