/*
 * Dialog that creates an archive directory whose caption and permission type are bound to the view
 * model. For group permissions, a panel slides in and out using two storyboards taken from the
 * FolderOptionsWindow resources. The group checkboxes add to and remove from the view model's
 * SelectedGroups. OK checks the caption and the permission choice, then calls Save, and sets
 * DialogResult to true only when Save succeeds. Callers then read the edited object through
 * DigitalArchiveDirectory().
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using RalnoRa.GC.Core.ViewModel;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.GC.Utils;
using RalnoRa.Framework;

namespace RalnoRa.GC.Views
{
    public partial class AddNewDirectoryView
    {
        private AddNewDirectoryViewModel _viewModel;
        /// <summary>
        /// Both storyboards are looked up after InitializeComponent, because the
        /// FolderOptionsWindow resources exist only from then on. The "as" cast gives null when a
        /// key is missing or is not a Storyboard.
        /// </summary>
        private Storyboard NavigationFramePermissionsRun;
        private Storyboard NavigationFramePermissionsUndoRun;

        public AddNewDirectoryView(AddNewDirectoryViewModel viewModel)
        {
            new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/folder.png",
                IconPathType = System.UriKind.Absolute
            });
            
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = _viewModel;
            Topmost = true;

            NavigationFramePermissionsRun = FolderOptionsWindow.Resources["NavigationFramePermissions"] as Storyboard;
            NavigationFramePermissionsUndoRun = FolderOptionsWindow.Resources["NavigationFramePermissionsUndo"] as Storyboard;
        }

        /// <summary>
        /// Returns the same directory object the dialog edited and saved, taken straight from the
        /// view model.
        /// </summary>
        public DigitalArchiveDirectory DigitalArchiveDirectory()
        {
            return _viewModel.DigitalArchiveDirectory;
        }

        #region Button Events
        
        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            // The caption must contain at least one non-whitespace character. A caption such as "
            // " fails here and shows the 41025/41036 warning.
            if (!string.IsNullOrEmpty(_viewModel.DigitalArchiveDirectory.Caption) && !string.IsNullOrWhiteSpace(_viewModel.DigitalArchiveDirectory.Caption))
            {
                // AllUsers and Owner pass directly. SelectedGroups passes only when the group list
                // is non-null and has at least one entry. Otherwise the 36301/36302 warning
                // appears and the dialog stays open.
                if (_viewModel.DigitalArchiveDirectory.PermissionType == DigitalArchivePermissionType.AllUsers || _viewModel.DigitalArchiveDirectory.PermissionType == DigitalArchivePermissionType.Owner || (_viewModel.DigitalArchiveDirectory.PermissionType == DigitalArchivePermissionType.SelectedGroups && _viewModel.SelectedGroups != null && _viewModel.SelectedGroups.Count > 0))
                {
                    using (new WaitCursor())
                    {
                        // When Save returns false, DialogResult is left unset, so the dialog stays
                        // open for another try.
                        if (_viewModel.Save())
                        {
                            DialogResult = true;
                        }
                    }
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(36301), RalnoRa.Utils.Localization.Language.Translate(36302));
                    return;
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(41025), RalnoRa.Utils.Localization.Language.Translate(41036));
            }
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void permissionGroupRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            buttonAddGroups.Visibility = Visibility.Visible;
        }

        private void permissionGroupRadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            buttonAddGroups.Visibility = Visibility.Collapsed;
        }

        private void buttonAddGroups_Click(object sender, RoutedEventArgs e)
        {
            NavigationFramePermissionsRun.Begin();
        }

        /// <summary>
        /// Only slides the panel back, because SelectedGroups is already kept up to date by the
        /// checkbox handlers.
        /// </summary>
        private void btsavePermissions_Click(object sender, RoutedEventArgs e)
        {
            NavigationFramePermissionsUndoRun.Begin();
        }

        /// <summary>
        /// Discards every group choice, refreshes the GroupsCheck items so they are redrawn after
        /// the clear, and then slides the panel back.
        /// </summary>
        private void btCancelPermissions_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.SelectedGroups.Clear();
            GroupsCheck.Items.Refresh(); 
            NavigationFramePermissionsUndoRun.Begin();
        }

        /// <summary>
        /// Each checkbox's Tag holds its UserGroupBE. Checking adds the group and unchecking
        /// removes it, so SelectedGroups follows the checked boxes.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox currentCheckBox = (CheckBox)sender;
            _viewModel.SelectedGroups.Add((UserGroupBE)currentCheckBox.Tag);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox currentCheckBox = (CheckBox)sender;
            _viewModel.SelectedGroups.Remove((UserGroupBE)currentCheckBox.Tag);
        }
        #endregion
    }
}
