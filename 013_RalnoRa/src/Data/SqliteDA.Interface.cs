using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// The SQLite access object as the shared ISqlDA contract sees it.
    /// </summary>
    public partial class SqliteDA : ISqlDA
    {
        /// <summary>
        /// 2, the SQLite value of DbUniversal.DbType.
        /// </summary>
        int ISqlDA.DatabaseType
        {
            get { return DatabaseType.SQLite; }
        }

        /// <summary>
        /// How many transactions are open on this object (nested starts count one each).
        /// </summary>
        public int TransactionCount
        {
            get { return _transactionCounter; }
        }

        public bool HasActiveTransactions()
        {
            return _transaction != null;
        }

        /// <summary>
        /// The connection string is built by Open, from the database file name.
        /// </summary>
        public void InitConnectionString()
        {
            if (_connectionString == null)
            {
                Open();
            }
        }

        /// <summary>
        /// A new connection to the same database file, not opened.
        /// </summary>
        public IDbConnection GetNew()
        {
            InitConnectionString();
            return new SqliteConnection(_connectionString);
        }

        public IDbConnection CurrentConnection()
        {
            return _connection;
        }

        DbParameter ISqlDA.CreateParameter(string parameterName, object parameterValue)
        {
            return CreateParameter(parameterName, parameterValue);
        }

        /// <summary>
        /// A SQLite database is a file: it exists when the file does (a bare name lives under
        /// PathDatabase, as Open places it).
        /// </summary>
        public bool DatabaseExists(string databaseName)
        {
            string path = databaseName.Replace("\\", "/");
            if (path.IndexOf("/") <= -1)
            {
                path = Constant.PathDatabase + databaseName;
            }
            return File.Exists(path);
        }

        public bool ViewExists(string viewName)
        {
            DataTable table = GetDataTable("select 1 from sqlite_master where type = 'view' and name = @p_view;",
                new IDbDataParameter[] { new SqliteParameter("@p_view", viewName) });
            return table != null && table.Rows.Count > 0;
        }

        /// <summary>
        /// Clears the documents and movements. With keepCounters or keepATSeries the document
        /// counters and the XConfig numbering are put back after the wipe, so the series go on
        /// from their last number.
        /// </summary>
        public void ClearAllData(bool keepCounters, bool keepATSeries)
        {
            if (!keepCounters && !keepATSeries)
            {
                ClearAllData();
                return;
            }
            DataTable counters = GetDataTable("select * from XConfigDocumentsCounters;");
            var configProvider = new XConfigProvider(new DbUniversal(this));
            XConfigBE config = configProvider.Get(IniFile.ConfigID);

            ClearAllData();

            var columns = new List<string>();
            foreach (DataColumn column in counters.Columns)
            {
                columns.Add(column.ColumnName);
            }
            string insert = "insert into XConfigDocumentsCounters (" + string.Join(", ", columns) + ") values (" + string.Join(", ", columns.Select(c => "@p_" + c)) + ");";
            foreach (DataRow row in counters.Rows)
            {
                ExecuteCommand(insert, columns.Select(c => (IDbDataParameter)new SqliteParameter("@p_" + c, row[c])).ToArray());
            }
            if (config != null)
            {
                configProvider.Save(config, false);
            }
        }
    }
}
