/*
 * Converts typed lists to DataTables and DataTables back to lists of runtime-generated objects,
 * and counts any enumerable. The ToDataTable overloads read T's properties through TypeDescriptor,
 * add one column per chosen property, then add one row per item. ToList goes the other way,
 * building a type from the table's column names and types. The methods share no state and can be
 * called in any order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.Utils
{
    public static class Collections
    {
        /// <summary> 
        /// Convert a IList<T> to a DataTable 
        ///</summary> 
        public static DataTable ToDataTable<T>(this IList<T> data)
        {
            // Passing null for the column list keeps every property of T, each named after the
            // property itself.
            return ToDataTable<T>(data, null);
        }

        /// <summary> 
        /// Convert a IList<T> to a DataTable 
        ///</summary> 
        public static DataTable ToDataTable<T>(IList<T> data, IEnumerable<Column> properties)
        {
            Dictionary<string, string> propNames;
            // propNames maps a property name to its caption only for properties picked from the
            // Column list, so it stays empty when no list is given.
            PropertyDescriptorCollection props = GetPropertyDescriptors<T>(properties, out propNames);
            DataTable table = new DataTable();

            for (int i = 0; i < props.Count; i++)
            {
                PropertyDescriptor prop = props[i];
                // A property whose type is named LongText gets a string column rather than a
                // column of its own type.
                if (prop.PropertyType.Name == "LongText")
                {
                    if (propNames.ContainsKey(prop.Name))
                        table.Columns.Add(propNames[prop.Name], typeof(string));
                    else
                        table.Columns.Add(prop.Name, typeof(string));
                }
                else
                {
                    if (propNames.ContainsKey(prop.Name))
                        table.Columns.Add(propNames[prop.Name], Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
                    else
                        table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
                }
            }
            // One buffer is refilled for every item, since Rows.Add copies the values into the new
            // row.
            object[] values = new object[props.Count];
            foreach (T item in data)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // A getter that throws leaves that cell null instead of aborting the whole
                    // conversion.
                    try
                    {
                        values[i] = props[i].GetValue(item);
                    }
                    catch
                    {
                        values[i] = null;
                    }
                }
                table.Rows.Add(values);
            }
            return table;
        }

        private static PropertyDescriptorCollection GetPropertyDescriptors<T>(IEnumerable<Column> properties, out Dictionary<string, string> propNames)
        {
            propNames = new Dictionary<string, string>();
            var props = TypeDescriptor.GetProperties(typeof(T)); 

            if (properties != null)
            {
                List<PropertyDescriptor> selectedProps = new List<PropertyDescriptor>();
                foreach (Column p in properties)
                {
                    // The lookup ignores case, and a FieldName matching no property is silently
                    // dropped. Columns follow the order of the Column list, not the declaration
                    // order of T.
                    PropertyDescriptor pd = props.Find(p.FieldName, true);
                    if (pd != null)
                    { 
                        selectedProps.Add(pd);
                        // A field listed twice makes Dictionary.Add throw.
                        propNames.Add(pd.Name, p.FieldCaption);
                    }
                }
                props = new PropertyDescriptorCollection(selectedProps.ToArray());
            }
            return props;
        }

        /// <summary>
        /// With onlyValueTypes false every property becomes a column; with true only value types,
        /// string and LongText are kept. selectedProps keeps the row values aligned with the
        /// columns that were actually added.
        /// </summary>
        public static DataTable ToDataTable<T>(IList<T> data, bool onlyValueTypes)
        {
            PropertyDescriptorCollection props =
                TypeDescriptor.GetProperties(typeof(T));
            List<PropertyDescriptor> selectedProps = new List<PropertyDescriptor>();
            DataTable table = new DataTable();

            for (int i = 0; i < props.Count; i++)
            {
                PropertyDescriptor prop = props[i];
                if (prop.PropertyType.IsValueType || prop.PropertyType == typeof(string) || prop.PropertyType == typeof(LongText) || !onlyValueTypes)
                {
                    if (prop.PropertyType.Name == "LongText")
                        table.Columns.Add(prop.Name, typeof(string));
                    else
                        table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
                    selectedProps.Add(prop);
                }
            }
            object[] values = new object[selectedProps.Count];
            foreach (T item in data)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    try
                    {
                        // Only properties of exactly DateTime type are handled here; DateTime?
                        // goes through the plain branch. The value is formatted and parsed back,
                        // and if parsing fails dt stays DateTime.MinValue.
                        if (selectedProps[i].PropertyType == typeof(DateTime))
                        {
                            DateTime dt;
                            DateTime.TryParse(selectedProps[i].GetValue(item)?.ToString(), out dt);

                            // Any date before the floor built here is raised to it, so a default
                            // DateTime is stored as that floor.
                            if (dt < (new DateTime(1900, 1, 1)))
                            {
                                values[i] = new DateTime(1900, 1, 1);
                            }
                            else
                            {
                                values[i] = dt;
                            }
                        }
                        else
                        {
                            values[i] = selectedProps[i].GetValue(item);
                        }
                    }
                    catch
                    {
                        values[i] = null;
                    }
                }
                table.Rows.Add(values);
            }
            return table;
        }

        /// <summary>
        /// On any exception the method returns whatever list existed at that point: null if the
        /// failure came before the list was created, or a partly filled list otherwise. listType is
        /// set only once the element type has been generated.
        /// </summary>
        public static IList ToList(DataTable data, out Type listType) 
        {
            IList list = null;
            listType = null;
            try
            {
                List<KeyValuePair<string, Type>> properties = new List<KeyValuePair<string, Type>>();
                for (int i = 0; i < data.Columns.Count; i++)
                {
                    properties.Add(new KeyValuePair<string, Type>(data.Columns[i].ColumnName, data.Columns[i].DataType));
                }

                // The generated type gets one property per column, named after the column and
                // typed by its DataType, and the table name is passed to the builder.
                var generator = new DynamicObjectBuilder(properties, data.TableName);

                listType = typeof(List<>).MakeGenericType(new Type[] { generator.GeneratedType });

                list = (IList)Activator.CreateInstance(listType);
                for (int i = 0; i < data.Rows.Count; i++)
                {
                    var item = generator.GetNewInstance();
                    foreach (PropertyInfo prop in generator.Properties)
                    {
                        // DBNull cells are skipped, leaving the property at its default value.
                        var value = data.Rows[i][prop.Name];
                        if (value != null && value != DBNull.Value)
                        {
                            prop.SetValue(item, value, null);
                        }
                    }
                    list.Add(item);
                }
            }
            catch
            {
            }
            return list;
        }

        /// <summary>
        /// An IList answers from its Count property; any other sequence is enumerated once to count
        /// its items.
        /// </summary>
        public static int Count(IEnumerable values) 
        {
            int result = 0;
            IList list = values as IList;
            if (list != null)
            {
                result = list.Count;
            }
            else
            {
                foreach (var item in values)
                {
                    result++;
                }
            }
            return result;
        }
    }
}
