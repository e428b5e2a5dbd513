using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using RalnoRa.Data.UpdateScript;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Data
{
    public partial class SqliteDA
    {
        public void InitializeDatabase(ILogicUI logicUI)
        {
            InitializeDatabase(logicUI, false, SolroMex.XDProgram, (CountryCode)SolroMex.ClientCountryCode, SolroMex.ClientVat);
        }

        /// <summary>
        /// Brings the database file to the schema of the program (SqliteSchema.sql, the tables
        /// and columns the MySQL init steps create): a missing table is created, a table that
        /// lacks columns gets them. A database without the configuration row gets the standard
        /// rows. Then the update scripts newer than the one recorded in XConfig run and the newest
        /// is recorded.
        /// </summary>
        public void InitializeDatabase(ILogicUI logicUI, bool skipWindows, XDProg program, CountryCode countryCode, string clientVat)
        {
            if (_connection == null || _connection.State != System.Data.ConnectionState.Open)
            {
                Open();
            }

            var splash = new IncrementSplashArgs { Message = Language.Translate(9997) };
            List<string> tables = GetSchemaTables();
            Db.OnResetSplashCounter(this, new SetSplashCounterArgs { Count = tables.Count + 1 });

            StartTransaction();
            try
            {
                foreach (string createTable in tables)
                {
                    Db.OnIncrementedSplash(this, splash);
                    CreateOrCompleteTable(createTable);
                }
                CommitTransaction();
            }
            catch (Exception ex)
            {
                RollbackTransaction();
                Log.Write(ex);
                throw;
            }

            Db.OnIncrementedSplash(this, splash);
            if (GetDataRow("SELECT 1 FROM XConfig WHERE Id = " + IniFile.ConfigID + ";") == null)
            {
                InsertStandardData();
            }
            RunUpdateScripts();
        }

        /// <summary>
        /// The rows a new database starts with (DemoDataBO's standard initialization, in SQLite
        /// syntax) and the countries, as a new MySQL database gets them.
        /// </summary>
        private void InsertStandardData()
        {
            foreach (string command in new Business.DemoDataBO().GetStandardInitialization())
            {
                ExecuteCommand(command.Replace("INSERT IGNORE", "INSERT OR IGNORE").Replace(" FROM DUAL", string.Empty));
            }
            InitializeCountries();
        }

        /// <summary>
        /// The CREATE TABLE statements of SqliteSchema.sql, for this terminal.
        /// </summary>
        private static List<string> GetSchemaTables()
        {
            string schema;
            using (Stream stream = typeof(SqliteDA).Assembly.GetManifestResourceStream("RalnoRa.Data.SqliteSchema.sql"))
            using (var reader = new StreamReader(stream))
            {
                schema = reader.ReadToEnd();
            }
            schema = Regex.Replace(schema, @"^--.*$", string.Empty, RegexOptions.Multiline);
            schema = schema.Replace("<<TERMINAL>>", IniFile.Terminal.ToString());
            return schema.Split(new[] { ");" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Trim())
                .Where(s => s.StartsWith("CREATE TABLE", StringComparison.OrdinalIgnoreCase))
                .Select(s => s + ");")
                .ToList();
        }

        /// <summary>
        /// Creates the table, or adds to it the columns of the definition it lacks. SQLite adds a
        /// column only without key and, when NOT NULL, only with a default.
        /// </summary>
        private void CreateOrCompleteTable(string createTable)
        {
            Match header = Regex.Match(createTable, @"^CREATE TABLE IF NOT EXISTS (\w+) \(", RegexOptions.IgnoreCase);
            string table = header.Groups[1].Value;
            if (!TableExists(table))
            {
                ExecuteCommand(createTable);
                return;
            }
            List<string> existing = GetTableColumns(table).Select(c => c.ToLowerInvariant()).ToList();
            string body = createTable.Substring(header.Length, createTable.Length - header.Length - 2);
            foreach (string line in body.Split('\n').Select(l => l.Trim().TrimEnd(',')))
            {
                Match column = Regex.Match(line, @"^(\w+) (.*)$");
                if (!column.Success || line.StartsWith("PRIMARY KEY") || line.StartsWith("UNIQUE") || existing.Contains(column.Groups[1].Value.ToLowerInvariant()))
                {
                    continue;
                }
                string definition = column.Groups[2].Value.Replace(" PRIMARY KEY AUTOINCREMENT", string.Empty);
                if (definition.Contains("NOT NULL") && !definition.Contains("DEFAULT"))
                {
                    definition = definition.Replace(" NOT NULL", string.Empty);
                }
                definition = definition.Replace("DEFAULT CURRENT_TIMESTAMP", string.Empty);
                ExecuteCommand("ALTER TABLE " + QuoteIdentifier(table) + " ADD COLUMN " + column.Groups[1].Value + " " + definition + ";");
            }
        }

        /// <summary>
        /// Runs the SQLite side of the update scripts newer than the last one recorded in
        /// XConfig, in version order, and records the newest.
        /// </summary>
        private void RunUpdateScripts()
        {
            var configProvider = new XConfigProvider(new DbUniversal(this));
            int detail = -1;
            configProvider.GetVersion(IniFile.ConfigID, ref detail);
            int last = detail;
            foreach (IUpdateScript script in MySqlDA.GetUpdateScripts().Where(s => s.Version > last))
            {
                script.ExecuteSQLite(this);
                detail = script.Version;
            }
            if (detail > last)
            {
                configProvider.UpdateVersionDetail(IniFile.ConfigID, detail);
            }
        }
    }
}
