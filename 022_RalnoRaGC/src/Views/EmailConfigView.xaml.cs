/*
 * Code-behind for a modal DevExpress window whose bindings come from a view model passed to the
 * constructor. The constructor applies a DXToolWindow style, loads the XAML, binds the view model,
 * keeps the window on top and then may wire a right-click handler, depending on an app setting and
 * a plugin file. The OK and Cancel handlers set DialogResult and close, and a key handler turns
 * Return into a typed line break in a text editor.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views
{
    public partial class EmailConfigView : DXWindow
    {
        public EmailConfigView(Object viewModel)
        {
            new DXToolWindow(
                this, new DXToolWindowStyle()
                    {
                        IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/panel_config.png",
                        IconPathType = UriKind.Absolute
                    }
            );

            this.InitializeComponent();
            this.DataContext = viewModel;
            this.Topmost = true;
            this.VerifySpyPlugin();
        }


        void VerifySpyPlugin()
        {
            // Opens the exe configuration that belongs to the executing assembly's file location,
            // so the setting is read from that assembly's own config file.
            var configuration = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);

            var isEnable = false;
            // A missing key leaves the flag false. A value that Convert.ToBoolean can't parse (for
            // example "yes") throws a FormatException, and the catch also gives false.
            try
            {
                if (configuration.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                {
                  isEnable =Convert.ToBoolean(configuration.AppSettings.Settings["Spy Enable"].Value);
                }
            }
            catch (Exception ex)
            {
                isEnable = false;
            }
            // File.Exists resolves this relative path against the process's current directory, so
            // the handler is wired only when the setting is true and the plugin file exists there.
            var pluginsFolder = "plugins" + Path.DirectorySeparatorChar + "RalnoRa.Localize.Custom.dll";
            var fileExists = File.Exists(pluginsFolder);
            if (isEnable && fileExists)
            {
                this.MouseRightButtonDown += (sender, args) =>
                {
                    // The main window's DataContext is cast on each right-click, so this only
                    // works while that DataContext is a MainWindowViewModel.
                    var viewModel = (MainWindowViewModel) Application.Current.MainWindow.DataContext;
                    viewModel.SpyEvent.MouseDown();
                };
            }
        }

        private void TextEdit_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Marking the key handled stops the editor from acting on Return itself, and the
                // line break is inserted by hand. Example: text "ab" with the caret at 1 becomes
                // "a", NewLine, "b", with the caret at 1 + NewLine.Length (3 on Windows).
                e.Handled = true;

                var textEdit = (TextEdit) sender;
                var insertAt = textEdit.CaretIndex;

                textEdit.Text = textEdit.Text.Insert(insertAt, Environment.NewLine);
                textEdit.CaretIndex = insertAt + Environment.NewLine.Length;
            }
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult works only when the window was opened with ShowDialog, and it
            // hands true back to the caller of ShowDialog.
            this.DialogResult = true;
            this.Close();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
