namespace RalnoRa.Data
{
    /// <summary>
    /// A TINYINT column.
    /// </summary>
    public class DbTinyInt : DbColumn
    {
        public DbTinyInt(string tableName, string columnName, bool allowNull, string defaultValue)
            : base(tableName, columnName, allowNull, defaultValue)
        {
        }

        public override string SqlType
        {
            get { return "TINYINT"; }
        }

        public override string SqliteType
        {
            get { return "INTEGER"; }
        }
    }
}
