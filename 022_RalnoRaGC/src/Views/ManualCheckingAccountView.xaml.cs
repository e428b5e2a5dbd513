/*
 * Code-behind for a WPF user control that lists manual checking-account entries in a DevExpress
 * grid inside a dock layout. The constructor subscribes to events from the view model and its
 * presenter. It answers them by opening modal dialogs (email selection, status reason, payment
 * details, SWIFT import) and writing the results back into the event args. On first load it
 * captures the designed dock layout as default settings before restoring any saved layout, and it
 * hands those defaults to the restore step. Keyboard handlers move focus from field to field so
 * entry can go on with Enter.
 */
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using RalnoRa.UI.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.GC.Utils;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.LayoutControl;
using System.Linq;
using RalnoRa.GC.Core.Model;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ManualCheckingAccountView.xaml
    /// </summary>
    public partial class ManualCheckingAccountView : UserControl, IView<ManualCheckingAccountViewModel>, IViewConfig
    {

        /// <summary>
        /// Snapshot of the layout as designed in XAML, taken once in View_Loaded before saved
        /// settings are applied; it is null until the first Loaded event.
        /// </summary>
        private EntityModelSettings _defaultSettings;
        /// <summary>
        /// Presenter taken from the view model and cast to the concrete type; the view uses it to
        /// subscribe to its payment-details and status-reason request events.
        /// </summary>
        private ManualCheckingAccountPresenter _presenter;
        private ManualCheckingAccountViewModel _viewModel;


        /// <summary>
        /// All subscriptions are made here, before the view is shown; the finalizer removes the
        /// same six handlers.
        /// </summary>
        public ManualCheckingAccountView(ManualCheckingAccountViewModel viewModel)
        {
            this.InitializeComponent();
            _viewModel = viewModel;
            _presenter = _viewModel.Presenter as ManualCheckingAccountPresenter;
            _viewModel.RequestMailSelection += _viewModel_RequestMailSelection;
            _viewModel.ShowSwiftImportRequest += ShowSwiftImportRequest;
            _viewModel.ManualCADataChanged += _viewModel_ManualCADataChanged;
            _presenter.DocumentPaymentDetailsRequest += _presenter_DocumentPaymentDetailsRequest;
            _presenter.DocumentStatusReasonRequest += _presenter_DocumentStatusReasonRequest;
	        _viewModel.OnDocumentInitialized += _viewModel_OnDocumentInitialized;

            // Layout capture and settings restore wait for the Loaded event; View_Loaded detaches
            // itself, so this work runs only once per instance.
            this.Loaded += new RoutedEventHandler(View_Loaded);
        }

        /// <summary>
        /// Detaches the handlers added in the constructor, returning early when no view model was
        /// assigned.
        /// </summary>
        ~ManualCheckingAccountView()
        {
            if (_viewModel == null) return;
            _viewModel.RequestMailSelection -= _viewModel_RequestMailSelection;
            _viewModel.ShowSwiftImportRequest -= ShowSwiftImportRequest;
            _viewModel.ManualCADataChanged -= _viewModel_ManualCADataChanged;
            _presenter.DocumentPaymentDetailsRequest -= _presenter_DocumentPaymentDetailsRequest;
            _presenter.DocumentStatusReasonRequest -= _presenter_DocumentStatusReasonRequest;
            _viewModel.OnDocumentInitialized -= _viewModel_OnDocumentInitialized;
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // A new RoutedEventHandler over the same method compares equal to the one added, so
            // this removal works and later Loaded events (for example after re-docking) do not
            // repeat the setup.
            this.Loaded -= new RoutedEventHandler(View_Loaded);

            using (MemoryStream stream = new MemoryStream())
            {
                // Saving before LoadSettings lets the defaults record the XAML arrangement, panel
                // names and panel count rather than a restored user layout.
                this.uiLayoutManager.SaveLayoutToStream(stream);

                _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(stream.ToArray()), RalnoRa.GC.Utils.Extensions.GetPanelsName(this.uiLayoutManager), RalnoRa.GC.Utils.Extensions.GetPanelsCount(this.uiLayoutManager));
            }

            // Order matters: the view model is notified first, then the saved layout is restored
            // using the defaults just captured, then linked docks are checked.
            _viewModel.OnViewLoaded();
            LoadSettings();

            _viewModel.CheckLinkedDock();

            //Foco inicial
            uiManualCAView.Focus();
        }

        #region IView<ManualCheckingAccountViewModel> Members

        public object Ribbon
        {
            get { return MainRibbon; }
        }

        public String ViewId
        {
            get { return _viewModel.ViewId; }
        }

        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// Raised at the end of Close with the view id, so the host can release this view.
        /// </summary>
        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public WindowTypes Type
        {
            get { return WindowTypes.Sale; }
        }

        public ManualCheckingAccountViewModel ViewModel
        {
            get { return _viewModel; }
        }

        #endregion

        #region IView Members

        public void Show()
        {

        }

        /// <summary>
        /// Marks the hosting DocumentPanel as closed when this control sits in a ContentPresenter
        /// inside one. Exceptions there are swallowed so that the view model is still notified and
        /// ViewClosed still fires.
        /// </summary>
        public void Close()
        {
            try
            {
                var contentPresenter = this.Parent as ContentPresenter;
                if (contentPresenter != null)
                {
                    var wrapDocumentPanel = contentPresenter.Parent as DevExpress.Xpf.Docking.DocumentPanel;
                    if (wrapDocumentPanel != null)
                        wrapDocumentPanel.Closed = true;
                }

               }
            catch (Exception)
            {

            }
            _viewModel.OnViewClosed();
            if (this.ViewClosed != null)
                this.ViewClosed(this, new ViewClosedEventArgs(_viewModel.ViewId));
        }

        public void Show(object Entity)
        {

        }

        #endregion
        public void ShowEntity(object sender, RoutedEventArgs e)
        {
        }

        #region IView Members

        public IView Iview
        {
            get { return this; }
        }

        #endregion

        #region IView Members




        /// <summary>
        /// Enter in the amount field moves focus on to the extra tables source.
        /// </summary>
        private void uiAmount_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                //Utilizar este campo 
                uiExtraTablesSource.Focus();
            }
        }

        private void uiSaveCA_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                _viewModel.SaveEntity(null);
            }
        }

        private void uiSaveCA_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.SaveEntity(null);
        }

        /// <summary>
        /// Plain Enter moves focus to the emission date. Ctrl+Enter toggles grouping by entity,
        /// which in turn fires uiEntityGrouping_Checked or Unchecked. Key.Enter and Key.Return are
        /// the same WPF value, so either test matches the Enter key.
        /// </summary>
        private void CheckEdit_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Enter || e.Key == Key.Return) && Keyboard.Modifiers != ModifierKeys.Control)
            {
                //Foco na data
                uiEmissionDateValue.Focus();
            }
            //Ctrl + Enter - Agrupar os dados por pessoa
            if (e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // IsChecked is nullable; a null state counts as unchecked and so becomes checked.
                if (uiEntityGrouping.IsChecked.GetValueOrDefault())
                    uiEntityGrouping.IsChecked = false;
                else
                    uiEntityGrouping.IsChecked = true;
            }
        }

        /// <summary>
        /// Customer editing is requested only when the view model has a non-empty AccountId.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.AccountId != "")
            {
                _viewModel.EditCustomerInfo();
            }
        }

        #endregion


        /// <summary>
        /// Looks up the extra-fields layout item in the dock layout manager by the shared panel
        /// name.
        /// </summary>
        public object ExtraFieldsPanel
        {
            get { return this.uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName); }
        }


        /// <summary>
        /// Enter without Shift is consumed and moves focus to the save button. Shift+Enter is left
        /// to the text box, so the observations field can still take a line break.
        /// </summary>
        private void uiObs_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                if (Keyboard.Modifiers != ModifierKeys.Shift)
                {
                    e.Handled = true;
                    this.uiSaveCA.Focus();
                }
            }
        }

        /// <summary>
        /// Re-reads the grid's bound data whenever the view model reports a change.
        /// </summary>
        private void _viewModel_ManualCADataChanged(object sender, EventArgs e)
        {
            uiManualCAGrid.RefreshData();
        }

        private void uiEntityGrouping_Checked(object sender, RoutedEventArgs e)
        {
            //Agrupar por pessoa
            uiManualCAGrid.GroupBy("EntityName");
            // Expanding every group keeps all rows visible right after grouping.
            uiManualCAGrid.ExpandAllGroups();
        }

        private void _viewModel_OnDocumentInitialized(object sender, EventArgs e)
        {
            //Foco no tipo de documento
            uiDocumentTypeValue.Focus();
        }

        private void uiEntityGrouping_Unchecked(object sender, RoutedEventArgs e)
        {
            //Desagrupar por pessoa
            uiManualCAGrid.UngroupBy("EntityName");
        }

        private void uiExtraTableSearch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                //Utilizar este campo 
                uiObs.Focus();
            }
        }

        /// <summary>
        /// Shows the email selection dialog for the event's entity, and Handled mirrors its result,
        /// with null counting as false. Each selected entry is split on the "  -  " separator and
        /// its second part is kept; for example, "X  -  Y" yields "Y".
        /// </summary>
        private void _viewModel_RequestMailSelection(object sender, RequestMailSelectionEventArgs e)
        {

            var selectionView = new EmailSelectionView(e.Entity);
            e.Handled =selectionView.ShowDialog().GetValueOrDefault();
            if (e.Handled)
            {
                List<string> listMailSelection = new List<string>();
                foreach (string s in selectionView.EListEmail)
                {
                    listMailSelection.Add(s.Split(new string[] { "  -  " }, StringSplitOptions.None)[1]);
                }
                e.ListMailSelection = listMailSelection;
            }
        }

        /// <summary>
        /// Double-clicking passes the selected grid row to the view model as SelectedManualCA;
        /// nothing happens when no row is selected.
        /// </summary>
        private void uiManualCAView_RowDoubleClick(object sender, RowDoubleClickEventArgs e)
        {
            if (uiManualCAGrid.SelectedItem != null)
            {
                _viewModel.SelectedManualCA = (ManualCheckingAccount)uiManualCAGrid.SelectedItem;
            }
        }

        /// <summary>
        /// Asks the user for a status reason of at most e.TextMaxLength characters. Only a
        /// confirmed dialog sets Handled and the reason; a cancelled one leaves the args untouched.
        /// </summary>
        private void _presenter_DocumentStatusReasonRequest(object sender, DocumentStatusReasonRequestEventArgs e)
        {
            var view = new TextRequestView(title: RalnoRa.Utils.Localization.Language.Translate(33968), description: RalnoRa.Utils.Localization.Language.Translate(33969), textMaxLength: e.TextMaxLength);
            if (view.ShowDialog().GetValueOrDefault())
            {
                e.Handled = true;
                e.StatusReason = view.Text;
            }

        }

        private void _presenter_DocumentPaymentDetailsRequest(object sender, DocumentPaymentDetailsRequestEventArgs e)
        {

            // The payment dialog works on the current document model and starts with the
            // document's currency selected.
            PaymentDetailsViewModel paymentDetailsViewModel = new PaymentDetailsViewModel(_viewModel.Model);
            paymentDetailsViewModel.SelectedCurrency = _viewModel.Model.Currency;

            var view = new PaymentDetailsView(paymentDetailsViewModel);
            if (view.ShowDialog().GetValueOrDefault())
            {
                // On confirmation both the chosen payment details and the dialog's view model go
                // back through the args.
                e.Handled = true;
                e.PaymentDetails = paymentDetailsViewModel.PaymentDetailsList;
                e.ViewModel = paymentDetailsViewModel;
            }

        }

        private void ShowSwiftImportRequest(object sender, EventArgs e)
        {
            // The presenter is cast to ISwiftImport for the import dialog, and the dialog's result
            // is not used.
            var view = new SwiftImportApplyView((ISwiftImport)_viewModel.Presenter);

            view.ShowDialog();
        }

        #region IViewConfig Members

        /// <summary>
        /// Null until the first Loaded event has captured the layout.
        /// </summary>
        public EntityModelSettings DefaultSettings
        {
            get { return _defaultSettings; }
        }

        public bool AllowIncludeReports
        {
            get { return true; }
        }

        public ViewModelBase ViewModelBase
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// Serializes the current layout to base64 and passes it, with the view model, to the
        /// shared settings saver. Any exception is swallowed, so saving does not interrupt the
        /// caller.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    this.uiLayoutManager.SaveLayoutToStream(stream);
                    Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(stream.ToArray()), false, null);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Restores the layout through the shared helper, with _defaultSettings as the baseline;
        /// exceptions are written to the console instead of propagating.
        /// </summary>
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings, false, null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// An empty settings id; together with UseViewId being false, settings are not keyed per
        /// view instance by this view.
        /// </summary>
        public string GetSettingsId()
        {
            return string.Empty;
        }

        public bool UseViewId
        {
            get { return false; }
        }

        public object DockLayoutManager
        {
            get { return uiLayoutManager; }
        }

        public object RootGroup
        {
            get { return uiRootGroup; }
        }

        #endregion
    }
}
