using System.Windows.Controls;

namespace MelsaRa.FileBackup.WinApp.UIElements.Controls
{
    /// <summary>
    /// The button of the dashboard tiles; its ContentTemplate draws the icon beside the text.
    /// </summary>
    public class PathButton : Button
    {
    }
}
