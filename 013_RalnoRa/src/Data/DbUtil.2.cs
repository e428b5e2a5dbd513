using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public static partial class DbUtil
    {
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
