using System;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Framework.Charts;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>A line of a dashboard widget's table: what is totalled (a customer, an item, a terminal...), how many and how much.</summary>
    public class WidgetTotalData
    {
        public string KeyId { get; set; }

        public string Description { get; set; }

        [AmountCellTemplate(false)]
        public decimal Quantity { get; set; }

        [AmountCellTemplate(false)]
        public decimal Total { get; set; }
    }

    /// <summary>A dashboard widget's table: the KeyId, Description, Quantity and Total its SQL gives for the period.</summary>
    public abstract class WidgetTotalsReportBase : PeriodReportBase<WidgetTotalData>
    {
        public override string Name => GetType().GetClassDisplayName(false);

        protected abstract string Sql { get; }

        /// <summary>The period's lines of the kind of documents (0 sales, 1 purchases) that count, by their header.</summary>
        protected static string Lines(int documentType) =>
            "FROM DocumentsBodys b INNER JOIN DocumentsHeaders h ON h.Guid = b.DocumentGuid INNER JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId " +
            "WHERE t.DocumentType = " + documentType + " AND (h.Deleted IS NULL OR h.Deleted = 0) AND DATE(h.CloseDate) BETWEEN @initialDate AND @finalDate ";

        public override ReportQuery GetQuery()
        {
            return new ReportQuery { Sql = Sql, DataTableName = GetType().Name };
        }
    }

    /// <summary>The ten customers who bought most in the period.</summary>
    public class TopCustomersReport : WidgetTotalsReportBase
    {
        protected virtual int DocumentType => 0;

        protected override string Sql =>
            "SELECT h.EntityKeyId AS KeyId, MAX(h.EntityDescription) AS Description, COUNT(*) AS Quantity, SUM(h.Total) AS Total FROM DocumentsHeaders h " +
            "INNER JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId WHERE t.DocumentType = " + DocumentType + " AND t.InvoiceType <> 'NC' AND (h.Deleted IS NULL OR h.Deleted = 0) " +
            "AND DATE(h.CloseDate) BETWEEN @initialDate AND @finalDate GROUP BY h.EntityKeyId ORDER BY Total DESC LIMIT 10;";
    }

    /// <summary>The ten suppliers most was bought from in the period.</summary>
    public class TopSuppliersReport : TopCustomersReport
    {
        protected override int DocumentType => 1;
    }

    /// <summary>The ten items sold least in the period (of those sold).</summary>
    public class ItemsLeastSoldReport : WidgetTotalsReportBase
    {
        protected override string Sql =>
            "SELECT b.ItemKeyId AS KeyId, MAX(b.ItemDescription) AS Description, SUM(b.Quantity) AS Quantity, SUM(b.Total) AS Total " + Lines(0) +
            "GROUP BY b.ItemKeyId ORDER BY Quantity, Total LIMIT 10;";
    }

    /// <summary>The ten item groups sold least in the period.</summary>
    public class ItemsGroupsLeastSoldReport : WidgetTotalsReportBase
    {
        protected override string Sql =>
            "SELECT b.ItemGroupId AS KeyId, MAX(g.Description) AS Description, SUM(b.Quantity) AS Quantity, SUM(b.Total) AS Total " +
            Lines(0).Replace("WHERE", "LEFT JOIN ItemsGroups g ON g.Id = b.ItemGroupId WHERE") + "GROUP BY b.ItemGroupId ORDER BY Quantity, Total LIMIT 10;";
    }

    /// <summary>The period's sales by item (PLU).</summary>
    public class TotalPLUReport : WidgetTotalsReportBase
    {
        protected override string Sql =>
            "SELECT b.ItemKeyId AS KeyId, MAX(b.ItemDescription) AS Description, SUM(b.Quantity) AS Quantity, SUM(b.Total) AS Total " + Lines(0) +
            "GROUP BY b.ItemKeyId ORDER BY Total DESC;";
    }

    /// <summary>The period's sales by item group.</summary>
    public class TotalByGroupReport : WidgetTotalsReportBase
    {
        protected override string Sql =>
            "SELECT b.ItemGroupId AS KeyId, MAX(g.Description) AS Description, SUM(b.Quantity) AS Quantity, SUM(b.Total) AS Total " +
            Lines(0).Replace("WHERE", "LEFT JOIN ItemsGroups g ON g.Id = b.ItemGroupId WHERE") + "GROUP BY b.ItemGroupId ORDER BY Total DESC;";
    }

    /// <summary>Each customer's sales of the period, what was returned of them (credit notes) and that as a percentage.</summary>
    public class CustomerReturnRateReport : PeriodReportBase<CustomerReturnRateData>
    {
        public override string Name => GetType().GetClassDisplayName(false);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT r.*, 100 * r.Returns / r.Sales AS Rate FROM (SELECT h.EntityKeyId, MAX(h.EntityDescription) AS EntityDescription, " +
                      "SUM(CASE WHEN t.InvoiceType = 'NC' THEN 0 ELSE h.Total END) AS Sales, SUM(CASE WHEN t.InvoiceType = 'NC' THEN h.Total ELSE 0 END) AS Returns " +
                      "FROM DocumentsHeaders h INNER JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId WHERE t.DocumentType = 0 AND (h.Deleted IS NULL OR h.Deleted = 0) " +
                      "AND DATE(h.CloseDate) BETWEEN @initialDate AND @finalDate GROUP BY h.EntityKeyId) r WHERE r.Sales > 0 ORDER BY Rate DESC;",
                DataTableName = GetType().Name
            };
        }
    }

    public class CustomerReturnRateData
    {
        public string EntityKeyId { get; set; }

        public string EntityDescription { get; set; }

        [AmountCellTemplate(false)]
        public decimal Sales { get; set; }

        [AmountCellTemplate(false)]
        public decimal Returns { get; set; }

        public decimal Rate { get; set; }
    }

    /// <summary>The balance of each business account.</summary>
    public class BusinessAccountTotalsReport : WidgetTotalsReportBase
    {
        protected virtual string Condition => "1 = 1";

        protected override string Sql =>
            "SELECT a.Id AS KeyId, a.Description, COUNT(l.Id) AS Quantity, a.Balance AS Total FROM BusinessAccounts a LEFT JOIN BusinessAccountLedger l ON l.BusinessAccountId = a.Id " +
            "AND DATE(l.CreationDate) BETWEEN @initialDate AND @finalDate WHERE " + Condition + " GROUP BY a.Id, a.Description, a.Balance ORDER BY a.Id;";
    }

    /// <summary>The balance of each cashier account (the accounts under cashier control).</summary>
    public class TotalsCashierAccountsReport : BusinessAccountTotalsReport
    {
        protected override string Condition => "a.CashierControl = 1";
    }

    /// <summary>The period's business account movements to be paid after it (cheques and the like waiting to be deposited).</summary>
    public class BusinessAccountLedgerToDepositReport : RalnoRa.GC.Reports.Reports.ManualCashierReport
    {
        public override string Name => GetType().GetClassDisplayName(false);

        protected override string Condition => "DATE(l.PaymentDate) > @finalDate";
    }

    /// <summary>The period's income of the card terminals (documents of a card), by terminal.</summary>
    public class TerminalsOnlineIncomeReport : WidgetTotalsReportBase
    {
        public TerminalsOnlineIncomeReport()
        {
            InitialDate.Value = DateTime.Today;
        }

        protected override string Sql =>
            "SELECT h.Terminal AS KeyId, MAX(h.Terminal) AS Description, COUNT(*) AS Quantity, SUM(h.Total) AS Total FROM DocumentsHeaders h " +
            "INNER JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId WHERE t.CashierFlow = 1 AND h.SaleZoneAreaObjectId > 0 " +
            "AND DATE(h.CreationDate) BETWEEN @initialDate AND @finalDate GROUP BY h.Terminal ORDER BY h.Terminal;";
    }

    /// <summary>The period's income of the cards by bar (the zone area of the card).</summary>
    public class BarsOnlineIncomeReport : TerminalsOnlineIncomeReport
    {
        protected override string Sql =>
            "SELECT xc.SaleZoneAreaId AS KeyId, MAX(a.Description) AS Description, COUNT(*) AS Quantity, SUM(h.Total) AS Total FROM DocumentsHeaders h " +
            "INNER JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId INNER JOIN XConfigSaleZonesAreaObjects xc ON xc.Id = h.SaleZoneAreaObjectId " +
            "LEFT JOIN XConfigSaleZonesAreas a ON a.Id = xc.SaleZoneAreaId WHERE t.CashierFlow = 1 AND DATE(h.CreationDate) BETWEEN @initialDate AND @finalDate " +
            "GROUP BY xc.SaleZoneAreaId ORDER BY xc.SaleZoneAreaId;";
    }

    /// <summary>The cards in use of each card series and the period's income of their documents.</summary>
    public class SeriesOnlineIncomeReport : TerminalsOnlineIncomeReport
    {
        protected override string Sql =>
            "SELECT sd.Id AS KeyId, MAX(sd.Name) AS Description, COUNT(DISTINCT xc.Id) AS Quantity, COALESCE(SUM(h.Total), 0) AS Total FROM XConfigSaleZonesAreaObjects xc " +
            "INNER JOIN SeriesDiscount sd ON xc.Id >= sd.StartSerie AND xc.Id <= sd.EndSerie LEFT JOIN (SELECT h.SaleZoneAreaObjectId, h.Total FROM DocumentsHeaders h " +
            "INNER JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId WHERE t.CashierFlow = 1 AND DATE(h.CreationDate) BETWEEN @initialDate AND @finalDate) h " +
            "ON h.SaleZoneAreaObjectId = xc.Id WHERE xc.Status IN (1, 2, 3, 4) GROUP BY sd.Id ORDER BY sd.Id;";
    }

    /// <summary>How many cards are in each status, with their totals.</summary>
    public class CardOnlineStatusReport : TerminalsOnlineIncomeReport
    {
        protected override string Sql =>
            "SELECT xc.Status AS KeyId, MAX(xc.Status) AS Description, COUNT(*) AS Quantity, COALESCE(SUM(xc.Total), 0) AS Total FROM XConfigSaleZonesAreaObjects xc " +
            "GROUP BY xc.Status ORDER BY xc.Status;";
    }
}

namespace RalnoRa.GC.Reports
{
    /// <summary>The interventions of the period not concluded yet (the S.A.T. widget).</summary>
    public class InterventionWidgetReport : PeriodReportBase<InterventionWidgetData>
    {
        public override string Name => GetType().GetClassDisplayName(false);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT i.ServiceOrderNumber, i.OpeningTime, i.Description, u.Name AS Technician, i.EntityKeyId, i.Status FROM Intervention i LEFT JOIN Users u ON u.Id = i.UserId " +
                      "WHERE (i.Deleted IS NULL OR i.Deleted = 0) AND (i.Concluded IS NULL OR i.Concluded = 0) AND DATE(i.OpeningTime) BETWEEN @initialDate AND @finalDate ORDER BY i.OpeningTime;",
                DataTableName = GetType().Name
            };
        }
    }

    public class InterventionWidgetData
    {
        public int ServiceOrderNumber { get; set; }

        [DateCellTemplate(true)]
        public DateTime OpeningTime { get; set; }

        public string Description { get; set; }

        public string Technician { get; set; }

        public string EntityKeyId { get; set; }

        public string Status { get; set; }
    }

    /// <summary>How many interventions of the period are in each status.</summary>
    public class InterventionByStatusReport : WidgetTotalsReportBase
    {
        protected override string Sql =>
            "SELECT i.Status AS KeyId, MAX(i.Status) AS Description, COUNT(*) AS Quantity, 0 AS Total FROM Intervention i WHERE (i.Deleted IS NULL OR i.Deleted = 0) " +
            "AND DATE(i.OpeningTime) BETWEEN @initialDate AND @finalDate GROUP BY i.Status ORDER BY i.Status;";
    }

    /// <summary>The service orders of the period, with their state (the S.A.T. widget).</summary>
    public class ServiceOrderWidgetReport : WidgetTotalsReportBase
    {
        protected override string Sql =>
            "SELECT CONCAT(s.Serie, '/', s.Number) AS KeyId, CONCAT(s.EntityDescription, ' - ', COALESCE(st.Description, s.Status)) AS Description, 1 AS Quantity, 0 AS Total " +
            "FROM ServiceOrder s LEFT JOIN ServiceOrderStates st ON st.KeyId = s.Status WHERE DATE(s.CreationDate) BETWEEN @initialDate AND @finalDate ORDER BY s.CreationDate;";
    }
}

namespace RalnoRa.GC.Reports.ChartReports
{
    /// <summary>The period's business account movements by heading, the ten largest (credits taken off).</summary>
    public class BusinessAccountTopLedgersByHeadingChartReport : ChartReport
    {
        public override string Name => GetType().GetClassDisplayName(false);

        public override SeriesType SeriesType => SeriesType.Pie;

        protected virtual string Group => "AccountHeadings g ON g.Id = l.AccountHeadingId";

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT COALESCE(MAX(g.Description), '') AS Argument, SUM(CASE WHEN l.BalanceType = " + (int)BalanceTypes.credit + " THEN -l.Amount ELSE l.Amount END) AS Value " +
                      "FROM BusinessAccountLedger l LEFT JOIN " + Group + " WHERE DATE(l.CreationDate) BETWEEN @initialDate AND @finalDate GROUP BY g.Id ORDER BY Value DESC LIMIT 10;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>The period's business account movements by category, the ten largest.</summary>
    public class BusinessAccountTopLedgersByCategoryChartReport : BusinessAccountTopLedgersByHeadingChartReport
    {
        protected override string Group => "AccountCategories g ON g.Id = l.AccountCategoryId";
    }

    /// <summary>The sales and the purchases of each month of the period.</summary>
    public class TotalSalesAndPurchasesByMonthChartReport : ChartReport
    {
        public override string Name => GetType().GetClassDisplayName(false);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT CONCAT(DATE_FORMAT(h.CloseDate, '%Y-%m'), CASE WHEN t.DocumentType = 0 THEN ' +' ELSE ' -' END) AS Argument, SUM(h.Total) AS Value " +
                      "FROM DocumentsHeaders h INNER JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId WHERE t.DocumentType IN (0, 1) AND (h.Deleted IS NULL OR h.Deleted = 0) " +
                      "AND DATE(h.CloseDate) BETWEEN @initialDate AND @finalDate GROUP BY Argument ORDER BY Argument;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>A widget's chart of its table report's totals by line (TReport gives the lines).</summary>
    public abstract class WidgetTotalsChartReport<TReport> : ChartReport where TReport : WidgetTotalsReportBase, new()
    {
        public override string Name => GetType().GetClassDisplayName(false);

        public override SeriesType SeriesType => SeriesType.Pie;

        protected WidgetTotalsChartReport()
        {
            InitialDate.Value = DateTime.Today;
        }

        public override ReportQuery GetQuery()
        {
            ReportQuery query = new TReport().GetQuery();
            query.Sql = "SELECT COALESCE(w.Description, w.KeyId) AS Argument, w.Total AS Value FROM (" + query.Sql.TrimEnd(';') + ") w;";
            return query;
        }
    }

    public class SeriesOnlineIncomeChartReport : WidgetTotalsChartReport<SeriesOnlineIncomeReport>
    {
    }

    public class CardOnlineStatusChartReport : WidgetTotalsChartReport<CardOnlineStatusReport>
    {
    }

    public class BarsOnlineIncomeChartReport : WidgetTotalsChartReport<BarsOnlineIncomeReport>
    {
        public override SeriesType SeriesType => SeriesType.SideBySideBar;
    }
}
