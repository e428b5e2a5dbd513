using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace RalnoRa.Data
{
    /// <summary>
    /// Writes an entity to the columns of its table that have a property of the same name (any
    /// case): the counterpart of DataRowMapper for inserts and updates.
    /// </summary>
    internal static class ColumnMapper
    {
        /// <summary>
        /// The table's columns with the property each is written from (propertyName maps a
        /// column name to another property name when they differ).
        /// </summary>
        public static List<Tuple<string, PropertyInfo>> ColumnProperties(DbUniversal db, string table, Type entityType, Func<string, string> propertyName = null)
        {
            var columns = new List<Tuple<string, PropertyInfo>>();
            DataTable schema = db.GetDataTable("SELECT * FROM " + table + " WHERE 1 = 0;");

            foreach (DataColumn column in schema.Columns)
            {
                string name = propertyName?.Invoke(column.ColumnName) ?? column.ColumnName;
                PropertyInfo property = entityType.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                Type type = property == null ? null : Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;

                if (property != null && property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0
                    && (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid)))
                {
                    columns.Add(Tuple.Create(column.ColumnName, property));
                }
            }
            return columns;
        }

        /// <summary>
        /// Inserts the entity, or updates the row whose key column holds its key.
        /// </summary>
        public static int Save(DbUniversal db, string table, object entity, string keyColumn, bool isNew, Func<string, string> propertyName = null)
        {
            List<Tuple<string, PropertyInfo>> columns = ColumnProperties(db, table, entity.GetType(), propertyName);
            // A new record's key 0 goes as NULL, so the database numbers it (SQLite would store the 0 itself).
            IDbDataParameter[] parameters = columns.Select(c => (IDbDataParameter)db.CreateParameter("@p_" + c.Item1, isNew && c.Item1.Equals(keyColumn, StringComparison.OrdinalIgnoreCase) && Equals(c.Item2.GetValue(entity), 0) ? DBNull.Value : ToDb(c.Item2.GetValue(entity)))).ToArray();
            string sql = isNew
                ? "INSERT INTO " + table + " (" + string.Join(", ", columns.Select(c => c.Item1)) + ") VALUES (" + string.Join(", ", columns.Select(c => "@p_" + c.Item1)) + ");"
                : "UPDATE " + table + " SET " + string.Join(", ", columns.Where(c => !c.Item1.Equals(keyColumn, StringComparison.OrdinalIgnoreCase)).Select(c => c.Item1 + " = @p_" + c.Item1))
                    + " WHERE " + keyColumn + " = @p_" + columns.First(c => c.Item1.Equals(keyColumn, StringComparison.OrdinalIgnoreCase)).Item1 + ";";

            return db.ExecuteCommand(sql, parameters);
        }

        private static object ToDb(object value)
        {
            if (value is bool flag)
            {
                return flag ? 1 : 0;
            }
            if (value is Enum)
            {
                return Convert.ToInt32(value);
            }
            if (value is Guid guid)
            {
                return guid.ToString();
            }
            if (value is DateTime date && date == DateTime.MinValue)
            {
                return null;
            }
            return value;
        }
    }
}
