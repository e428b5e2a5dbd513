using System;
using System.Data;
using System.Reflection;

namespace RalnoRa.Data
{
    /// <summary>
    /// Fills an entity from a row by name: each column of the row that has a writable property of
    /// the same name (any case) sets it, converted to the property type; DBNull leaves the
    /// default.
    /// </summary>
    internal static class DataRowMapper
    {
        public static T Fill<T>(DataRow row) where T : new()
        {
            var entity = new T();
            foreach (DataColumn column in row.Table.Columns)
            {
                PropertyInfo property = typeof(T).GetProperty(column.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                object value = row[column];
                if (property == null || !property.CanWrite || property.GetIndexParameters().Length > 0 || value == DBNull.Value)
                {
                    continue;
                }
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (type == typeof(Guid))
                {
                    property.SetValue(entity, Guid.TryParse(value.ToString(), out Guid guid) ? guid : Guid.Empty);
                }
                else if (type.IsEnum)
                {
                    property.SetValue(entity, Enum.ToObject(type, Convert.ToInt32(value)));
                }
                else if (type == typeof(bool))
                {
                    property.SetValue(entity, value is bool flag ? flag : value is string text ? text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToInt64(value) != 0);
                }
                else if (type.IsPrimitive || type == typeof(decimal) || type == typeof(string) || type == typeof(DateTime))
                {
                    property.SetValue(entity, Convert.ChangeType(value, type));
                }
            }
            return entity;
        }
    }
}
