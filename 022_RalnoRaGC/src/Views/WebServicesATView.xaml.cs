/*
 * Lets the user edit the AT communication credentials held by an XConfigViewModel. The constructor
 * has the view model load those credentials, binds it as DataContext and keeps the window on top.
 * OK closes with DialogResult true only when the view model's credential validation passes, and
 * Cancel closes with false. The remaining button runs the view model's communication test without
 * closing. Enter moves keyboard focus forward, and a right-click hook is added only under the
 * conditions described on VerifySpyPlugin.
 */
using DevExpress.Xpf.Core;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Lógica de interacción para WebServicesAT.xaml
    /// </summary>
    public partial class WebServicesATView : DXWindow
    {
        private XConfigViewModel _viewModel;
        public WebServicesATView(XConfigViewModel viewModel)
        {
            // This window and an icon style are passed to a DXToolWindow, but the DXToolWindow
            // instance itself is not kept.
            new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/database-internet.png",
                IconPathType = UriKind.Absolute
            });
            InitializeComponent();
            // Credentials are loaded before the view model becomes DataContext, so the first
            // binding pass already reads the loaded values.
            viewModel.LoadingATCredentials();
            _viewModel = viewModel;
            DataContext = _viewModel;
            this.Topmost = true;
            VerifySpyPlugin();
        }

        /// <summary>
        /// Hooks the right-click handler only when the "Spy Enable" app setting is true and the
        /// plugins folder holds RalnoRa.Localize.Custom.dll; otherwise the method does nothing.
        /// </summary>
        private void VerifySpyPlugin()
        {
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            bool flag = false;
            try
            {
                // A missing key leaves the flag false. A value that Convert.ToBoolean cannot parse
                // throws, and the catch also yields false.
                if (configuration.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                {
                    flag = Convert.ToBoolean(configuration.AppSettings.Settings["Spy Enable"].Value);
                }
            }
            catch
            {
                flag = false;
            }
            if (flag)
            {
                string path = "plugins";
                char directorySeparatorChar = Path.DirectorySeparatorChar;
                // The path is relative, so it resolves against the process's current working
                // directory, not the executable's folder.
                if (File.Exists(path + directorySeparatorChar.ToString() + "RalnoRa.Localize.Custom.dll"))
                {
                    base.MouseRightButtonDown += delegate
                    {
                        // The cast requires the application's main window to have a
                        // MainWindowViewModel as DataContext; otherwise the handler throws
                        // InvalidCastException.
                        MainWindowViewModel obj = (MainWindowViewModel)Application.Current.MainWindow.DataContext;
                        obj.SpyEvent.MouseDown();
                    };
                }
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter becomes forward focus navigation. The event is not marked handled.
            if (e.Key == Key.Return)
            {

                FocusNext();
            }
        }
        private void FocusNext()
        {
            TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
            // If nothing has keyboard focus, or the focused element is not a UIElement, focus
            // stays where it is. The bool result of MoveFocus is discarded.
            UIElement focusedElement = Keyboard.FocusedElement as UIElement;
            if (focusedElement != null)
            {
                _ = focusedElement.MoveFocus(request);
            }
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // If validation fails, the method returns early, leaving the dialog open and
            // DialogResult unset.
            if(!_viewModel.ValidateCommunicationSeriesCredentials())
            {
                return;
            }

            // DialogResult can only be set when the window was opened with ShowDialog, and it
            // becomes that call's return value.
            DialogResult = true;
            Close();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.TestCommunicationSeries();
        }
    }
}
