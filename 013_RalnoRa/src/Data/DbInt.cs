namespace RalnoRa.Data
{
    /// <summary>
    /// An INT column.
    /// </summary>
    public class DbInt : DbColumn
    {
        public DbInt(string tableName, string columnName, bool allowNull)
            : base(tableName, columnName, allowNull, null)
        {
        }

        public DbInt(string tableName, string columnName, bool allowNull, string defaultValue)
            : base(tableName, columnName, allowNull, defaultValue)
        {
        }

        public override string SqlType
        {
            get { return "INT"; }
        }

        public override string SqliteType
        {
            get { return "INTEGER"; }
        }
    }
}
