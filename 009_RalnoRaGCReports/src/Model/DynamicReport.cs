using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Data;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>
    /// Runs a dynamic report: one parameter group of its parameters, its query on the current database, its rows as
    /// ValuesTable (Values is the table's view) and its fields as columns.
    /// </summary>
    public class DynamicReport : ReportBase
    {
        public DynamicReport(DynamicReportData data)
        {
            Data = data;
            if (data.Parameters != null && data.Parameters.Count > 0)
                ParameterGroups.Add(new ReportParameterGroup(data.Name) { Parameters = data.Parameters.Select(p => p.GetReportParameter()).ToList() });
        }

        public DynamicReportData Data { get; }

        public override string Name => Data.Name;

        public override string Description => Data.Description;

        public override string ReportGuid => Data.Guid;

        public override IList Values => ValuesTable?.DefaultView;

        public override Type ValuesType => typeof(DataRowView);

        public override ObservableCollection<Column> Columns =>
            new ObservableCollection<Column>((Data.Fields ?? new List<DynamicReportField>()).Select(f => new Column { FieldName = f.Name, FieldCaption = string.IsNullOrEmpty(f.Caption) ? f.Name : f.Caption, PropertyType = f.FieldType }));

        public override ReportQuery GetQuery()
        {
            return Data.Query;
        }

        public override IList GetValuesFromDataTable(DataTable data)
        {
            return data.DefaultView;
        }

        public override void SetValues(IList values)
        {
            ValuesTable = (values as DataView)?.Table;
        }
    }
}
