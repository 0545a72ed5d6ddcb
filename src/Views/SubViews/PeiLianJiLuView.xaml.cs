/*
 * Code-behind for a WPF page that loads its XAML and numbers its data grid rows.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelteTix.Billards.PC.Views.SubViews
{
    /// <summary>
    /// PeiLianJiLuView.xaml 的交互逻辑
    /// </summary>
    public partial class PeiLianJiLuView : Page
    {
        public PeiLianJiLuView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// GetIndex counts from zero, so adding one labels the rows 1, 2, 3 and onward.
        /// </summary>
        private void MyDataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = e.Row.GetIndex() + 1;
        }
    }
}
