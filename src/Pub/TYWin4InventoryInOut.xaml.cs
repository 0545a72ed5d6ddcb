/*
 * Code-behind for a stock-in or stock-out dialog. The constructor binds the given view model, lets
 * that model close the window, titles it "出库" (out) when OperationType is true and "入库" (in)
 * otherwise, and shows a shortened goods name. A single click on the body drags the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TelteTix.Billards.PC;

namespace TelteTix.Billards.PC.Pub
{
    /// <summary>
    /// TYWin4InventoryInOut.xaml 的交互逻辑
    /// </summary>
    public partial class TYWin4InventoryInOut : Window
    {
        public TYWin4InventoryInOut(TelteTix.Billards.PC.ViewModels.InventoryVModel inventorymodel)
        {
            this.InitializeComponent();
            // The callback is static, so each newly built dialog replaces the previous one's. It
            // calls CloseWindow so that the model may invoke it from a non-UI thread.
            TelteTix.Billards.PC.ViewModels.InventoryVModel.CloseDialogWinAction = () => { this.CloseWindow(); };
            this.DataContext = inventorymodel;
            
            this.Title.Content = inventorymodel.OperationType ? "出库" : "入库";
            if (inventorymodel.SelectedGoods != null)
            {
                // A name longer than 8 characters shows its first 8 plus "...". For example, a
                // 10-character name shows 8 characters and an ellipsis.
                if (inventorymodel.SelectedGoods.Name.Length > 8)
                {
                    GoodsName.Content = inventorymodel.SelectedGoods.Name.Substring(0, 8) + "...";
                }
                else
                {
                    GoodsName.Content = inventorymodel.SelectedGoods.Name;
                }
                
            }
        }
        public void CloseWindow()
        {
            // Dispatcher.Invoke runs the close synchronously on the window's UI thread, whichever
            // thread calls this.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.Close();
            }));
        }
        private void MouseLeftButtonDownEvert(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                this.DragMove();
            }
        }
    }
}
