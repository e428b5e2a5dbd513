using System.Windows.Controls;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// The push button of the back office's dialogs (Ok, Cancel, Apply, Save...): a Button whose
    /// caption and image are its Content.
    /// </summary>
    public class ImageButton : Button
    {
    }
}
