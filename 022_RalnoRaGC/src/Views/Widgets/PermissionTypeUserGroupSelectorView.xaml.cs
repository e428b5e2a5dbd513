/*
 * Dialog for choosing user groups, returning them in SelectedGroups. The choices come from the
 * global employee group list, and IsMyGroup holds the current user's group id unless that user is
 * an admin or supervisor. Each checkbox carries its group in Tag, and the checked and unchecked
 * handlers keep SelectedGroups matching the ticked boxes. Save closes the dialog with true only
 * when something is selected. Cancel empties the selection and closes with false, so the caller
 * can read SelectedGroups after the dialog returns.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace Views.Widgets
{
    /// <summary>
    /// Interaction logic for PermissionTypeUserGroupSelectorView.xaml
    /// </summary>
    public partial class PermissionTypeUserGroupSelectorView : DXWindow
    {
        /// <summary>
        /// Registered with no default value, so the constructor supplies the list.
        /// </summary>
        public static readonly DependencyProperty GroupsListProperty =
            DependencyProperty.Register("GroupsList", typeof(List<UserGroupBE>), typeof(PermissionTypeUserGroupSelectorView));

        public List<UserGroupBE> GroupsList
        {
            get => (List<UserGroupBE>)GetValue(GroupsListProperty);
            set => SetValue(GroupsListProperty, value);
        }

        public static readonly DependencyProperty SelectedGroupsProperty =
            DependencyProperty.Register("SelectedGroups", typeof(ObservableCollection<UserGroupBE>), typeof(PermissionTypeUserGroupSelectorView));

        public ObservableCollection<UserGroupBE> SelectedGroups
        {
            get => (ObservableCollection<UserGroupBE>)GetValue(SelectedGroupsProperty);
            set => SetValue(SelectedGroupsProperty, value);
        }

        public static readonly DependencyProperty IsNewProperty =
            DependencyProperty.Register("IsNew", typeof(bool), typeof(PermissionTypeUserGroupSelectorView));

        public bool IsNew
        {
            get => (bool)GetValue(IsNewProperty);
            set => SetValue(IsNewProperty, value);
        }

        /// <summary>
        /// Stays at the int default of 0 for admins and supervisors, because the constructor sets
        /// it only for other users.
        /// </summary>
        public static readonly DependencyProperty IsMyGroupProperty =
            DependencyProperty.Register("IsMyGroup", typeof(int), typeof(PermissionTypeUserGroupSelectorView));

        public int IsMyGroup
        {
            get => (int)GetValue(IsMyGroupProperty);
            set => SetValue(IsMyGroupProperty, value);
        }

        public PermissionTypeUserGroupSelectorView()
        {
            // Assigns the global list itself rather than a copy, and does so before
            // InitializeComponent so the markup sees it when it loads.
            GroupsList = GlobalVars.GlobalListEmployeeGroup;

            if (!SystemSettings.CurrentUser.IsAdmin && !SystemSettings.CurrentUser.Supervisor)
            {
                IsMyGroup = SystemSettings.CurrentUser.GroupId;
            }

            // Each dialog starts with an empty selection, since the checkbox handlers fill it only
            // as boxes are ticked.
            SelectedGroups = new ObservableCollection<UserGroupBE>();
            InitializeComponent();
            GroupsCheck.Items.Refresh();

        }

        private void ButtonSavePermissions_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog; for example, two ticked groups give true and
            // none gives false.
            DialogResult = SelectedGroups != null && SelectedGroups.Count > 0;
        }

        private void ButtonCancelPermissions_Click(object sender, RoutedEventArgs e)
        {
            // Emptied so a caller that reads SelectedGroups after a cancel finds no groups.
            SelectedGroups?.Clear();
            GroupsCheck.Items.Refresh();

            DialogResult = false;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The handler assumes the sender is a CheckBox whose Tag is the UserGroupBE it
            // represents.
            var chbSender = (CheckBox)sender;
            if(SelectedGroups == null)
            {
                SelectedGroups = new ObservableCollection<UserGroupBE>();
            }
            SelectedGroups.Add((UserGroupBE)chbSender.Tag);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            var chbSender = (CheckBox)sender;
            if (SelectedGroups == null)
            {
                SelectedGroups = new ObservableCollection<UserGroupBE>();
            }
            // Unticking a group that is not in the collection leaves it unchanged.
            SelectedGroups.Remove((UserGroupBE)chbSender.Tag);
        }
    }
}
