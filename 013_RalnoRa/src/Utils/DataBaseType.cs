namespace RalnoRa.Utils
{
    /// <summary>
    /// The database engine numbers of DbTypes under the names the providers use.
    /// </summary>
    public static class DataBaseType
    {
        public const int MySQL = DbTypes.MYSQL;
        public const int MYSQL = DbTypes.MYSQL;
        public const int MySql = DbTypes.MYSQL;
        public const int MYSQLDB = DbTypes.MYSQL;
        public const int SQLite = DbTypes.SQLITE;
        public const int SQLITE = DbTypes.SQLITE;
        public const int SQLLite = DbTypes.SQLITE;
        public const int CFSQLCE = DbTypes.SqlCe;
    }
}
