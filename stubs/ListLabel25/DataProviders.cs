// Stand-in for combit List & Label 25's data providers (see ListLabel.cs): the objects and connections a print job
// reads its tables from.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MySqlConnector;

namespace evrilix.ListLabel25.DataProviders
{
    public interface IDataProvider
    {
        /// <summary>The tables this provider gives a print job.</summary>
        IEnumerable<RenderedTable> GetTables(CultureInfo culture);
    }

    public class DataProviderCollection : List<IDataProvider>, IDataProvider
    {
        public IEnumerable<RenderedTable> GetTables(CultureInfo culture)
        {
            return this.SelectMany(x => x.GetTables(culture));
        }

        internal static List<RenderedTable> TablesOf(object dataSource, CultureInfo culture)
        {
            var provider = dataSource as IDataProvider;
            return provider == null ? new List<RenderedTable>() : provider.GetTables(culture).ToList();
        }
    }

    /// <summary>
    /// An object (or a list of objects) as tables: the root table holds the object's fields, or one row per
    /// item of a list; each list property of the root object is a child table (root.Property).
    /// </summary>
    public class ObjectDataProvider : IDataProvider
    {
        private readonly object _data;

        public ObjectDataProvider(object data)
        {
            _data = data;
        }

        public bool FlattenStructure { get; set; }

        public string RootTableName { get; set; }

        public IEnumerable<RenderedTable> GetTables(CultureInfo culture)
        {
            string name = RootTableName ?? _data?.GetType().Name ?? "Data";
            int depth = FlattenStructure ? 2 : 1;
            if (_data == null)
                yield break;
            if (ObjectFlattener.IsList(_data))
            {
                yield return RenderedTable.FromList(name, (IEnumerable)_data, depth, culture);
                yield break;
            }

            var root = new RenderedTable { Name = name };
            var fields = ObjectFlattener.Flatten(_data, depth);
            root.Columns.AddRange(fields.Select(x => x.Key));
            root.Rows.Add(fields.Select(x => ObjectFlattener.Format(x.Value, culture)).ToList());
            yield return root;

            foreach (PropertyInfo property in ObjectFlattener.Readable(_data.GetType()))
            {
                object value = ObjectFlattener.Read(property, _data);
                if (value != null && ObjectFlattener.IsList(value))
                    yield return RenderedTable.FromList(name + "." + property.Name, (IEnumerable)value, depth, culture);
            }
        }
    }

    /// <summary>A database connection: the designer browses its tables; a print job gets no rows from it.</summary>
    public class MySqlConnectionDataProvider : IDataProvider
    {
        public MySqlConnectionDataProvider(MySqlConnection connection)
        {
            Connection = connection;
        }

        public MySqlConnection Connection { get; }

        public IEnumerable<RenderedTable> GetTables(CultureInfo culture)
        {
            yield break;
        }
    }

    public class RenderedTable
    {
        public string Name { get; set; }
        public List<string> Columns { get; } = new List<string>();
        public List<List<string>> Rows { get; } = new List<List<string>>();

        internal static RenderedTable FromList(string name, IEnumerable items, int depth, CultureInfo culture)
        {
            var table = new RenderedTable { Name = name };
            var rows = new List<List<KeyValuePair<string, object>>>();
            foreach (object item in items)
            {
                if (item is DataRowView rowView)
                    rows.Add(rowView.Row.Table.Columns.Cast<DataColumn>().Select(c => new KeyValuePair<string, object>(c.ColumnName, rowView[c.ColumnName])).ToList());
                else if (item == null || ObjectFlattener.IsSimple(item.GetType()))
                    rows.Add(new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>("Value", item) });
                else
                    rows.Add(ObjectFlattener.Flatten(item, depth));
            }
            foreach (var row in rows)
                foreach (var field in row)
                    if (!table.Columns.Contains(field.Key))
                        table.Columns.Add(field.Key);
            foreach (var row in rows)
                table.Rows.Add(table.Columns.Select(c => ObjectFlattener.Format(row.FirstOrDefault(x => x.Key == c).Value, culture)).ToList());
            return table;
        }
    }

    /// <summary>Reads an object's fields as name/value pairs (nested objects as Name.Field).</summary>
    public static class ObjectFlattener
    {
        public static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || type == typeof(Guid) || type == typeof(TimeSpan) || type == typeof(DateTimeOffset);
        }

        public static bool IsList(object value)
        {
            return value is IEnumerable && !(value is string) && !(value is byte[]);
        }

        internal static IEnumerable<PropertyInfo> Readable(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0);
        }

        internal static object Read(PropertyInfo property, object source)
        {
            try
            {
                return property.GetValue(source, null);
            }
            catch
            {
                return null;
            }
        }

        public static List<KeyValuePair<string, object>> Flatten(object value, int depth)
        {
            var result = new List<KeyValuePair<string, object>>();
            Flatten(value, string.Empty, depth, new HashSet<object>(), result);
            return result;
        }

        private static void Flatten(object value, string prefix, int depth, HashSet<object> visited, List<KeyValuePair<string, object>> result)
        {
            if (value == null || depth <= 0 || !visited.Add(value))
                return;
            foreach (PropertyInfo property in Readable(value.GetType()))
            {
                if (IsSimple(property.PropertyType))
                    result.Add(new KeyValuePair<string, object>(prefix + property.Name, Read(property, value)));
                else if (!typeof(IEnumerable).IsAssignableFrom(property.PropertyType) && !property.PropertyType.IsPointer)
                    Flatten(Read(property, value), prefix + property.Name + ".", depth - 1, visited, result);
            }
        }

        public static string Format(object value, CultureInfo culture)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case DateTime date:
                    return date.TimeOfDay == TimeSpan.Zero ? date.ToString("d", culture) : date.ToString("g", culture);
                case decimal number:
                    return number.ToString("#,##0.00##", culture);
                case double number:
                    return number.ToString("#,##0.00##", culture);
                case IFormattable formattable:
                    return formattable.ToString(null, culture);
                default:
                    return IsSimple(value.GetType()) ? value.ToString() : value.GetType().Name;
            }
        }
    }
}
