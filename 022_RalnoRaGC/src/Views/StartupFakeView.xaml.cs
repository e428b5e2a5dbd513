using System.Windows;
using System.Windows.Media.Animation;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The splash that StartUp shows on its own thread while the start window (StartupView) is made; StartupView opens
    /// where the splash stands once WindowLoaded has run.
    /// </summary>
    public partial class StartupFakeView : Window
    {
        public StartupFakeView()
        {
            InitializeComponent();
            WindowLoaded = (Storyboard)Resources["WindowLoaded"];
            Loaded += (sender, e) => WindowLoaded.Begin();
        }

        public Storyboard WindowLoaded { get; }

        public void ShowUpdatingMsg()
        {
            uiUpdatingMessage.Text = Language.Translate(32726);
            uiUpdatingMessage.Visibility = Visibility.Visible;
        }
    }
}
