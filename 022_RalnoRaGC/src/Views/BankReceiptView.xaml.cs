/*
 * Hosts the bank receipt screen and connects its view model to the UI. The constructor subscribes
 * to the view model's request events, and each handler then opens a dialog, reads or writes the
 * grid layout, or returns data from the grid. Two layout snapshots are taken as base64 strings:
 * the dock layout at construction, kept as the default settings, and the receipt grid layout on
 * first load, kept as the original grid settings. User settings are saved to the stored record of
 * whichever view is applied. The customer payment status import reads an XML report, lets the user
 * confirm it, and then runs the view model's processing as a registered background process.
 */
using DevExpress.Spreadsheet;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Xpf.PivotGrid;
using DevExpress.Xpf.RichEdit;
using DevExpress.Xpf.Spreadsheet;
using ICSharpCode.AvalonEdit;
using MahApps.Metro;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports;
using RalnoRa.GC.Utils;
using FenbeRo.ImplementationCPSR;
using RalnoRa.GC.Utils.WaitingDialog;
using CustomerPaymentStatusReport = FenbeRo.ImplementationCPSR.CustomerPaymentStatusReport;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Data;
using RalnoRa.GC.Views.CustomControls;
using RalnoRa.Utils;
using RalnoRa.Utils.BackgroundProcess;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;
using Newtonsoft.Json;
using RalnoRa.Presenter;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// BankReceiptView
    /// </summary>
    public partial class BankReceiptView : UserControl, IView<BankReceiptViewModel>, IViewConfig
    {
        private BankReceiptViewModel _viewModel;
        private EntityModelSettings _defaultSettings;
        private string _originalGridSettings;

        /// <summary>
        /// BankReceiptView
        /// </summary>
        public BankReceiptView(BankReceiptViewModel viewModel)
        {
            // InitializeComponent must run first, because it sets uiLayoutManager and the other
            // named fields used below.
            this.InitializeComponent();
            _viewModel = viewModel;

            // Snapshots the dock layout before any user settings are restored, so _defaultSettings
            // holds the layout as designed and LoadSettings can fall back to it.
            using (MemoryStream stm = new MemoryStream())
            {
                uiLayoutManager.SaveLayoutToStream(stm);
                _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(stm.ToArray()), uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());
            }

            // Sets the DataContext before the handlers are attached, so bindings resolve against
            // the same view model the events come from.
            this.DataContext = _viewModel;

            _viewModel.ViewBankReceiptHistory += viewModelViewBankReceiptHistory;
            _viewModel.PrintLayoutOptsRequest += _viewModel_PrintLayoutOptsRequest;
            _viewModel.RequestMailSelection += _viewModel_RequestMailSelection;
            _viewModel.ShowCustomerPaymentStatusReport += _viewModel_ShowCustomerPaymentStatusReport;
            _viewModel.ShowPaymentStatusNotificationConfigView += _viewModel_ShowPaymentStatusNotificationConfigView;
            _viewModel.QuickFilterRequest += viewModel_QuickFilterRequest;
            _viewModel.ManageFiltersRequest += viewModel_ManageFiltersRequest;
            _viewModel.GetVisibleDataRequest += viewModel_GetVisibleDataRequest;
            _viewModel.SaveActualFilterRequest += viewModel_SaveActualFilterRequest;
            _viewModel.SetGridSettings += _viewModel_SetGridSettings;
            _viewModel.UpdateViewRequest += viewModel_UpdateViewRequest;
            _viewModel.GetLayoutSettings += _viewModel_GetLayoutSettings;
            _viewModel.ManageViewsRequest += viewModel_ManageViewsRequest;
            _viewModel.SaveActualViewRequest += viewModel_SaveActualViewRequest;
            _viewModel.GetOriginalGridSettings += _viewModel_GetOriginalGridSettings;
            _viewModel.NewPrintLayoutRequest += viewModel_NewPrintLayoutRequest;

            // Grid column naming, the original grid snapshot and settings restore wait for Loaded,
            // when the grid has its columns.
            Loaded += View_Loaded;
        }

        /// <summary>
        /// Finalizer that detaches every handler attached in the constructor. It returns early when
        /// no view model was assigned.
        /// </summary>
        ~BankReceiptView()
        {
            if (_viewModel == null) return;
            _viewModel.ViewBankReceiptHistory -= viewModelViewBankReceiptHistory;
            _viewModel.PrintLayoutOptsRequest -= _viewModel_PrintLayoutOptsRequest;
            _viewModel.RequestMailSelection -= _viewModel_RequestMailSelection;
            _viewModel.ShowCustomerPaymentStatusReport -= _viewModel_ShowCustomerPaymentStatusReport;
            _viewModel.ShowPaymentStatusNotificationConfigView -= _viewModel_ShowPaymentStatusNotificationConfigView;
            _viewModel.QuickFilterRequest -= viewModel_QuickFilterRequest;
            _viewModel.ManageFiltersRequest -= viewModel_ManageFiltersRequest;
            _viewModel.GetVisibleDataRequest -= viewModel_GetVisibleDataRequest;
            _viewModel.SaveActualFilterRequest -= viewModel_SaveActualFilterRequest;
            _viewModel.SetGridSettings -= _viewModel_SetGridSettings;
            _viewModel.UpdateViewRequest -= viewModel_UpdateViewRequest;
            _viewModel.GetLayoutSettings -= _viewModel_GetLayoutSettings;
            _viewModel.ManageViewsRequest -= viewModel_ManageViewsRequest;
            _viewModel.SaveActualViewRequest -= viewModel_SaveActualViewRequest;
            _viewModel.GetOriginalGridSettings -= _viewModel_GetOriginalGridSettings;
            _viewModel.NewPrintLayoutRequest -= viewModel_NewPrintLayoutRequest;
        }

        private void _viewModel_ShowPaymentStatusNotificationConfigView(object sender, EventArgs e)
        {
            // The dialog is built from the view model's email and SMS layout lists. ConfigProvider
            // then fills its Model with the stored configuration.
            var ctrl = new PaymentStatusNotificationConfigView(_viewModel.EmailLayoutList,_viewModel.SMSLayoutList);
            var configProvider = new ConfigProvider();
            configProvider.Get(ctrl.Model);
            ctrl.Model = ctrl.Model;
            // Declared as null first so the callbacks below can capture the variable and close the
            // window once it is assigned.
            GenericDialogView window = null;
            window = new GenericDialogView(ctrl, RalnoRa.Utils.Localization.Language.Translate(41047), a =>
            {
                // When saving fails, an error is shown and the window stays open for another try.
                // Only a successful save closes it.
                if (!configProvider.Save(ctrl.Model))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, RalnoRa.Utils.Localization.Language.Translate(41047), RalnoRa.Utils.Localization.Language.Translate(41048));
                    return;
                }
                window.Close();
            }, a => { window.Close(); });
            // Shown without blocking, so this handler returns before the user confirms or cancels.
            window.Show();
        }

        private void viewModel_NewPrintLayoutRequest(object sender, NewPrintLayoutEventArgs e)
        {
            var dlg = new LayoutNameRequestView(_viewModel.LayoutList);
            // A null dialog result counts as cancel. The event args are filled and Handled set
            // only when the user confirms, so the view model can treat an unhandled event as
            // cancelled.
            if (dlg.ShowDialog() ?? false)
            {
                e.Handled = true;
                e.Name = dlg.LayoutName;
                e.ProjectType = (LayoutProjectType)dlg.ProjectType;
                e.LayoutType = (LayoutTypes)dlg.LayoutType;
            }
        }

        private void _viewModel_PrintLayoutOptsRequest(object sender, PrintLayoutOptsRequestEventArgs e)
        {
            // The dialog gets the event args themselves, so any options it sets reach the view
            // model through e after it closes.
            var dlg = new PrintingOptionsView(e);
            dlg.ShowDialog();
        }

        private void _viewModel_RequestMailSelection(object sender, RequestMailSelectionEventArgs e)
        {
            var csDialog = new EmailSelectionView(e.Entity);
            // Handled is true only when the dialog returned true. ListMailSelection is copied
            // either way, so callers should check Handled first.
            e.Handled = csDialog.ShowDialog() ?? false;
            e.ListMailSelection = csDialog.EListEmail;
        }

        private void _viewModel_ShowCustomerPaymentStatusReport(object sender, EventArgs e)
        {
            // The report's file path comes in as the sender. A sender that is not a string ends
            // the handler with nothing shown.
            string fileName = sender as string;
            if (fileName == null) return;
            CancellationTokenSource cancelWait = null;
            CustomerPaymentStatusReport document;
            try
            {
                // A waiting dialog stays up while the XML file is read.
                cancelWait = WaitingDialog.ShowWaitingDialog(RalnoRa.Utils.Localization.Language.Translate(41049));
                document = new CustomerPaymentStatusReport();
                document.ReadFromXML(fileName);
            }
            catch (Exception ex)
            {
                // On a read failure the wait is cancelled before the error message, and
                // ImportStopped is called with nulls so the view model ends the import as it would
                // for a stopped run.
                Log.Write(ex, Log.Identifier.Errors);
                ValidateCancelationToken(ref cancelWait);
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, RalnoRa.Utils.Localization.Language.Translate(37735), RalnoRa.Utils.Localization.Language.Translate(39337));
                _viewModel.ImportStopped(null, null);
                return;
            }

            // The review dialog is built before the wait is cancelled, so the waiting dialog
            // covers the construction and is gone before the modal dialog opens.
            var csDialog = new CustomerPaymentStatusReportView(document);
            ValidateCancelationToken(ref cancelWait);
            // Cancelling the review also goes through ImportStopped, the same path as a failed
            // read.
            if (!(csDialog.ShowDialog() ?? false))
            {
                _viewModel.ImportStopped(null, null);
                return;
            }

            // The document as returned by the dialog is the one processed, not the one read from
            // the file.
            CustomerPaymentStatusReport csr = csDialog.Document;

            // The question defaults to No, so SendNotifications is true only on an explicit Yes.
            _viewModel.SendNotifications = MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(41050), RalnoRa.Utils.Localization.Language.Translate(41051), MessageButton.YesNo, MessageImage.Question, MessageResult.No) == MessageResult.Yes;
           
            // MaxProgress is the total of transactions over all original payment groups. For
            // example, groups with 4 and 6 transactions give 10. The number placed in the progress
            // text is 3 when notifications are sent and 2 otherwise.
            var import = new BackgroundProcess
            {
                Name = RalnoRa.Utils.Localization.Language.Translate(41052),
                Description = RalnoRa.Utils.Localization.Language.Translate(41053),
                ProgressDescription = RalnoRa.Utils.Localization.Language.Translate(41054) + (_viewModel.SendNotifications?3:2) + RalnoRa.Utils.Localization.Language.Translate(41055),
                MaxProgress = csr.GroupHeader.OriginalPaymentInformationAndStatus.Sum(x => x.TransactionInformationAndStatus.Count),
                AllowLog = true,
                AllowCancelation = true,
                OpenLogBehavior = BackgroundProcess.OpenLogBehaviors.IfErrorExist
            };

            import.DoWork += _viewModel.ProcessCustomerPaymentStatusReport;
            import.RunWorkerCompleted += _viewModel.ImportStopped;
            // The process is registered with the manager before Start. The view model's worker
            // receives the report and the notification flag packed together in one Tuple.
            BackgroundProcessManager.Register(import);
            // Only failures to start are caught here and logged. Errors inside the work go to the
            // process log, which opens only if errors exist.
            try
            {
                var tuple = new Tuple<CustomerPaymentStatusReport, bool>(csr, _viewModel.SendNotifications);
                import.Start(tuple);
            }
            catch (Exception ex)
            {
                Log.Write(ex, Log.Identifier.Errors);
            }
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaches itself so this setup runs only on the first Loaded, even if the control is
            // loaded again.
            Loaded -= View_Loaded;

            // Columns are renamed before the grid layout is saved, so the saved layout carries
            // these names.
            this.SetGridColumnsName();

            // Captures the grid layout before LoadViews and LoadSettings can change it. Both
            // layout-request handlers return this string, and it stays null until Loaded has run.
            using (MemoryStream stm = new MemoryStream())
            {
                uiBankReceiptGrid.SaveLayoutToStream(stm);
                _originalGridSettings = Convert.ToBase64String(stm.ToArray());
            }
            _viewModel.LoadViews();

            _viewModel.OnViewLoaded();
            this.LoadSettings();
        }

        /// <summary>
        /// Passed by ref so the caller's variable is cleared after cancelling. A second call then
        /// does nothing. A source that was already cancelled is left as it is and not cleared.
        /// </summary>
        private void ValidateCancelationToken(ref CancellationTokenSource cancelWait)
        {
            if (cancelWait != null && !cancelWait.IsCancellationRequested)
            {
                cancelWait.Cancel();
                cancelWait = null;
            }
        }

        public BankReceiptViewModel ViewModel
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// View closed event
        /// </summary>
        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        /// <summary>
        /// Ribbon object
        /// </summary>
        public object Ribbon
        {
            get { return MainRibbon; }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        /// <summary>
        /// Show view
        /// </summary>
        public void Show()
        {
            Visibility = Visibility.Visible;
        }

        public void Show(object Entity)
        {

        }

        /// <summary>
        /// Close view
        /// </summary>
        public void Close()
        {
            try
            {
                // Walks up the visual host, ContentPresenter then DocumentPanel, and marks the
                // panel closed. Any other parent skips this step, and exceptions here are
                // discarded so closing always continues.
                var p = this.Parent as ContentPresenter;
                if (p != null)
                {
                    var dp = p.Parent as DocumentPanel;
                    if (dp != null)
                    {
                        dp.Closed = true;
                    }
                }
            }
            catch (Exception)
            {
            }
            // The view model is notified before listeners of ViewClosed.
            this._viewModel.OnViewClosed();
            OnViewClosed();
        }

        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                // Listeners get the view model's ViewId so they can tell which view closed.
                ViewClosedEventArgs args = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, args);
            }
        }

        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        public RalnoRa.Utils.WindowTypes Type
        {
            get { return WindowTypes.Receipt; }
        }

        private void viewModelViewBankReceiptHistory(object sender, EventArgs e)
        {
            // Shows a modal history dialog for the view model's current BankReceipt.
            var bankReceiptView = new BankReceiptHistoryView(_viewModel.BankReceipt);
            bankReceiptView.ShowDialog();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The button wired in InitializeComponent hands the receipt change to the view model.
            _viewModel.ModifyReceipt();
        }

        #region IView members

        /// <summary>
        /// Interface
        /// </summary>
        public IView Iview { get { return this; } }

        /// <summary>
        /// Default layout settings
        /// </summary>
        public EntityModelSettings DefaultSettings { get { return _defaultSettings; } }

        /// <summary>
        /// Allow including objects in custom reports
        /// </summary>
        public bool AllowIncludeReports
        {
            get { return false; }
        }

        /// <summary>
        /// Return view model
        /// </summary>
        public ViewModelBase ViewModelBase
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// Return extra fields container
        /// </summary>
        public object ExtraFieldsPanel
        {
            // Looks up the extra fields panel in the dock layout by the shared panel name. The
            // result is whatever GetItem returns for that name.
            get { return uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName); }
        }

        /// <summary>
        /// Save user settings
        /// </summary>
        public void SaveSettings()
        {
            // Saves the dock layout first, then the grid layout into the record of the applied
            // view. Any exception leaves the rest unsaved without notice.
            try
            {
                using (MemoryStream stm = new MemoryStream())
                {
                    uiLayoutManager.SaveLayoutToStream(stm);
                    Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(stm.ToArray()), UseViewId, GetSettingsId()); ;
                }
                string gridSettings;
                using (MemoryStream stm = new MemoryStream())
                {
                    uiBankReceiptGrid.SaveLayoutToStream(stm);
                    gridSettings = Convert.ToBase64String(stm.ToArray());
                }

                // With no applied view, only the dock layout is saved.
                if (!string.IsNullOrEmpty(_viewModel.AppliedView))
                {
                    // View id "0" is the default view. Its data is serialised to JSON and stored
                    // under the key "<ModelType.Name>.DefaultView" and not through the filter and
                    // view presenter.
                    if (_viewModel.AppliedView.Equals("0"))
                    {
                        // SingleOrDefault throws if more than one view has id "0". The outer catch
                        // then ends the save.
                        var view = _viewModel.Views.SingleOrDefault(v => v.ViewID.Equals("0"));
                        if (view != null)
                        {
                            view.LayoutSettings = gridSettings;

                            var dvConfig = new DefaultViewConfig(_viewModel.ModelType.Name + ".DefaultView");
                            dvConfig.ViewData = Newtonsoft.Json.JsonConvert.SerializeObject(view);
                            new DefaultViewConfigPresenter().Save(dvConfig);
                        }
                    }
                    else
                    {
                        var presenter = new FilterAndViewSettingsPresenter();
                        var filterAndView = presenter.Get(_viewModel.AppliedView);
                        if (filterAndView != null)
                        {
                            // Deserialises the stored view and writes the current grid layout into
                            // it. If deserialisation gives null, the record is saved back with its
                            // data unchanged.
                            var view = Newtonsoft.Json.JsonConvert.DeserializeObject<RalnoRa.GC.Core.Model.LayoutView>(filterAndView.FilterAndViewData);
                            if (view != null)
                            {
                                view.LayoutSettings = gridSettings;
                                filterAndView.FilterAndViewData = Newtonsoft.Json.JsonConvert.SerializeObject(view);
                            }

                            presenter.Save(filterAndView, false);
                        }
                    }
                }
            }
            catch (Exception ) { }
        }

        /// <summary>
        /// Load user settings
        /// </summary>
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // Restores the dock layout through the shared helper, passing _defaultSettings as
                // the fallback. Any failure is discarded and the current layout kept.
                Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings, UseViewId, GetSettingsId());
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Get settings id
        /// </summary>
        public string GetSettingsId()
        {
            return String.Empty;
        }

        /// <summary>
        /// Use ViewId to load and save layout settings
        /// </summary>
        public bool UseViewId
        {
            get { return false; }
        }

        /// <summary>
        /// Return dock layout manager
        /// </summary>
        public object DockLayoutManager
        {
            get { return uiLayoutManager; }
        }

        public object RootGroup
        {
            get { return uiRootGroup; }
        }
        #endregion IView members

        private void viewModel_QuickFilterRequest(object sender, EventArgs e)
        {
            // The quick filter dialog works directly on the receipt grid.
            var w = new FastFilterView(uiBankReceiptGrid, _viewModel.ModelType);
            w.ShowDialog();
        }

        private void viewModel_ManageFiltersRequest(object sender, EventArgs e)
        {
            var w = new FilterManagerView(_viewModel);
            w.ShowDialog();
        }

        private void viewModel_SaveActualFilterRequest(object sender, EventArgs e)
        {
            // Opens the filter manager with the grid's current filter so it can be saved, while
            // 704 opens it for managing the saved filters.
            var w = new FilterManagerView(_viewModel, false, _viewModel.GridFilter);
            w.ShowDialog();
        }

        private List<BankReceipt> viewModel_GetVisibleDataRequest(object sender, EventArgs e)
        {
            List<BankReceipt> brl = new List<BankReceipt>();
            // Collects receipts for the data rows returned by the helper, in the order given. Each
            // row is cast to BankReceipt, so a row of any other type throws.
            foreach (int i in Utils.Utils.GetDataRowHandles(uiBankReceiptGrid))
            {
                BankReceipt br = (BankReceipt)uiBankReceiptGrid.GetRow(i);
                brl.Add(br);
            }
            return brl;
        }

        private void SetGridColumnsName()
        {
            // Builds each column Name from its FieldName with dots replaced by underscores. A
            // leading digit gets an "f_" prefix so the name does not start with a digit. For
            // example, "Customer.Name" becomes "Customer_Name" and "1Total.Value" becomes
            // "f_1Total_Value".
            foreach (GridColumn c in uiBankReceiptGrid.Columns)
            {
                try
                {
                    int index = 0;
                    if (Int32.TryParse(c.FieldName.Substring(0, 1), out index))
                    {
                        c.Name = "f_" + c.FieldName.Replace(".", "_");
                    }
                    else
                    {
                        c.Name = c.FieldName.Replace(".", "_");
                    }
                }
                catch { }
            }
        }

        private void _viewModel_SetGridSettings(object sender, EventArgs e)
        {
            using (MemoryStream stm = new MemoryStream())
            {

                // Hands the current grid layout to the view model as a base64 string.
                uiBankReceiptGrid.SaveLayoutToStream(stm);
                _viewModel.GridSettings = Convert.ToBase64String(stm.ToArray());
            }
        }

        private void viewModel_UpdateViewRequest(object sender, EventArgs e)
        {
            // Finds the applied view by id and restores its grid layout. No matching view means no
            // change. More than one match throws from SingleOrDefault.
            var lv = _viewModel.Views.SingleOrDefault(x => x.ViewID.Equals(_viewModel.AppliedView));
            if (lv != null)
            {
                GetLayoutSettings(lv);
            }
        }

        private void GetLayoutSettings(RalnoRa.GC.Core.Model.LayoutView lv)
        {
            // LayoutSettings must be base64 of a layout saved by SaveLayoutToStream.
            using (MemoryStream stm = new MemoryStream(Convert.FromBase64String(lv.LayoutSettings)))
            {
                uiBankReceiptGrid.RestoreLayoutFromStream(stm);
                // For the default view "0", column visibility is reset from the model type's list
                // columns. Other views apply their own visible columns, taken from Details under
                // the model type's full name.
                if (lv.ViewID.Equals("0"))
                {
                    var columns = _viewModel.ModelType.GetColumns(BrowsableFlagTypes.List);
                    Framework.Column.UpdateDefaultVisility(_viewModel.ModelColumns, new List<Framework.Column>(columns));
                }
                else
                {
                    Framework.Column.UpdateVisility(_viewModel.ModelColumns, lv.Details[_viewModel.ModelType.FullName].VisibleColumns, false);
                }
                // The view's stored filter replaces the view model's grid filter after the layout
                // is restored.
                _viewModel.GridFilter = lv.AppliedFilter;
            }
        }

        private void viewModel_ManageViewsRequest(object sender, EventArgs e)
        {
            // After the manager closes, the view model's initial view id is stored under
            // "<ModelType.Name>.InitialView". This happens whatever the dialog result.
            var w = new ViewManagerView(_viewModel, _viewModel.ModelType, _viewModel.ModelType.Name + ".InitialView", true);
            w.ShowDialog();
            var config = new InitialViewConfig(_viewModel.ModelType.Name + ".InitialView");
            config.InitialViewId = _viewModel.IntialViewId;
            new InitialViewConfigPresenter().Save(config);
        }

        private string _viewModel_GetLayoutSettings(object sender, EventArgs e)
        {
            return _originalGridSettings;
        }

        private void viewModel_SaveActualViewRequest(object sender, EventArgs e)
        {
            // The save dialog reads the current layout straight from the receipt grid and uses the
            // same "<ModelType.Name>.InitialView" key as the view manager.
            var w = new SaveActualView(_viewModel, _viewModel.ModelType, uiBankReceiptGrid, _viewModel.ModelType.Name + ".InitialView");
            w.ShowDialog();
        }

        private string _viewModel_GetOriginalGridSettings(object sender, EventArgs e)
        {
            return _originalGridSettings;
        }
    }
}
