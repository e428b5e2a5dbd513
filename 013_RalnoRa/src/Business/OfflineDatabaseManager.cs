using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>The step an offline database operation reached (OfflineDatabaseManager.StatusChanged).</summary>
    public class OfflineProgressArgs : EventArgs
    {
        public OfflineProgressArgs(OfflineDatabaseManager.ProgressStatus status)
        {
            Status = status;
        }

        public OfflineDatabaseManager.ProgressStatus Status { get; private set; }
    }

    /// <summary>
    /// The terminal's offline copy of the company database: "&lt;DbName&gt;_offline" on this machine's
    /// MySQL server (IniFile.OfflineDbPort, OfflineDbUser, OfflineDbPassword), which Db.Configure
    /// connects to when the terminal is started offline. InitializeOfflineDatabase makes the copy
    /// with the program's structure, Start fills it with the company's data, and
    /// ExportOfflineDocuments sends the documents issued offline to the company database.
    /// </summary>
    public class OfflineDatabaseManager
    {
        public enum ProgressStatus
        {
            Started,
            ConnectingOffline,
            CreatingDatabase,
            ConnectingOnline,
            CopyingData,
            ExportingDocuments,
            Successful,
            OfflineDatabaseUnavailable,
            OnlineDatabaseUnavailable,
            PendingOfflineDocuments,
            Failed
        }

        /// <summary>
        /// The tables of the documents: the offline copy keeps only the ones issued offline, which
        /// ExportOfflineDocuments moves to the company database; Start copies every other table.
        /// </summary>
        private static readonly string[] DocumentTables =
        {
            "DocumentsHeaders", "DocumentsBodys", "DocHeadersManual", "DocBodysManual", "DocHeadersCanceled", "DocBodysCanceled",
            "DocumentsBodysDeleted", "DocumentsBodysExtraInfo", "DocumentsHeadersExtraData", "DocumentsReferences", "DocumentsRelations",
            "InvoicePaymentDetails", "ReceiptsHeaders", "ReceiptsBodys", "ReceiptsPaymentDetails", "ReceiptsTaxDetails"
        };

        private static readonly string[] HeaderTables = { "DocumentsHeaders", "DocHeadersManual", "DocHeadersCanceled", "ReceiptsHeaders" };

        public static event EventHandler<OfflineProgressArgs> StatusChanged;

        private ProgressStatus _status;

        /// <summary>The last step reached; Successful once an operation ended well.</summary>
        public ProgressStatus Status
        {
            get { return _status; }
            private set
            {
                _status = value;
                var handler = StatusChanged;
                if (handler != null) handler(this, new OfflineProgressArgs(value));
            }
        }

        public static string GetStatusMessage(ProgressStatus status)
        {
            switch (status)
            {
                case ProgressStatus.Started: return "Starting the offline database...";
                case ProgressStatus.ConnectingOffline: return "Connecting to the offline database...";
                case ProgressStatus.CreatingDatabase: return "Creating the offline database...";
                case ProgressStatus.ConnectingOnline: return "Connecting to the company database...";
                case ProgressStatus.CopyingData: return "Copying the data to the offline database...";
                case ProgressStatus.ExportingDocuments: return "Sending the offline documents...";
                case ProgressStatus.Successful: return "The offline database is up to date.";
                case ProgressStatus.OfflineDatabaseUnavailable: return "The offline database could not be reached.";
                case ProgressStatus.OnlineDatabaseUnavailable: return "The company database could not be reached.";
                case ProgressStatus.PendingOfflineDocuments: return "The documents issued offline must be sent first.";
                default: return "The offline database operation failed.";
            }
        }

        /// <summary>Creates the offline copy with the program's structure, or brings it up to date.</summary>
        public void InitializeOfflineDatabase()
        {
            Status = ProgressStatus.Started;
            DbUniversal offline = OpenOffline();
            if (offline == null) return;
            try
            {
                Status = ProgressStatus.CreatingDatabase;
                offline.InitializeDatabase(null, true);
                Status = ProgressStatus.Successful;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                Status = ProgressStatus.Failed;
            }
        }

        /// <summary>
        /// Copies every table but the documents' from the company database into the offline copy.
        /// Nothing is copied while documents issued offline wait to be sent, so their numbering is kept.
        /// </summary>
        public void Start()
        {
            if (OfflineDocumentsAvailable())
            {
                Status = ProgressStatus.PendingOfflineDocuments;
                return;
            }
            DbUniversal offline = OpenOffline();
            DbUniversal online = offline == null ? null : OpenOnline();
            if (online == null) return;
            try
            {
                Status = ProgressStatus.CopyingData;
                // The tables are emptied and filled one by one, in no order of their foreign keys.
                offline.ExecuteCommand("SET FOREIGN_KEY_CHECKS = 0");
                HashSet<string> offlineTables = new HashSet<string>(GetTables(offline), StringComparer.OrdinalIgnoreCase);
                foreach (string table in GetTables(online).Where(t => offlineTables.Contains(t) && !IsDocumentTable(t)))
                {
                    offline.ExecuteCommand("DELETE FROM `" + table + "`");
                    CopyRows(online.GetDataTable("SELECT * FROM `" + table + "`"), offline, table, null);
                }
                Status = ProgressStatus.Successful;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                Status = ProgressStatus.Failed;
            }
        }

        /// <summary>Whether the offline copy holds documents that were not sent yet.</summary>
        public bool OfflineDocumentsAvailable()
        {
            DbUniversal offline = OpenOffline(false);
            if (offline == null) return false;
            try
            {
                HashSet<string> tables = new HashSet<string>(GetTables(offline), StringComparer.OrdinalIgnoreCase);
                return HeaderTables.Where(tables.Contains).Any(t => Convert.ToInt64(offline.GetDataTable("SELECT COUNT(*) FROM `" + t + "`").Rows[0][0]) > 0);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Moves the documents issued offline to the company database, table by table (a table
        /// leaves the offline copy once all its rows are sent), and raises the company's counters of
        /// the offline series to the offline ones.
        /// </summary>
        public void ExportOfflineDocuments()
        {
            Status = ProgressStatus.Started;
            DbUniversal offline = OpenOffline();
            DbUniversal online = offline == null ? null : OpenOnline();
            if (online == null) return;
            try
            {
                Status = ProgressStatus.ExportingDocuments;
                HashSet<string> onlineTables = new HashSet<string>(GetTables(online), StringComparer.OrdinalIgnoreCase);
                List<string> offlineTables = GetTables(offline);
                // Headers before their lines.
                foreach (string table in DocumentTables.Select(d => offlineTables.FirstOrDefault(t => string.Equals(t, d, StringComparison.OrdinalIgnoreCase))).Where(t => t != null && onlineTables.Contains(t)))
                {
                    HashSet<string> generated = new HashSet<string>(online.GetDataTable(
                        "SELECT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @p_table AND EXTRA LIKE '%auto_increment%'",
                        online.CreateParameter("@p_table", table)).Rows.Cast<DataRow>().Select(r => r[0].ToString()), StringComparer.OrdinalIgnoreCase);
                    CopyRows(offline.GetDataTable("SELECT * FROM `" + table + "`"), online, table, generated);
                    offline.ExecuteCommand("DELETE FROM `" + table + "`");
                }
                foreach (DataRow counter in offline.GetDataTable("SELECT c.DocumentId, c.SerieId, c.Counter, c.CheckSum FROM XConfigDocumentsCounters c JOIN XConfigDocumentsSeries s ON s.Id = c.SerieId WHERE s.Offline = 1").Rows)
                {
                    online.ExecuteCommand("UPDATE XConfigDocumentsCounters SET Counter = @p_counter, CheckSum = @p_checksum WHERE DocumentId = @p_document AND SerieId = @p_serie AND IFNULL(Counter, 0) < @p_counter",
                        online.CreateParameter("@p_counter", counter["Counter"]), online.CreateParameter("@p_checksum", counter["CheckSum"]),
                        online.CreateParameter("@p_document", counter["DocumentId"]), online.CreateParameter("@p_serie", counter["SerieId"]));
                }
                Status = ProgressStatus.Successful;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                Status = ProgressStatus.Failed;
            }
        }

        private static bool IsDocumentTable(string table)
        {
            return DocumentTables.Contains(table, StringComparer.OrdinalIgnoreCase);
        }

        private static List<string> GetTables(DbUniversal db)
        {
            return db.GetDataTable("SHOW FULL TABLES WHERE Table_type = 'BASE TABLE'").Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToList();
        }

        /// <summary>Inserts the rows into the table of the target, leaving out the skipped (generated) columns.</summary>
        private static void CopyRows(DataTable rows, DbUniversal target, string table, ICollection<string> skipColumns)
        {
            List<DataColumn> columns = rows.Columns.Cast<DataColumn>().Where(c => skipColumns == null || !skipColumns.Contains(c.ColumnName)).ToList();
            if (columns.Count == 0) return;
            string sql = "INSERT INTO `" + table + "` (" + string.Join(", ", columns.Select(c => "`" + c.ColumnName + "`")) + ") VALUES ("
                + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")";
            foreach (DataRow row in rows.Rows)
            {
                target.ExecuteCommand(sql, columns.Select((c, i) => (IDbDataParameter)target.CreateParameter("@p" + i, row[c])).ToArray());
            }
        }

        private DbUniversal OpenOffline(bool reportStatus = true)
        {
            if (reportStatus) Status = ProgressStatus.ConnectingOffline;
            return Open("localhost", IniFile.OfflineDbPort, IniFile.OfflineDbUser, IniFile.OfflineDbPassword, IniFile.DbName + "_offline",
                reportStatus ? ProgressStatus.OfflineDatabaseUnavailable : (ProgressStatus?)null);
        }

        private DbUniversal OpenOnline()
        {
            Status = ProgressStatus.ConnectingOnline;
            return Open(IniFile.DbServer, IniFile.DbPort, IniFile.DbUser, IniFile.DbPassword, IniFile.DbName, ProgressStatus.OnlineDatabaseUnavailable);
        }

        private DbUniversal Open(string server, int port, string user, string password, string database, ProgressStatus? failure)
        {
            try
            {
                var db = new DbUniversal(1, user, password, database, server, port, IniFile.DbExtraOptions, IniFile.DbDriver);
                db.Open();
                return db;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                if (failure.HasValue) Status = failure.Value;
                return null;
            }
        }
    }
}
