/*
 * A modal dialog that lists every employee group from GlobalVars for multiple selection, with its
 * DataContext set to itself. It preselects the ids of the saved groups, and it adds the current
 * user's group if that group is not already among them. On OK it forces the current user's group
 * into the selection, stores the list's selected items in SelectedGroups and closes with a true
 * result; Cancel closes with false.
 */
#pragma warning disable 1591

namespace RalnoRa.GC.Views {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Collections.ObjectModel;
    using DevExpress.Xpf.Editors;
    using RalnoRa.Framework;
    using RalnoRa.GC.Utils;
    using static RalnoRa.Utils.Localization;
    using System.ComponentModel;
    using RalnoRa.Entities;
    using DevExpress.Xpf.LayoutControl;
    using RalnoRa.Business;
    using RalnoRa.GC.Core.Utils;
    using RalnoRa.Utils;
    using DevExpress.Xpf.Core;
    using DevExpress.Mvvm;
    using System.Windows.Media.Effects;
    using DevExpress.XtraPrinting;
    
    public partial class UserGroupChooserDialogView : DevExpress.Xpf.Core.DXWindow, INotifyPropertyChanged {
        private List<UserGroupBE> _savedGroups = new List<UserGroupBE>();
        private int _currentUserGroupId = RalnoRa.Framework.SystemSettings.CurrentUser.GroupId;
        /// <summary>
        /// Holds group ids after construction, and after OK holds the list's selected items
        /// instead.
        /// </summary>
        private ObservableCollection<object> _selectedGroups = new ObservableCollection<object>();

        public ObservableCollection<object> SelectedGroups
        {
            get { return _selectedGroups; }
            set { _selectedGroups = value; }
        }

        public UserGroupChooserDialogView(List<UserGroupBE> savedGroups)
        {
            InitializeComponent();
            this.DataContext = this;
            // A null list is treated as empty, which leaves only the current user's group
            // preselected.
            if (savedGroups != null) _savedGroups = savedGroups; else _savedGroups = new List<UserGroupBE>();
            foreach (var userGroup in RalnoRa.Utils.GlobalVars.GlobalListEmployeeGroup)
            {
                // Matching is by Id, so the saved groups need not be the same objects as those in
                // the global list.
                if (_savedGroups.Any(x => x.Id == userGroup.Id))
                {
                    _selectedGroups.Add(userGroup.Id);
                }
            }
            // Contains compares with Equals, so a boxed id matches an equal id that was already
            // added.
            if (!_selectedGroups.Contains(RalnoRa.Framework.SystemSettings.CurrentUser.GroupId))
            {
                _selectedGroups.Add(RalnoRa.Framework.SystemSettings.CurrentUser.GroupId);                
            }
        }

        public ObservableCollection<object> BindingGroupsList
        {
            get
            {
                // Each read returns a new collection copied from the global list.
                return new ObservableCollection<object>(RalnoRa.Utils.GlobalVars.GlobalListEmployeeGroup);
            }
        }

        private void btOk_Click(object sender, RoutedEventArgs e) {
            // The selection is checked by group Id. If the current user's group is missing, it is
            // looked up in the global list and added.
            if (!uiPermissionList.SelectedItems.Any(x => x is UserGroupBE && (x as UserGroupBE).Id == RalnoRa.Framework.SystemSettings.CurrentUser.GroupId))
            {
                uiPermissionList.SelectedItems.Add(RalnoRa.Utils.GlobalVars.GlobalListEmployeeGroup.Find(x => x.Id == RalnoRa.Framework.SystemSettings.CurrentUser.GroupId));
            }
            SelectedGroups = uiPermissionList.SelectedItems;
            // On a null or empty selection a warning is shown and the dialog stays open with
            // DialogResult unset.
            if (_selectedGroups == null || _selectedGroups.Count == 0)
            {
                RalnoRa.Framework.MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41531), Language.Translate(41532));
                return;
            }
            this.DialogResult = true;
        }

        private void btCancel_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
#pragma warning restore 1591
