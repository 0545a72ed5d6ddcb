/*
 * Code-behind for a WPF page whose constructor only loads its XAML-declared content.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelteTix.Billards.PC.Views
{
    public partial class WaveClockView: Page
    {
        public WaveClockView()
        {
            this.InitializeComponent();
        }
    }
}
