/*
 * Shows account categories as a tree inside a docked layout and saves or restores how the user has
 * arranged that layout. The constructor saves the layout as defined in XAML as base64 default
 * settings, before any saved layout is applied. On the first Loaded it tells the view model and
 * then restores the saved layout. Tree double-clicks and selection changes go to the view model.
 * When the view model asks for a new print layout, a modal dialog answers it. Show binds, loads
 * list data and starts a new entity whatever argument it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Framework;
using System.ComponentModel.DataAnnotations;
using System.IO;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Utils;
using DevExpress.Xpf.Docking;
using Microsoft.Win32;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Lógica de interacción para AccountCategoriesView.xaml
    /// </summary>
    public partial class AccountCategoriesView : UserControl, IView<AccountCategoriesViewModel>, IViewConfig
    {
       
        #region Private Fields
        AccountCategoriesViewModel _viewModel;
        /// <summary>
        /// Layout captured in the constructor and used as-is whenever LoadSettings is called with
        /// RestoreDefault; nothing in this class updates it afterwards.
        /// </summary>
        private EntityModelSettings _defaultSettings;

        #endregion
        
        #region Constructor
        public AccountCategoriesView(AccountCategoriesViewModel ViewModel)
        {
            InitializeComponent();
            _viewModel = ViewModel;
            // The finalizer removes this subscription.
            _viewModel.NewPrintLayoutRequest += viewModel_NewPrintLayoutRequest;

            //settings
            MemoryStream a = new MemoryStream();
            // Saved before Loaded fires and LoadSettings runs, so the defaults describe the XAML
            // layout and not a layout the user saved earlier.
            uiLayoutManager.SaveLayoutToStream(a);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(
                        Convert.ToBase64String(a.ToArray())
                        , uiLayoutManager.GetPanelsName()
                        , uiLayoutManager.GetPanelsCount()
                        );
            this.Loaded += View_Loaded;
        }

        ~AccountCategoriesView()
        {
            // A finalizer also runs for an object whose constructor threw before the view model
            // was assigned, so the field can be null here.
            if (_viewModel == null) return;
            _viewModel.NewPrintLayoutRequest -= viewModel_NewPrintLayoutRequest;
        }
       
        #endregion

        #region EventHandlers

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooked at once because a control that is removed and re-added to the visual tree
            // raises Loaded again; without this the view model would be notified and settings
            // reloaded each time.
            this.Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();
            LoadSettings();
        }

      
        /// <summary>
        /// The dialog is given the view model's existing layouts. The event args are filled only
        /// when the dialog returns true. On cancel or close, Handled stays false and Name stays
        /// unset, which tells the requester that no layout was chosen.
        /// </summary>
        void viewModel_NewPrintLayoutRequest(object sender, RalnoRa.GC.Core.ViewModel.NewPrintLayoutEventArgs e)
        {
            LayoutNameRequestView dialog = new LayoutNameRequestView(_viewModel.Layouts);
            dialog.ShowDialog();
            if (dialog.DialogResult.GetValueOrDefault())
            {
                e.Handled = true;
                e.Name = dialog.LayoutName;
                e.ProjectType = (LayoutProjectType)dialog.ProjectType;
            }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;
        #endregion
    
        #region IView members

        public AccountCategoriesViewModel ViewModel { get { return _viewModel; } }
       
        public object Ribbon { get { return MainRibbon; } }

        public string ViewId { get { return _viewModel.ViewId; } }

        public void SetBinding()
        {
            // The list is loaded before DataContext is set, so bindings evaluate against loaded
            // data; each call to SetBinding, including through Show, reloads the list.
            _viewModel.LoadListData();
            this.DataContext = _viewModel;
        }

        public void Show(object Entity)
        {
            SetBinding();
            this.Visibility = Visibility.Visible;
            // The Entity argument is not used: every Show starts a new entity with the
            // "AccountCategorie" command parameter.
            _viewModel.NewEntity(new CommandParameter("AccountCategorie"));
        }

        public void Show()
        {
            Show(null);
        }

        /// <summary>
        /// The hosting DocumentPanel is expected two parents up, through a ContentPresenter. If the
        /// control sits anywhere else nothing is closed, and any exception is swallowed.
        /// </summary>
        public void Close()
        {
            try
            {
                ContentPresenter parent = this.Parent as ContentPresenter;
                if (parent != null)
                {
                    DocumentPanel panel = parent.Parent as DocumentPanel;
                    if (panel != null)
                    {
                        panel.Closed = true;
                    }
                }
            }
            catch (Exception) { }
            
        }

        #endregion

       
        #region Events

        void treeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The direct cast throws if the selected item is not a Node; a null selection passes
            // and is caught by the check below.
            RalnoRa.GC.Core.Utils.Node tag = (RalnoRa.GC.Core.Utils.Node)treeView.SelectedItem;
            
            if (tag != null)
            { 
                // Only nodes with a non-zero IdFamily are sent to the view model on double-click;
                // nodes with zero are ignored.
                if (tag.IdFamily != 0)
                {
                    _viewModel.SelectedAccountCategory(tag.IdFamily);
                }
            }
        }

        void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Forwards every selection change, including null when the selection is cleared.
            _viewModel.setSelectedNode((RalnoRa.GC.Core.Utils.Node)treeView.SelectedItem);
        }

        #endregion
         
        #region ViewModel Services
        
        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        #endregion

        #region Keyboard Events

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            //evento KeyDown de todo el control
            if (e.Key == Key.Return)
            {
                //para mover el foco al siguiente control al pulsar enter
               Utils.Utils.FocusNext();               
            }
        }

        #endregion

        #region IView Members

        public WindowTypes Type
        {
            get { return WindowTypes.Entity; }
        }

        public IView Iview
        {
            get { return this; }
        }
        public object RootGroup
        {
            get
            {
                return uiRootGroup;
            }
        }

        public EntityModelSettings DefaultSettings
        {
            get { return _defaultSettings; }
        }
        public object ExtraFieldsPanel
        {
            get
            {
                return DockLayoutManagerExtension.GetItem(uiLayoutManager, RalnoRa.GC.Utils.Utils.ExtraFieldsPanelName);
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
            get { return this.uiLayoutManager; }
        }
        public ViewModelBase ViewModelBase
        {
            get { return _viewModel; }
        }
        public void SaveSettings()
        {
            try
            {
                MemoryStream b = new MemoryStream();
                this.uiLayoutManager.SaveLayoutToStream(b);
                // Any failure while serializing or saving is swallowed, so the previously stored
                // settings stay as they were.
                Utils.Utils.SaveViewSettings(this.uiLayoutManager, _viewModel, Convert.ToBase64String(b.ToArray()), UseViewId, null);
            }
            catch (Exception) { }
        }


        /// <summary>
        /// Uses the constructor defaults for RestoreDefault and stored settings otherwise. A layout
        /// is applied only when the stored panel count matches the current one: settings saved with
        /// 3 panels are skipped if the layout now has 4. CanRestoreLayout is bypassed for
        /// RestoreDefault because those defaults came from this same layout. Errors leave the
        /// current layout in place.
        /// </summary>
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                EntityModelSettings Sett;

                if (loadMode == LoadSettingsMode.RestoreDefault)
                {
                    Sett = _defaultSettings;
                }
                else
                {
                    Sett = EntityModelSettings.Load(_viewModel, UseViewId, GetSettingsId());
                }

                if (Sett != null && Sett.PanelsCount == this.uiLayoutManager.GetPanelsCount())
                {
                    if (uiLayoutManager.CanRestoreLayout(Sett) || loadMode == LoadSettingsMode.RestoreDefault)
                    {
                        MemoryStream b = new MemoryStream(Convert.FromBase64String(Sett.LayoutManagerString));
                        b.Seek(0, SeekOrigin.Begin);
                        this.uiLayoutManager.RestoreLayoutFromStream(b);

                    }
                }
            }
            catch (Exception) { }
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
    }
}
