namespace RalnoRa.Data
{
    /// <summary>
    /// A DATE column.
    /// </summary>
    public class DbDate : DbColumn
    {
        public DbDate(string tableName, string columnName, bool allowNull)
            : base(tableName, columnName, allowNull, null)
        {
        }

        public DbDate(string tableName, string columnName, bool allowNull, string defaultValue)
            : base(tableName, columnName, allowNull, defaultValue)
        {
        }

        public override string SqlType
        {
            get { return "DATE"; }
        }

        protected override string EmptyValue
        {
            get { return "'1900-01-01'"; }
        }
    }
}
