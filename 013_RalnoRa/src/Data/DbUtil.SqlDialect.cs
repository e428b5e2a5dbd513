using System;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public static partial class DbUtil
    {
        /// <summary>
        /// The id the next row inserted into the table gets from its auto-increment counter; 1 for
        /// a table that never had a row.
        /// </summary>
        public static int GetNextAutoIncrementId(DbUniversal db, string table)
        {
            var parameter = db.CreateParameter("@p_table", table);
            object next = db.DbType == DbTypes.SQLITE
                ? db.ExecuteScalarCommand("SELECT seq + 1 FROM sqlite_sequence WHERE name = @p_table;", parameter)
                : db.ExecuteScalarCommand("SELECT AUTO_INCREMENT FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @p_table;", parameter);
            return next == null || next == DBNull.Value ? 1 : Convert.ToInt32(next);
        }

        /// <summary>
        /// The SQL that joins the given expressions as text on the engine of IniFile.DbType:
        /// CONCAT(a, b) on MySQL, a || b on SQLite and the others.
        /// </summary>
        public static string GetConcatExpression(params string[] expressions)
        {
            return GetConcatExpression(IniFile.DbType, expressions);
        }

        public static string GetConcatExpression(int dbType, params string[] expressions)
        {
            if (dbType == DatabaseType.MySql)
            {
                return "CONCAT(" + string.Join(", ", expressions) + ")";
            }
            return "(" + string.Join(" || ", expressions) + ")";
        }
    }
}
