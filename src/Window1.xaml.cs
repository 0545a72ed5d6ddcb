/*
 * Code-behind for a WPF window whose constructor does nothing beyond building the layout declared
 * in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace TelteTix.Billards.PC
{
    public partial class Window1 : Window
    {
        public Window1()
        {
            InitializeComponent();
        }
    }
}
