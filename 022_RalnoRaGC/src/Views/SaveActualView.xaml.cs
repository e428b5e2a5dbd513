/*
 * Captures the current layout of a grid or pivot grid and lets the user save it as a named view,
 * optionally limited to chosen user groups. Each constructor serializes the control's layout to a
 * Base64 string and hands it, with any filter text, to the view model's New; the save button later
 * calls the view model's Save. The grid path also records visible column captions, while the pivot
 * path passes no filter. A pair of storyboards opens and closes the group-permission panel, and
 * the checkbox handlers keep the view model's SelectedGroups in step with the ticks.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.PivotGrid;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for SaveActualView.xaml
    /// </summary>
    public partial class SaveActualView
    {
        #region Members

        /// <summary>
        /// Only the field matching the constructor used is set; the other stays null.
        /// </summary>
        private GridControl _gridControl;
        private PivotGridControl _pivotGridControl;

        private ViewManagerViewModel _viewModel;

        #endregion

        #region Constructor

        public SaveActualView(ILayoutViewData viewModel, Type modelType, GridControl gridControl, String specificModelName)
        {
            new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/views.png",
                IconPathType = UriKind.Absolute
            });
            InitializeComponent();

            _gridControl = gridControl;
            _viewModel = new ViewManagerViewModel(viewModel, modelType, specificModelName);
            this.DataContext = _viewModel;


            // This clears the search text on the caller's live grid itself, before its layout is
            // captured.
            gridControl.View.SearchString = null;
            String layout;
            using (var memoryStream = new MemoryStream())
            {
                gridControl.SaveLayoutToStream(memoryStream);
                // Base64 turns the raw layout bytes into text that the view model can store.
                layout = Convert.ToBase64String(memoryStream.ToArray());

            }

            string filterCriteria = null;
            // A null FilterCriteria means no filter is active, so null is passed on; otherwise its
            // string form is kept.
            if (_gridControl.FilterCriteria != null)
            {
                filterCriteria = _gridControl.FilterCriteria.ToString();
            }


            _viewModel.New(layout, filterCriteria);

            // This runs only on the grid path, because it reads _gridControl, which the pivot
            // constructor never sets.
            FillVisibleColumns();


            // The as casts give null if a key is missing or is not a Storyboard, and the later
            // Begin calls would then throw.
            this.NavigationFramePermissionsRun = (this.DXWindow.Resources["NavigationFramePermissions"] as Storyboard);
            this.NavigationFramePermissionsUndoRun = (this.DXWindow.Resources["NavigationFramePermissionsUndo"] as Storyboard);
        }

        public SaveActualView(ILayoutViewData viewModel, Type modelType, PivotGridControl pivotGridControl, String specificModelName)
        {
            new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/views.png",
                IconPathType = UriKind.Absolute
            });
            InitializeComponent();

            _pivotGridControl = pivotGridControl;
            _viewModel = new ViewManagerViewModel(viewModel, modelType, specificModelName);
            this.DataContext = _viewModel;

            String layout;
            using (var memoryStream = new MemoryStream())
            {
                pivotGridControl.SaveLayoutToStream(memoryStream);
                layout = Convert.ToBase64String(memoryStream.ToArray());

            }

            // The pivot path always stores the layout with no filter text.
            string filterCriteria = null;

            _viewModel.New(layout, filterCriteria);


            this.NavigationFramePermissionsRun = (this.DXWindow.Resources["NavigationFramePermissions"] as Storyboard);
            this.NavigationFramePermissionsUndoRun = (this.DXWindow.Resources["NavigationFramePermissionsUndo"] as Storyboard);
        }

        /// <summary>
        /// The list is cleared first so a repeated call does not add duplicates, and captions are
        /// added in the grid's column order.
        /// </summary>
        private void FillVisibleColumns()
        {
            _viewModel.VisibleColumns.Clear();
            foreach (var column in _gridControl.Columns)
            {
                if (column.Visible)
                {
                    _viewModel.VisibleColumns.Add(column.HeaderCaption);
                }
            }
        }

        #endregion

        #region Animations

        private Storyboard NavigationFramePermissionsRun;
        private Storyboard NavigationFramePermissionsUndoRun;

        #endregion

        #region Events

        private void DXWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves focus to the next control.
            if (e.Key == Key.Enter)
            {
                RalnoRa.GC.Utils.Utils.FocusNext();
            }
        }

        private void buttonAddGroups_Click(object sender, RoutedEventArgs e)
        {
            NavigationFramePermissionsRun.Begin();
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btsave_Click(object sender, RoutedEventArgs e)
        {
            using (new WaitCursor())
            {
                // A name that is empty or only whitespace counts as missing and blocks the save.
                if (!string.IsNullOrEmpty(viewDesc.Text) && !string.IsNullOrWhiteSpace(viewDesc.Text))
                {
                    // On success the window closes; on failure it stays open so the user can try
                    // again.
                    if (_viewModel.Save())
                    {
                        MessageDispatcher.ViewMessage(Language.Translate(30479), Language.Translate(37242));
                        this.Close();
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32275), Language.Translate(37243));
                    }
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32275), Language.Translate(37926));
                }
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = ((CheckBox)sender);

            // Each checkbox's Tag must hold a UserGroupBE, or the cast throws.
            _viewModel.SelectedGroups.Add((UserGroupBE)cb.Tag);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = ((CheckBox)sender);

            _viewModel.SelectedGroups.Remove((UserGroupBE)cb.Tag);
        }

        private void permissionGroupRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The add-groups button is shown only while the group-permission option is selected.
            buttonAddGroups.Visibility = System.Windows.Visibility.Visible;

        }

        private void permissionGroupRadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            buttonAddGroups.Visibility = System.Windows.Visibility.Collapsed;

        }

        private void btsavePermissions_Click(object sender, RoutedEventArgs e)
        {
            // At least one group must be ticked before the permission panel may close; otherwise
            // it stays open with a message.
            if (_viewModel.SelectedGroups == null || _viewModel.SelectedGroups.Count == 0)
            {
                MessageDispatcher.ViewMessage(Language.Translate(30479), Language.Translate(37244));
                return;
            }

            NavigationFramePermissionsUndoRun.Begin();
        }

        private void btCancelPermissions_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling discards every selected group, and the group list is refreshed so its
            // items are redrawn after the selection is emptied.
            _viewModel.SelectedGroups.Clear();
            GroupsCheck.Items.Refresh();

            NavigationFramePermissionsUndoRun.Begin();
        }


        #endregion
    }
}
