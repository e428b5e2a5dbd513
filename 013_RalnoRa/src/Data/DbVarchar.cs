namespace RalnoRa.Data
{
    /// <summary>
    /// A VARCHAR column of the given length.
    /// </summary>
    public class DbVarchar : DbColumn
    {
        public DbVarchar(string tableName, string columnName, int size)
            : this(tableName, columnName, size, true, null)
        {
        }

        public DbVarchar(string tableName, string columnName, int size, bool allowNull)
            : this(tableName, columnName, size, allowNull, null)
        {
        }

        public DbVarchar(string tableName, string columnName, int size, bool allowNull, string defaultValue)
            : base(tableName, columnName, allowNull, defaultValue)
        {
            Size = size;
        }

        public int Size { get; private set; }

        public override string SqlType
        {
            get { return "VARCHAR(" + Size + ")"; }
        }

        protected override string EmptyValue
        {
            get { return "''"; }
        }
    }
}
