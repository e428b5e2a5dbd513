namespace RalnoRa.Data
{
    /// <summary>
    /// A boolean column, stored as TINYINT(1) (0 or 1).
    /// </summary>
    public class DbBool : DbColumn
    {
        public DbBool(string tableName, string columnName)
            : base(tableName, columnName, true, null)
        {
        }

        public DbBool(string tableName, string columnName, bool allowNull, string defaultValue)
            : base(tableName, columnName, allowNull, defaultValue)
        {
        }

        public override string SqlType
        {
            get { return "TINYINT(1)"; }
        }

        public override string SqliteType
        {
            get { return "BOOLEAN"; }
        }
    }
}
