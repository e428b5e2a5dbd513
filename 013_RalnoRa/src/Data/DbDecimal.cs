namespace RalnoRa.Data
{
    /// <summary>
    /// A DECIMAL(precision, scale) column.
    /// </summary>
    public class DbDecimal : DbColumn
    {
        public DbDecimal(string tableName, string columnName, int precision, int scale, bool allowNull, string defaultValue)
            : base(tableName, columnName, allowNull, defaultValue)
        {
            Precision = precision;
            Scale = scale;
        }

        public int Precision { get; private set; }

        public int Scale { get; private set; }

        public override string SqlType
        {
            get { return "DECIMAL(" + Precision + "," + Scale + ")"; }
        }
    }
}
