using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Reading columns that a query may or may not return (older schemas, optional joins) from
    /// DataRows and readers, with a fallback for absent or NULL values.
    /// </summary>
    public static class SystemDataExtensions
    {
        /// <summary>
        /// True when the row's table has no such column or the value is NULL.
        /// </summary>
        public static bool IsNullOrNotExists(this DataRow row, string columnName)
        {
            return row == null || row.Table == null || !row.Table.Columns.Contains(columnName) || row.IsNull(columnName);
        }

        public static T GetValueOrFallback<T>(this DataRow row, string columnName, T fallback = default(T))
        {
            if (row.IsNullOrNotExists(columnName)) return fallback;
            return ConvertValue(row[columnName], fallback);
        }

        /// <summary>The value of the row's column at that position, or the fallback when it is NULL or missing.</summary>
        public static T GetValueOrFallback<T>(this DataRow row, int columnIndex, T fallback = default(T))
        {
            if (row == null || columnIndex >= row.Table.Columns.Count || row.IsNull(columnIndex)) return fallback;
            return ConvertValue(row[columnIndex], fallback);
        }

        public static Guid GetGuidOrFallback(this DataRow row, string columnName, Guid fallback = default(Guid))
        {
            return row.GetValueOrFallback(columnName, fallback);
        }

        /// <summary>
        /// The column's ordinal, or -1 when the reader has no such column (names compared ignoring case).
        /// </summary>
        public static int GetOrdinalIfExists(this DbDataReader reader, string columnName)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (string.Equals(reader.GetName(i), columnName, StringComparison.OrdinalIgnoreCase)) return i;
            }
            return -1;
        }

        public static T GetValueOrFallback<T>(this DbDataReader reader, string columnName, T fallback = default(T))
        {
            int ordinal = reader.GetOrdinalIfExists(columnName);
            if (ordinal < 0 || reader.IsDBNull(ordinal)) return fallback;
            return ConvertValue(reader.GetValue(ordinal), fallback);
        }

        /// <summary>
        /// The rows of both tables in one table (columns the first lacks are added), ordered by the
        /// column and direction given ("ASC" or "DESC"). A missing second table leaves the first as it is.
        /// A column the second table leaves untyped (Object: SQLite types a computed column by its first
        /// value, so an empty result has none) takes the first table's type, as DataTable.Merge requires.
        /// </summary>
        public static DataTable SafeMerge(this DataTable table, DataTable other, (string column, string direction) sort)
        {
            DataTable result = table.Copy();
            if (other != null)
            {
                DataTable typed = other.Clone();
                foreach (DataColumn column in typed.Columns)
                {
                    if (column.DataType == typeof(object) && result.Columns.Contains(column.ColumnName)) column.DataType = result.Columns[column.ColumnName].DataType;
                }
                foreach (DataRow row in other.Rows) typed.Rows.Add(row.ItemArray);
                result.Merge(typed, false, MissingSchemaAction.Add);
            }
            if (string.IsNullOrEmpty(sort.column) || !result.Columns.Contains(sort.column)) return result;
            DataView view = result.DefaultView;
            view.Sort = sort.column + " " + (string.IsNullOrEmpty(sort.direction) ? "ASC" : sort.direction);
            return view.ToTable();
        }

        private static T ConvertValue<T>(object value, T fallback)
        {
            if (value == null || value is DBNull) return fallback;
            if (value is T typed) return typed;
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (target == typeof(Guid)) return (T)(object)(value is byte[] bytes ? new Guid(bytes) : Guid.Parse(value.ToString()));
                if (target.IsEnum) return (T)Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
                if (target == typeof(bool) && value is string text) return (T)(object)text.StringToBool();
                if (target == typeof(decimal) && value is string number) return (T)(object)number.StringToDecimal();
                if (target == typeof(string)) return (T)(object)Convert.ToString(value, CultureInfo.InvariantCulture);
                return (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return fallback;
            }
        }
    }
}
