/*
 * Code-behind for a WPF page that runs the command bound to JieSuanJiLuBtn each time the page
 * loads, as if the button had been clicked.
 */
using System.Windows;
using System.Windows.Controls;
using TelteTix.Billards.PC.ViewModels;
using TelteTix.Billards.TYControls.Controls;

namespace TelteTix.Billards.PC.Views
{
    public partial class JingYingJiLuView: Page
    {

        public JingYingJiLuView()
        {
            this.InitializeComponent();
            this.Loaded += JingYingJiLuView_Loaded;
        }

        void JingYingJiLuView_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF can raise Loaded again when the page rejoins the visual tree, so this command
            // may run more than once.
            JieSuanJiLuBtn.Command.Execute(JieSuanJiLuBtn.CommandParameter);
        }
    }
}
