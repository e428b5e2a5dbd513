using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Core;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The employees' permissions on a user tasks department or project (the resources manager's permissions button):
    /// the permissions handed in (a resource not saved yet), else each employee's current ones. They are edited on
    /// copies; OK gives them in PermissionConfig, Cancel leaves them as they were.
    /// </summary>
    public partial class UserPermissionsView : DXWindow
    {
        /// <summary>One employee's permission as three flags.</summary>
        public class PermissionRow
        {
            public PermissionRow(UserTaskPermissionConfig config)
            {
                Config = config;
            }

            public UserTaskPermissionConfig Config { get; }

            public string UserName => Config.UserName;

            public bool View { get => Has(UserTaskPermission.View); set => Set(UserTaskPermission.View, value); }

            public bool EditTasks { get => Has(UserTaskPermission.EditTasks); set => Set(UserTaskPermission.EditTasks, value); }

            public bool EditProjects { get => Has(UserTaskPermission.EditProjects); set => Set(UserTaskPermission.EditProjects, value); }

            private bool Has(UserTaskPermission flag) => (Config.Permission & flag) == flag;

            private void Set(UserTaskPermission flag, bool value)
            {
                Config.Permission = value ? Config.Permission | flag : Config.Permission & ~flag;
            }
        }

        private readonly List<PermissionRow> _rows;

        public UserPermissionsView(UserTaskResource resource, ObservableCollection<UserTaskPermissionConfig> permissions)
        {
            InitializeComponent();

            IEnumerable<UserTaskPermissionConfig> source = permissions ?? new ObservableCollection<UserTaskPermissionConfig>(
                GlobalVars.GlobalListEmployee.Select(user => new UserTaskPermissionConfig(user)
                {
                    TaskResourceId = resource.Id,
                    Permission = RalnoRa.Utils.Utils.GetPermissions(user.Id, resource.Id)
                }));
            _rows = source.Select(x => new PermissionRow(new UserTaskPermissionConfig
            {
                UserId = x.UserId,
                UserName = x.UserName,
                TaskResourceId = x.TaskResourceId,
                Permission = x.Permission
            })).ToList();
            uiPermissions.ItemsSource = _rows;
        }

        /// <summary>The permissions chosen (set when the dialog is accepted).</summary>
        public ObservableCollection<UserTaskPermissionConfig> PermissionConfig { get; private set; }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            uiPermissions.CommitEdit();
            PermissionConfig = new ObservableCollection<UserTaskPermissionConfig>(_rows.Select(x => x.Config));
            DialogResult = true;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
