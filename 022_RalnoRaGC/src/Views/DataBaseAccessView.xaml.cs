/*
 * Edits and checks the database connection settings in a modal dialog bound to a
 * DataBaseAccessViewModel. Testing the connection validates the form, checks connectivity and
 * whether the database exists, and records whether a restart is needed. Every field edit calls
 * RemoveError, which sets ErrorCon back to true, so OK only saves after a successful test with no
 * later edits. After saving, a pending restart can relaunch the program through the launcher and
 * shut down this process, which sets ClosingApp.
 */
using System;
using System.Linq;
using DevExpress.Xpf.Core;
using RalnoRa.Framework;
using RalnoRa.GC.Core;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for DataBaseAccessView.xaml
    /// </summary>
    public partial class DataBaseAccessView : DXWindow, IView
    {
        #region Attributes

        private readonly DataBaseAccessViewModel _viewModel;
        /// <summary>
        /// Written only by TestConection and read by OkClick; a failed connection test leaves its
        /// previous value unchanged.
        /// </summary>
        private bool _requestShutDown;
        /// <summary>
        /// Static, so it stays true for the rest of the process once a restart through the launcher
        /// has begun.
        /// </summary>
        private static bool _closingApp = false;

        #endregion

        #region Constructors

        public DataBaseAccessView(DataBaseAccessViewModel viewModel)
        {
            // Builds the DXToolWindow with the database server icon before the XAML content is
            // loaded.
            var toolWindow = new DXToolWindow(this, new DXToolWindowStyle() { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/database_server.png", IconPathType = UriKind.Absolute });
            InitializeComponent();

            _viewModel = viewModel;
            DataContext = _viewModel;
            // Runs after DataContext is set; it only adds an event handler and does not touch the
            // view model.
            VerifySpyPlugin();
        }

        /// <summary>
        /// Enables right-click forwarding to the main window's SpyEvent only when the "Spy Enable"
        /// setting is true and the plugin assembly is present. A missing key or a value that cannot
        /// be parsed leaves the feature off.
        /// </summary>
        private void VerifySpyPlugin()
        {
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            bool activable = false;
            try
            {
                if (configuration.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                {
                    // Convert.ToBoolean accepts "true" or "false" in any case; any other text
                    // throws FormatException, which the catch turns into false.
                    activable = Convert.ToBoolean(configuration.AppSettings.Settings["Spy Enable"].Value);
                }
            }
            catch
            {
                activable = false;
            }

            //Verify if plugin still exists, if not no performe action
            if (activable)
            {
                // Relative path, so it is resolved against the current working directory, not the
                // executable's folder.
                if (File.Exists("plugins" + Path.DirectorySeparatorChar + "RalnoRa.Localize.Custom.dll"))
                {
                    // The main window's DataContext is cast to MainWindowViewModel on each right
                    // click, not when the handler is attached.
                    this.MouseRightButtonDown += new MouseButtonEventHandler((object o, MouseButtonEventArgs args) =>
                    {
                        ((MainWindowViewModel)System.Windows.Application.Current.MainWindow.DataContext).SpyEvent.MouseDown();
                    });
                }
            }
        }

        #endregion

        #region Properties

        public static bool ClosingApp { get { return _closingApp; } }

        #endregion

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // If no successful test has happened since the last edit, this clears any stale status
            // messages first.
            if (_viewModel.ErrorCon)
                RemoveError();

            ErrorAllForm.Visibility = Visibility.Visible;
            if (_viewModel.ValidateConForm())
            {
               
                // ErrorCon is still true unless TestConection succeeded after the last edit, so
                // valid fields alone are not enough to save.
                if (_viewModel.ErrorCon)
                {
                    ErrorAllForm.Content = RalnoRa.Utils.Localization.Language.Translate(35941);
                    return;
                }
                else
                {
                    _viewModel.SaveIniFile();
                    // The dialog closes before the restart prompt, so the prompts appear without
                    // it.
                    Close();
                    
                    if (_requestShutDown)
                    {
                        MessageResult result = MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(35942), RalnoRa.Utils.Localization.Language.Translate(35943), MessageButton.YesNo, MessageImage.Question);
                        if (result == MessageResult.Yes)
                        {
                            _closingApp = true;
                            ProcessStartInfo processStartInfo = new ProcessStartInfo();
                            processStartInfo.FileName = "RalnoRa.GC.Launcher.exe";
                            // Only non-default file names are passed to the launcher. For example,
                            // IniFile "site.ini" with the default license gives
                            // "/IniFile=site.ini". A default ini with LicFile "a.lic" gives "
                            // /LicFile=a.lic", because appending to a null Arguments starts from
                            // an empty string.
                            if (Constant.IniFile != "xd.ini")
                                processStartInfo.Arguments = "/IniFile=" + Constant.IniFile;

                            if (Constant.LicFile != "xd.lic")
                                processStartInfo.Arguments += " /LicFile=" + Constant.LicFile;

                            Process.Start(processStartInfo);

                            Shutdown.Now(false);
                        }
                        else
                        {
                            // The user declined the restart; the settings are already saved.
                            MessageDispatcher.ViewMessage(ViewMessageImage.Info, RalnoRa.Utils.Localization.Language.Translate(35944), RalnoRa.Utils.Localization.Language.Translate(35945));
                        }
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Info, RalnoRa.Utils.Localization.Language.Translate(35944), RalnoRa.Utils.Localization.Language.Translate(35945));
                    }
                }
            }
            else
            {
               ErrorAllForm.Content = RalnoRa.Utils.Localization.Language.Translate(35946);
            }
        }
  
        private void CancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Only this path sets ErrorCon to false. Any earlier result is reset first, so a failed
        /// check keeps OK blocked.
        /// </summary>
        private void TestConection(object sender, RoutedEventArgs e)
        {
            RemoveError();

            ErrorConForm.Content = RalnoRa.Utils.Localization.Language.Translate(35947);
            // A null Foreground clears the green or red set by an earlier test and restores the
            // default color.
            ErrorConForm.Foreground = null;
            ErrorConForm.Visibility = Visibility.Visible;
            // Marks the click as handled so it does not bubble further.
            e.Handled = true;

            if (_viewModel.ValidateConForm())
            {
                if (_viewModel.TestCon())
                {
                   ErrorConForm.Content = RalnoRa.Utils.Localization.Language.Translate(35948);
                   ErrorConForm.Foreground = Brushes.Green;
                    _viewModel.ErrorCon = false;
                    InfoNameDBForm.Foreground = null;
                    InfoNameDBForm.Visibility = Visibility.Visible;

                    if (_viewModel.TestDBExists())
                    {
                        InfoNameDBForm.Content = RalnoRa.Utils.Localization.Language.Translate(35949);
                        InfoNameDBForm.Foreground = Brushes.Green;
                        // An existing database needs a restart only when the view model reports
                        // modifications. A missing database always needs one.
                        if (_viewModel.ExistModifications())
                            _requestShutDown = true;
                        else
                            _requestShutDown = false;
                    }
                    else
                    {
                        InfoNameDBForm.Content = RalnoRa.Utils.Localization.Language.Translate(35950);
                        InfoNameDBForm.Foreground = Brushes.Green;
                        _requestShutDown = true;
                    }
                        
                }
                else
                {
                    ErrorConForm.Content = RalnoRa.Utils.Localization.Language.Translate(35951);
                    ErrorConForm.Foreground = Brushes.Red;
                }
            }
            else
            {
                ErrorConForm.Content = RalnoRa.Utils.Localization.Language.Translate(35946);
                ErrorConForm.Foreground = Brushes.Red;
            }
        }

        private void TextBoxPort_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Checks only the last character of the composed text, so typing "a" is rejected and a
            // digit passes.
            if (!char.IsDigit(e.Text, e.Text.Length - 1))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Any text edit invalidates the last connection test.
        /// </summary>
        private void AnyTextChanged(object sender, TextChangedEventArgs e)
        {
            RemoveError();
        }

        private void AnyEditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            RemoveError();
        }

        /// <summary>
        /// Sets ErrorCon to true and hides all three status labels, so OK needs a new successful
        /// test.
        /// </summary>
        private void RemoveError()
        {
            _viewModel.ErrorCon = true;
	     	ErrorConForm.Content = "";
            InfoNameDBForm.Content = "";
            ErrorConForm.Visibility = Visibility.Collapsed;
            InfoNameDBForm.Visibility = Visibility.Collapsed;
            ErrorAllForm.Visibility = Visibility.Collapsed;
        }
        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        /// <summary>
        /// No ribbon is supplied for this dialog.
        /// </summary>
        public object Ribbon
        {
            get { return null; }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        /// <summary>
        /// The entity argument is ignored, and both overloads show the window modally.
        /// </summary>
        public void Show(object Entity)
        {
            ShowDialog();
        }

        public void Show()
        {
            ShowDialog();
        }

        public WindowTypes Type
        {
            get { return WindowTypes.None; }
        }

        ViewModelBase IView.ViewModel
        {
            get
            {
                return _viewModel;
            }
        }

        void IView.Close()
        {
            Close();
        }
    }
}
