using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Asks the details a dynamic dashboard is saved with (the dashboard screen's save): it is shown, modal, as soon as
    /// it is made; OK marks the request handled with the values chosen, anything else leaves it unhandled (nothing is
    /// saved).
    /// </summary>
    public partial class DynamicDashboardSaveDetailsView : DXWindow
    {
        private readonly DynamicDashboardSaveDetailsArgs _args;

        public DynamicDashboardSaveDetailsView(DynamicDashboardSaveDetailsArgs args)
        {
            _args = args;
            InitializeComponent();
            DataContext = _args;

            // The permission kinds in their order (all users, the current user, user groups).
            uiPermissionType.ItemsSource = Enum.GetValues(typeof(PermissionTypes));
            uiPermissionType.SelectedIndex = Math.Max(0, _args.PermissionType);
            if (Application.Current?.MainWindow != null && Application.Current.MainWindow.IsVisible)
                Owner = Application.Current.MainWindow;
            ShowDialog();
        }

        private void PermissionTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            // The groups are chosen only for the user groups permission.
            uiGroups.IsEnabled = uiPermissionType.SelectedIndex == (int)PermissionTypes.UserGroups;
        }

        private void GroupsClick(object sender, RoutedEventArgs e)
        {
            var dialog = new UserGroupChooserDialogView(_args.PermissionGroups) { Owner = this };
            if (dialog.ShowDialog() == true)
            {
                _args.PermissionGroups = dialog.SelectedGroups.Cast<UserGroupBE>().ToList();
            }
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_args.Name))
            {
                uiName.Focus();
                return;
            }
            _args.PermissionType = uiPermissionType.SelectedIndex;
            _args.Handled = true;
            DialogResult = true;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            _args.Handled = false;
            DialogResult = false;
        }
    }
}
