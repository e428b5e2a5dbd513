using System;
using System.Data;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    /// <summary>
    /// The head figures of a close report (FDIA: day close) and its tables of totals: the documents
    /// issued (how many, the first and the last), what the cashier took in, the people served,
    /// the row of sums under each table and the table of the sales totals. The period and filter
    /// are those of DayCloseManager.
    /// </summary>
    public class FDiaBO
    {
        private static FDiaBO _instance;
        private readonly DbUniversal _db;

        public FDiaBO() : this(null)
        {
        }

        public FDiaBO(DbUniversal context)
        {
            _db = context ?? Db.CurrentDatabase;
        }

        /// <summary>
        /// An instance on the current database, made on first use.
        /// </summary>
        public static FDiaBO GetInstance()
        {
            return _instance ?? (_instance = new FDiaBO());
        }

        private DbUniversal Context => _db ?? Db.CurrentDatabase;

        /// <summary>
        /// Whether any sales line was sold on the session day.
        /// </summary>
        public bool HasDocumentsInSession(DateTime sessionDate)
        {
            var scope = DayCloseScope.Create(sessionDate, sessionDate, TipoFecho.FDIA, 0);
            object count = Context.ExecuteScalarCommand($@"SELECT COUNT(*) FROM DocumentsBodys b
                JOIN XConfigDocumentsTypes t ON t.Id = b.DocumentTypeId
                WHERE t.DocumentType = 0 AND {scope.LineCondition("b")}", scope.Parameters(Context));
            return DayCloseScope.ToInt(count) > 0;
        }

        /// <summary>
        /// One row: TotalDocuments (the sales documents of the close), FirstNumber and LastNumber
        /// (the first and the last issued, as "FS 1/12") and FirstHour and LastHour (when they were
        /// closed, HH:mm).
        /// </summary>
        public DataRow GetFirstAndLastDocument(DateTime from, DateTime to, TipoFecho type, int filter)
        {
            var scope = DayCloseScope.Create(from, to, type, filter);
            var result = DayCloseManager.NewTable(("TotalDocuments", typeof(int)), ("FirstNumber", typeof(string)), ("LastNumber", typeof(string)),
                ("FirstHour", typeof(string)), ("LastHour", typeof(string)));
            DataRow summary = result.NewRow();
            result.Rows.Add(summary);

            DataTable documents = Context.GetDataTable($@"SELECT t.KeyId AS KeyId, h.SerieId AS SerieId, h.Number AS Number, h.CloseDate AS CloseDate
                FROM DocumentsHeaders h JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId
                WHERE t.DocumentType = 0 AND t.CashierFlow <> 0 AND {scope.SessionDocumentCondition("h")}
                ORDER BY h.CloseDate, h.Id", scope.Parameters(Context));

            summary["TotalDocuments"] = documents?.Rows.Count ?? 0;
            if (documents != null && documents.Rows.Count > 0)
            {
                DataRow first = documents.Rows[0];
                DataRow last = documents.Rows[documents.Rows.Count - 1];
                summary["FirstNumber"] = DocumentNumber(first);
                summary["LastNumber"] = DocumentNumber(last);
                summary["FirstHour"] = DayCloseScope.ToDate(first["CloseDate"])?.ToString("HH:mm") ?? (object)DBNull.Value;
                summary["LastHour"] = DayCloseScope.ToDate(last["CloseDate"])?.ToString("HH:mm") ?? (object)DBNull.Value;
            }

            return summary;
        }

        /// <summary>
        /// What the cashier took in during the close, leaving out what went to the customers'
        /// checking account: the sales paid in cash (net of change), the checking account debts
        /// paid in (receipts), the sales paid by card and those paid otherwise. Their sum is the
        /// cashier's total.
        /// </summary>
        public void GetTotalSalesNoCC(DateTime from, DateTime to, TipoFecho type, int filter, out decimal cash, out decimal receipts, out decimal cards, out decimal others)
        {
            cash = receipts = cards = others = 0;
            var manager = new DayCloseManager(Context);
            DataTable payments = manager.GetPaymentResume(from, to, type, filter);

            foreach (DataRow row in payments.Rows)
            {
                int paymentTypeId = DayCloseScope.ToInt(row["PaymentTypeId"]);
                PaymentTypeBE paymentType = GlobalVars.GlobalListPaymentType?.FirstOrDefault(x => x.Id == paymentTypeId);
                receipts += DayCloseScope.ToDecimal(row["ReceiptTotal"]);
                if (paymentType != null && paymentType.SendToCheckingAccount)
                    continue;

                decimal amount = DayCloseScope.ToDecimal(row["Total"]);
                switch ((PaymentTypeGroup)(paymentType?.Group ?? (int)PaymentTypeGroup.Cash))
                {
                    case PaymentTypeGroup.Cash:
                        cash += amount;
                        break;
                    case PaymentTypeGroup.Card:
                        cards += amount;
                        break;
                    default:
                        others += amount;
                        break;
                }
            }
        }

        /// <summary>
        /// How many people the sales documents of the close served.
        /// </summary>
        public void GetDailyTotalPersons(DateTime from, DateTime to, TipoFecho type, int filter, out int totalPersons)
        {
            var scope = DayCloseScope.Create(from, to, type, filter);
            object persons = Context.ExecuteScalarCommand($@"SELECT SUM(h.NumberPersons) FROM DocumentsHeaders h
                JOIN XConfigDocumentsTypes t ON t.Id = h.DocumentTypeId
                WHERE t.DocumentType = 0 AND t.CashierFlow = 1 AND IFNULL(h.Deleted, 0) = 0 AND {scope.SessionDocumentCondition("h")}",
                scope.Parameters(Context));
            totalPersons = DayCloseScope.ToInt(persons);
        }

        /// <summary>
        /// The row of sums under a report table: a table of the same columns with one row, the sum
        /// of each numeric column (amounts and quantities; identifiers such as Terminal, Numero or
        /// the *Id columns are not summed) and the other columns empty.
        /// </summary>
        public DataTable GetDataTableSumatory(DataTable table)
        {
            var result = new DataTable();
            if (table == null)
                return result;

            foreach (DataColumn column in table.Columns)
                result.Columns.Add(column.ColumnName, IsSummed(column) ? typeof(decimal) : typeof(string));

            DataRow sums = result.NewRow();
            foreach (DataColumn column in table.Columns)
            {
                if (IsSummed(column))
                    sums[column.ColumnName] = table.AsEnumerable().Sum(r => DayCloseScope.ToDecimal(r[column]));
                else
                    sums[column.ColumnName] = string.Empty;
            }
            result.Rows.Add(sums);
            return result;
        }

        private static bool IsSummed(DataColumn column)
        {
            Type type = column.DataType;
            bool numeric = type == typeof(decimal) || type == typeof(double) || type == typeof(float) || type == typeof(int) || type == typeof(long)
                || type == typeof(short);
            if (!numeric)
                return false;

            string name = column.ColumnName;
            return !(name.EndsWith("Id", StringComparison.OrdinalIgnoreCase) || name.Equals("Terminal", StringComparison.OrdinalIgnoreCase)
                || name.Equals("Numero", StringComparison.OrdinalIgnoreCase) || name.Equals("ID", StringComparison.OrdinalIgnoreCase)
                || name.Equals("Number", StringComparison.OrdinalIgnoreCase) || name.Equals("BoardNumber", StringComparison.OrdinalIgnoreCase)
                || name.EndsWith("Number", StringComparison.OrdinalIgnoreCase) || name.Equals("ItemSortLevel", StringComparison.OrdinalIgnoreCase)
                || name.Equals("ItemType", StringComparison.OrdinalIgnoreCase) || name.Equals("TaxValue", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The table of the sales totals of a close (Description, Total): in Brazil the sales
        /// without and with the service tax, then the delivery sales and fees, the total sales, the
        /// cashier's total and the cashier documents' total.
        /// </summary>
        public static DataTable CreateSumsTable(decimal totalCashier, decimal totalWithoutServices, decimal totalSales, decimal totalServices,
            decimal totalDeliveryTaxes, decimal totalDeliverySales, decimal totalSalesCashierDocuments)
        {
            var table = DayCloseManager.NewTable(("Description", typeof(string)), ("Total", typeof(string)));
            if (SolroMex.ClientCountryCode == 55)
            {
                table.Rows.Add(Language.Translate(14204), totalWithoutServices.ToString());
                table.Rows.Add(Language.Translate(14205), totalServices.ToString());
            }

            table.Rows.Add(Language.Translate(20168), totalDeliverySales.ToString());
            table.Rows.Add(Language.Translate(20169), totalDeliveryTaxes.ToString());
            table.Rows.Add(Language.Translate(14202), totalSales.ToString());
            table.Rows.Add(Language.Translate(14203), totalCashier.ToString());
            table.Rows.Add(Language.Translate(46980), totalSalesCashierDocuments.ToString());
            return table;
        }

        private static string DocumentNumber(DataRow row)
        {
            return $"{DayCloseScope.ToText(row["KeyId"])} {DayCloseScope.ToInt(row["SerieId"])}/{DayCloseScope.ToInt(row["Number"])}";
        }
    }
}
