/*
 * Code-behind for a WPF page that loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;
using TelteTix.Billards.PC.ViewModels;

namespace TelteTix.Billards.PC.Views
{
    public partial class WaiMaiView: Page
    {
        /// <summary>
        /// The constructor never assigns this public field, so it is null after construction.
        /// </summary>
        public WaiMaiVModel WMViewModel;
        public WaiMaiView()
        {
            this.InitializeComponent();
        }
    }
}
