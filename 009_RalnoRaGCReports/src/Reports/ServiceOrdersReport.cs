using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports
{
    /// <summary>One service order (table ServiceOrder) as the report lists it.</summary>
    public class ServiceOrdersReportData
    {
        public int Serie { get; set; }

        public int Number { get; set; }

        public DateTime CreationDate { get; set; }

        public string Designation { get; set; }

        public string Status { get; set; }

        public string EntityKeyId { get; set; }

        public string EntityDescription { get; set; }

        public string EquipmentDescription { get; set; }
    }

    /// <summary>The service orders created between two dates.</summary>
    [ReportDataType(typeof(ServiceOrdersReportData))]
    public class ServiceOrdersReport : ReportBase
    {
        private List<ServiceOrdersReportData> _values = new List<ServiceOrdersReportData>();

        public ServiceOrdersReport()
        {
            ParameterGroups.Add(new ReportParameterGroup(Language.Translate(32972))
            {
                Parameters = new List<ReportParameter>
                {
                    new ReportParameter<Date> { Name = "InitialDate", Caption = Language.Translate(32970), Value = new DateTime(DateTime.Today.Year, 1, 1), ParamHolder = "@initialDate" },
                    new ReportParameter<Date> { Name = "FinalDate", Caption = Language.Translate(32971), Value = DateTime.Today, ParamHolder = "@finalDate" }
                }
            });
        }

        public override string Name => Language.Translate(37411);

        public override IList Values => _values;

        public override Type ValuesType => typeof(ServiceOrdersReportData);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = @"SELECT Serie, Number, CreationDate, Designation, Status, EntityKeyId, EntityDescription, EquipmentDescription
                        FROM ServiceOrder WHERE DATE(CreationDate) BETWEEN @initialDate AND @finalDate ORDER BY CreationDate, Serie, Number",
                DataTableName = "ServiceOrdersReport"
            };
        }

        public override IList GetValuesFromDataTable(DataTable data)
        {
            return data.Rows.Cast<DataRow>().Select(row => new ServiceOrdersReportData
            {
                Serie = row.GetValueOrFallback<int>("Serie"),
                Number = row.GetValueOrFallback<int>("Number"),
                CreationDate = row.GetValueOrFallback<DateTime>("CreationDate"),
                Designation = row.GetValueOrFallback<string>("Designation"),
                Status = row.GetValueOrFallback<string>("Status"),
                EntityKeyId = row.GetValueOrFallback<string>("EntityKeyId"),
                EntityDescription = row.GetValueOrFallback<string>("EntityDescription"),
                EquipmentDescription = row.GetValueOrFallback<string>("EquipmentDescription")
            }).ToList();
        }

        public override void SetValues(IList values)
        {
            _values = (List<ServiceOrdersReportData>)values;
        }
    }
}
