/*
 * Lists, creates, edits, deletes and applies saved filters for a data source passed in as
 * IFilterData. The constructor turns the source's columns into FilterControl columns, preselects
 * the first filter and loads four storyboards that open and close the editor and group-permission
 * panels. The handlers then move data between the controls and FilterManagerViewModel through
 * binding updates. State is shared across handlers. _actualFilter is used once on load to open a
 * new filter. SelectedGroups is filled by checkboxes, is cleared when the editor or the
 * permissions panel is opened or left, and must be non-empty when a filter's PermissionType is 2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using DevExpress.Xpf.Editors.Filtering;
using DevExpress.Xpf.Grid;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using Localization = RalnoRa.Utils.Localization;
using System.IO;
using System.Configuration;
using System.Reflection;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for FilterManagerView.xaml
    /// </summary>
    public partial class FilterManagerView
    {

        /// <summary>
        /// View Model
        /// </summary>
        private FilterManagerViewModel _viewModel;
        
        /// <summary>
        /// my animation instance
        /// </summary>
        private Storyboard navigationFrameAnimationRun;
        /// <summary>
        /// Together with the storyboard above, these come from the window's resources. The "Undo"
        /// storyboards are started when the editor or the permissions panel is closed, and the
        /// others when it is opened.
        /// </summary>
        private Storyboard navigationFrameUndoAnimationRun;
        private Storyboard NavigationFramePermissionsRun;
        private Storyboard NavigationFramePermissionsUndoRun;

        /// <summary>
        /// Initialization
        /// </summary>
        public FilterManagerView(IFilterData viewModel, bool isSearchFilter = false, string actualFilter = null)
        {
            // This is stored before anything else so that viewLoaded can decide whether to open
            // the new-filter editor at once.
            _actualFilter = actualFilter;
            new RalnoRa.GC.Utils.DXToolWindow(this, new RalnoRa.GC.Utils.DXToolWindowStyle {IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/filter.png", IconPathType = UriKind.Absolute });
            InitializeComponent();

            // The view model wraps the supplied data source and becomes the DataContext
            // immediately.
            _viewModel = new FilterManagerViewModel(viewModel);
            DataContext = _viewModel;

            List<FilterColumn> filterColumns = new List<FilterColumn>();
            CellTemplateAtributeToColumnEditSettings converter = new CellTemplateAtributeToColumnEditSettings();
            // A null column list is treated as empty, so the filter control receives no columns
            // instead of the loop throwing.
            foreach (RalnoRa.Framework.Column col in (viewModel.GetColumnsToFilter() ?? new System.Collections.ObjectModel.ObservableCollection<RalnoRa.Framework.Column>()))
            {
                Type colType = col.PropertyType;
                // The editor for each column comes first from its CellTemplateAttribute. When the
                // converter yields nothing usable as BaseEditSettings, the editor is chosen by
                // property type, so a DateTime column without a template gets the settings
                // GetEditSettingsByPropertyType returns for DateTime.
                var col_ = converter.Convert(col.CellTemplateAttribute) as DevExpress.Xpf.Editors.Settings.BaseEditSettings;
                if (col_ == null)
                {
                    col_ = converter.GetEditSettingsByPropertyType(colType);
                }

                filterColumns.Add(new FilterColumn
                {
                    FieldName = col.FieldName,
                    ColumnCaption = col.FieldCaption,
                    ColumnType = colType,
                    EditSettings = col_
                });
            }

            filterControl.FilterColumns = filterColumns;

            // An empty filter list leaves SelectedFilter unset.
            if (_viewModel.Filters.Count > 0)
            {
                _viewModel.SelectedFilter = _viewModel.Filters[0];
            }

            //Get the Animation Resources
            navigationFrameAnimationRun = DXWindow.Resources["NavigationFrame"] as Storyboard;
            navigationFrameUndoAnimationRun = DXWindow.Resources["NavigationFrameUndo"] as Storyboard;
            NavigationFramePermissionsRun = DXWindow.Resources["NavigationFramePermissions"] as Storyboard;
            NavigationFramePermissionsUndoRun = DXWindow.Resources["NavigationFramePermissionsUndo"] as Storyboard;

            // The plugin check may attach a right-click handler. Loaded is subscribed last.
            this.VerifySpyPlugin();
            this.Loaded += viewLoaded;
        }

        /// <summary>
        /// This is non-null only between construction and the first Loaded event.
        /// </summary>
        string _actualFilter;

        private void viewLoaded(object sender, RoutedEventArgs e)
        {
            // A supplied filter string opens the new-filter editor on load, and New receives it.
            // The field is cleared afterwards, so later toolbar New clicks pass null and start
            // empty.
            if (!string.IsNullOrEmpty(_actualFilter))
            {
                newFilter_ItemClick(null, null);
            }
            _actualFilter = null;
        }

        private void VerifySpyPlugin()
        {
            // Settings are read from the config file of the executing assembly's location, not
            // from the calling application's config.
            var config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);

            bool spyEnable = false;
            // A missing key leaves the flag false. A value Convert.ToBoolean cannot parse, such as
            // "yes", throws, and the catch also leaves it false.
            try
            {
                if (config.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                {
                    spyEnable = Convert.ToBoolean(config.AppSettings.Settings["Spy Enable"].Value);
                }
            }
            catch
            {
                spyEnable = false;
            }


            if (spyEnable)
            {
                // The relative path is resolved against the current working directory, giving
                // plugins followed by the separator and the DLL name.
                if (File.Exists(@"plugins" + Path.DirectorySeparatorChar + "RalnoRa.Localize.Custom.dll"))
                {
                    // Any right-click in the window is forwarded to the main window's SpyEvent.
                    // The main window's DataContext must be a MainWindowViewModel, because the
                    // as-cast result is used directly.
                    this.MouseRightButtonDown += (sendeer, arg) =>
                    {
                        (Application.Current.MainWindow.DataContext as MainWindowViewModel).SpyEvent.MouseDown();
                    };
                }
            }
        }

        private void listItemDoubleClick(object sender, RoutedEventArgs e)
        {
            // A double-click applies the selected filter and closes the dialog with true only when
            // Apply returns true.
            if (this._viewModel.Apply())
            {
                this.DialogResult = true;
            }
        }

        #region Events
        #region Toolbar
        private void newFilter_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // A new filter starts with no groups ticked. Items.Refresh redraws the checkboxes from
            // the cleared list before the editor animation starts and New runs.
            this._viewModel.SelectedGroups.Clear();
            GroupsCheck.Items.Refresh();
            this.navigationFrameAnimationRun.Begin();
            this._viewModel.New(this._actualFilter);
            this.filterDesc.Focus();
        }

        private void deleteFilter_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            if (this._viewModel.SelectedFilter != null)
            {
                // Only the filter's creator or an administrator may delete it, and the deletion
                // still needs a Yes in the confirmation box.
                if(this._viewModel.SelectedFilter.UserCreation == SystemSettings.CurrentUser.Id || SystemSettings.CurrentUser.IsAdmin)
                {
                    if((MessageBox.Show(Localization.Language.Translate(36296), Localization.Language.Translate(36297), MessageBoxButton.YesNo) == MessageBoxResult.Yes))
                    {
                        this._viewModel.Delete();
                    }
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Localization.Language.Translate(36298), Localization.Language.Translate(36299));
                }             
            }
        }
        #endregion

        #region Back
        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            // UpdateTarget pulls the view model's current values back into the description box and
            // the filter control. This discards unsaved edits before Cancel runs under a wait
            // cursor.
            this._viewModel.SelectedGroups.Clear();
            this.navigationFrameUndoAnimationRun.Begin();
            var filterDescTextProperty = this.filterDesc.GetBindingExpression(DevExpress.Xpf.Editors.TextEditBase.TextProperty);
            filterDescTextProperty.UpdateTarget();
            var filterControlCriteriaProperty = this.filterControl.GetBindingExpression(DevExpress.Xpf.Editors.Filtering.FilterControl.FilterCriteriaProperty);
            filterControlCriteriaProperty.UpdateTarget();
            
            using (new RalnoRa.GC.Utils.WaitCursor())
            {
                this._viewModel.Cancel();
            }
        }

        private void btsave_Click(object sender, RoutedEventArgs e)
        {
            // PermissionType 0 or 1 saves directly. Type 2 needs at least one ticked group, and
            // any other value falls to the warning. For example, type 2 with no groups shows the
            // warning and saves nothing.
            if (this._viewModel.SelectedFilter.PermissionType == 0 || this._viewModel.SelectedFilter.PermissionType == 1 || (this._viewModel.SelectedFilter.PermissionType == 2 && this._viewModel.SelectedGroups != null && this._viewModel.SelectedGroups.Count > 0))
            {
                try
                {
                    // ApplyFilter commits the editor's criteria before they are copied to
                    // FilterString. If it throws, a message is shown, FilterString keeps its
                    // previous value and saving still continues.
                    this.filterControl.ApplyFilter();
                    this._viewModel.SelectedFilter.FilterString = this.filterControl.FilterCriteria.ToString();
                }
                catch (Exception)
                {
                    MessageBox.Show(Localization.Language.Translate(36300));
                }

                // UpdateSource pushes the description and criteria into the view model before
                // Save. The editor is closed only when Save returns true.
                var filterDescTextProperty = this.filterDesc.GetBindingExpression(DevExpress.Xpf.Editors.TextEditBase.TextProperty);
                filterDescTextProperty.UpdateSource();
                var filterControlCriteriaProperty = this.filterControl.GetBindingExpression(DevExpress.Xpf.Editors.Filtering.FilterControl.FilterCriteriaProperty);
                filterControlCriteriaProperty.UpdateSource();
                using (new RalnoRa.GC.Utils.WaitCursor())
                {
                    if (this._viewModel.Save())
                    {
                        this.navigationFrameUndoAnimationRun.Begin();
                    }
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Localization.Language.Translate(36301), Localization.Language.Translate(36302));
            }
        }

        private void btExit_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        #endregion

        #region Aplicar Filtros
        private void btApply_Click(object sender, RoutedEventArgs e)
        {
            // An apply error is reported, but the view model's Apply still runs, and the window
            // stays open, unlike on double-click.
            try
            {
                this.filterControl.ApplyFilter();
            }
            catch (Exception)
            {
                MessageBox.Show(Localization.Language.Translate(36300));
            }
            this._viewModel.Apply();
            
        }
        #endregion
        #endregion

        #region EditFilter
        private void editFilter_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            if (this._viewModel.SelectedFilter != null)
            {
                // The same creator-or-admin rule as delete applies here. SetSelectGroups runs
                // after the clear to load the filter's own groups, and the refresh redraws their
                // checkboxes.
                if(this._viewModel.SelectedFilter.UserCreation == SystemSettings.CurrentUser.Id || SystemSettings.CurrentUser.IsAdmin)
                {
                    this._viewModel.SelectedGroups.Clear();
                    this._viewModel.SetSelectGroups();
                    GroupsCheck.Items.Refresh();
                    this.navigationFrameAnimationRun.Begin();
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Localization.Language.Translate(36298), Localization.Language.Translate(36303));
                }
                
            }
        }
        #endregion

        #region Permissions
        /// <summary>
        /// The add-groups button is visible only while the group-permission option is checked.
        /// </summary>
        private void permissionGroupRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            this.buttonAddGroups.Visibility = System.Windows.Visibility.Visible;
        }

        private void permissionGroupRadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            this.buttonAddGroups.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void buttonAddGroups_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationFramePermissionsRun.Begin();
        }

        private void btCancelPermissions_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling the permissions panel clears every ticked group, not only those ticked
            // since the panel opened.
            this._viewModel.SelectedGroups.Clear();            
            this.GroupsCheck.Items.Refresh();
            this.NavigationFramePermissionsUndoRun.Begin();
        }

        private void btsavePermissions_Click(object sender, RoutedEventArgs e)
        {
            // The panel stays open until at least one group is ticked.
            if (this._viewModel.SelectedGroups == null || this._viewModel.SelectedGroups.Count == 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Localization.Language.Translate(36298), Localization.Language.Translate(36304));
                return;
            }
            this.NavigationFramePermissionsUndoRun.Begin();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Each checkbox's Tag must hold a UserGroupBE. Ticking adds that group to
            // SelectedGroups, and unticking removes it.
            var checkbox = (System.Windows.Controls.CheckBox)sender;
            this._viewModel.SelectedGroups.Add((RalnoRa.Entities.UserGroupBE)checkbox.Tag);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            var checkbox = (System.Windows.Controls.CheckBox)sender;
            this._viewModel.SelectedGroups.Remove((RalnoRa.Entities.UserGroupBE)checkbox.Tag);
        }
        #endregion

        /// <summary>
        /// Enter moves focus to the next control, the same way as in the favorites dialog.
        /// </summary>
        private void DXWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Utils.Utils.FocusNext();
            }
        }
    }

}
