/*
 * Sets up the customer mailing window around a CustomerMailingViewModel and lets it run either a
 * real send or a test send. Both buttons run the view model's validations first, then disable the
 * date group, the customer group and the send button before calling SendEmails.
 * SendingEmailFinished from the view model turns those controls back on. A real send also closes
 * the window straight away, and every close saves three options through ConfigHelper and raises
 * IView.ViewClosed. A right-click hook and a module check run once in the constructor.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Entities;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for CustomerMailingView.xaml
    /// </summary>
    public partial class CustomerMailingView : DevExpress.Xpf.Core.DXWindow, IView
    {
        #region Private Members

        private RalnoRa.GC.Core.ViewModel.CustomerMailingViewModel _viewModel;

        /// <summary>
        /// The answers of the folder dialog (MainWindowViewModel.ShowFolderBrowserDialog): inside the window the name
        /// DialogResult would be the window's own result.
        /// </summary>
        private new static class DialogResult
        {
            public const RalnoRa.GC.Core.ViewModel.DialogResult Ok = RalnoRa.GC.Core.ViewModel.DialogResult.OK;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomerMailingView"/> class.
        /// </summary>
        /// <param name="ViewModel">The view model.</param>
        public CustomerMailingView(RalnoRa.GC.Core.ViewModel.CustomerMailingViewModel ViewModel)
        {
            // The icon is given as a full pack URI, which is why IconPathType is Absolute.
            DXToolWindow toolWindow = new DXToolWindow(this, new DXToolWindowStyle() { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/bill_mail_to_customer.png", IconPathType = UriKind.Absolute });

            //iniitalize the viewmodel
            this._viewModel = ViewModel;

            // Subscribed before any send can start, so the controls disabled by a send or test
            // click are always turned back on when the view model reports the end.
            this._viewModel.SendingEmailFinished += viewModel_SendingEmailFinished;

            InitializeComponent();            

            // Set after InitializeComponent so the XAML bindings resolve against the view model,
            // not against the window.
            this.DataContext = this._viewModel;

            // The three options are saved on every close, including after a successful send, under
            // the names the view model reads them back by.
            this.Closing += (sender, args) =>
            {
                ConfigHelper.Save("CustomerMailing", _viewModel.SendLiquidationWarning);
                ConfigHelper.Save("CustomerMailingDueValues", _viewModel.OnlyIncludeWithDueValues);
                ConfigHelper.Save("GenerateMBReference", _viewModel.GenerateMBReference);
            };
            // The event carries ViewId, which is the constant "MailingView", read through the
            // IView cast.
            this.Closed += (sender, args) => ViewClosed?.Invoke(this, new ViewClosedEventArgs(((IView)this).ViewId));

            VerifySpyPlugin();

            // Without the ContaCorrente licence module the GenerateMBReference control is
            // collapsed. Its view model value is still saved on close.
            if (!RalnoRa.Utils.SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.ContaCorrente))
            {
                GenerateMBReference.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region Private Methods

        private void VerifySpyPlugin()
        {
            // Opening the configuration by the executing assembly's location reads that assembly's
            // own .config file.
            System.Configuration.Configuration config =
                System.Configuration.ConfigurationManager.OpenExeConfiguration(
                    System.Reflection.Assembly.GetExecutingAssembly().Location);

            bool isSpyEnabled = false;
            // A missing key leaves the flag false. A value Convert.ToBoolean cannot parse
            // (anything other than "true"/"false", case aside) throws and is caught below, so it
            // also counts as disabled.
            try
            {
                if (config.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                {
                    isSpyEnabled = Convert.ToBoolean(config.AppSettings.Settings["Spy Enable"].Value);
                }
            }
            catch
            {
                isSpyEnabled = false;
            }

            if (isSpyEnabled)
            {
                char sep = System.IO.Path.DirectorySeparatorChar;
                // The path is relative, so File.Exists resolves it against the process's current
                // directory, e.g. "plugins\RalnoRa.Localize.Custom.dll" on Windows.
                string pluginPath = "plugins" + sep + "RalnoRa.Localize.Custom.dll";
                if (System.IO.File.Exists(pluginPath))
                {
                    // The cast requires the application's main window to have a
                    // MainWindowViewModel as DataContext when the right-click happens, not when
                    // the handler is attached.
                    this.MouseRightButtonDown += (sender, args) => { ((MainWindowViewModel)System.Windows.Application.Current.MainWindow.DataContext).SpyEvent.MouseDown(); };
                }
            }
        }

        /// <summary>
        /// Undoes exactly the three IsEnabled changes made by SendButton_Click and
        /// ButtonTesteEmailClick.
        /// </summary>
        private void viewModel_SendingEmailFinished(object sender, EventArgs e)
        {
            this.GroupLayoutDate.IsEnabled = true;
            this.GroupLayoutCustomers.IsEnabled = true;
            this.SendButton.IsEnabled = true;
        }

        #endregion

        #region IView Members

        /// <summary>
        /// Handlers are always added; they are only removed once ViewClosed already has a
        /// subscriber.
        /// </summary>
        private event EventHandler<ViewClosedEventArgs> ViewClosed;
        event EventHandler<ViewClosedEventArgs> IView.ViewClosed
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

        /// <summary>
        /// The IView members return fixed values: no ribbon, no window type, and Show(object)
        /// ignores its entity.
        /// </summary>
        public object Ribbon { get { return null; } }

        public string ViewId { get { return "MailingView"; } }

        public void Show(object Entity)
        {
        }

        public WindowTypes Type { get { return WindowTypes.None; } }

        public ViewModelBase ViewModel { get { return this._viewModel; } }

        /// <summary>
        /// Explicit so IView.Show and IView.Close go straight to the DXWindow base, showing the
        /// window without a modal loop.
        /// </summary>
        void IView.Show()
        {
            base.Show();
        }

        void IView.Close()
        {
            base.Close();
        }

        #endregion

        #region Events

        /// <summary>
        /// Handles the Click event of the SendButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            //validate the view model
            FunctionResponse result = _viewModel.CommonValidations();

            // CommonValidations always runs. The sending and PDF checks are merged into the same
            // response only when their option is set, and the single Success flag then decides.
            if (_viewModel.SendEmail)
            {
                result.Merge(_viewModel.ValidateSending());
            }

            if (_viewModel.ExportPdf)
            {
                result.Merge(_viewModel.ValidatePdfExport());
            }
            
            if (result.Success)
            {
                //disable UI while sendings
                this.GroupLayoutDate.IsEnabled = false;
                this.GroupLayoutCustomers.IsEnabled = false;
                SendButton.IsEnabled = false;

                // The argument false marks a real send, as opposed to the test send, which passes
                // true.
                _viewModel.SendEmails(false);
                // Closing right after starting the send fires the Closing handler, so the three
                // options are saved even on success.
                Close();
            }
            else
            {
                result.ShowErrorMessage(true, false);
            }
        }

        /// <summary>
        /// Handles the Click event of the ButtonTesteEmail control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonTesteEmailClick(object sender, RoutedEventArgs e)
        {
            //validate the view model
            FunctionResponse result = _viewModel.CommonValidations();

            // A test send skips ValidateSending and checks only the common rules plus the PDF
            // export rules.
            if (_viewModel.ExportPdf)
            {
                result.Merge(_viewModel.ValidatePdfExport());
            }

            if (result.Success)
            {
                this.GroupLayoutDate.IsEnabled = false;
                this.GroupLayoutCustomers.IsEnabled = false;
                SendButton.IsEnabled = false;
                // The window stays open here; the disabled controls return only through
                // viewModel_SendingEmailFinished.
                _viewModel.SendEmails(true);
            }
            else
            {
                result.ShowErrorMessage(true, false);
            }
        }

        #endregion

        private void OnSearchDirectoryButtonClicked(object sender, RoutedEventArgs e)
        {

            FolderBrowserDialogResult result =
                MainWindowViewModel.ShowFolderBrowserDialog(this,
                    new FolderBrowserEventArgs
                    {
                        Description = Language.Translate(DictionaryAreas.GC, 45563, "Pasta para exportar pdfs:"),
                        ShowNewFolderButton = true
                    });

            // With a null result, result?.DialogResult is null and never equals Ok, so a missing
            // result returns just like a cancel.
            if (result?.DialogResult != DialogResult.Ok)
            {
                return;
            }

            // A chosen path that does not exist as a directory leaves ExportDirectory as it was.
            if (!System.IO.Directory.Exists(result.SelectedPath))
            {
                return;
            }

            _viewModel.ExportDirectory = result.SelectedPath;
        }
    }
}
