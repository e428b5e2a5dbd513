/*
 * Hosts the equipment-type editor, a docked layout bound to an EquipmentTypeViewModel, and exposes
 * it through the view contracts of the hosting framework. On first load it serialises the designer
 * layout to Base64 as default settings. The view model is then notified and saved settings are
 * restored, so RestoreLayout gets the untouched layout as its baseline. Accessory editing goes
 * through a modal dialog: the view model raises EditAccessoriesRequest, and when AccessoriesView
 * signals a refresh the accessory and task lists are reloaded. Selections in the accessory and
 * task editors are copied into the view model's default collections.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

using System.Collections.ObjectModel;
using RalnoRa.GC.Core.ViewModel;
using System.IO;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Core;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.GC.Views.Widgets;
using MahApps.Metro.Controls;
using DevExpress.Xpf.Docking;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for EquipmentTypeView.xaml
    /// </summary>
    public partial class EquipmentTypeView : UserControl, IView<EquipmentTypeViewModel>
    {
        /// <summary>
        /// Set once in the constructor; every property and handler below reads it directly.
        /// </summary>
        private EquipmentTypeViewModel _viewModel;
        /// <summary>
        /// Null until the first Loaded event captures the designer layout.
        /// </summary>
        private EntityModelSettings _defaultSettings;

        public EquipmentTypeView(EquipmentTypeViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            this.DataContext = _viewModel;
            _viewModel.EditAccessoriesRequest += EditAccessoryList;
            // The refresh event is reached through the AccessoriesView type rather than an
            // instance, so a dialog opened by EditAccessoryList can notify this view without
            // holding a reference to it; Close removes this handler again.
            AccessoriesView.RefreshAccessories += AccessoriesView_RefreshAccessories;
            this.Loaded += View_Loaded;
        }

        ~EquipmentTypeView() 
        {
            if (_viewModel == null) return;
            _viewModel.EditAccessoriesRequest -= EditAccessoryList;
            AccessoriesView.RefreshAccessories -= AccessoriesView_RefreshAccessories;
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching first makes the capture run once, so a later Loaded cannot recapture
            // defaults from a layout that LoadSettings has already changed.
            this.Loaded -= View_Loaded;

            using (MemoryStream stream = new MemoryStream())
            {
                this.uiLayoutManager.SaveLayoutToStream(stream);
                // The Base64 layout, the panel names and the panel count together form the
                // baseline later handed to RestoreLayout.
                _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(stream.ToArray()), RalnoRa.GC.Utils.Extensions.GetPanelsName(this.uiLayoutManager), RalnoRa.GC.Utils.Extensions.GetPanelsCount(this.uiLayoutManager));
            }
            _viewModel.OnViewLoaded();

            // Restoring comes after the capture; in the reverse order the defaults would hold the
            // restored layout instead of the designer one.
            this.LoadSettings(LoadSettingsMode.All);
        }

        private void AccessoriesView_RefreshAccessories(object sender, EventArgs e)
        {
            // Both lists are reloaded with the flag set to true each time the dialog reports a
            // change.
            _viewModel.LoadAccessories(true);
            _viewModel.LoadTasks(true);
        }

        private void EditAccessoryList(object sender, EventArgs e)
        {
            AccessoriesView accessoriesView = new AccessoriesView();
            // ShowDialog blocks until the dialog closes; changes come back through
            // RefreshAccessories, not through a return value.
            accessoriesView.ShowDialog();
        }
        #region IDocView Members

        public object Ribbon
        {
            get
            {
                return this.MainRibbon;
            }
        }

        public WindowTypes Type
        {
            get { return WindowTypes.Entity; }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        public EquipmentTypeViewModel ViewModel
        {
            get { return _viewModel; }
        }

        #endregion

        #region IView<EquipmentTypeViewModel> Members

        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        #endregion

        #region IDocView Members

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public void Close()
        {
            // If the parent is not a DocumentPanel the cast throws and the exception is dropped,
            // so the handler removal and close notifications below still run.
            try
            {
                ((DocumentPanel)this.Parent).Closed = true;
            }
            catch (Exception)
            {

            }
            // The handlers are removed before the view model and listeners are told that the view
            // closed.
            _viewModel.EditAccessoriesRequest -= EditAccessoryList;
            AccessoriesView.RefreshAccessories -= AccessoriesView_RefreshAccessories;
            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        void OnViewClosed()
        {
            if (this.ViewClosed != null)
            {
                // Listeners receive the view model's ViewId so they can tell which open view
                // closed.
                ViewClosedEventArgs args = new ViewClosedEventArgs(_viewModel.ViewId);
                this.ViewClosed(this, args);
            }
        }

        #endregion

        #region IForm Members

        public void SetBinding()
        {
            this.DataContext = _viewModel;
        }

        public void Show()
        {
            this.SetBinding();
            this.Visibility = System.Windows.Visibility.Visible;
            // Show with no entity starts a blank entity after making the view visible.
            _viewModel.NewEntity();
        }

        public void Show(object Entity)
        {
            this.SetBinding();
            // The argument must be an EquipmentType; any other type makes this cast throw.
            this._viewModel.SetEquipmentType((EquipmentType)Entity);                              
            this.Visibility = System.Windows.Visibility.Visible;
        }

        #endregion

        public IView Iview { get { return this; } }
        public object RootGroup
        {
            get { return this.uiRootGroup; }
        }

        public EntityModelSettings DefaultSettings
        {
            get
            {
                return _defaultSettings;
            }
        }

        public object ExtraFieldsPanel
        {
            get { return this.uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName); }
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
            get { return this.uiLayoutManager; }
        }

        public RalnoRa.Framework.ViewModelBase ViewModelBase
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// Serialises the current layout to Base64 and passes it with the view model to
        /// SaveViewSettings; any exception is discarded.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                using (MemoryStream ns = new MemoryStream())
                {
                    this.uiLayoutManager.SaveLayoutToStream(ns);
                    GC.Utils.Utils.SaveViewSettings(this.uiLayoutManager, this._viewModel, Convert.ToBase64String(ns.ToArray()));
                }
            }
            catch (Exception)
            {
            }
        }
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // Called from View_Loaded, this runs after _defaultSettings has been captured.
                Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings);
            }
            catch (Exception)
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
        private void uiAccessories_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            // A new ObservableCollection is built from the current selection on every change, so
            // the view model never holds the editor's own SelectedItems list; clearing the
            // selection yields an empty collection.
            _viewModel.DefaultAccessories = new ObservableCollection<Accessory>(uiAccessories.SelectedItems.Cast<Accessory>());
        }

        private void uiTasks_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            // Same copy rule as for accessories, applied to the selected intervention tasks.
            _viewModel.DefaultTasks = new ObservableCollection<InterventionTask>(uiTasks.SelectedItems.Cast<InterventionTask>());
        }
    }
}
