namespace RalnoRa.Data
{
    /// <summary>
    /// The values of DbUniversal.DbType (and IniFile.DbType): which engine a connection uses.
    /// </summary>
    public class DatabaseType
    {
        public const int MySql = 1;
        public const int MySQL = MySql;
        public const int SQLite = 2;
        public const int SqlAzure = 3;
        public const int PostgreSQL = 4;
        public const int Odbc = 5;

        /// <summary>
        /// An engine DbUniversal does not open: no connection has this id.
        /// </summary>
        public const int Firebird = 6;
    }
}
