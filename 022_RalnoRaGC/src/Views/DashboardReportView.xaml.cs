/*
 * Shows a report view model's rows in a DevExpress grid named ReportList inside a dashboard
 * widget. Construction sets the data context, copies the grid's current layout into the view
 * model's view "0", and subscribes to caption changes, which are applied to grid headers on the
 * grid's dispatcher. Settings are stored under keys built from the model's ValuesType name, with
 * the grid layout kept as base64 text. Export builds a separate grid from cloned columns and the
 * currently shown rows inside a progress dialog, applies the live grid's layout, then writes the
 * chosen format. Row collection walks visible indices and descends into collapsed groups so their
 * data rows are included.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using RalnoRa.Business;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Utils.ProgressDialog;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Views;

public partial class DashboardReportView : UserControl, IView<ReportViewModel>, IView
{
	private ReportViewModel _viewModel;

	public ReportViewModel ViewModel => _viewModel;

	public event EventHandler<ViewClosedEventArgs> ViewClosed;

	/// <summary>A report's table in a dashboard widget, with the widget's bar (refresh, print, SQL) when showMenu is set.</summary>
	public DashboardReportView(ReportViewModel viewModel, bool showMenu)
	{
		_viewModel = viewModel;
		InitializeComponent();
		mainBar.Visible = showMenu;
		// SetBinding reads ReportList, so it has to run after InitializeComponent has created the
		// grid.
		SetBinding();
		base.Loaded += View_Loaded;
	}

	private void View_Loaded(object sender, RoutedEventArgs e)
	{
		// Loaded fires each time the control enters the visual tree; unsubscribing first keeps
		// OnViewLoaded to a single call.
		base.Loaded -= View_Loaded;
		_viewModel.OnViewLoaded();
	}

	public void SetBinding()
	{
		base.DataContext = _viewModel;
		// SingleOrDefault returns null when no view has ID "0" and throws if two views share it.
		RalnoRa.GC.Core.Model.LayoutView layoutView = _viewModel.Views.SingleOrDefault((RalnoRa.GC.Core.Model.LayoutView x) => x.ViewID.Equals("0"));
		if (layoutView != null)
		{
			MemoryStream memoryStream = new MemoryStream();
			ReportList.SaveLayoutToStream(memoryStream);
			layoutView.LayoutSettings = Convert.ToBase64String(memoryStream.ToArray());
		}
		_viewModel.Model.ColumnCaptionRefresh += _viewModel_ColumnCaptionsRefresh;
	}

	private void _viewModel_ColumnCaptionsRefresh(object sender, ColumnCaptionRefreshEventArgs e)
	{
		foreach (RalnoRa.Framework.Column column in e.Columns)
		{
			// The header change is queued on the grid's dispatcher, so the event can be raised
			// from another thread; columns whose FieldName has no grid column are ignored.
			ReportList.Dispatcher.BeginInvoke(new Action(delegate
			{
				GridColumn fromDesignColumn = ReportList.Columns.FirstOrDefault((GridColumn x) => x.FieldName == column.FieldName);
				if (fromDesignColumn != null)
				{
					fromDesignColumn.Header = column.FieldCaption;
				}
			}));
		}
	}

	public void Show()
	{
		base.Visibility = Visibility.Visible;
		Focus();
		SetBinding();
	}

	public void Show(object Entity)
	{
		throw new NotSupportedException();
	}

	public void Close()
	{
		// If the parent is not a DocumentPanel, the cast exception is swallowed and closing still
		// notifies the view model and listeners.
		try
		{
			((DocumentPanel)base.Parent).Closed = true;
		}
		catch (Exception)
		{
		}
		// The view model is told before ViewClosed subscribers, which receive its ViewId.
		_viewModel.OnViewClosed();
		OnViewClosed();
	}

	private void OnViewClosed()
	{
		if (this.ViewClosed != null)
		{
			ViewClosedEventArgs args = new ViewClosedEventArgs(_viewModel.ViewId);
			this.ViewClosed(this, args);
		}
	}

	public object Ribbon => null;

	public string ViewId => _viewModel.ViewId;

	private void Export(string exportType, string path)
	{
		// The layout is captured on the UI thread before the background work starts, then rewound
		// so RestoreLayoutFromStream reads it from the start.
		MemoryStream layout = new MemoryStream();
		ReportList.SaveLayoutToStream(layout);
		layout.Seek(0L, SeekOrigin.Begin);
		// Cloning gives the export its own column objects, so the live model columns are not
		// shared with the export grid.
		List<RalnoRa.Framework.Column> modelColumnsList = (from objEntity in _viewModel.ModelColumns
			select (RalnoRa.Framework.Column)objEntity.Clone()).ToList();
		IEnumerable<RalnoRa.Framework.Column> modelColumns = new ObservableCollection<RalnoRa.Framework.Column>(modelColumnsList);
		// The dialog title is the translated text followed by the format name, e.g. "...PDF".
		ProgressDialog.ExecuteSTA(Window.GetWindow(this), RalnoRa.Utils.Localization.Language.Translate(41297) + exportType, delegate
		{
			IEnumerable<RalnoRa.Framework.Column> visibleColumns = from col in modelColumns
				select col into col
				where col.Visible
				select col;
			List<object> data = new List<object>();
			// ReportList belongs to the UI thread; Invoke blocks until every shown row has been
			// copied into data.
			base.Dispatcher.Invoke(delegate
			{
				foreach (int dataRowHandle in GetDataRowHandles())
				{
					data.Add(ReportList.GetRow(dataRowHandle));
				}
			});
			GridControl c = new GridControl
			{
				AutoGenerateColumns = AutoGenerateColumnsMode.None,
				ColumnsSource = visibleColumns,
				ItemsSource = data,
				Name = "ReportList"
			};
			c.PopulateColumns();
			foreach (GridColumn item in c.Columns)
			{
				// Generated columns with no matching visible model column are hidden so they stay
				// out of the file.
				if (!visibleColumns.Any((RalnoRa.Framework.Column col) => col.FieldName.Equals(item.FieldName)))
				{
					item.Visible = false;
				}
			}
			c.RestoreLayoutFromStream(layout);
			// Only "PDF", "XLS", "CSV" and "HTML" write a file; any other value exports nothing.
			switch (exportType)
			{
			case "PDF":
				(c.View as TableView).ExportToPdf(path);
				break;
			case "XLS":
				(c.View as TableView).ExportToXls(path);
				break;
			case "CSV":
				(c.View as TableView).ExportToCsv(path);
				break;
			case "HTML":
				(c.View as TableView).ExportToHtml(path);
				break;
			}
		});
	}

	public void SaveSettings()
	{
		// Any failure is swallowed, leaving previously stored settings as they were.
		try
		{
			MemoryStream layout = new MemoryStream();
			ReportList.SaveLayoutToStream(layout);
			LayoutViewBase layout2 = LayoutViewBase.GetViews(_viewModel, Convert.ToBase64String(layout.ToArray()));
			FilterBase filter = FilterBase.GetFilters(_viewModel);
			// For a ValuesType named Sale the keys are "Sale.ReportList.Views" and
			// "Sale.ReportList.Filters"; LoadSettings and CreateDefaultView use the same keys.
			ConfigHelper.Save(_viewModel.Model.ValuesType.Name + ".ReportList.Views", layout2);
			ConfigHelper.Save(_viewModel.Model.ValuesType.Name + ".ReportList.Filters", filter);
		}
		catch (Exception)
		{
		}
	}

	public void LoadSettings()
	{
		try
		{
			FilterBase filter = ConfigHelper.Load<FilterBase>(_viewModel.Model.ValuesType.Name + ".ReportList.Filters");
			LayoutViewBase layout = ConfigHelper.Load<LayoutViewBase>(_viewModel.Model.ValuesType.Name + ".ReportList.Views");
			FilterBase.SetFilters(filter, _viewModel);
			// With no stored layout, or on any load error, a default view is built from the grid's
			// current layout and saved.
			if (layout != null)
			{
				LayoutViewBase.SetViews(layout, _viewModel);
			}
			else
			{
				CreateDefaultView();
			}
		}
		catch (Exception)
		{
			CreateDefaultView();
		}
	}

	private void CreateDefaultView()
	{
		MemoryStream stream = new MemoryStream();
		ReportList.SaveLayoutToStream(stream);
		LayoutViewBase layout = LayoutViewBase.CreateDefaultView(_viewModel, _viewModel, Convert.ToBase64String(stream.ToArray()), _viewModel.Model.ValuesType);
		ConfigHelper.Save(_viewModel.Model.ValuesType.Name + ".ReportList.Views", layout);
	}

	private void GetLayoutSettings(RalnoRa.GC.Core.Model.LayoutView lv)
	{
		// Restores the grid from a stored view, then sets the grid filter and column visibility
		// for the main type and for each detail descriptor, looked up in Details by the type's
		// FullName.
		MemoryStream stream = new MemoryStream(Convert.FromBase64String(lv.LayoutSettings));
		ReportList.RestoreLayoutFromStream(stream);
		_viewModel.GridFilter = lv.AppliedFilter;
		RalnoRa.Framework.Column.UpdateVisility(_viewModel.ModelColumns, lv.Details[_viewModel.Model.ValuesType.FullName].VisibleColumns);
		if (_viewModel.BindingDetailDescriptor != null)
		{
			foreach (GridDetailDescriptor item in _viewModel.BindingDetailDescriptor)
			{
				GridDetailDescriptorSettings gridDetail = lv.Details[item.ModelType.FullName];
				RalnoRa.Framework.Column.UpdateVisility(item.Columns, gridDetail.VisibleColumns);
				item.AppliedFilter = gridDetail.AppliedFilter;
			}
		}
	}

	private IList GetVisibleData()
	{
		List<int> rowHandles = GetDataRowHandles();
		// The list instance comes from the view model, and rows are added in displayed order.
		IList instance = _viewModel.GetNewListInstance();
		foreach (int item in rowHandles)
		{
			instance.Add(ReportList.GetRow(item));
		}
		return instance;
	}

	/// <summary>
	/// Example: an expanded group at index 0 is skipped because its children appear as their own
	/// visible rows; a collapsed group at index 3 holding two rows adds both through
	/// GetDataRowHandlesInGroup. Group rows themselves are never added.
	/// </summary>
	private List<int> GetDataRowHandles()
	{
		List<int> dataRowHandles = new List<int>();
		for (int i = 0; i < ReportList.VisibleRowCount; i++)
		{
			int rowHandle = ReportList.GetRowHandleByVisibleIndex(i);
			if (ReportList.IsGroupRowHandle(rowHandle))
			{
				if (!ReportList.IsGroupRowExpanded(rowHandle))
				{
					dataRowHandles.AddRange(GetDataRowHandlesInGroup(rowHandle));
				}
			}
			else
			{
				dataRowHandles.Add(rowHandle);
			}
		}
		return dataRowHandles;
	}

	private List<int> GetDataRowHandlesInGroup(int groupRowHandle)
	{
		List<int> dataRowHandles = new List<int>();
		// Nested groups recurse, so every data row under the group is collected regardless of
		// expansion.
		for (int i = 0; i < ReportList.GetChildRowCount(groupRowHandle); i++)
		{
			int rowHandle = ReportList.GetChildRowHandle(groupRowHandle, i);
			if (ReportList.IsGroupRowHandle(rowHandle))
			{
				dataRowHandles.AddRange(GetDataRowHandlesInGroup(rowHandle));
			}
			else
			{
				dataRowHandles.Add(rowHandle);
			}
		}
		return dataRowHandles;
	}

	RalnoRa.Framework.ViewModelBase IView.ViewModel => _viewModel;

	public WindowTypes Type => WindowTypes.Report;

	private void BarButtonItem_ItemClick(object sender, ItemClickEventArgs e)
	{
		_viewModel.Refresh();
	}

	private void ReportListColumns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		// Columns may arrive after loading; formatting runs once, when the first columns exist,
		// and the handler then detaches.
		if (ReportList.Columns.Count > 0)
		{
			ReportList.Columns.CollectionChanged -= new NotifyCollectionChangedEventHandler(ReportListColumns_CollectionChanged);
			SetupFormatting();
		}
	}

	private void SetupFormatting()
	{
		DynamicReport dRep = _viewModel.Model as DynamicReport;
		// Only a DynamicReport with fields gets masks; other models keep the grid's default
		// editors.
		if (dRep == null || dRep.Data.Fields.Count <= 0)
		{
			return;
		}
		List<DynamicReportField> fieldsHaveCaption = new List<DynamicReportField>(dRep.Data.Fields.Where((DynamicReportField x) => !string.IsNullOrEmpty(x.Formatting)));
		foreach (DynamicReportField field in fieldsHaveCaption)
		{
			GridColumn formatCol = ReportList.Columns.FirstOrDefault((GridColumn x) => x.FieldName.Equals(field.Name));
			if (formatCol == null)
			{
				continue;
			}
			// Unnamed columns take the field name; if assigning the name throws, the column keeps
			// its empty name and formatting continues.
			if (formatCol.Name == null || formatCol.Name == string.Empty)
			{
				try
				{
					formatCol.Name = field.Name;
				}
				catch
				{
				}
			}
			// The Formatting text becomes a mask shown as the display format: DateTime uses a date
			// mask, string a regular mask, decimal a numeric mask; other types are left unchanged.
			if (field.FieldType == typeof(DateTime))
			{
				formatCol.EditSettings = new DateEditSettings
				{
					MaskType = MaskType.DateTime,
					Mask = field.Formatting,
					MaskUseAsDisplayFormat = true
				};
			}
			else if (field.FieldType == typeof(string))
			{
				formatCol.EditSettings = new TextEditSettings
				{
					MaskType = MaskType.Regular,
					Mask = field.Formatting,
					MaskUseAsDisplayFormat = true
				};
			}
			else if (field.FieldType == typeof(decimal))
			{
				formatCol.EditSettings = new TextEditSettings
				{
					MaskType = MaskType.Numeric,
					Mask = field.Formatting,
					MaskUseAsDisplayFormat = true
				};
			}
		}
	}

	private void BarButtonPrintItem_ItemClick(object sender, ItemClickEventArgs e)
	{
		PrintPreviewRequest();
	}

	public void PrintPreviewRequest()
	{
		// Preview needs at least one value and a default layout whose path matches the report
		// type's layout path; otherwise a warning is shown.
		if (_viewModel.Model.Values.Count > 0)
		{
			Layout layout = _viewModel.Layouts.FirstOrDefault((Layout x) => x.IsDefault && x.Path == _viewModel.Model.GetType().GetReportsLayoutPath(false));
			if (layout != null && layout != null)
			{
				_viewModel.PreviewLayout(new CommandParameter(layout.Guid.ToString()));
				return;
			}
			MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(41298), RalnoRa.Utils.Localization.Language.Translate(34333));
		}
		else
		{
			MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(12000), RalnoRa.Utils.Localization.Language.Translate(39434));
		}
	}

	private void BarButtonQuery_ItemClick(object sender, ItemClickEventArgs e)
	{
		// The model's final query text is handed to the main window's text-info request for
		// display.
		TextInfoRequestEventArgs query = new TextInfoRequestEventArgs("SQL Query", "", 50000);
		query.CurrentText = _viewModel.Model.GetQuery().FinalQuery;
		MainWindowViewModel.OnTextInfoRequest(this, query);
	}
}
