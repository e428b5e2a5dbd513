using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Framework.Charts;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>The documents of a kind closed in a period, one a row, in the order they were closed.</summary>
    [ReportDataType(typeof(IssuedDocumentData))]
    public abstract class IssuedDocumentsReportBase : DocumentReportBase<IssuedDocumentData>
    {
        protected IssuedDocumentsReportBase(EDocumentType documentType) : base(documentType)
        {
        }

        protected override string Source => HeadersView;

        protected override string BoundKeyColumn => "EntityKeyId";

        protected virtual string Joins => string.Empty;

        protected virtual string Condition => null;

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT v.CloseDate, v.DocTypeKeyId, v.DocTypeDescription, v.SerieId, v.Number, v.EntityKeyId, v.EntityDescription, " +
                      "v.TotalNetAmount, v.TotalTaxAmount, v.Total, v.PaidAmount" + FromDocuments(Joins, Condition) + " ORDER BY v.CloseDate, v.DocumentId;",
                DataTableName = GetType().Name
            };
        }
    }

    [ClassTranslation(30044)]
    public class IssuedSalesReport : IssuedDocumentsReportBase
    {
        public IssuedSalesReport() : this(EDocumentType.Sales)
        {
        }

        public IssuedSalesReport(EDocumentType documentType) : base(documentType)
        {
        }

        public override string Name => Language.Translate(30044);
    }

    public class IssuedPurchasesReport : IssuedSalesReport
    {
        public IssuedPurchasesReport() : base(EDocumentType.Purchase)
        {
        }
    }

    public class IssuedStocksReport : IssuedSalesReport
    {
        public IssuedStocksReport() : base(EDocumentType.Stock)
        {
        }
    }

    /// <summary>The sales documents of public entities (the customer's holding tax type Public).</summary>
    public class PublicEntitiesIssuedSalesReport : IssuedSalesReport
    {
        protected override string Joins => " INNER JOIN Entities e ON e.KeyId = v.EntityKeyId";

        protected override string Condition => "e.HoldingTaxType = " + (int)HoldingTaxTypes.Public;
    }

    /// <summary>The sales documents of the series kept for electronic invoices (series source 5).</summary>
    [ClassTranslation(40150)]
    public class ElectronicInvoiceReport : IssuedDocumentsReportBase
    {
        public ElectronicInvoiceReport() : base(EDocumentType.Sales)
        {
        }

        public override string Name => Language.Translate(40150);

        protected override string Joins => " INNER JOIN XConfigDocumentsSeries s ON s.Id = v.SerieId";

        protected override string Condition => "s.SourceBilling = " + RalnoRa.Business.EInvoicingManager.ElectronicInvoicingSeriesSource;
    }

    /// <summary>The transport documents (stock documents) not yet communicated to the tax authority (no AT code).</summary>
    [ClassTranslation(32705)]
    public class ATPendingReport : IssuedDocumentsReportBase
    {
        public ATPendingReport() : base(EDocumentType.Stock)
        {
        }

        public override string Name => Language.Translate(32705);

        protected override string Condition => "(v.ATDocCodeID IS NULL OR v.ATDocCodeID = '')";
    }

    /// <summary>The documents not fully paid (paid amount below the total), with what was paid.</summary>
    [ClassTranslation(37262)]
    public class ListingPendingReport : IssuedDocumentsReportBase
    {
        public ListingPendingReport() : base(EDocumentType.Sales)
        {
        }

        public override string Name => Language.Translate(37262);

        protected override string Condition => "v.CashierFlow <> 0 AND v.PaidAmount < v.Total";
    }

    /// <summary>The documents of the XDfree documents (free-text documents of the XDfree tables' entities): the sales of the XDfree01 entities.</summary>
    [ClassTranslation(38005)]
    public class XDFreeIssuedSalesReport : IssuedDocumentsReportBase
    {
        public XDFreeIssuedSalesReport() : base(EDocumentType.Sales)
        {
        }

        public override string Name => Language.Translate(38005);

        protected override string Joins => " INNER JOIN XDFree01 x ON x.KeyId = v.EntityKeyId";
    }

    /// <summary>The lines of the documents of a kind closed in a period (an item's, opened from its screen).</summary>
    [ClassTranslation(30045)]
    [ReportDataType(typeof(DocumentDetailData))]
    public class DetailSalesReport : DocumentReportBase<DocumentDetailData>
    {
        public DetailSalesReport() : this(EDocumentType.Sales)
        {
        }

        public DetailSalesReport(EDocumentType documentType) : base(documentType)
        {
        }

        public override string Name => Language.Translate(30045);

        protected override string BoundKeyColumn => "ItemKeyId";

        protected virtual string Joins => string.Empty;

        protected virtual string OrderBy => "v.CloseDate, v.DocumentGuid, v.DocumentLineId";

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT v.CloseDate, v.DocTypeKeyId, v.SerieId, v.Number, v.EntityKeyId, v.EntityName, v.ItemKeyId, v.ItemDescription, v.Quantity, " +
                      "v.RetailPrice, v.TotalNetAmount, v.TotalTaxAmount, v.Total" + FromDocuments(Joins) + " ORDER BY " + OrderBy + ";",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>The lines as the tree shows them: by entity, then document.</summary>
    public class DetailSalesTreeReport : DetailSalesReport
    {
        public DetailSalesTreeReport()
        {
        }

        public DetailSalesTreeReport(EDocumentType documentType) : base(documentType)
        {
        }

        protected override string OrderBy => "v.EntityKeyId, v.CloseDate, v.DocumentGuid, v.DocumentLineId";
    }

    [ClassTranslation(38006)]
    public class XDFreeDetailSalesReport : DetailSalesReport
    {
        public override string Name => Language.Translate(38006);

        protected override string Joins => " INNER JOIN XDFree01 x ON x.KeyId = v.EntityKeyId";
    }

    /// <summary>The documents of every kind closed in the period.</summary>
    public class IssuedDocumentsReport : IssuedSalesReport
    {
        public IssuedDocumentsReport() : base(EDocumentType.NotDefined)
        {
        }
    }

    #region Totals

    /// <summary>The totals of each day of the period, as a chart (the ribbon's report and the dashboard's "TotalSalesPerDay" widget).</summary>
    [ClassTranslation(30046)]
    public class TotalSalesPerDayReport : ChartReports.DocumentsChartReport
    {
        private readonly EDocumentType _documentType;

        public TotalSalesPerDayReport() : this(EDocumentType.Sales)
        {
        }

        public TotalSalesPerDayReport(EDocumentType documentType)
        {
            _documentType = documentType;
        }

        public override string Name => Language.Translate(30046);

        public override SeriesType SeriesType => SeriesType.Area;

        protected override int DocumentType => (int)_documentType;

        protected override string Argument => "DATE(v.CloseDate)";
    }

    public class TotalPurchasesPerDayReport : TotalSalesPerDayReport
    {
        public TotalPurchasesPerDayReport() : base(EDocumentType.Purchase)
        {
        }
    }

    /// <summary>The totals of each month of the period.</summary>
    [ClassTranslation(46242)]
    [ReportDataType(typeof(DocumentTotalByMonthData))]
    public class TotalSalesPerMonthReport : DocumentTotalsReportBase<DocumentTotalByMonthData>
    {
        public TotalSalesPerMonthReport() : this(EDocumentType.Sales)
        {
        }

        public TotalSalesPerMonthReport(EDocumentType documentType) : base(documentType)
        {
        }

        public override string Name => Language.Translate(46242);

        protected override string KeyColumn => "''";
    }

    public class TotalPurchasesPerMonthReport : TotalSalesPerMonthReport
    {
        public TotalPurchasesPerMonthReport() : base(EDocumentType.Purchase)
        {
        }
    }

    /// <summary>The totals of each entity (customer or supplier).</summary>
    [ReportDataType(typeof(DocumentTotalData))]
    public class TotalSalesByEntityReport : DocumentTotalsReportBase<DocumentTotalData>
    {
        public TotalSalesByEntityReport() : this(EDocumentType.Sales)
        {
        }

        public TotalSalesByEntityReport(EDocumentType documentType) : base(documentType)
        {
        }

        public override string Name => Language.Translate(30059);

        protected override string KeyColumn => "v.EntityKeyId";

        protected override string DescriptionColumn => "v.EntityName";
    }

    public class TotalPurchasesByEntityReport : TotalSalesByEntityReport
    {
        public TotalPurchasesByEntityReport() : base(EDocumentType.Purchase)
        {
        }
    }

    [ClassTranslation(30059)]
    public class CustomerSalesReport : TotalSalesByEntityReport
    {
    }

    /// <summary>The totals of each family (item group).</summary>
    [ClassTranslation(46240)]
    [ReportDataType(typeof(DocumentTotalData))]
    public class TotalSalesByGroupReport : DocumentTotalsReportBase<DocumentTotalData>
    {
        public TotalSalesByGroupReport() : this(EDocumentType.Sales)
        {
        }

        public TotalSalesByGroupReport(EDocumentType documentType) : base(documentType)
        {
        }

        public override string Name => Language.Translate(46240);

        protected override string KeyColumn => "v.ItemGroupId";

        protected override string DescriptionColumn => "g.Description";

        protected override string Joins => " LEFT JOIN ItemsGroups g ON g.Id = v.ItemGroupId";
    }

    public class TotalPurchasesByGroupReport : TotalSalesByGroupReport
    {
        public TotalPurchasesByGroupReport() : base(EDocumentType.Purchase)
        {
        }
    }

    /// <summary>The totals of each item (PLU).</summary>
    [ReportDataType(typeof(DocumentTotalData))]
    public class TotalSalesPLUReport : DocumentTotalsReportBase<DocumentTotalData>
    {
        public TotalSalesPLUReport() : this(EDocumentType.Sales)
        {
        }

        public TotalSalesPLUReport(EDocumentType documentType) : base(documentType)
        {
        }

        public override string Name => Language.Translate(10312);

        protected override string BoundKeyColumn => "ItemKeyId";

        protected override string KeyColumn => "v.ItemKeyId";

        protected override string DescriptionColumn => "v.ItemDescription";
    }

    public class TotalPurchasesPLUReport : TotalSalesPLUReport
    {
        public TotalPurchasesPLUReport() : base(EDocumentType.Purchase)
        {
        }
    }

    /// <summary>The totals of each user who made the documents.</summary>
    [ClassTranslation(46244)]
    [ReportDataType(typeof(DocumentTotalData))]
    public class TotalBySalesmanReport : DocumentTotalsReportBase<DocumentTotalData>
    {
        public override string Name => Language.Translate(46244);

        protected override string KeyColumn => "v.CreationUserId";

        protected override string DescriptionColumn => "u.Name";

        protected override string Joins => " LEFT JOIN Users u ON u.Id = v.CreationUserId";
    }

    /// <summary>The totals of each salesman of the customers (the customer's SalesMan).</summary>
    [ClassTranslation(32718)]
    [ReportDataType(typeof(DocumentTotalData))]
    public class SalesBySalesmanReport : DocumentTotalsReportBase<DocumentTotalData>
    {
        public override string Name => Language.Translate(32718);

        protected override string KeyColumn => "v.EntitySalesMan";

        protected override string DescriptionColumn => "u.Name";

        protected override string Joins => " LEFT JOIN Users u ON u.Id = v.EntitySalesMan";
    }

    /// <summary>The totals of each sales zone of the customers.</summary>
    [ClassTranslation(46246)]
    [ReportDataType(typeof(DocumentTotalData))]
    public class SalesBySalesZoneReport : DocumentTotalsReportBase<DocumentTotalData>
    {
        public override string Name => Language.Translate(46246);

        protected override string KeyColumn => "v.EntitySalesZoneId";

        protected override string DescriptionColumn => "z.Description";

        protected override string Joins => " LEFT JOIN SalesZone z ON z.Id = v.EntitySalesZoneId";
    }

    [ClassTranslation(30049)]
    [ReportDataType(typeof(DocumentTotalData))]
    public class TotalByTerminalReport : DocumentTotalsReportBase<DocumentTotalData>
    {
        public override string Name => Language.Translate(30049);

        protected override string KeyColumn => "v.Terminal";

        protected override string DescriptionColumn => "t.Description";

        protected override string Joins => " LEFT JOIN XConfigTerminals t ON t.Id = v.Terminal";
    }

    [ClassTranslation(46245)]
    [ReportDataType(typeof(DocumentTotalData))]
    public class TotalByPostalCode : DocumentTotalsReportBase<DocumentTotalData>
    {
        public override string Name => Language.Translate(46245);

        protected override string KeyColumn => "v.EntityPostalCode";

        protected override string DescriptionColumn => "v.EntityCity";
    }

    /// <summary>The totals of each table (sales zone object) the documents were made on.</summary>
    [ClassTranslation(46247)]
    [ReportDataType(typeof(DocumentTotalData))]
    public class TotalTableReport : DocumentTotalsReportBase<DocumentTotalData>
    {
        public override string Name => Language.Translate(46247);

        protected override string KeyColumn => "v.SaleZoneId";

        protected override string DescriptionColumn => "o.Description";

        protected override string Joins => " LEFT JOIN XConfigSaleZonesAreaObjects o ON o.Id = v.SaleZoneId";
    }

    /// <summary>The totals of each hour of the day.</summary>
    [ClassTranslation(35309)]
    [ReportDataType(typeof(DocumentTotalByHourData))]
    public class TotalPerHourReport : DocumentTotalsReportBase<DocumentTotalByHourData>
    {
        public TotalPerHourReport()
        {
        }

        public TotalPerHourReport(EDocumentType documentType) : base(documentType)
        {
        }

        public override string Name => Language.Translate(35309);

        protected override string KeyColumn => "''";
    }

    [ClassTranslation(37400)]
    public class HoursSalesReport : TotalPerHourReport
    {
        public HoursSalesReport()
        {
        }

        public HoursSalesReport(EDocumentType documentType) : base(documentType)
        {
        }

        public override string Name => Language.Translate(37400);
    }

    /// <summary>The totals of each item sold by each user.</summary>
    [ClassTranslation(35304)]
    [ReportDataType(typeof(DocumentTotalData))]
    public class TotalSalesPluBySalesmanReport : DocumentTotalsReportBase<DocumentTotalData>
    {
        public override string Name => Language.Translate(35304);

        protected override string KeyColumn => "CONCAT(v.CreationUserId, ' ', v.ItemKeyId)";

        protected override string DescriptionColumn => "CONCAT(u.Name, ' - ', v.ItemDescription)";

        protected override string Joins => " LEFT JOIN Users u ON u.Id = v.CreationUserId";
    }

    /// <summary>The totals of each item bought by each customer.</summary>
    [ClassTranslation(46243)]
    [ReportDataType(typeof(DocumentTotalData))]
    public class TotalByItemAndCustomerReport : DocumentTotalsReportBase<DocumentTotalData>
    {
        public TotalByItemAndCustomerReport()
        {
        }

        protected TotalByItemAndCustomerReport(EDocumentType documentType) : base(documentType)
        {
        }

        public override string Name => Language.Translate(46243);

        protected override string KeyColumn => "CONCAT(v.ItemKeyId, ' ', v.EntityKeyId)";

        protected override string DescriptionColumn => "CONCAT(v.ItemDescription, ' - ', v.EntityName)";
    }

    [ClassTranslation(46250)]
    public class TotalByItemAndSupplierReport : TotalByItemAndCustomerReport
    {
        public TotalByItemAndSupplierReport() : base(EDocumentType.Purchase)
        {
        }

        public override string Name => Language.Translate(46250);
    }

    /// <summary>The quantities of each item each customer bought.</summary>
    [ClassTranslation(32704)]
    public class UnitSalesByCustomerReport : TotalByItemAndCustomerReport
    {
        public override string Name => Language.Translate(32704);
    }

    [ClassTranslation(46241)]
    [ReportDataType(typeof(DocumentTotalByYearData))]
    public class TotalByItemGroupPerYearReport : DocumentTotalsReportBase<DocumentTotalByYearData>
    {
        public override string Name => Language.Translate(46241);

        protected override string KeyColumn => "v.ItemGroupId";

        protected override string DescriptionColumn => "g.Description";

        protected override string Joins => " LEFT JOIN ItemsGroups g ON g.Id = v.ItemGroupId";
    }

    [ClassTranslation(32716)]
    [ReportDataType(typeof(DocumentTotalByMonthData))]
    public class CustomerSalesByMonthReport : DocumentTotalsReportBase<DocumentTotalByMonthData>
    {
        public override string Name => Language.Translate(32716);

        protected override string BoundKeyColumn => "EntityKeyId";

        protected override string KeyColumn => "v.EntityKeyId";

        protected override string DescriptionColumn => "v.EntityName";
    }

    [ClassTranslation(32717)]
    [ReportDataType(typeof(DocumentTotalByMonthData))]
    public class ItemGroupSalesByMonthReport : DocumentTotalsReportBase<DocumentTotalByMonthData>
    {
        public override string Name => Language.Translate(32717);

        protected override string KeyColumn => "v.ItemGroupId";

        protected override string DescriptionColumn => "g.Description";

        protected override string Joins => " LEFT JOIN ItemsGroups g ON g.Id = v.ItemGroupId";
    }

    /// <summary>The holding taxes withheld on each customer's documents.</summary>
    [ClassTranslation(30060)]
    [ReportDataType(typeof(DocumentTotalData))]
    public class TotalCustomerHoldingTaxesReport : DocumentTotalsReportBase<DocumentTotalData>
    {
        public override string Name => Language.Translate(30060);

        protected override string KeyColumn => "v.EntityKeyId";

        protected override string DescriptionColumn => "v.EntityName";

        protected override string Sums => "SUM(v.Quantity) AS Quantity, SUM(v.TotalNetAmount) AS TotalNetAmount, SUM(v.TotalHoldingTaxes) AS TotalTaxAmount, SUM(v.Total) AS Total";

        protected override string Condition => "v.TotalHoldingTaxes <> 0";
    }

    /// <summary>The commission of each user on the lines he sold (the line's commission percentage of its net amount).</summary>
    [ClassTranslation(31847)]
    [ReportDataType(typeof(DocumentTotalData))]
    public class TotalUsersCommissionReport : DocumentTotalsReportBase<DocumentTotalData>
    {
        public override string Name => Language.Translate(31847);

        protected override string KeyColumn => "v.CreationUserId";

        protected override string DescriptionColumn => "u.Name";

        protected override string Joins => " LEFT JOIN Users u ON u.Id = v.CreationUserId";

        protected override string Sums => "SUM(v.Quantity) AS Quantity, SUM(v.TotalNetAmount) AS TotalNetAmount, SUM(v.CommissionNetAmount) AS TotalTaxAmount, SUM(v.CommissionAmount) AS Total";
    }

    /// <summary>The commission of each line, by user and item.</summary>
    [ClassTranslation(31834)]
    public class DetailedCommissionReport : TotalUsersCommissionReport
    {
        public override string Name => Language.Translate(31834);

        protected override string KeyColumn => "CONCAT(v.CreationUserId, ' ', v.ItemKeyId)";

        protected override string DescriptionColumn => "CONCAT(u.Name, ' - ', v.ItemDescription)";

        protected override string Condition => "v.Commission <> 0";
    }

    /// <summary>The totals of each day (the POS's day totals report).</summary>
    [ClassTranslation(43295)]
    [ReportDataType(typeof(DocumentTotalByDayData))]
    public class TotalPerDayReport : DocumentTotalsReportBase<DocumentTotalByDayData>
    {
        public TotalPerDayReport() : base(EDocumentType.Sales)
        {
        }

        public override string Name => Language.Translate(43295);

        protected override string KeyColumn => "''";
    }

    /// <summary>The items given as offers in the period (lines marked IsOffer).</summary>
    [ClassTranslation(33221)]
    [ReportDataType(typeof(DocumentTotalData))]
    public class TotalOfferReport : DocumentTotalsReportBase<DocumentTotalData>
    {
        public override string Name => Language.Translate(33221);

        protected override string KeyColumn => "v.ItemKeyId";

        protected override string DescriptionColumn => "v.ItemDescription";

        protected override string Condition => "v.IsOffer = 1";
    }

    /// <summary>Each customer's current account balance at a date.</summary>
    [ClassTranslation(33212)]
    public class CustomerBalanceReport : RalnoRa.GC.Reports.CustomerAccountGlobalReport
    {
        public override string Name => Language.Translate(33212);
    }

    /// <summary>Each customer's debit, credit and balance in the period (the customers' summary).</summary>
    [ClassTranslation(33213)]
    public class CustomerTotalSummaryReport : CustomerBalanceSheetReport
    {
        public override string Name => Language.Translate(33213);
    }

    #endregion

    #region Accountancy

    /// <summary>The sales' net, tax and total amounts of each day (the accountancy map by day).</summary>
    [ClassTranslation(32701)]
    [ReportDataType(typeof(DocumentTotalByDayData))]
    public class AccountancyByDayReport : DocumentTotalsReportBase<DocumentTotalByDayData>
    {
        public override string Name => Language.Translate(32701);

        protected override string KeyColumn => "v.DocTypeKeyId";

        protected override string DescriptionColumn => "v.DocTypeDescription";
    }

    /// <summary>The amounts of each document type and series.</summary>
    [ClassTranslation(32703)]
    [ReportDataType(typeof(DocumentTotalData))]
    public class AccountancyByDocumentSerieReport : DocumentTotalsReportBase<DocumentTotalData>
    {
        public override string Name => Language.Translate(32703);

        protected override string KeyColumn => "CONCAT(v.DocTypeKeyId, ' ', v.SerieId)";

        protected override string DescriptionColumn => "CONCAT(v.DocTypeDescription, ' - ', s.Description)";

        protected override string Joins => " LEFT JOIN XConfigDocumentsSeries s ON s.Id = v.SerieId";
    }

    [ClassTranslation(32702)]
    public class AccountancyByItemGroupReport : TotalSalesByGroupReport
    {
        public override string Name => Language.Translate(32702);
    }

    /// <summary>The amounts of each tax rate (the global accountancy map).</summary>
    [ClassTranslation(32700)]
    [ReportDataType(typeof(DocumentTotalData))]
    public class GlobalAccountancyReport : DocumentTotalsReportBase<DocumentTotalData>
    {
        public override string Name => Language.Translate(32700);

        protected override string KeyColumn => "v.TaxValue";

        protected override string DescriptionColumn => "t.Description";

        protected override string Joins => " LEFT JOIN XConfigTaxes t ON t.Id = v.TaxId";
    }

    #endregion

    #region ABC curves

    /// <summary>A key's total with its share of the whole and the running share, largest first, and its class (A to 80%, B to 95%, C).</summary>
    public class AbcCurveData : DocumentTotalData
    {
        public decimal Percentage { get; set; }

        public decimal AccumulatedPercentage { get; set; }

        public string Class { get; set; }
    }

    /// <summary>The ABC curve: the keys by total, largest first, classed by their running share of the whole.</summary>
    [ReportDataType(typeof(AbcCurveData))]
    public abstract class AbcCurveReportBase : DocumentTotalsReportBase<AbcCurveData>
    {
        protected AbcCurveReportBase(EDocumentType documentType) : base(documentType)
        {
        }

        public override IList GetValuesFromDataTable(System.Data.DataTable data)
        {
            List<AbcCurveData> values = base.GetValuesFromDataTable(data).Cast<AbcCurveData>().OrderByDescending(x => x.Total).ToList();
            decimal whole = values.Sum(x => x.Total);
            decimal running = 0;
            foreach (AbcCurveData value in values)
            {
                running += value.Total;
                value.Percentage = whole == 0 ? 0 : Math.Round(value.Total * 100 / whole, 2);
                value.AccumulatedPercentage = whole == 0 ? 0 : Math.Round(running * 100 / whole, 2);
                value.Class = value.AccumulatedPercentage <= 80 ? "A" : value.AccumulatedPercentage <= 95 ? "B" : "C";
            }
            return values;
        }
    }

    [ClassTranslation(35332)]
    public class AbcCurveCustomerReport : AbcCurveReportBase
    {
        public AbcCurveCustomerReport() : this(EDocumentType.Sales)
        {
        }

        protected AbcCurveCustomerReport(EDocumentType documentType) : base(documentType)
        {
        }

        public override string Name => Language.Translate(35332);

        protected override string KeyColumn => "v.EntityKeyId";

        protected override string DescriptionColumn => "v.EntityName";
    }

    [ClassTranslation(46300)]
    public class AbcCurveSupplierReport : AbcCurveCustomerReport
    {
        public AbcCurveSupplierReport() : base(EDocumentType.Purchase)
        {
        }

        public override string Name => Language.Translate(46300);
    }

    [ClassTranslation(38898)]
    public class AbcCurveItemReport : AbcCurveReportBase
    {
        public AbcCurveItemReport() : base(EDocumentType.Sales)
        {
        }

        public override string Name => Language.Translate(38898);

        protected override string KeyColumn => "v.ItemKeyId";

        protected override string DescriptionColumn => "v.ItemDescription";
    }

    #endregion

    #region Profit

    /// <summary>An item's sales, their cost (the lines' average cost price) and the profit.</summary>
    public class ProfitData : DocumentTotalData
    {
        [AmountCellTemplate]
        public decimal Cost { get; set; }

        [AmountCellTemplate]
        public decimal Profit { get; set; }

        public decimal Margin { get; set; }
    }

    /// <summary>The profit of each item sold in the period: net sales less the quantity at its average cost price.</summary>
    [ClassTranslation(30053)]
    [ReportDataType(typeof(ProfitData))]
    public class ProfitReport : DocumentTotalsReportBase<ProfitData>
    {
        public override string Name => Language.Translate(30053);

        protected override string BoundKeyColumn => "ItemKeyId";

        protected override string KeyColumn => "v.ItemKeyId";

        protected override string DescriptionColumn => "v.ItemDescription";

        protected override string Joins => " INNER JOIN DocumentsBodys b ON b.Id = v.DocumentLineId AND b.DocumentGuid = v.DocumentGuid";

        protected override string Sums => base.Sums + ", SUM(v.Quantity * b.AverageCostPrice) AS Cost";

        public override IList GetValuesFromDataTable(System.Data.DataTable data)
        {
            IList values = base.GetValuesFromDataTable(data);
            foreach (ProfitData value in values)
            {
                value.Profit = value.TotalNetAmount - value.Cost;
                value.Margin = value.TotalNetAmount == 0 ? 0 : Math.Round(value.Profit * 100 / value.TotalNetAmount, 2);
            }
            return values;
        }
    }

    #endregion
}
