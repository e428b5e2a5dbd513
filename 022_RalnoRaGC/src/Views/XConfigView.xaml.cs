/*
 * Hosts the configuration view model in a docked layout and opens the modal dialogs that the view
 * model asks for through its request events. The constructor attaches a handler to each request
 * event and takes a base64 snapshot of the layout as designed in XAML, before any user layout is
 * applied. On the first Loaded event the view model is told the view is ready, and the saved
 * layout is restored over that snapshot. Close marks the hosting document panel closed, tells the
 * view model, detaches the handlers and raises ViewClosed. Dispose and the finalizer clear the
 * view model reference, and most members then dereference it without checking for null.
 */
using DevExpress.Xpf.Docking;
using ICSharpCode.AvalonEdit;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using ViewModelBase = RalnoRa.Framework.ViewModelBase;
using System.IO;
using DevExpress.Xpf.Core;
using RalnoRa.Plugins;
using RalnoRa.GC.Reports;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Widgets;
using System.Windows.Shell;
using RalnoRa.GC.Core;
using RalnoRa.Entities;
using System.Windows.Threading;
using RalnoRa.GC.Views.CustomControls;
using RalnoRa.GC.Views.POS;
using DevExpress.Xpf.Editors;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for XConfigView.xaml
    /// </summary>
    public partial class XConfigView : UserControl, IView<XConfigViewModel>, IViewConfig, IDisposable
    {
        #region Fields
        /// <summary>
        /// Set once in the constructor and cleared by Dispose or the finalizer; every Request
        /// handler below is attached to its events.
        /// </summary>
        XConfigViewModel _viewModel;
        /// <summary>
        /// Layout as designed in XAML, captured before any saved layout is applied, and handed to
        /// RestoreLayout in LoadSettings as the default settings.
        /// </summary>
        private EntityModelSettings _defaultSettings;
        /// <summary>
        /// LoadSettings empties this group after each restore, so it stays empty while
        /// AllowIncludeReports is false.
        /// </summary>
        private TabbedGroup _reportsPanel;
        #endregion

        #region Constructors
        public XConfigView(XConfigViewModel ViewModel)
        {
            InitializeComponent();
            _viewModel = ViewModel;

            // Most dialogs receive this same view model, so their edits land directly on the
            // configuration this view shows.
            _viewModel.RequestEmailConfig += RequestEmailConfig;
            _viewModel.RequestBarcodeMask += RequestBarcodeMask;
            _viewModel.RequestWebServicesAT += RequestWebServicesAT;
            _viewModel.RequestAutoUpdateServer += RequestAutoUpdateServer;
            _viewModel.RequestAdvancedNetwork += RequestAdvancedNetwork;
            _viewModel.RequestAutoUpdate += RequestAutoUpdate;
            _viewModel.RequestPDTDocumentDefinition += RequestPDTDocumentDefinition;
            _viewModel.RequestXDRetailCommandsConfig += _viewModel_RequestXDRetailCommandsConfig;
            _viewModel.RequestFTPRepositoryConfig += _viewModel_RequestFTPRepositoryConfig;
            _viewModel.RequestEInvoicingConfig += _viewModel_RequestEInvoicingConfig;
            _viewModel.RequestAdvancedSettings += _viewModel_RequestAdvancedSettings;
            _viewModel.RequestConfigViewGenericScales += _viewModel_RequestConfigViewGenericScales;
            _viewModel.RequestSafeConfigView += (sender, args) => { CustomControls.SafeConfigView.Show(); };

            _reportsPanel = (TabbedGroup)uiLayoutManager.GetItem("reportsGroup");

            // The snapshot must be taken here, before View_Loaded calls LoadSettings; taken later,
            // it would hold the user's restored layout instead of the designed one.
            var ms = new MemoryStream();
            uiLayoutManager.SaveLayoutToStream(ms);

            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(ms.ToArray()), uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());

            Keyboard.Focus(cmbTaxRegion);

            // Restoring is put off until Loaded, when the layout manager is part of the visual
            // tree.
            Loaded += View_Loaded;
        }

        /// <summary>
        /// Opens the scales dialog with a new view model of its own; the dialog result is ignored.
        /// </summary>
        private void _viewModel_RequestConfigViewGenericScales(object sender, EventArgs e)
        {
            var configView = new ConfigGenericScalesView(new RalnoRa.ViewModel.ConfigGenericScalesViewModel());
            configView.ShowDialog();
        }

        private void _viewModel_RequestAdvancedSettings(object sender, RequestEventArgsViewModel e)
        {
            // The flags enum is edited as a long, and Source gives the control the enum type whose
            // members it lists.
            var bitwiseControlEditor = new BitwiseControl()
            {
                Source = typeof(AdvancedFlags),
                EditValue = (long)_viewModel.XConfig.OtherConfigurations.AdvancedFlags
            };

            // The action runs only on confirm: it casts the long back to AdvancedFlags and sets
            // e.Handled. Cancelling leaves the flags and Handled unchanged, so a stored value of 3
            // shows as long 3 and returns as AdvancedFlags 3 only after OK.
            var advancedSettings = new GenericDialogView(bitwiseControlEditor, RalnoRa.Utils.Localization.Language.Translate(44586), new Action<DXWindow>(dialog =>
            {
                _viewModel.XConfig.OtherConfigurations.AdvancedFlags = (Entities.AdvancedFlags)bitwiseControlEditor.EditValue;

                dialog.DialogResult = true;
                e.Handled = true;
            }), null, null, true, false);
            // SizeToContent is set to Manual so that the fixed 450 by 450 size takes effect
            // instead of sizing to the bitwise editor.
            advancedSettings.SizeToContent = SizeToContent.Manual;
            advancedSettings.Width = 450;
            advancedSettings.Height = 450;
            advancedSettings.ShowDialog();
        }

        /// <summary>
        /// Detaches the request handlers if Dispose has not already cleared the view model.
        /// </summary>
        ~XConfigView()
        {
            // A null reference means Dispose already ran, so there is nothing to detach.
            if (_viewModel == null)
                return;

            _viewModel.RequestEmailConfig -= RequestEmailConfig;
            _viewModel.RequestBarcodeMask -= RequestBarcodeMask;
            _viewModel.RequestWebServicesAT -= RequestWebServicesAT;
            _viewModel.RequestAutoUpdateServer -= RequestAutoUpdateServer;
            _viewModel.RequestAdvancedNetwork -= RequestAdvancedNetwork;
            _viewModel.RequestAutoUpdate -= RequestAutoUpdate;
            _viewModel.RequestPDTDocumentDefinition -= RequestPDTDocumentDefinition;
            _viewModel.RequestXDRetailCommandsConfig -= _viewModel_RequestXDRetailCommandsConfig;
            _viewModel.RequestFTPRepositoryConfig -= _viewModel_RequestFTPRepositoryConfig;
            _viewModel.RequestEInvoicingConfig -= _viewModel_RequestEInvoicingConfig;
            _viewModel.RequestConfigViewGenericScales -= _viewModel_RequestConfigViewGenericScales;

            _viewModel = null;
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching itself makes this run once, because WPF raises Loaded again whenever the
            // control is re-added to the visual tree, for example when its panel is re-docked.
            Loaded -= View_Loaded;

            // The view model is notified before the layout restore runs.
            _viewModel.OnViewLoaded();

            LoadSettings(LoadSettingsMode.All);
        }
        #endregion

        #region IView override/interface implementation
        /// <summary>
        /// Exposed View ViewModel
        /// </summary>
        public XConfigViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
        }

        /// <summary>
        /// Triggered when view gets closed
        /// </summary>
        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public void SetBinding()
        {
            // Bindings in the XAML resolve against the view model only after this runs, so both
            // Show overloads call it first.
            this.DataContext = _viewModel;
        }

        public void Show()
        {
            SetBinding();

            this.Visibility = Visibility.Visible;

            Keyboard.Focus(cmbTaxRegion);
        }

        public void Show(object Entity)
        {
            SetBinding();

            // The entity must be an XConfigBE; any other type makes the cast throw before the view
            // becomes visible.
            _viewModel.XConfig = (XConfigBE)Entity;

            this.Visibility = Visibility.Visible;

            Keyboard.Focus(cmbTaxRegion);
        }

        /// <summary>
        /// The steps run in order: close the hosting panel, notify the view model, detach handlers,
        /// then raise ViewClosed and drop its subscribers.
        /// </summary>
        public void Close()
        {
            try
            {
                // Only the chain ContentPresenter then DocumentPanel is recognised; under any
                // other parent nothing is marked closed and the remaining steps still run.
                var contentPresenter = this.Parent as ContentPresenter;
                if (contentPresenter != null)
                {
                    var documentPanel = contentPresenter.Parent as DocumentPanel;
                    if (documentPanel != null)
                    {
                        documentPanel.Closed = true;
                    }
                }
            }
            catch (Exception ex)
            {
            }

            _viewModel.OnViewClosed();

            _viewModel.RequestEmailConfig -= RequestEmailConfig;
            _viewModel.RequestBarcodeMask -= RequestBarcodeMask;
            _viewModel.RequestWebServicesAT -= RequestWebServicesAT;
            _viewModel.RequestAutoUpdateServer -= RequestAutoUpdateServer;
            _viewModel.RequestAdvancedNetwork -= RequestAdvancedNetwork;
            _viewModel.RequestAutoUpdate -= RequestAutoUpdate;
            _viewModel.RequestPDTDocumentDefinition -= RequestPDTDocumentDefinition;
            _viewModel.RequestXDRetailCommandsConfig -= _viewModel_RequestXDRetailCommandsConfig;
            _viewModel.RequestFTPRepositoryConfig -= _viewModel_RequestFTPRepositoryConfig;

            OnViewClosed();
            // Clearing the event means a second Close does not notify the earlier subscribers
            // again.
            ViewClosed = null;
        }

        private void OnViewClosed()
        {
            // Trigger Event
            if (ViewClosed != null)
            {
                // Subscribers are told which view closed through the view model's ViewId.
                ViewClosedEventArgs args = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, args);
            }
        }

        public object Ribbon
        {
            get
            {
                return MainRibbon;
            }
        }

        public string ViewId
        {
            get
            {
                return _viewModel.ViewId;
            }
        }


        #endregion

        #region Events
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // On Return, focus moves to the next control, except in the TextEdit named
            // txtEmailBody, where Return keeps its usual behaviour. The check compares the exact
            // type, so a subclass of TextEdit is not exempt.
            if (e.Key == Key.Return)
            {
                if (sender.GetType() != typeof(TextEdit) || !(sender as TextEdit).Name.Equals("txtEmailBody"))
                {
                    Utils.Utils.FocusNext();
                }
            }
        }

        private void RequestEmailConfig(object sender, RequestEventArgsViewModel e)
        {
            var emailConfig = new EmailConfigView(_viewModel);
            // Handled is true only when the dialog returns true; a cancelled or closed dialog
            // gives false or null, and both leave Handled false.
            e.Handled = emailConfig.ShowDialog() == true;
        }

        private void RequestBarcodeMask(object sender, RequestEventArgsViewModel e)
        {
            var barcodeMask = new BarcodeMaskView(_viewModel);
            e.Handled = barcodeMask.ShowDialog() == true;
        }

        private void RequestWebServicesAT(object sender, RequestEventArgsViewModel e)
        {
            var wsatView = new WebServicesATView(_viewModel);
            e.Handled = wsatView.ShowDialog() == true;
        }

        private void RequestAutoUpdateServer(object sender, RequestEventArgsViewModel e)
        {
            var autoUpdateServerView = new AutoUpdateServerView(_viewModel);
            e.Handled = autoUpdateServerView.ShowDialog() == true;
        }

        private void RequestAdvancedNetwork(object sender, RequestEventArgsViewModel e)
        {
            var advancedNetwork = new AdvancedNetworkConfigView(_viewModel);

            e.Handled = advancedNetwork.ShowDialog() == true;
        }

        private void RequestAutoUpdate(object sender, RequestEventArgsViewModel e)
        {
        }

        private void RequestPDTDocumentDefinition(object sender, RequestEventArgsViewModel e)
        {
            // Uses a new view model instead of this one; e.Handled is never set.
            var pdtDocumentDefinition = new PDTDocumentDefinitionView(new PDTDocumentDefinitionViewModel());
            pdtDocumentDefinition.ShowDialog();
        }

        private void _viewModel_RequestXDRetailCommandsConfig(object sender, EventArgs e)
        {
            var xDRetailCommandsConfigView = new XDRetailCommandsConfigView();
            xDRetailCommandsConfigView.ShowDialog();
        }

        private void _viewModel_RequestFTPRepositoryConfig(object sender, EventArgs e)
        {
            var ftpRepositoryView = new FTPRepositoryView();
            ftpRepositoryView.ShowDialog();
        }

        private void _viewModel_RequestEInvoicingConfig(object sender, EventArgs e)
        {
            var eInvoicingConfigView = new EInvoicingConfigView(new EInvoicingConfigViewModel());
            eInvoicingConfigView.ShowDialog();
        }
        #endregion

        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        public IView Iview
        {
            get
            {
                return this as IView;
            }
        }

        /// <summary>
        /// Returns the snapshot made in the constructor, not the layout currently shown.
        /// </summary>
        public EntityModelSettings DefaultSettings
        {
            get
            {
                return _defaultSettings;
            }
        }

        public bool AllowIncludeReports
        {
            get
            {
                return false;
            }
        }

        public ViewModelBase ViewModelBase
        {
            get
            {
                return _viewModel;
            }
        }

        public void SaveSettings()
        {
            try
            {
                // Uses the same base64 encoding as the constructor snapshot, so RestoreLayout
                // reads saved and default layouts the same way.
                var ms = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(ms);

                Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(ms.ToArray()), false, null);
            }
            catch (Exception ex)
            {
            }
        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings, false, null);

                if (_reportsPanel != null)
                {
                    // Any report tabs brought back by the restored layout are removed here.
                    _reportsPanel.Items.Clear();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// An empty id together with UseViewId being false means settings are not told apart per
        /// view instance.
        /// </summary>
        public string GetSettingsId()
        {
            return string.Empty;
        }

        public bool UseViewId
        {
            get
            {
                return false;
            }
        }

        public WindowTypes Type
        {
            get
            {
                return WindowTypes.Entity;
            }
        }

        public object RootGroup
        {
            get
            {
                return uiRootGroup;
            }
        }

        public object ExtraFieldsPanel
        {
            get
            {
                return uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName);
            }
        }

        public object DockLayoutManager
        {
            get
            {
                return uiLayoutManager;
            }
        }

        /// <summary>
        /// WelcomeHtmlType 0 opens a file picker and 1 opens a URL prompt; any other value does
        /// nothing.
        /// </summary>
        private void WelcomeHtmlPath_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
            if (_viewModel.WelcomeHtmlType == 0)
            {
                var fileDialog = new System.Windows.Forms.OpenFileDialog();
                fileDialog.Multiselect = false;
                fileDialog.Filter = "Html files (*.html;*.htm)|*.html;*.htm|All files (*.*)|*.*";
                // The picker starts on the current path, and that path is replaced only when the
                // user confirms with OK.
                fileDialog.FileName = _viewModel.WelcomeHtmlPath;

                if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && fileDialog.CheckFileExists)
                {
                    _viewModel.WelcomeHtmlPath = fileDialog.FileName;
                }
            }
            else if (_viewModel.WelcomeHtmlType == 1)
            {
                // Tag is set to the window so the OK, Cancel and Enter handlers, which get only
                // the sender, can find the window to close.
                var userControl = TryFindResource("WelcomeHtmlPathWindow") as StackPanel;
                if (userControl != null)
                {
                    var dXWindow = new DXWindow
                    {
                        Title = RalnoRa.Utils.Localization.Language.Translate(36441),
                        Content = userControl,
                        DataContext = _viewModel,
                        SizeToContent = SizeToContent.WidthAndHeight
                    };

                    new DXToolWindow(dXWindow, new DXToolWindowStyle());
                    userControl.Tag = dXWindow;

                    // On OK the typed URL becomes the welcome path; otherwise the URL field is
                    // reset to the stored path, so an abandoned edit does not show up next time.
                    if (dXWindow.ShowDialog() == true)
                    {
                        _viewModel.WelcomeHtmlPath = _viewModel.WelcomeHtmlUrlPath;
                    }
                    else
                    {
                        _viewModel.WelcomeHtmlUrlPath = _viewModel.WelcomeHtmlPath;
                    }
                }
            }
        }

        /// <summary>
        /// Setting DialogResult to true makes ShowDialog in WelcomeHtmlPath_DefaultButtonClick
        /// return true, which commits the URL.
        /// </summary>
        private void WelcomeHtmlPathWindowOk(object sender, RoutedEventArgs e)
        {
            if (sender is Button && (sender as Button).Tag is DXWindow)
            {
                var window = (sender as Button).Tag as DXWindow;
                window.DialogResult = true;
                window.Close();
            }
        }

        /// <summary>
        /// Closing without setting DialogResult makes ShowDialog return false, which reverts the
        /// URL field.
        /// </summary>
        private void WelcomeHtmlPathWindowCancel(object sender, RoutedEventArgs e)
        {
            if (sender is Button && (sender as Button).Tag is DXWindow)
            {
                var window = (sender as Button).Tag as DXWindow;
                window.Close();
            }
        }

        /// <summary>
        /// Return in the URL text box works like OK, using the window stored in that text box's
        /// Tag.
        /// </summary>
        private void WelcomeHtmlPathWindowKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && sender is TextEdit && (sender as TextEdit).Tag is DXWindow)
            {
                var window = (sender as TextEdit).Tag as DXWindow;
                window.DialogResult = true;
                window.Close();
            }
        }

        /// <summary>
        /// After this runs, the finalizer finds the view model null and returns early.
        /// </summary>
        void IDisposable.Dispose()
        {
            _viewModel?.Dispose();

            _viewModel = null;
            ViewClosed = null;
        }

        private void MBReferenceService_ShowConfiguration_Click(object sender, RoutedEventArgs e)
        {
            // With no service id set nothing opens, and when no service in the global list has a
            // matching ServiceId, FirstOrDefault gives null and nothing opens either.
            if (_viewModel.XConfig.OtherConfigurations.MBReferenceServiceId != null)
            {
                var conn = GlobalVars.GlobalListMBReferenceService.FirstOrDefault(x => x.ServiceId == _viewModel.XConfig.OtherConfigurations.MBReferenceServiceId);

                // The main application window is passed as the owner of the configuration window.
                conn?.ShowConfiguration(App.Current.MainWindow);
            }
        }

        private void ShowAdvancedOptions(object sender, RoutedEventArgs e)
        {
            _viewModel.OnRequestAdvancedSettings();
        }

        private void MobilePhoneNumber_EventButtonClick(object sender, RoutedEventArgs e)
        {
            // Several button boxes can share this handler; the sender tells which one was clicked.
            var test = (TextButtonBox)sender;

            var isSelected = false;

            // isSelected is true only for the PhoneNumber control, matched by name, and false for
            // any other sender.
            if (test.Name == PhoneNumber.Name)
                isSelected = true;

            _viewModel.ShowPhoneText(isSelected);
        }
    }
}
