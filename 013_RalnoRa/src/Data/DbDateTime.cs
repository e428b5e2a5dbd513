namespace RalnoRa.Data
{
    /// <summary>
    /// A DATETIME column.
    /// </summary>
    public class DbDateTime : DbColumn
    {
        public DbDateTime(string tableName, string columnName, bool allowNull)
            : base(tableName, columnName, allowNull, null)
        {
        }

        public DbDateTime(string tableName, string columnName, bool allowNull, string defaultValue)
            : base(tableName, columnName, allowNull, defaultValue)
        {
        }

        public override string SqlType
        {
            get { return "DATETIME"; }
        }

        protected override string EmptyValue
        {
            get { return "'1900-01-01 00:00:00'"; }
        }
    }
}
