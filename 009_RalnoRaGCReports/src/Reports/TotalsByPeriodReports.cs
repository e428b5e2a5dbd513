using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports.Reports
{
    /// <summary>The totals of each entity (customer or supplier) by month.</summary>
    [ClassTranslation(39389)]
    [ReportDataType(typeof(DocumentTotalByMonthData))]
    public class TotalMonthlyByEntitySalesReport : DocumentTotalsReportBase<DocumentTotalByMonthData>
    {
        public TotalMonthlyByEntitySalesReport() : this(EDocumentType.Sales)
        {
        }

        protected TotalMonthlyByEntitySalesReport(EDocumentType documentType) : base(documentType)
        {
        }

        public override string Name => Language.Translate(DocumentType == EDocumentType.Purchase ? 46212 : 39389);

        protected override string BoundKeyColumn => "EntityKeyId";

        protected override string KeyColumn => "v.EntityKeyId";

        protected override string DescriptionColumn => "v.EntityName";
    }

    public class TotalMonthlyByEntityPurchasesReport : TotalMonthlyByEntitySalesReport
    {
        public TotalMonthlyByEntityPurchasesReport() : base(EDocumentType.Purchase)
        {
        }
    }

    [ClassTranslation(46315)]
    public class TotalCustomerPerMonthReport : TotalMonthlyByEntitySalesReport
    {
        public override string Name => Language.Translate(46315);
    }

    [ClassTranslation(46317)]
    public class TotalSupplierPerMonthReport : TotalMonthlyByEntitySalesReport
    {
        public TotalSupplierPerMonthReport() : base(EDocumentType.Purchase)
        {
        }

        public override string Name => Language.Translate(46317);
    }

    /// <summary>The totals of each family by month.</summary>
    [ClassTranslation(39394)]
    [ReportDataType(typeof(DocumentTotalByMonthData))]
    public class TotalMonthlyByFamilySalesReport : DocumentTotalsReportBase<DocumentTotalByMonthData>
    {
        public TotalMonthlyByFamilySalesReport() : this(EDocumentType.Sales)
        {
        }

        protected TotalMonthlyByFamilySalesReport(EDocumentType documentType) : base(documentType)
        {
        }

        public override string Name => Language.Translate(DocumentType == EDocumentType.Purchase ? 46220 : 39394);

        protected override string KeyColumn => "v.ItemGroupId";

        protected override string DescriptionColumn => "g.Description";

        protected override string Joins => " LEFT JOIN ItemsGroups g ON g.Id = v.ItemGroupId";
    }

    public class TotalMonthlyByFamilyPurchaseReport : TotalMonthlyByFamilySalesReport
    {
        public TotalMonthlyByFamilyPurchaseReport() : base(EDocumentType.Purchase)
        {
        }
    }

    /// <summary>The totals of each item by month.</summary>
    [ClassTranslation(39400)]
    [ReportDataType(typeof(DocumentTotalByMonthData))]
    public class TotalMonthlyByItemSalesReport : DocumentTotalsReportBase<DocumentTotalByMonthData>
    {
        public TotalMonthlyByItemSalesReport() : this(EDocumentType.Sales)
        {
        }

        protected TotalMonthlyByItemSalesReport(EDocumentType documentType) : base(documentType)
        {
        }

        public override string Name => Language.Translate(DocumentType == EDocumentType.Purchase ? 46211 : 39400);

        protected override string BoundKeyColumn => "ItemKeyId";

        protected override string KeyColumn => "v.ItemKeyId";

        protected override string DescriptionColumn => "v.ItemDescription";
    }

    public class TotalMonthlyByItemPurchaseReport : TotalMonthlyByItemSalesReport
    {
        public TotalMonthlyByItemPurchaseReport() : base(EDocumentType.Purchase)
        {
        }
    }

    [ClassTranslation(46269)]
    public class TotalSalesItemsPerMonthReport : TotalMonthlyByItemSalesReport
    {
        public override string Name => Language.Translate(46269);
    }

    [ClassTranslation(46269)]
    public class TotalPurchasesItemsPerMonthReport : TotalMonthlyByItemSalesReport
    {
        public TotalPurchasesItemsPerMonthReport() : base(EDocumentType.Purchase)
        {
        }

        public override string Name => Language.Translate(46269);
    }

    /// <summary>The totals of each month of each year.</summary>
    [ClassTranslation(46311)]
    [ReportDataType(typeof(DocumentTotalByMonthData))]
    public class TotalSalesPerYearMonthReport : DocumentTotalsReportBase<DocumentTotalByMonthData>
    {
        public TotalSalesPerYearMonthReport() : this(EDocumentType.Sales)
        {
        }

        protected TotalSalesPerYearMonthReport(EDocumentType documentType) : base(documentType)
        {
        }

        public override string Name => Language.Translate(46311);

        protected override string KeyColumn => "''";
    }

    public class TotalPurchasesPerYearMonthReport : TotalSalesPerYearMonthReport
    {
        public TotalPurchasesPerYearMonthReport() : base(EDocumentType.Purchase)
        {
        }
    }

    /// <summary>The sales of each day of the period, to compare the days of the years.</summary>
    [ClassTranslation(39388)]
    [ReportDataType(typeof(DocumentTotalByDayData))]
    public class TotalPerDayByYear : DocumentTotalsReportBase<DocumentTotalByDayData>
    {
        public override string Name => Language.Translate(39388);

        protected override string KeyColumn => "v.Year";
    }

    /// <summary>The totals of each entity by year.</summary>
    [ClassTranslation(39405)]
    [ReportDataType(typeof(DocumentTotalByYearData))]
    public class TotalYearlyByEntitySalesReport : DocumentTotalsReportBase<DocumentTotalByYearData>
    {
        public TotalYearlyByEntitySalesReport() : this(EDocumentType.Sales)
        {
        }

        protected TotalYearlyByEntitySalesReport(EDocumentType documentType) : base(documentType)
        {
        }

        public override string Name => Language.Translate(DocumentType == EDocumentType.Purchase ? 46256 : 39405);

        protected override string BoundKeyColumn => "EntityKeyId";

        protected override string KeyColumn => "v.EntityKeyId";

        protected override string DescriptionColumn => "v.EntityName";
    }

    public class TotalYearlyByEntityPurchaseReport : TotalYearlyByEntitySalesReport
    {
        public TotalYearlyByEntityPurchaseReport() : base(EDocumentType.Purchase)
        {
        }
    }

    /// <summary>The totals of each family by year.</summary>
    [ClassTranslation(39395)]
    [ReportDataType(typeof(DocumentTotalByYearData))]
    public class TotalYearlyByFamilySalesReport : DocumentTotalsReportBase<DocumentTotalByYearData>
    {
        public TotalYearlyByFamilySalesReport() : this(EDocumentType.Sales)
        {
        }

        protected TotalYearlyByFamilySalesReport(EDocumentType documentType) : base(documentType)
        {
        }

        public override string Name => Language.Translate(DocumentType == EDocumentType.Purchase ? 46221 : 39395);

        protected override string KeyColumn => "v.ItemGroupId";

        protected override string DescriptionColumn => "g.Description";

        protected override string Joins => " LEFT JOIN ItemsGroups g ON g.Id = v.ItemGroupId";
    }

    public class TotalYearlyByFamilyPurchaseReport : TotalYearlyByFamilySalesReport
    {
        public TotalYearlyByFamilyPurchaseReport() : base(EDocumentType.Purchase)
        {
        }
    }

    /// <summary>The totals of each item by year.</summary>
    [ClassTranslation(39401)]
    [ReportDataType(typeof(DocumentTotalByYearData))]
    public class TotalYearlyByItemSalesReport : DocumentTotalsReportBase<DocumentTotalByYearData>
    {
        public TotalYearlyByItemSalesReport() : this(EDocumentType.Sales)
        {
        }

        protected TotalYearlyByItemSalesReport(EDocumentType documentType) : base(documentType)
        {
        }

        public override string Name => Language.Translate(DocumentType == EDocumentType.Purchase ? 46214 : 39401);

        protected override string BoundKeyColumn => "ItemKeyId";

        protected override string KeyColumn => "v.ItemKeyId";

        protected override string DescriptionColumn => "v.ItemDescription";
    }

    public class TotalYearlyByItemPurchaseReport : TotalYearlyByItemSalesReport
    {
        public TotalYearlyByItemPurchaseReport() : base(EDocumentType.Purchase)
        {
        }
    }

    /// <summary>The items sold on each table (sales zone object).</summary>
    [ClassTranslation(46249)]
    [ReportDataType(typeof(DocumentTotalData))]
    public class TotalItemsPerTableReport : DocumentTotalsReportBase<DocumentTotalData>
    {
        public override string Name => Language.Translate(46249);

        protected override string KeyColumn => "CONCAT(v.SaleZoneId, ' ', v.ItemKeyId)";

        protected override string DescriptionColumn => "CONCAT(o.Description, ' - ', v.ItemDescription)";

        protected override string Joins => " LEFT JOIN XConfigSaleZonesAreaObjects o ON o.Id = v.SaleZoneId";
    }

    /// <summary>The summary map of the customers' (sales) or the suppliers' (purchases) totals.</summary>
    [ReportDataType(typeof(DocumentTotalData))]
    public class SummaryMapReport : DocumentTotalsReportBase<DocumentTotalData>
    {
        public SummaryMapReport() : this(EntityBaseType.Customer)
        {
        }

        public SummaryMapReport(EntityBaseType entityType) : base(entityType == EntityBaseType.Supplier ? EDocumentType.Purchase : EDocumentType.Sales)
        {
        }

        public override string Name => Language.Translate(DocumentType == EDocumentType.Purchase ? 38057 : 38056);

        protected override string BoundKeyColumn => "EntityKeyId";

        protected override string KeyColumn => "v.EntityKeyId";

        protected override string DescriptionColumn => "v.EntityName";
    }

    /// <summary>An item's purchases and sales in the period side by side.</summary>
    public class PurchasesAndSalesData
    {
        public string ItemKeyId { get; set; }

        public string ItemDescription { get; set; }

        [QuantityCellTemplate]
        public decimal PurchasedQuantity { get; set; }

        [AmountCellTemplate]
        public decimal PurchasesTotal { get; set; }

        [QuantityCellTemplate]
        public decimal SoldQuantity { get; set; }

        [AmountCellTemplate]
        public decimal SalesTotal { get; set; }
    }

    /// <summary>Each item's purchases and sales in the period.</summary>
    [ClassTranslation(46460)]
    [ReportDataType(typeof(PurchasesAndSalesData))]
    public class TotalPurchasesAndSalesReport : DocumentReportBase<PurchasesAndSalesData>
    {
        public TotalPurchasesAndSalesReport() : base(EDocumentType.NotDefined)
        {
        }

        public override string Name => Language.Translate(46460);

        protected override string BoundKeyColumn => "ItemKeyId";

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT v.ItemKeyId, MAX(v.ItemDescription) AS ItemDescription, " +
                      "SUM(CASE WHEN v.DocTypeDocumentType = 1 THEN v.Quantity ELSE 0 END) AS PurchasedQuantity, SUM(CASE WHEN v.DocTypeDocumentType = 1 THEN v.Total ELSE 0 END) AS PurchasesTotal, " +
                      "SUM(CASE WHEN v.DocTypeDocumentType = 0 THEN v.Quantity ELSE 0 END) AS SoldQuantity, SUM(CASE WHEN v.DocTypeDocumentType = 0 THEN v.Total ELSE 0 END) AS SalesTotal" +
                      FromDocuments(condition: "v.DocTypeDocumentType IN (0, 1)") + " GROUP BY v.ItemKeyId ORDER BY v.ItemKeyId;",
                DataTableName = GetType().Name
            };
        }
    }
}
