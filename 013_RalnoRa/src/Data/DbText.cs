namespace RalnoRa.Data
{
    /// <summary>
    /// A TEXT column.
    /// </summary>
    public class DbText : DbColumn
    {
        public DbText(string tableName, string columnName, bool allowNull, string defaultValue)
            : base(tableName, columnName, allowNull, defaultValue)
        {
        }

        public override string SqlType
        {
            get { return "TEXT"; }
        }

        protected override string EmptyValue
        {
            get { return "''"; }
        }
    }
}
