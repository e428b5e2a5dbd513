/*
 * Schema migration for version 440 that runs the same steps on MySQL and on SQLite. It skips the
 * whole change when AgtTransactionHistory does not exist. Otherwise it ensures an integer DocType
 * column exists, then reads the declared type of DocStatus and, when that type is not an integer
 * type, converts the column. Conversion adds a temporary integer column, maps the letters I, V, P,
 * A and D to 0–4 and numeric text to its own value, then drops the old column and renames the new
 * one into its place. Any error is logged with the engine name and rethrown.
 */
using MySqlConnector;
using System;
using System.Data;
using RalnoRa.Utils;

namespace RalnoRa.Data.UpdateScript
{
    /// <summary>
    /// Atualização Versão 440: Normalizar coluna DocStatus em AgtTransactionHistory.
    /// Converte valores legados (letra I, V, P, A, D) para códigos numéricos (0,1,2,3,4).
    /// </summary>
    class UpdateScript440 : IUpdateScript
    {
        /// <summary>
        /// The schema version this script brings the database to.
        /// </summary>
        public int Version => 440;

        public void ExecuteMySQL(MySqlDA mySqlDA)
        {
            // Overload resolution picks the MySqlDA variant from the argument's static type.
            UpdateAgtTransactionHistoryTable(mySqlDA);
        }

        public void ExecuteSQLite(SqliteDA sqliteDA)
        {
            // Resolves to the SqliteDA overload, which uses SQLite syntax.
            UpdateAgtTransactionHistoryTable(sqliteDA);
        }

        private static void UpdateAgtTransactionHistoryTable(MySqlDA database)
        {
            try
            {
                // With no table there is nothing to migrate, so the step ends without error.
                if (!database.TableExists("AgtTransactionHistory"))
                    return;

                // Adicionar coluna DocType se não existir
                if (!database.ColumnExists("AgtTransactionHistory", "DocType"))
                {
                    // Existing rows receive 0 through the DEFAULT.
                    string sqlAddDocType = "ALTER TABLE AgtTransactionHistory ADD COLUMN DocType INT NOT NULL DEFAULT 0;";
                    database.ExecuteCommand(sqlAddDocType);
                }

                // Verificar tipo atual da coluna DocStatus
                string columnDataType = GetMySqlColumnDataType(database, "AgtTransactionHistory", "DocStatus");
                // A null or empty type means the column was not found, so nothing is converted.
                // DocType may still have been added above.
                if (string.IsNullOrEmpty(columnDataType))
                    return;

                // Se já é INT, não é necessário fazer nada
                if (IsMySqlIntegerType(columnDataType))
                {
                    // An int column already holds numeric codes, so the letter-to-number
                    // CASE mapping below is not needed.
                    return;
                }

                // Coluna DocStatus não é inteiro
                database.ExecuteCommand("ALTER TABLE AgtTransactionHistory ADD COLUMN DocStatusMigrate INT NOT NULL DEFAULT 0;");

                // Examples: ' v ' trims and upper-cases to 'V' and gives 1; '3' matches the digits
                // pattern and gives 3; 'X' gives 0. A NULL matches no WHEN, and its REGEXP test is
                // NULL, so the IF also yields 0.
                string sqlMigrate = @"
                UPDATE AgtTransactionHistory SET DocStatusMigrate =
                CASE UPPER(TRIM(CAST(DocStatus AS CHAR)))
                    WHEN 'I' THEN 0 WHEN 'V' THEN 1 WHEN 'P' THEN 2 WHEN 'A' THEN 3 WHEN 'D' THEN 4
                    ELSE IF(CAST(DocStatus AS CHAR) REGEXP '^[0-9]+$', CAST(DocStatus AS UNSIGNED), 0)
                END;
                ";
                // Fills the temporary column for every row before the source column is removed.
                database.ExecuteCommand(sqlMigrate);

                // Remover coluna antiga e renomear nova
                database.ExecuteCommand("ALTER TABLE AgtTransactionHistory DROP COLUMN DocStatus;");
                // The old column must be dropped first, since CHANGE COLUMN reuses its name. This
                // also re-declares the type and default.
                database.ExecuteCommand("ALTER TABLE AgtTransactionHistory CHANGE COLUMN DocStatusMigrate DocStatus INT NOT NULL DEFAULT 0;");
            }
            catch (Exception ex)
            {
                // Rethrown after logging, so the failure reaches whatever runs the update scripts.
                Log.Write(string.Format("Unexpected error updating AgtTransactionHistory (MySQL): {0}.", ex));
                throw;
            }
        }

        private static void UpdateAgtTransactionHistoryTable(SqliteDA database)
        {
            try
            {
                if (!database.TableExists("AgtTransactionHistory"))
                    return;

                // Adicionar coluna DocType se não existir
                if (!database.ColumnExists("AgtTransactionHistory", "DocType"))
                {
                    string sqlAddDocType = "ALTER TABLE AgtTransactionHistory ADD COLUMN DocType INTEGER NOT NULL DEFAULT 0;";
                    database.ExecuteCommand(sqlAddDocType);
                }

                // Reads the declared type that SQLite stores for the column.
                string columnType = GetSqliteColumnType(database, "AgtTransactionHistory", "DocStatus");
                // A null or empty declared type ends the step. Otherwise any type containing
                // "INT", such as INTEGER or BIGINT, counts as already converted.
                if (string.IsNullOrEmpty(columnType))
                    return;

                // Se já é INTEGER, não é necessário fazer nada
                if (columnType.IndexOf("INT", StringComparison.OrdinalIgnoreCase) >= 0)
                    return;

                // Adicionar coluna temporária DocStatus INTEGER
                database.ExecuteCommand("ALTER TABLE AgtTransactionHistory ADD COLUMN DocStatusMigrate INTEGER NOT NULL DEFAULT 0;");

                // Mapear: I->0, V->1, P->2, A->3, D->4
                string sqlMigrate = @"UPDATE AgtTransactionHistory SET DocStatusMigrate =
CASE UPPER(TRIM(CAST(DocStatus AS TEXT)))
    WHEN 'I' THEN 0 WHEN 'V' THEN 1 WHEN 'P' THEN 2 WHEN 'A' THEN 3 WHEN 'D' THEN 4
    ELSE CAST(COALESCE(DocStatus, 0) AS INTEGER)
END;";
                // The ELSE branch casts with SQLite rules: '12' gives 12, 'X' gives 0, and NULL
                // becomes 0 through COALESCE. Unlike the MySQL regex, leading digits such as '3a'
                // give 3.
                database.ExecuteCommand(sqlMigrate);

                // Remover coluna antiga e renomear nova
                database.ExecuteCommand("ALTER TABLE AgtTransactionHistory DROP COLUMN DocStatus;");
                // Renaming happens only after the drop, so the names never collide.
                database.ExecuteCommand("ALTER TABLE AgtTransactionHistory RENAME COLUMN DocStatusMigrate TO DocStatus;");
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Unexpected error updating AgtTransactionHistory (SQLite): {0}.", ex));
                throw;
            }
        }

        /// <summary>
        /// Returns the base type name that INFORMATION_SCHEMA reports, such as "int" or "varchar",
        /// without length. The query is limited to db.Database.
        /// </summary>
        private static string GetMySqlColumnDataType(MySqlDA db, string tableName, string columnName)
        {
            string sql = "SELECT DATA_TYPE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA = @p_schema AND TABLE_NAME = @p_tableName AND COLUMN_NAME = @p_columnName;";
            var parameters = new[] {
                db.CreateParameter("@p_schema", db.Database),
                db.CreateParameter("@p_tableName", tableName),
                db.CreateParameter("@p_columnName", columnName)
            };
            DataTable result = db.GetDataTable(sql, parameters);
            if (result == null || result.Rows.Count == 0)
                return null;
            return result.Rows[0]["DATA_TYPE"]?.ToString();
        }

        /// <summary>
        /// Only an exact "int", in any case, counts. Types such as "tinyint" or "bigint" go through
        /// the conversion.
        /// </summary>
        private static bool IsMySqlIntegerType(string dataType)
        {
            return dataType.Equals("int", StringComparison.OrdinalIgnoreCase);
        }

        private static string GetSqliteColumnType(SqliteDA db, string tableName, string columnName)
        {
            DataTable result = db.GetDataTable("PRAGMA table_info(\"" + tableName.Replace("\"", "\"\"") + "\");");
            if (result == null) return null;
            foreach (DataRow row in result.Rows)
            {
                if (string.Equals(row["name"]?.ToString(), columnName, StringComparison.OrdinalIgnoreCase))
                    return row["type"]?.ToString() ?? string.Empty;
            }
            return null;
        }
    }
}
