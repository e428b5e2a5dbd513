using System.Windows;

namespace RalnoRa.GC.Launcher
{
    /// <summary>
    /// Shown while the update files are applied; closed by the launcher when they are done.
    /// </summary>
    public partial class PleaseWait : Window
    {
        public PleaseWait()
        {
            InitializeComponent();
        }
    }
}
