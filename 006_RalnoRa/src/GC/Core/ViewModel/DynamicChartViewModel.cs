/*
 * Backs an editor for a dynamic chart definition, whose settings mostly live in a DynamicChartData
 * and its SettingsEntity. Bound properties read and write through that entity and fall back to
 * defaults when it or its settings are absent. SetDynamicChart loads a chart in a fixed order: it
 * passes the settings to ConfigProvider.Get, assigns the model, narrows the series types to the
 * diagram, and runs ExecuteReportQuery, which builds the linked DynamicReport and lists its result
 * columns. It then runs PreviewChart, which reruns that report's query and splits the rows into
 * ChartSeries. Saving checks required fields, stores the chart as JSON in ReportData, saves
 * through the presenter and then rewrites the group permissions.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Framework.Charts;
using static RalnoRa.Framework.Services;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Reports.Data;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Edits one DynamicChartData at a time. Backup, restore and clearing the chart are left to
    /// whoever handles the three events.
    /// </summary>
    public class DynamicChartViewModel : EntityViewModel<DynamicChartData>
    {
        /// <summary>
        /// Set by NewEntity and SetIsNew, cleared by SetDynamicChart and by a successful save. It
        /// blocks deletion and skips the update confirmation in SaveEntity.
        /// </summary>
        private bool _isNew;
        /// <summary>
        /// Cleared whenever DynamicChart is assigned. UpdateModel sets it afterwards from its
        /// isEntityModel argument.
        /// </summary>
        private bool _isModel;
        /// <summary>
        /// DynamicReport built by ExecuteReportQuery. PreviewChart takes its query and parameter
        /// groups from here, so ExecuteReportQuery must run first.
        /// </summary>
        private ReportBase _report;
        /// <summary>
        /// Result table of the last PreviewChart query. It is exposed read-only through
        /// ChartDataSource.
        /// </summary>
        private DataTable _chartDataSource;
        /// <summary>
        /// Series built by PreviewChart: either a single series over the whole table or one series
        /// per distinct series-member value.
        /// </summary>
        private List<ChartSeries> _chartSeries;

        /// <summary>
        /// Built lazily, once, by EntityListExtraMenu.
        /// </summary>
        private MenuGroups _entityListExtraMenu;
        private DynamicChartPresenter _presenter;
        /// <summary>
        /// The chart being edited. Most bound properties forward to it or to its SettingsEntity.
        /// </summary>
        private DynamicChartData _dynamicChartData;
        /// <summary>
        /// Copy of SettingsEntity made with Clone at the last preview, published as ChartSettings
        /// alongside the series built from it.
        /// </summary>
        private DynamicChartSettings _chartSettings;
        /// <summary>
        /// Column names of the linked report's query result, filled by ExecuteReportQuery.
        /// </summary>
        private ObservableCollection<string> _arguments;
        /// <summary>
        /// The same column names as Arguments, with one extra translated entry in front. It stays
        /// null until ExecuteReportQuery assigns it.
        /// </summary>
        private ObservableCollection<string> _seriesArguments;
        /// <summary>
        /// Series types allowed for the current diagram, taken from MCC.SeriesTypeCompatibility.
        /// </summary>
        private ObservableCollection<SeriesType> _series;
        /// <summary>
        /// Dynamic reports the chart can be linked to. PreviewChart and ExecuteReportQuery find the
        /// chart's report here by Guid.
        /// </summary>
        private ObservableCollection<DynamicReportData> _dynamicReports;

        private DelegateCommand<CommandParameter> _permissionTypeSelected;
        private DelegateCommand<CommandParameter> _dynamicReportsAddCommand;
        /// <summary>
        /// Groups given access on save when the permission type is UserGroups. An empty list makes
        /// SaveEntity fall back to the current user's group.
        /// </summary>
        private List<UserGroupBE> _savedPermissionGroups = new List<UserGroupBE>();

        /// <summary>
        /// Raised by the Backup menu button. The invocation has no null check, so a handler is
        /// expected to be attached.
        /// </summary>
        public event EventHandler<EventArgs> BackupRequest;
        public event EventHandler<EventArgs> RestoreRequest;
        /// <summary>
        /// Raised by NewEntity, and only when something is subscribed.
        /// </summary>
        public event EventHandler<EventArgs> ClearChartRequest;

        /// <summary>
        /// Builds the export menu, the commands and the list of linkable reports. The chart stays
        /// null until NewEntity, SetDynamicChart or UpdateModel supplies one.
        /// </summary>
        public DynamicChartViewModel()
        {
            _presenter = new DynamicChartPresenter();

            // The backup and restore buttons are appended to the first group of the inherited
            // Menu, which must already have at least one group.
            var exportGroup = new MenuGroup("export", "");
            exportGroup.Items.Add(CreateMenuButton("backup", Language.Translate(30313), "backup", "16x16/archive-export.png", "32x32/archive-export.png", Backup));
            exportGroup.Items.Add(CreateMenuButton("restore", Language.Translate(30325), "restore", "16x16/archive-import.png", "32x32/archive-import.png", Restore));
            Menu.Items[0].Items.Add(exportGroup);

            _permissionTypeSelected = new DelegateCommand<CommandParameter>("permissionTypeSelected", OnPermissionTypeSelected);
            _dynamicReportsAddCommand = new DelegateCommand<CommandParameter>("DynamicReportsAddCommand", OnDynamicReportsAdd);

            var dynamicReportPresenter = new DynamicReportPresenter();
            // Loaded once here. Reports created later appear only through OnDynamicReportSaved.
            DynamicReports = new ObservableCollection<DynamicReportData>(dynamicReportPresenter.GetEntityList(false));

            // These start empty, so bound lists are not null before a chart is loaded.
            _series = new ObservableCollection<SeriesType>();
            _arguments = new ObservableCollection<string>();
            _chartSeries = new List<ChartSeries>();
        }

        /// <summary>
        /// Drops the event subscribers and the command references when the object is finalized.
        /// </summary>
        ~DynamicChartViewModel()
        {
            BackupRequest = null;
            RestoreRequest = null;
            ClearChartRequest = null;

            _permissionTypeSelected = null;
            _dynamicReportsAddCommand = null;
        }

        #region Properties

        /// <summary>
        /// The settings-backed properties below share one pattern. With no chart or no
        /// SettingsEntity, the getter returns a fixed default and the setter discards the value,
        /// but the change notification is still raised.
        /// </summary>
        public bool ShowLegend
        {
            get
            {
                if (_dynamicChartData != null && _dynamicChartData.SettingsEntity != null)
                {
                    return _dynamicChartData.SettingsEntity.ShowLegend;
                }
                return false;
            }
            set
            {
                if (_dynamicChartData != null && _dynamicChartData.SettingsEntity != null)
                {
                    _dynamicChartData.SettingsEntity.ShowLegend = value;
                }
                RaisePropertyChanged("ShowLegend");
            }
        }


        /// <summary>
        /// Writes the same text to the entity's Name and to the settings' Name, so both stay equal
        /// after each edit.
        /// </summary>
        public string ChartName
        {
            get
            {
                if (_dynamicChartData != null)
                {
                    return _dynamicChartData.Name;
                }
                return string.Empty;
            }
            set
            {
                if (_dynamicChartData != null)
                {
                    _dynamicChartData.Name = value;
                }

                if (_dynamicChartData != null && _dynamicChartData.SettingsEntity != null)
                {
                    _dynamicChartData.SettingsEntity.Name = value;
                }

                RaisePropertyChanged("ChartName");
            }
        }

        public string ChartTitle
        {
            get
            {
                if (_dynamicChartData != null && _dynamicChartData.SettingsEntity != null)
                {
                    return _dynamicChartData.SettingsEntity.ChartTitle;
                }
                return string.Empty;
            }
            set
            {
                if (_dynamicChartData != null && _dynamicChartData.SettingsEntity != null)
                {
                    _dynamicChartData.SettingsEntity.ChartTitle = value;
                }
                RaisePropertyChanged("ChartTitle");
            }
        }



        /// <summary>
        /// HasParameters is derived from _report, so it is notified together with Report.
        /// </summary>
        public ReportBase Report
        {
            get { return _report; }
            set
            {
                _report = value;
                RaisePropertyChanged("Report");
                RaisePropertyChanged("HasParameters");
            }
        }

        public bool ShowAnimation
        {
            get
            {
                if (_dynamicChartData != null && _dynamicChartData.SettingsEntity != null)
                {
                    return _dynamicChartData.SettingsEntity.Animate;
                }
                return false;
            }
            set
            {
                if (_dynamicChartData != null && _dynamicChartData.SettingsEntity != null)
                {
                    _dynamicChartData.SettingsEntity.Animate = value;
                }
                RaisePropertyChanged("ShowAnimation");
            }
        }

        /// <summary>
        /// False when no report has been built yet.
        /// </summary>
        public bool HasParameters
        {
            get
            {
                return _report != null && _report.HasParameters();
            }
        }

        public string SeriesMember
        {
            get
            {
                if (_dynamicChartData != null && _dynamicChartData.SettingsEntity != null)
                {
                    return _dynamicChartData.SettingsEntity.SerieMember;
                }
                return string.Empty;
            }
            set
            {
                if (_dynamicChartData != null && _dynamicChartData.SettingsEntity != null)
                {
                    _dynamicChartData.SettingsEntity.SerieMember = value;
                }
                RaisePropertyChanged("SerieMember");
            }
        }

        public string SelectedValue
        {
            get
            {
                if (_dynamicChartData != null && _dynamicChartData.SettingsEntity != null)
                {
                    return _dynamicChartData.SettingsEntity.Value;
                }
                return string.Empty;
            }
            set
            {
                if (_dynamicChartData != null && _dynamicChartData.SettingsEntity != null)
                {
                    _dynamicChartData.SettingsEntity.Value = value;
                }
                RaisePropertyChanged("SelectedValue");
            }
        }

        public bool ShowSeriesLegend
        {
            get
            {
                if (_dynamicChartData != null && _dynamicChartData.SettingsEntity != null)
                {
                    return _dynamicChartData.SettingsEntity.ShowSeriesLegend;
                }
                return false;
            }
            set
            {
                if (_dynamicChartData != null && _dynamicChartData.SettingsEntity != null)
                {
                    _dynamicChartData.SettingsEntity.ShowSeriesLegend = value;
                }
                RaisePropertyChanged("ShowSeriesLegend");
            }
        }

        /// <summary>
        /// Like ChartName, this copies the value into both the entity and its SettingsEntity.
        /// </summary>
        public string ChartDescription
        {
            get
            {
                if (_dynamicChartData != null)
                {
                    return _dynamicChartData.Description;
                }
                return string.Empty;
            }
            set
            {
                if (_dynamicChartData != null)
                {
                    _dynamicChartData.Description = value;
                }

                if (_dynamicChartData != null && _dynamicChartData.SettingsEntity != null)
                {
                    _dynamicChartData.SettingsEntity.Description = value;
                }

                RaisePropertyChanged("ChartDescription");
            }
        }

        public string SelectedArgument
        {
            get
            {
                if (_dynamicChartData != null && _dynamicChartData.SettingsEntity != null)
                {
                    return _dynamicChartData.SettingsEntity.Argument;
                }
                return string.Empty;
            }
            set
            {
                if (_dynamicChartData != null && _dynamicChartData.SettingsEntity != null)
                {
                    _dynamicChartData.SettingsEntity.Argument = value;
                }
                RaisePropertyChanged("SelectedArgument");
            }
        }

        /// <summary>
        /// Falls back to SideBySideBar when no settings are loaded.
        /// </summary>
        public SeriesType SelectedSerie
        {
            get
            {
                if (_dynamicChartData != null && _dynamicChartData.SettingsEntity != null)
                {
                    return _dynamicChartData.SettingsEntity.SelectedSeries;
                }
                return SeriesType.SideBySideBar;
            }
            set
            {
                if (_dynamicChartData != null && _dynamicChartData.SettingsEntity != null)
                {
                    _dynamicChartData.SettingsEntity.SelectedSeries = value;
                }
                RaisePropertyChanged("SelectedSerie");
            }
        }


        /// <summary>
        /// Assigned only inside PreviewChart, which raises its change notification.
        /// </summary>
        public DataTable ChartDataSource
        {
            get { return _chartDataSource; }
        }



        public PaletteName SelectedPalette
        {
            get
            {
                if (_dynamicChartData != null && _dynamicChartData.SettingsEntity != null)
                {
                    return _dynamicChartData.SettingsEntity.SelectedPalette;
                }
                return PaletteName.DXCharts;
            }
            set
            {
                if (_dynamicChartData != null && _dynamicChartData.SettingsEntity != null)
                {
                    _dynamicChartData.SettingsEntity.SelectedPalette = value;
                }
                RaisePropertyChanged("SelectedPalette");
            }
        }

        /// <summary>
        /// Besides storing the diagram, the setter replaces Series with the types listed for it in
        /// MCC.SeriesTypeCompatibility and selects the first one. That list must not be empty,
        /// since ElementAt(0) throws on an empty sequence. A diagram with no entry leaves Series
        /// and SelectedSerie unchanged.
        /// </summary>
        public DiagramType SelectedDiagram
        {
            get
            {
                if (_dynamicChartData != null && _dynamicChartData.SettingsEntity != null)
                {
                    return _dynamicChartData.SettingsEntity.SelectedDiagram;
                }
                return DiagramType.XYDiagram2D;
            }
            set
            {
                if (_dynamicChartData != null && _dynamicChartData.SettingsEntity != null)
                {
                    _dynamicChartData.SettingsEntity.SelectedDiagram = value;
                }
                RaisePropertyChanged("SelectedDiagram");

                if (MCC.SeriesTypeCompatibility.ContainsKey(value))
                {
                    Series = MCC.SeriesTypeCompatibility[value];
                    SelectedSerie = _series.ElementAt(0);
                }
            }
        }

        /// <summary>
        /// The setter raises no notification. PreviewChart announces its changes explicitly.
        /// </summary>
        public List<ChartSeries> ChartSeries
        {
            get { return _chartSeries; }
            set { _chartSeries = value; }
        }

        /// <summary>
        /// Assigning a chart clears _isModel and re-announces every settings-backed property
        /// through RaiseProperties, so bound controls reread the new entity.
        /// </summary>
        public DynamicChartData DynamicChart
        {
            get { return _dynamicChartData; }
            set
            {
                _dynamicChartData = value;
                if (_isModel)
                {
                    _isModel = false;
                }

                RaisePropertyChanged("DynamicChart");
                RaiseProperties();
            }
        }


        public override string ColumnGenerator
        {
            get
            {
                return "columnGeneratorStyleWithWidth";
            }
        }

        /// <summary>
        /// Stored in SettingsEntity.DynamicReportGuid. OnDynamicReportSaved sets it to link a newly
        /// created report.
        /// </summary>
        public string SelectedDynamicReportGuid
        {
            get
            {
                if (_dynamicChartData != null && _dynamicChartData.SettingsEntity != null)
                {
                    return _dynamicChartData.SettingsEntity.DynamicReportGuid;
                }
                return string.Empty;
            }
            set
            {
                if (_dynamicChartData != null && _dynamicChartData.SettingsEntity != null)
                {
                    _dynamicChartData.SettingsEntity.DynamicReportGuid = value;
                }
                RaisePropertyChanged("SelectedDynamicReportGuid");
            }
        }

        /// <summary>
        /// Snapshot taken by PreviewChart, not the live settings.
        /// </summary>
        public DynamicChartSettings ChartSettings
        {
            get
            {
                return _chartSettings;
            }
        }

        public ObservableCollection<string> Arguments
        {
            get { return _arguments; }
            set
            {
                _arguments = value;
                RaisePropertyChanged("Arguments");
            }
        }

        public ObservableCollection<SeriesType> Series
        {
            get { return _series; }
            set
            {
                _series = value;
                RaisePropertyChanged("Series");
            }
        }

        public ObservableCollection<string> SeriesArguments
        {
            get { return _seriesArguments; }
            set
            {
                _seriesArguments = value;
                RaisePropertyChanged("SeriesArguments");
            }
        }

        public ObservableCollection<DynamicReportData> DynamicReports
        {
            get
            {
                return _dynamicReports;
            }
            set
            {
                _dynamicReports = value;
                RaisePropertyChanged("DynamicReports");
            }
        }

        public DelegateCommand<CommandParameter> DynamicReportsAddCommand
        {
            get { return _dynamicReportsAddCommand; }
        }
        #endregion

        /// <summary>
        /// Marks the editor as holding an unsaved chart, which disables deletion.
        /// </summary>
        public void SetIsNew()
        {
            _isNew = true;
            RaisePropertyChanged("IsNew");
        }

        /// <summary>
        /// Opens the chart in a separate ChartReportViewModel view. Nothing happens if no view
        /// factory is registered for that type.
        /// </summary>
        private void ShowChart()
        {
            var viewFactory = ViewFactoryService.GetService<ChartReportViewModel>();
            if (viewFactory != null)
            {
                var viewModel = new ChartReportViewModel(_dynamicChartData);
                var view      = viewFactory.CreateOrAppendView(viewModel);

                view.Show();
            }
        }

        /// <summary>
        /// Rebuilds the series for the linked report. It looks the report up by Guid in
        /// _dynamicReports, runs its query, and takes the argument and value columns from the
        /// settings. It does nothing when no report Guid is set or the Guid is not in the list. Any
        /// exception is shown as a translated warning followed by the exception message.
        /// </summary>
        public void PreviewChart()
        {
            if (!string.IsNullOrEmpty(_dynamicChartData.SelectedDynamicReportGuid))
            {
                try
                {
                    var dynamicReportTemp = _dynamicReports.FirstOrDefault(x => x.Guid.Equals(_dynamicChartData.SelectedDynamicReportGuid));
                    if (dynamicReportTemp != null)
                    {
                        var c    = new DynamicReport(dynamicReportTemp);
                        var sql  = dynamicReportTemp.Query.FinalQuery;
                        // A report with a DataAccess key runs on the external connection
                        // registered under that key. When the key is not registered,
                        // _chartDataSource keeps its previous table.
                        if(!string.IsNullOrEmpty(dynamicReportTemp.DataAccess))
                        {
                            if (GlobalVars.GlobalDictionaryExtConn.ContainsKey(dynamicReportTemp.DataAccess))
                            {
                                var extConn = GlobalVars.GlobalDictionaryExtConn[dynamicReportTemp.DataAccess];
                                // The query and parameters come from _report, not from the
                                // DynamicReport built above.
                                _chartDataSource = ReportDataProvider.GetInstance().ExecuteExternalQuery(_report.GetQuery(), _report.ParameterGroups, extConn);
                            }
                        }
                        else
                            _chartDataSource = ReportDataProvider.GetInstance().ExecuteQuery(_report.GetQuery(), _report.ParameterGroups);

                        // Series are built from this copy, and the same copy is published as
                        // ChartSettings.
                        _chartSettings = _dynamicChartData.SettingsEntity.Clone();
                        _chartSeries = new List<ChartSeries>();

                        // Without a series member, the whole table becomes one series, named after
                        // the argument column.
                        if (!_chartSettings.HasSeriesMember)
                        {
                            var chartSerie = new ChartSeries();
                            chartSerie.ArgumentDataMember = _chartSettings.Argument;
                            chartSerie.ValueDataMember = _chartSettings.Value;
                            chartSerie.DisplayName = _chartSettings.Argument;
                            chartSerie.DataSource = _chartDataSource;

                            _chartSeries.Add(chartSerie);
                        }
                        else
                        {
                            // ToTable(true, column) yields the distinct values of the
                            // series-member column, one row each.
                            var data = new DataView(_chartDataSource);
                            var t = data.ToTable(true, _chartSettings.SerieMember);

                            // String and DateTime values are quoted in the row filter, other types
                            // are not. For a column "Region", the value O'Hara becomes "Region =
                            // 'O''Hara'" after escaping, and the number 5 becomes "Region = 5".
                            string rowID = (typeof(string).Equals(t.Columns[0].DataType) || typeof(DateTime).Equals(t.Columns[0].DataType)) ? "{0} = '{1}'" : "{0} = {1}";

                            foreach (DataRow row in t.Rows)
                            {
                                // Rows whose series-member value is null or DBNull get no series,
                                // so their data is left out of the chart.
                                if (row[0] != null && row[0] != DBNull.Value)
                                {
                                    // Clone copies only the schema. The matching rows are then
                                    // copied in, giving one table per series.
                                    DataTable dtSerie = _chartDataSource.Clone();
                                    dtSerie.Rows.Clear();
                                    object seriesValue = typeof(string).Equals(t.Columns[0].DataType) ? row[0].ToString().Replace("'", "''") : row[0];
                                    _chartDataSource.Select(string.Format(rowID, _chartSettings.SerieMember, seriesValue)).CopyToDataTable(dtSerie, LoadOption.OverwriteChanges);

                                    var chartSerie = new ChartSeries();
                                    chartSerie.ArgumentDataMember = _chartSettings.Argument;
                                    chartSerie.ValueDataMember = _chartSettings.Value;
                                    chartSerie.DisplayName = row[0].ToString();
                                    chartSerie.DataSource = dtSerie;

                                    _chartSeries.Add(chartSerie);
                                }
                            }
                        }

                        // Each of these three is replaced rather than changed in place, so
                        // bindings are notified explicitly.
                        RaisePropertyChanged("ChartSeries");
                        RaisePropertyChanged("ChartDataSource");
                        RaisePropertyChanged("ChartSettings");
                    }
                }
                catch (Exception ex)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "", Language.Translate(34780) + ex.Message);
                }
            }
        }

        /// <summary>
        /// Re-announces all entity-backed properties after the chart object changes. It also covers
        /// the permission properties and the chart's series and settings.
        /// </summary>
        private void RaiseProperties()
        {
            RaisePropertyChanged("ChartName");
            RaisePropertyChanged("ShowLegend");
            RaisePropertyChanged("ChartTitle");
            RaisePropertyChanged("SeriesMember");
            RaisePropertyChanged("ShowAnimation");
            RaisePropertyChanged("SelectedValue");
            RaisePropertyChanged("SelectedSerie");
            RaisePropertyChanged("SelectedPalette");
            RaisePropertyChanged("SelectedDiagram");
            RaisePropertyChanged("ShowSeriesLegend");
            RaisePropertyChanged("ChartDescription");
            RaisePropertyChanged("SelectedArgument");
            RaisePropertyChanged("ReportPermissionType");
            RaisePropertyChanged("SavedPermissionGroups");
            RaisePropertyChanged("SelectedDynamicReportGuid");
            RaisePropertyChanged("ChartSeries");
            RaisePropertyChanged("ChartSettings");
        }



        /// <summary>
        /// Builds Report from the linked dynamic report and runs its query to list the result
        /// columns. For columns Month and Sales, Arguments becomes [Month, Sales] and
        /// SeriesArguments becomes [translated entry, Month, Sales]. Without a linked Guid it only
        /// shows a warning.
        /// </summary>
        public void ExecuteReportQuery()
        {
            if (!string.IsNullOrEmpty(_dynamicChartData.SelectedDynamicReportGuid))
            {
                var dynamicReportTemp = _dynamicReports.FirstOrDefault(x => x.Guid.Equals(_dynamicChartData.SelectedDynamicReportGuid));
                if( dynamicReportTemp != null )
                {
                    var sql = dynamicReportTemp.Query.FinalQuery;                    
                    try
                    {
                        // Assigning through the property also refreshes HasParameters.
                        Report = new DynamicReport(dynamicReportTemp);

                        DataTable data = null;
                        if (!string.IsNullOrEmpty(dynamicReportTemp.DataAccess))
                        {
                            if (GlobalVars.GlobalDictionaryExtConn.ContainsKey(dynamicReportTemp.DataAccess))
                            {
                                var extConn = GlobalVars.GlobalDictionaryExtConn[dynamicReportTemp.DataAccess];
                                data = ReportDataProvider.GetInstance().ExecuteExternalQuery(_report.GetQuery(), _report.ParameterGroups, extConn);
                            }
                        }
                        else
                            data = ReportDataProvider.GetInstance().ExecuteQuery(_report.GetQuery(), _report.ParameterGroups);

                        var arguments = new ObservableCollection<string>();
                        // The field is filled directly and then passed back through the property,
                        // so the notification fires once the list is complete.
                        _seriesArguments = new ObservableCollection<string>();

                        _seriesArguments.Add(Language.Translate(38102));

                        for (int i = 0; i < data.Columns.Count; i++)
                        {
                            arguments.Add(data.Columns[i].ColumnName);
                            _seriesArguments.Add(data.Columns[i].ColumnName);
                        }

                        Arguments = arguments;
                        SeriesArguments = _seriesArguments;
                    }
                    catch (Exception ex)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "", Language.Translate(34780) + ex.Message);
                    }
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41780), Language.Translate(41940));
            }
            
        }

        #region Commands

        /// <summary>
        /// Only raises BackupRequest. The subscriber does the actual work.
        /// </summary>
        private void Backup(CommandParameter param)
        {
            BackupRequest.Invoke(this, EventArgs.Empty);
        }

        private void Restore(CommandParameter param)
        {
            RestoreRequest.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// ExtraData is either the chart itself or an entity list view model whose selected entity
        /// is a chart. Either way, the found chart replaces the one being edited. The chart opens
        /// only when it has a Guid. Otherwise a translated warning is shown.
        /// </summary>
        private void ExecuteChart(CommandParameter param)
        {
            _dynamicChartData = param.ExtraData as DynamicChartData;
            if (_dynamicChartData == null)
            {
                var viewModel = param.ExtraData as EntityListViewModel;
                if (viewModel != null)
                {
                    _dynamicChartData = viewModel.SelectedEntity as DynamicChartData;
                }
            }

            if (_dynamicChartData != null && !string.IsNullOrEmpty(_dynamicChartData.Guid))
            {
                ShowChart();
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41780), Language.Translate(41941));
            }
        }

        /// <summary>
        /// Adds one translated line for each missing name, description or linked report Guid. With
        /// name and description both empty, the message has two lines and the result is false. A
        /// null chart returns false silently, and showMessage false suppresses the warning (as
        /// CanExecute uses it).
        /// </summary>
        private bool CanSaveChart(bool showMessage = true)
        {
            string message = "";
            if (_dynamicChartData != null)
            {
                if (string.IsNullOrEmpty(_dynamicChartData.Name))
                {
                    message += Language.Translate(37163) + "\n";
                }

                if (string.IsNullOrEmpty(_dynamicChartData.Description))
                {
                    message += Language.Translate(37164) + "\n";
                }

                if (string.IsNullOrEmpty(_dynamicChartData.SelectedDynamicReportGuid))
                {
                    message += Language.Translate(37165) + "\n";
                }
            }
            else
            {
                return false;
            }

            if (message != "")
            {
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36653), message);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// A chart that is still new cannot be deleted. The warning is shown only when showMessage
        /// is true.
        /// </summary>
        private bool CanDeleteChart(bool showMessage = true)
        {
            if (_isNew)
            {
                if (showMessage)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36654), Language.Translate(37162));
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens a DynamicReportViewModel editor so the user can create a report to link. A new
        /// view is created when the view model and the user's preference both allow several
        /// instances, or when no such view exists yet. Only a newly created view gets the saved
        /// handler. Otherwise the existing view is brought up.
        /// </summary>
        public void OnDynamicReportsAdd(CommandParameter param)
        {
            var viewFactory = ViewFactoryService.GetService(typeof(DynamicReportViewModel));
            if (viewFactory != null)
            {
                var viewModel = (ViewModelBase)Activator.CreateInstance(typeof(DynamicReportViewModel));

                if (viewModel.AllowMultipleInstances && SystemSettings.CurrentUser.Preferences.AllowMultipleViews || !viewFactory.ViewManager.ViewExists(viewModel.ViewId))
                {
                    var view = viewFactory.CreateOrAppendView(viewModel);
                    ((viewModel as EntityViewModel<DynamicReportData>)).OnEntitySavedEvent += OnDynamicReportSaved;
                    viewFactory.ViewManager.ShowNewView(null, view);
                }
                else
                {
                    viewFactory.ViewManager.ShowView(viewModel.ViewId, null);
                }
            }
        }

        #endregion

        /// <summary>
        /// Loads an existing chart. ConfigProvider.Get runs on its settings before assignment, so
        /// the notifications raised by DynamicChart already reflect its result.
        /// </summary>
        public void SetDynamicChart(DynamicChartData dynamicChart) {
            _isNew = false;
            var configProv = new ConfigProvider();
            configProv.Get(dynamicChart.SettingsEntity);

            DynamicChart = dynamicChart;

            // Unlike the SelectedDiagram setter, this only refreshes the allowed types and keeps
            // the stored SelectedSerie.
            if (MCC.SeriesTypeCompatibility.ContainsKey(SelectedDiagram))
            {
                Series = MCC.SeriesTypeCompatibility[SelectedDiagram];
            }

            // ExecuteReportQuery must come first, because it sets _report, which PreviewChart's
            // query relies on.
            ExecuteReportQuery();
            PreviewChart();

            RaisePropertyChanged("ReportPermissionType");
            RaisePropertyChanged("SavedPermissionGroups");
        }

        /// <summary>
        /// ExtraData must box a PermissionTypes value or its underlying integer, otherwise the
        /// unboxing cast throws.
        /// </summary>
        public void OnPermissionTypeSelected(CommandParameter param)
        {
            if (param != null && param.ExtraData != null) {
                ReportPermissionType = (PermissionTypes)param.ExtraData;
            }
        }

        /// <summary>
        /// Links a newly saved report: it is appended to DynamicReports and selected for this
        /// chart. The handler then detaches itself, so each editor it was attached to notifies at
        /// most once.
        /// </summary>
        private void OnDynamicReportSaved(object sender, EntitySavedEventArgs<DynamicReportData> e)
        {
            if (e.Entity != null)
            {
                DynamicReports.Add(e.Entity);
                SelectedDynamicReportGuid = e.Entity.Guid;
            }

            (sender as EntityViewModel<DynamicReportData>).OnEntitySavedEvent -= OnDynamicReportSaved;
        }

        #region EntityViewModel<Entity> Members

        public override bool IsNew
        {
            get
            {
                return _isNew;
            }
            protected set
            {
                _isNew = value;
            }
        }

        public override string Title
        {
            get { return Language.Translate(31568); }
        }

        public override Type ModelType
        {
            get { return typeof(DynamicChartData); }
        }

        public override object BaseModel
        {
            get { return _dynamicChartData; }
        }

        public override bool AllowEntityModel
        {
            get { return true; }
        }

        public override DynamicChartData Model
        {
            get { return _dynamicChartData; }
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        /// <summary>
        /// Stored as an integer on the entity. It reads CurrenUser when no chart is loaded.
        /// </summary>
        public PermissionTypes ReportPermissionType
        {
            get
            {
                if( _dynamicChartData != null )
                {
                    return (PermissionTypes)_dynamicChartData.PermissionType;
                }
                
                return PermissionTypes.CurrenUser;
            }
            set
            {
                if(_dynamicChartData != null)
                {
                    _dynamicChartData.PermissionType = (int)value;
                }
                RaisePropertyChanged("ReportPermissionType");
            }
        }

        protected override bool AllowExtraFieldsConfig
        {
            get { return false; }
        }

        /// <summary>
        /// Built on first access and cached. It adds an execute button wired to ExecuteChart, and
        /// binds the button's shortcut keys to the command registered for this view.
        /// </summary>
        public override MenuGroups EntityListExtraMenu
        {
            get
            {
                if (_entityListExtraMenu == null)
                {
                    _entityListExtraMenu = new MenuGroups();

                    var executeGroup = new MenuGroup("ExecuteGroup", Language.Translate(30362));
                    executeGroup.InsertOrder = 1;

                    string caption = Language.Translate(30368) + Utils.Utils.GetCommandShortcutCaption(WindowTypes.Entity, "executeButton");
                    executeGroup.Items.Add(CreateMenuButton("executeButton", caption, "execute", "16x16/execute.png", "32x32/execute.png", ExecuteChart));

                    var command = CommandBroker.Command("executeButton", ViewId);
                    command.ActionKeys = GlobalVars.DictionaryShortcutKeys.GetShortcutKey(WindowTypes.Entity, "executeButton");

                    _entityListExtraMenu.Items.Add(executeGroup);
                }
                return _entityListExtraMenu;
            }
        }

        public List<UserGroupBE> SavedPermissionGroups
        {
            get { return _savedPermissionGroups; }
            set
            {
                _savedPermissionGroups = value;
                RaisePropertyChanged("SavedPermissionGroups");
            }
        }

        /// <summary>
        /// Always a single key: the chart's Guid, or an empty string when no chart is loaded.
        /// </summary>
        public override string[] BindingEntityKeysValues
        {
            get
            {
                if (Model != null)
                {
                    return new string[] { Model.Guid };
                }

                return new string[] { "" };
            }
        }

        #endregion

        #region EntityViewModel<DynamicChartData> Members

        /// <summary>
        /// Returns null. The presenter used for saving and deleting is _presenter, exposed through
        /// BasePresenter.
        /// </summary>
        public override PresenterBase<DynamicChartData> Presenter
        {
            get { return null; }
        }

        /// <summary>
        /// Starts a fresh chart on the XY 2D diagram and selects the first series type allowed for
        /// it. It clears the previous series and asks subscribers to clear the rendered chart.
        /// </summary>
        public override void NewEntity(CommandParameter param)
        {
            var dynamicChart = new DynamicChartData();
            dynamicChart.SettingsEntity.SelectedDiagram = DiagramType.XYDiagram2D;

            if (MCC.SeriesTypeCompatibility.ContainsKey(DiagramType.XYDiagram2D))
            {
                Series = MCC.SeriesTypeCompatibility[DiagramType.XYDiagram2D];
                // Requires the diagram's compatibility list to be non-empty, since ElementAt(0)
                // throws on an empty sequence.
                dynamicChart.SettingsEntity.SelectedSeries = _series.ElementAt(0);
            }

            _chartSeries = new List<ChartSeries>();
            DynamicChart = dynamicChart;
            _isNew = true; RaisePropertyChanged("IsNew");

            if (ClearChartRequest != null)
            {
                ClearChartRequest.Invoke(this, EventArgs.Empty);
            }

            NewExtraFieldsRegistries();
        }

        /// <summary>
        /// Saves the chart after confirmation and checks. An "onClose" action skips the question
        /// and counts as Yes. Otherwise, for an existing chart, the user is asked before the
        /// required-field check runs. Saving proceeds when the chart is new, the answer is Yes, or
        /// the user has turned confirmation off. Answering No leaves everything unchanged.
        /// </summary>
        public override void SaveEntity(CommandParameter param)
        {
            MessageResult result = MessageResult.None;
            string action = string.Empty;
            try
            {
                if(param != null && param.ExtraData!=null)
                {
                    action = param.ExtraData.ToString();
                }
            }
            catch { }

            if (!_isNew && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && action != "onClose")
            {
                result = MessageDispatcher.Show(Language.Translate(34692), Language.Translate(34693), MessageButton.YesNo, MessageImage.Question);
            }

            if (!CanSaveChart())
            {
                return;
            }

            if (action == "onClose")
            {
                result = MessageResult.Yes;
            }

            if (_isNew || result == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                // The chart is serialized through the DynamicChart wrapper into ReportData before
                // the presenter saves it, so the stored JSON matches the current settings.
                var response = Validate(param);
                var dynamicChart = new DynamicChart(_dynamicChartData);
                _dynamicChartData.ReportData = JsonConvert.SerializeObject(dynamicChart);

                if (response.Success && _presenter.Save(_dynamicChartData, _isNew))
                {
                    OnResponseSuccess();

                    // Permissions are always deleted first and rewritten only for UserGroups. Each
                    // group in the list is saved, or just the current user's group when the list
                    // is empty. Any other permission type leaves no group rows.
                    if( ReportPermissionType == PermissionTypes.UserGroups )
                    {
                        AssetsGroupsPermissionsProvider.Delete(_dynamicChartData.Guid);

                        if (_savedPermissionGroups == null)
                        {
                            _savedPermissionGroups = new List<UserGroupBE>();
                        }

                        if(_savedPermissionGroups.Count == 0)
                        {
                            _savedPermissionGroups.Add(new UserGroupBE() { Id = SystemSettings.CurrentUser.GroupId });
                        }

                        for (int i = 0; i < _savedPermissionGroups.Count; i++)
                        {
                            AssetsGroupsPermissionsProvider.Save(_dynamicChartData.Guid, _savedPermissionGroups[i].Id);
                        }
                    }
                    else
                    {
                        AssetsGroupsPermissionsProvider.Delete(_dynamicChartData.Guid);
                    }

                    MessageDispatcher.ViewMessage("", Language.Translate(34694));
                    // After a successful save the chart is no longer new. The "DynCharts" menu
                    // entry is refreshed, and listeners get the saved entity.
                    _isNew = false;

                    MainWindowViewModel.OnMenuChanged(this, "DynCharts", null);
                    RaiseRefreshData();
                    OnEntitySaved(_dynamicChartData);
                }
                else
                {
                    OnResponseUnsuccess(response);
                }
            }
        }


        /// <summary>
        /// Deletes only charts that are not new. The extra-field records are removed and the view
        /// is closed only when the presenter reports success.
        /// </summary>
        public override void DeleteEntity(CommandParameter param)
        {
            if (!CanDeleteChart())
                return;

            if (_presenter.Delete(_dynamicChartData))
            {
                DeleteExtraFieldsRegistries(); 
                RaiseRefreshData(); CloseView(null);
            }
        }

        /// <summary>
        /// Enables the save and delete commands silently, using the same checks without messages.
        /// Other actions and a null parameter are always allowed.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            if (param == null)
                return true;

            switch (param.Action)
            {
                case "save":
                    return CanSaveChart(false);

                case "delete":
                    return CanDeleteChart(false);

                default:
                    return true;
            }
        }

        /// <summary>
        /// SetDynamicChart assigns DynamicChart, which clears _isModel, so the flag is set only
        /// after that call.
        /// </summary>
        public override void UpdateModel(object model, bool isEntityModel)
        {
            if (model is DynamicChartData)
            {
                SetDynamicChart((DynamicChartData)model); _isModel = isEntityModel;
            }
        }

        #endregion
    }
}
