// Stand-in for MahApps.Metro (not served): the start window's busy ring, a plain WPF control that draws nothing.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class ProgressRing : Control
    {
        public bool IsActive { get; set; }
    }
}
