/*
 * Lets the user choose an import source, either a folder or a .txt/.csv file, and save it through
 * a view model that the caller supplies. The window binds to that view model and sends key presses
 * to the app's shared shortcut manager. It closes only after the view model's Save reports
 * success. When the executable's config enables "Spy Enable" and a plugin file is present,
 * right-clicking forwards to the main window's spy event. The IView members give the framework a
 * fixed view id and no ribbon.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.License;
using static RalnoRa.Utils.Localization;
using WinForms = System.Windows.Forms;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for PDTDocumentDefinitionView.xaml
    /// </summary>
    public partial class PDTDocumentDefinitionView : DevExpress.Xpf.Core.DXWindow, IView
    {
        /// <summary>
        /// Supplied by the caller and never replaced; it is both the DataContext and the
        /// IView.ViewModel result.
        /// </summary>
        PDTDocumentDefinitionViewModel _viewModel;

        public PDTDocumentDefinitionView(PDTDocumentDefinitionViewModel viewModel)
        {
            // Applies the tool-window style and pack-URI icon before InitializeComponent runs; the
            // created DXToolWindow object is not kept in a field.
            new DXToolWindow(this, new DXToolWindowStyle() { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/document_text-import.png", IconPathType = UriKind.Absolute });
            this.InitializeComponent();

            _viewModel = viewModel;
            this.DataContext = _viewModel;
            // PreviewKeyDown tunnels, so the shortcut manager sees key presses before the focused
            // child control does.
            PreviewKeyDown += App.ShortcutKeyManager.KeyDownShortcut;
            VerifySpyPlugin();
        }

        private void VerifySpyPlugin()
        {
            // Opens the .config file of the executing assembly's path, so the spy setting must be
            // in that file.
            var config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);

            bool valor = false;
            // A missing key leaves the flag false; "true" or "True" enables it; a value
            // Convert.ToBoolean cannot parse, such as "yes", throws and is caught here, which also
            // gives false.
            try
            {
                if (config.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                {
                    valor = Convert.ToBoolean(config.AppSettings.Settings["Spy Enable"].Value);
                }
            }
            catch
            {
                valor = false;
            }
            if (valor)
            {
                var path = Path.Combine("plugins", "RalnoRa.Localize.Custom.dll");
                // This is a relative path, so File.Exists resolves it against the current working
                // directory, not the executable's folder.
                if (File.Exists(path))
                {
                    // The cast to MainWindowViewModel runs on every right-click and throws if the
                    // main window's DataContext has another type.
                    this.MouseRightButtonDown += (s, e) =>
                    {
                        ((MainWindowViewModel)Application.Current.MainWindow.DataContext).SpyEvent.MouseDown();
                    };
                }
            }
        }

        #region IView Members

        event EventHandler<RalnoRa.Framework.ViewClosedEventArgs> ViewClosed;
        /// <summary>
        /// Handlers are always added; they are only removed once ViewClosed already has a
        /// subscriber.
        /// </summary>
        event EventHandler<RalnoRa.Framework.ViewClosedEventArgs> IView.ViewClosed
        {
            add
            {
                ViewClosed += value;
            }
            remove
            {
                if (ViewClosed != null)
                {
                    lock (ViewClosed)
                    {
                        ViewClosed -= value;
                    }
                }
            }
        }


        object IView.Ribbon
        {
            get { return null; }
        }

        string IView.ViewId
        {
            get { return "PDTDocumentDefinitionView"; }
        }

        void IView.Show()
        {
            this.Show();
        }

        /// <summary>
        /// The entity argument is ignored; both Show overloads just open the window non-modally.
        /// </summary>
        void IView.Show(object Entity)
        {
            this.Show();
        }

        void IView.Close()
        {
            this.Close();
        }

        ViewModelBase IView.ViewModel { get { return _viewModel; } }


        public RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.Entity; }
        }
        #endregion

        private void ButtonOpenPath_Click(object sender, RoutedEventArgs e)
        {
            // IsDirectory picks a folder browser or a file picker. Either way only the OK result
            // writes the chosen path into importFile.Text; cancelling leaves it unchanged.
            if (_viewModel.IsDirectory)
            {
                var opf = new WinForms.FolderBrowserDialog();
                opf.ShowNewFolderButton = true;
                // The dialog text comes from the localization table by numeric id.
                opf.Description = RalnoRa.Utils.Localization.Language.Translate(37870);
                if (opf.ShowDialog() == WinForms.DialogResult.OK)
                    importFile.Text = opf.SelectedPath;
            }
            else
            {
                var opf = new WinForms.OpenFileDialog();
                // Offers .txt and .csv files under one filter entry, and the dialog starts at the
                // C: drive root each time.
                opf.Filter = "Files (*.txt, *.csv) | *.txt; *.csv";
                opf.InitialDirectory = @"C:\";
                opf.Title = RalnoRa.Utils.Localization.Language.Translate(34112);
                if (opf.ShowDialog() == WinForms.DialogResult.OK)
                    importFile.Text = opf.FileName;
            }
        }

        private void btsave_Click(object sender, RoutedEventArgs e)
        {
            // When Save returns false the window stays open with its current input.
            if (_viewModel.Save())
                this.Close();
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without calling the view model at all.
            this.Close();
        }

    }
}
