using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// The query that reads a type's extra fields together with the keys of its base table.
    /// </summary>
    public static class ExtendableObjectDataProvider
    {
        public static string GetTableQuery<T>(string entityTableName, out HashSet<string> fieldCols, out HashSet<string> keyCols) where T : ExtendableObject
        {
            return GetTableQuery(entityTableName, out fieldCols, out keyCols, typeof(T));
        }

        /// <summary>
        /// Builds "SELECT keys, extra columns FROM base LEFT JOIN extra ON keys". Key columns are
        /// aliased "base.property" and extra columns "extraTableName.field", the keys the object's
        /// CustomValues use; keyCols gets the key aliases and fieldCols the extra aliases. Only the
        /// extra tables with one registry per record and at least one field are joined; with none,
        /// the result is null.
        /// </summary>
        public static string GetTableQuery(string entityTableName, out HashSet<string> fieldCols, out HashSet<string> keyCols, Type objectType)
        {
            keyCols = new HashSet<string>();
            fieldCols = new HashSet<string>();
            if (!GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(objectType.Name))
                return null;

            List<string> keys = objectType.GetKeys(false);
            List<string> keysWithPrefix = objectType.GetKeys(true);
            var columns = new List<string>();
            var keyColumns = new List<string>();
            foreach (string key in keys)
            {
                PropertyInfo pi = objectType.GetProperty(key);
                if (pi == null)
                {
                    keyColumns.Add(null);
                    continue;
                }
                DBField attr = pi.GetCustomAttributes(typeof(DBField), false).FirstOrDefault() as DBField;
                string column = attr != null ? attr.FieldName : key;
                columns.Add(string.Format("{0}.{1} AS '{0}.{2}'", entityTableName, column, key));
                keyCols.Add(entityTableName + "." + key);
                keyColumns.Add(column);
            }

            string joins = string.Empty;
            foreach (ExtraFieldsTable extraTable in GlobalVars.GlobalDictionaryExtraTablesByType[objectType.Name].Values)
            {
                string extraTableName = extraTable.GetFullTableName();
                if (extraTable.AllowMultipleRegistries || !GlobalVars.GlobalDictionaryExtraFieldsByTable.ContainsKey(extraTableName)
                    || GlobalVars.GlobalDictionaryExtraFieldsByTable[extraTableName].Count == 0)
                    continue;

                columns.Add(string.Format("{0}.Id AS '{1}.Id'", extraTableName, extraTable.Name));
                fieldCols.Add(extraTable.Name + ".Id");
                foreach (EntityExtraField field in GlobalVars.GlobalDictionaryExtraFieldsByTable[extraTableName].Values)
                {
                    columns.Add(string.Format("{0}.{1} AS '{2}.{1}'", extraTableName, field.Name, extraTable.Name));
                    fieldCols.Add(extraTable.Name + "." + field.Name);
                }

                string on = string.Empty;
                for (int i = 0; i < keys.Count; i++)
                {
                    if (keyColumns[i] == null)
                        continue;
                    on += (on.Length == 0 ? " ON " : " AND ") + string.Format("{0}.{1} = {2}.{3}", entityTableName, keyColumns[i], extraTableName, keysWithPrefix[i]);
                }
                joins += " LEFT JOIN " + extraTableName + on;
            }

            if (joins.Length == 0)
                return null;
            return "SELECT " + string.Join(", ", columns) + " FROM " + entityTableName + joins + " ";
        }
    }
}
