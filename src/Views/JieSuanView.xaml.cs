/*
 * Code-behind for the JieSuanView page; its constructor only loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using TelteTix.Billards.PC.ViewModels;

namespace TelteTix.Billards.PC.Views
{
    /// <summary>
    /// JieSuanView.xaml 的交互逻辑
    /// </summary>
    public partial class JieSuanView : Page
    {
        public JieSuanView()
        {
            InitializeComponent();
        }
    }
}
