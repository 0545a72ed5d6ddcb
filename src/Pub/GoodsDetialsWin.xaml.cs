/*
 * Dialog window that hands its own close method to a view model and can be dragged with a single
 * left click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TelteTix.Billards.PC.ViewModels;

namespace TelteTix.Billards.PC.Pub
{
    /// <summary>
    /// GoodsDetialsWin.xaml 的交互逻辑
    /// </summary>
    public partial class GoodsDetialsWin : Window
    {
        public GoodsDetialsWin()
        {
            InitializeComponent();
            // The static CloseDialogWinAction points at the most recently constructed window,
            // letting SanDanJiLuVModel close it.
            SanDanJiLuVModel.CloseDialogWinAction = CloseWindow;
        }
        public void CloseWindow()
        {
            // Dispatcher.Invoke runs Close on the UI thread, so the action may be called from
            // another thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.Close();

            }));
        }

        private void MouseLeftButtonDownEvert(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                base.DragMove();
            }

        }
    }
}
