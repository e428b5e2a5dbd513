using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports
{
    #region Pending conversions

    /// <summary>
    /// The documents of a kind that move neither cash nor the current account (quotes, orders, delivery notes: the
    /// documents that are converted into others) and are not fully converted yet.
    /// </summary>
    [ClassTranslation(38340)]
    [ReportDataType(typeof(IssuedDocumentData))]
    public class SalesPendingConversionsReport : PeriodReportBase<IssuedDocumentData>
    {
        public SalesPendingConversionsReport() : this(EDocumentType.Sales)
        {
        }

        protected SalesPendingConversionsReport(EDocumentType documentType)
        {
            DocumentType = documentType;
        }

        public EDocumentType DocumentType { get; }

        public override string Name => Language.Translate(38340);

        protected string FromPendingDocuments => " FROM DocumentsHeaders h INNER JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId" +
            " WHERE t.DocumentType = " + (int)DocumentType + " AND t.CashierFlow = 0 AND t.CheckingAccountFlow = 0 AND h.FullyConverted = 0" +
            " AND (h.Deleted IS NULL OR h.Deleted = 0) AND DATE(h.CloseDate) BETWEEN @initialDate AND @finalDate";

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT h.CloseDate, t.KeyId AS DocTypeKeyId, t.Description AS DocTypeDescription, h.SerieId, h.Number, h.EntityKeyId, h.EntityDescription, " +
                      "h.TotalNetAmount, h.TotalTaxAmount, h.Total, h.PaidAmount" + FromPendingDocuments + " ORDER BY h.CloseDate, h.Id;",
                DataTableName = GetType().Name
            };
        }
    }

    public class PurchasePendingConversionsReport : SalesPendingConversionsReport
    {
        public PurchasePendingConversionsReport() : base(EDocumentType.Purchase)
        {
        }
    }

    /// <summary>A line still to convert: its quantity, what was converted (DocumentsReferences) and what is pending.</summary>
    public class PendingConversionDetailData : DocumentDetailData
    {
        [QuantityCellTemplate]
        public decimal ConvertedQuantity { get; set; }

        [QuantityCellTemplate]
        public decimal PendingQuantity { get; set; }
    }

    /// <summary>The lines of the documents to convert whose quantity is not all converted yet.</summary>
    [ClassTranslation(40318)]
    [ReportDataType(typeof(PendingConversionDetailData))]
    public class SaleDetailsPendingConversionReport : PeriodReportBase<PendingConversionDetailData>
    {
        private readonly SalesPendingConversionsReport _documents;

        public SaleDetailsPendingConversionReport() : this(new SalesPendingConversionsReport())
        {
        }

        protected SaleDetailsPendingConversionReport(SalesPendingConversionsReport documents)
        {
            _documents = documents;
        }

        public override string Name => Language.Translate(40318);

        public override ReportQuery GetQuery()
        {
            string from = _documents.GetQuery().Sql;
            from = from.Substring(from.IndexOf(" FROM ", StringComparison.Ordinal));
            from = from.Substring(0, from.LastIndexOf(" ORDER BY ", StringComparison.Ordinal));
            return new ReportQuery
            {
                Sql = "SELECT h.CloseDate, t.KeyId AS DocTypeKeyId, h.SerieId, h.Number, h.EntityKeyId, h.EntityDescription AS EntityName, b.ItemKeyId, b.ItemDescription, " +
                      "b.Quantity, b.RetailPrice, b.TotalNetAmount, b.TotalTaxAmount, b.TotalAmount AS Total, COALESCE(SUM(r.Quantity), 0) AS ConvertedQuantity, " +
                      "b.Quantity - COALESCE(SUM(r.Quantity), 0) AS PendingQuantity" +
                      from.Replace(" WHERE ", " INNER JOIN DocumentsBodys b ON b.DocumentGuid = h.Guid LEFT JOIN DocumentsReferences r ON r.OriginBodyGuid = b.Guid WHERE ") +
                      " GROUP BY b.Id HAVING b.Quantity - COALESCE(SUM(r.Quantity), 0) > 0 ORDER BY h.CloseDate, h.Id, b.Id;",
                DataTableName = GetType().Name
            };
        }
    }

    public class PurchaseDetailsPendingConversionReport : SaleDetailsPendingConversionReport
    {
        public PurchaseDetailsPendingConversionReport() : base(new PurchasePendingConversionsReport())
        {
        }
    }

    #endregion

    /// <summary>The advancement documents (types marked IsAdvancement) of the period and the amount advanced.</summary>
    [ClassTranslation(40868)]
    [ReportDataType(typeof(IssuedDocumentData))]
    public class AdvancementDocumentsReport : PeriodReportBase<IssuedDocumentData>
    {
        public override string Name => Language.Translate(40868);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT h.CloseDate, t.KeyId AS DocTypeKeyId, t.Description AS DocTypeDescription, h.SerieId, h.Number, h.EntityKeyId, h.EntityDescription, " +
                      "h.TotalNetAmount, h.TotalTaxAmount, h.Total, h.AdvancementAmount AS PaidAmount FROM DocumentsHeaders h INNER JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId " +
                      "WHERE t.IsAdvancement = 1 AND (h.Deleted IS NULL OR h.Deleted = 0) AND DATE(h.CloseDate) BETWEEN @initialDate AND @finalDate ORDER BY h.CloseDate, h.Id;",
                DataTableName = GetType().Name
            };
        }
    }

    #region Receipts

    /// <summary>A receipt (ReceiptsHeaders).</summary>
    public class ReceiptData
    {
        [DisplayNameLocalized(13016)]
        [DateCellTemplate(true)]
        public DateTime CreationDate { get; set; }

        [DisplayNameLocalized(5041)]
        public string DocTypeKeyId { get; set; }

        [DisplayNameLocalized(10449)]
        public int SerieId { get; set; }

        [DisplayNameLocalized(20064)]
        public int Number { get; set; }

        [DisplayNameLocalized(4255)]
        public string EntityKeyId { get; set; }

        [DisplayNameLocalized(4256)]
        public string EntityDescription { get; set; }

        [DisplayNameLocalized(10202)]
        [AmountCellTemplate]
        public decimal Total { get; set; }
    }

    /// <summary>The receipts issued in the period, a customer's when opened from its screen.</summary>
    [ClassTranslation(30027)]
    [ReportDataType(typeof(ReceiptData))]
    public class IssuedReceiptsReport : PeriodReportBase<ReceiptData>
    {
        public IssuedReceiptsReport()
        {
        }

        public IssuedReceiptsReport(EDocumentType documentType)
        {
        }

        public override string Name => Language.Translate(30027);

        protected virtual string Joins => string.Empty;

        protected string FromReceipts(string joins) => " FROM ReceiptsHeaders h LEFT JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId" + joins +
            " WHERE (h.Deleted IS NULL OR h.Deleted = 0) AND DATE(h.CreationDate) BETWEEN @initialDate AND @finalDate";

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT h.CreationDate, t.KeyId AS DocTypeKeyId, h.SerieId, h.Number, h.EntityKeyId, h.EntityDescription, h.Total" + FromReceipts(Joins) +
                      " ORDER BY h.CreationDate, h.Id;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>The receipts of the period paid by bank (direct debits: BankReceipt).</summary>
    public class BankReceiptsReport : IssuedReceiptsReport
    {
        public BankReceiptsReport()
        {
        }

        public BankReceiptsReport(EDocumentType documentType)
        {
        }

        protected override string Joins => " INNER JOIN BankReceipt br ON br.Document = h.Guid";
    }

    /// <summary>A document a receipt paid (ReceiptsBodys).</summary>
    public class ReceiptDetailData : ReceiptData
    {
        public string PaidDocumentType { get; set; }

        public int PaidSerieId { get; set; }

        public int PaidNumber { get; set; }

        [AmountCellTemplate]
        public decimal PaidTotal { get; set; }

        [AmountCellTemplate]
        public decimal PaidAmount { get; set; }
    }

    /// <summary>The documents each receipt of the period paid.</summary>
    [ClassTranslation(30027)]
    [ReportDataType(typeof(ReceiptDetailData))]
    public class DetailReceiptsReport : PeriodReportBase<ReceiptDetailData>
    {
        public DetailReceiptsReport()
        {
        }

        public DetailReceiptsReport(EDocumentType documentType)
        {
        }

        public override string Name => Language.Translate(30027);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT h.CreationDate, t.KeyId AS DocTypeKeyId, h.SerieId, h.Number, h.EntityKeyId, h.EntityDescription, h.Total, b.DocumentTypeDescription AS PaidDocumentType, " +
                      "b.SerieId AS PaidSerieId, b.Number AS PaidNumber, b.Total AS PaidTotal, b.NetAmount AS PaidAmount FROM ReceiptsHeaders h INNER JOIN ReceiptsBodys b ON b.IdHeader = h.Id " +
                      "LEFT JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId WHERE (h.Deleted IS NULL OR h.Deleted = 0) AND DATE(h.CreationDate) BETWEEN @initialDate AND @finalDate " +
                      "ORDER BY h.CreationDate, h.Id, b.Id;",
                DataTableName = GetType().Name
            };
        }
    }

    #endregion

    /// <summary>A customer's current account: what its documents owe, what they credit and what its receipts paid.</summary>
    public class CustomerAccountGlobalData
    {
        [DisplayNameLocalized(4255)]
        public string EntityKeyId { get; set; }

        [DisplayNameLocalized(4256)]
        public string EntityName { get; set; }

        [AmountCellTemplate]
        public decimal Debit { get; set; }

        [AmountCellTemplate]
        public decimal Credit { get; set; }

        [AmountCellTemplate]
        public decimal Balance { get; set; }
    }

    /// <summary>
    /// Each customer's current account up to a date: the documents that go to it (debit: checking account flow 1,
    /// credit: 2) and the receipts, and the balance owed.
    /// </summary>
    [ClassTranslation(32234)]
    [ReportDataType(typeof(CustomerAccountGlobalData))]
    public class CustomerAccountGlobalReport : RowsReportBase<CustomerAccountGlobalData>
    {
        public CustomerAccountGlobalReport()
        {
            ParameterGroups.Add(new ReportParameterGroup(Language.Translate(13016))
            {
                Parameters = new List<ReportParameter> { new ReportParameter<Date> { Name = "Date", Caption = Language.Translate(13016), Value = DateTime.Today, ParamHolder = "@date" } }
            });
        }

        public override string Name => Language.Translate(32234);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT a.EntityKeyId, MAX(e.Name) AS EntityName, SUM(a.Debit) AS Debit, SUM(a.Credit) AS Credit, SUM(a.Debit) - SUM(a.Credit) AS Balance FROM (" +
                      "SELECT h.EntityKeyId, CASE h.CheckingAccountFlow WHEN 1 THEN h.Total ELSE 0 END AS Debit, CASE h.CheckingAccountFlow WHEN 2 THEN h.Total ELSE 0 END AS Credit " +
                      "FROM DocumentsHeaders h INNER JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId WHERE t.DocumentType = 0 AND h.CheckingAccountFlow IN (1, 2) " +
                      "AND (h.Deleted IS NULL OR h.Deleted = 0) AND DATE(h.CloseDate) <= @date " +
                      "UNION ALL SELECT r.EntityKeyId, 0, r.Total FROM ReceiptsHeaders r WHERE (r.Deleted IS NULL OR r.Deleted = 0) AND DATE(r.CreationDate) <= @date" +
                      ") a LEFT JOIN Entities e ON e.KeyId = a.EntityKeyId GROUP BY a.EntityKeyId ORDER BY a.EntityKeyId;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>The customers whose documents of the period were canceled: how many and their total.</summary>
    [ClassTranslation(37818)]
    [ReportDataType(typeof(DocumentTotalData))]
    public class CustomersWithCanceledDocuments : PeriodReportBase<DocumentTotalData>
    {
        public override string Name => Language.Translate(37818);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT h.EntityKeyId AS KeyId, MAX(h.EntityDescription) AS Description, COUNT(*) AS Quantity, SUM(h.TotalNetAmount) AS TotalNetAmount, " +
                      "SUM(h.TotalTaxAmount) AS TotalTaxAmount, SUM(h.Total) AS Total FROM DocHeadersCanceled h INNER JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId " +
                      "WHERE t.DocumentType = 0 AND DATE(h.CloseDate) BETWEEN @initialDate AND @finalDate GROUP BY h.EntityKeyId ORDER BY h.EntityKeyId;",
                DataTableName = GetType().Name
            };
        }
    }

    #region Cashier

    /// <summary>A cashier session: its account, who opened and closed it, its balance and what was declared at its close.</summary>
    public class CashierSessionData
    {
        [DateCellTemplate(true)]
        public DateTime StartDate { get; set; }

        [DateCellTemplate(true)]
        public DateTime EndDate { get; set; }

        public string CashierAccount { get; set; }

        public string OpenSalesman { get; set; }

        public string CloseSalesman { get; set; }

        [AmountCellTemplate]
        public decimal Balance { get; set; }

        [AmountCellTemplate]
        public decimal Declared { get; set; }

        [AmountCellTemplate]
        public decimal Difference { get; set; }
    }

    /// <summary>The cashier sessions closed in the period: the balance against what was declared (the closing conference).</summary>
    [ClassTranslation(47040)]
    [ReportDataType(typeof(CashierSessionData))]
    public class CashierClosingConferenceReport : PeriodReportBase<CashierSessionData>
    {
        public override string Name => Language.Translate(47040);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT s.StartDate, s.EndDate, a.Description AS CashierAccount, uo.Name AS OpenSalesman, uc.Name AS CloseSalesman, s.Balance, " +
                      "COALESCE((SELECT SUM(d.Amount) FROM CashierAccountSessionDeclarations d WHERE d.CashierAccountSessionGuid = s.Guid), 0) AS Declared " +
                      "FROM CashierAccountSession s LEFT JOIN BusinessAccounts a ON a.Id = s.CashierAccountId LEFT JOIN Users uo ON uo.Id = s.OpenSalesmanId " +
                      "LEFT JOIN Users uc ON uc.Id = s.CloseSalesmanId WHERE s.EndDate IS NOT NULL AND DATE(s.EndDate) BETWEEN @initialDate AND @finalDate ORDER BY s.EndDate;",
                DataTableName = GetType().Name
            };
        }

        public override System.Collections.IList GetValuesFromDataTable(System.Data.DataTable data)
        {
            System.Collections.IList values = base.GetValuesFromDataTable(data);
            foreach (CashierSessionData value in values)
                value.Difference = value.Declared - value.Balance;
            return values;
        }
    }

    /// <summary>A correction of a cashier declaration.</summary>
    public class CashierDeclarationCorrectionData
    {
        [DateCellTemplate(true)]
        public DateTime CorrectedDate { get; set; }

        public string CashierAccount { get; set; }

        public string CorrectedUser { get; set; }

        public string PaymentType { get; set; }

        [AmountCellTemplate]
        public decimal OriginalAmount { get; set; }

        [AmountCellTemplate]
        public decimal CorrectedAmount { get; set; }

        public string CorrectionReason { get; set; }
    }

    /// <summary>The corrections made to the cashier declarations in the period.</summary>
    [ClassTranslation(46953)]
    [ReportDataType(typeof(CashierDeclarationCorrectionData))]
    public class CashierDeclarationCorrectionReport : PeriodReportBase<CashierDeclarationCorrectionData>
    {
        public override string Name => Language.Translate(46953);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT c.CorrectedDate, a.Description AS CashierAccount, u.Name AS CorrectedUser, p.Description AS PaymentType, c.OriginalAmount, c.CorrectedAmount, " +
                      "c.CorrectionReason FROM CashierDeclarationsCorrection c LEFT JOIN BusinessAccounts a ON a.Id = c.BusinessAccountId LEFT JOIN Users u ON u.Id = c.CorrectedUserId " +
                      "LEFT JOIN XConfigPaymentTypes p ON p.Id = c.PaymentTypeId WHERE DATE(c.CorrectedDate) BETWEEN @initialDate AND @finalDate ORDER BY c.CorrectedDate;",
                DataTableName = GetType().Name
            };
        }
    }

    #endregion

    #region Stock

    /// <summary>An item's stock on consignment, with customers and from suppliers, in a warehouse.</summary>
    public class ConsignmentStockData
    {
        [DisplayNameLocalized(10312)]
        public string ItemKeyId { get; set; }

        [DisplayNameLocalized(70)]
        public string ItemDescription { get; set; }

        public int WarehouseId { get; set; }

        [QuantityCellTemplate]
        public decimal CustomerConsignmentQuantity { get; set; }

        [QuantityCellTemplate]
        public decimal SupplierConsignmentQuantity { get; set; }
    }

    [ClassTranslation(42005)]
    [ReportDataType(typeof(ConsignmentStockData))]
    public class ItemConsignmentStockReport : RowsReportBase<ConsignmentStockData>
    {
        public override string Name => Language.Translate(42005);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT s.ItemKeyId, i.Description AS ItemDescription, s.WarehouseId, s.CustomerConsignmentQuantity, s.SupplierConsignmentQuantity FROM ItemStock s " +
                      "INNER JOIN Items i ON i.KeyId = s.ItemKeyId WHERE s.CustomerConsignmentQuantity <> 0 OR s.SupplierConsignmentQuantity <> 0 ORDER BY s.ItemKeyId, s.WarehouseId;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>A recorded operation on an item (TransactionHistory: transfers, cancellations... by the POS).</summary>
    public class ItemTransactionData
    {
        [DateCellTemplate(true)]
        public DateTime Date { get; set; }

        public string Function { get; set; }

        public string Employee { get; set; }

        [DisplayNameLocalized(10312)]
        public string ItemKeyId { get; set; }

        [QuantityCellTemplate]
        public decimal Quantity { get; set; }

        [AmountCellTemplate]
        public decimal TransactionValue { get; set; }

        public int InitialTable { get; set; }

        public int FinalTable { get; set; }

        public string EntityDescription { get; set; }
    }

    /// <summary>The audit of the operations on items in the period.</summary>
    [ClassTranslation(45681)]
    [ReportDataType(typeof(ItemTransactionData))]
    public class ItemTransactionAuditReport : PeriodReportBase<ItemTransactionData>
    {
        public override string Name => Language.Translate(45681);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT t.Date, t.`Function` AS `Function`, u.Name AS Employee, t.ItemKeyId, t.Quantity, t.TransactionValue, t.InitialTable, t.FinalTable, t.EntityDescription " +
                      "FROM TransactionHistory t LEFT JOIN Users u ON u.Id = t.Employee WHERE DATE(t.Date) BETWEEN @initialDate AND @finalDate ORDER BY t.Date, t.Id;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>What a warehouse (a bunker) holds now: its items' stock and value.</summary>
    [ClassTranslation(45682)]
    public class BunkerContentReport : CurrentStockReport
    {
        private readonly ReportParameter<int> _warehouseId;

        public BunkerContentReport()
        {
            _warehouseId = new ReportParameter<int> { Name = "WarehouseId", Caption = Language.Translate(45682), Value = 1, ParamHolder = "@warehouseId" };
            ParameterGroups.Add(new ReportParameterGroup(Language.Translate(45682)) { Parameters = new List<ReportParameter> { _warehouseId } });
        }

        public override string Name => Language.Translate(45682);

        protected override string Condition => "s.WarehouseId = @warehouseId AND s.AvailableQuantity <> 0";
    }

    /// <summary>A component of a composite item and its cost in it.</summary>
    public class SheetCostPriceData
    {
        [DisplayNameLocalized(10312)]
        public string ItemKeyId { get; set; }

        [DisplayNameLocalized(70)]
        public string ItemDescription { get; set; }

        public string CompositionKeyId { get; set; }

        public string Description { get; set; }

        [QuantityCellTemplate]
        public decimal Quantity { get; set; }

        [AmountCellTemplate]
        public decimal PurchasePrice { get; set; }

        [AmountCellTemplate]
        public decimal Cost { get; set; }
    }

    /// <summary>The cost sheet of the composite items: each component's quantity at its purchase price.</summary>
    [ClassTranslation(46929)]
    [ReportDataType(typeof(SheetCostPriceData))]
    public class SheetCostPriceReport : RowsReportBase<SheetCostPriceData>
    {
        public override string Name => Language.Translate(46929);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT i.KeyId AS ItemKeyId, i.Description AS ItemDescription, c.CompositionKeyId, c.Description, c.Quantity, p.PurchasePrice, c.Quantity * p.PurchasePrice AS Cost " +
                      "FROM Items i INNER JOIN ItemsComposition c ON c.ItemKeyId = i.KeyId INNER JOIN Items p ON p.KeyId = c.CompositionKeyId ORDER BY i.KeyId, c.CompositionKeyId;",
                DataTableName = GetType().Name
            };
        }
    }

    #endregion

    #region After-sales service

    /// <summary>The equipments of the after-sales service with their type, brand, model and owner.</summary>
    [ClassTranslation(38764)]
    [ReportDataType(typeof(EquipmentData))]
    public class EquipmentsReport : RowsReportBase<EquipmentData>
    {
        public override string Name => Language.Translate(38764);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT q.Id, q.Description, t.Description AS Type, b.Description AS Brand, m.Description AS Model, q.SerialNumber, q.EntityKeyId, e.Name AS EntityDescription, " +
                      "q.AcquisitionDate, q.WarrantyEnd FROM Equipments q LEFT JOIN EquipmentTypes t ON t.KeyId = q.TypeKeyId LEFT JOIN EquipmentBrands b ON b.KeyId = q.BrandKeyId " +
                      "LEFT JOIN EquipmentModels m ON m.KeyId = q.ModelKeyId LEFT JOIN Entities e ON e.KeyId = q.EntityKeyId ORDER BY q.Id;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>The customers' service contracts in force in the period, with their hours.</summary>
    [ClassTranslation(38759)]
    [ReportDataType(typeof(EntityContractData))]
    public class EntityContractsReport : PeriodReportBase<EntityContractData>
    {
        public override string Name => Language.Translate(38759);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT c.entityKeyId AS ContractEntityKeyId, e.Name AS ContractEntityName, g.description AS ContractGroup, t.description AS ContractType, " +
                      "c.contractValue AS ContractValue, c.startdate AS StartDate, c.enddate AS EndDate, c.TotalHours, c.UsedHours, c.AvailableHours, c.Canceled " +
                      "FROM EntityContract c LEFT JOIN Entities e ON e.KeyId = c.entityKeyId LEFT JOIN EntityContractGroup g ON g.id = c.contractGroupId " +
                      "LEFT JOIN EntityContractType t ON t.id = c.contractTypeId WHERE DATE(c.startdate) <= @finalDate AND DATE(c.enddate) >= @initialDate ORDER BY c.entityKeyId, c.startdate;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>An intervention of a service order.</summary>
    public class InterventionData
    {
        public int ServiceOrderSerie { get; set; }

        public int ServiceOrderNumber { get; set; }

        [DateCellTemplate(true)]
        public DateTime OpeningTime { get; set; }

        [DateCellTemplate(true)]
        public DateTime ClosureTime { get; set; }

        public string Type { get; set; }

        public string Description { get; set; }

        public string Technician { get; set; }

        [DisplayNameLocalized(4255)]
        public string EntityKeyId { get; set; }

        public string Status { get; set; }

        public bool Concluded { get; set; }
    }

    /// <summary>The interventions opened in the period.</summary>
    [ClassTranslation(38763)]
    [ReportDataType(typeof(InterventionData))]
    public class InterventionReport : PeriodReportBase<InterventionData>
    {
        public override string Name => Language.Translate(38763);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT i.ServiceOrderSerie, i.ServiceOrderNumber, i.OpeningTime, i.ClosureTime, t.Description AS Type, i.Description, u.Name AS Technician, i.EntityKeyId, " +
                      "s.Status, i.Concluded FROM Intervention i LEFT JOIN InterventionType t ON t.Description = i.Type LEFT JOIN Users u ON u.Id = i.UserId " +
                      "LEFT JOIN InterventionStatus s ON s.Status = i.Status WHERE (i.Deleted IS NULL OR i.Deleted = 0) AND DATE(i.OpeningTime) BETWEEN @initialDate AND @finalDate " +
                      "ORDER BY i.OpeningTime;",
                DataTableName = GetType().Name
            };
        }
    }

    #endregion
}
