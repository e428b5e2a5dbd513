/*
 * Docked editor view for an XDfreeBE entity around XDfreeViewModel. The constructor snapshots the
 * designed layout as default settings. The first Loaded notifies the view model and then restores
 * saved layout settings. Show creates a new entity, and Show(object) loads a given one. In the
 * code field, Enter looks up the typed key or starts a new entity when the field is empty. Each
 * edit change remembers the last non-empty value as PreviousKeyId. Close marks the hosting
 * document panel closed, notifies the view model, and raises ViewClosed with the view id.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.Windows.Controls.Primitives;

using RalnoRa.Data;
using RalnoRa.Utils;
using RalnoRa.Framework;
using RalnoRa.UI;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using DevExpress.Xpf.LayoutControl;

using RalnoRa.GC.Views;
using RalnoRa.GC.Utils;

using DevExpress.Xpf.Core;
using DevExpress.Xpf.Ribbon;
using DevExpress.Xpf.Docking;
using System.ComponentModel.Composition;
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.Grid;


namespace RalnoRa.GC.Views
{
    public partial class XDfreeView : UserControl, IView<XDfreeViewModel>, IView, IViewConfig
    {
        private XDfreeViewModel _viewModel;
        /// <summary>
        /// Base64 snapshot of the layout as designed. It is passed to RestoreLayout so saved
        /// settings can be checked against, or replaced by, the defaults.
        /// </summary>
        private EntityModelSettings _defaultSettings;

        public XDfreeView(XDfreeViewModel viewModel)
        {
            InitializeComponent();

            _viewModel = viewModel;
            this.DataContext = _viewModel;

            MemoryStream ms = new MemoryStream();
            // Taken right after InitializeComponent, before any saved layout is applied. The
            // default therefore always reflects the designed arrangement.
            uiLayoutManager.SaveLayoutToStream(ms);

            // Save default settings
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(ms.ToArray()),
                uiLayoutManager.GetPanelsName(),
                uiLayoutManager.GetPanelsCount());

            this.Loaded += new RoutedEventHandler(View_Loaded);
        }

        void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooks itself so view-model startup and layout restore run only on the first
            // Loaded.
            this.Loaded -= new RoutedEventHandler(View_Loaded);
            // Runs before LoadSettings here, the reverse of the order in QuameVelView.
            _viewModel.OnViewLoaded();

            // Load settings on first attempt
            LoadSettings(LoadSettingsMode.All);
        }

        public XDfreeViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        #region IView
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
            // Starts a blank entity with an empty parameter. TxCode_KeyUp passes "XDfree" instead.
            _viewModel.NewEntity(new CommandParameter(""));

        }

        public void Show(object Entity)
        {
            // Direct cast, so anything other than an XDfreeBE throws InvalidCastException to the
            // caller.
            _viewModel.XDfree = (XDfreeBE)Entity;
        }

        public void Close()
        {
            try
            {
                // Only a ContentPresenter parent inside a DocumentPanel is closed. Exceptions are
                // swallowed so the view model and listeners are still notified.
                ContentPresenter cp = this.Parent as ContentPresenter;

                if (cp != null)
                {
                    DevExpress.Xpf.Docking.DocumentPanel dp = cp.Parent as DevExpress.Xpf.Docking.DocumentPanel;

                    if (dp != null)
                        dp.Closed = true;
                }
            }
            catch (Exception) { }
            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                // Uses the view model's ViewId, so listeners can match the closed view to the one
                // they opened.
                ViewClosedEventArgs eva = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, eva);
            }
        }

        public WindowTypes Type
        {
            get { return WindowTypes.Entity; }
        }

        /// <summary>
        /// Explicit implementation that returns the same instance as the typed ViewModel property,
        /// seen through the base type.
        /// </summary>
        Framework.ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }
        #endregion

        #region Keys

        /// <summary>
        /// Only Enter acts. Text such as "A01" sets XDfreeKeyId to "A01", and an empty field starts
        /// a new entity.
        /// </summary>
        void TxCode_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // If the sender is not a TextEdit, tx is null and the next check throws. The catch
                // below swallows that.
                DevExpress.Xpf.Editors.TextEdit tx = sender as DevExpress.Xpf.Editors.TextEdit;

                if (e.Key.Equals(Key.Return) && !String.IsNullOrEmpty(tx.Text))
                {
                    _viewModel.XDfreeKeyId = tx.Text;
                }
                else  if (e.Key.Equals(Key.Return) && String.IsNullOrEmpty(tx.Text))
                {
                    this._viewModel.NewEntity(new CommandParameter("XDfree"));
                }
            }
            catch { }

        }

        public IView Iview
        {
            get { return this; }
        }

        //properties
        public object RootGroup
        {
            get { return uiRootGroup; }
        }

        public EntityModelSettings DefaultSettings
        {
            get { return _defaultSettings; }
        }

        public bool AllowIncludeReports
        {
            // Taken from the view model, unlike QuameVelView, which always returns false.
            get { return _viewModel.AllowEntityReports; }
        }

        public object DockLayoutManager
        {
            get { return uiLayoutManager; }
        }

        public Framework.ViewModelBase ViewModelBase 
        {
            get { return _viewModel; }
        }


        public object ExtraFieldsPanel
        {
            get { return this.uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName); }
        }

        #endregion

        #region Layout
        /// <summary>
        /// Guardar settings del layout
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                // This stream is not in a using block. Layout errors are swallowed, so a failed
                // save leaves the stored settings unchanged.
                MemoryStream ms = new MemoryStream();

                uiLayoutManager.SaveLayoutToStream(ms);

                Utils.Utils.SaveViewSettings(uiLayoutManager,
                    _viewModel,
                    Convert.ToBase64String(ms.ToArray()),
                    false);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Cargar settings del layout
        /// </summary>
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // Any restore failure is swallowed silently and the current layout stays in place.
                Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Obtener el id de settings
        /// </summary>
        public string GetSettingsId()
        {
            // Empty id, matching UseViewId being false.
            return string.Empty;
        }

        /// <summary>
        /// Para poder decidir si cargar layout en base a la entidad o en base a los campos extra
        /// </summary>
        public bool UseViewId
        {
            get { return false; }
        }

        #endregion

        private void TextEdit_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            // Null or empty values are skipped, so clearing the field keeps the last key in
            // PreviousKeyId.
            if (!String.IsNullOrEmpty((string)e.NewValue))
            {
                _viewModel.PreviousKeyId = (string)e.NewValue;
            }
        }

    }
}
