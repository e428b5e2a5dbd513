using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework.Charts;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports.ChartReports
{
    /// <summary>A chart of the documents' totals of a period (the lines' view, canceled documents left out) by an argument.</summary>
    public abstract class DocumentsChartReport : ChartReport
    {
        protected DocumentsChartReport()
        {
            InitialDate.Value = new DateTime(DateTime.Today.Year, 1, 1);
        }

        /// <summary>The document kind (0 sales, 1 purchases).</summary>
        protected virtual int DocumentType => 0;

        protected abstract string Argument { get; }

        protected virtual string Joins => string.Empty;

        protected virtual string Condition => "1 = 1";

        /// <summary>The value summed: the lines' total, or their net amount when the tax is left out.</summary>
        protected virtual string Value => "v.Total";

        /// <summary>How many points are kept, largest first (0: all, in the argument's order).</summary>
        protected virtual int Top => 0;

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT " + Argument + " AS Argument, SUM(" + Value + ") AS Value FROM AllDocumentsDetailsReportView v" + Joins +
                      " WHERE v.Deleted = 0 AND v.DocTypeDocumentType = " + DocumentType + " AND DATE(v.CloseDate) BETWEEN @initialDate AND @finalDate AND " + Condition +
                      " GROUP BY " + Argument + (Top > 0 ? " ORDER BY Value DESC LIMIT " + Top : " ORDER BY " + Argument) + ";",
                DataTableName = GetType().Name
            };
        }
    }

    [ClassTranslation(32707)]
    public class TotalSalesByMonthChartReport : DocumentsChartReport
    {
        public override string Name => Language.Translate(32707);

        protected override string Argument => "v.Month";
    }

    /// <summary>The sales of each month of the period (the monthly sales widget).</summary>
    public class TotalMonthlySalesChartReport : TotalSalesByMonthChartReport
    {
        public override SeriesType SeriesType => SeriesType.Line;
    }

    /// <summary>A customer's sales by month, with or without tax (the customer's summary).</summary>
    public class TotalSalesByMonthForCustomerChartReport : TotalSalesByMonthChartReport
    {
        private readonly string _customer;
        private readonly bool _withTax;
        private readonly int _documentType;

        public TotalSalesByMonthForCustomerChartReport() : this(string.Empty, true)
        {
        }

        public TotalSalesByMonthForCustomerChartReport(string customerKeyId, bool withTax)
        {
            _customer = customerKeyId ?? string.Empty;
            _withTax = withTax;
            InitialDate.Value = new DateTime(DateTime.Today.Year - 2, 1, 1);
            ParameterGroups[0].Parameters.Add(new ReportParameter<string> { Name = "Customer", Value = _customer, ParamHolder = "@customer", IsVisible = false });
        }

        /// <summary>All the accounts' documents of a kind (sales or purchases) by month.</summary>
        public TotalSalesByMonthForCustomerChartReport(EDocumentType documentType, bool withTax) : this(string.Empty, withTax)
        {
            _documentType = (int)documentType;
        }

        public override SeriesType SeriesType => SeriesType.Line;

        public override string ArgumentDataMember => nameof(TotalSalesByMonthForCustomerData.Month);

        public override string ValueDataMember => nameof(TotalSalesByMonthForCustomerData.Total);

        /// <summary>A series a year (the year before last, last year, this year), each of the twelve months, January first.</summary>
        public override List<ChartSeries> Series => CustomerMonthSeries.ByYear(Values, (month, total) => new TotalSalesByMonthForCustomerData { Month = month, Total = total });

        protected override int DocumentType => _documentType;

        protected override string Argument => "v.Year * 100 + v.Month";

        protected override string Value => _withTax ? "v.Total" : "v.TotalNetAmount";

        protected override string Condition => "(@customer = '' OR v.EntityKeyId = @customer)";
    }

    /// <summary>A customer's sales total of a month.</summary>
    public class TotalSalesByMonthForCustomerData
    {
        public string Month { get; set; }

        public decimal Total { get; set; }
    }

    /// <summary>A customer's receipts total of a month.</summary>
    public class TotalReceiptsByMonthForCustomerData
    {
        public string Month { get; set; }

        public decimal Total { get; set; }
    }

    /// <summary>The customer's summary's series: points read with Argument = year * 100 + month, spread by year.</summary>
    internal static class CustomerMonthSeries
    {
        internal static List<ChartSeries> ByYear<TData>(IList values, Func<string, decimal, TData> point)
        {
            Dictionary<string, decimal> totals = values.Cast<ChartPointData>().ToDictionary(p => p.Argument, p => p.Value);
            var series = new List<ChartSeries>();
            for (int year = DateTime.Today.Year - 2; year <= DateTime.Today.Year; year++)
            {
                var points = new List<object>();
                for (int month = 1; month <= 12; month++)
                {
                    decimal total;
                    totals.TryGetValue((year * 100 + month).ToString(CultureInfo.InvariantCulture), out total);
                    points.Add(point(CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month), total));
                }
                series.Add(new ChartSeries { DisplayName = year.ToString(), ArgumentDataMember = "Month", ValueDataMember = "Total", DataSource = points, Values = points });
            }
            return series;
        }
    }

    [ClassTranslation(32708)]
    public class TotalSalesByYearChartReport : DocumentsChartReport
    {
        public TotalSalesByYearChartReport()
        {
            InitialDate.Value = new DateTime(DateTime.Today.Year - 4, 1, 1);
        }

        public override string Name => Language.Translate(32708);

        protected override string Argument => "v.Year";
    }

    [ClassTranslation(32709)]
    public class TotalSalesByFamilyChartReport : DocumentsChartReport
    {
        public override string Name => Language.Translate(32709);

        public override SeriesType SeriesType => SeriesType.Pie;

        protected override string Argument => "COALESCE(g.Description, '')";

        protected override string Joins => " LEFT JOIN ItemsGroups g ON g.Id = v.ItemGroupId";
    }

    [ClassTranslation(32710)]
    public class TotalSalesBySalesmanChartReport : DocumentsChartReport
    {
        public override string Name => Language.Translate(32710);

        protected override string Argument => "COALESCE(u.Name, '')";

        protected override string Joins => " LEFT JOIN Users u ON u.Id = v.CreationUserId";
    }

    /// <summary>The ten customers that bought most in the period.</summary>
    [ClassTranslation(35326)]
    public class TopSalesByCustomerYearChartReport : DocumentsChartReport
    {
        public override string Name => Language.Translate(35326);

        public override SeriesType SeriesType => SeriesType.Pie;

        protected override string Argument => "COALESCE(v.EntityName, v.EntityKeyId)";

        protected override int Top => 10;
    }

    /// <summary>The ten suppliers bought most from in the period.</summary>
    public class TopSuppliersYearChartReport : TopSalesByCustomerYearChartReport
    {
        protected override int DocumentType => 1;
    }

    /// <summary>The receipts of a customer (or all) by month.</summary>
    public class TotalReceiptsByMonthForCustomerChartReport : ChartReport
    {
        public TotalReceiptsByMonthForCustomerChartReport() : this(string.Empty)
        {
        }

        public TotalReceiptsByMonthForCustomerChartReport(string customerKeyId)
        {
            InitialDate.Value = new DateTime(DateTime.Today.Year - 2, 1, 1);
            ParameterGroups[0].Parameters.Add(new ReportParameter<string> { Name = "Customer", Value = customerKeyId ?? string.Empty, ParamHolder = "@customer", IsVisible = false });
        }

        /// <summary>All the accounts' receipts (the receipts table holds one kind).</summary>
        public TotalReceiptsByMonthForCustomerChartReport(EDocumentType documentType) : this(string.Empty)
        {
        }

        public override string Name => Language.Translate(30027);

        public override SeriesType SeriesType => SeriesType.Line;

        public override string ArgumentDataMember => nameof(TotalReceiptsByMonthForCustomerData.Month);

        public override string ValueDataMember => nameof(TotalReceiptsByMonthForCustomerData.Total);

        /// <summary>A series a year (the year before last, last year, this year), each of the twelve months, January first.</summary>
        public override List<ChartSeries> Series => CustomerMonthSeries.ByYear(Values, (month, total) => new TotalReceiptsByMonthForCustomerData { Month = month, Total = total });

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT r.Year * 100 + r.Month AS Argument, SUM(r.Total) AS Value FROM ReceiptsDocumentsView r WHERE r.Date BETWEEN @initialDate AND @finalDate " +
                      "AND (@customer = '' OR r.EntityKeyId = @customer) GROUP BY r.Year * 100 + r.Month ORDER BY r.Year * 100 + r.Month;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>The ten customers that owe most: their current account documents' total less what was paid.</summary>
    [ClassTranslation(35327)]
    public class TopCustomersDebitChartReport : ChartReport
    {
        public override string Name => Language.Translate(35327);

        public override SeriesType SeriesType => SeriesType.Pie;

        protected virtual int DocumentType => 0;

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT MAX(h.EntityDescription) AS Argument, SUM(h.Total - h.PaidAmount) AS Value FROM DocumentsHeaders h INNER JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId " +
                      "WHERE t.DocumentType = " + DocumentType + " AND h.CheckingAccountFlow = 1 AND (h.Deleted IS NULL OR h.Deleted = 0) AND h.PaidAmount < h.Total " +
                      "AND DATE(h.CloseDate) <= @finalDate GROUP BY h.EntityKeyId ORDER BY Value DESC LIMIT 10;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>The ten suppliers owed most.</summary>
    public class TopSuppliersDebitChartReport : TopCustomersDebitChartReport
    {
        protected override int DocumentType => 1;
    }

    /// <summary>What all the customers owe, by how long it is overdue (not due, up to 30, 60, 90 days, more).</summary>
    [ClassTranslation(35329)]
    public class GlobalCustomerAgeBalanceChartReport : ChartReport
    {
        public override string Name => Language.Translate(35329);

        public override SeriesType SeriesType => SeriesType.Pie;

        public override ReportQuery GetQuery()
        {
            string days = RowsReportSql.DaysBetween("h.DueDate", "@finalDate");
            return new ReportQuery
            {
                Sql = "SELECT CASE WHEN " + days + " <= 0 THEN '0' WHEN " + days + " <= 30 THEN '30' WHEN " + days + " <= 60 THEN '60' WHEN " + days + " <= 90 THEN '90' ELSE '+90' END AS Argument, " +
                      "SUM(h.Total - h.PaidAmount) AS Value FROM DocumentsHeaders h INNER JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId WHERE t.DocumentType = 0 " +
                      "AND h.CheckingAccountFlow = 1 AND (h.Deleted IS NULL OR h.Deleted = 0) AND h.PaidAmount < h.Total AND DATE(h.CloseDate) <= @finalDate GROUP BY Argument ORDER BY MIN(" + days + ");",
                DataTableName = GetType().Name
            };
        }
    }
}
