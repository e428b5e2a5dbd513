using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports.Reports
{
    #region Batches, issues and serial numbers

    /// <summary>A batch's (or an issue's) stock in a warehouse.</summary>
    public class StockMapData
    {
        [DisplayNameLocalized(10312)]
        public string ItemKeyId { get; set; }

        [DisplayNameLocalized(70)]
        public string ItemDescription { get; set; }

        public string KeyId { get; set; }

        [DateCellTemplate(false)]
        public DateTime ExpirationDate { get; set; }

        public int WarehouseId { get; set; }

        [QuantityCellTemplate]
        public decimal Quantity { get; set; }
    }

    /// <summary>The stock of each batch in each warehouse now (ItemBatchStock).</summary>
    [ClassTranslation(42006)]
    [ReportDataType(typeof(StockMapData))]
    public class BatchStockMapReport : RowsReportBase<StockMapData>
    {
        public override string Name => Language.Translate(42006);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT b.ItemKeyId, i.Description AS ItemDescription, b.KeyId, b.ExpirationDate, s.WarehouseId, s.AvailableQuantity AS Quantity FROM ItemBatchStock s " +
                      "INNER JOIN ItemBatch b ON b.Guid = s.Guid LEFT JOIN Items i ON i.KeyId = b.ItemKeyId WHERE s.AvailableQuantity <> 0 ORDER BY b.ItemKeyId, b.ExpirationDate, s.WarehouseId;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>The stock of each batch in each warehouse at a date, from the batches' movements (ItemBatchStockOrders).</summary>
    [ClassTranslation(42007)]
    [ReportDataType(typeof(StockMapData))]
    public class BatchStockMapReportNew : RowsReportBase<StockMapData>
    {
        public BatchStockMapReportNew()
        {
            ParameterGroups.Add(new ReportParameterGroup(Language.Translate(13016))
            {
                Parameters = new List<ReportParameter> { new ReportParameter<Date> { Name = "Date", Caption = Language.Translate(13016), Value = DateTime.Today, ParamHolder = "@date" } }
            });
        }

        public override string Name => Language.Translate(42007);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT b.ItemKeyId, MAX(i.Description) AS ItemDescription, b.KeyId, MAX(b.ExpirationDate) AS ExpirationDate, o.WarehouseId, " +
                      "SUM(CASE o.StockFlow WHEN 1 THEN o.Quantity WHEN 2 THEN -o.Quantity ELSE 0 END) AS Quantity FROM ItemBatchStockOrders o " +
                      "INNER JOIN ItemBatch b ON b.Guid = o.BatchGuid LEFT JOIN Items i ON i.KeyId = b.ItemKeyId WHERE DATE(o.TaxPointDate) <= @date " +
                      "GROUP BY b.ItemKeyId, b.KeyId, o.WarehouseId ORDER BY b.ItemKeyId, b.KeyId, o.WarehouseId;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>The stock of each issue (a periodical's number) of the items in each warehouse at a date, from its movements.</summary>
    [ClassTranslation(46622)]
    [ReportDataType(typeof(StockMapData))]
    public class ItemIssueStockMapReportNew : RowsReportBase<StockMapData>
    {
        public ItemIssueStockMapReportNew()
        {
            ParameterGroups.Add(new ReportParameterGroup(Language.Translate(13016))
            {
                Parameters = new List<ReportParameter> { new ReportParameter<Date> { Name = "Date", Caption = Language.Translate(13016), Value = DateTime.Today, ParamHolder = "@date" } }
            });
        }

        public override string Name => Language.Translate(46622);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT s.ItemKeyId, MAX(i.Description) AS ItemDescription, s.IssueId AS KeyId, o.WarehouseId, " +
                      "SUM(CASE o.StockFlow WHEN 1 THEN o.Quantity WHEN 2 THEN -o.Quantity ELSE 0 END) AS Quantity FROM ItemIssueStockOrders o " +
                      "INNER JOIN ItemIssue s ON s.Guid = o.ItemIssueGuid LEFT JOIN Items i ON i.KeyId = s.ItemKeyId WHERE DATE(o.TaxPointDate) <= @date " +
                      "GROUP BY s.ItemKeyId, s.IssueId, o.WarehouseId ORDER BY s.ItemKeyId, s.IssueId, o.WarehouseId;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>A document that moved an issue of an item.</summary>
    public class IssueMovementData : ItemMovementData
    {
        public string IssueId { get; set; }
    }

    /// <summary>The documents each issue of the items went through in the period.</summary>
    [ClassTranslation(46621)]
    [ReportDataType(typeof(IssueMovementData))]
    public class ItemIssueTraceabilityReport : ItemPeriodReportBase<IssueMovementData>
    {
        public override string Name => Language.Translate(46621);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT h.CloseDate AS Date, s.ItemKeyId, i.Description AS ItemDescription, s.IssueId, t.KeyId AS DocTypeKeyId, h.SerieId, h.Number, h.EntityDescription, d.Quantity " +
                      "FROM ItemIssueDetail d INNER JOIN ItemIssue s ON s.Guid = d.ItemIssueGuid INNER JOIN DocumentsHeaders h ON h.Guid = d.DocumentGuid " +
                      "LEFT JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId LEFT JOIN Items i ON i.KeyId = s.ItemKeyId " +
                      "WHERE DATE(h.CloseDate) BETWEEN @initialDate AND @finalDate AND " + ItemIs("s.ItemKeyId") + " ORDER BY s.ItemKeyId, s.IssueId, h.CloseDate;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>The serial numbers in stock of each item.</summary>
    [ClassTranslation(42008)]
    public class ItemSerialNumberMapReport : ItemSerialNumberReport
    {
        public override string Name => Language.Translate(42008);

        protected override string Condition => "s.Count <> 0";
    }

    #endregion

    #region Item lists

    /// <summary>An item and a value of it (an attribute, a related item, a description, a tax).</summary>
    public class ItemValueData
    {
        [DisplayNameLocalized(10312)]
        public string ItemKeyId { get; set; }

        [DisplayNameLocalized(70)]
        public string ItemDescription { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        [QuantityCellTemplate]
        public decimal Quantity { get; set; }
    }

    /// <summary>An item list of one query, no parameters.</summary>
    [ReportDataType(typeof(ItemValueData))]
    public abstract class ItemListReportBase : RowsReportBase<ItemValueData>
    {
        protected abstract string Sql { get; }

        public override ReportQuery GetQuery()
        {
            return new ReportQuery { Sql = Sql, DataTableName = GetType().Name };
        }
    }

    /// <summary>The items' attributes and their values.</summary>
    [ClassTranslation(46371)]
    public class AttributeListingReport : ItemListReportBase
    {
        public override string Name => Language.Translate(46371);

        protected override string Sql => "SELECT m.ItemKeyId, i.Description AS ItemDescription, a.Name, v.Value FROM ItemAttributeMapping m INNER JOIN Items i ON i.KeyId = m.ItemKeyId " +
                                         "INNER JOIN ItemAttribute a ON a.Id = m.AttributeId LEFT JOIN ItemAttributeValue v ON v.Id = m.AttributeValueId ORDER BY m.ItemKeyId, a.Name, m.ValueOrder;";
    }

    /// <summary>The items' related items (complements) and their quantities.</summary>
    [ClassTranslation(42016)]
    public class ItemsRelatedsReport : ItemListReportBase
    {
        public override string Name => Language.Translate(42016);

        protected override string Sql => "SELECT c.ItemKeyId, i.Description AS ItemDescription, c.ComplementKeyId AS Name, r.Description AS Value, c.quantity AS Quantity " +
                                         "FROM ItemsComplements c INNER JOIN Items i ON i.KeyId = c.ItemKeyId LEFT JOIN Items r ON r.KeyId = c.ComplementKeyId ORDER BY c.ItemKeyId, c.ComplementKeyId;";
    }

    /// <summary>The items' extra descriptions (in each language).</summary>
    [ClassTranslation(40690)]
    public class ExtraDescriptionReport : ItemListReportBase
    {
        public override string Name => Language.Translate(40690);

        protected override string Sql => "SELECT d.KeyId AS ItemKeyId, i.Description AS ItemDescription, CONCAT(d.IsoCode, ' ', d.Title) AS Name, d.Description AS Value " +
                                         "FROM ItemDescription d INNER JOIN Items i ON i.KeyId = d.KeyId ORDER BY d.KeyId, d.IsoCode;";
    }

    /// <summary>The items whose tax code is scheduled to change (ItemTempTaxCodes): the tax they have and the new one.</summary>
    [ClassTranslation(46263)]
    public class ItemsWithChangedTaxReport : ItemListReportBase
    {
        public override string Name => Language.Translate(46263);

        protected override string Sql => "SELECT c.ItemKeyId, i.Description AS ItemDescription, i.Tax1 AS Name, c.NewTaxCode AS Value FROM ItemTempTaxCodes c " +
                                         "INNER JOIN Items i ON i.KeyId = c.ItemKeyId ORDER BY c.ItemKeyId;";
    }

    /// <summary>The covenants (agreements) and the customers that have them.</summary>
    [ClassTranslation(38343)]
    public class CovenantsAgreementReport : ItemListReportBase
    {
        public override string Name => Language.Translate(38343);

        protected override string Sql => "SELECT a.EntityKeyId AS ItemKeyId, e.Name AS ItemDescription, c.Name, c.Description AS Value FROM CustomerCovenantAgreements a " +
                                         "INNER JOIN CovenantsAgreement c ON c.Id = a.CovenantId LEFT JOIN Entities e ON e.KeyId = a.EntityKeyId WHERE a.Inactive = 0 " +
                                         "ORDER BY c.Name, a.EntityKeyId;";
    }

    #endregion

    #region Accounts and receipts

    /// <summary>A movement of a business account (its ledger) and its amount; in the scheduler, from its date to its payment.</summary>
    [SchedulerReportMapping(nameof(Comments), nameof(CreationDate), nameof(PaymentDate), nameof(Account))]
    public class LedgerMovementData
    {
        [DateCellTemplate(true)]
        public DateTime CreationDate { get; set; }

        [DateCellTemplate(true)]
        public DateTime PaymentDate { get; set; }

        public string Account { get; set; }

        public string Heading { get; set; }

        public string EntityKeyId { get; set; }

        public string Comments { get; set; }

        [AmountCellTemplate]
        public decimal Amount { get; set; }
    }

    /// <summary>The manual cashier movements of the period (manual ledger entries), signed by their balance type.</summary>
    [ClassTranslation(42012)]
    [ReportDataType(typeof(LedgerMovementData))]
    public class ManualCashierReport : PeriodReportBase<LedgerMovementData>
    {
        public override string Name => Language.Translate(42012);

        protected virtual string Condition => "l.IsManual = 1";

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT l.CreationDate, l.PaymentDate, a.Description AS Account, g.Description AS Heading, l.EntityKeyId, l.Comments, " +
                      "CASE WHEN l.BalanceType = " + (int)BalanceTypes.credit + " THEN -l.Amount ELSE l.Amount END AS Amount FROM BusinessAccountLedger l LEFT JOIN BusinessAccounts a ON a.Id = l.BusinessAccountId " +
                      "LEFT JOIN AccountHeadings g ON g.Id = l.AccountHeadingId WHERE " + Condition + " AND DATE(l.CreationDate) BETWEEN @initialDate AND @finalDate ORDER BY l.CreationDate, l.Id;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>A Multibanco payment reference.</summary>
    public class MBReferenceData
    {
        [DateCellTemplate(true)]
        public DateTime CreateDate { get; set; }

        public string Entity { get; set; }

        public string Reference { get; set; }

        [AmountCellTemplate]
        public decimal Amount { get; set; }

        [DateCellTemplate(false)]
        public DateTime ExpirationDate { get; set; }

        [DateCellTemplate(true)]
        public DateTime PaymentDate { get; set; }

        /// <summary>What the receipts wizard makes for a paid reference: a receipt of the documents
        /// behind it, or an invoice-receipt from its one document.</summary>
        public enum MbDocumentGenerationType
        {
            None = 0,
            RE_Receipt = 1,
            FacRE_Ticket = 2
        }

        public MbDocumentGenerationType DocumentGenerationType { get; set; }

        /// <summary>What the reference was made for (a document or a receipt).</summary>
        public MBDocReferenceRelationType ReferenceType { get; set; }

        /// <summary>The customer that paid.</summary>
        public string EntityKeyId { get; set; }

        public string EntityName { get; set; }

        /// <summary>The stored reference; its ReceiptGuid links it to the document that settled it.</summary>
        public MBReference MBReference { get; set; }

        /// <summary>The documents the reference pays.</summary>
        public List<ReferencedDocument> Documents { get; set; } = new List<ReferencedDocument>();

        /// <summary>The receipt or invoice-receipt made for the reference (null until made and saved).</summary>
        public Document Receipt { get; set; }

        /// <summary>A document a reference pays, and what it still owes.</summary>
        public class ReferencedDocument
        {
            public Guid Guid { get; set; }

            public string DocumentIdentifier { get; set; }

            [AmountCellTemplate]
            public decimal DueValue { get; set; }
        }
    }

    /// <summary>The Multibanco references made in the period and when they were paid.</summary>
    [ClassTranslation(42197)]
    [ReportDataType(typeof(MBReferenceData))]
    public class MBReferencesReport : PeriodReportBase<MBReferenceData>
    {
        public override string Name => Language.Translate(42197);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT CreateDate, Entity, Reference, Amount, ExpirationDate, PaymentDate FROM MBReferences WHERE DATE(CreateDate) BETWEEN @initialDate AND @finalDate ORDER BY CreateDate;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>The receipts of each entity in the period (ReceiptsDocumentsView).</summary>
    [ClassTranslation(45840)]
    [ReportDataType(typeof(DocumentTotalData))]
    public class ReceiptsbyEntityReport : PeriodReportBase<DocumentTotalData>
    {
        public override string Name => Language.Translate(45840);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT r.EntityKeyId AS KeyId, MAX(e.Name) AS Description, COUNT(*) AS Quantity, SUM(r.TotalNetAmount) AS TotalNetAmount, SUM(r.TotalTaxAmount) AS TotalTaxAmount, " +
                      "SUM(r.Total) AS Total FROM ReceiptsDocumentsView r LEFT JOIN Entities e ON e.KeyId = r.EntityKeyId WHERE r.Date BETWEEN @initialDate AND @finalDate " +
                      "GROUP BY r.EntityKeyId ORDER BY r.EntityKeyId;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>The receipts of each entity and salesman by month, for the pivot grid.</summary>
    public class ReceiptPivotData : DocumentTotalByMonthData
    {
        public int SalesmanId { get; set; }
    }

    [ClassTranslation(45841)]
    [ReportDataType(typeof(ReceiptPivotData))]
    public class ReceptorPivotReport : PeriodReportBase<ReceiptPivotData>
    {
        public override string Name => Language.Translate(45841);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT r.EntityKeyId AS KeyId, MAX(e.Name) AS Description, r.SalesmanId, r.Year, r.Month, COUNT(*) AS Quantity, SUM(r.TotalNetAmount) AS TotalNetAmount, " +
                      "SUM(r.TotalTaxAmount) AS TotalTaxAmount, SUM(r.Total) AS Total FROM ReceiptsDocumentsView r LEFT JOIN Entities e ON e.KeyId = r.EntityKeyId " +
                      "WHERE r.Date BETWEEN @initialDate AND @finalDate GROUP BY r.EntityKeyId, r.SalesmanId, r.Year, r.Month ORDER BY r.Year, r.Month, r.EntityKeyId;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>The sales of each customer card (the customer's card number).</summary>
    [ClassTranslation(46248)]
    [ReportDataType(typeof(DocumentTotalData))]
    public class TotalSerialCard : DocumentTotalsReportBase<DocumentTotalData>
    {
        public override string Name => Language.Translate(46248);

        protected override string KeyColumn => "e.CustomerCardNumber";

        protected override string DescriptionColumn => "e.Name";

        protected override string Joins => " INNER JOIN Entities e ON e.KeyId = v.EntityKeyId";

        protected override string Condition => "e.CustomerCardNumber IS NOT NULL AND e.CustomerCardNumber <> ''";
    }

    #endregion

    /// <summary>An intervention as the scheduler shows it: its technician, when it starts and ends.</summary>
    [SchedulerReportMapping(nameof(Description), nameof(OpeningTime), nameof(EstimatedConclusion), nameof(Technician))]
    public class InterventionSchedulerData
    {
        public string Technician { get; set; }

        [DateCellTemplate(true)]
        public DateTime OpeningTime { get; set; }

        [DateCellTemplate(true)]
        public DateTime EstimatedConclusion { get; set; }

        [DateCellTemplate(true)]
        public DateTime ClosureTime { get; set; }

        public int ServiceOrderNumber { get; set; }

        public string Description { get; set; }

        public string EntityKeyId { get; set; }

        public bool Urgent { get; set; }
    }

    /// <summary>The interventions of the period by technician (the scheduler report).</summary>
    [ClassTranslation(38934)]
    [ReportDataType(typeof(InterventionSchedulerData))]
    public class InterventionSchedulerReport : PeriodReportBase<InterventionSchedulerData>
    {
        public override string Name => Language.Translate(38934);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT u.Name AS Technician, i.OpeningTime, i.EstimatedConclusion, i.ClosureTime, i.ServiceOrderNumber, i.Description, i.EntityKeyId, i.Urgent " +
                      "FROM Intervention i LEFT JOIN Users u ON u.Id = i.UserId WHERE (i.Deleted IS NULL OR i.Deleted = 0) AND DATE(i.OpeningTime) BETWEEN @initialDate AND @finalDate " +
                      "ORDER BY u.Name, i.OpeningTime;",
                DataTableName = GetType().Name
            };
        }
    }
}
