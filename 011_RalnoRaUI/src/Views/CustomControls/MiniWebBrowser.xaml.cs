/*
 * Hosts a browser control inside a given window, opens the given URL after loading, and closes
 * that window from a handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace RalnoRa.UI.Views.CustomControls
{
    public partial class MiniWebBrowser : UserControl
    {
        Window _window;
        string _url;

        public MiniWebBrowser(Window window, string url)
        {
            _window = window;
            _url = url;

            InitializeComponent();

            Loaded += ViewLoaded;
        }

        void ViewLoaded(object sender, RoutedEventArgs e)
        {
            // Navigation happens on every Loaded event, not in the constructor.
            WebControl.Navigate(_url);
        }

        void Close(object sender, RoutedEventArgs e)
        {
            _window.Close();
        }
    }
}
