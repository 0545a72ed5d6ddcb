/*
 * Code-behind for a WPF page that, once loaded, runs the command bound to ShangPinJiLuBtn so one
 * section is shown from the start.
 */
using System.Windows;
using System.Windows.Controls;
using TelteTix.Billards.PC.ViewModels.SubViewModels;

namespace TelteTix.Billards.PC.Views
{
    /// <summary>
    /// QiuTaiJiLuView.xaml 的交互逻辑
    /// </summary>
    public partial class QiuTaiJiLuView : Page
    {
        public QiuTaiJiLuView()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(QiuTaiJiLuView_Loaded);
        }

        /// <summary>
        /// Executes the button's command directly with its own CommandParameter, the same call a
        /// press would make, each time Loaded fires.
        /// </summary>
        void QiuTaiJiLuView_Loaded(object sender, RoutedEventArgs e)
        {
            ShangPinJiLuBtn.Command.Execute(ShangPinJiLuBtn.CommandParameter);
        }
    }
}
