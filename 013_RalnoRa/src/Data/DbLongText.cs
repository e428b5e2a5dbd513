namespace RalnoRa.Data
{
    /// <summary>
    /// A LONGTEXT column.
    /// </summary>
    public class DbLongText : DbColumn
    {
        public DbLongText(string tableName, string columnName, bool allowNull, string defaultValue)
            : base(tableName, columnName, allowNull, defaultValue)
        {
        }

        public override string SqlType
        {
            get { return "LONGTEXT"; }
        }

        public override string SqliteType
        {
            get { return "TEXT"; }
        }

        protected override string EmptyValue
        {
            get { return "''"; }
        }
    }
}
