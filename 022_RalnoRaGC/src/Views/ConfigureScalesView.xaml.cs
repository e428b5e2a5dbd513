/*
 * Code-behind for a docked view that sets up scale sections. It groups item families into the
 * selected section and sends data to the scales through ConfigureScalesViewModel. The constructor
 * first saves the dock layout as designed in XAML as the default settings. On first load it
 * restores the saved layout against that snapshot and then tells the view model the view is ready.
 * Most button and menu handlers pass straight to the view model, with checks and Yes/No
 * confirmations before any communication starts. Close marks the hosting document panel closed,
 * notifies the view model, then raises ViewClosed with the view id.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Utils.WaitingDialog;

namespace RalnoRa.GC.Views
{
    public partial class ConfigureScalesView : UserControl, IView<ConfigureScalesViewModel>
    {
        #region atributes
        private ConfigureScalesViewModel _viewModel;
        /// <summary>
        /// Dock layout as designed in XAML, saved before any stored layout is applied. It is passed
        /// to every RestoreLayout call and exposed through DefaultSettings.
        /// </summary>
        private EntityModelSettings _defaultSettings;
        private DevExpress.Xpf.Docking.TabbedGroup _reportsPanel;
        #endregion
        public ConfigureScalesView(ConfigureScalesViewModel viewModel)
        {
            _viewModel = viewModel;
            // The data context is set before InitializeComponent, so the XAML bindings resolve
            // against the view model as the elements are built.
            this.DataContext = _viewModel;
            InitializeComponent();
            // The snapshot must be taken here, before View_Loaded calls LoadSettings. Taken later,
            // it would hold the restored user layout instead of the designed one. It holds the
            // layout as a Base64 string plus the panel names and the panel count.
            System.IO.MemoryStream stream = new System.IO.MemoryStream();
            uiLayoutManager.SaveLayoutToStream(stream);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(stream.ToArray()), GC.Utils.Extensions.GetPanelsName(uiLayoutManager), GC.Utils.Extensions.GetPanelsCount(uiLayoutManager));
            // The view model raises this event to ask the view to confirm communication with all
            // scales and to show the waiting dialog.
            _viewModel.CommunicateAllRequest += _viewModel_CommunicateAllRequest;
            System.Windows.Input.Keyboard.Focus(cbGateway);
            // Restoring the layout waits for Loaded.
            this.Loaded += View_Loaded;
        }
        ~ConfigureScalesView()
        {
            _viewModel.CommunicateAllRequest -= _viewModel_CommunicateAllRequest;
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            LoadSettings(LoadSettingsMode.All);
            // Removing the handler makes restore and OnViewLoaded run only once, even if WPF
            // raises Loaded again when the control is re-docked.
            this.Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();
        }

        #region Properties 
        public ConfigureScalesViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
        }
        #endregion
        public event EventHandler<ViewClosedEventArgs> ViewClosed;
        public object Ribbon => null;
        public string ViewId => _viewModel.ViewId;


        public void Show()
        {
            this.DataContext = _viewModel;
            this.Visibility = Visibility.Visible;
        }

        public void Show(object Entity)
        {
            //do not use this method
        }

        public void Close()
        {
            // Setting Closed on the hosting DocumentPanel closes it in the dock. If Parent is null
            // or is not a DocumentPanel, the cast or the assignment throws and is ignored, so the
            // view model and ViewClosed listeners are still notified.
            try
            {
                ((DevExpress.Xpf.Docking.DocumentPanel)this.Parent).Closed = true;
            }
            catch (Exception)
            {
            }
            
            _viewModel.OnViewClosed();
            if (this.ViewClosed != null)
            {
                ViewClosedEventArgs e = new ViewClosedEventArgs(_viewModel.ViewId);
                this.ViewClosed(this, e);
            }
        }

        public RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.Entity; }
        }

        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            
            // Enter acts like Tab here and moves keyboard focus to the next control.
            if (e.Key == Key.Enter)
            {
                RalnoRa.GC.Utils.Utils.FocusNext();
            }
        }

        private void buttonGetTheBalance_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.GetHeaderAndFooterFromScale();
        }

        private void buttonGetAdvertisingBalance_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.GetAdvertisingFromScale();
        }

       

        private void newSection_Click(object sender, ItemClickEventArgs e)
        {
            _viewModel.NewSection(false);
        }

        private void removeSection_Click(object sender, ItemClickEventArgs e)
        {
            _viewModel.RemoveSection();
        }

        /// <summary>
        /// Because the operation is long, the user must confirm it first; No is the default answer
        /// and returns at once. On Yes, a BackgroundWorker shows a waiting dialog in DoWork.
        /// RunWorkerCompleted runs after DoWork returns, cancels the token source that the dialog
        /// returned and disposes the worker.
        /// </summary>
        private void _viewModel_CommunicateAllRequest(object sender, EventArgs e)
        {
            // get a question before request the communicate, it takes a long time
            if (MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(41188),
               RalnoRa.Utils.Localization.Language.Translate(41190), MessageButton.YesNo, MessageImage.Question, MessageResult.No) == MessageResult.No)
            {
                return;
            }
            var bw = new System.ComponentModel.BackgroundWorker();
            // Both lambdas capture this variable. It stays null if DoWork throws before
            // ShowWaitingDialog returns, which is why the completion handler checks it.
            System.Threading.CancellationTokenSource cts = null;

            bw.DoWork += (a, b) =>
            {
               cts = WaitingDialog.ShowWaitingDialog(RalnoRa.Utils.Localization.Language.Translate(41191), true);
            };

            bw.RunWorkerCompleted += (a, b) =>
            {
                if (cts != null)
                {
                    cts.Cancel();
                }
                bw.Dispose();
            };

            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Checks run in this order. A section must be selected. A section that sends the items
        /// table or the families table must have at least one item group, though a null ItemGroups
        /// list passes. Each failed check shows an information message and stops before the
        /// confirmation.
        /// </summary>
        private void communicate_Click(object sender, ItemClickEventArgs e)
        {
            if (_viewModel.SelectedSection != null)
            {
                if ((_viewModel.SelectedSection.SendItemsTable || _viewModel.SelectedSection.SendFamiliesTable) &&
                _viewModel.SelectedSection.ItemGroups != null && _viewModel.SelectedSection.ItemGroups.Count == 0)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Information, RalnoRa.Utils.Localization.Language.Translate(41178), RalnoRa.Utils.Localization.Language.Translate(41192));
                    return;
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, RalnoRa.Utils.Localization.Language.Translate(41178), RalnoRa.Utils.Localization.Language.Translate(41193));
                return;
            }

            // Second confirmation, with No as the default; only Yes calls Communicate.
            if (MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(41194),
               RalnoRa.Utils.Localization.Language.Translate(41195), MessageButton.YesNo, MessageImage.Question, MessageResult.No) == MessageResult.No)
            {
                return;
            }
            _viewModel.Communicate();
        }

        /// <summary>
        /// Each selected tree node whose content is a Node with a non-zero IdFamily is added to the
        /// selected section by id and caption, then disabled in the tree. Other nodes, including
        /// those with IdFamily 0, are skipped.
        /// </summary>
        private void MoveRight_EventButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            foreach (var item in TreeViewAllItemGroups.GetSelectedNodes())
            {
                if (item.Content != null && item.Content is Node)
                {
                    Node element = (Node)item.Content;
                    if (element != null && element.IdFamily != 0)
                    {
                        _viewModel.SetItemGroupsToSection(element.IdFamily, element.Caption);
                        element.IsEnable = false;
                    }
                }
            }

            // Refresh makes the list box read its items again, so the groups just added appear.
            ListBoxItemGroupsSection.Items.Refresh();
        }

        /// <summary>
        /// Removes each selected id/caption pair from the section. With an empty selection nothing
        /// happens, not even a refresh.
        /// </summary>
        private void MoveLeft_EventButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (ListBoxItemGroupsSection.SelectedItems.Count > 0)
            {
                foreach (KeyValuePair<int, string> item in ListBoxItemGroupsSection.SelectedItems)
                {
                    _viewModel.RemoveItemGroupsFromSection(item);
                }
                ListBoxItemGroupsSection.Items.Refresh();
            }
        }

        #region IView Implementation

        public IView Iview
        {
            get { return this; }
        }

        public object RootGroup
        {
            get { return uiRootGroup; }
        }

        public EntityModelSettings DefaultSettings
        {
            get { return _defaultSettings; }
        }

        public object ExtraFieldsPanel
        {
            get { return DevExpress.Xpf.Docking.DockLayoutManagerExtension.GetItem(uiLayoutManager, GC.Utils.Utils.ExtraFieldsPanelName); }
        }

        public bool AllowIncludeReports
        {
            get { return false; }
        }

        public object DockLayoutManager
        {
            get { return uiLayoutManager; }
        }

        public ViewModelBase ViewModelBase
        {
            get { return _viewModel; }
        }

        public void SaveSettings()
        {
            try
            {
                // The layout is serialised to Base64 the same way as the constructor snapshot and
                // handed to SaveViewSettings with the view model. Any exception is swallowed.
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                uiLayoutManager.SaveLayoutToStream(stream);
                GC.Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(stream.ToArray()));
            }
            catch (Exception ex)
            {
            }
        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // Restores the parts chosen by loadMode, with the designed snapshot passed along.
                // Exceptions are swallowed, so a failed restore does not stop the view from
                // loading.
                GC.Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings);
                
                if (_reportsPanel != null)
                {
                    _reportsPanel.Items.Clear();
                }
            }
            catch (Exception ex)
            {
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
        /// Opens the key setup dialog for the selected section as a modal window, which blocks
        /// until it is closed. With no section selected it does nothing.
        /// </summary>
        private void configKeys_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.SelectedSection != null)
            {
                ConfigureScalesKeysView window = new ConfigureScalesKeysView(_viewModel.SelectedSection);
                window.ShowDialog();
            }
        }
    }
}
