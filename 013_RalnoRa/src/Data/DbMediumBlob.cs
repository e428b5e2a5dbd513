namespace RalnoRa.Data
{
    /// <summary>
    /// A MEDIUMBLOB column.
    /// </summary>
    public class DbMediumBlob : DbColumn
    {
        public DbMediumBlob(string tableName, string columnName, bool allowNull, string defaultValue)
            : base(tableName, columnName, allowNull, defaultValue)
        {
        }

        public override string SqlType
        {
            get { return "MEDIUMBLOB"; }
        }

        public override string SqliteType
        {
            get { return "BLOB"; }
        }

        protected override string EmptyValue
        {
            get { return "X''"; }
        }
    }
}
