using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    /// <summary>
    /// The figures of a day, shift or partial close of the POS (the report the close prints and
    /// the summary it e-mails): sales by payment, terminal, employee, tax, family, item, zone and
    /// series, cancelled documents and lines, offers, discounts, checking account movements, the
    /// cashier's movements and the differences declared at its closing, open tables and drawer
    /// openings. Every method takes the session days from and to, the kind of close and its filter
    /// (the shift, terminal, bar, employee or card the close is of; see DayCloseScope). Amounts of
    /// documents that take money out of the cashier (credit notes) count negative, and documents
    /// that do not move the cashier do not count.
    /// </summary>
    public class DayCloseManager
    {
        private readonly DbUniversal _db;

        public DayCloseManager() : this(null)
        {
        }

        public DayCloseManager(DbUniversal context)
        {
            _db = context ?? Db.CurrentDatabase;
        }

        /// <summary>
        /// The total of the cashier documents (InvoiceType "CAS") of the last GetDailyTotals, which
        /// the sales totals leave out.
        /// </summary>
        public decimal TotalSalesCashierDocuments { get; private set; }

        /// <summary>
        /// The total of the last GetDailyEmployeeTotal: the employee's of an employee's close,
        /// everybody's otherwise.
        /// </summary>
        public decimal TotalEmployeeCloseSales { get; private set; }

        #region Sales

        /// <summary>
        /// The sales (lines of the sales documents, cashier documents left out): without the
        /// service tax, the service tax, both together; the delivery orders' documents and the
        /// delivery fees (ShipmentCosts lines). TotalSalesCashierDocuments takes the cashier
        /// documents' total.
        /// </summary>
        public void GetDailyTotals(DateTime from, DateTime to, TipoFecho type, int filter, out decimal totalSales, out decimal totalServices,
            out decimal totalWithoutServices, out decimal totalDeliverySales, out decimal totalDeliveryTaxes)
        {
            var scope = DayCloseScope.Create(from, to, type, filter);
            string sign = DayCloseScope.SignOfType;

            DataRow row = _db.GetDataRow($@"SELECT
                    SUM(CASE WHEN t.InvoiceType <> 'CAS' THEN {sign} * b.TotalAmount ELSE 0 END) AS Sales,
                    SUM(CASE WHEN t.InvoiceType <> 'CAS' THEN {sign} * IFNULL(b.ServiceTaxValue, 0) ELSE 0 END) AS Services,
                    SUM(CASE WHEN t.InvoiceType = 'CAS' THEN {sign} * (b.TotalAmount + IFNULL(b.ServiceTaxValue, 0)) ELSE 0 END) AS Cashier,
                    SUM(CASE WHEN b.ItemType = {(int)ItemType.ShipmentCosts} THEN {sign} * b.TotalAmount ELSE 0 END) AS DeliveryTaxes,
                    SUM(CASE WHEN EXISTS (SELECT 1 FROM Delivery dl WHERE dl.DocumentTypeId = b.DocumentTypeId AND dl.SerieId = b.SerieId AND dl.DocumentNumber = b.Number)
                             THEN {sign} * (b.TotalAmount + IFNULL(b.ServiceTaxValue, 0)) ELSE 0 END) AS DeliverySales
                FROM DocumentsBodys b
                JOIN XConfigDocumentsTypes t ON t.Id = b.DocumentTypeId
                WHERE t.DocumentType = 0 AND IFNULL(b.Deleted, 0) = 0 AND {scope.LineCondition("b")}", scope.Parameters(_db));

            totalWithoutServices = Round(DayCloseScope.ToDecimal(row?["Sales"]));
            totalServices = Round(DayCloseScope.ToDecimal(row?["Services"]));
            totalSales = totalWithoutServices + totalServices;
            totalDeliverySales = Round(DayCloseScope.ToDecimal(row?["DeliverySales"]));
            totalDeliveryTaxes = Round(DayCloseScope.ToDecimal(row?["DeliveryTaxes"]));
            TotalSalesCashierDocuments = Round(DayCloseScope.ToDecimal(row?["Cashier"]));
        }

        /// <summary>
        /// The payments of the sales documents per terminal and payment type (Terminal,
        /// TDescription, PaymentTypeId, Pagamento, Total) with what receipts of checking account
        /// documents took in at the same terminal with the same payment type (ReceiptTotal).
        /// </summary>
        public DataTable GetPaymentResume(DateTime from, DateTime to, TipoFecho type, int filter)
        {
            var scope = DayCloseScope.Create(from, to, type, filter);
            var result = NewTable(("Terminal", typeof(int)), ("TDescription", typeof(string)), ("PaymentTypeId", typeof(int)),
                ("Pagamento", typeof(string)), ("Total", typeof(decimal)), ("ReceiptTotal", typeof(decimal)));

            var totals = new Dictionary<(int terminal, int paymentType), (decimal sales, decimal receipts)>();
            foreach (DataRow row in Payments(scope).Rows)
            {
                var key = (DayCloseScope.ToInt(row["Terminal"]), DayCloseScope.ToInt(row["PaymentTypeId"]));
                totals.TryGetValue(key, out var value);
                totals[key] = (value.sales + DayCloseScope.ToDecimal(row["Amount"]), value.receipts);
            }

            foreach (DataRow row in ReceiptPayments(scope).Rows)
            {
                var key = (DayCloseScope.ToInt(row["Terminal"]), DayCloseScope.ToInt(row["PaymentTypeId"]));
                totals.TryGetValue(key, out var value);
                totals[key] = (value.sales, value.receipts + DayCloseScope.ToDecimal(row["Amount"]));
            }

            foreach (var total in totals.OrderBy(x => x.Key.terminal).ThenBy(x => x.Key.paymentType))
            {
                result.Rows.Add(total.Key.terminal, TerminalDescription(total.Key.terminal), total.Key.paymentType,
                    PaymentTypeDescription(total.Key.paymentType), Round(total.Value.sales), Round(total.Value.receipts));
            }

            return result;
        }

        /// <summary>
        /// GetPaymentResume's rows added up per payment type, whatever the terminal (PaymentTypeId,
        /// Pagamento, Total, ReceiptTotal).
        /// </summary>
        public DataTable GetPaymentResumeGrouped(DataTable paymentResume)
        {
            var result = NewTable(("PaymentTypeId", typeof(int)), ("Pagamento", typeof(string)), ("Total", typeof(decimal)), ("ReceiptTotal", typeof(decimal)));
            if (paymentResume == null)
                return result;

            var groups = paymentResume.AsEnumerable()
                .GroupBy(r => DayCloseScope.ToInt(r["PaymentTypeId"]))
                .OrderBy(g => g.Key);
            foreach (var group in groups)
            {
                result.Rows.Add(group.Key, DayCloseScope.ToText(group.First()["Pagamento"]),
                    group.Sum(r => DayCloseScope.ToDecimal(r["Total"])),
                    paymentResume.Columns.Contains("ReceiptTotal") ? group.Sum(r => DayCloseScope.ToDecimal(r["ReceiptTotal"])) : 0m);
            }

            return result;
        }

        /// <summary>
        /// The payments per payment type with what came in (sales) and went out (credit notes) apart:
        /// PaymentTypeId, Pagamento, Inflow, Outflow (a positive amount) and Total (in less out).
        /// </summary>
        public DataTable GetPaymentResumeDistinctFlow(DateTime from, DateTime to, TipoFecho type, int filter)
        {
            var scope = DayCloseScope.Create(from, to, type, filter);
            var result = NewTable(("PaymentTypeId", typeof(int)), ("Pagamento", typeof(string)), ("Inflow", typeof(decimal)),
                ("Outflow", typeof(decimal)), ("Total", typeof(decimal)));

            var groups = Payments(scope).AsEnumerable()
                .GroupBy(r => DayCloseScope.ToInt(r["PaymentTypeId"]))
                .OrderBy(g => g.Key);
            foreach (var group in groups)
            {
                decimal inflow = group.Where(r => DayCloseScope.ToInt(r["Flow"]) > 0).Sum(r => DayCloseScope.ToDecimal(r["Amount"]));
                decimal outflow = -group.Where(r => DayCloseScope.ToInt(r["Flow"]) < 0).Sum(r => DayCloseScope.ToDecimal(r["Amount"]));
                result.Rows.Add(group.Key, PaymentTypeDescription(group.Key), Round(inflow), Round(outflow), Round(inflow - outflow));
            }

            return result;
        }

        /// <summary>
        /// The sales documents' totals per terminal (Terminal, TDescription, Total).
        /// </summary>
        public DataTable GetDailyTotalByTerminals(DateTime from, DateTime to, TipoFecho type, int filter)
        {
            var scope = DayCloseScope.Create(from, to, type, filter);
            var result = NewTable(("Terminal", typeof(int)), ("TDescription", typeof(string)), ("Total", typeof(decimal)));

            DataTable table = _db.GetDataTable($@"SELECT h.Terminal AS Terminal, SUM({DayCloseScope.SignOfType} * h.Total) AS Total
                FROM DocumentsHeaders h JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId
                WHERE t.DocumentType = 0 AND IFNULL(h.Deleted, 0) = 0 AND {scope.SessionDocumentCondition("h")}
                GROUP BY h.Terminal ORDER BY h.Terminal", scope.Parameters(_db));
            foreach (DataRow row in Rows(table))
            {
                int terminal = DayCloseScope.ToInt(row["Terminal"]);
                result.Rows.Add(terminal, TerminalDescription(terminal), Round(DayCloseScope.ToDecimal(row["Total"])));
            }

            return result;
        }

        /// <summary>
        /// The sales per employee who closed them (Numero, Nome, Total, TotalServiceTax, TotalSales:
        /// without the service tax). TotalEmployeeCloseSales takes the employee's total on an
        /// employee's close, everybody's otherwise.
        /// </summary>
        public DataTable GetDailyEmployeeTotal(DateTime from, DateTime to, TipoFecho type, int filter)
        {
            var scope = DayCloseScope.Create(from, to, type, filter);
            var result = NewTable(("Numero", typeof(int)), ("Nome", typeof(string)), ("Total", typeof(decimal)),
                ("TotalServiceTax", typeof(decimal)), ("TotalSales", typeof(decimal)));

            DataTable table = SalesLines(scope, "b.CloseUserId AS UserId", $"SUM({DayCloseScope.SignOfType} * b.TotalAmount) AS Sales, SUM({DayCloseScope.SignOfType} * IFNULL(b.ServiceTaxValue, 0)) AS Services",
                "b.CloseUserId", excludeCashierDocuments: true);
            foreach (DataRow row in Rows(table))
            {
                int user = DayCloseScope.ToInt(row["UserId"]);
                decimal sales = Round(DayCloseScope.ToDecimal(row["Sales"]));
                decimal services = Round(DayCloseScope.ToDecimal(row["Services"]));
                result.Rows.Add(user, UserName(user), sales + services, services, sales);
            }

            TotalEmployeeCloseSales = type == TipoFecho.CDIAEMPR && filter > 0
                ? result.AsEnumerable().Where(r => (int)r["Numero"] == filter).Sum(r => (decimal)r["Total"])
                : result.AsEnumerable().Sum(r => (decimal)r["Total"]);
            return result;
        }

        /// <summary>
        /// The sales per employee who took the orders (Numero, Nome, QNT, Total).
        /// </summary>
        public DataTable GetDailyCreationEmployeeTotals(DateTime from, DateTime to, TipoFecho type, int filter)
        {
            var scope = DayCloseScope.Create(from, to, type, filter);
            var result = NewTable(("Numero", typeof(int)), ("Nome", typeof(string)), ("QNT", typeof(decimal)), ("Total", typeof(decimal)));

            DataTable table = SalesLines(scope, "b.CreationUserId AS UserId",
                $"SUM({DayCloseScope.SignOfType} * b.Quantity) AS Quantity, SUM({DayCloseScope.SignOfType} * (b.TotalAmount + IFNULL(b.ServiceTaxValue, 0))) AS Total",
                "b.CreationUserId", excludeCashierDocuments: true);
            foreach (DataRow row in Rows(table))
            {
                int user = DayCloseScope.ToInt(row["UserId"]);
                result.Rows.Add(user, UserName(user), DayCloseScope.ToDecimal(row["Quantity"]), Round(DayCloseScope.ToDecimal(row["Total"])));
            }

            return result;
        }

        /// <summary>
        /// The taxes of the sales per tax (TaxId, TaxCode, TaxValue: the rate, Description,
        /// Incidencia: the taxable amount, IVA: the tax, TotalHoldingTaxes, Total).
        /// </summary>
        public DataTable GetDailyInvoiceTaxResume(DateTime from, DateTime to, TipoFecho type, int filter)
        {
            var scope = DayCloseScope.Create(from, to, type, filter);
            var result = NewTable(("TaxId", typeof(int)), ("TaxCode", typeof(string)), ("TaxValue", typeof(decimal)), ("Description", typeof(string)),
                ("Incidencia", typeof(decimal)), ("IVA", typeof(decimal)), ("TotalHoldingTaxes", typeof(decimal)), ("Total", typeof(decimal)));

            string sign = DayCloseScope.SignOfType;
            DataTable table = SalesLines(scope, "b.TaxId AS TaxId, MAX(b.TaxValue) AS Rate",
                $"SUM({sign} * b.TotalNetAmount) AS Net, SUM({sign} * b.TotalTaxAmount) AS Tax, SUM({sign} * IFNULL(b.TotalHoldingTaxes, 0)) AS Holding, SUM({sign} * b.TotalAmount) AS Total",
                "b.TaxId", excludeCashierDocuments: false);
            foreach (DataRow row in Rows(table))
            {
                int taxId = DayCloseScope.ToInt(row["TaxId"]);
                XConfigTaxesBE tax = GlobalVars.GlobalListTaxes?.FirstOrDefault(x => x.Id == taxId);
                result.Rows.Add(taxId, tax?.TaxCode ?? string.Empty, tax?.Tax ?? DayCloseScope.ToDecimal(row["Rate"]), tax?.Description ?? string.Empty,
                    Round(DayCloseScope.ToDecimal(row["Net"])), Round(DayCloseScope.ToDecimal(row["Tax"])),
                    Round(DayCloseScope.ToDecimal(row["Holding"])), Round(DayCloseScope.ToDecimal(row["Total"])));
            }

            return result;
        }

        /// <summary>
        /// The sales per item family (ID, Familia, QNT, Total).
        /// </summary>
        public DataTable GetDailyTotalByItemGroup(DateTime from, DateTime to, TipoFecho type, int filter)
        {
            var scope = DayCloseScope.Create(from, to, type, filter);
            var result = NewTable(("ID", typeof(int)), ("Familia", typeof(string)), ("QNT", typeof(decimal)), ("Total", typeof(decimal)));

            DataTable table = SalesLines(scope, "b.ItemGroupId AS GroupId",
                $"SUM({DayCloseScope.SignOfType} * b.Quantity) AS Quantity, SUM({DayCloseScope.SignOfType} * b.TotalAmount) AS Total",
                "b.ItemGroupId", excludeCashierDocuments: true);
            var groups = LoadNames("SELECT Id, Description FROM ItemsGroups");
            foreach (DataRow row in Rows(table))
            {
                int group = DayCloseScope.ToInt(row["GroupId"]);
                result.Rows.Add(group, groups.TryGetValue(group, out string name) ? name : Language.Translate(12333),
                    DayCloseScope.ToDecimal(row["Quantity"]), Round(DayCloseScope.ToDecimal(row["Total"])));
            }

            return result;
        }

        /// <summary>
        /// The sales per item and level (PLU: the item's key, Description, QNT, Total, ItemSortLevel:
        /// 1 for an item sold by itself, more for the items of a menu, ItemType, and ItemKeyIdSort:
        /// the key padded so that numeric keys sort by value).
        /// </summary>
        public DataTable GetDailyTotalPLU(DateTime from, DateTime to, TipoFecho type, int filter)
        {
            var scope = DayCloseScope.Create(from, to, type, filter);
            var result = NewTable(("PLU", typeof(string)), ("Description", typeof(string)), ("QNT", typeof(decimal)), ("Total", typeof(decimal)),
                ("ItemSortLevel", typeof(int)), ("ItemType", typeof(int)), ("ItemKeyIdSort", typeof(string)));

            DataTable table = SalesLines(scope, "b.ItemKeyId AS ItemKeyId, IFNULL(b.SortLevel, 1) AS SortLevel, IFNULL(b.ItemType, 0) AS ItemType, MAX(b.ItemDescription) AS Description",
                $"SUM({DayCloseScope.SignOfType} * b.Quantity) AS Quantity, SUM({DayCloseScope.SignOfType} * b.TotalAmount) AS Total",
                "b.ItemKeyId, IFNULL(b.SortLevel, 1), IFNULL(b.ItemType, 0)", excludeCashierDocuments: true);
            foreach (DataRow row in Rows(table))
            {
                string key = DayCloseScope.ToText(row["ItemKeyId"]);
                int level = DayCloseScope.ToInt(row["SortLevel"]);
                result.Rows.Add(key, DayCloseScope.ToText(row["Description"]), DayCloseScope.ToDecimal(row["Quantity"]),
                    Round(DayCloseScope.ToDecimal(row["Total"])), level <= 0 ? 1 : level, DayCloseScope.ToInt(row["ItemType"]), SortKey(key));
            }

            return result;
        }

        /// <summary>
        /// The sales per area of the room the tables belong to (Id, Description, Total); sales
        /// without a table of an area come under area 0.
        /// </summary>
        public DataTable GetDailyTotalByZones(DateTime from, DateTime to, TipoFecho type, int filter)
        {
            var scope = DayCloseScope.Create(from, to, type, filter);
            var result = NewTable(("Id", typeof(int)), ("Description", typeof(string)), ("Total", typeof(decimal)));

            DataTable table = _db.GetDataTable($@"SELECT IFNULL(o.SaleZoneAreaId, 0) AS AreaId,
                    SUM({DayCloseScope.SignOfType} * (b.TotalAmount + IFNULL(b.ServiceTaxValue, 0))) AS Total
                FROM DocumentsBodys b
                JOIN XConfigDocumentsTypes t ON t.Id = b.DocumentTypeId
                LEFT JOIN XConfigSaleZonesAreaObjects o ON o.Id = b.SaleZoneAreaObjectId
                WHERE t.DocumentType = 0 AND t.InvoiceType <> 'CAS' AND IFNULL(b.Deleted, 0) = 0 AND {scope.LineCondition("b")}
                GROUP BY IFNULL(o.SaleZoneAreaId, 0) ORDER BY IFNULL(o.SaleZoneAreaId, 0)", scope.Parameters(_db));
            var areas = LoadNames("SELECT Id, Description FROM XConfigSaleZonesAreas");
            foreach (DataRow row in Rows(table))
            {
                int area = DayCloseScope.ToInt(row["AreaId"]);
                result.Rows.Add(area, areas.TryGetValue(area, out string name) ? name : string.Empty, Round(DayCloseScope.ToDecimal(row["Total"])));
            }

            return result;
        }

        /// <summary>
        /// The number of documents and their total per document type and series (KeyId,
        /// Description, SerieId, SerieDescription, QNT, Total).
        /// </summary>
        public DataTable GetDailyTotalDocumentsBySeries(DateTime from, DateTime to, TipoFecho type, int filter)
        {
            var scope = DayCloseScope.Create(from, to, type, filter);
            var result = NewTable(("KeyId", typeof(string)), ("Description", typeof(string)), ("SerieId", typeof(int)),
                ("SerieDescription", typeof(string)), ("QNT", typeof(int)), ("Total", typeof(decimal)));

            DataTable table = _db.GetDataTable($@"SELECT t.KeyId AS KeyId, t.Description AS Description, h.SerieId AS SerieId, s.Description AS SerieDescription,
                    COUNT(*) AS Documents, SUM({DayCloseScope.SignOfType} * h.Total) AS Total
                FROM DocumentsHeaders h
                JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId
                LEFT JOIN XConfigDocumentsSeries s ON s.Id = h.SerieId
                WHERE t.DocumentType = 0 AND IFNULL(h.Deleted, 0) = 0 AND {scope.SessionDocumentCondition("h")}
                GROUP BY t.KeyId, t.Description, h.SerieId, s.Description ORDER BY t.KeyId, h.SerieId", scope.Parameters(_db));
            foreach (DataRow row in Rows(table))
            {
                result.Rows.Add(DayCloseScope.ToText(row["KeyId"]), DayCloseScope.ToText(row["Description"]), DayCloseScope.ToInt(row["SerieId"]),
                    DayCloseScope.ToText(row["SerieDescription"]), DayCloseScope.ToInt(row["Documents"]), Round(DayCloseScope.ToDecimal(row["Total"])));
            }

            return result;
        }

        /// <summary>
        /// The numbers issued per document type and series: KeyId, SerieId, FirstNumber, LastNumber
        /// and QNT (documents).
        /// </summary>
        public DataTable GetDailyDocumentsSeries(DateTime from, DateTime to, TipoFecho type, int filter)
        {
            var scope = DayCloseScope.Create(from, to, type, filter);
            var result = NewTable(("KeyId", typeof(string)), ("SerieId", typeof(int)), ("FirstNumber", typeof(int)), ("LastNumber", typeof(int)), ("QNT", typeof(int)));

            DataTable table = _db.GetDataTable($@"SELECT t.KeyId AS KeyId, h.SerieId AS SerieId, MIN(h.Number) AS FirstNumber, MAX(h.Number) AS LastNumber, COUNT(*) AS Documents
                FROM DocumentsHeaders h
                JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId
                WHERE t.DocumentType = 0 AND {scope.SessionDocumentCondition("h")}
                GROUP BY t.KeyId, h.SerieId ORDER BY t.KeyId, h.SerieId", scope.Parameters(_db));
            foreach (DataRow row in Rows(table))
            {
                result.Rows.Add(DayCloseScope.ToText(row["KeyId"]), DayCloseScope.ToInt(row["SerieId"]), DayCloseScope.ToInt(row["FirstNumber"]),
                    DayCloseScope.ToInt(row["LastNumber"]), DayCloseScope.ToInt(row["Documents"]));
            }

            return result;
        }

        /// <summary>
        /// The lines given away: offered (IsOffer) or at a 100% discount. ItemKeyId, Description,
        /// QNT and Total: what they would have cost.
        /// </summary>
        public DataTable GetDailyTotalOffers(DateTime from, DateTime to, TipoFecho type, int filter)
        {
            var scope = DayCloseScope.Create(from, to, type, filter);
            var result = NewTable(("ItemKeyId", typeof(string)), ("Description", typeof(string)), ("QNT", typeof(decimal)), ("Total", typeof(decimal)));

            DataTable table = _db.GetDataTable($@"SELECT b.ItemKeyId AS ItemKeyId, MAX(b.ItemDescription) AS Description, SUM(b.Quantity) AS Quantity,
                    SUM(b.Quantity * b.RetailPrice) AS Total
                FROM DocumentsBodys b
                JOIN XConfigDocumentsTypes t ON t.Id = b.DocumentTypeId
                WHERE t.DocumentType = 0 AND t.CashierFlow = 1 AND IFNULL(b.Deleted, 0) = 0 AND {scope.LineCondition("b")}
                  AND (IFNULL(b.IsOffer, 0) <> 0 OR (b.TotalAmount = 0 AND b.RetailPrice > 0))
                GROUP BY b.ItemKeyId ORDER BY b.ItemKeyId", scope.Parameters(_db));
            foreach (DataRow row in Rows(table))
            {
                result.Rows.Add(DayCloseScope.ToText(row["ItemKeyId"]), DayCloseScope.ToText(row["Description"]),
                    DayCloseScope.ToDecimal(row["Quantity"]), Round(DayCloseScope.ToDecimal(row["Total"])));
            }

            return result;
        }

        /// <summary>
        /// The discounts per employee who closed the sale: UserId, CloseUserName, TotalDiscounts
        /// (line and header discounts), Total (charged) and OriginalTotal (before the discounts).
        /// </summary>
        public DataTable GetDailyDiscountByUser(DateTime from, DateTime to, TipoFecho type, int filter)
        {
            var scope = DayCloseScope.Create(from, to, type, filter);
            var result = NewTable(("UserId", typeof(int)), ("CloseUserName", typeof(string)), ("TotalDiscounts", typeof(decimal)),
                ("Total", typeof(decimal)), ("OriginalTotal", typeof(decimal)));

            string sign = DayCloseScope.SignOfType;
            DataTable table = _db.GetDataTable($@"SELECT b.CloseUserId AS UserId,
                    SUM({sign} * (IFNULL(b.TotalDiscounts, 0) + IFNULL(b.HeaderDiscountAmount, 0))) AS Discounts,
                    SUM({sign} * b.TotalAmount) AS Total
                FROM DocumentsBodys b
                JOIN XConfigDocumentsTypes t ON t.Id = b.DocumentTypeId
                WHERE t.DocumentType = 0 AND IFNULL(b.Deleted, 0) = 0 AND {scope.LineCondition("b")}
                  AND (IFNULL(b.TotalDiscounts, 0) <> 0 OR IFNULL(b.HeaderDiscountAmount, 0) <> 0)
                GROUP BY b.CloseUserId ORDER BY b.CloseUserId", scope.Parameters(_db));
            foreach (DataRow row in Rows(table))
            {
                int user = DayCloseScope.ToInt(row["UserId"]);
                decimal discounts = Round(DayCloseScope.ToDecimal(row["Discounts"]));
                decimal total = Round(DayCloseScope.ToDecimal(row["Total"]));
                result.Rows.Add(user, UserName(user), discounts, total, total + discounts);
            }

            return result;
        }

        /// <summary>
        /// The people served: NumberPersons (of the documents that say how many), Average (their
        /// total a person) and Total.
        /// </summary>
        public DataTable GetDailyAveragePeople(DateTime from, DateTime to, TipoFecho type, int filter)
        {
            var scope = DayCloseScope.Create(from, to, type, filter);
            var result = NewTable(("NumberPersons", typeof(int)), ("Average", typeof(decimal)), ("Total", typeof(decimal)));

            DataRow row = _db.GetDataRow($@"SELECT SUM(h.NumberPersons) AS Persons, SUM({DayCloseScope.SignOfType} * h.Total) AS Total
                FROM DocumentsHeaders h JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId
                WHERE t.DocumentType = 0 AND IFNULL(h.Deleted, 0) = 0 AND IFNULL(h.NumberPersons, 0) > 0 AND {scope.SessionDocumentCondition("h")}",
                scope.Parameters(_db));
            int persons = DayCloseScope.ToInt(row?["Persons"]);
            decimal total = Round(DayCloseScope.ToDecimal(row?["Total"]));
            if (persons > 0)
            {
                result.Rows.Add(persons, Round(total / persons), total);
            }

            return result;
        }

        /// <summary>
        /// The items taken in or out of the cashier as sales lines (CashIn and CashOut items) per
        /// employee: Numero, Nome, ItemKeyId, Description, QNT, Total.
        /// </summary>
        public DataTable GetDailyTotalCashierProductsByEmployee(DateTime from, DateTime to, TipoFecho type, int filter)
        {
            var scope = DayCloseScope.Create(from, to, type, filter);
            var result = NewTable(("Numero", typeof(int)), ("Nome", typeof(string)), ("ItemKeyId", typeof(string)), ("Description", typeof(string)),
                ("QNT", typeof(decimal)), ("Total", typeof(decimal)));

            DataTable table = _db.GetDataTable($@"SELECT b.CloseUserId AS UserId, b.ItemKeyId AS ItemKeyId, MAX(b.ItemDescription) AS Description,
                    SUM({DayCloseScope.SignOfType} * b.Quantity) AS Quantity, SUM({DayCloseScope.SignOfType} * b.TotalAmount) AS Total
                FROM DocumentsBodys b
                JOIN XConfigDocumentsTypes t ON t.Id = b.DocumentTypeId
                WHERE t.DocumentType = 0 AND IFNULL(b.Deleted, 0) = 0 AND b.ItemType IN ({(int)ItemType.CashIn}, {(int)ItemType.CashOut}) AND {scope.LineCondition("b")}
                GROUP BY b.CloseUserId, b.ItemKeyId ORDER BY b.CloseUserId, b.ItemKeyId", scope.Parameters(_db));
            foreach (DataRow row in Rows(table))
            {
                int user = DayCloseScope.ToInt(row["UserId"]);
                result.Rows.Add(user, UserName(user), DayCloseScope.ToText(row["ItemKeyId"]), DayCloseScope.ToText(row["Description"]),
                    DayCloseScope.ToDecimal(row["Quantity"]), Round(DayCloseScope.ToDecimal(row["Total"])));
            }

            return result;
        }

        #endregion

        #region Cancellations

        /// <summary>
        /// The documents cancelled (UserId and UserName of who closed them, DocumentKeyId, SerieId,
        /// Number, CloseDate, CloseHour, Total).
        /// </summary>
        public DataTable GetDailyCanceledDocuments(DateTime from, DateTime to, TipoFecho type, int filter)
        {
            var scope = DayCloseScope.Create(from, to, type, filter);
            var result = NewTable(("UserId", typeof(int)), ("UserName", typeof(string)), ("DocumentKeyId", typeof(string)), ("SerieId", typeof(int)),
                ("Number", typeof(int)), ("CloseDate", typeof(string)), ("CloseHour", typeof(string)), ("Total", typeof(decimal)));

            DataTable table = _db.GetDataTable($@"SELECT h.CloseUserId AS UserId, t.KeyId AS KeyId, h.SerieId AS SerieId, h.Number AS Number,
                    h.CloseDate AS CloseDate, h.Total AS Total
                FROM DocHeadersCanceled h
                LEFT JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId
                WHERE {scope.SessionDocumentCondition("h", "DocBodysCanceled")}
                ORDER BY h.CloseDate", scope.Parameters(_db));
            foreach (DataRow row in Rows(table))
            {
                int user = DayCloseScope.ToInt(row["UserId"]);
                DateTime? closed = DayCloseScope.ToDate(row["CloseDate"]);
                result.Rows.Add(user, UserName(user), DayCloseScope.ToText(row["KeyId"]), DayCloseScope.ToInt(row["SerieId"]),
                    DayCloseScope.ToInt(row["Number"]), closed?.ToString("yyyy-MM-dd") ?? string.Empty, closed?.ToString("HH:mm") ?? string.Empty,
                    Round(DayCloseScope.ToDecimal(row["Total"])));
            }

            return result;
        }

        /// <summary>
        /// The lines taken off the tables before the bill (UserId and UserName of who took them off,
        /// BoardNumber, Hours, ItemKeyId, ItemDescription, Quantity, Total).
        /// </summary>
        public DataTable GetDailyCanceledProduts(DateTime from, DateTime to, TipoFecho type, int filter)
        {
            var scope = DayCloseScope.Create(from, to, type, filter);
            var result = NewTable(("UserId", typeof(int)), ("UserName", typeof(string)), ("BoardNumber", typeof(int)), ("Hours", typeof(string)),
                ("ItemKeyId", typeof(string)), ("ItemDescription", typeof(string)), ("Quantity", typeof(decimal)), ("Total", typeof(decimal)));

            DataTable table = _db.GetDataTable($@"SELECT d.CloseUserId AS UserId, d.SaleZoneAreaObjectId AS Board, d.DeletedDate AS DeletedDate,
                    d.CreationDate AS CreationDate, d.ItemKeyId AS ItemKeyId, d.ItemDescription AS ItemDescription, d.Quantity AS Quantity,
                    d.TotalAmount AS Total
                FROM DocumentsBodysDeleted d
                WHERE {scope.LineCondition("d")}
                ORDER BY d.DeletedDate", scope.Parameters(_db));
            foreach (DataRow row in Rows(table))
            {
                int user = DayCloseScope.ToInt(row["UserId"]);
                DateTime? when = DayCloseScope.ToDate(row["DeletedDate"]) ?? DayCloseScope.ToDate(row["CreationDate"]);
                result.Rows.Add(user, UserName(user), DayCloseScope.ToInt(row["Board"]), when?.ToString("HH:mm") ?? string.Empty,
                    DayCloseScope.ToText(row["ItemKeyId"]), DayCloseScope.ToText(row["ItemDescription"]),
                    Math.Abs(DayCloseScope.ToDecimal(row["Quantity"])), Math.Abs(Round(DayCloseScope.ToDecimal(row["Total"]))));
            }

            return result;
        }

        #endregion

        #region Checking account

        /// <summary>
        /// The sales documents sent to the customers' checking account as debit (CustomerKeyId,
        /// CustomerName, RegisterDate, ExpirationDate, KeyId, SeriesDescription, DocNumber, Total),
        /// with their total.
        /// </summary>
        public DataTable GetDailyCheckingAccountDebit(DateTime from, DateTime to, TipoFecho type, int filter, out decimal total)
        {
            return CheckingAccountMovements(from, to, type, filter, "D", out total);
        }

        /// <summary>
        /// As GetDailyCheckingAccountDebit, for the credits.
        /// </summary>
        public DataTable GetDailyCheckingAccountCredit(DateTime from, DateTime to, TipoFecho type, int filter, out decimal total)
        {
            return CheckingAccountMovements(from, to, type, filter, "C", out total);
        }

        private DataTable CheckingAccountMovements(DateTime from, DateTime to, TipoFecho type, int filter, string movementType, out decimal total)
        {
            var scope = DayCloseScope.Create(from, to, type, filter);
            var result = NewTable(("CustomerKeyId", typeof(string)), ("CustomerName", typeof(string)), ("RegisterDate", typeof(DateTime)),
                ("ExpirationDate", typeof(DateTime)), ("KeyId", typeof(string)), ("SeriesDescription", typeof(string)), ("DocNumber", typeof(int)),
                ("Total", typeof(decimal)));

            var parameters = scope.Parameters(_db).ToList();
            parameters.Add(_db.CreateParameter("@p_type", movementType));
            DataTable table = _db.GetDataTable($@"SELECT c.CustomerKeyId AS CustomerKeyId, c.CustomerName AS CustomerName, c.RegisterDate AS RegisterDate,
                    c.ExpirationDate AS ExpirationDate, t.KeyId AS KeyId, s.Description AS SeriesDescription, c.DocNumber AS DocNumber, c.Total AS Total
                FROM CheckingAccountCustomers c
                JOIN XConfigDocumentsTypes t ON t.Id = c.DocumentTypeId
                LEFT JOIN XConfigDocumentsSeries s ON s.Id = c.SerieId
                WHERE c.Type = @p_type AND t.DocumentType = 0
                  AND EXISTS (SELECT 1 FROM DocumentsBodys sb WHERE sb.DocumentTypeId = c.DocumentTypeId AND sb.SerieId = c.SerieId AND sb.Number = c.DocNumber AND {scope.LineCondition("sb")})
                ORDER BY c.RegisterDate, c.DocNumber", parameters.ToArray());

            total = 0;
            foreach (DataRow row in Rows(table))
            {
                decimal amount = Round(DayCloseScope.ToDecimal(row["Total"]));
                total += amount;
                result.Rows.Add(DayCloseScope.ToText(row["CustomerKeyId"]), DayCloseScope.ToText(row["CustomerName"]),
                    (object)DayCloseScope.ToDate(row["RegisterDate"]) ?? DBNull.Value, (object)DayCloseScope.ToDate(row["ExpirationDate"]) ?? DBNull.Value,
                    DayCloseScope.ToText(row["KeyId"]), DayCloseScope.ToText(row["SeriesDescription"]), DayCloseScope.ToInt(row["DocNumber"]), amount);
            }

            return result;
        }

        #endregion

        #region Cashier movements

        /// <summary>
        /// The cash movements of the cashier (payment types of the cash group) per kind of movement
        /// and currency: movtypename, currencydescription, subtotal (in the currency) and total (in
        /// the base currency). Money in counts positive, money out negative.
        /// </summary>
        public DataTable GetDailyCxMoneyMovements(DateTime from, DateTime to, TipoFecho type, int filter)
        {
            var result = NewTable(("movtypename", typeof(string)), ("currencydescription", typeof(string)), ("subtotal", typeof(decimal)), ("total", typeof(decimal)));

            var groups = LedgerMovements(from, to, type, filter)
                .Where(m => IsCash(m.PaymentTypeId))
                .GroupBy(m => (m.MovementType, m.CurrencyId))
                .OrderBy(g => g.Key.MovementType).ThenBy(g => g.Key.CurrencyId);
            foreach (var group in groups)
            {
                result.Rows.Add(MovementTypeName(group.Key.MovementType), CurrencyDescription(group.Key.CurrencyId),
                    Round(group.Sum(m => m.SignedAmount)), Round(group.Sum(m => m.BaseAmount)));
            }

            return result;
        }

        /// <summary>
        /// The movements made by hand at the cashier (opening, money in, money out, withdrawals),
        /// one a row: movtypename, username, paymenttypedescription, currencydescription, subtotal,
        /// total.
        /// </summary>
        public DataTable GetDailyCxMovements(DateTime from, DateTime to, TipoFecho type, int filter)
        {
            var result = NewTable(("movtypename", typeof(string)), ("username", typeof(string)), ("paymenttypedescription", typeof(string)),
                ("currencydescription", typeof(string)), ("subtotal", typeof(decimal)), ("total", typeof(decimal)));

            foreach (var movement in LedgerMovements(from, to, type, filter).Where(m => IsManualMovement(m.MovementType)))
            {
                result.Rows.Add(MovementTypeName(movement.MovementType), UserName(movement.UserId), PaymentTypeDescription(movement.PaymentTypeId),
                    CurrencyDescription(movement.CurrencyId), Round(movement.SignedAmount), Round(movement.BaseAmount));
            }

            return result;
        }

        /// <summary>
        /// Every movement of the cashier added up per kind of movement and payment type
        /// (movtypename, paymenttypedescription, total).
        /// </summary>
        public DataTable GetDailyCxMovementsGrouped(DateTime from, DateTime to, TipoFecho type, int filter)
        {
            var result = NewTable(("movtypename", typeof(string)), ("paymenttypedescription", typeof(string)), ("total", typeof(decimal)));

            var groups = LedgerMovements(from, to, type, filter)
                .GroupBy(m => (m.MovementType, m.PaymentTypeId))
                .OrderBy(g => g.Key.MovementType).ThenBy(g => g.Key.PaymentTypeId);
            foreach (var group in groups)
            {
                result.Rows.Add(MovementTypeName(group.Key.MovementType), PaymentTypeDescription(group.Key.PaymentTypeId), Round(group.Sum(m => m.BaseAmount)));
            }

            return result;
        }

        /// <summary>
        /// The money taken out of the cashier by hand (money out and withdrawals): movtypename,
        /// username, comments, total (a positive amount).
        /// </summary>
        public DataTable GetDailyCxOutingMovements(DateTime from, DateTime to, TipoFecho type, int filter)
        {
            var result = NewTable(("movtypename", typeof(string)), ("username", typeof(string)), ("comments", typeof(string)), ("total", typeof(decimal)));

            foreach (var movement in LedgerMovements(from, to, type, filter)
                .Where(m => m.MovementType == CashierMovementType.Outlet || m.MovementType == CashierMovementType.Depletion))
            {
                result.Rows.Add(MovementTypeName(movement.MovementType), UserName(movement.UserId), movement.Comments, Round(Math.Abs(movement.BaseAmount)));
            }

            return result;
        }

        /// <summary>
        /// For each cashier session closed on the days of the close, what was declared at its
        /// closing against what its movements say should be there, per declaration:
        /// accountsession, paymentdescription, currencydescription, sales (expected), declared and
        /// diff (declared less expected). A declaration of a payment type is held against that
        /// type's movements, one of a whole group against the group's.
        /// </summary>
        public DataTable GetDailyCxMovementsDiferences(DateTime from, DateTime to, TipoFecho type, int filter)
        {
            var scope = DayCloseScope.Create(from, to, type, filter);
            var result = NewTable(("accountsession", typeof(string)), ("paymentdescription", typeof(string)), ("currencydescription", typeof(string)),
                ("sales", typeof(decimal)), ("declared", typeof(decimal)), ("diff", typeof(decimal)));

            string userCondition = type == TipoFecho.CDIAEMPR && filter > 0 ? " AND IFNULL(cs.CloseSalesmanId, cs.SalesmanId) = @p_filter" : string.Empty;
            DataTable sessions = _db.GetDataTable($@"SELECT cs.Id AS Id, cs.Guid AS Guid, cs.CashierAccountId AS CashierAccountId, cs.StartDate AS StartDate,
                    cs.EndDate AS EndDate, a.Name AS Cashier
                FROM CashierAccountSession cs
                LEFT JOIN BusinessAccounts a ON a.Id = cs.CashierAccountId
                WHERE cs.EndDate IS NOT NULL AND date(cs.EndDate) >= date(@p_from) AND date(cs.EndDate) <= date(@p_to){userCondition}
                ORDER BY cs.EndDate", scope.Parameters(_db));

            foreach (DataRow session in Rows(sessions))
            {
                string guid = DayCloseScope.ToText(session["Guid"]);
                DateTime start = DayCloseScope.ToDate(session["StartDate"]) ?? DateTime.MinValue;
                DateTime end = DayCloseScope.ToDate(session["EndDate"]) ?? DateTime.MaxValue;
                int account = DayCloseScope.ToInt(session["CashierAccountId"]);
                string name = DayCloseScope.ToText(session["Cashier"]);
                string sessionCaption = string.IsNullOrEmpty(name) ? DayCloseScope.ToText(session["Id"]) : name + " (" + DayCloseScope.ToText(session["Id"]) + ")";

                List<LedgerMovement> movements = AccountMovements(account, start, end).Where(m => m.MovementType != CashierMovementType.Closing).ToList();
                DataTable declarations = _db.GetDataTable(
                    "SELECT PaymentTypeId, PaymentGroupId, CurrencyId, Amount, Description FROM CashierAccountSessionDeclarations WHERE CashierAccountSessionGuid = @p_guid",
                    _db.CreateParameter("@p_guid", guid));
                foreach (DataRow declaration in Rows(declarations))
                {
                    int paymentType = DayCloseScope.ToInt(declaration["PaymentTypeId"]);
                    int group = DayCloseScope.ToInt(declaration["PaymentGroupId"]);
                    int currency = DayCloseScope.ToInt(declaration["CurrencyId"]);
                    decimal declared = Round(DayCloseScope.ToDecimal(declaration["Amount"]));
                    decimal expected = Round(movements
                        .Where(m => paymentType != 0 ? m.PaymentTypeId == paymentType : PaymentGroup(m.PaymentTypeId) == group)
                        .Where(m => currency == 0 || group != (int)PaymentTypeGroup.Cash || m.CurrencyId == currency)
                        .Sum(m => m.BaseAmount));
                    string description = DayCloseScope.ToText(declaration["Description"]);
                    if (string.IsNullOrEmpty(description))
                        description = paymentType != 0 ? PaymentTypeDescription(paymentType) : ((PaymentTypeGroup)group).GetEnumDisplayName();
                    result.Rows.Add(sessionCaption, description, CurrencyDescription(currency == 0 ? GlobalVars.GlobalActualCurrency?.Id ?? 1 : currency),
                        expected, declared, declared - expected);
                }
            }

            return result;
        }

        #endregion

        #region Open tables and drawer

        /// <summary>
        /// The tables with lines still open (Id, Description, Total), by the close's filter.
        /// </summary>
        public DataTable GetOpenTables(TipoFecho type, int filter)
        {
            var scope = DayCloseScope.Create(DateTime.Today, DateTime.Today, type, filter);
            var result = NewTable(("Id", typeof(int)), ("Description", typeof(string)), ("Total", typeof(decimal)));

            DataTable table = _db.GetDataTable($@"SELECT o.SaleZoneAreaObjectId AS Id, SUM(o.TotalAmount + IFNULL(o.ServiceTaxValue, 0)) AS Total
                FROM TmpDocumentsTables o
                WHERE {scope.OpenLineCondition("o")}
                GROUP BY o.SaleZoneAreaObjectId ORDER BY o.SaleZoneAreaObjectId", scope.Parameters(_db));
            var tables = LoadNames("SELECT Id, Description FROM XConfigSaleZonesAreaObjects");
            foreach (DataRow row in Rows(table))
            {
                int id = DayCloseScope.ToInt(row["Id"]);
                result.Rows.Add(id, tables.TryGetValue(id, out string name) && !string.IsNullOrEmpty(name) ? name : id.ToString(),
                    Round(DayCloseScope.ToDecimal(row["Total"])));
            }

            return result;
        }

        /// <summary>
        /// What the open tables of GetOpenTables add up to.
        /// </summary>
        public decimal GetTotalOpen(TipoFecho type, int filter)
        {
            return GetOpenTables(type, filter).AsEnumerable().Sum(r => (decimal)r["Total"]);
        }

        /// <summary>
        /// How many times each user opened the drawer on the session day (UserId, UserName,
        /// Accesses), at the close's terminal on a terminal's close and by the close's employee on
        /// an employee's.
        /// </summary>
        public DataTable GetDrawerAccesses(DateTime sessionDate, TipoFecho type, int filter)
        {
            var scope = DayCloseScope.Create(sessionDate, sessionDate, type, filter);
            var result = NewTable(("UserId", typeof(int)), ("UserName", typeof(string)), ("Accesses", typeof(int)));

            string condition = string.Empty;
            if (filter > 0 && (type == TipoFecho.CDIA || type == TipoFecho.CDIATERMINAL))
                condition = " AND d.TerminalId = @p_filter";
            else if (filter > 0 && type == TipoFecho.CDIAEMPR)
                condition = " AND d.UserId = @p_filter";

            DataTable table = _db.GetDataTable($@"SELECT d.UserId AS UserId, COUNT(*) AS Accesses FROM DrawerControl d
                WHERE date(d.SessionDate) >= date(@p_from) AND date(d.SessionDate) <= date(@p_to){condition}
                GROUP BY d.UserId ORDER BY d.UserId", scope.Parameters(_db));
            foreach (DataRow row in Rows(table))
            {
                int user = DayCloseScope.ToInt(row["UserId"]);
                result.Rows.Add(user, UserName(user), DayCloseScope.ToInt(row["Accesses"]));
            }

            return result;
        }

        #endregion

        #region Confirmation

        /// <summary>
        /// The caption of the close (its name and, for a partial one, what it is of), printed at the
        /// head of the report, and the question put before it is printed, with its total (and,
        /// where they apply, the delivery and service tax parts, the employee's sales and the
        /// tables still open).
        /// </summary>
        public Tuple<string, string> GetDailyPrintConfirmationMessage(TipoFecho type, decimal total, decimal totalServices, decimal totalWithoutServices,
            decimal openTotal, decimal totalDeliverySales, decimal totalDeliveryTaxes, int filterParameter, decimal totalEmployeeCloseSales)
        {
            string caption = type.GetEnumDisplayName();
            switch (type)
            {
                case TipoFecho.FTURNO:
                case TipoFecho.CTURNO:
                    caption += " " + filterParameter;
                    break;
                case TipoFecho.CDIAEMPR:
                    caption += ": " + UserName(filterParameter);
                    break;
                case TipoFecho.CDIA:
                case TipoFecho.CDIATERMINAL:
                    caption += ": " + TerminalDescription(filterParameter);
                    break;
                case TipoFecho.CDIABAR:
                    caption += " " + filterParameter;
                    break;
            }

            string mask = "{0:" + (GlobalVars.GlobalActualCurrency?.MaskCurrency(false, true) ?? "0.00") + "}";
            var lines = new List<string> { Language.Translate(14202) + ": " + string.Format(mask, total) };
            if (totalServices != 0)
            {
                lines.Add(Language.Translate(14204) + ": " + string.Format(mask, totalWithoutServices));
                lines.Add(Language.Translate(14205) + ": " + string.Format(mask, totalServices));
            }
            if (totalDeliverySales != 0 || totalDeliveryTaxes != 0)
            {
                lines.Add(Language.Translate(20168) + ": " + string.Format(mask, totalDeliverySales));
                lines.Add(Language.Translate(20169) + ": " + string.Format(mask, totalDeliveryTaxes));
            }
            if (type == TipoFecho.CDIAEMPR)
                lines.Add(UserName(filterParameter) + ": " + string.Format(mask, totalEmployeeCloseSales));
            if (openTotal != 0)
                lines.Add("Mesas abertas: " + string.Format(mask, openTotal));
            lines.Add("Confirma o fecho?");

            return Tuple.Create(caption, string.Join("\n", lines));
        }

        #endregion

        #region Helpers

        private DataTable Payments(DayCloseScope scope)
        {
            string sign = DayCloseScope.SignOfType;
            return _db.GetDataTable($@"SELECT h.Terminal AS Terminal, p.PaymentTypeId AS PaymentTypeId, {sign} AS Flow, {sign} * p.Total AS Amount
                FROM InvoicePaymentDetails p
                JOIN DocumentsHeaders h ON h.DocumentTypeId = p.DocumentTypeId AND h.SerieId = p.SerieId AND h.Number = p.InvoiceNumber
                JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId
                WHERE t.DocumentType = 0 AND IFNULL(h.Deleted, 0) = 0 AND {scope.SessionDocumentCondition("h")}
                UNION ALL
                SELECT h.Terminal AS Terminal, h.PaymentType AS PaymentTypeId, {sign} AS Flow, {sign} * h.Total AS Amount
                FROM DocumentsHeaders h
                JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId
                WHERE t.DocumentType = 0 AND IFNULL(h.Deleted, 0) = 0 AND {scope.SessionDocumentCondition("h")}
                  AND NOT EXISTS (SELECT 1 FROM InvoicePaymentDetails x WHERE x.DocumentTypeId = h.DocumentTypeId AND x.SerieId = h.SerieId AND x.InvoiceNumber = h.Number)",
                scope.Parameters(_db)) ?? new DataTable();
        }

        private DataTable ReceiptPayments(DayCloseScope scope)
        {
            string terminalCondition = string.Empty;
            if (scope.Filter > 0 && (scope.Type == TipoFecho.CDIA || scope.Type == TipoFecho.CDIATERMINAL))
                terminalCondition = " AND r.Terminal = @p_filter";
            else if (scope.Filter > 0 && (scope.Type == TipoFecho.FTURNO || scope.Type == TipoFecho.CTURNO))
                terminalCondition = " AND r.Shift = @p_filter";
            else if (scope.Filter > 0 && scope.Type == TipoFecho.CDIAEMPR)
                terminalCondition = " AND r.CreationUserId = @p_filter";

            return _db.GetDataTable($@"SELECT IFNULL(r.Terminal, 0) AS Terminal, p.PaymentTypeId AS PaymentTypeId, p.NetAmount AS Amount
                FROM ReceiptsPaymentDetails p
                JOIN ReceiptsHeaders r ON r.Guid = p.DocumentGuid
                WHERE IFNULL(r.Deleted, 0) = 0 AND date(r.CreationDate) >= date(@p_from) AND date(r.CreationDate) <= date(@p_to){terminalCondition}",
                scope.Parameters(_db)) ?? new DataTable();
        }

        /// <summary>
        /// The lines of the sales documents of the close, grouped: select and group are the key
        /// columns, sums the aggregates.
        /// </summary>
        private DataTable SalesLines(DayCloseScope scope, string keys, string sums, string groupBy, bool excludeCashierDocuments)
        {
            string cashier = excludeCashierDocuments ? " AND t.InvoiceType <> 'CAS'" : string.Empty;
            return _db.GetDataTable($@"SELECT {keys}, {sums}
                FROM DocumentsBodys b
                JOIN XConfigDocumentsTypes t ON t.Id = b.DocumentTypeId
                WHERE t.DocumentType = 0 AND IFNULL(b.Deleted, 0) = 0{cashier} AND {scope.LineCondition("b")}
                GROUP BY {groupBy} ORDER BY {groupBy}", scope.Parameters(_db));
        }

        private sealed class LedgerMovement
        {
            public CashierMovementType MovementType;
            public int PaymentTypeId;
            public int CurrencyId;
            public int UserId;
            public string Comments;
            public decimal SignedAmount;
            public decimal BaseAmount;
        }

        private IEnumerable<LedgerMovement> LedgerMovements(DateTime from, DateTime to, TipoFecho type, int filter)
        {
            var scope = DayCloseScope.Create(from, to, type, filter);
            DataTable table = _db.GetDataTable($@"SELECT l.MovementType, l.BalanceType, l.Amount, l.CurrencyId, l.CurrencyRate, l.PaymentTypeId, l.CreationUserId, l.Comments
                FROM BusinessAccountLedger l
                JOIN BusinessAccounts a ON a.Id = l.BusinessAccountId
                WHERE a.Type = {(int)BusinessAccountType.Cashier} AND {scope.LedgerCondition("l")}
                ORDER BY l.CreationDate, l.Id", scope.Parameters(_db));
            return ToMovements(table);
        }

        private IEnumerable<LedgerMovement> AccountMovements(int accountId, DateTime start, DateTime end)
        {
            DataTable table = _db.GetDataTable(@"SELECT l.MovementType, l.BalanceType, l.Amount, l.CurrencyId, l.CurrencyRate, l.PaymentTypeId, l.CreationUserId, l.Comments
                FROM BusinessAccountLedger l
                WHERE l.BusinessAccountId = @p_account AND l.CreationDate >= @p_start AND l.CreationDate <= @p_end
                ORDER BY l.CreationDate, l.Id",
                _db.CreateParameter("@p_account", accountId), _db.CreateParameter("@p_start", start), _db.CreateParameter("@p_end", end));
            return ToMovements(table);
        }

        private static IEnumerable<LedgerMovement> ToMovements(DataTable table)
        {
            foreach (DataRow row in Rows(table))
            {
                decimal rate = DayCloseScope.ToDecimal(row["CurrencyRate"]);
                decimal amount = DayCloseScope.ToDecimal(row["Amount"]);
                if (DayCloseScope.ToInt(row["BalanceType"]) == (int)BalanceTypes.credit)
                    amount = -amount;
                yield return new LedgerMovement
                {
                    MovementType = (CashierMovementType)DayCloseScope.ToInt(row["MovementType"]),
                    PaymentTypeId = DayCloseScope.ToInt(row["PaymentTypeId"]),
                    CurrencyId = DayCloseScope.ToInt(row["CurrencyId"]),
                    UserId = DayCloseScope.ToInt(row["CreationUserId"]),
                    Comments = DayCloseScope.ToText(row["Comments"]),
                    SignedAmount = amount,
                    BaseAmount = rate != 0 ? amount / rate : amount
                };
            }
        }

        private static bool IsManualMovement(CashierMovementType type)
        {
            return type == CashierMovementType.Opening || type == CashierMovementType.Inlet || type == CashierMovementType.Outlet
                || type == CashierMovementType.Depletion;
        }

        private static bool IsCash(int paymentTypeId)
        {
            return paymentTypeId == 0 || PaymentGroup(paymentTypeId) == (int)PaymentTypeGroup.Cash;
        }

        private static int PaymentGroup(int paymentTypeId)
        {
            return GlobalVars.GlobalListPaymentType?.FirstOrDefault(x => x.Id == paymentTypeId)?.Group ?? (int)PaymentTypeGroup.Cash;
        }

        private static string MovementTypeName(CashierMovementType type)
        {
            return type.GetEnumDisplayName();
        }

        private static string PaymentTypeDescription(int paymentTypeId)
        {
            return GlobalVars.GlobalListPaymentType?.FirstOrDefault(x => x.Id == paymentTypeId)?.Description ?? string.Empty;
        }

        private static string CurrencyDescription(int currencyId)
        {
            return GlobalVars.GlobalCurrencyList?.FirstOrDefault(x => x.Id == currencyId)?.Description ?? string.Empty;
        }

        private static string UserName(int userId)
        {
            return GlobalVars.GlobalListEmployee?.FirstOrDefault(x => x.Id == userId)?.Name ?? string.Empty;
        }

        private string TerminalDescription(int terminal)
        {
            var names = _terminals ?? (_terminals = LoadNames("SELECT Id, Description FROM XConfigTerminals"));
            return names.TryGetValue(terminal, out string name) ? name : string.Empty;
        }

        private Dictionary<int, string> _terminals;

        private Dictionary<int, string> LoadNames(string sql)
        {
            var names = new Dictionary<int, string>();
            foreach (DataRow row in Rows(_db.GetDataTable(sql)))
                names[DayCloseScope.ToInt(row[0])] = DayCloseScope.ToText(row[1]);
            return names;
        }

        /// <summary>
        /// A key that sorts as the keys are read: a numeric key right-aligned so that 2 comes
        /// before 10, any other as it is.
        /// </summary>
        private static string SortKey(string key)
        {
            key = key ?? string.Empty;
            return key.Length > 0 && key.All(char.IsDigit) ? key.PadLeft(25, '0') : key;
        }

        private static decimal Round(decimal value)
        {
            return Math.Round(value, 2, MidpointRounding.AwayFromZero);
        }

        private static IEnumerable<DataRow> Rows(DataTable table)
        {
            return table == null ? Enumerable.Empty<DataRow>() : table.Rows.Cast<DataRow>();
        }

        internal static DataTable NewTable(params (string name, Type type)[] columns)
        {
            var table = new DataTable();
            foreach (var column in columns)
                table.Columns.Add(column.name, column.type);
            return table;
        }

        #endregion
    }
}
