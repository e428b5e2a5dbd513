/*
 * Shows and edits the extra-field records of an entity in a docked layout, passing grid and ribbon
 * actions to ExtraFieldsViewModel and storing two layouts: the dock panels and the extra-fields
 * grid. The constructor captures the layout built from XAML as the default settings before any
 * stored layout is applied. The Loaded handler then runs once to notify the view model, restore
 * stored layouts and raise property notifications. Closure requests from the view model save
 * layouts only when the user preference shows extra-field panels, and tear down subscriptions and
 * bindings only when the model type may not cache its view, while Close always tears down and
 * raises ViewClosed.
 */
using DevExpress.Charts.Native;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Ribbon;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interação lógica para ExtraFieldsView.xaml
    /// </summary>
    public partial class ExtraFieldsView: IView, IViewConfig
    {
	    /// <summary>
	    /// Identifica a configuração padrão da view
	    /// </summary>
		private EntityModelSettings _defaultSettings;
        /// <summary>
        /// Guarda a referência a ViewModel desta view
        /// </summary>
        ExtraFieldsViewModel _viewModel;

        #region IView Members

        /// <summary>
        /// Raised by Close with the view model's ViewId, so listeners can tell which view ended.
        /// </summary>
        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        /// <summary>
        /// InitializeComponent must run first, because the rest of the constructor uses
        /// uiLayoutManager and the ribbon controls it creates.
        /// </summary>
        public ExtraFieldsView(ExtraFieldsViewModel viewModel)
        {
            InitializeComponent();

            _viewModel = viewModel;
            DataContext = viewModel;
            // Follows its table's field definitions while shown; detached when the view closes.
            SubscriberManager.Attach(_viewModel);

            //Salva o estado inicial dos Paineis
            var stremLayout = new MemoryStream();
            // Captured before LoadSettings runs on Loaded, so this is the XAML layout rather than
            // a stored one; it is kept in _defaultSettings and passed to RestoreLayout.
            uiLayoutManager.SaveLayoutToStream(stremLayout);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(stremLayout.ToArray()), uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());

            //Registra no evento Loaded para liberar o evento de PropertyChange depois da view ficar pronta
            Loaded += View_Loaded;

            // The view model raises this after creating a new record; the handler moves keyboard
            // focus on.
            _viewModel.NewRegistryCreated += _viewModel_NewRegistryCreated;

            // se o campo extra estiver definido como nao deve aparecer para o usuario então as opções de mostrar campos extras devem ficar invisíveis
            if (!SystemSettings.CurrentUser.Preferences.ShowExtraFieldsPanels)
            {
                // With extra-field panels hidden, only the three record buttons are hidden and the
                // ribbon stays in place.
                uiNewExtraRecordBt.IsVisible = false;
                uiSaveExtraRecordBt.IsVisible = false;
                uiDeleteExtraRecordBt.IsVisible = false;
            }
            else
            {
                // With the panels shown, the whole ribbon is taken out of uiDockPanel; the Ribbon
                // property still returns MainRibbon.
                uiDockPanel.Children.Remove(MainRibbon);
            }

            _viewModel.ViewClosureRequest += _viewModel_ViewClosureRequest;
        }



        /// <summary>
        /// Removes only the two event handlers; it neither detaches from SubscriberManager nor
        /// clears bindings.
        /// </summary>
        ~ExtraFieldsView()
        {
            if (_viewModel == null) return;
            _viewModel.ViewClosureRequest -= _viewModel_ViewClosureRequest;
            _viewModel.NewRegistryCreated -= _viewModel_NewRegistryCreated;
        }

        public void SetViewClosureRequest()
        {
            // Subscribes only when the event has no handlers, for example after the closure
            // handler removed itself for a non-cacheable view, so the handler is never attached
            // twice and settings are not saved twice.
            if (_viewModel.ViewClosureRequest == null)
            {
                _viewModel.ViewClosureRequest += _viewModel_ViewClosureRequest;
            }
        }

        private void _viewModel_ViewClosureRequest(object sender, ViewClosureRequestEventArgs e)
        {
            // Layouts are saved only when the extra-field panels are shown to the user.
            if (RalnoRa.Framework.SystemSettings.CurrentUser.Preferences.ShowExtraFieldsPanels)
            {
                SaveSettings();
            }
            //Se não pode ser guardado em memória então limpa os binds e realiza o Detach do ViewModel
            if (!ViewHelper.AllowsCache(_viewModel.Model.GetType(), ViewCacheOptions.AllowView))
            {
                // Undoes the Attach made in the constructor; a cacheable view keeps its
                // subscription and bindings for reuse.
                SubscriberManager.Detach(_viewModel);
                _viewModel.ViewClosureRequest -= _viewModel_ViewClosureRequest;
                _viewModel.NewRegistryCreated -= _viewModel_NewRegistryCreated;
                this.ClearBindings();
            }
        }

        private void _viewModel_NewRegistryCreated(object sender, EventArgs e)
        {
            Utils.Utils.FocusNext();
        }

        /// <summary>
        /// Chamado depois da view ser carregada
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF can raise Loaded again when the element re-enters the visual tree; unsubscribing
            // first keeps a stored layout from being restored over the user's current arrangement.
            Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();
            LoadSettings();

            // Raised after the layouts are restored, so bindings on these two properties are
            // evaluated against the final layout.
            _viewModel.RaisePropertyChanged("IsMultipleRegistries");
            _viewModel.RaisePropertyChanged("ExtraFields");
        }

        #endregion 

        #region IView Implementation

        public object Ribbon
        {
            get { return MainRibbon; }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        public void Show()
        {
        }

        public void Show(object Entity)
        {
        }

        private void OnViewClosed()
        {
            if (this.ViewClosed != null)
            {
                var args = new ViewClosedEventArgs(_viewModel.ViewId);

                this.ViewClosed.Invoke(this, args);
            }
        }

        public void Close()
        {
            // Close runs in this order: detach, mark the hosting tab closed, unsubscribe, clear
            // bindings, notify the view model, and finally raise ViewClosed.
            SubscriberManager.Detach(_viewModel);

            // Parent may not be a DocumentPanel, for example when the view is hosted elsewhere;
            // the cast exception is swallowed and closing goes on.
            try
            {
                ((DocumentPanel)(this.Parent)).Closed = true; // para fechar a aba correta e não a aba ativa no momento
            }
            catch (Exception)
            {

            }
			_viewModel.ViewClosureRequest -= _viewModel_ViewClosureRequest;
            _viewModel.NewRegistryCreated -= _viewModel_NewRegistryCreated;
            this.ClearBindings();

            // Called after the bindings are cleared, so the view model's cleanup no longer updates
            // this view.
            _viewModel.OnViewClosed();

			if (ViewClosed != null)
            {
                ViewClosed(this, new ViewClosedEventArgs(_viewModel.ViewId));
            }
        }

        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        public WindowTypes Type
        {
            get
            {
                return WindowTypes.Entity;
            }
        }

        public IView Iview
        {
            get { return this; }
        }

        public EntityModelSettings DefaultSettings
        {
            get { return _defaultSettings; }
        }

        public bool AllowIncludeReports
        {
            get { return false; }
        }

        public object DockLayoutManager
        {
            get
            {
                return uiLayoutManager;
            }
        }
        /// <summary>
        /// Retorna a referencia a ViewModelBase para que o Framework use quando necessário
        /// </summary>
        public ViewModelBase ViewModelBase
        {
            get { return _viewModel; }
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

        /// <summary>
        /// Salva as configurações dos paineis e do grid
        /// </summary>
        public void SaveSettings()
        {
            // Any exception is swallowed. If the grid step throws after the panel layout has been
            // serialized, nothing from this call is stored.
            try
            {
                var stremLayout = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(stremLayout);

                var extraGridStream = new MemoryStream();
                uiExtraFieldsGrid.SaveLayoutToStream(extraGridStream);

                var viewSettings = Convert.ToBase64String(stremLayout.ToArray());
                var extraGridSettings = Convert.ToBase64String(extraGridStream.ToArray());
                // The key is built from both names; entity type Customer with table Extras gives
                // MPF.Customer.Extras.Grid. LoadSettings must build the same string.
                var extraGridConfigID = $"MPF.{_viewModel.EntityTypeName}.{_viewModel.ExtraTableName}.Grid";

                // Panel layouts go through the shared view-settings helper, while the grid layout
                // is stored directly under its own key.
                Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, viewSettings);
                Framework.ConfigHelper.Save(extraGridConfigID, extraGridSettings);
            }
            catch (Exception)
            {
                //do nothing
            }
        }

        /// <summary>
        /// Restaura as configurações dos paineis
        /// </summary>
        /// <param name="loadMode">Determina o modo de leitura das configurações</param>
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            // A failure at any step, such as a FormatException from a corrupt Base64 value,
            // silently skips the remaining steps. If the panel restore throws, the grid is not
            // restored.
            try
            {
                Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings);

                string extraGridConfigID = $"MPF.{_viewModel.EntityTypeName}.{_viewModel.ExtraTableName}.Grid";

                var extraGridSettings = Framework.ConfigHelper.Load<string>(extraGridConfigID);

                // With no stored value, the grid keeps the layout defined in XAML.
                if (!string.IsNullOrEmpty(extraGridSettings))
                {
                    using var extraGridLayoutStream = new MemoryStream(Convert.FromBase64String(extraGridSettings));
                    extraGridLayoutStream.Seek(0, SeekOrigin.Begin);
                    uiExtraFieldsGrid.RestoreLayoutFromStream(extraGridLayoutStream);
                }
            }
            catch (Exception)
            {

                //do nothing
            }
        }

        public string GetSettingsId()
        {
            return string.Empty;
        }

        public bool UseViewId
        {
            get { return false; }
        }
        #endregion

        /// <summary>
        /// A double-click and an Enter key-up both open the selected registry through the same view
        /// model call.
        /// </summary>
        private void uiExtraFieldsGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _viewModel.OpenSelectedRegistry();
        }

        private void uiExtraFieldsGrid_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                _viewModel.OpenSelectedRegistry();
            }
        }

        /// <summary>
        /// The three ribbon buttons only delegate; the view model does any validation or
        /// confirmation.
        /// </summary>
        private void uiNewExtraRecordBt_ItemClick(object sender, ItemClickEventArgs e)
        {
            _viewModel.NewEntity();
        }

        private void uiSaveExtraRecordBt_ItemClick(object sender, ItemClickEventArgs e)
        {
            _viewModel.SaveEntity();
        }

        private void uiDeleteExtraRecordBt_ItemClick(object sender, ItemClickEventArgs e)
        {
            _viewModel.DeleteEntity();
        }
    }
}
