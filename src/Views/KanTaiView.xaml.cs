/*
 * Code-behind for a WPF page that only loads its XAML content in the constructor.
 */
using System.Windows.Controls;

namespace TelteTix.Billards.PC.Views
{
    /// <summary>
    /// KanTaiView.xaml 的交互逻辑
    /// </summary>
    public partial class KanTaiView : Page
    {
        public KanTaiView()
        {
            InitializeComponent();
        }
    }
}
