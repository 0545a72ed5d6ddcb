/*
 * Code-behind for a WPF page that loads its XAML and numbers data grid rows.
 */
using System.Windows.Controls;

namespace TelteTix.Billards.PC.Views
{
    /// <summary>
    /// NotifiesView.xaml 的交互逻辑
    /// </summary>
    public partial class NotifiesView : Page
    {
        public NotifiesView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Row headers are one-based: the row at index 0 is labelled 1.
        /// </summary>
        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = e.Row.GetIndex() + 1;
        }

        
    }
}
