using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Keeps the fiscal records before the database is reset (Portugal and Angola keep the documents
    /// issued): each table of documents, receipts, their payments and relations, and the series
    /// counters is copied into a table of its own name followed by "History", made on first use
    /// with the same columns (columns the table gains later are added to it).
    /// </summary>
    public class ClearAllDataHistoryProvider
    {
        /// <summary>The tables copied.</summary>
        public static readonly string[] FiscalTables =
        {
            "DocumentsHeaders", "DocumentsBodys", "InvoicePaymentDetails", "DocHeadersCanceled", "DocBodysCanceled",
            "DocHeadersManual", "DocBodysManual", "ReceiptsHeaders", "ReceiptsBodys", "ReceiptsPaymentdetails",
            "ReceiptsTaxdetails", "documentsrelations", "documentsreferences", "XConfigDocumentsCounters"
        };

        private readonly DbUniversal _currentDb;

        public ClearAllDataHistoryProvider() : this(Db.CurrentDatabase)
        {
        }

        public ClearAllDataHistoryProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public static string HistoryTable(string table) => table + "History";

        /// <summary>
        /// Copies the rows of every fiscal table into its history table, all of them or none (the
        /// copy runs in one transaction); false, with the cause logged, when they could not be
        /// copied, so that nothing is cleared.
        /// </summary>
        public bool MoveToHistoryTable()
        {
            DbUniversal db = _currentDb.Clone();
            var copies = new List<string>();
            try
            {
                foreach (string table in FiscalTables)
                {
                    copies.Add(PrepareHistoryTable(db, table));
                }

                db.StartTransaction();
                try
                {
                    foreach (string copy in copies)
                    {
                        db.ExecuteCommand(copy);
                    }

                    db.CommitTransaction();
                }
                catch
                {
                    db.RollbackTransaction();
                    throw;
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Makes the history table of table (or adds the columns it lacks) and gives the command that
        /// copies the rows into it.
        /// </summary>
        private static string PrepareHistoryTable(DbUniversal db, string table)
        {
            string history = HistoryTable(table);
            db.ExecuteCommand($"CREATE TABLE IF NOT EXISTS {history} AS SELECT * FROM {table} WHERE 1 = 0;");

            List<string> columns = Columns(db, table);
            List<string> historyColumns = Columns(db, history);
            foreach (string column in columns.Where(c => !historyColumns.Contains(c, StringComparer.OrdinalIgnoreCase)))
            {
                db.ExecuteCommand($"ALTER TABLE {history} ADD COLUMN {column} TEXT;");
            }

            string list = string.Join(", ", columns);
            return $"INSERT INTO {history} ({list}) SELECT {list} FROM {table};";
        }

        private static List<string> Columns(DbUniversal db, string table)
        {
            DataTable empty = db.GetDataTable($"SELECT * FROM {table} WHERE 1 = 0;");
            return empty == null ? new List<string>() : empty.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
        }
    }
}
