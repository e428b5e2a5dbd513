using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Presenter;
using RalnoRa.Utils;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The reports over an entity type's extra tables (022 ExtraTablesDynamicReportConfigView, a wizard): a report
    /// is named and given one of the type's extra tables, then the columns it shows are chosen among the table's
    /// fields, the entity's columns (joined by the type's keys, as the table keeps them in TypeName_Key columns)
    /// and, for a table used in documents, the columns of the documents that refer to its rows; the report's
    /// query and fields are made from them, and it is kept as an ExtraTablesDynamicReport of the table.
    /// </summary>
    public class ExtraTablesDynamicReportConfigViewModel : BindableBase
    {
        private const string DocumentsTable = "documentsHeaders";
        private const string ExtraTableParameter = "@p_extraTable";

        private readonly IEntityExtraFieldData _data;
        private readonly ExtraTablesDynamicReportPresenter _presenter = new ExtraTablesDynamicReportPresenter();
        private ExtraTablesDynamicReport _selectedExtraReport;
        private ExtraFieldsTable _selectedExtraTable;
        private bool _isNew;
        private List<string> _extraTableFields = new List<string>();
        private List<string> _entityColumns = new List<string>();
        private List<string> _documentColumns = new List<string>();

        public ExtraTablesDynamicReportConfigViewModel(IEntityExtraFieldData data)
        {
            _data = data;
            ExtraTables = data.ExtraFieldsTables ?? new List<ExtraFieldsTable>();
            ExtraReports = new ObservableCollection<ExtraTablesDynamicReport>(_presenter.GetAll(TypeName));
        }

        private string TypeName => _data.EntityType.Name;

        public List<ExtraFieldsTable> ExtraTables { get; }

        public ObservableCollection<ExtraTablesDynamicReport> ExtraReports { get; }

        public ExtraTablesDynamicReport SelectedExtraReport
        {
            get { return _selectedExtraReport; }
            set
            {
                SetProperty(ref _selectedExtraReport, value, nameof(SelectedExtraReport));
                SelectedExtraTable = value == null ? null : ExtraTables.FirstOrDefault(x => x.Guid == value.ExtraTableGuid);
            }
        }

        public ExtraFieldsTable SelectedExtraTable
        {
            get { return _selectedExtraTable; }
            set { SetProperty(ref _selectedExtraTable, value, nameof(SelectedExtraTable)); }
        }

        public List<string> ExtraTableFields
        {
            get { return _extraTableFields; }
            private set { SetProperty(ref _extraTableFields, value, nameof(ExtraTableFields)); }
        }

        public List<string> EntityColumns
        {
            get { return _entityColumns; }
            private set { SetProperty(ref _entityColumns, value, nameof(EntityColumns)); }
        }

        public List<string> DocumentColumns
        {
            get { return _documentColumns; }
            private set { SetProperty(ref _documentColumns, value, nameof(DocumentColumns)); }
        }

        public IList SelectedExtraTableFields { get; set; }

        public IList SelectedEntityColumns { get; set; }

        public IList SelectedDocumentColumns { get; set; }

        public void New()
        {
            _isNew = true;
            SelectedExtraReport = new ExtraTablesDynamicReport { TypeName = TypeName, UserId = SystemSettings.CurrentUser.Id };
        }

        /// <summary>A new report is dropped; one being edited is read again as it is kept.</summary>
        public void Cancel()
        {
            ExtraTablesDynamicReport report = _selectedExtraReport;
            _isNew = false;
            SelectedExtraReport = null;
            if (report == null)
                return;
            int index = ExtraReports.IndexOf(report);
            ExtraTablesDynamicReport kept = _presenter.GetAll(TypeName).FirstOrDefault(x => x.Guid == report.Guid);
            if (index >= 0 && kept != null)
                ExtraReports[index] = kept;
        }

        public void Delete()
        {
            if (_selectedExtraReport != null && _presenter.Delete(_selectedExtraReport))
            {
                ExtraReports.Remove(_selectedExtraReport);
                SelectedExtraReport = null;
            }
        }

        /// <summary>The report has a name and an extra table.</summary>
        public bool ValidateExtraReportFields()
        {
            return _selectedExtraReport != null && !string.IsNullOrWhiteSpace(_selectedExtraReport.Name) && _selectedExtraTable != null;
        }

        /// <summary>The columns that may be chosen: the table's fields, the entity's and (table used in documents) the documents'.</summary>
        public void GetExtraTableReportFields()
        {
            Dictionary<string, EntityExtraField> fields;
            ExtraTableFields = GlobalVars.GlobalDictionaryExtraFieldsByTable.TryGetValue(_selectedExtraTable.Name, out fields)
                ? fields.Values.OrderBy(x => x.Order).Select(x => x.Name).ToList() : new List<string>();
            EntityColumns = ColumnsOf(_data.EntityTableName);
            DocumentColumns = _selectedExtraTable.AllowInDocuments ? ColumnsOf(DocumentsTable) : new List<string>();
        }

        public bool ValidateSelectedExtraTableFields()
        {
            return SelectedExtraTableFields != null && SelectedExtraTableFields.Count > 0;
        }

        /// <summary>The report's fields and query from the chosen columns.</summary>
        public void SetupDynamicReport()
        {
            ExtraTablesDynamicReport report = _selectedExtraReport;
            List<string> keys = _data.EntityType.GetKeys(false);
            var columns = new List<string>();
            report.Fields = new List<DynamicReportField>();
            report.Parameters = new List<DynamicReportParameter>();
            AddColumns("x", Chosen(SelectedExtraTableFields), columns, report.Fields);
            AddColumns("e", Chosen(SelectedEntityColumns), columns, report.Fields);
            AddColumns("d", Chosen(SelectedDocumentColumns), columns, report.Fields);

            string sql = "SELECT " + string.Join(", ", columns) + " FROM " + Quote(_selectedExtraTable.GetFullTableName()) + " x";
            if (Chosen(SelectedEntityColumns).Any())
                sql += " LEFT JOIN " + Quote(_data.EntityTableName) + " e ON " + string.Join(" AND ", keys.Select(k => "e." + Quote(k) + " = x." + Quote(TypeName + "_" + k)));
            if (Chosen(SelectedDocumentColumns).Any())
            {
                sql += " LEFT JOIN documentextrafieldreference r ON r.ExtraFieldRegistryId = x.Id AND r.ExtraTableName = " + ExtraTableParameter +
                       " LEFT JOIN " + DocumentsTable + " d ON d.Guid = r.DocGuid";
                report.Parameters.Add(new DynamicReportParameter { Name = ExtraTableParameter, Caption = _selectedExtraTable.Description ?? _selectedExtraTable.Name, DefaultValueType = ParamDefaultValue.Constant, DefaultValue = _selectedExtraTable.Name });
            }
            report.Query = new ReportQuery { Sql = sql + " " + ReportQuery.WHERE_CLAUSE };
        }

        /// <summary>Keeps the report as one of the table's.</summary>
        public bool Save()
        {
            ExtraTablesDynamicReport report = _selectedExtraReport;
            report.ExtraTableGuid = _selectedExtraTable.Guid;
            report.TypeName = TypeName;
            if (!_presenter.Save(report, _isNew))
                return false;
            if (_isNew)
                ExtraReports.Add(report);
            _isNew = false;
            return true;
        }

        /// <summary>Shows the report as it is set up, on the report screen.</summary>
        public void ExecuteReport()
        {
            var report = new ReportViewModel(_selectedExtraReport);
            Services.ViewFactoryService.GetService<ReportViewModel>()?.CreateOrAppendView(report)?.Show();
        }

        private static IEnumerable<string> Chosen(IList selected)
        {
            return selected == null ? Enumerable.Empty<string>() : selected.Cast<object>().Select(x => x.ToString());
        }

        private static void AddColumns(string alias, IEnumerable<string> names, List<string> columns, List<DynamicReportField> fields)
        {
            foreach (string name in names)
            {
                string field = alias + "_" + name;
                columns.Add(alias + "." + Quote(name) + " AS " + Quote(field));
                fields.Add(new DynamicReportField { Name = field, Caption = name });
            }
        }

        private static string Quote(string name)
        {
            return "`" + name.Replace("`", "``") + "`";
        }

        /// <summary>The columns of a table of the database, as a query of no rows gives them.</summary>
        private static List<string> ColumnsOf(string table)
        {
            DataTable data = Db.CurrentDatabase.GetDataTable("SELECT * FROM " + Quote(table) + " WHERE 1 = 0;");
            return data.Columns.Cast<DataColumn>().Select(x => x.ColumnName).ToList();
        }
    }
}
