/*
 * Builds a read-only or editable dashboard from a view model's widget list, hosting each widget's
 * content in its own docking panel and restoring a saved dock layout once the control is loaded.
 * The constructor creates chart and report views for parameterised widgets from their stored
 * dynamic definitions, fills their parameters from saved widget values and adds a "Title"
 * parameter group. After the layout restore finishes, panel flags are reset from AllowEdit and
 * every widget is refreshed. Refreshes go through WidgetRefresh, which reapplies saved parameter
 * values and rebuilds the content on the dispatcher.
 */
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.LayoutControl;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using RalnoRa.Framework;
using static RalnoRa.Framework.Services;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Widgets;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using LayoutPanel = DevExpress.Xpf.Docking.LayoutPanel;
using DevExpress.Xpf.Charts;
using RalnoRa.Entities;
using RalnoRa.Presenter;
using RalnoRa.ViewModel;
using RalnoRa.GC.Utils;
using LayoutGroup = DevExpress.Xpf.Docking.LayoutGroup;

namespace RalnoRa.GC.Views
{
	/// <summary>
	/// Interaction logic for DynamicDashboardViewerView.xaml
	/// </summary>
	public partial class DynamicDashboardViewerView : UserControl, IView<GenericDashboardViewModel>
	{
		private GenericDashboardViewModel _viewModel;
		/// <summary>
		/// Starts false, so panels created in the constructor are always locked; setting AllowEdit
		/// later only affects panels once StandardizePanels runs again.
		/// </summary>
		private bool _allowEdit = false;

		public DynamicDashboardViewerView(GenericDashboardViewModel viewModel)
		{
			InitializeComponent();
			_viewModel = viewModel;
			DataContext = _viewModel;

			// Panels are built here, before Loaded, so the layout restore in View_Loaded finds
			// panels named after the widget ids.
			LoadPanels(_viewModel.Dash);

			// The config request subscription is removed in Close.
			Loaded += View_Loaded;
			MainWindow.ShowConfigDashboardRequest += MainWindowShowConfigDashboardRequest;
		}

		/// <summary>
		/// Only ChartWithParam, ReportWithParam and WebPage widgets get content built here; any
		/// other type is added with whatever Content it already holds.
		/// </summary>
		private void LoadPanels(Dashboard dashboard)
		{
			foreach (Widget item in dashboard.Widgets)
			{
				if(item.WidgetType == WidgetTypeId.ChartWithParam)
					LoadDynamicChartWidget(item);
				else if(item.WidgetType == WidgetTypeId.ReportWithParam)
					LoadDynamicReportWidget(item);
				else if(item.WidgetType == WidgetTypeId.WebPage)
					LoadOtherReportWidget(item);

				// Every widget gets a panel, including ones whose loader found no data and left
				// Content unset.
				AddPanel(item.Id, item);
			}
		}

		private void LoadOtherReportWidget(Widget item)
		{
			if(item is GenericWidget && item.Configuration is WebPageWidgetConfig)
			{
				var genericWidget = item as GenericWidget;
				var itemConfig = item.Configuration as WebPageWidgetConfig;
				// An empty URL leaves the web page at its current address.
				if(itemConfig.URL != string.Empty)
				{
					var webPage = genericWidget.Content as RalnoRa.GC.Views.Widgets.WebPage;
					webPage.URL = itemConfig.URL;
				}
			}
		}

		private void View_Loaded(object sender, RoutedEventArgs e)
		{
			// Detaching first makes this run once, even if the control is unloaded and loaded
			// again.
			Loaded -= View_Loaded;

			_viewModel.OnViewLoaded();

			// The view model is notified before the saved layout is applied.
			LoadSettings(LoadSettingsMode.All);
		}

		/// <summary>
		/// Widgets of any other type are skipped, so web pages are not refreshed here.
		/// </summary>
		private void RefreshAll()
		{
			foreach(Widget item in _viewModel.Dash.Widgets)
			{
				if(item is ReportWidget)
					(item as ReportWidget).OnRefresh(item, new EventArgs());
				else if(item is ChartWidget)
					(item as ChartWidget).OnRefresh(item, new EventArgs());
				else if(item is ReportWithParamWidget)
					(item as ReportWithParamWidget).OnRefresh(item, new EventArgs());
				else if(item is ChartWithParamWidget)
					(item as ChartWithParamWidget).OnRefresh(item, new EventArgs());
			}
		}

		/// <summary>
		/// Works out the widget kind from the sender, trying chart, chart-with-param, report and
		/// report-with-param in that order; the two chart branches return as soon as they match.
		/// </summary>
		private void WidgetRefresh(object sender, EventArgs e)
		{
			if(sender != null)
			{
				var widget = sender as ChartWidget;
				if(widget != null && widget.Content != null)
				{
					var widgetData = widget.Content as DashboardChartView;
					// BeginInvoke queues the rebuild on the UI thread and returns at once, so the
					// refresh runs after the current handler finishes.
					Dispatcher.BeginInvoke(
						new Action(() =>
						{
							(widgetData.ViewModel as ChartReportViewModel).Refresh();
							widgetData.chartControl.BuildChart(widget.Configuration as ChartWidgetConfig);
						})
					);
					return;
				}

				var widgetWithParam = sender as ChartWithParamWidget;
				if(widgetWithParam != null && widgetWithParam.Content != null)
				{
					var widgetData = widgetWithParam.Content as DashboardChartView;
					Dispatcher.BeginInvoke(
						new Action(() =>
						{
							ChartReportViewModel viewModel = widgetData.ViewModel as ChartReportViewModel;
							var config = widgetWithParam.Configuration as ChartWithParamWidgetConfig;

							// The widget's config is stored on the chart view only the first time;
							// later refreshes keep that first object.
							if(widgetData.ChartWithParamWidgetConfig == null)
							{
								widgetData.ChartWithParamWidgetConfig = config;
							}

							// Saved values are written into the model's parameters before the
							// title check and refresh, so the refreshed chart uses them.
							Dictionary<string, object> parametersValues = config.ParametersValues;
							SetParameterValues(parametersValues, viewModel.Model.ParameterGroups);
							CheckTitleParam(viewModel.Model);
							viewModel.Model.Refresh();
						})
					);
					return;
				}

				var reportWidget = sender as ReportWidget;
				if(reportWidget != null && reportWidget.Content != null)
				{
					var widgetData = reportWidget.Content as DashboardReportView;
					if(widgetData != null)
						Dispatcher.BeginInvoke(
							new Action(() =>
							{
								widgetData.ViewModel.Refresh();
							})
						);
				}

				var reportWidgetWithParam = sender as ReportWithParamWidget;
				if(reportWidgetWithParam != null && reportWidgetWithParam.Content != null)
				{
					var widgetData = reportWidgetWithParam.Content as DashboardReportView;
					Dispatcher.BeginInvoke(
						new Action(() =>
						{
							ReportViewModel viewModel = widgetData.ViewModel;
							var config = reportWidgetWithParam.Configuration as ReportWithParamWidgetConfig;

							if(config != null)
							{
								Dictionary<string, object> parametersValues = config.ParametersValues;

								// For a dynamic report the values are taken from
								// UpdateWidgetParametersValues, keyed by parameter name and using
								// each entry's Value, rather than from the config.
								if(!String.IsNullOrEmpty(viewModel.DynamicReportGuid))
								{
									parametersValues = ReportParameterConfigViewModel.UpdateWidgetParametersValues(viewModel.DynamicReportGuid, viewModel.ParameterGroups, reportWidgetWithParam.Id.ToString()).Item1.Configs.ToDictionary(x => x.Key, y => y.Value.Value);
								}

								SetParameterValues(parametersValues, viewModel.Model.ParameterGroups);
								CheckTitleParam(viewModel.Model);
							}

							viewModel.Refresh();
						})
					);
				}
			}
		}

		/// <summary>
		/// Looks for the group whose caption equals Language.Translate(34644), the same caption
		/// LoadTitleParameter uses, and its parameter named "Title"; without that group the title
		/// is left untouched.
		/// </summary>
		private void CheckTitleParam(ReportBase model)
		{
			if(model.ParameterGroups.Any(x => x.Caption == Language.Translate(34644)))
			{
				var titleValue = (ReportParameter<string>)model.ParameterGroups.FirstOrDefault(x => x.Caption == Language.Translate(34644)).Parameters.FirstOrDefault(x => x.Name == "Title");
				// A title equal to the report name clears Title: with Name "Sales", a Title value
				// "Q1 Sales" sets Title, while "Sales" sets it to null.
				if(titleValue != null && titleValue?.Value != model.Name)
				{
					model.Title = titleValue.Value;
				}
				else
				{
					model.Title = null;
				}
			}
		}

		/// <summary>
		/// Copies saved values onto parameters with a matching name; nothing changes when the
		/// dictionary is null, and names missing from it keep their current values.
		/// </summary>
		private void SetParameterValues(Dictionary<string, object> parametersValues, List<ReportParameterGroup> parameterGroups)
		{
			List<ReportParameterGroup> parameterGroupsAux = new List<ReportParameterGroup>();

			if(parametersValues != null)
			{
				foreach(var reportParameterGroup in parameterGroups)
				{
					foreach(var reportParameter in reportParameterGroup.Parameters)
					{
						if(reportParameter.Name != null && parametersValues.ContainsKey(reportParameter.Name))
						{
							try
							{
								// An exact runtime type match is set as is; otherwise the value is
								// converted, so a saved long 5 for an int parameter goes through
								// Convert.ChangeType and is set as int 5.
								if(reportParameter.ParameterType != null && parametersValues[reportParameter.Name] != null && parametersValues[reportParameter.Name].GetType().Equals(reportParameter.ParameterType))
								{
									reportParameter.SetParameterValue(parametersValues[reportParameter.Name], true);
								}
								else if(reportParameter.ParameterType == typeof(Date))
								{
									// Date parameters are converted to DateTime first and then
									// wrapped in Date.
									var date = (DateTime)Convert.ChangeType(parametersValues[reportParameter.Name], typeof(DateTime));
									reportParameter.SetParameterValue(new Date(date), true);
								}
								else
								{
									// A conversion that throws is caught below, so that one
									// parameter keeps its old value and the loop moves on.
									reportParameter.SetParameterValue(Convert.ChangeType(parametersValues[reportParameter.Name], reportParameter.ParameterType), true);
								}
							}
							catch { }
						}
					}
					// The list is rebuilt from the same groups in the same order.
					parameterGroupsAux.Add(reportParameterGroup);
				}
				parameterGroups.Clear();
				parameterGroups.AddRange(parameterGroupsAux);
			}
		}

		/// <summary>
		/// Each panel sits in its own LayoutGroup under LayoutRoot, and every editing flag follows
		/// AllowEdit at the time of the call.
		/// </summary>
		private void AddPanel(Guid guid, Widget widget)
		{
			LayoutPanel panel = new LayoutPanel();
			panel.ShowCloseButton = AllowEdit;
			panel.ShowPinButton = AllowEdit;
			panel.AllowFloat = AllowEdit;
			panel.AllowDock = AllowEdit;
			panel.AllowDrag = AllowEdit;
			panel.AllowDrop = AllowEdit;
			panel.ShowCaption = AllowEdit;
			panel.Content = widget.Content;
			panel.AllowSizing = AllowEdit;
			panel.ShowBorder = false;
			panel.Visibility = Visibility.Visible;
			// The panel name comes from the widget guid, which is what lets a saved layout be
			// matched back to its panel.
			DevEx22LayoutPanelNameRestrictions.SetNameFromGuid(panel, guid);
			LayoutGroup tabgroup = new LayoutGroup();
			tabgroup.Add(panel);
			LayoutRoot.Add(tabgroup);


			// Grid layouts for report views are applied at once if the view is loaded, otherwise
			// deferred to DashboardReportLoaded.
			if(widget.Content is DashboardReportView)
			{
				if(!(widget.Content as DashboardReportView).IsLoaded)
				{
					(widget.Content as DashboardReportView).Loaded += DashboardReportLoaded;
				}
				else
				{
					LoadGridLayout(widget);
				}
			}

			// From here on a Refresh raised by the widget goes to WidgetRefresh.
			widget.Refresh += WidgetRefresh;
		}

		/// <summary>
		/// Finds the widget whose Content is this view; a view no widget owns is ignored.
		/// </summary>
		private void DashboardReportLoaded(object sender, RoutedEventArgs e)
		{
			if(sender is DashboardReportView)
			{
				var dashboardReportView = sender as DashboardReportView;
				IWidget item = _viewModel.Dash.Widgets.FirstOrDefault(x => x.Content == dashboardReportView);
				if(item != null)
				{
					LoadGridLayout((Widget)item);
				}
			}
		}

		/// <summary>
		/// Restores the saved column layout, then turns off the column menu and group panel; any
		/// exception, such as a view that is not a TableView, is logged and the grid keeps its
		/// current layout.
		/// </summary>
		private void LoadGridLayout(Widget widget)
		{
			try
			{
				if(widget.Content == null)
					return;

				var reportList = (widget.Content as DashboardReportView).ReportList;

				if(widget is ReportWidget)
				{
					ReportWidgetConfig model = (widget as ReportWidget).Configuration as ReportWidgetConfig;
					RestoreGridLayout(ref reportList, model.GridLayout);

				}
				else if(widget is ReportWithParamWidget)
				{
					var model = (widget as ReportWithParamWidget).Configuration as ReportWithParamWidgetConfig;
					RestoreGridLayout(ref reportList, model.GridLayout);
				}

				TableView view = (TableView)reportList.View;
				view.IsColumnMenuEnabled = false;
				view.ShowGroupPanel = false;
			}
			catch(Exception ex)
			{
				Log.Write(ex);
			}
		}

		/// <summary>
		/// Does nothing when the layout string is null or empty or the grid is missing; the string
		/// is base64 of the bytes RestoreLayoutFromStream reads.
		/// </summary>
		private void RestoreGridLayout(ref GridControl reportList, string gridLayout)
		{
			if(gridLayout != null && gridLayout != string.Empty && reportList != null)
			{
				int ind = 1;
				foreach(GridColumn column in reportList.Columns)
				{
					try
					{
						// Unnamed columns are named from their field with dots replaced, so
						// "Customer.Name" becomes "Customer_Name", giving the restore a name to
						// match.
						if(column.Name == null || column.Name == string.Empty)
						{
							if(column.FieldName != null)
							{
								column.Name = column.FieldName.Replace('.', '_');
							}
						}
					}
					catch
					{
						// If naming throws, columns get numbered names instead: "Prop_1", then
						// "Prop_2", and so on.
						column.Name = "Prop_" + ind.ToString();
						ind++;
					}

				}
				try
				{
					// The restore runs inside a data update so the grid does not recalc per column
					// change; EndDataUpdate runs even when the decode or restore fails.
					reportList.BeginDataUpdate();
					MemoryStream stream = new MemoryStream(Convert.FromBase64String(gridLayout));
					stream.Seek(0, SeekOrigin.Begin);

					reportList.RestoreLayoutFromStream(stream);
				}
				catch { }
				finally
				{
					reportList.EndDataUpdate();
				}
			}
		}

		/// <summary>
		/// Read by AddPanel and StandardizePanels to set every panel's close, pin, float, dock,
		/// drag, caption and sizing options.
		/// </summary>
		public bool AllowEdit
		{
			get { return _allowEdit; }
			set { _allowEdit = value; }
		}

		public GenericDashboardViewModel ViewModel
		{
			get { return _viewModel; }
		}

		public event EventHandler<ViewClosedEventArgs> ViewClosed;

		public object Ribbon
		{
			get { return null; }
		}

		public string ViewId
		{
			get { return ViewModel.ViewId; }
		}

		public void Show()
		{
			Visibility = Visibility.Visible;
		}

		public void Show(object Entity)
		{
			
		}

		/// <summary>
		/// Only unhooks the main window event.
		/// </summary>
		public void Close()
		{
			MainWindow.ShowConfigDashboardRequest -= MainWindowShowConfigDashboardRequest;
		}

		public WindowTypes Type
		{
			get
			{
				return WindowTypes.Report;
			}
		}

		ViewModelBase IView.ViewModel
		{
			get { return _viewModel; }
		}

		public IView Iview
		{
			get { return this; }
		}

		/// <summary>
		/// LayoutRoot is the group that AddPanel adds panel groups to.
		/// </summary>
		public object RootGroup
		{
			get
			{
				return LayoutRoot;
			}
		}

		public EntityModelSettings DefaultSettings
		{
			get { return null; }
		}

		public object ExtraFieldsPanel
		{
			get { return null; }
		}

		public bool AllowIncludeReports
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// AbsoluteRoot is the element LoadSettings restores into and StandardizePanels walks.
		/// </summary>
		public object DockLayoutManager
		{
			get
			{
				return this.AbsoluteRoot;
			}
		}

		public ViewModelBase ViewModelBase
		{
			get
			{
				return _viewModel;
			}
		}

		public void SaveSettings()
		{
		}

		/// <summary>
		/// Nothing happens when the view model has no saved layout, and in that case no refresh
		/// follows either.
		/// </summary>
		public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
		{
			try
			{
				if(_viewModel.LayoutSettings != null)
				{
					var layoutSettings = JsonConvert.DeserializeObject<EntityModelSettings>(_viewModel.LayoutSettings);
					//DevExpress 21.2 issue: Workaround to ignore LayoutPanel Properties: "Name", because throws exceptions and dont work.
					DevEx22LayoutPanelNameRestrictions.ApplyToSettings(layoutSettings);
					// The restore is queued on the dispatcher; when no operation comes back, the
					// panel reset and refresh below do not run.
					var dispatcherOperation = Utils.Utils.RestoreLayout(AbsoluteRoot, _viewModel, loadMode, layoutSettings);
					if(dispatcherOperation != null)
						dispatcherOperation.Completed += (s, op) =>
						{
							// Flags are reset after the restore so that, whatever the restored
							// layout set, panels end up as AddPanel configures them before widgets
							// refresh.
							StandardizePanels();
							RefreshAll();
						};
				}
			}
			catch(Exception e)
			{
				Log.Write(e);
			}
		}

		public string GetSettingsId()
		{
			return string.Empty;
		}

		public bool UseViewId
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Applies the AllowEdit flags to every panel and group under AbsoluteRoot; groups can
		/// never be hidden.
		/// </summary>
		private void StandardizePanels()
		{
			foreach(BaseLayoutItem item in DockLayoutManagerExtension.GetItems(AbsoluteRoot))
			{
				if(item is LayoutPanel)
				{
					(item as LayoutPanel).ShowCloseButton = AllowEdit;
					(item as LayoutPanel).ShowPinButton = AllowEdit;
					(item as LayoutPanel).AllowFloat = AllowEdit;
					(item as LayoutPanel).AllowDock = AllowEdit;
					(item as LayoutPanel).AllowDrag = AllowEdit;
					(item as LayoutPanel).AllowDrop = AllowEdit;
					(item as LayoutPanel).ShowCaption = AllowEdit;
					(item as LayoutPanel).AllowSizing = AllowEdit;
					(item as LayoutPanel).ShowBorder = false;
				}
				else if(item is LayoutGroup)
				{
					LayoutGroup lg = item as LayoutGroup;

					lg.AllowSizing = AllowEdit;
					lg.AllowSplitters = AllowEdit;
					lg.AllowHide = false;
				}
			}
		}
		
		/// <summary>
		/// Loads the report definition by the guid in the widget config; when none is found the
		/// widget keeps no content.
		/// </summary>
		private void LoadDynamicReportWidget(Widget item)
		{
			var repServices = new DynamicReportPresenter();
			DynamicReportData reportData = null;
			if(item.Configuration is ReportWidgetConfig)
			{
				reportData = repServices.Get((item.Configuration as ReportWidgetConfig).DynamicReportDataGuid.ToString());
			}
			else if(item.Configuration is ReportWithParamWidgetConfig)
			{
				reportData = repServices.Get((item.Configuration as ReportWithParamWidgetConfig).DynamicReportDataGuid.ToString());
			}

			if(reportData != null)
			{
				var repView = new DashboardReportView(new ReportViewModel(reportData), true);
				item.Content = repView;
				var report = repView.ViewModel.Model as DynamicReport;

				//only guid remains to def the report
				//The following code is not necessary, but 
				//there is a back compatibility reason
				//that cannot be discarded
				(item as ReportWithParamWidget<DynamicReport>).Model = report;

				// Every parameter is marked to show on the widget before the lists are copied into
				// the config.
				report.ParameterGroups.ForEach(group =>
				{
					group.Parameters.ForEach(param =>
					{
						param.ShowOnWidget = true;
					});
				});

				(item.Configuration as ReportWithParamWidgetConfig).Parameters = report.ParameterGroups.Select(x => x.Parameters).ToList();

				// Saved values for this widget id are then applied by parameter name, overriding
				// defaults.
				var configInfo = ReportParameterConfigViewModel.UpdateWidgetParametersValues(report.ReportGuid, report.ParameterGroups, item.Id.ToString());

				report.ParameterGroups.ForEach(group =>
				{
					group.Parameters.ForEach(param =>
					{
						if(configInfo.Item1.Configs.ContainsKey(param.Name))
						{
							param.SetParameterValue(configInfo.Item1.Configs[param.Name].Value, true);
						}
					});
				});

				// Adds the title group after the saved values, so a new title parameter starts
				// from the report name.
				LoadTitleParameter(report);
			}
		}

		/// <summary>
		/// Same steps as LoadDynamicReportWidget for charts, without applying saved values here;
		/// WidgetRefresh does that later.
		/// </summary>
		private void LoadDynamicChartWidget(Widget item)
		{
			var repServices = new DynamicChartPresenter();
			DynamicChartData reportData = null;
			if(item.Configuration is ChartWidgetConfig)
			{
				reportData = repServices.Get((item.Configuration as ChartWidgetConfig).DynamicChartDataGuid);
			}
			else if(item.Configuration is ChartWithParamWidgetConfig)
			{
				reportData = repServices.Get((item.Configuration as ChartWithParamWidgetConfig).DynamicChartDataGuid);
			}
			if(reportData != null)
			{
				var repView = new DashboardChartView(new ChartReportViewModel(reportData));
				item.Content = repView;
				var chart = repView.ViewModel.BaseModel as DynamicChart;

				//only guid remains to def the chart
				//The following code is not necessary, but 
				//there is a back compatibility reason
				//that cannot be discarded
				(item as ChartWithParamWidget<DynamicChart>).Model = chart;

				// A chart with at least one non-null parameter exposes all of them; otherwise its
				// groups are cleared.
				if(chart.ParameterGroups.Any(group => group.Parameters.Any(param => param != null)))
				{
					chart.ParameterGroups.ForEach(group =>
					{
						group.Parameters.ForEach(param =>
						{
							param.ShowOnWidget = true;
						});
					});

					(item.Configuration as ChartWithParamWidgetConfig).Parameters = chart.ParameterGroups.Select(x => x.Parameters).ToList();
				}
				else
				{
					chart.ParameterGroups.Clear();
				}

				// Even a chart whose groups were just cleared gets a title group.
				LoadTitleParameter(chart);
			}
		}

		/// <summary>
		/// Opens the dashboard config view: a new one when multiple instances are allowed for the
		/// user or none exists yet, otherwise the existing one is shown.
		/// </summary>
		private void MainWindowShowConfigDashboardRequest(object sender, EventArgs e)
		{
			try
			{
				var viewService = ViewFactoryService.GetService<DynamicDashboardConfigViewModel>();
				if(viewService != null)
				{
					var config = new DynamicDashboardConfigViewModel();

					if((config.AllowMultipleInstances && SystemSettings.CurrentUser.Preferences.AllowMultipleViews) || !viewService.ViewManager.ViewExists(config.ViewId))
					{
						IView iview = viewService.CreateOrAppendView(config);
						viewService.ViewManager.ShowNewView(ViewModel.Model, iview);
					}
					else
					{
						viewService.ViewManager.ShowView(config.ViewId, ViewModel.Model);
					}
					config.IsMainWindowButtonConfig = true;
				}
			}
			catch(Exception ex)
			{
				Log.Write(ex);
			}
		}

		/// <summary>
		/// Adds a group captioned Language.Translate(34644) holding one string parameter named
		/// "Title" that defaults to the report name; a report that already has the group, or has
		/// null groups, is left unchanged.
		/// </summary>
		private void LoadTitleParameter(ReportBase report)
		{
			if(report == null) return;
			if(report.ParameterGroups != null)
			{
				if(!report.ParameterGroups.Any(x => x.Caption == Language.Translate(34644)))
				{
					List<ReportParameter> reportParameters = new List<ReportParameter>();
					ReportParameter<string> titleReportParameter = new ReportParameter<string>()
					{
						Caption = Language.Translate(34644),
						Description = Language.Translate(34644),
						ShowOnWidget = true,
						IsVisible = true,
						Value = report.Name,
						Name = "Title",
						IsEnabled = true,
					};
					reportParameters.Add(titleReportParameter);

					report.ParameterGroups.Add(new ReportParameterGroup { Caption = Language.Translate(34644), IsVisible = true, Parameters = reportParameters});
				}
			}
		}
	}
}
