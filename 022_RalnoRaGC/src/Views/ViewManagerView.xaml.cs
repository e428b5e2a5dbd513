/*
 * Code-behind for a dialog where the user picks, creates, edits, deletes and applies saved views
 * of a data list, including a filter, the visible columns and the user groups allowed to see the
 * view. The view model holds the data and does the work. The handlers here move values between the
 * editors and their bindings, run the storyboards that slide between the list, the edit form and
 * the permissions panel, and check who may edit or delete. The constructor builds the filter
 * editor's columns from the model columns, and the view model can ask for them to be rebuilt or
 * for the filter to be applied.
 */
using DevExpress.Xpf.Grid;
using static RalnoRa.Utils.Localization;
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.Core;
using System.Windows.Media.Animation;
using RalnoRa.Entities;
using RalnoRa.UI;
using System.Xml.Linq;
using DevExpress.Xpf.Editors.Helpers;
using RalnoRa.Framework;
using DevExpress.Xpf.Editors.Filtering;
using DevExpress.Xpf.Editors;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Utils;
using System.Reflection;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ViewManagerView.xaml
    /// </summary>
    public partial class ViewManagerView : DevExpress.Xpf.Core.DXWindow
    {
        #region Private Fileds

        /// <summary>
        /// Created before InitializeComponent and disposed and cleared in the Closing handler.
        /// </summary>
        private DXToolWindow _dxToolWindow;
        private ViewManagerViewModel _viewModel;
        /// <summary>
        /// Storyboards read from the window resources in each constructor. The first pair runs
        /// forward to the edit form and back. The second pair opens and closes the permissions
        /// panel. A missing resource leaves the field null.
        /// </summary>
        Storyboard navigationFrameAnimationRun = null;
        Storyboard navigationFrameUndoAnimationRun = null;

        Storyboard NavigationFramePermissionsRun = null;
        Storyboard NavigationFramePermissionsUndoRun = null;

        /// <summary>
        /// Set only by the second constructor. It also enables or disables the new and edit
        /// commands.
        /// </summary>
        bool _canAddViews = true;

        #endregion
        #region Construtores

        /// <summary>
        /// With this overload the view model gets the detail descriptor, and the dialog subscribes
        /// to the view model's requests to rebuild filter columns and to push the filter into the
        /// bindings.
        /// </summary>
        public ViewManagerView(ILayoutViewData viewModel, RalnoRa.Framework.IDetailDescriptorData iDetailDescriptor, Type modelType, String specificModelName)
        {
            _dxToolWindow = new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/views.png",
                IconPathType = UriKind.Absolute
            });
            InitializeComponent();
            
            this._viewModel = new ViewManagerViewModel(viewModel, iDetailDescriptor,modelType,specificModelName);
            this.DataContext = this._viewModel;
            this._viewModel.UpdateFilterColumnsRequest += ViewModel_UpdateFilterColumnsRequest;
            this._viewModel.ApplyFilterRequest += ViewModel_ApplyFilterRequest;
            // The filter columns are built from the initial layout's model columns.
            // ViewModel_UpdateFilterColumnsRequest rebuilds them later from the selected
            // descriptor.
            SetFilterColumns(viewModel.ModelColumns, modelType);

            // Get the navigation frame animation as a resource
            navigationFrameAnimationRun = this.DXWindow.Resources["NavigationFrame"] as Storyboard;
            navigationFrameUndoAnimationRun = this.DXWindow.Resources["NavigationFrameUndo"] as Storyboard;
            NavigationFramePermissionsRun = this.DXWindow.Resources["NavigationFramePermissions"] as Storyboard;
            NavigationFramePermissionsUndoRun = this.DXWindow.Resources["NavigationFramePermissionsUndo"] as Storyboard;
            VerifySpyPlugin();
            this.Closing += ViewManagerView_Closing;
        }

        /// <summary>
        /// This overload does not subscribe to the view model's filter requests. The Closing
        /// handler still removes them, which is harmless for handlers that were never added.
        /// </summary>
        public ViewManagerView(ILayoutViewData viewModel, Type modelType, String specificModelName, bool canAddViews = true)
        {
            _dxToolWindow = new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/views.png",
                IconPathType = UriKind.Absolute
            });
            InitializeComponent();

            this._viewModel = new ViewManagerViewModel(viewModel, modelType, specificModelName);
            this.DataContext = this._viewModel;
            SetFilterColumns(viewModel.ModelColumns, modelType);

            // Get the navigation frame animation as a resource
            navigationFrameAnimationRun = this.DXWindow.Resources["NavigationFrame"] as Storyboard;
            navigationFrameUndoAnimationRun = this.DXWindow.Resources["NavigationFrameUndo"] as Storyboard;
            NavigationFramePermissionsRun = this.DXWindow.Resources["NavigationFramePermissions"] as Storyboard;
            NavigationFramePermissionsUndoRun = this.DXWindow.Resources["NavigationFramePermissionsUndo"] as Storyboard;
            _canAddViews = canAddViews;
            this.newView.IsEnabled = _canAddViews;
            this.editView.IsEnabled = _canAddViews;
            VerifySpyPlugin();
            this.Closing += ViewManagerView_Closing;
        }

        #endregion

        #region Events

        /// <summary>
        /// Detaches every handler added in the constructors or in VerifySpyPlugin, so the view
        /// model's events no longer reach the closed window. It then disposes the tool window
        /// wrapper.
        /// </summary>
        private void ViewManagerView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.MouseRightButtonDown -= this.ViewManagerView_MouseRightButtonDown;
            this._viewModel.UpdateFilterColumnsRequest -= ViewModel_UpdateFilterColumnsRequest;
            this._viewModel.ApplyFilterRequest -= ViewModel_ApplyFilterRequest;
            this.Closing -= this.ViewManagerView_Closing;

            this._dxToolWindow.Dispose();
            this._dxToolWindow = null;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Hooks the right-click handler only when two things hold: the "Spy Enable" app setting of
        /// the executing assembly's config parses as true, and the plugin DLL exists. The DLL path
        /// is relative, so it resolves against the current working directory.
        /// </summary>
        private void VerifySpyPlugin()
        {
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);

            bool _isEnabled = false;
            // A missing config, or a value that Convert.ToBoolean rejects (anything other than
            // "true" or "false", ignoring case), lands in the catch and leaves the feature off.
            try
            {
                if (configuration.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                {
                    _isEnabled = Convert.ToBoolean(configuration.AppSettings.Settings["Spy Enable"].Value);
                }
            }
            catch
            {
                _isEnabled = false;
            }
            if (_isEnabled)
            {
                string _path = "plugins" + System.IO.Path.DirectorySeparatorChar + "RalnoRa.Localize.Custom.dll";
                if (System.IO.File.Exists(_path))
                {
                    this.MouseRightButtonDown += this.ViewManagerView_MouseRightButtonDown;
                }
            }
        }
        /// <summary>
        /// Assumes the main window's DataContext is a MainWindowViewModel. The cast throws
        /// otherwise.
        /// </summary>
        private void ViewManagerView_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ((MainWindowViewModel)Application.Current.MainWindow.DataContext).SpyEvent.MouseDown();
        }
        void ViewModel_UpdateFilterColumnsRequest(object sender, EventArgs e)
        {
            SetFilterColumns(this._viewModel.SelectedDetailDescriptor.Columns, this._viewModel.SelectedDetailDescriptor.ModelType);
        }
        /// <summary>
        /// ApplyFilter commits the filter editor's text before the two UpdateSource calls push the
        /// description and the criteria into the view model. Without it, the criteria pushed would
        /// be the previous one.
        /// </summary>
        void ViewModel_ApplyFilterRequest(object sender, EventArgs e)
        {
            this.filterControl.ApplyFilter();
            this.filterDesc.GetBindingExpression(TextEdit.TextProperty).UpdateSource();
            this.filterControl.GetBindingExpression(FilterControl.FilterCriteriaProperty).UpdateSource();
        }

        /// <summary>
        /// Builds one FilterColumn per model column, in input order, and replaces the filter
        /// control's column list. An empty input leaves the editor with no columns.
        /// </summary>
        private void SetFilterColumns(IEnumerable<RalnoRa.Framework.Column> columns, Type modelType)
        {
            List<FilterColumn> filterColumns = new List<FilterColumn>();

            CellTemplateAtributeToColumnEditSettings converter = new CellTemplateAtributeToColumnEditSettings();

            foreach (RalnoRa.Framework.Column column in columns)
            {
                Type propertyType = column.PropertyType;
                // An editor from the column's cell template attribute takes precedence. When the
                // converter returns nothing usable, the editor is chosen from the property type
                // instead.
                var editSettings = converter.Convert(column.CellTemplateAttribute) as DevExpress.Xpf.Editors.Settings.BaseEditSettings;
                if (editSettings == null)
                {
                    editSettings = converter.GetEditSettingsByPropertyType(propertyType);
                }
                FilterColumn filterColumn = new FilterColumn()
                {
                    FieldName = column.FieldName,
                    ColumnCaption = column.FieldCaption,
                    ColumnType = propertyType,
                    EditSettings = editSettings
                };

                filterColumns.Add(filterColumn);
            }

            this.filterControl.FilterColumns = filterColumns;
        }
        #endregion

        /// <summary>
        /// A double-click closes the dialog with a true result only when Apply reports success.
        /// </summary>
        private void listItemDoubleClick(object sender, RoutedEventArgs e)
        {
            if (_viewModel.Apply())
            {
                DialogResult = true;
            }
        }

        /// <summary>
        /// Only the view's creator or an admin may delete, and only after a Yes in the confirmation
        /// box. Anyone else gets an information message. Nothing happens when no view is selected.
        /// </summary>
        private void deleteView_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            if (_viewModel.SelectedView != null)
            {
                if (_viewModel.SelectedView.UserCreation == SystemSettings.CurrentUser.Id || SystemSettings.CurrentUser.IsAdmin)
                {
                    if (MessageBox.Show(Language.Translate(37248), Language.Translate(37249),  MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        _viewModel.Delete();
                    }
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Info, Language.Translate(37250), Language.Translate(37251));
                }
            }
        }

        /// <summary>
        /// Apply exceptions are turned into a message, and the dialog stays open. Apply's return
        /// value is ignored here.
        /// </summary>
        private void btApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _viewModel.Apply();
            }
            catch (Exception)
            {
                MessageBox.Show(Language.Translate(37252));
            }
        }

        private void btExit_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// Save path. The view whose ID is "0" is refused: UpdateTarget reloads every editor from
        /// the view model, discarding the edits. An empty description sends the user back to the
        /// first tab. Otherwise the edits are pushed to the view model and saved.
        /// </summary>
        private void btsave_Click(object sender, RoutedEventArgs e)
        {
            // Clears the column list's search criteria before its selected items are copied into
            // VisibleColumns below.
            uiColumnsList.FilterCriteria = null;
            if (_viewModel.SelectedView.ViewID.Equals("0"))
            {
                MessageBox.Show(Language.Translate(37253));
                this.viewDesc.GetBindingExpression(TextEdit.TextProperty).UpdateTarget();
                this.viewObs.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
                this.viewIsDefault.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateTarget();
                this.filterDesc.GetBindingExpression(TextEdit.TextProperty).UpdateTarget();
                this.filterControl.GetBindingExpression(FilterControl.FilterCriteriaProperty).UpdateTarget();
                return ;
            }
            if (!String.IsNullOrEmpty(this.viewDesc.Text))
            {
                this.viewDesc.GetBindingExpression(TextEdit.TextProperty).UpdateSource();
                this.viewObs.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                this.viewIsDefault.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateSource();
                try
                {
                    // A failing ApplyFilter only shows a message. The save still goes on, using
                    // whatever criteria the filter control already holds.
                    filterControl.ApplyFilter();
                }
                catch (Exception)
                {
                    MessageBox.Show(Language.Translate(37254));
                }

                this.filterDesc.GetBindingExpression(TextEdit.TextProperty).UpdateSource();
                this.filterControl.GetBindingExpression(FilterControl.FilterCriteriaProperty).UpdateSource();

                using (new WaitCursor())
                {
                    // Copies the selection into a new collection, so later clicks in the list do
                    // not change the saved set. The cast requires SelectedItems to be an
                    // ObservableCollection<object>.
                    _viewModel.VisibleColumns = new ObservableCollection<object>((ObservableCollection<object>)uiColumnsList.SelectedItems);
                    if (_viewModel.Save())
                    {
                        // The form slides back to the list only when Save succeeds. On failure the
                        // user stays on the edit form.
                        navigationFrameUndoAnimationRun.Begin();
                    }
                }
            }
            else
            {
                tabManager.SelectedIndex = 0;
                viewDesc.Focus();
                MessageBox.Show(Language.Translate(37255));
            }
        }

        private void permissionGroupRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            buttonAddGroups.Visibility = Visibility.Visible;
        }

        private void permissionGroupRadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            buttonAddGroups.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Leaves the edit form: clears the chosen groups, slides back, reloads the description,
        /// notes and default flag from the view model, then lets the view model cancel under a wait
        /// cursor.
        /// </summary>
        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            uiColumnsList.FilterCriteria = null;
            _viewModel.SelectedGroups.Clear();
            navigationFrameUndoAnimationRun.Begin();
            this.viewDesc.GetBindingExpression(TextEdit.TextProperty).UpdateTarget();
            this.viewObs.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            this.viewIsDefault.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateTarget();

            using (new WaitCursor())
            { 
                _viewModel.Cancel();
            }
        }

        /// <summary>
        /// Starts a new view: clears the group checkboxes (the Refresh redraws them), slides to the
        /// form on its first tab, asks the view model for a new view, and focuses the description.
        /// </summary>
        private void newView_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            _viewModel.SelectedGroups.Clear();
            GroupsCheck.Items.Refresh();
            navigationFrameAnimationRun.Begin();
            tabManager.SelectedIndex = 0;
            _viewModel.New();
            viewDesc.Focus();
        }

        /// <summary>
        /// Uses the same creator-or-admin check as delete. SetSelectGroups refills SelectedGroups
        /// from the selected view before the checkboxes are redrawn.
        /// </summary>
        private void editView_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            if (_viewModel.SelectedView != null)
            {
                if (_viewModel.SelectedView.UserCreation == SystemSettings.CurrentUser.Id || SystemSettings.CurrentUser.IsAdmin)
                {
                    _viewModel.SelectedGroups.Clear();

                    _viewModel.SetSelectGroups();
                    GroupsCheck.Items.Refresh();
                    navigationFrameAnimationRun.Begin();
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Info, Language.Translate(37250), Language.Translate(37256));
                }
            }
        }

        private void buttonAddGroups_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationFramePermissionsRun.Begin();
        }

        private void btCancelPermissions_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.SelectedGroups.Clear();

            GroupsCheck.Items.Refresh();
            NavigationFramePermissionsUndoRun.Begin();
        }

        /// <summary>
        /// Closing the permissions panel with Save requires at least one group. With none, a
        /// message is shown and the panel stays open.
        /// </summary>
        private void btsavePermissions_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel.SelectedGroups == null || _viewModel.SelectedGroups.Count == 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Info, Language.Translate(37250), Language.Translate(37257));
                return;
            }
            NavigationFramePermissionsUndoRun.Begin();
        }

        /// <summary>
        /// Each group checkbox carries its UserGroupBE in Tag. Checking adds that group to
        /// SelectedGroups, and unchecking removes it, so the collection follows the checkboxes.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox ckb = (CheckBox)sender;
            _viewModel.SelectedGroups.Add((UserGroupBE)ckb.Tag);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox ckb = (CheckBox)sender;
            _viewModel.SelectedGroups.Remove((UserGroupBE)ckb.Tag);
        }

        /// <summary>
        /// While the list has filter criteria, every item of the old selection that is missing from
        /// the new one is added back. For example, old {A, B} and new {B, C} become {B, C, A}.
        /// Clearing the filter (as btsave and btCancel do) ends this merging.
        /// </summary>
        private void uiColumnsList_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (sender is ListBoxEdit && ((ListBoxEdit)sender).FilterCriteria != null && e.NewValue != null && e.OldValue != null)
            {
                foreach (var item in (System.Collections.Generic.List<Object>)e.OldValue)
                {
                    if (!((System.Collections.Generic.List<Object>)e.NewValue).Contains(item))
                    {
                        ((System.Collections.Generic.List<Object>)e.NewValue).Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Runs in the tunnelling phase, before the focused editor sees the key. Every Return press
        /// goes to FocusNext, and because the event is not marked handled, the editor still
        /// receives it.
        /// </summary>
        private void DXWindow_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

            if (e.Key == System.Windows.Input.Key.Return)
            {

                RalnoRa.GC.Utils.Utils.FocusNext();

            }

        }
    }
}
