/*
 * A modal DevExpress window edits one intervention through an InterventionViewModel passed in an
 * InterventionDialogViewArguments object. The constructor configures that view model from the
 * arguments (new or existing intervention, service order, contract, save confirmation) and then
 * makes it the DataContext. On Loaded it captures the designed dock layout as default settings,
 * adds extra panels, notifies the view model and restores the saved layout over those defaults. A
 * saved entity closes the window with DialogResult true, while exit or IView.Close set false. A
 * play button toggles the view model's time counter and swaps its icon to match.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.IO;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using static RalnoRa.GC.Utils.Utils;
using DXToolWindow = RalnoRa.GC.Utils.DXToolWindow;
using DXToolWindowStyle = RalnoRa.GC.Utils.DXToolWindowStyle;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Lógica de interacción para InterventionDialogView.xaml
    /// </summary>
    public partial class InterventionDialogView : DXWindow, IView<InterventionViewModel>, IViewConfig
    {
        static public event EventHandler<PanelConfigEventArgs> ShowPanelConfigRequest;

        private InterventionViewModel _viewModel;

        private InterventionDialogViewArguments _args;

        private ShortcutKeyManager _shortcutKeyManager;

        private EntityModelSettings _defaultSettings;

        public InterventionViewModel ViewModel { get { return _viewModel; } }

        public InterventionDialogView(InterventionDialogViewArguments args)
        {
            // The tool-window style is applied before InitializeComponent, and the helper object
            // is not kept in a field.
            new DXToolWindow(this, new DXToolWindowStyle
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/invoice.png",
                IconPathType = UriKind.Absolute,
                Topmost = false,
            });

            InitializeComponent();

            _args = args;
            _viewModel = args.ViewModel;

            Loaded += View_Loaded;

            _shortcutKeyManager = new ShortcutKeyManager();

            // Shortcut keys are only handled while focus is inside pitUC, and both handlers are
            // detached again in the Closing handler.
            this.pitUC.PreviewKeyDown += _shortcutKeyManager.KeyDownShortcut;
            this.pitUC.KeyUp += _shortcutKeyManager.KeyUpShortcut;

            // A successful save sets DialogResult to true, which closes the dialog.
            _viewModel.OnEntitySavedEvent += _viewModel_OnEntitySavedEvent;

            // The service order is assigned before the intervention is chosen below.
            _viewModel.CurrentServiceOrder = _args.ServiceOrder;

            // For an existing intervention, the one in the arguments is used only when the view
            // model has no current intervention yet.
            if (_args.IsNew)
                _viewModel.NewEntity();
            else
                if (_viewModel.CurrentIntervention == null)
                    _viewModel.CurrentIntervention = _args.Intervention;

            // CurrentIntervention is read without a null check, so NewEntity or the arguments must
            // have provided one by now.
            var interventionKey = _viewModel.CurrentIntervention.EntityKeyId;
            // A null, empty or "0" key means the intervention has no stored id, so the contract
            // presenter is not given one.
            if (interventionKey != null && interventionKey != string.Empty && interventionKey != "0")
            {
                _viewModel.EntityContractPresenter.SetEntityId(interventionKey);
            }

            // The contract from the arguments is copied only when the intervention has no contract
            // yet (id 0) and its key matches the service order's key.
            if (args.ServiceOrder != null && _viewModel.CurrentIntervention.EntityContractId == 0 && _viewModel.CurrentIntervention.EntityKeyId == args.ServiceOrder.EntityKeyId)
            {
                _viewModel.EntityContract = args.EntityContract;
            }

            _viewModel.AskSaveConfirmation = args.AskSaveConfirmation;


            Closing += InterventionDialogView_Closing;

            // The view model is fully set up before it becomes the DataContext, so the XAML
            // bindings first see its configured state.
            DataContext = _viewModel;

            _viewModel.CounterGlyphUpdateRequest += CounterGlyphUpdate;
            // Sets the play/stop icon to match the counter's state when the window opens.
            this.uiPlayGlyphUpdate();
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // The layout is captured before LoadSettings runs at the end of this method, so the
            // defaults hold the XAML layout rather than a user's saved one: serialized layout as
            // Base64, plus panel names and count.
            var stream = new MemoryStream();
            this.uiLayoutManager.SaveLayoutToStream(stream);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(stream.ToArray()), this.uiLayoutManager.GetPanelsName(), this.uiLayoutManager.GetPanelsCount());

            // Unsubscribing means the defaults are captured and the panels created only once, even
            // if Loaded is raised again.
            Loaded -= View_Loaded;

            Utils.Utils.CreateSingleExtraTablesPanels(this, this.ViewModel);

            ViewModel.OnViewLoaded();

            LoadSettings(LoadSettingsMode.All);
        }

        private void uiExit_ItemClick(object sender, ItemClickEventArgs e)
        {
            DialogResult = false;
        }

        private void _viewModel_OnEntitySavedEvent(object sender, EntitySavedEventArgs<Intervention> e)
        {
            DialogResult = true;
        }

        private void uiDigitalArchive_ItemClick(object sender, ItemClickEventArgs e)
        {

        }

        private void uiInterventionSave_ItemClick(object sender, ItemClickEventArgs e)
        {
            _viewModel.Save();
        }

        private void InterventionDialogView_Closing(object sender, CancelEventArgs e)
        {
            this.pitUC.PreviewKeyDown -= _shortcutKeyManager.KeyDownShortcut;
            this.pitUC.KeyUp -= _shortcutKeyManager.KeyUpShortcut;

            _viewModel.OnEntitySavedEvent -= _viewModel_OnEntitySavedEvent;
        }

        private void uiPlay_ItemClick(object sender, ItemClickEventArgs e)
        {
            // A running counter is paused and a stopped one started. The icon is then refreshed to
            // match the new state.
            if (_viewModel.IsCounterRunning)
                _viewModel.TimeCounterPause();
            else
                _viewModel.TimeCounterPlay();

            uiPlayGlyphUpdate();
        }

        private void uiPlayGlyphUpdate()
        {
            // The stop image is shown while the counter runs and the play image otherwise, in both
            // 16x16 and 32x32 sizes.
            if (_viewModel.IsCounterRunning)
            {
                this.uiPlay.Glyph = new BitmapImage(new Uri("pack://application:,,,/RalnoRa.Resources;component/Images/16x16/action_stop.png"));
                this.uiPlay.LargeGlyph = new BitmapImage(new Uri("pack://application:,,,/RalnoRa.Resources;component/Images/32x32/action_stop.png"));
            }
            else
            {
                this.uiPlay.Glyph = new BitmapImage(new Uri("pack://application:,,,/RalnoRa.Resources;component/Images/16x16/action_play.png"));
                this.uiPlay.LargeGlyph = new BitmapImage(new Uri("pack://application:,,,/RalnoRa.Resources;component/Images/32x32/action_play.png"));

            }
        }

        /// <summary>
        /// Lets the view model refresh the button icon when the counter changes state without a
        /// click on the button.
        /// </summary>
        private void CounterGlyphUpdate(object sender, EventArgs e)
        {
            this.uiPlayGlyphUpdate();
        }

        #region Implementation of IView Interface

        public object Ribbon
        {
            get
            {
                return null;
            }
        }

        public string ViewId
        {
            get
            {
                return _viewModel.ViewId;
            }
        }

        public RalnoRa.Utils.WindowTypes Type
        {
            get
            {
                return RalnoRa.Utils.WindowTypes.Sale;
            }
        }

        ViewModelBase IView.ViewModel { get { return _viewModel; } }
        public IView Iview { get { return this; } }

        public object RootGroup
        {
            get
            {
                return this.uiRootGroup;
            }
        }

        public object ExtraFieldsPanel
        {
            get
            {
                // The extra-fields panel is found by name in the layout manager, using
                // ExtraFieldsPanelName from the statically imported Utils.
                return DockLayoutManagerExtension.GetItem(this.uiLayoutManager, ExtraFieldsPanelName);
            }
        }

        public bool AllowIncludeReports
        {
            get
            {
                return true;
            }
        }

        public object DockLayoutManager
        {
            get { return this.uiLayoutManager; }
        }

        public ViewModelBase ViewModelBase
        {
            get { return _viewModel; }
        }

        public EntityModelSettings DefaultSettings
        {
            get { return _defaultSettings; }
        }

        public bool UseViewId
        {
            get { return false; }
        }

        /// <summary>
        /// Restore errors are only written to the console, so a failed restore leaves the layout as
        /// it is.
        /// </summary>
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                Utils.Utils.RestoreLayout(this.uiLayoutManager, _viewModel, loadMode, _defaultSettings);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        private void ShowPanelsConfiguration(object sender, ItemClickEventArgs e)
        {
            CommandParameter parameter = new CommandParameter("PanelConfig");
            // The panel configuration opens only when the view model supplies a non-null ViewId.
            parameter.ExtraData = this.ViewId;

            if (parameter.ExtraData != null)
            {
                this.ShowPanelConfiguration(this, parameter.ExtraData);
            }
        }

        public void ShowPanelConfiguration(object sender, object parameter)
        {
            // The parameter is cast to string, so callers must pass a string or null. The handler
            // is called directly, and the static ShowPanelConfigRequest event is not raised.
            MainWindowViewModel_ShowPanelConfigRequest(sender, new RalnoRa.GC.Core.ViewModel.PanelConfigEventArgs((string)parameter));
        }

        private void MainWindowViewModel_ShowPanelConfigRequest(object sender, RalnoRa.GC.Core.ViewModel.PanelConfigEventArgs e)
        {
            // With LockViewPanels set the configuration window is shown modeless; otherwise it is
            // modal and blocks this dialog until closed.
            var dialog = new ViewConfigView(this) { Owner = this };
            
            if (SystemSettings.CurrentUser.Preferences.LockViewPanels)
                dialog.Show();
            else
                dialog.ShowDialog();
        }

        public string GetSettingsId()
        {
            return string.Empty;
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        void IView.Show()
        {
        }

        void IView.Show(object Entity)
        {
        }

        void IView.Close()
        {
            // Closing through the IView interface ends the dialog like the exit button, with
            // DialogResult false.
            DialogResult = false;
        }

        public void SaveSettings()
        {
            // The layout is serialized the same way as the defaults in View_Loaded. Any exception
            // is discarded, so a failed save leaves the stored settings unchanged.
            try
            {
                var stream = new MemoryStream();
                this.uiLayoutManager.SaveLayoutToStream(stream);
                SaveViewSettings(this.uiLayoutManager, _viewModel, Convert.ToBase64String(stream.ToArray()));
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }

    /// <summary>
    /// Carries the view model and the options the dialog's constructor reads. The view model is
    /// fixed at construction, while the other values are set through properties before the dialog
    /// is created.
    /// </summary>
    public class InterventionDialogViewArguments
    {
        private bool _isNew;
        private bool _wasSaved;
        private Intervention _intervention;
        private ServiceOrder _serviceOrder;
        private InterventionViewModel _viewModel;
        private EntityContract _entityContract;
        /// <summary>
        /// Save confirmation stays on unless a caller turns it off.
        /// </summary>
        private bool _askSaveConfirmation = true;

        private List<EntityContract> _contractsToUpdate;

        public InterventionDialogViewArguments(InterventionViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public bool IsNew { get { return _isNew; } set { _isNew = value; } }
        public bool WasSaved { get { return _wasSaved; } set { _wasSaved = value; } }
        public Intervention Intervention { get { return _intervention; } set { _intervention = value; } }
        public ServiceOrder ServiceOrder { get { return _serviceOrder; } set { _serviceOrder = value; } }
        public EntityContract EntityContract { get { return _entityContract; } set { _entityContract = value; } }

        public InterventionViewModel ViewModel { get { return _viewModel; } }

        public bool AskSaveConfirmation { get { return _askSaveConfirmation; } set { _askSaveConfirmation = value; } }

        public List<EntityContract> ContractsToUpdate { get { return _contractsToUpdate; } set { _contractsToUpdate = value; } }
    }
}
