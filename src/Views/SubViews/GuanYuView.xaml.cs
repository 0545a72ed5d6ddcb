/*
 * Window bound to the GuanYuVModel it is given; it can be dragged with a single left click and
 * closed from the view model through a shared action.
 */
using System;
using System.Windows;
using TelteTix.Billards.PC.ViewModels.SubViewModels;

namespace TelteTix.Billards.PC.Views.SubViews
{
    /// <summary>
    /// GuanYuView.xaml 的交互逻辑
    /// </summary>
    public partial class GuanYuView : Window
    {
        public GuanYuVModel GyViewModel;
        public GuanYuView(GuanYuVModel guanyuvmodel)
        {
            InitializeComponent();
            // CloseWinAction is static, so the view model closes whichever window was constructed
            // most recently.
            GuanYuVModel.CloseWinAction = new Action(CloseWindow);
            this.DataContext = guanyuvmodel;
        }


        public void CloseWindow()
        {
            // Dispatcher.Invoke lets the close request come from any thread, and the caller waits
            // until the close has run.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.Close();
            }));
        }

        private void MouseLeftButtonDownEvert(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a single click starts a drag; the second click of a double click is ignored.
            if (e.ClickCount == 1)
            {
                this.DragMove();
            }
        }
    }
}
