/*
 * Code-behind for a docked screen that schedules item prices, with a temp-prices grid, a schedule
 * list and a layout that can be saved. The view-model constructor chains to the parameterless one,
 * which builds the XAML and hooks Loaded. It then wires two data-change events that refresh the
 * grid or rebind the schedule list. On first load, the view styles the selection column and keeps
 * the XAML layout as default settings before the view model loads its data and the user's saved
 * layout is restored. The IViewConfig members expose the layout manager and save or restore its
 * layout through shared helpers, and any exception they raise is swallowed.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Framework;
using DevExpress.Xpf.Docking;
using RalnoRa.GC.Utils;
using DevExpress.Xpf.Editors;
using RalnoRa.GC.Core.ViewModel;
using DevExpress.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// View de Itemprices
    /// Interaction logic for ItemPricesSchedulingView.xaml
    /// </summary>
    public partial class ItemPricesSchedulingView : UserControl, RalnoRa.Framework.IView<RalnoRa.GC.Core.ViewModel.ItemPricesSchedulingViewModel>, RalnoRa.Framework.IViewConfig
    {
        /// <summary>
        /// Set only by the view-model constructor; the finalizer checks it for null.
        /// </summary>
        private ItemPricesSchedulingViewModel _viewModel;
        /// <summary>
        /// Snapshot of the layout as defined in XAML, taken on first load before any saved settings
        /// are applied. DefaultSettings exposes it, and LoadSettings passes it to RestoreLayout.
        /// </summary>
        private EntityModelSettings _defaultSettings;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ItemPricesSchedulingView()
        {
            this.InitializeComponent();
            // Hooking Loaded here means both constructors get the first-load setup.
            this.Loaded += ItemPricesScheduling_Loaded;            
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ItemPricesSchedulingView(ItemPricesSchedulingViewModel viewModel) : this()
        {
            // Runs after this(), so the XAML controls already exist when the handlers and the
            // DataContext are attached.
            this._viewModel = viewModel;
            _viewModel.ItemTempPricesDataChanged += new EventHandler(_viewModel_ItemTempPricesDataChanged);
            _viewModel.ScheduledDataChanged += _viewModel_ScheduledDataChanged;
            this.DataContext = _viewModel;
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~ItemPricesSchedulingView()
        {
            // The finalizer runs on the GC finalizer thread, not the UI thread, and does nothing
            // if _viewModel was never set.
            if (_viewModel == null) return;
            _viewModel.ItemTempPricesDataChanged -= _viewModel_ItemTempPricesDataChanged;
            _viewModel.ScheduledDataChanged -= _viewModel_ScheduledDataChanged;
        }

        private void _viewModel_ScheduledDataChanged(object sender, EventArgs e)
        {
            // Reassigns ItemsSource whenever the scheduled data changes, so a replaced collection
            // on the view model is shown.
            uiSchedulingsList.ItemsSource = _viewModel.ItemPricesScheduleDataPres;
        }

        /// <summary>
        /// Handle ItemPricesScheduling view loaded event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemPricesScheduling_Loaded(object sender, RoutedEventArgs e)
        {
            // The IsSelected column is found through nameof, so renaming the property keeps the
            // lookup in step. If the column exists, it gets the checkbox header template from the
            // grid's resources, is locked against moving, sorting, grouping, resizing and
            // filtering, and has the commit-on-value-changed helper property set.
            var istColumn = uiItemTempPricesGrid.Columns.GetColumnByFieldName(nameof(Core.ViewModel.ItemTempPricesPresentation.IsSelected));
            if (istColumn != null)
            {
                istColumn.HeaderTemplate = (DataTemplate)uiItemTempPricesGrid.FindResource("CheckBoxColumnHeader");
                istColumn.AllowMoving = DefaultBoolean.False;
                istColumn.AllowSorting = DefaultBoolean.False;
                istColumn.AllowGrouping = DefaultBoolean.False;
                istColumn.AllowResizing = DefaultBoolean.False;
                istColumn.AllowColumnFiltering = DefaultBoolean.False;
                istColumn.SetValue(Utils.GridColumCommitHelper.CommitOnValueChangedProperty, true);                
                istColumn.HorizontalHeaderContentAlignment = HorizontalAlignment.Center;

            }



            //Store default layout
            MemoryStream stream = new MemoryStream();
            // This runs before LoadSettings, so the stream holds the XAML-defined layout; it is
            // stored as Base64 together with the panel names and count.
            uiLayoutManager.SaveLayoutToStream(stream);

            _defaultSettings = EntityModelSettings.SaveDefaultSettings(
                Convert.ToBase64String(stream.ToArray()),
                uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());

            //Unsubscribe Itemprices to loaded event
            Loaded -= ItemPricesScheduling_Loaded;

            //Notify to load viewmodel data
            _viewModel.OnViewLoaded();

            //Restore last settings available for the current user
            LoadSettings(LoadSettingsMode.All);
        }

        private void _viewModel_ItemTempPricesDataChanged(object sender, EventArgs e)
        {         
            // Redraws the temp-prices grid after the view model reports a change to its data.
            this.uiItemTempPricesGrid.RefreshData();
        }

        #region IView<ItemPricesViewModel> Members

        /// <summary>
        /// View model reference
        /// </summary>
        public ItemPricesSchedulingViewModel ViewModel
        {
            get { return this._viewModel; }
        }

        /// <summary>
        /// Ribbon reference
        /// </summary>
        public object Ribbon { get { return this.MainRibbon; } }

        /// <summary>
        /// View Id
        /// </summary>
        public string ViewId
        {
            get
            {
                return _viewModel.ViewId;
            }
        }

        /// <summary>
        /// Show the view
        /// </summary>
        public void Show()
        {
            // Both Show overloads reassign the DataContext and make the view visible; Show(object)
            // ignores its entity.
            DataContext = _viewModel;
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Close the view
        /// </summary>
        public void Close()
        {
            // When the view is hosted in a ContentPresenter inside a DocumentPanel, setting Closed
            // removes that panel from the dock layout. Exceptions are ignored, so the view model
            // is still notified and ViewClosed still raised.
            try
            {
                //Find document panel and close it, adding support docking in app.
                if (Parent is ContentPresenter &&
                    ((Parent as ContentPresenter).Parent is DocumentPanel))
                {
                    ((Parent as ContentPresenter).Parent as DocumentPanel).Closed = true;

                }
            }
            catch (Exception) { }

            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        /// <summary>
        /// Raises ViewClosed only when it has subscribers, carrying the view model's ViewId.
        /// </summary>
        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                ViewClosedEventArgs args = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed.Invoke(this, args);
            }
        }

        ViewModelBase RalnoRa.Framework.IView.ViewModel
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// Show the view (with entity that is not necessary)
        /// </summary>
        /// <param name="Entity"></param>
        public void Show(object Entity)
        {

            this.DataContext = _viewModel;
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// View window type
        /// </summary>
        public RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.Entity; }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;


        #endregion



        #region IView<ItemPricesViewModel> Members

        public IView Iview
        {
            get { return this; }
        }

        public EntityModelSettings DefaultSettings
        {
            get
            {
                return _defaultSettings;
            }
        }

        public bool AllowIncludeReports
        {
            // This view never offers reports.
            get { return false; }
        }

        public ViewModelBase ViewModelBase
        {
            get { return _viewModel; }
        }

        public object ExtraFieldsPanel
        {
            get
            {
                // Finds the extra-fields panel in the layout manager by the shared panel name.
                return DockLayoutManagerExtension.GetItem(uiLayoutManager,
                    RalnoRa.GC.Utils.Utils.ExtraFieldsPanelName);
            }
        }

        public void SaveSettings()
        {
            // Serializes the current dock layout to Base64 and passes it with the view model to
            // SaveViewSettings; any failure is swallowed.
            try
            {
                MemoryStream stream = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(stream);

                RalnoRa.GC.Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel,
                    Convert.ToBase64String(stream.ToArray()), false, null);
            }
            catch (Exception) { }
        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // Restores the layout for the requested mode, passing the default snapshot along;
                // any failure is swallowed.
                RalnoRa.GC.Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel,
                    loadMode, _defaultSettings, false, null);
            }
            catch (Exception) { }
        }

        public string GetSettingsId()
        {
            // The settings id is empty, and UseViewId reports false, so the view id is not used
            // for settings either.
            return string.Empty;
        }

        public bool UseViewId
        {
            get { return false; }
        }

        public object DockLayoutManager
        {
            get { return this.uiLayoutManager; }
        }

        public object RootGroup
        {
            get { return this.uiRootGroup; }
        }


        #endregion

        private void uiApplyPricesBt_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons forward to the view model with a null parameter.
            _viewModel.ApplyPrices(null);
        }

        private void uiRemovePriceChangesBt_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.DeleteSelectedPrices(null);
        }
    }
}
