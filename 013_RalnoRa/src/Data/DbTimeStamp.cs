namespace RalnoRa.Data
{
    /// <summary>
    /// A TIMESTAMP column; steps give it now() as default to stamp new rows.
    /// </summary>
    public class DbTimeStamp : DbColumn
    {
        public DbTimeStamp(string tableName, string columnName, bool allowNull, string defaultValue)
            : base(tableName, columnName, allowNull, defaultValue)
        {
        }

        public override string SqlType
        {
            get { return "TIMESTAMP"; }
        }

        public override string SqliteType
        {
            get { return "DATETIME"; }
        }

        protected override string EmptyValue
        {
            get { return "'1900-01-01 00:00:00'"; }
        }
    }
}
