/*
 * Defines a scheduled task that has the user pick a report, its parameter values, an export
 * layout, an email layout, a sending account and a recipient, and turns those picks into
 * GenericReportTaskSettings and a ReportTask. The settings form is built from request item groups
 * whose button actions open pickers and dialogs. Those actions keep the report, both layout ids
 * and the parameter configs in instance fields, and the items only show names, while the account
 * and recipient are read back from the items by id. For an existing task,
 * CreateSettings(ScheduledTask) must run first so its layouts and parameters are loaded. A
 * validator item blocks saving until every pick is present and the recipient looks like an
 * address.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Framework.Services;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Reports.Utils;
using RalnoRa.Resources;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;
using RalnoRa.ViewModel;
namespace RalnoRa.Model;

public class TaskGenericReport : ITaskScheduler
{
	/// <summary>
	/// One row in the report picker. Only Name is marked for display, with width 150; TypeName is
	/// the full type name used to match the saved setting.
	/// </summary>
	private sealed class ReportData
	{
		[DisplayNameLocalized("Nome")]
		[BrowsableFlags(BrowsableFlagTypes.Data)]
		[ColumnWidth(150.0)]
		public string Name { get; set; }

		public string TypeName { get; set; }

		public Type ReportType { get; set; }
	}

	private ReportData _selectedReport;

	/// <summary>
	/// Null means no parameters are configured yet, which the validator rejects. It is also reset
	/// to null when the user switches to a different report.
	/// </summary>
	private Dictionary<string, ReportParameterConfig> _parameterConfigs;

	/// <summary>
	/// Each read builds a fresh, empty form, and doing so also resets _selectedReport to null
	/// through CreateReportOptionsGroup.
	/// </summary>
	public List<BaseRequestItem> Settings => CreateBaseRequestItems();

	public Guid Id => TaskSchedulerId;

	/// <summary>
	/// These ids tag the form items, and GetValue finds items by them to read values back, so each
	/// must stay distinct.
	/// </summary>
	private readonly Guid _groupReportId = new Guid("BBCD9965-BF57-4F22-87AE-FDB834E4C222");

	private readonly Guid _selectedReportId = new Guid("71A1D68A-A910-4DDE-ABE2-E3EF703C6034");

	private readonly Guid _selectedLayoutId = new Guid("29CF7E69-7904-4F83-B319-281ECD48ACFE");

	private readonly Guid _groupEmailId = new Guid("5BADA5CC-7111-4EF7-8029-72C8B818E51A");

	private readonly Guid _emailLayoutId = new Guid("11F9C261-07C8-4814-AB70-E751753A9BFB");

	private readonly Guid _selectedEmailId = new Guid("DFB471A7-3BF3-4BCF-A662-6CAC3DC04F66");

	private readonly Guid _recipientEmailId = new Guid("A0D1E4F2-3B5C-4E8F-8A7C-9D6B5A0E1F7D");

	private RequestItem<string> _layoutNameItem;

	private RequestItem<string> _emailLayoutNameItem;

	/// <summary>
	/// Layouts of the loaded report. It stays empty until a report is loaded, so saved layout ids
	/// resolve to empty names until then.
	/// </summary>
	private List<Layout> _availableLayouts = new List<Layout>();

	/// <summary>
	/// Guid.Empty means no export layout was chosen, which the validator rejects.
	/// </summary>
	private Guid _selectedExportLayoutId = Guid.Empty;

	private Guid _selectedEmailLayoutId = Guid.Empty;

	private readonly List<Type> _allReportTypes;

	private readonly List<EmailConfiguration> _emailConfigurations;

	/// <summary>
	/// Stays Guid.Empty for a new task. Its string form keys the parameter config handed to the
	/// parameter dialog.
	/// </summary>
	private Guid _taskId = Guid.Empty;

	public static Guid TaskSchedulerId { get; } = new Guid("0053BB8F-C924-44D5-B2DB-F0D965E1A5BC");


	public string TaskName => Language.Translate(46775);

	public string TaskDescription => Language.Translate(46741);

	public bool SupportsCustomConfig => false;

	public TaskGenericReport()
	{
		// Only SMTP (XD client) accounts open to all users are offered for sending.
		_emailConfigurations = (from x in new EmailConfigurationProvider().GetAll()
			where x.PermissionType == PermissionTypes.AllUsers && x.ClientType == EmailClientType.XD
			select x).ToList();
		_allReportTypes = ReportManager.FindAllReports();
	}

	public bool CanBeLoaded()
	{
		// Loading is never refused.
		return true;
	}

	public IConfig CreateSettings()
	{
		return new GenericReportTaskSettings();
	}

	/// <summary>
	/// The account and recipient come from the form items, and everything else comes from fields
	/// set by the pickers. With no account chosen, SelectedEmail is Guid.Empty.
	/// </summary>
	public IConfig CreateSettings(List<BaseRequestItem> baseRequestItems)
	{
		return new GenericReportTaskSettings
		{
			SelectedReport = _selectedReport?.TypeName,
			ExportLayoutId = _selectedExportLayoutId,
			SelectedEmail = GetValue<EmailConfiguration>(baseRequestItems, _selectedEmailId)?.Id ?? Guid.Empty,
			RecipientEmail = GetValue<string>(baseRequestItems, _recipientEmailId),
			EmailLayoutId = _selectedEmailLayoutId,
			ParametersConfig = _parameterConfigs
		};
	}

	public List<BaseRequestItem> CreateSettings(ScheduledTask task)
	{
		// Settings of another type yield an empty form and leave every field unchanged.
		if (!(task.Settings is GenericReportTaskSettings genericReportTaskSettings))
		{
			return new List<BaseRequestItem>();
		}
		_taskId = task.Id;
		_parameterConfigs = genericReportTaskSettings.ParametersConfig;
		_selectedExportLayoutId = genericReportTaskSettings.ExportLayoutId;
		_selectedEmailLayoutId = genericReportTaskSettings.EmailLayoutId;
		// Layouts must be loaded before the items are built, because building them turns the saved
		// layout ids into names through GetLayoutNameByGuid.
		LoadAvailableLayouts(genericReportTaskSettings.SelectedReport);
		return CreateBaseRequestItems(genericReportTaskSettings);
	}

	public ScheduledTask CreateTask(IConfig settings)
	{
		return new ReportTask(settings);
	}

	public FunctionResponse<IConfig> ShowConfig()
	{
		return null;
	}

	private List<BaseRequestItem> CreateBaseRequestItems(GenericReportTaskSettings settings = null)
	{
		List<BaseRequestItem> list = new List<BaseRequestItem>();
		if (settings == null)
		{
			settings = new GenericReportTaskSettings();
		}
		list.Add(CreateReportOptionsGroup(settings));
		list.Add(CreateEmailOptionsGroup(settings));
		list.Add(GetRequestItemValidator());
		return list;
	}

	private RequestItemGroup CreateReportOptionsGroup(GenericReportTaskSettings settings)
	{
		// A saved type name that is no longer among the found reports leaves nothing selected.
		_selectedReport = null;
		if (!string.IsNullOrEmpty(settings?.SelectedReport))
		{
			Type type = _allReportTypes.Find((Type r) => r.FullName == settings.SelectedReport);
			if (type != null)
			{
				_selectedReport = new ReportData
				{
					Name = type.GetClassDisplayName(),
					TypeName = type.FullName,
					ReportType = type
				};
			}
		}
		// Shows the saved export layout's name, or an empty string if it is not among the loaded
		// layouts.
		_layoutNameItem = new RequestItem<string>(Language.Translate(47320), GetLayoutNameByGuid(settings.ExportLayoutId))
		{
			Id = _selectedLayoutId,
			CaptionPosition = LabelPosition.Left,
			ItemSize = DataRequestItemHeight.Normal,
			IsReadOnly = true,
			Template = ItemTemplate.ButtonEditTextAction,
			Action = SelectExportLayout
		};
		RequestItemGroup requestItemGroup = new RequestItemGroup(Language.Translate(34321))
		{
			Id = _groupReportId,
			Orientation = ItemGroupOrientation.Vertical,
			IsGroupActive = true,
			AllowGroupActivation = false
		};
		requestItemGroup.Content = new List<BaseRequestItem>(3)
		{
			new RequestItem<string>(Language.Translate(34005), _selectedReport?.Name)
			{
				Id = _selectedReportId,
				CaptionPosition = LabelPosition.Left,
				ItemSize = DataRequestItemHeight.Normal,
				IsReadOnly = true,
				Template = ItemTemplate.ButtonEditTextAction,
				Action = SelectReport
			},
			new RequestItem<Action>
			{
				Template = ItemTemplate.HyperLink,
				Caption = Language.Translate(46774),
				CaptionPosition = LabelPosition.Right,
				ItemSize = DataRequestItemHeight.Normal4,
				Value = ShowReportParameters
			},
			_layoutNameItem
		};
		return requestItemGroup;
	}

	private RequestItemGroup CreateEmailOptionsGroup(GenericReportTaskSettings settings)
	{
		_emailLayoutNameItem = new RequestItem<string>(Language.Translate(47321), GetLayoutNameByGuid(settings.EmailLayoutId))
		{
			Id = _emailLayoutId,
			CaptionPosition = LabelPosition.Left,
			ItemSize = DataRequestItemHeight.Normal,
			IsReadOnly = true,
			Template = ItemTemplate.ButtonEditTextAction,
			Action = SelectEmailLayout
		};
		RequestItemGroup requestItemGroup = new RequestItemGroup(Language.Translate(46165))
		{
			Id = _groupEmailId,
			Orientation = ItemGroupOrientation.Vertical,
			IsGroupActive = true,
			AllowGroupActivation = false
		};
		requestItemGroup.Content = new List<BaseRequestItem>(3)
		{
			_emailLayoutNameItem,
			new RequestItemOptions<EmailConfiguration>(Language.Translate(47117), _emailConfigurations.Find((EmailConfiguration x) => x.Id == settings?.SelectedEmail), _emailConfigurations, "Description", "")
			{
				Id = _selectedEmailId,
				CaptionPosition = LabelPosition.Left,
				ItemSize = DataRequestItemHeight.Normal
			},
			new RequestItem<string>(Language.Translate(47118), settings?.RecipientEmail)
			{
				Id = _recipientEmailId,
				CaptionPosition = LabelPosition.Left,
				ItemSize = DataRequestItemHeight.Normal,
				AllowEdit = true
			}
		};
		return requestItemGroup;
	}

	private static T GetValue<T>(IEnumerable<BaseRequestItem> requestItems, Guid requestItemId)
	{
		bool found = false;
		return GetValue<T>(requestItems, requestItemId, ref found);
	}

	/// <summary>
	/// Depth-first search that recurses into groups. The found flag tells a matched item whose
	/// value is null apart from no match. For example, the recipient item is missed in the report
	/// group, so the loop continues and finds it inside the email group. The matched item must be a
	/// DataRequestItem holding a T.
	/// </summary>
	private static T GetValue<T>(IEnumerable<BaseRequestItem> requestItems, Guid requestItemId, ref bool found)
	{
		foreach (BaseRequestItem requestItem in requestItems)
		{
			if (requestItem is RequestItemGroup { Content: var content })
			{
				T value = GetValue<T>(content, requestItemId, ref found);
				if (found)
				{
					return value;
				}
				continue;
			}
			if (requestItem.Id == requestItemId)
			{
				found = true;
				return (T)(requestItem as DataRequestItem).Value;
			}
		}
		return default(T);
	}

	private void LoadAvailableLayouts(string reportTypeName)
	{
		// A null or unknown name keeps the previous layout list.
		Type type = _allReportTypes.Find((Type r) => r.FullName == reportTypeName);
		if (type != null)
		{
			_availableLayouts = new LayoutProvider().GetAll(type);
		}
	}

	private string GetLayoutNameByGuid(Guid layoutId)
	{
		// Gives an empty string for Guid.Empty or for an id that is not in the list.
		return _availableLayouts.Find((Layout x) => x.Guid == layoutId)?.Name ?? string.Empty;
	}

	private void ShowReportParameters()
	{
		if (_selectedReport == null)
		{
			MessageDispatcher.Show(Language.Translate(40502), Language.Translate(43610), MessageButton.OK, MessageImage.Warning);
		}
		else
		{
			ShowParamView(_selectedReport.ReportType);
		}
	}

	/// <summary>
	/// Offers every found report with the current one preselected. When FindEntity returns null,
	/// nothing changes.
	/// </summary>
	private void SelectReport(BaseRequestItem item, Dictionary<Guid, object> items)
	{
		List<ReportData> reports = (from r in _allReportTypes
			select new ReportData
			{
				Name = r.GetClassDisplayName(),
				TypeName = r.FullName,
				ReportType = r
			}).ToList();
		RequestItem<string> requestItem = item as RequestItem<string>;
		// With no current report, Equals(null) is false, so no row is preselected.
		ReportData defaultValue = reports.Find((ReportData r) => r.TypeName.Equals(_selectedReport?.TypeName));
		defaultValue = Search.FindEntity(reports, defaultValue);
		if (defaultValue != null)
		{
			LoadAvailableLayouts(defaultValue.TypeName);
			_availableLayouts = new LayoutProvider().GetAll(defaultValue.ReportType);
			// Export layout, email layout and parameters belong to the old report, so they are
			// cleared when the report changes. Picking the same report again keeps them.
			if (defaultValue.TypeName != _selectedReport?.TypeName)
			{
				_layoutNameItem.Value = string.Empty;
				_selectedExportLayoutId = Guid.Empty;
				_layoutNameItem.RefreshValuesToUI();
				_emailLayoutNameItem.Value = string.Empty;
				_selectedEmailLayoutId = Guid.Empty;
				_emailLayoutNameItem.RefreshValuesToUI();
				_parameterConfigs = null;
			}
			// Set only after the comparison above, which needs the old selection.
			_selectedReport = defaultValue;
			requestItem.Value = _selectedReport.Name;
			requestItem.RefreshValuesToUI();
		}
	}

	private void SelectExportLayout(BaseRequestItem item, Dictionary<Guid, object> items)
	{
		// Exports offer only List & Label list layouts (PrintEngine exports the report with it).
		Layout layout = SelectLayout(_availableLayouts.Where((Layout x) => x.LayoutType == LayoutTypes.ListAndLabel && x.ContentType == LayoutProjectType.List).ToList());
		if (layout != null)
		{
			_selectedExportLayoutId = layout.Guid;
			_layoutNameItem.Value = layout.Name;
			_layoutNameItem.RefreshValuesToUI();
		}
	}

	private void SelectEmailLayout(BaseRequestItem item, Dictionary<Guid, object> items)
	{
		// Email layouts are limited to the Html layout type.
		Layout layout = SelectLayout(_availableLayouts.Where((Layout x) => x.LayoutType == LayoutTypes.Html).ToList());
		if (layout != null)
		{
			_selectedEmailLayoutId = layout.Guid;
			_emailLayoutNameItem.Value = layout.Name;
			_emailLayoutNameItem.RefreshValuesToUI();
		}
	}

	/// <summary>
	/// Returns null when no report is chosen. When the filtered list is empty, it shows a message
	/// and returns null.
	/// </summary>
	private Layout SelectLayout(List<Layout> layouts)
	{
		if (_selectedReport == null)
		{
			return null;
		}
		if (layouts != null && layouts.Count == 0)
		{
			MessageDispatcher.Show(Language.Translate(47319));
			return null;
		}
		return Search.FindEntity(layouts);
	}

	private RequestItemValidator GetRequestItemValidator()
	{
		// Checks run in order and stop at the first failure, each showing a warning and returning
		// false.
		return new RequestItemValidator(delegate(BaseRequestItem[] requestItems)
		{
			if (string.IsNullOrEmpty(_selectedReport?.Name))
			{
				MessageDispatcher.Show(Language.Translate(40502), Language.Translate(43610), MessageButton.OK, MessageImage.Warning);
				return false;
			}
			if (_parameterConfigs == null)
			{
				MessageDispatcher.Show(Language.Translate(46203), Language.Translate(43610), MessageButton.OK, MessageImage.Warning);
				return false;
			}
			if (_selectedExportLayoutId.Equals(Guid.Empty))
			{
				MessageDispatcher.Show(Language.Translate(47125), Language.Translate(43610), MessageButton.OK, MessageImage.Warning);
				return false;
			}
			if (GetValue<EmailConfiguration>(requestItems, _selectedEmailId) == null)
			{
				MessageDispatcher.Show(Language.Translate(47125), Language.Translate(43610), MessageButton.OK, MessageImage.Warning);
				return false;
			}
			if (_selectedEmailLayoutId.Equals(Guid.Empty))
			{
				MessageDispatcher.Show(Language.Translate(40167), Language.Translate(43610), MessageButton.OK, MessageImage.Warning);
				return false;
			}
			System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\\.[a-zA-Z]{2,}", System.Text.RegularExpressions.RegexOptions.None, TimeSpan.FromMilliseconds(100.0));
			string value = GetValue<string>(requestItems, _recipientEmailId);
			if (string.IsNullOrWhiteSpace(value))
			{
				MessageDispatcher.Show(Language.Translate(46145), Language.Translate(43610), MessageButton.OK, MessageImage.Warning);
				return false;
			}
			if (!regex.IsMatch(value))
			{
				MessageDispatcher.Show(Language.Translate(47121), Language.Translate(43610), MessageButton.OK, MessageImage.Warning);
				return false;
			}
			return true;
		});
	}

	private void ShowParamView(Type reportType)
	{
		// A null type does nothing.
		if (!(reportType == null))
		{
			DialogFactory service = GenericDialogFactoryService.GetService("ReportParameterConfig");
			if (TryGetReportInstance(reportType, out var report))
			{
				if (_parameterConfigs != null)
				{
					// Existing configs are stored in ReportGlobalVars.ParametersConfig under the
					// same task id string that is then passed to UpdateWidgetParametersValues. For
					// a new task that string is the empty Guid's.
					ReportParametersConfig reportParametersConfig = new ReportParametersConfig(_taskId.ToString())
					{
						Configs = _parameterConfigs
					};
					ReportGlobalVars.ParametersConfig[reportParametersConfig.Id] = reportParametersConfig;
				}
				ReportParameterConfigViewModel viewModel = new ReportParameterConfigViewModel(ReportParameterConfigViewModel.UpdateWidgetParametersValues(_taskId.ToString(), report.ParameterGroups, "").Item2);
				// Configs are replaced only when the dialog returns true, so cancelling keeps the
				// earlier ones.
				if (service.ShowDialog(viewModel, out var _) == true)
				{
					_parameterConfigs = viewModel.GetParameterConfigs();
				}
			}
		}
	}

	/// <summary>
	/// Creates the report with its parameterless constructor. Any exception, such as a missing
	/// constructor or a type that is not a ReportBase, is logged and yields false with a null
	/// report.
	/// </summary>
	public static bool TryGetReportInstance(Type reportType, out ReportBase report)
	{
		try
		{
			report = (ReportBase)Activator.CreateInstance(reportType);
			return true;
		}
		catch (Exception ex)
		{
			Log.Write(ex);
			report = null;
			return false;
		}
	}
}
