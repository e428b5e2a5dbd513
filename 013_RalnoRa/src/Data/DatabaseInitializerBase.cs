using System.Collections.Generic;

namespace RalnoRa.Data
{
    /// <summary>
    /// One step of the MySQL schema creation and upgrade (MySqlDA.GetInitList). The runner calls
    /// GetExecuteCommands first, then runs "alter table `key` value" for each entry of
    /// GetColumnCreationDictionary, then GetPostExecuteCommands. A step queues its column changes
    /// with the AddDatabaseColumn* helpers; each queues a column only when the table does not hold
    /// it yet, so a step can run again on a database that already has it.
    /// </summary>
    public abstract class DatabaseInitializerBase
    {
        /// <summary>
        /// The document header tables, in the order of the flags AddDatabaseColumnToHeaders
        /// returns.
        /// </summary>
        private static readonly string[] HeaderTables = { "DocumentsHeaders", "DocumentsHeadersSub", "DocHeadersCanceled", "DocHeadersManual" };

        /// <summary>
        /// The document line tables, in the order of the flags the body helpers return. They all
        /// hold the same line columns: lines are copied between them (open tables to
        /// DocumentsBodysOpen, deleted lines to DocumentsBodysDeleted, ...).
        /// </summary>
        private static readonly string[] BodyTables = { "DocumentsBodys", "DocumentsBodysSub", "DocBodysCanceled", "DocBodysManual", "DocumentsBodysDeleted", "DocumentsBodysOpen", "TmpDocumentsTables" };

        private readonly Dictionary<string, string> _columnCreationDictionary = new Dictionary<string, string>();
        private readonly HashSet<string> _queuedColumns = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

        protected DatabaseInitializerBase(MySqlDA db, DbScriptRunFromVersion runFromVersion)
        {
            Database = db;
            RunFromVersion = (int)runFromVersion;
        }

        /// <summary>
        /// The database the step runs on.
        /// </summary>
        public MySqlDA Database { get; private set; }

        /// <summary>
        /// The schema version (a DbScriptRunFromVersion value) from which the step runs on an
        /// existing database.
        /// </summary>
        public int RunFromVersion { get; private set; }

        /// <summary>
        /// Table name to the text that follows "alter table `table` ", gathered by the
        /// AddDatabaseColumn* helpers.
        /// </summary>
        protected Dictionary<string, string> ColumnCreationDictionary
        {
            get { return _columnCreationDictionary; }
        }

        /// <summary>
        /// The columns (and other table changes) the step adds.
        /// </summary>
        public abstract Dictionary<string, string> GetColumnCreationDictionary();

        /// <summary>
        /// The SQL run before the columns are added; empty when there is none.
        /// </summary>
        public abstract string GetExecuteCommands();

        /// <summary>
        /// The SQL run after the columns are added; empty when there is none.
        /// </summary>
        public abstract string GetPostExecuteCommands();

        /// <summary>
        /// Queues the column when the table does not hold it. Returns true when it was queued, so
        /// a step can fill the new column in its post commands.
        /// </summary>
        protected bool AddDatabaseColumn(DbColumn column)
        {
            if (!_queuedColumns.Add(column.TableName + "." + column.ColumnName))
            {
                return false;
            }
            if (Database.ColumnExists(column.TableName, column.ColumnName))
            {
                return false;
            }
            AddDatabaseTableInstruction(column.TableName, "ADD COLUMN " + column.GetDefinition());
            return true;
        }

        /// <summary>
        /// Queues one change (the text after "alter table `table` ") for the table; the changes of
        /// one table run as one ALTER TABLE.
        /// </summary>
        protected void AddDatabaseTableInstruction(string tableName, string instruction)
        {
            string current;
            if (_columnCreationDictionary.TryGetValue(tableName, out current))
            {
                _columnCreationDictionary[tableName] = current + ", " + instruction;
            }
            else
            {
                _columnCreationDictionary[tableName] = instruction;
            }
        }

        /// <summary>
        /// Adds the column to the four document header tables. The flags say, per table in the
        /// order DocumentsHeaders, DocumentsHeadersSub, DocHeadersCanceled, DocHeadersManual,
        /// whether it was queued.
        /// </summary>
        protected bool[] AddDatabaseColumnToHeaders(DbColumn column)
        {
            return AddToTables(column, HeaderTables);
        }

        /// <summary>
        /// Adds the line column to every document line table, in the order DocumentsBodys,
        /// DocumentsBodysSub, DocBodysCanceled, DocBodysManual, DocumentsBodysDeleted,
        /// DocumentsBodysOpen, TmpDocumentsTables.
        /// </summary>
        protected bool[] AddDatabaseColumnToBodys(DbColumn column)
        {
            return AddToTables(column, BodyTables);
        }

        /// <summary>
        /// The line helper as the steps of the first versions call it; same tables as
        /// AddDatabaseColumnToBodys.
        /// </summary>
        protected bool[] AddDatabaseColumnToBodysVersion1(DbColumn column)
        {
            return AddToTables(column, BodyTables);
        }

        /// <summary>
        /// The line helper as the later first-version steps call it; same tables as
        /// AddDatabaseColumnToBodys.
        /// </summary>
        protected bool[] AddDatabaseColumnToBodysVersion2(DbColumn column)
        {
            return AddToTables(column, BodyTables);
        }

        private bool[] AddToTables(DbColumn column, string[] tables)
        {
            var result = new bool[tables.Length];
            for (int i = 0; i < tables.Length; i++)
            {
                result[i] = AddDatabaseColumn(column.CopyTo(tables[i]));
            }
            return result;
        }
    }
}
