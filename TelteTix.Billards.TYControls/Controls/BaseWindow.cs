using System.Windows;

namespace TelteTix.Billards.TYControls.Controls
{
    /// <summary>
    /// The base of the program's borderless windows.
    /// </summary>
    public class BaseWindow : Window
    {
        public bool IsFullScreenMaximize { get; set; }
    }
}
