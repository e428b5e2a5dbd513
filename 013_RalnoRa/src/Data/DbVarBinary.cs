namespace RalnoRa.Data
{
    /// <summary>
    /// A VARBINARY column of the given length.
    /// </summary>
    public class DbVarBinary : DbColumn
    {
        public DbVarBinary(string tableName, string columnName, int size, bool allowNull)
            : base(tableName, columnName, allowNull, null)
        {
            Size = size;
        }

        public int Size { get; private set; }

        public override string SqlType
        {
            get { return "VARBINARY(" + Size + ")"; }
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
