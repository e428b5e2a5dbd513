/*
 * A settings dialog for eleven scheduler label categories (color and display name) and the user
 * task configuration. The constructor records an MD5 hash of the list's JSON, so
 * ListCategoriesHaveChanges can detect edits by hashing again. A list that is null or does not
 * hold exactly 11 items is rebuilt from the original label collection. Apply commits the grid
 * editor and closes with true, exit closes with false, and restore-settings asks the view model to
 * clear settings.
 */
using DevExpress.XtraScheduler;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
	/// <summary>
	/// Lógica de interacción para UserTasksConfigurationsView.xaml
	/// </summary>
	public partial class UserTasksConfigurationsView : DXWindow
	{
		private UserTasksViewModel _viewModel;
		private SchedulerCrmCategoriesBE _item = new SchedulerCrmCategoriesBE();
		private UserTaskUserConfiguration _userConfigurations;
		private ObservableCollection<SchedulerCrmCategoriesBE> _list;
		private DevExpress.XtraScheduler.AppointmentLabelCollection _original;
		private string _error;
		private string _listHash;

		public UserTasksConfigurationsView(UserTaskUserConfiguration userConfigurations, ObservableCollection<SchedulerCrmCategoriesBE> list, DevExpress.XtraScheduler.AppointmentLabelCollection original, UserTasksViewModel viewModel = null)
		{
			new DXToolWindow(this, new DXToolWindowStyle()
			{
				IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/gear.png",
				IconPathType = UriKind.Absolute
			});

			_userConfigurations = userConfigurations;

			_list = list;			
			// The hash is taken before any rebuild, so a list rebuilt by this constructor reports
			// changes: a null list hashes to null, and the rebuilt list does not.
			_listHash = ComputeHash(_list);

			_original = original;
			_viewModel = viewModel;

			if (_list == null || _list.Count != 11)
				ResetListToDefault(_original);

			InitializeComponent();			
		}

		#region Properties

		public UserTaskUserConfiguration UserConfigurations
		{
			get
			{
				return _userConfigurations;
			}
			set
			{
				_userConfigurations = value;
			}
		}

		public ObservableCollection<SchedulerCrmCategoriesBE> List
		{
			get
			{
				return _list;
			}
			set
			{
				_list = value;
			}
		}

		public string Error
		{
			get
			{
				return _error;
			}
		}

		public bool ListCategoriesHaveChanges
		{
			get
			{
				return _listHash != ComputeHash(_list);
			}
		}

		#endregion Properties

		#region Private methods

		private void ResetListToDefault(AppointmentLabelCollection list)
		{
			if (_list == null)
				_list = new ObservableCollection<SchedulerCrmCategoriesBE>();

			_list.Clear();

			// Reads label indexes 0 to 10 from the source, so it needs at least 11 labels; CrmId
			// is set to -1 on each entry.
			for (int i = 0; i < 11; i++)
			{
				_list.Add(new SchedulerCrmCategoriesBE()
				{
					SchedulerId = i,
					Color = ColorToHexConverter(list[i].Color),
					DisplayName = list[i].DisplayName,
					CrmId = -1
				});
			}
		}

		private string ColorToHexConverter(System.Drawing.Color c)
		{
			// Alpha is dropped and each channel becomes two uppercase hex digits; for example
			// RGB(255, 128, 0) gives "#FF8000".
			return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
		}

		private string ComputeHash(ObservableCollection<SchedulerCrmCategoriesBE> value)
		{
			if (value != null)
			{
				string hashString = string.Empty;

				try
				{
					// Serializing the whole collection means any property change alters the hash;
					// on an exception the result stays an empty string.
					foreach (var x in new MD5CryptoServiceProvider().ComputeHash(Encoding.Unicode.GetBytes(JsonConvert.SerializeObject(value))))
					{
						hashString += x.ToString("x2");
					}
				}
				catch (Exception)
				{

				}

				return hashString;
			}

			return null;
		}

		#endregion Private methods

		private void DisplayName_Validate(object sender, GridCellValidationEventArgs e)
		{
			if (e.Value == null || string.IsNullOrEmpty(e.Value.ToString()))
			{
				e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
				// The message is also kept in _error so the Error property can expose it.
				e.ErrorContent = _error = Language.Translate(39120);
				e.IsValid = false;
			}
		}

		#region Events

		private void RestoreDefault_Click(object sender, RoutedEventArgs e)
		{
			// The existing collection is cleared and refilled in place rather than replaced.
			ResetListToDefault(_original);
		}

		private void RestoreSettings_Click(object sender, RoutedEventArgs e)
		{
			if (_viewModel != null)
			{
				if (MessageDispatcher.Show(Language.Translate(39225), Language.Translate(39226), RalnoRa.Framework.MessageButton.YesNo, RalnoRa.Framework.MessageImage.Question, RalnoRa.Framework.MessageResult.Yes) == RalnoRa.Framework.MessageResult.Yes)
				{
					_viewModel.ShowTaskView(new CommandParameter("cleanSettings"));
					// Closes with false after requesting the settings cleanup.
					DialogResult = false;
				}
			}
		}

		private void btApply_Click(object sender, RoutedEventArgs e)
		{
			// Committing the open cell editor first pushes a pending edit into the list before the
			// dialog closes.
			TVCategories.CloseEditor();
			DialogResult = true;
		}

		private void btExit_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		#endregion Events
	}
}
