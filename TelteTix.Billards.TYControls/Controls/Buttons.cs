using System.Windows.Controls;

namespace TelteTix.Billards.TYControls.Controls
{
    /// <summary>
    /// The program's button.
    /// </summary>
    public class Buttons : Button
    {
    }
}
