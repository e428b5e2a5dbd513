/*
 * Converts between typed lists and DataTable objects. ToDataTable builds columns from a type's
 * properties and adds one row per item. ToList goes the other way: it creates a runtime type from
 * the table's columns through DynamicObjectBuilder and fills a list of that type row by row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;

namespace RalnoRa.Utils
{
    public class Collections
    {
        public Collections()
        {
        }

        public static DataTable ToDataTable<T>(IList<T> data)
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(T));
            DataTable table = new DataTable();

            for (int i = 0; i < properties.Count; i++)
            {
                PropertyDescriptor prop = properties[i];
                // Properties whose type is named LongText become string columns, and nullable
                // types are unwrapped, e.g. int? becomes an int column.
                if (prop.PropertyType.Name == "LongText")
                {
                    table.Columns.Add(prop.Name, typeof(string));
                }
                else
                {
                    table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
                }
            }

            // One values array is reused for every item; each getter fills its slot, and a getter
            // that throws leaves null there instead of stopping the conversion.
            object[] values = new object[properties.Count];
            foreach (T item in data)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    try
                    {
                        values[i] = properties[i].GetValue(item);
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

        public static System.Collections.IList ToList(DataTable data, out Type listType)
        {
            IList result = null;
            listType = null;
            try
            {
                List<KeyValuePair<string, Type>> lista = new List<KeyValuePair<string, Type>>();

                for (int idx = 0; idx < data.Columns.Count; idx++)
                {
                    lista.Add(new KeyValuePair<string, Type>(data.Columns[idx].ColumnName, data.Columns[idx].DataType));
                }

                // Builds the dynamic object for the conversion
                DynamicObjectBuilder oBuilder = new DynamicObjectBuilder(lista, data.TableName);

                // listType is List of the generated type, returned so that callers can reflect
                // over or cast the result.
                listType = typeof(List<>).MakeGenericType(oBuilder.GeneratedType);
                result = (IList)Activator.CreateInstance(listType);


                // Copies the contents from the DataTable to the List
                foreach (DataRow row in data.Rows)
                {
                    object oInstance = oBuilder.GetNewInstance();
                    foreach (PropertyInfo pProperty in oBuilder.Properties)
                    {
                        // Each generated property is looked up by name among the row's columns;
                        // null and DBNull cells are skipped, so that property keeps its default.
                        object oValue = row[pProperty.Name];
                        if ((oValue != null) && (oValue != DBNull.Value))
                        {
                            pProperty.SetValue(oInstance, oValue, null);
                        }
                    }

                    result.Add(oInstance);
                }
            }
            catch { }
            // If any step throws, the result is whatever exists by then: null before the list is
            // created, otherwise the rows copied so far.
            return result;
        }
    }
}
