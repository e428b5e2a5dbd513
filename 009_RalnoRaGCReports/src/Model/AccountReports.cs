using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Reports;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports.Model
{
    #region Customers' current account

    /// <summary>A movement of a customer's current account and the balance after it.</summary>
    public class CustomerAccountData
    {
        [DateCellTemplate(true)]
        public DateTime Date { get; set; }

        [DisplayNameLocalized(5041)]
        public string DocTypeKeyId { get; set; }

        [DisplayNameLocalized(10449)]
        public int SerieId { get; set; }

        [DisplayNameLocalized(20064)]
        public int Number { get; set; }

        [DisplayNameLocalized(4255)]
        public string EntityKeyId { get; set; }

        [AmountCellTemplate]
        public decimal Debit { get; set; }

        [AmountCellTemplate]
        public decimal Credit { get; set; }

        [AmountCellTemplate]
        public decimal Balance { get; set; }
    }

    /// <summary>
    /// A customer's current account in a period: the sales documents that go to it (debit: checking account flow 1,
    /// credit: 2) and its receipts (credit), in date order, with the running balance (from the period's start).
    /// </summary>
    [ClassTranslation(30027)]
    [ReportDataType(typeof(CustomerAccountData))]
    public class CustomerAccountReport : PeriodReportBase<CustomerAccountData>
    {
        public CustomerAccountReport()
        {
            Customer = new ReportParameter<string> { Name = "Customer", Caption = Language.Translate(34682), Value = string.Empty, ParamHolder = "@customer" };
            ParameterGroups[0].Parameters.Add(Customer);
        }

        /// <summary>The customer (its key; empty: every customer).</summary>
        public ReportParameter<string> Customer { get; }

        public override string Name => Language.Translate(30027);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT a.* FROM (SELECT h.CloseDate AS Date, t.KeyId AS DocTypeKeyId, h.SerieId, h.Number, h.EntityKeyId, " +
                      "CASE h.CheckingAccountFlow WHEN 1 THEN h.Total ELSE 0 END AS Debit, CASE h.CheckingAccountFlow WHEN 2 THEN h.Total ELSE 0 END AS Credit " +
                      "FROM DocumentsHeaders h INNER JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId WHERE t.DocumentType = 0 AND h.CheckingAccountFlow IN (1, 2) " +
                      "AND (h.Deleted IS NULL OR h.Deleted = 0) AND DATE(h.CloseDate) BETWEEN @initialDate AND @finalDate AND (@customer = '' OR h.EntityKeyId = @customer) " +
                      "UNION ALL SELECT r.CreationDate, t.KeyId, r.SerieId, r.Number, r.EntityKeyId, 0, r.Total FROM ReceiptsHeaders r LEFT JOIN XConfigDocumentsTypes t ON t.Id = r.DocumentTypeId " +
                      "WHERE (r.Deleted IS NULL OR r.Deleted = 0) AND DATE(r.CreationDate) BETWEEN @initialDate AND @finalDate AND (@customer = '' OR r.EntityKeyId = @customer)" +
                      ") a ORDER BY a.EntityKeyId, a.Date;",
                DataTableName = GetType().Name
            };
        }

        public override IList GetValuesFromDataTable(System.Data.DataTable data)
        {
            IList values = base.GetValuesFromDataTable(data);
            string entity = null;
            decimal balance = 0;
            foreach (CustomerAccountData value in values)
            {
                if (value.EntityKeyId != entity)
                {
                    entity = value.EntityKeyId;
                    balance = 0;
                }
                balance += value.Debit - value.Credit;
                value.Balance = balance;
            }
            return values;
        }
    }

    /// <summary>What a customer owes, by how long it is overdue at a date.</summary>
    public class CustomerAgeBalanceData
    {
        [DisplayNameLocalized(4255)]
        public string EntityKeyId { get; set; }

        [DisplayNameLocalized(4256)]
        public string EntityDescription { get; set; }

        [AmountCellTemplate]
        public decimal NotDue { get; set; }

        [AmountCellTemplate]
        public decimal Days30 { get; set; }

        [AmountCellTemplate]
        public decimal Days60 { get; set; }

        [AmountCellTemplate]
        public decimal Days90 { get; set; }

        [AmountCellTemplate]
        public decimal Over90 { get; set; }

        [AmountCellTemplate]
        public decimal Total { get; set; }
    }

    /// <summary>
    /// The customers' age balance at a date: what their current account documents still owe (total less paid), by the
    /// days past the due date (not due, up to 30, 60, 90, more).
    /// </summary>
    [ClassTranslation(30061)]
    [ReportDataType(typeof(CustomerAgeBalanceData))]
    public class CustomerAgeBalanceReport : RowsReportBase<CustomerAgeBalanceData>
    {
        public CustomerAgeBalanceReport()
        {
            ParameterGroups.Add(new ReportParameterGroup(Language.Translate(13016))
            {
                Parameters = new List<ReportParameter> { new ReportParameter<Date> { Name = "Date", Caption = Language.Translate(13016), Value = DateTime.Today, ParamHolder = "@date" } }
            });
        }

        public override string Name => Language.Translate(30061);

        public override ReportQuery GetQuery()
        {
            const string owed = "(h.Total - h.PaidAmount)";
            string days = RowsReportSql.DaysBetween("h.DueDate", "@date");
            return new ReportQuery
            {
                Sql = "SELECT h.EntityKeyId, MAX(h.EntityDescription) AS EntityDescription, " +
                      "SUM(CASE WHEN " + days + " <= 0 THEN " + owed + " ELSE 0 END) AS NotDue, " +
                      "SUM(CASE WHEN " + days + " BETWEEN 1 AND 30 THEN " + owed + " ELSE 0 END) AS Days30, " +
                      "SUM(CASE WHEN " + days + " BETWEEN 31 AND 60 THEN " + owed + " ELSE 0 END) AS Days60, " +
                      "SUM(CASE WHEN " + days + " BETWEEN 61 AND 90 THEN " + owed + " ELSE 0 END) AS Days90, " +
                      "SUM(CASE WHEN " + days + " > 90 THEN " + owed + " ELSE 0 END) AS Over90, SUM(" + owed + ") AS Total " +
                      "FROM DocumentsHeaders h INNER JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId WHERE t.DocumentType = 0 AND h.CheckingAccountFlow = 1 " +
                      "AND (h.Deleted IS NULL OR h.Deleted = 0) AND h.PaidAmount < h.Total AND DATE(h.CloseDate) <= @date GROUP BY h.EntityKeyId ORDER BY h.EntityKeyId;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>Each customer's debit, credit and balance in a period (the balance sheet).</summary>
    [ClassTranslation(30069)]
    [ReportDataType(typeof(CustomerAccountGlobalData))]
    public class CustomerBalanceSheetReport : PeriodReportBase<CustomerAccountGlobalData>
    {
        private readonly CustomerAccountReport _account = new CustomerAccountReport();

        public override string Name => Language.Translate(30069);

        public override ReportQuery GetQuery()
        {
            string movements = _account.GetQuery().Sql.Replace("SELECT a.* FROM", "SELECT a.EntityKeyId, MAX(e.Name) AS EntityName, SUM(a.Debit) AS Debit, SUM(a.Credit) AS Credit, SUM(a.Debit) - SUM(a.Credit) AS Balance FROM")
                .Replace(") a ORDER BY a.EntityKeyId, a.Date;", ") a LEFT JOIN Entities e ON e.KeyId = a.EntityKeyId GROUP BY a.EntityKeyId ORDER BY a.EntityKeyId;")
                .Replace("(@customer = '' OR h.EntityKeyId = @customer)", "1 = 1").Replace("(@customer = '' OR r.EntityKeyId = @customer)", "1 = 1");
            return new ReportQuery { Sql = movements, DataTableName = GetType().Name };
        }
    }

    /// <summary>The receipts of the period listed under their entity (master and details).</summary>
    [ClassTranslation(45838)]
    public class MasterReport : RalnoRa.GC.Reports.IssuedReceiptsReport
    {
        public override string Name => Language.Translate(45838);

        public override ReportQuery GetQuery()
        {
            ReportQuery query = base.GetQuery();
            query.Sql = query.Sql.Replace("ORDER BY h.CreationDate", "ORDER BY h.EntityKeyId, h.CreationDate");
            return query;
        }
    }

    /// <summary>The manual current account documents (DocHeadersManual) of the period.</summary>
    [ClassTranslation(38774)]
    [ReportDataType(typeof(IssuedDocumentData))]
    public class ManualCheckingAccountReport : PeriodReportBase<IssuedDocumentData>
    {
        public override string Name => Language.Translate(38774);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT h.CloseDate, t.KeyId AS DocTypeKeyId, t.Description AS DocTypeDescription, h.SerieId, h.Number, h.EntityKeyId, h.EntityDescription, h.TotalNetAmount, " +
                      "h.TotalTaxAmount, h.Total, h.PaidAmount FROM DocHeadersManual h LEFT JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId " +
                      "WHERE DATE(h.CloseDate) BETWEEN @initialDate AND @finalDate ORDER BY h.CloseDate, h.Id;",
                DataTableName = GetType().Name
            };
        }
    }

    #endregion

    #region Payments and commissions

    /// <summary>The payments of the documents of the period by payment type (InvoicePaymentDetails, change given taken off).</summary>
    [ClassTranslation(30055)]
    [ReportDataType(typeof(DocumentTotalData))]
    public class TotalByPaymentTypeReport : PeriodReportBase<DocumentTotalData>
    {
        public override string Name => Language.Translate(30055);

        protected const string FromPayments = " FROM InvoicePaymentDetails p INNER JOIN DocumentsHeaders h ON h.DocumentTypeId = p.DocumentTypeId AND h.SerieId = p.SerieId AND h.Number = p.InvoiceNumber " +
            "LEFT JOIN XConfigPaymentTypes pt ON pt.Id = p.PaymentTypeId WHERE (h.Deleted IS NULL OR h.Deleted = 0) AND DATE(h.CloseDate) BETWEEN @initialDate AND @finalDate";

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT p.PaymentTypeId AS KeyId, MAX(pt.Description) AS Description, COUNT(*) AS Quantity, SUM(CASE WHEN p.IsChange = 1 THEN -p.Total ELSE p.Total END) AS Total" +
                      FromPayments + " GROUP BY p.PaymentTypeId ORDER BY p.PaymentTypeId;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>A payment of a document.</summary>
    public class PaymentDetailData
    {
        [DateCellTemplate(true)]
        public DateTime CloseDate { get; set; }

        public string DocTypeKeyId { get; set; }

        public int SerieId { get; set; }

        public int Number { get; set; }

        public string EntityKeyId { get; set; }

        public string PaymentType { get; set; }

        public bool IsChange { get; set; }

        [AmountCellTemplate]
        public decimal Total { get; set; }

        [AmountCellTemplate]
        public decimal TipValue { get; set; }
    }

    [ClassTranslation(38178)]
    [ReportDataType(typeof(PaymentDetailData))]
    public class GlobalPaymentDetailsReport : PeriodReportBase<PaymentDetailData>
    {
        public override string Name => Language.Translate(38178);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT h.CloseDate, t.KeyId AS DocTypeKeyId, h.SerieId, h.Number, h.EntityKeyId, pt.Description AS PaymentType, p.IsChange, p.Total, p.TipValue" +
                      TotalByPaymentTypeReport_From + " ORDER BY h.CloseDate, h.Id, p.Id;",
                DataTableName = GetType().Name
            };
        }

        private static string TotalByPaymentTypeReport_From => " FROM InvoicePaymentDetails p INNER JOIN DocumentsHeaders h ON h.DocumentTypeId = p.DocumentTypeId AND h.SerieId = p.SerieId AND h.Number = p.InvoiceNumber " +
            "LEFT JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId LEFT JOIN XConfigPaymentTypes pt ON pt.Id = p.PaymentTypeId " +
            "WHERE (h.Deleted IS NULL OR h.Deleted = 0) AND DATE(h.CloseDate) BETWEEN @initialDate AND @finalDate";
    }

    /// <summary>Each salesman's commission on the receipts of the period (his commission percentage of their net amount).</summary>
    [ClassTranslation(39163)]
    [ReportDataType(typeof(DocumentTotalData))]
    public class TotalCommissionByPaymentReport : PeriodReportBase<DocumentTotalData>
    {
        public override string Name => Language.Translate(39163);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT r.SalesmanId AS KeyId, MAX(u.Name) AS Description, COUNT(*) AS Quantity, SUM(r.TotalNetAmount) AS TotalNetAmount, " +
                      "SUM(r.TotalNetAmount * COALESCE(u.Commission, 0) / 100) AS Total FROM ReceiptsDocumentsView r LEFT JOIN Users u ON u.Id = r.SalesmanId " +
                      "WHERE r.Date BETWEEN @initialDate AND @finalDate GROUP BY r.SalesmanId ORDER BY r.SalesmanId;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>The commission on the documents the receipts of the period paid, to the user who made each document.</summary>
    [ClassTranslation(42010)]
    [ReportDataType(typeof(DocumentTotalData))]
    public class TotalCommissionByDocumentPaymentReport : PeriodReportBase<DocumentTotalData>
    {
        public override string Name => Language.Translate(42010);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT d.CreationUserId AS KeyId, MAX(u.Name) AS Description, COUNT(*) AS Quantity, SUM(b.NetAmount) AS TotalNetAmount, " +
                      "SUM(b.NetAmount * COALESCE(u.Commission, 0) / 100) AS Total FROM ReceiptsBodys b INNER JOIN ReceiptsHeaders r ON r.Id = b.IdHeader " +
                      "INNER JOIN DocumentsHeaders d ON d.Guid = b.DocumentGuid LEFT JOIN Users u ON u.Id = d.CreationUserId " +
                      "WHERE (r.Deleted IS NULL OR r.Deleted = 0) AND DATE(r.CreationDate) BETWEEN @initialDate AND @finalDate GROUP BY d.CreationUserId ORDER BY d.CreationUserId;",
                DataTableName = GetType().Name
            };
        }
    }

    #endregion

    #region Points and vouchers

    /// <summary>A document's points to an entity.</summary>
    public class EntityPointsData
    {
        [DateCellTemplate(true)]
        public DateTime CloseDate { get; set; }

        [DisplayNameLocalized(4255)]
        public string EntityKeyId { get; set; }

        [DisplayNameLocalized(4256)]
        public string EntityName { get; set; }

        public string DocTypeKeyId { get; set; }

        public int SerieId { get; set; }

        public int Number { get; set; }

        [QuantityCellTemplate]
        public decimal Points { get; set; }
    }

    /// <summary>The points the documents of the period gave (flow 1) or took (flow 2) from the entities, void documents left out.</summary>
    [ReportDataType(typeof(EntityPointsData))]
    public class EntityPointsLedger : PeriodReportBase<EntityPointsData>
    {
        public EntityPointsLedger()
        {
        }

        public EntityPointsLedger(EDocumentType documentType)
        {
        }

        public override string Name => Language.Translate(30027);

        protected const string SignedPoints = "CASE l.CheckingAccountFlow WHEN 2 THEN -l.Points ELSE l.Points END";

        protected const string FromLedger = " FROM EntityPointsLedger l INNER JOIN DocumentsHeaders h ON h.Guid = l.DocGuid LEFT JOIN Entities e ON e.KeyId = l.EntityKeyId " +
            "LEFT JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId WHERE l.IsDocumentVoid = 0 AND DATE(h.CloseDate) BETWEEN @initialDate AND @finalDate";

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT h.CloseDate, l.EntityKeyId, e.Name AS EntityName, t.KeyId AS DocTypeKeyId, h.SerieId, h.Number, " + SignedPoints + " AS Points" + FromLedger +
                      " ORDER BY l.EntityKeyId, h.CloseDate;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>Each entity's points in the period.</summary>
    public class CustomersPointsReport : EntityPointsLedger
    {
        public CustomersPointsReport()
        {
        }

        public CustomersPointsReport(EDocumentType documentType)
        {
        }

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT MAX(h.CloseDate) AS CloseDate, l.EntityKeyId, MAX(e.Name) AS EntityName, SUM(" + SignedPoints + ") AS Points" + FromLedger +
                      " GROUP BY l.EntityKeyId ORDER BY l.EntityKeyId;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>A voucher: what it was worth, what was spent and what is left.</summary>
    public class VoucherData
    {
        [DateCellTemplate(true)]
        public DateTime CreationDate { get; set; }

        [DateCellTemplate(false)]
        public DateTime ExpirationDate { get; set; }

        [DateCellTemplate(true)]
        public DateTime UsageDate { get; set; }

        public int DocSerieId { get; set; }

        public int DocNumber { get; set; }

        [AmountCellTemplate]
        public decimal TotalValue { get; set; }

        [AmountCellTemplate]
        public decimal SpentValue { get; set; }

        [AmountCellTemplate]
        public decimal Balance { get; set; }
    }

    /// <summary>The vouchers made in the period.</summary>
    [ReportDataType(typeof(VoucherData))]
    public class VoucherReport : PeriodReportBase<VoucherData>
    {
        public VoucherReport()
        {
        }

        public VoucherReport(EDocumentType documentType)
        {
        }

        public override string Name => "Vouchers";

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT CreationDate, ExpirationDate, UsageDate, DocSerieId, DocNumber, TotalValue, SpentValue, TotalValue - SpentValue AS Balance FROM Voucher " +
                      "WHERE (Deleted IS NULL OR Deleted = 0) AND DATE(CreationDate) BETWEEN @initialDate AND @finalDate ORDER BY CreationDate;",
                DataTableName = GetType().Name
            };
        }
    }

    #endregion

    #region Treasury

    /// <summary>A movement of a business account, signed (credit out).</summary>
    [ClassTranslation(32688)]
    [ReportDataType(typeof(LedgerMovementData))]
    public class BusinessAccountReport : ManualCashierReport
    {
        public override string Name => Language.Translate(32688);

        protected override string Condition => "1 = 1";
    }

    /// <summary>The business accounts' movements of the period summed by heading (a chart beside its table), credits taken off.</summary>
    [ClassTranslation(37693)]
    [ReportDataType(typeof(ChartPointData))]
    public class HeadingChartTableReport : ChartTableReport
    {
        public override string Name => Language.Translate(37693);

        public override RalnoRa.Framework.Charts.SeriesType SeriesType => RalnoRa.Framework.Charts.SeriesType.Pie;

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT COALESCE(MAX(g.Description), '') AS Argument, SUM(CASE WHEN l.BalanceType = " + (int)BalanceTypes.credit +
                      " THEN -l.Amount ELSE l.Amount END) AS Value FROM BusinessAccountLedger l LEFT JOIN AccountHeadings g ON g.Id = l.AccountHeadingId " +
                      "WHERE DATE(l.CreationDate) BETWEEN @initialDate AND @finalDate GROUP BY l.AccountHeadingId ORDER BY l.AccountHeadingId;",
                DataTableName = GetType().Name
            };
        }
    }

    #endregion

    #region People

    /// <summary>An employee's check in or out.</summary>
    public class EmployeeCheckingData
    {
        [DateCellTemplate(true)]
        public DateTime Date { get; set; }

        public int EmployeeId { get; set; }

        public string Employee { get; set; }

        public int MovementType { get; set; }

        public DateTime Hours { get; set; }
    }

    /// <summary>The employees' checks of the period.</summary>
    [ClassTranslation(30068)]
    [ReportDataType(typeof(EmployeeCheckingData))]
    public class EmployeeCheckingReport : PeriodReportBase<EmployeeCheckingData>
    {
        public override string Name => Language.Translate(30068);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT c.Date, c.EmployeeId, u.Name AS Employee, c.MovementType, c.Hours FROM EmployeeChecking c LEFT JOIN Users u ON u.Id = c.EmployeeId " +
                      "WHERE DATE(c.Date) BETWEEN @initialDate AND @finalDate ORDER BY c.EmployeeId, c.Date;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>A user task.</summary>
    public class UserTaskData
    {
        public string Group { get; set; }

        public string Subject { get; set; }

        [DateCellTemplate(true)]
        public DateTime StartTime { get; set; }

        [DateCellTemplate(true)]
        public DateTime EndTime { get; set; }

        public int PercentComplete { get; set; }

        public int Priority { get; set; }
    }

    /// <summary>The user tasks of the period grouped (Group) by the user they are assigned to.</summary>
    [ClassTranslation(39160)]
    [ReportDataType(typeof(UserTaskData))]
    public class UserTaskByUserReport : PeriodReportBase<UserTaskData>
    {
        public override string Name => Language.Translate(39160);

        protected virtual string Group => "u.Name";

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT " + Group + " AS `Group`, t.Subject, t.StartTime, t.EndTime, t.PercentComplete, t.Priority FROM UserTask t LEFT JOIN Users u ON u.Id = t.AssignTo " +
                      "LEFT JOIN UserTaskResources p ON p.Id = t.TaskResourceId LEFT JOIN UserTaskResources d ON d.Id = p.ParentId " +
                      "WHERE DATE(t.StartTime) <= @finalDate AND DATE(t.EndTime) >= @initialDate ORDER BY `Group`, t.StartTime;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>By the department of the task's project (the project's parent resource).</summary>
    [ClassTranslation(39161)]
    public class UserTaskByDepartmentReport : UserTaskByUserReport
    {
        public override string Name => Language.Translate(39161);

        protected override string Group => "COALESCE(d.Description, p.Description)";
    }

    /// <summary>By the task's project (its resource).</summary>
    [ClassTranslation(39162)]
    public class UserTaskByProjectReport : UserTaskByUserReport
    {
        public override string Name => Language.Translate(39162);

        protected override string Group => "p.Description";
    }

    /// <summary>An appointment of the scheduler with an entity.</summary>
    public class AppointmentData
    {
        public string EntityKeyId { get; set; }

        public string EntityName { get; set; }

        public string Subject { get; set; }

        [DateCellTemplate(true)]
        public DateTime StartTime { get; set; }

        [DateCellTemplate(true)]
        public DateTime EndTime { get; set; }

        public string Category { get; set; }

        public string Status { get; set; }
    }

    /// <summary>The scheduler's appointments with entities in the period, with their category (label) and status.</summary>
    [ClassTranslation(37347)]
    [ReportDataType(typeof(AppointmentData))]
    public class AppointmentsByEntitiesReport : PeriodReportBase<AppointmentData>
    {
        public override string Name => Language.Translate(37347);

        /// <summary>The scheduler's categories (scheduler_crm_categories).</summary>
        public static List<SchedulerCrmCategoriesBE> GetSchedulerCategories()
        {
            return new SchedulerCrmProvider().GetAll<SchedulerCrmCategoriesBE>();
        }

        /// <summary>The scheduler's statuses (scheduler_crm_statuses).</summary>
        public static List<SchedulerCrmStatusesBE> GetSchedulerStatuses()
        {
            return new SchedulerCrmProvider().GetAll<SchedulerCrmStatusesBE>();
        }

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT a.EntityKeyID AS EntityKeyId, e.Name AS EntityName, a.Subject, a.StartTime, a.EndTime, c.DisplayName AS Category, s.DisplayName AS Status " +
                      "FROM Appointment a LEFT JOIN Entities e ON e.KeyId = a.EntityKeyID LEFT JOIN scheduler_crm_categories c ON c.SchedulerId = a.Label " +
                      "LEFT JOIN scheduler_crm_statuses s ON s.SchedulerId = a.Status WHERE a.EntityKeyID IS NOT NULL AND a.EntityKeyID <> '' " +
                      "AND DATE(a.StartTime) BETWEEN @initialDate AND @finalDate ORDER BY a.EntityKeyID, a.StartTime;",
                DataTableName = GetType().Name
            };
        }
    }

    #endregion

    #region Series, contingencies

    /// <summary>A document series and its communication data (validity, code).</summary>
    public class DocumentSeriesData
    {
        public int Id { get; set; }

        public string Description { get; set; }

        public string EACCode { get; set; }

        public string CertificationNumber { get; set; }

        [DateCellTemplate(false)]
        public DateTime InitialDate { get; set; }

        [DateCellTemplate(false)]
        public DateTime FinalDate { get; set; }

        public bool Inactive { get; set; }
    }

    /// <summary>The document series and what their communication holds.</summary>
    [ReportDataType(typeof(DocumentSeriesData))]
    public class ConsultCommunicationSeriesReport : RowsReportBase<DocumentSeriesData>
    {
        public override string Name => "Comunicação de Séries";

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT Id, Description, EACCode, CertificationNumber, InitialDate, FinalDate, Inactive FROM XConfigDocumentsSeries ORDER BY Id;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>A document whose Qero (loyalty platform) communication waits in contingency.</summary>
    public class QeroContingencyData
    {
        [DateCellTemplate(true)]
        public DateTime CreationDate { get; set; }

        public string PhoneNumber { get; set; }

        public int MovementType { get; set; }

        public int Attempts { get; set; }

        public string ErrorDescription { get; set; }

        [DateCellTemplate(true)]
        public DateTime ExpiryDate { get; set; }
    }

    [ClassTranslation(42200)]
    [ReportDataType(typeof(QeroContingencyData))]
    public class ManualQeroContingencyReport : PeriodReportBase<QeroContingencyData>
    {
        public override string Name => Language.Translate(42200);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT CreationDate, PhoneNumber, MovementType, Attempts, ErrorDescription, ExpiryDate FROM QeroContingency " +
                      "WHERE DATE(CreationDate) BETWEEN @initialDate AND @finalDate ORDER BY CreationDate;",
                DataTableName = GetType().Name
            };
        }
    }

    #endregion

    #region Production

    /// <summary>A production order (or one of its lines).</summary>
    public class ProductionOrderData
    {
        [DateCellTemplate(true)]
        public DateTime CreationDate { get; set; }

        public int SerieId { get; set; }

        public int Number { get; set; }

        public int ProductionState { get; set; }

        [DisplayNameLocalized(10312)]
        public string ItemKeyId { get; set; }

        [DisplayNameLocalized(70)]
        public string ItemDescription { get; set; }

        [QuantityCellTemplate]
        public decimal Quantity { get; set; }
    }

    /// <summary>The production orders of the period and what each produces.</summary>
    [ClassTranslation(39786)]
    [ReportDataType(typeof(ProductionOrderData))]
    public class ProductionOrderReport : PeriodReportBase<ProductionOrderData>
    {
        public override string Name => Language.Translate(39786);

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT o.CreationDate, o.SerieId, o.Number, o.ProductionState, o.ItemKeyId, i.Description AS ItemDescription, o.ProductionQuantity AS Quantity " +
                      "FROM ProductionOrder o LEFT JOIN Items i ON i.KeyId = o.ItemKeyId WHERE o.IsDeleted = 0 AND DATE(o.CreationDate) BETWEEN @initialDate AND @finalDate " +
                      "ORDER BY o.CreationDate, o.Number;",
                DataTableName = GetType().Name
            };
        }
    }

    /// <summary>The lines of the production orders of the period (all; NE: the components consumed, flow out; NE delivery: the products delivered, flow in).</summary>
    [ClassTranslation(39787)]
    [ReportDataType(typeof(ProductionOrderData))]
    public class ProductionOrderDetailReport : PeriodReportBase<ProductionOrderData>
    {
        public override string Name => Language.Translate(39787);

        protected virtual string Condition => "1 = 1";

        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            {
                Sql = "SELECT o.CreationDate, o.SerieId, o.Number, d.DetailState AS ProductionState, d.ItemKeyId, i.Description AS ItemDescription, d.TotalQuantity AS Quantity " +
                      "FROM ProductionOrderDetail d INNER JOIN ProductionOrder o ON o.Guid = d.ProductionOrderGuid LEFT JOIN Items i ON i.KeyId = d.ItemKeyId " +
                      "WHERE o.IsDeleted = 0 AND " + Condition + " AND DATE(o.CreationDate) BETWEEN @initialDate AND @finalDate ORDER BY o.CreationDate, o.Number, d.ItemKeyId;",
                DataTableName = GetType().Name
            };
        }
    }

    [ClassTranslation(42009)]
    public class ProductionOrderNEDetailReport : ProductionOrderDetailReport
    {
        public override string Name => Language.Translate(42009);

        protected override string Condition => "d.StockFlow = 2";
    }

    [ClassTranslation(42196)]
    public class ProductionOrderNEDetailDeliveryReport : ProductionOrderDetailReport
    {
        public override string Name => Language.Translate(42196);

        protected override string Condition => "d.StockFlow = 1";
    }

    #endregion

    /// <summary>SQL pieces that differ between MySQL and SQLite.</summary>
    public static class RowsReportSql
    {
        /// <summary>The whole days from one date to another.</summary>
        public static string DaysBetween(string from, string to)
        {
            return (Db.CurrentDatabase?.DbType ?? IniFile.DbType) == DatabaseType.SQLite
                ? "CAST(julianday(DATE(" + to + ")) - julianday(DATE(" + from + ")) AS INTEGER)"
                : "DATEDIFF(" + to + ", " + from + ")";
        }
    }
}
