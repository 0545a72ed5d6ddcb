/*
 * Code-behind for a WPF page whose row-loading handler gives each data grid row a one-based number
 * in its header.
 */
using System.Windows.Controls;

namespace TelteTix.Billards.PC.Views
{
    /// <summary>
    /// Interaction logic for KanTaiJiLu.xaml
    /// </summary>
    public partial class KanTaiJiLu : Page
    {
        public KanTaiJiLu()
        {
            InitializeComponent();
        }
        private void MyDataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // For example, row index 0 shows header 1 and index 4 shows 5.
            e.Row.Header = e.Row.GetIndex() + 1;//这里的是从0开始的
        }
    }
}
