/*
 * Hosts the editor for a single currency document inside a docking layout and passes most calls on
 * to CurrencyViewModel. The constructor serializes the layout exactly as declared in XAML and
 * stores it as the default settings, before any saved layout is applied. On the first Loaded event
 * the view model is notified, and then LoadSettings restores the layout against that default. Show
 * either starts a new entity or displays a given one, and always binds the DataContext first.
 * Close marks the hosting panel closed, informs the view model, and then raises ViewClosed.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Docking;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using RalnoRa.UI;

namespace RalnoRa.GC.Views
{
    public partial class CurrencyView : UserControl, IView<CurrencyViewModel>
    {
        CurrencyViewModel _viewModel;
        /// <summary>
        /// Layout snapshot taken in the constructor, which LoadSettings hands to RestoreLayout as
        /// the default.
        /// </summary>
        EntityModelSettings _defaultSettings;
        TabbedGroup _reportsPanel;

        public CurrencyView(CurrencyViewModel ViewModel)
        {
            this.InitializeComponent();

            _viewModel = ViewModel;
            // The cast of a null result gives null, and LoadSettings checks for that before it
            // clears the group.
            _reportsPanel = (TabbedGroup)uiLayoutManager.GetItem("reportsGroup");

            var ms = new MemoryStream();

            // Captured here, before Loaded runs LoadSettings, so the snapshot reflects the XAML
            // design rather than a layout the user saved.
            uiLayoutManager.SaveLayoutToStream(ms);

            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(ms.ToArray()),
                uiLayoutManager.GetPanelsName(),
                uiLayoutManager.GetPanelsCount());

            this.Loaded += new RoutedEventHandler(View_Loaded);
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree, so unsubscribing
            // keeps the view-model notification and the settings restore to the first load only.
            this.Loaded -= new RoutedEventHandler(View_Loaded);
            _viewModel.OnViewLoaded();
            this.LoadSettings();
        }

        public void SetBinding()
        {
            this.DataContext = _viewModel;
        }

        public CurrencyViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public object Ribbon
        {
            get
            {
                return this.MainRibbon;
            }
        }

        public string ViewId
        {
            get
            {
                return _viewModel.ViewId;
            }
        }

        public void Show()
        {
            this.SetBinding();
            this.Visibility = Visibility.Visible;
            // With no entity given, the view model is asked to create a new one under the
            // "Currency" parameter.
            _viewModel.NewEntity(new CommandParameter("Currency"));
        }

        public void Show(object Entity)
        {
            this.SetBinding();
            // Entity must be a DocumentCurrencyBE, or this cast throws InvalidCastException after
            // the binding is already set.
            _viewModel.Currency = (DocumentCurrencyBE)Entity;
            this.Visibility = Visibility.Visible;
        }

        public void Close()
        {
            // Any exception from casting Parent to DocumentPanel or setting Closed is caught, so
            // the view model and ViewClosed listeners are still notified.
            try
            {
                ((DocumentPanel)this.Parent).Closed = true;

            }
            catch (Exception e)
            {

            }
            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                // The arguments carry the view model's ViewId so a listener can tell which view
                // closed.
                ViewClosedEventArgs eventArgs = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, eventArgs);
            }
        }

        ViewModelBase IView.ViewModel
        {
            get
            {
                return _viewModel;
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves focus to the next control, the way Tab does.
            if (e.Key == Key.Enter)
                Utils.Utils.FocusNext();
        }

        public WindowTypes Type => WindowTypes.Entity;

        public IView Iview
        {
            get
            {
                return this;
            }
        }

        public object RootGroup
        {
            get
            {
                return this.uiRootGroup;
            }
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
            get
            {
                return false;
            }
        }

        public object DockLayoutManager
        {
            get
            {
                return uiLayoutManager;
            }
        }

        public ViewModelBase ViewModelBase
        {
            get
            {
                return _viewModel;
            }
        }

        public object ExtraFieldsPanel
        {
            get
            {
                return uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName);
            }
        }

        public void SaveSettings()
        {
            try
            {
                var ms = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(ms);
                // The current layout is sent as a Base64 string together with the layout manager
                // and view model.
                Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(ms.ToArray()));
            }
            catch (Exception e)
            {

            }
        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings);

                if (_reportsPanel != null)
                {
                    // The reports group is emptied after every restore, which matches
                    // AllowIncludeReports returning false.
                    _reportsPanel.Items.Clear();
                }
            }
            catch (Exception e)
            {

            }
        }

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
    }
}
