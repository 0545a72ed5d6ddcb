/*
 * Code-behind for the JiZhangView page; its constructor only loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using TelteTix.Billards.PC.ViewModels;

namespace TelteTix.Billards.PC.Views
{
    /// <summary>
    /// JiZhangView.xaml 的交互逻辑
    /// </summary>
    public partial class JiZhangView : Page
    {
        public JiZhangView()
        {
            InitializeComponent();
        }
    }
}
