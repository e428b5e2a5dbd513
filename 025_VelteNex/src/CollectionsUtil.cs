using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using DiscoCardVerification;

namespace VelteNex
{
    public static class CollectionsUtil
    {
        /// <summary>
        /// One line per row of a document lines table, its properties filled from the columns of
        /// the same name; null values keep the property's default.
        /// </summary>
        public static List<DocumentBodyBE> DatatableToList(DataTable table)
        {
            var lines = new List<DocumentBodyBE>();
            foreach (DataRow row in table.Rows)
            {
                var line = new DocumentBodyBE();
                foreach (PropertyInfo property in typeof(DocumentBodyBE).GetProperties())
                {
                    if (property.CanWrite && table.Columns.Contains(property.Name) && !row.IsNull(property.Name))
                        property.SetValue(line, Convert.ChangeType(row[property.Name], property.PropertyType));
                }
                lines.Add(line);
            }
            return lines;
        }
    }
}
