namespace RalnoRa.Data
{
    /// <summary>
    /// One column that a database initializer step adds to a table. The default is SQL text as the
    /// steps write it ("0", "''", "now()", "NULL"); null or empty means no DEFAULT clause.
    /// </summary>
    public abstract class DbColumn
    {
        protected DbColumn(string tableName, string columnName, bool allowNull, string defaultValue)
        {
            TableName = tableName;
            ColumnName = columnName;
            AllowNull = allowNull;
            DefaultValue = defaultValue;
        }

        public string TableName { get; private set; }

        public string ColumnName { get; private set; }

        public bool AllowNull { get; private set; }

        public string DefaultValue { get; private set; }

        /// <summary>
        /// The same column on another table.
        /// </summary>
        public DbColumn CopyTo(string tableName)
        {
            var copy = (DbColumn)MemberwiseClone();
            copy.TableName = tableName;
            return copy;
        }

        /// <summary>
        /// The MySQL type, such as INT or VARCHAR(50).
        /// </summary>
        public abstract string SqlType { get; }

        /// <summary>
        /// The SQLite type affinity used for the same column.
        /// </summary>
        public virtual string SqliteType
        {
            get { return SqlType; }
        }

        /// <summary>
        /// The column definition for MySQL: `Name` TYPE NULL|NOT NULL [DEFAULT x].
        /// </summary>
        public string GetDefinition()
        {
            string definition = "`" + ColumnName + "` " + SqlType + (AllowNull ? " NULL" : " NOT NULL");
            if (!string.IsNullOrEmpty(DefaultValue))
            {
                definition += " DEFAULT " + DefaultValue;
            }
            return definition;
        }

        /// <summary>
        /// The column definition for SQLite. SQLite adds columns only with a constant default, so
        /// function defaults such as now() are left out, and a NOT NULL column gets the empty value
        /// of its type when it has no default of its own.
        /// </summary>
        public string GetSqliteDefinition()
        {
            string definition = ColumnName + " " + SqliteType;
            string defaultValue = DefaultValue;
            if (!string.IsNullOrEmpty(defaultValue) && defaultValue.TrimEnd().EndsWith(")"))
            {
                defaultValue = null;
            }
            if (!AllowNull)
            {
                definition += " NOT NULL DEFAULT " + (string.IsNullOrEmpty(defaultValue) ? EmptyValue : defaultValue);
            }
            else if (!string.IsNullOrEmpty(defaultValue))
            {
                definition += " DEFAULT " + defaultValue;
            }
            return definition;
        }

        /// <summary>
        /// The value a NOT NULL column of this type holds when nothing is given.
        /// </summary>
        protected virtual string EmptyValue
        {
            get { return "0"; }
        }
    }
}
