/*
 * Topmost dialog for editing update-server settings held in an XConfigViewModel supplied by the
 * caller. OK and Cancel return true or false through DialogResult. Pressing Return moves keyboard
 * focus to the next control instead of confirming, so the user can step through the fields. The
 * same config-driven right-click spy hook used by the other views is added on load.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for AutoUpdateServer.xaml
    /// </summary>
    public partial class AutoUpdateServerView
    {
        private XConfigViewModel _viewModel;

        public AutoUpdateServerView(XConfigViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            this.DataContext = _viewModel;
            // Keeps the dialog above all other windows, including the one that opened it.
            Topmost = true;
            VerifySpyPlugin();
        }

        private void VerifySpyPlugin()
        {
            //we need to get the assembly config

            var assemblyConfig =
              ConfigurationManager.OpenExeConfiguration(
                Assembly.GetExecutingAssembly().Location);

            // Stays false when the key is missing, and also when its value is not a boolean. For
            // example, "yes" makes Convert.ToBoolean throw, and the catch leaves the flag off.
            bool enableSpy = false;

            try
            {
                //find the entry in the settings and read an boolean out of it

                if (assemblyConfig.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                    enableSpy =
                        Convert.ToBoolean(assemblyConfig.AppSettings.Settings["Spy Enable"].Value);
            }
            catch
            {
                //something went wrong... we will disable the spy then
                enableSpy = false;
            }

            if (enableSpy)
            {
                // Relative path, checked against the current working directory.
                if (System.IO.File.Exists("plugins" + System.IO.Path.DirectorySeparatorChar + "RalnoRa.Localize.Custom.dll"))
                {
                    this.MouseRightButtonDown += (s, ev) => { ((MainWindowViewModel)(Application.Current.MainWindow.DataContext)).SpyEvent.MouseDown(); };
                }
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                FocusNext();
            }
        }

        private void FocusNext()
        {
            var request = new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next);
            // When the focused element is not a UIElement, or nothing has focus, Return does
            // nothing.
            UIElement elementWithFocus = System.Windows.Input.Keyboard.FocusedElement as UIElement;
            if (elementWithFocus != null)
            {
                elementWithFocus.MoveFocus(request);
            }
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // The caller tells OK from Cancel only by the returned DialogResult.
            DialogResult = true;
            Close();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
