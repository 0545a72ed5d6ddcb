using System.Windows;

namespace TelteTix.Billards.TYControls.Controls
{
    /// <summary>
    /// The base of the program's borderless windows, which draw their own title bar and buttons.
    /// </summary>
    public class BaseWindow : Window
    {
        public BaseWindow()
        {
            this.WindowStyle = WindowStyle.None;
        }

        public bool IsFullScreenMaximize { get; set; }
    }
}
