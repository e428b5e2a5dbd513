/*
 * A dialog for creating, editing and deleting task resources in the view model's Resources data
 * table, and for storing per-user permission rows for each resource. Toolbar handlers put a
 * pending resource in _selectedForChangeUserTaskResource and set _isNew. add_ItemClick then writes
 * that resource into the table, asks listeners to refresh, and saves the pending permission list
 * through UserTaskPermissionConfigProvider. A double-click on the tree switches to editing the
 * selected row, while removal deletes a row only when no other row names it as parent. A value
 * converter picks a tree icon from a numeric value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.XtraScheduler;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Data.UserTasksDataSetTableAdapters;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
	/// <summary>
	/// Interaction logic for UserTaskResourceManagerView.xaml
	/// </summary>
	public partial class UserTaskResourceManagerView : DXWindow, INotifyPropertyChanged
	{
		/// <summary>
		/// Shared view model; its UserTasksDataSet.Resources table is where every add, update and
		/// delete lands.
		/// </summary>
		private UserTasksViewModel _userTasksViewModel;
		/// <summary>
		/// Row currently selected in the tree; NewProject, remove and double-click read it, and add
		/// in edit mode writes into its underlying row.
		/// </summary>
		private DataRowView _selectedUserTaskResource;
		/// <summary>
		/// Pending resource being created or edited; it is nulled after a save or delete, after
		/// which add and remove only show a warning.
		/// </summary>
		private UserTaskResource _selectedForChangeUserTaskResource;
		/// <summary>
		/// True means add appends a new row instead of updating the selected one, and the
		/// permissions dialog receives the pending list.
		/// </summary>
		private bool _isNew;
		/// <summary>
		/// Per-user permissions waiting to be saved for the pending resource.
		/// </summary>
		private ObservableCollection<UserTaskPermissionConfig> _currentResourcePermissions;
		/// <summary>
		/// Add saves _currentResourcePermissions only while this is true.
		/// </summary>
		private bool _permissionsChanged;

		#region Constructor
		public UserTaskResourceManagerView(UserTasksViewModel.ResourceTaskManagerArgs e)
        {
			new DXToolWindow(this, new DXToolWindowStyle()
			{
				IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/picture_frame.png",
				IconPathType = UriKind.Absolute
			});

			_userTasksViewModel = e.UserTasksViewModel;			
			// The resources are loaded only when the sorted view has not been built yet, so an
			// already loaded table is reused.
			if (_userTasksViewModel.UserTasksResourcesSorted == null)
			{
				_userTasksViewModel.LoadDataTableResources();
			}

            InitializeComponent();
            // This has to follow InitializeComponent because it touches Add and
            // uiTaskResourceDescription; it opens the window in new-department mode.
            NewDepartment_ItemClick(null, null); //initialize
		}

		#endregion Constructor

		#region Public properties

		public UserTasksViewModel UserTasksViewModel { get { return _userTasksViewModel; } }

		public UserTasksDataSet.ResourcesDataTable UserTasksResources { get { return _userTasksViewModel.UserTasksDataSet.Resources; } }

		public DataRowView SelectedUserTaskResource { get { return _selectedUserTaskResource; } set { _selectedUserTaskResource = value; } }

		public UserTaskResource SelectedForChangeUserTaskResource { get { return _selectedForChangeUserTaskResource; } set { _selectedForChangeUserTaskResource = value; } }

		/// <summary>
		/// False whenever nothing is pending, for example right after a save.
		/// </summary>
		public bool IsDepartment { get { return _selectedForChangeUserTaskResource != null && _selectedForChangeUserTaskResource.IsDepartment; } }

		#endregion Public properties

		#region Events

		private void NewDepartment_ItemClick(object sender, ItemClickEventArgs e)
		{
			_isNew = true;
			_selectedForChangeUserTaskResource = new UserTaskResource();
			// ParentId is 0 here, whereas NewProject uses the selected row's Id.
			_selectedForChangeUserTaskResource.ParentId = 0;
			_selectedForChangeUserTaskResource.DaysPlanned = 0;
			OnPropertyChanged("SelectedForChangeUserTaskResource");
			Add.IsEnabled = true;
			Add.Content = Language.Translate(39097);
			uiTaskResourceDescription.IsEnabled = true;
			uiTaskResourceDescription.Focus();
			OnPropertyChanged("IsDepartment");
			// Every employee gets the default permission; TaskResourceId is the unsaved object's
			// Id, and add replaces it after the insert.
			_currentResourcePermissions = new ObservableCollection<UserTaskPermissionConfig>();
			foreach (UserBE user in GlobalVars.GlobalListEmployee)
			{
				_currentResourcePermissions.Add(
					new UserTaskPermissionConfig(user) { TaskResourceId = _selectedForChangeUserTaskResource.Id, Permission = GlobalVars.DefaultUserTaskPermission });
			}

			// Set so that add saves these defaults even if the permissions dialog is never opened.
			_permissionsChanged = true;
		}

		private void NewProject_ItemClick(object sender, ItemClickEventArgs e)
		{
			if (_selectedUserTaskResource != null)
			{
				// A non-department selection is resolved to its department, so the EditTasks check
				// is made against the department; a null department skips the check.
				var selection = (UserTaskResource)((UserTasksDataSet.ResourcesRow)_selectedUserTaskResource.Row);
				UserTaskResource department = null;
				if (!selection.IsDepartment)
				{
					department = _userTasksViewModel.GetDepartment(selection.Id);
				}
				else
				{
					department = selection;
				}

				if (department != null && !RalnoRa.Utils.Utils.UserTaskHasPermission(department.Id, UserTaskPermission.EditTasks))
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39053), Language.Translate(39099, new[] { department.Description }));
					return;
				}				

				_isNew = true;
				_selectedForChangeUserTaskResource = new UserTaskResource();
				// The new resource becomes a child of the selected row.
				_selectedForChangeUserTaskResource.ParentId = ((UserTasksDataSet.ResourcesRow)_selectedUserTaskResource.Row).Id;
				_selectedForChangeUserTaskResource.DaysPlanned = 0;
				OnPropertyChanged("SelectedForChangeUserTaskResource");
				Add.IsEnabled = true;
				Add.Content = Language.Translate(39098);
				uiTaskResourceDescription.IsEnabled = true;
				uiTaskResourceDescription.Focus();
				OnPropertyChanged("IsDepartment");
				_currentResourcePermissions = new ObservableCollection<UserTaskPermissionConfig>();
				foreach (UserBE user in GlobalVars.GlobalListEmployee)
				{
					// Under a department every user gets the default permission; under any other
					// resource each user inherits their current permission on the selected
					// resource.
					if (selection.IsDepartment)
					{
					_currentResourcePermissions.Add(new UserTaskPermissionConfig(user) 
						{TaskResourceId = _selectedForChangeUserTaskResource.Id, Permission = GlobalVars.DefaultUserTaskPermission });
					}
					else
					{
						_currentResourcePermissions.Add(new UserTaskPermissionConfig(user)
						{ TaskResourceId = _selectedForChangeUserTaskResource.Id, Permission = RalnoRa.Utils.Utils.GetPermissions(user.Id, selection.Id) });
					}
				}

				_permissionsChanged = true;
			}
			else
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39053), Language.Translate(39100));
			}
		}

		private void add_ItemClick(object sender, ItemClickEventArgs e)
		{
			if (_selectedForChangeUserTaskResource != null)
			{
				bool isDepartment = _selectedForChangeUserTaskResource.IsDepartment;
				// Captured here because the pending object is nulled before the permissions are
				// saved.
				int updatedResourceId = _selectedForChangeUserTaskResource.Id;
				// Only non-department resources are checked for EditTasks on their department.
				if (!_selectedForChangeUserTaskResource.IsDepartment)
				{
					UserTaskResource department = _userTasksViewModel.GetDepartment(_selectedForChangeUserTaskResource.Id);
					if (department != null && !RalnoRa.Utils.Utils.UserTaskHasPermission(department.Id, UserTaskPermission.EditTasks))
					{
						MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39053), Language.Translate(39101, new[] { department.Description }));
						return;
					}
				}

				if (!string.IsNullOrEmpty(_selectedForChangeUserTaskResource.Description))
				{
					if (!_isNew)
					{
						// Edit mode copies the pending values into the selected row; in new mode
						// Update fills a fresh row, which is then added.
						_selectedForChangeUserTaskResource.Update(((UserTasksDataSet.ResourcesRow)_selectedUserTaskResource.Row));
					}
					else
					{
						_userTasksViewModel.UserTasksDataSet.Resources.AddResourcesRow(
							_selectedForChangeUserTaskResource.Update(_userTasksViewModel.UserTasksDataSet.Resources.NewResourcesRow()));
					}

					RefreshData();
					OnPropertyChanged("UserTasksResources");
					// Clearing the pending object disables saving until New or a double-click sets
					// another one.
					_selectedForChangeUserTaskResource = null;
					OnPropertyChanged("SelectedForChangeUserTaskResource");
					Add.IsEnabled = false;
					Add.Content = Language.Translate(39102);
					uiTaskResourceDescription.IsEnabled = false;
					
					if (_permissionsChanged && _currentResourcePermissions != null)
					{
						var provider = new UserTaskPermissionConfigProvider();
						if (_isNew)
						{
							// The just-added row is taken to be the last in the table, and its Id
							// replaces the placeholder on each config.
							updatedResourceId = _userTasksViewModel.UserTasksDataSet.Resources.Last().Id;

							foreach (UserTaskPermissionConfig config in _currentResourcePermissions)
							{
								config.TaskResourceId = updatedResourceId;
							}
						}
						else
						{
							var lRes = new List<int>();
							if (isDepartment)
							{
								// For an edited department the same permissions are copied to the
								// ids returned, except the first, which is dropped; the
								// department's own list is saved below. Example: ids {5, 8, 9} and
								// 3 configs give 6 new configs, for 8 and 9.
								lRes = _userTasksViewModel.Presenter.GetChildResourcesIds(updatedResourceId);
								if (lRes.Count > 0)
								{
									lRes.RemoveAt(0);
									var updatedPermissionConfig = new List<UserTaskPermissionConfig>();

									foreach (var id in lRes)
									{
										foreach (var config in _currentResourcePermissions)
										{
											updatedPermissionConfig.Add(
												new UserTaskPermissionConfig
												{
													UserId = config.UserId,
													Permission = config.Permission,
													TaskResourceId = id
												});
										}
									}

									provider.Save(updatedPermissionConfig);
								}
							}
						}						

						try
						{
							provider.Save(_currentResourcePermissions);
							// Reset only on success, so a failed save stays pending; the global
							// reload makes later permission checks see the new values.
							_permissionsChanged = false;
							GlobalVars.LoadUserTasksPermissions();
						}
						catch (Exception ex)
						{
							Log.Write(ex);
							MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39053), Language.Translate(39103));
						}
					}
				}
				else
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39053), Language.Translate(39104));
					return;
				}
			}
			else
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39053), Language.Translate(39105));
			}
		}

		private void remove_ItemClick(object sender, ItemClickEventArgs e)
		{
			if (_selectedForChangeUserTaskResource == null)
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39053), Language.Translate(39164));
				return;
			}

			// Removal is blocked if any row has the selected row's Id as ParentId; the check uses
			// the tree selection, not the pending object.
			var childResource = _userTasksViewModel.UserTasksDataSet.Resources.FirstOrDefault(x => x.ParentId == ((UserTasksDataSet.ResourcesRow)_selectedUserTaskResource.Row).Id);

			if (childResource == null)
			{
				// The row to delete; its Id is captured before the row is deleted, for the permission
				// cleanup below.
				var selection = (UserTaskResource)((UserTasksDataSet.ResourcesRow)_selectedUserTaskResource.Row);
				// Captured before Delete, because the permission cleanup below needs the Id after
				// the row is deleted.
				int updatedResourceId = selection.Id;
				if (!selection.IsDepartment)
				{
					UserTaskResource department = _userTasksViewModel.GetDepartment(selection.Id);
					if (department != null && !RalnoRa.Utils.Utils.UserTaskHasPermission(department.Id, UserTaskPermission.EditTasks))
					{
						MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39053), Language.Translate(39108, new[] { department.Description }));
						return;
					}
				}				

				// The confirmation defaults to No.
				if (MessageDispatcher.Show(Language.Translate(39106), Language.Translate(39107), RalnoRa.Framework.MessageButton.YesNo, RalnoRa.Framework.MessageImage.Warning, RalnoRa.Framework.MessageResult.No) == RalnoRa.Framework.MessageResult.Yes)
				{
					int i = _userTasksViewModel.UserTasksDataSet.Resources.Rows.IndexOf(((UserTasksDataSet.ResourcesRow)_selectedUserTaskResource.Row));
					if (i >= 0 && _userTasksViewModel.UserTasksDataSet.Resources.Rows.Count > i)
					{
						// DataRow.Delete marks the row as deleted in the data set.
						_userTasksViewModel.UserTasksDataSet.Resources.Rows[i].Delete();
						RefreshData();
						OnPropertyChanged("UserTasksResources");
						_selectedForChangeUserTaskResource = null;
						OnPropertyChanged("SelectedForChangeUserTaskResource");
						Add.IsEnabled = false;
						Add.Content = Language.Translate(39102);
						uiTaskResourceDescription.IsEnabled = false;

						try
						{
							var provider = new UserTaskPermissionConfigProvider();
							// Permission rows are deleted by the captured Id; a failure here is
							// only logged and does not undo the row deletion.
							provider.DeleteForResource(updatedResourceId);
							_userTasksViewModel.SelectInNavBar(0, 0);
						}
						catch (Exception ex)
						{
							Log.Write(ex);
						}
					}
				}
			}
			else
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39053), Language.Translate(39119));
			}
		}
		#endregion Events

		#region Mouse Events
		/// <summary>
		/// Switches to edit mode on the selected row. Pending permissions, made for the resource
		/// edited before, are dropped: Save writes only those chosen for this row in the permissions
		/// dialog.
		/// </summary>
		private void TreeListTaskResources_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _isNew = false;
            _permissionsChanged = false;
			// The pending object is converted from the selected ResourcesRow, so add later writes
			// its values back into that same row.
			_selectedForChangeUserTaskResource = (UserTaskResource)((UserTasksDataSet.ResourcesRow)_selectedUserTaskResource.Row);
			OnPropertyChanged("SelectedForChangeUserTaskResource");
			Add.IsEnabled = true;
			Add.Content = Language.Translate(39109);
            uiTaskResourceDescription.IsEnabled = true;
            uiTaskResourceDescription.Focus();
			// SelectAll is queued on the dispatcher so it runs after the current input handling,
			// once the box has focus.
			Dispatcher.BeginInvoke(new Action(() =>
            {                
				uiTaskResourceDescription.SelectAll();				
            }));
            OnPropertyChanged("IsDepartment");
		}
		#endregion Events

		#region Private methods

		private void RefreshData()
		{
			if (_userTasksViewModel.RefreshDataRequest != null)
			{
				// Refreshes the chart, Gantt and tree list; nothing happens if no handler is
				// attached.
				_userTasksViewModel.RefreshDataRequest(UserTasksRefreshType.ChartGanttTreeList, null);
			}
		}

		#endregion Private methods

		#region INotifyPropertyChanged members
		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion INotifyPropertyChanged members

		private void btCancel_Click(object sender, RoutedEventArgs e)
		{
			// Closes with true; rows already added or updated stay in the data set.
			DialogResult = true;
		}

		private void uiPermissions_Click(object sender, RoutedEventArgs e)
		{
			if (RalnoRa.Framework.SystemSettings.CurrentUser.CheckActionPermission("UserTasks_Permissions"))
			{
				// A pending resource with a nonzero Id is required.
				if (_selectedForChangeUserTaskResource != null && _selectedForChangeUserTaskResource.Id != 0)
				{
					UserPermissionsView view = null;
					// New mode hands the pending list to the dialog to start from; edit mode
					// passes null.
					if (_isNew)
					{
						view = new UserPermissionsView(_selectedForChangeUserTaskResource, _currentResourcePermissions);
					}
					else
					{
						view = new UserPermissionsView(_selectedForChangeUserTaskResource, null);
					}

					view.ShowDialog();

					// Only a true result replaces the pending list and marks it for saving.
					if (view.DialogResult.HasValue)
					{
						if (view.DialogResult.Value)
						{
							_currentResourcePermissions = view.PermissionConfig;
							_permissionsChanged = true;
						}
					}
				}
				else
				{
					MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39053), Language.Translate(39110));
				}
			}
			else
			{
				MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(39053), Language.Translate(39111));
			}
		}
	}

	/// <summary>
	/// The value is parsed as an int: a positive number gives the picture-frame icon, and null,
	/// non-numeric, 0 or negative values give the company icon. Example: "7" gives picture frame,
	/// "0" gives company.
	/// </summary>
	public class TaskResourceImageConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			int id = -1;

			if (value != null && int.TryParse(value.ToString(), out id) && id > 0)
			{
				return "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/picture_frame.png";
			}

			return "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/company.png";
		}

		/// <summary>
		/// One-way only; returns null.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
}
