using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>A customer's document still to be paid, as the due documents report lists it.</summary>
    public class CustomerDueDocumentsData
    {
        public string EntityKeyId { get; set; }
        public string EntityDescription { get; set; }
        public string DocumentIdentifier { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime DueDate { get; set; }
        public decimal Total { get; set; }
        public decimal PaidAmount { get; set; }
        public decimal PendingAmount { get; set; }
        public int DaysOverdue { get; set; }
    }

    /// <summary>
    /// The sales documents of a range of customers that go to their current account and are not
    /// paid yet, due up to a date: what each still owes, and for how many days it is overdue.
    /// </summary>
    [ReportDataType(typeof(CustomerDueDocumentsData))]
    public class CustomerDueDocumentsReport : ReportBase
    {
        private List<CustomerDueDocumentsData> _values = new List<CustomerDueDocumentsData>();

        public CustomerDueDocumentsReport()
        {
            ParameterGroups.Add(new ReportParameterGroup(Language.Translate(30062))
            {
                Parameters = new List<ReportParameter>
                {
                    new ReportParameter<string> { Name = "InitialCustomer", Caption = Language.Translate(34682) + " >=", Value = string.Empty, ParamHolder = "@initialCustomer" },
                    new ReportParameter<string> { Name = "FinalCustomer", Caption = Language.Translate(34682) + " <=", Value = "ZZZZZZZZZZ", ParamHolder = "@finalCustomer" },
                    new ReportParameter<Date> { Name = "DueDate", Caption = Language.Translate(33979), Value = DateTime.Today, ParamHolder = "@dueDate" }
                }
            });
        }

        public override string Name => Language.Translate(30062);

        public override IList Values => _values;

        public override Type ValuesType => typeof(CustomerDueDocumentsData);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = @"SELECT h.EntityKeyId, h.EntityDescription, t.KeyId AS DocumentKeyId, h.SerieId, h.Number, h.CreationDate, h.DueDate, h.Total, h.PaidAmount
                        FROM DocumentsHeaders h INNER JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId
                        WHERE t.DocumentType = 0 AND h.CheckingAccountFlow <> 0 AND (h.Deleted IS NULL OR h.Deleted = 0)
                          AND h.EntityKeyId BETWEEN @initialCustomer AND @finalCustomer AND DATE(h.DueDate) <= @dueDate AND h.PaidAmount < h.Total
                        ORDER BY h.EntityKeyId, h.DueDate",
                DataTableName = "CustomerDueDocumentsReport"
            };
        }

        public override IList GetValuesFromDataTable(DataTable data)
        {
            DateTime dueDate = DateTime.Today;
            return data.Rows.Cast<DataRow>().Select(row =>
            {
                var line = new CustomerDueDocumentsData
                {
                    EntityKeyId = row.GetValueOrFallback<string>("EntityKeyId"),
                    EntityDescription = row.GetValueOrFallback<string>("EntityDescription"),
                    DocumentIdentifier = Entities.DocumentIdentifier.GenerateIdentifier(row.GetValueOrFallback<string>("DocumentKeyId"), row.GetValueOrFallback<int>("SerieId"), row.GetValueOrFallback<int>("Number")),
                    CreationDate = row.GetValueOrFallback<DateTime>("CreationDate"),
                    DueDate = row.GetValueOrFallback<DateTime>("DueDate"),
                    Total = row.GetValueOrFallback<decimal>("Total"),
                    PaidAmount = row.GetValueOrFallback<decimal>("PaidAmount")
                };
                line.PendingAmount = line.Total - line.PaidAmount;
                line.DaysOverdue = Math.Max(0, (dueDate - line.DueDate.Date).Days);
                return line;
            }).ToList();
        }

        public override void SetValues(IList values)
        {
            _values = (List<CustomerDueDocumentsData>)values;
        }
    }
}
