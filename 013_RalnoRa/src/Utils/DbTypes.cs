namespace RalnoRa.Utils
{
    /// <summary>
    /// The database engines as numbered in the ini file's DbType and in DbUniversal's DbType:
    /// 1 MySQL, 2 SQLite (the default of most programs), 3 SQL Server, 4 PostgreSQL, 5 Oracle
    /// (ODBC). SQL Server Compact (6) and CubeCommerce (7) are engines DbUniversal does not open.
    /// </summary>
    public static class DbTypes
    {
        public const int MYSQL = 1;
        public const int MySQL = MYSQL;
        public const int MySql = MYSQL;
        /// <summary>The MySQL server on this machine (the backup dumps it locally).</summary>
        public const int LOCAL = MYSQL;
        public const int SQLITE = 2;
        public const int Sqlite = SQLITE;
        public const int Default = SQLITE;
        public const int SQLSERVER = 3;
        public const int SqlServer = SQLSERVER;
        public const int SQLServer = SQLSERVER;
        public const int Server = SQLSERVER;
        public const int POSTGRES = 4;
        public const int Postgres = POSTGRES;
        public const int PostgreSQL = POSTGRES;
        public const int ORACLE = 5;
        public const int SqlCe = 6;
        public const int CubeCommerceDB = 7;
    }
}
