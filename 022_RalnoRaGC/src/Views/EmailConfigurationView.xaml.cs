/*
 * Hosts an email-configuration editor as a user control that implements IView for its
 * EmailConfigurationViewModel. That view model becomes the DataContext before the XAML loads, so
 * bindings resolve on the first load. Closing tells the view model first and then raises
 * ViewClosed with the view id, while showing only makes the control visible. Radio-button handlers
 * show or hide the add-groups button, and its click edits the selected configuration's user-group
 * ids through a selector dialog.
 */
using System;
using System.Linq;
using System.Windows;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
    public partial class EmailConfigurationView : System.Windows.Controls.UserControl, IView<EmailConfigurationViewModel>
    {
        public EmailConfigurationViewModel ViewModel { get; }
        public Object Ribbon => MainRibbon;

        public string ViewId => this.ViewModel.ViewId;
        public RalnoRa.Utils.WindowTypes Type => RalnoRa.Utils.WindowTypes.Entity;

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public EmailConfigurationView(EmailConfigurationViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = this.ViewModel;
            InitializeComponent();
        }

        public void Close()
        {
            // The view model is notified before any ViewClosed listener, and those listeners
            // receive the view model's ViewId.
            this.ViewModel.OnViewClosed();
            this.OnViewClosed();
        }

        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                var args = new ViewClosedEventArgs(this.ViewModel.ViewId);
                ViewClosed(this, args);
            }
        }

        public void Show()
        {
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The entity argument is ignored, so this behaves like Show().
        /// </summary>
        public void Show(Object Entity)
        {
            this.Visibility = Visibility.Visible;
        }

        ViewModelBase IView.ViewModel => ViewModel;

        private void PermissionGroupRadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            buttonAddGroups.Visibility = Visibility.Collapsed;
        }

        private void PermissionGroupRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            buttonAddGroups.Visibility = Visibility.Visible;
        }

        private void ButtonAddGroups_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new global::Views.Widgets.PermissionTypeUserGroupSelectorView();

            // A null id list is replaced by an empty array so the Contains filter below can run.
            if (ViewModel.SelectedEmailConfiguration.UserGroupIds == null)
                ViewModel.SelectedEmailConfiguration.UserGroupIds = Array.Empty<int>();

            // Preselects the dialog's groups whose Id appears in UserGroupIds. An id with no
            // matching group in GroupsList is not carried in. Example: ids [2,5] with groups 2 and
            // 3 preselects only group 2.
            dialog.SelectedGroups = new System.Collections.ObjectModel.ObservableCollection<UserGroupBE>(
                dialog.GroupsList.Where(g => ViewModel.SelectedEmailConfiguration.UserGroupIds.Contains(g.Id))
            );

            // ShowDialog returns bool?, so comparing with true treats both null and false as a
            // cancel. Only on true is the array replaced by the ids of the groups still selected,
            // which can drop ids that were never shown.
            if (true == dialog.ShowDialog())
            {
                this.ViewModel.SelectedEmailConfiguration.UserGroupIds = dialog.SelectedGroups.Select(x => x.Id).ToArray();
            }
        }
    }
}
