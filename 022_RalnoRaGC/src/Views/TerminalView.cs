/*
 * Hosts the editor for one terminal's settings and forwards most user actions to a
 * TerminalViewModel. The constructor records the initial dock layout as a Base64 default before
 * anything changes it. The Loaded handler then restores the saved layout and finishes setting up
 * the grids. Grid, button and double-click handlers check the protection state, prepare the view
 * model, open a modal dialog and commit only when the dialog is confirmed. Two flags make sure the
 * grid editors and validators are attached only once. Layout state goes out through SaveSettings
 * and comes back through LoadSettings, both through Utils.Utils.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using Microsoft.Win32;
using RalnoRa.CupponPrinting;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Views.CustomControls;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Extensions = RalnoRa.GC.Utils.Extensions;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for TerminalView.xaml
    /// </summary>
    public partial class TerminalView : UserControl, IView<TerminalViewModel>
    {
        private TerminalViewModel _viewModel;
        /// <summary>
        /// Default layout captured at construction; LoadSettings passes it to
        /// Utils.Utils.RestoreLayout along with the view model.
        /// </summary>
        private EntityModelSettings _defaultSettings;

        /// <summary>
        /// Set once the doc print config grid has its delete button and validators, so later
        /// selection changes do not attach them again.
        /// </summary>
        private bool _flag = false;
        /// <summary>
        /// Same one-time guard for the doc defaults grid's delete button column.
        /// </summary>
        private bool _flag2 = false;

        public TerminalView()
        {
            InitializeComponent();
            // The layout is serialized right after InitializeComponent, so the stored defaults are
            // the layout as declared, before any restore or panel removal.
            var stream = new MemoryStream();
            uiLayoutManager.SaveLayoutToStream(stream);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(System.Convert.ToBase64String(stream.ToArray()), uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());
            Loaded += View_Loaded;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the default layout is taken while
        /// POSModePanel is still present.
        /// </summary>
        public TerminalView(TerminalViewModel viewModel) : this()
        {
            _viewModel = viewModel;
            _viewModel.RequestShortcutKeys += RequestShortcutKeys;
            _viewModel.RequestTPAIngenicoConfig += RequestTPAIngenicoConfig;
            if (_viewModel.IsStartup)
            {
                // At startup the POS mode panel is removed from the dock controller completely;
                // outside startup, View_Loaded can still hide it when ShowPOSMode is false.
                uiLayoutManager.DockController.RemovePanel(POSModePanel);
            }
        }

        /// <summary>
        /// The finalizer only runs once nothing references this view, so these unsubscriptions
        /// cannot stop the view model from keeping the view alive. It does nothing when _viewModel is
        /// null, as after the parameterless constructor.
        /// </summary>
        ~TerminalView()
        {
            if (_viewModel == null) return;
            _viewModel.RequestShortcutKeys -= RequestShortcutKeys;
            _viewModel.RequestTPAIngenicoConfig -= RequestTPAIngenicoConfig;
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooks itself so this setup runs once, even if WPF raises Loaded again after the
            // control is re-parented.
            Loaded -= View_Loaded;
            // _viewModel is dereferenced here and below, so this handler needs the view model
            // constructor to have run.
            _viewModel.OnViewLoaded();

            // The saved layout is restored before InitDokPrintersGrid adds its columns.
            LoadSettings();

            if (!_viewModel.ShowPOSMode)
            {
                POSModePanel.Visibility = Visibility.Collapsed;
            }

            var col = gcDocPrintConfig.Columns.GetColumnByFieldName("PrinterHolder");
            if (col != null)
            {
                // The PrinterHolder cells show text produced by a converter that gets the view
                // model, rather than the raw bound value.
                col.EditSettings = new TextEditSettings
                {
                    DisplayTextConverter = new PrinterHolderConverter(_viewModel)
                };
            }
            InitDokPrintersGrid();
        }

        private void RequestShortcutKeys(object sender, RequestShortcutKeysEventArgs e)
        {
            var window = new ShortcutKeysView(e, false);
            window.ShowDialog();
        }

        private void RequestTPAIngenicoConfig(object sender, RequestTPAIngenicoEventArgs e)
        {
            if (e == null || e.Terminal == null)
                return;
            // The dialog edits the terminal object from the event args through its own view model.
            var window = new TPAIngenicoConfigurationView(new TPAIngenicoConfigurationViewModel(e.Terminal));
            // ShowDialog returns a nullable bool, so only an explicit true marks the request
            // handled; false and null both leave Handled false.
            if (window.ShowDialog() == true)
            {
                e.Handled = true;
            }
            else
            {
                e.Handled = false;
            }
        }

        public TerminalViewModel ViewModel => _viewModel;

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        /// <summary>
        /// Object, welches zur Nutzung des RibbonControl benötigt wird.
        /// </summary>
        public object Ribbon => MainRibbon;

        /// <summary>
        /// ID diese Views
        /// </summary>
        public string ViewId => _viewModel.ViewId;

        public void Show()
        {
            SetBinding();
            Visibility = Visibility.Visible;
            // With no entity, the view model is asked to start a new one.
            _viewModel.NewEntity(null);
        }

        public void Show(object Entity)
        {
            SetBinding();
            Visibility = Visibility.Visible;

            // Only two argument types have an effect: a TerminalBE is set as the current terminal,
            // and an int becomes CurrentId. Any other value just binds and shows the view.
            if (Entity is TerminalBE)
            {
                _viewModel.Terminal = (TerminalBE)Entity;
            }
            else if (Entity is int)
            {
                _viewModel.CurrentId = (int)Entity;
            }
        }

        public void Close()
        {
            try
            {
                // Marks the surrounding DocumentPanel closed only when the view sits in a
                // ContentPresenter inside one. Exceptions are swallowed so that the view model
                // notification and ViewClosed below still run.
                if (Parent is ContentPresenter CP && CP.Parent is DocumentPanel DP)
                    DP.Closed = true;
            }
            catch (Exception) { }

            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        /// <summary>
        /// Bindet das ViewModel an das User Control
        /// </summary>
        public void SetBinding()
        {
            DataContext = _viewModel;
        }

        /// <summary>
        /// Wird aufgerufen, wenn das View geschlossen wird.
        /// </summary>
        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                // The event carries the view model's ViewId, so listeners can tell which view
                // closed.
                var e = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, e);
            }
        }

        ViewModelBase IView.ViewModel => _viewModel;

        /// <summary>
        /// Typ des Fensters (AccountView, DokumentScanView, EntityView, HtmlView, ListView)
        /// </summary>
        public WindowTypes Type => WindowTypes.Listing;

        /// <summary>
        /// View welches auch immer Angezeigt wird.
        /// </summary>
        public IView Iview => this;

        public object RootGroup => uiRootGroup;

        public EntityModelSettings DefaultSettings
        {
            get { return _defaultSettings; }
        }

        public bool AllowIncludeReports => false;

        public object DockLayoutManager
        {
            get { return uiLayoutManager; }
        }

        /// <summary>
        /// Das View Model dieses Views
        /// </summary>
        public ViewModelBase ViewModelBase
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// LayoutPanel zu welchem neue Felder hinzugefügt werden k[ennen.
        /// </summary>
        public object ExtraFieldsPanel
        {
            get { return uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName); }
        }

        /// <summary>
        /// Speichert die Konfiguration des View in der Datenbank.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                // Same Base64 layout format as the defaults taken in the constructor. Any
                // exception is swallowed, so a failed save never reaches the caller.
                var stream = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(stream);
                Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, System.Convert.ToBase64String(stream.ToArray()), false, null);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Lädt die Konfiguration des View aus der Datenbank.
        /// </summary>
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // The defaults are passed along with loadMode, which is All unless the caller
                // narrows it. Failures are ignored and the current layout stays.
                Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings, false, null);
            }
            catch (Exception) { }
        }

        public string GetSettingsId()
        {
            return string.Empty;
        }

        /// <summary>
        /// Sagt ob die View-Einstellungen anhand ihrer View-ID geladen und gespeichert werden soll oder auf den Typ angewendet werden sollen
        /// </summary>
        public bool UseViewId => false;

        private void gcDocPrintConfig_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            if (_flag == false)
            {
                // A Delete button is added to the NumCopies editor. The text stays editable, and
                // the default button is turned off so only this button appears.
                ButtonInfo btInfo = new ButtonInfo
                {
                    GlyphKind = GlyphKind.Cancel,
                    Content = "Delete"
                };
                btInfo.Click += new RoutedEventHandler(btInfo_Click);
                ButtonEditSettings buttonSettings = new ButtonEditSettings();
                buttonSettings.AllowDefaultButton = false;
                buttonSettings.IsTextEditable = true;
                buttonSettings.Buttons.Add(btInfo);

                var col = gcDocPrintConfig.Columns.GetColumnByFieldName("NumCopies");
                if (col != null)
                {
                    col.EditSettings = buttonSettings;
                }

                // Every column gets CellValueValidate; the _flag guard below keeps these handlers
                // from piling up on later selection changes.
                foreach (var item in gcDocPrintConfig.Columns)
                {
                    item.Validate += new GridCellValidationEventHandler(CellValueValidate);
                }
                _flag = true;
            }


        }

        private void CellValueValidate(object sender, GridCellValidationEventArgs e)
        {
            // A null cell value is rejected in every column, not only NumCopies.
            if (e.Value == null)
            {
                e.IsValid = false;
            }
            else
            {
                try
                {
                    if (e.Column.FieldName == "NumCopies")
                    {
                        int num;
                        // The TryParse result is ignored; text that fails to parse leaves num at 0
                        // and is rejected. For example, "5" is valid, while "0", "100" and "abc"
                        // all show the translated error.
                        int.TryParse(e.Value.ToString(), out num);
                        if (num > 0 && num < 100)
                        {
                            e.IsValid = true;
                        }
                        else
                        {
                            e.ErrorContent = Language.Translate(38179);
                            e.IsValid = false;
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Exceptions inside validation are shown to the user instead of leaving the
                    // handler. IsValid keeps whatever value it had.
                    MessageDispatcher.Show(ex.Message);
                }
            }
        }

        void btInfo_Click(object sender, RoutedEventArgs e)
        {
            // Removes the doc print config currently selected in the view model, not necessarily
            // the row whose button was clicked.
            _viewModel.DeleteSelectedDocPrintConfig();
        }

        private void uiAddNewDocPrintConfig_Click(object sender, RoutedEventArgs e)
        {
            // While the active protection has expired, an error is shown and no dialog opens.
            if (SolroMex.IsActiveProtectionExpired)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32290), SolroMex.GetActiveProtectionRestrictionMessage(null));
                return;
            }
            // The view model is prepared before the dialog opens because the dialog is built on
            // the same view model. DialogResult null counts as cancel.
            _viewModel.NewDocPrintConfig();
            Window win = new DocPrintConfigView(_viewModel);
            win.ShowDialog();
            if (win.DialogResult.GetValueOrDefault())
            {
                _viewModel.AddDocPrintConfig();
            }

        }

        private void gcDocPrintConfig_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking with no selection does nothing. Otherwise this is the add flow with
            // SetDocPrintConfig in place of NewDocPrintConfig, and AddDocPrintConfig commits both
            // new and edited entries.
            if (_viewModel.SelectedDocPrintConfig != null)
            {
                if (SolroMex.IsActiveProtectionExpired)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32290), SolroMex.GetActiveProtectionRestrictionMessage(null));
                    return;
                }
                _viewModel.SetDocPrintConfig();
                Window win = new DocPrintConfigView(_viewModel);
                win.ShowDialog();
                if (win.DialogResult.GetValueOrDefault())
                {
                    _viewModel.AddDocPrintConfig();
                }
            }
        }

        private void AddLicense(object sender, RoutedEventArgs e)
        {
            var openFile = new OpenFileDialog
            {
                DefaultExt = ".lic",
                Filter = "Licence Files (*.lic)|*.lic"
            };
            var result = openFile.ShowDialog();
            // The license path goes to the view model only when the file dialog returns true.
            if (result == true)
            {
                var path = openFile.FileName;
                _viewModel.AddNewLicence(path);
            }
        }

        private void assignAnotherTerminalButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.SavePrintConfigToAnotherTerminal();
        }

        private void SetAllAttributeValueClick(object sender, RoutedEventArgs e)
        {

        }

        private void Validate_Description(object sender, ValidationEventArgs e)
        {
            // Only TextEdit senders are checked. IsNullOrEmpty rejects "" but lets a value of only
            // spaces, such as " ", through.
            if (sender is not null && sender is TextEdit)
            {
                if (e.Value is null || string.IsNullOrEmpty(e.Value.ToString()))
                {
                    e.ErrorContent = Language.Translate(20158);
                    // A critical error type marks the missing description as blocking; a valid
                    // value clears both the content and the type.
                    e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                    e.IsValid = false;
                }
                else
                {
                    e.ErrorContent = null;
                    e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Default;
                    e.IsValid = true;
                }
            }
        }

        private void gcDocDefaultsConfig_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            if (_flag2 == false)
            {
                ButtonInfo btInfo = new ButtonInfo
                {
                    GlyphKind = GlyphKind.Cancel,
                    Content = "Delete"
                };
                btInfo.Click += new RoutedEventHandler(btInfo_Click2);
                ButtonEditSettings buttonSettings = new ButtonEditSettings();
                buttonSettings.AllowDefaultButton = false;
                buttonSettings.Buttons.Add(btInfo);

                // The Delete button goes into the deleteButton column, which is fixed to the right
                // edge so it stays visible when the grid scrolls horizontally.
                var col = gcDocDefaultsConfig.Columns.GetColumnByFieldName("deleteButton");
                if (col != null)
                {
                    col.EditSettings = buttonSettings;
                    col.Fixed = FixedStyle.Right;
                }

                _flag2 = true;
            }
        }

        void btInfo_Click2(object sender, RoutedEventArgs e)
        {
            _viewModel.DeleteSelectedDocDefaultConfig();
        }

        private void gcDocDefaultsConfig_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Edit flow for doc defaults: nothing happens without a selection, and the protection
            // check, modal dialog and commit match the doc print config handlers.
            if (_viewModel.SelectedDocDefaultsConfig != null)
            {
                if (SolroMex.IsActiveProtectionExpired)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32290), SolroMex.GetActiveProtectionRestrictionMessage(null));
                    return;
                }
                _viewModel.SetDocDefaultsConfig();
                Window win = new DocDefaultsConfigView(_viewModel);
                win.ShowDialog();
                if (win.DialogResult.GetValueOrDefault())
                {
                    _viewModel.AddDocDefaultsConfig();
                }
            }
        }

        private void uiAddNewDocDefaultConfig_Click(object sender, RoutedEventArgs e)
        {
            if (SolroMex.IsActiveProtectionExpired)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32290), SolroMex.GetActiveProtectionRestrictionMessage(null));
                return;
            }
            _viewModel.NewDocDefaultsConfig();
            Window win = new DocDefaultsConfigView(_viewModel);
            win.ShowDialog();
            if (win.DialogResult.GetValueOrDefault())
            {
                _viewModel.AddDocDefaultsConfig();
            }

        }

        private void assignDocDefaultAnotherTerminalButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.SaveDocDefaultToAnotherTerminal();
        }

        #region DokPrinter

        private void EditDokPrinter_Click(object sender, RoutedEventArgs e)
        {
            EditDokPrinter(false);
        }

        private void uiAddNewDokPrinter_Click(object sender, RoutedEventArgs e)
        {
            EditDokPrinter(isNew: true);
        }

        private void EditDokPrinter(bool isNew)
        {
            // An existing printer can be edited only when one is selected and it belongs to the
            // terminal being shown.
            if (!isNew && (_viewModel.SelectedDokPrinter == null || _viewModel.SelectedDokPrinter.TerminalId != _viewModel.Terminal.Id))
                return;

            DokPrinter printer;
            if (isNew)
            {
                // A new printer starts out bound to the current terminal's Id.
                printer = new DokPrinter() { TerminalId = _viewModel.Terminal.Id };
            }
            else
            {
                if (_viewModel.SelectedDokPrinter == null)
                    return;
                // The dialog edits a clone, so cancelling leaves the selected printer unchanged.
                printer = _viewModel.SelectedDokPrinter.Clone();
            }
            // The default checkbox starts checked only when editing the printer whose Id is the
            // terminal's DokPrinterDefault; a new printer always starts unchecked.
            var dialog = new EditDokPrinterView(printer, !isNew && _viewModel.Terminal.TerminalMisc.DokPrinterDefault == _viewModel.SelectedDokPrinter.Id, isNew);
            // A null dialog result is treated as confirmation; only an explicit false discards the
            // changes.
            if (dialog.ShowDialog() ?? true)
            {
                _viewModel.DokPrinterEdited(printer, isNew, dialog.IsDefault);
                // After the view model applies the edit, the grid focuses the edited printer
                // object and the IsDefault expression is rebuilt for a possibly changed default.
                gcDokPrinter.View.FocusedRow = printer;
                gcDokPrinter.View.Focus();
                SetDefaultDokPrinterColumnsFix();
            }
        }

        private void DeleteDokPrinter_Click(object sender, RoutedEventArgs e)
        {
            // Delete acts only when the selected printer's TerminalId equals IniFile.Terminal.
            if (_viewModel.SelectedDokPrinter.TerminalId != IniFile.Terminal)
                return;
            _viewModel.DeleteSelectedDokPrinter();
            // Rebuilds the IsDefault column, which also resets the default if the deleted printer
            // was the default.
            SetDefaultDokPrinterColumnsFix();
        }

        private void TestDokPrinter_Click(object sender, RoutedEventArgs e)
        {
            // Same IniFile.Terminal check as delete; the test print runs on a CupponPrinter built
            // from the selected printer.
            if (_viewModel.SelectedDokPrinter.TerminalId == IniFile.Terminal)
                new CupponPrinter(_viewModel.SelectedDokPrinter).TestPrint();
        }

        private void SetDefaultDokPrinterColumnsFix()
        {
            // If the stored default Id is positive but no printer in DokTerminalPrintersList has
            // that Id, the default is reset to 0, so the grid never points at a missing row.
            if (_viewModel.Terminal.TerminalMisc.DokPrinterDefault > 0 && _viewModel.DokTerminalPrintersList.FirstOrDefault(x => x.Id == _viewModel.Terminal.TerminalMisc.DokPrinterDefault) == null)
                _viewModel.Terminal.TerminalMisc.DokPrinterDefault = 0; //refresh if deleted by assign to another

            //show IsDefault Column if there is a default selected
            var defaultcol = gcDokPrinter.Columns.GetColumnByFieldName("IsDefault");
            if (defaultcol != null)
            {
                // The unbound IsDefault column is true only for the row matching the default. For
                // example, a default of 7 gives "[Id] = 7". With 0, only a row whose Id is 0 would
                // match.
                defaultcol.UnboundExpression = "[Id] = " + _viewModel.Terminal.TerminalMisc.DokPrinterDefault;
            }
        }

        private void InitDokPrintersGrid()
        {
            // The IsDefault column from resources is inserted first, so it becomes read-only
            // together with the declared columns in the loop below.
            gcDokPrinter.Columns.Insert(0, (GridColumn)gcDokPrinter.FindResource("gcDokPrinter_column_IsDefault"));

            foreach (GridColumn column in gcDokPrinter.Columns)
            {
                column.ReadOnly = true;
            }

            // The edit, test and delete button columns are added after the read-only loop, so
            // their buttons stay clickable. The method adds columns each time it runs, and
            // View_Loaded calls it only once.
            gcDokPrinter.Columns.Add((GridColumn)gcDokPrinter.FindResource("gcDokPrinter_column_EditDokPrinter"));
            gcDokPrinter.Columns.Add((GridColumn)gcDokPrinter.FindResource("gcDokPrinter_column_TestDokPrinter"));
            gcDokPrinter.Columns.Add((GridColumn)gcDokPrinter.FindResource("gcDokPrinter_column_DeleteDokPrinter"));


            var col = gcDokPrinter.Columns.GetColumnByFieldName("DriverId");
            if (col != null)
            {
                // If the DriverId column uses a ButtonEditSettings, its default button is switched
                // off.
                if (col.EditSettings != null && col.EditSettings is ButtonEditSettings)
                {

                    ((ButtonEditSettings)col.EditSettings).AllowDefaultButton = false;
                }
            }

            // Sets the IsDefault expression once the columns are in place.
            SetDefaultDokPrinterColumnsFix();
        }

        #endregion

        private void CashMachine_ShowConfiguration_Click(object sender, RoutedEventArgs e)
        {
            ICashMachine cashMachine = _viewModel.CashMachineDriver;
            // The configuration command runs only when a cash machine driver exists and exposes
            // ShowConfigOperation; it is executed with a null parameter.
            if (cashMachine != null && cashMachine.ShowConfigOperation != null)
            {
                _viewModel.CashMachineDriver.ShowConfigOperation.Execute(null);
            }
        }
    }
}
