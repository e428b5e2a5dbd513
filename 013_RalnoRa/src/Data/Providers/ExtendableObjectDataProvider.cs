/*
 * Reads, writes and deletes the extra-field values that extendable entities keep in their
 * CustomValues bag. These values live in side tables named "{table}_{TypeName}_extrafields" and
 * are described by the GlobalVars dictionaries. Fill and the FillAll overloads run a query built
 * by the non-generic ExtendableObjectDataProvider.GetTableQuery, match the returned rows to
 * entities by their key columns, and copy each non-null column into the entity under its
 * "table.column" name; most overloads convert boolean fields through DbUtil.GetBoolean. Save,
 * Delete and UpdateTableRecords go the other way: they group CustomValues entries by the prefix
 * before the first dot and issue parameterized INSERT, UPDATE or DELETE commands. The
 * FillExtraTableReference methods copy a document's linked reference record into the same bag
 * under "ExtraTableReferences." keys, and most commands run against the database handle chosen at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System.Reflection;
using System.Data.Common;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// T decides which extra tables and key properties are used. Its type name selects the entries
    /// of GlobalDictionaryExtraTablesByType and forms the side table names, and its key lists are
    /// read once in the constructor. Apart from these lists and the database handle an instance
    /// keeps no state between calls, so one provider can serve many entities of T.
    /// </summary>
    public class ExtendableObjectDataProvider<T> where T : RalnoRa.Entities.ExtendableObject
    {
        /// <summary>
        /// Key names of T read with GetKeys(false). Fill looks up properties by these names and
        /// pairs each name by position with the values that GetKeysValues returns.
        /// </summary>
        private List<string> _entitykeys;
        /// <summary>
        /// Key names read with GetKeys(true). Save, InsertRecord and UpdateTableRecords use them as
        /// column names in the side tables and pair them by index with GetKeysValues(…, true), so
        /// both must list the keys in the same order.
        /// </summary>
        private List<string> _entitykeysWithPrefix;

        /// <summary>
        /// Set once by either constructor and used for every query, every parameter creation and
        /// every DbType check in this class, except the XDfreeProvider lookups.
        /// </summary>
        private DbUniversal _currentDb;

        /// <summary>
        /// Takes the handle that Db.CurrentDatabase returns at construction time; the instance
        /// keeps that handle even if the global current database is changed later.
        /// </summary>
        public ExtendableObjectDataProvider()
        {
            _entitykeys = typeof(T).GetKeys(false);
            _entitykeysWithPrefix = typeof(T).GetKeys(true);

            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Uses the handle passed in instead of Db.CurrentDatabase; the key lists are read the same
        /// way as in the parameterless constructor.
        /// </summary>
        public ExtendableObjectDataProvider(DbUniversal context)
        {
            _entitykeys = typeof(T).GetKeys(false);
            _entitykeysWithPrefix = typeof(T).GetKeys(true);

            _currentDb = context;
        }

        /// <summary>
        /// Fills the extendable object values with extra fields selected by code.
        /// </summary>
        /// <param name="extObject">The ext object.</param>
        public void Fill(ref T extObject)
        {
            // Passing null makes the overload below fall back to the table mapped to T in
            // TypeToTableNameMapping.
            Fill(ref extObject, null);

        }

        /// <summary>
        /// Method for populating object given primary keys.
        /// The Extendable object given must have all keys initialized.
        /// </summary>
        /// <param name="extObject">Entity to be populated</param>
        /// <param name="BaseTableName">The name of the base table, if needed to be defined explicity</param>
        public void Fill(ref T extObject, string BaseTableName)
        {
            // Loads a single extra row for this entity and copies its columns into it. Work is
            // done only for the XDSale and XDRetalho programs, and only when T has extra tables
            // registered; otherwise the call returns and the object is unchanged. Each early
            // return below (no table name, no query, no usable key, no row) also leaves the object
            // unchanged.
            Type etype = typeof(T);
            

            List<string> entityKeys = _entitykeys;
            if ((SolroMex.DefaultXDProg == License.XDProg.XDSale ||
                 SolroMex.DefaultXDProg == License.XDProg.XDRetalho) &&
                  GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(etype.Name))
            {
                // An explicit BaseTableName takes priority; a null or empty one falls back to the
                // table mapped to T.
                string tablename = BaseTableName;
                if (String.IsNullOrEmpty(tablename))
                    tablename = GlobalVars.TypeToTableNameMapping[etype];
                if (string.IsNullOrEmpty(tablename))
                    return;

                HashSet<string> FieldCols;
                HashSet<string> KeyCols;
                // GetTableQuery returns the SELECT text and fills the out sets with the
                // "table.column" names of the extra fields and of the key columns. A null query
                // means there is nothing to read for this table.
                string query = ExtendableObjectDataProvider.GetTableQuery(tablename, out FieldCols, out KeyCols, etype);

                if (query == null)
                    return;

                string wherequery;
                DbParameter[] wheredyparams;
                // The object's key values become the WHERE clause. When every key value is null no
                // clause is built and the method returns, so the query is never run without a key
                // filter.
                if (!TryBuildWhereClause(etype, entityKeys, tablename, extObject, query, out wherequery, out wheredyparams))
                    return;

                // Only the row read and the copy are guarded. Errors there are logged, and any
                // values already copied stay on the object. Errors from the query building above
                // reach the caller.
                try
                {
                    DataRow row = _currentDb.GetDataRow(wherequery, wheredyparams);
                    // A null row means no extra record exists for this key, so the object keeps
                    // the values it already had.
                    if (row == null)
                        return;

                    PopulateObjectFromRow(row, FieldCols, etype, ref extObject);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }
        }

        private bool TryBuildWhereClause(Type extObjectType,
                                         List<string> entityKeys,
                                         string entityTableName,
                                         T extObject,
                                         string baseQuery,
                                         out string finalQuery,
                                         out DbParameter[] parameters)
        {
            finalQuery = null;
            List<string> whereConditions = new List<string>();
            List<DbParameter> whereParamsList = new List<DbParameter>();

            // Values are read from the object in key order. The entry keyValues[i] is the value of
            // the key named entityKeys[i], and only their positions link the two.
            object[] keyValues = extObjectType.GetKeysValues(extObject, true);

            for (int i = 0; i < entityKeys.Count; i++)
            {
                object value = keyValues[i];
                // A null key value is left out of the filter rather than compared to NULL, so a
                // partly set key narrows the search only by the keys that do have values.
                if (value == null) continue;

                string logicalKeyName = entityKeys[i];
                PropertyInfo prop = extObjectType.GetProperty(logicalKeyName);

                // The column name defaults to the key's property name, and a DBField attribute on
                // the property overrides it. For example, key "Code" with a DBField whose
                // FieldName is "ItemCode", on table "Items", yields " Items.ItemCode = @p_ItemCode
                // ".
                string dbFieldName = logicalKeyName;
                if (prop != null)
                {
                    DBField dbField = prop.GetCustomAttributes(typeof(DBField), false)
                                         .FirstOrDefault() as DBField;

                    if (dbField != null)
                        dbFieldName = dbField.FieldName;
                }

                // Key values are bound as parameters; only the table and column names are written
                // into the SQL text.
                DbParameter param = _currentDb.CreateParameter("@p_" + dbFieldName, value);
                whereParamsList.Add(param);
                whereConditions.Add($" {entityTableName}.{dbFieldName} = {param.ParameterName} ");
            }

            if (whereConditions.Count == 0)
            {
                parameters = Array.Empty<DbParameter>();
                return false;
            }

            // Example: keys A=1 and B="x" on table T0 give "baseQuery WHERE  T0.A = @p_A  AND
            // T0.B = @p_B ".
            finalQuery = baseQuery + " WHERE " + string.Join(" AND ", whereConditions);
            parameters = whereParamsList.ToArray();
            return true;
        }

        /// <summary>
        /// Copies each non-null column named in fieldCols from the row into the object, using the
        /// column's "table.column" name as the key. The copy runs once for every extra table of T
        /// that does not allow multiple registries, and each pass writes the same columns. A type
        /// whose extra tables all allow multiple registries therefore gets nothing copied.
        /// </summary>
        private void PopulateObjectFromRow(DataRow row,
                                           HashSet<string> fieldCols,
                                           Type entityType,
                                           ref T extObject)
        {
            foreach (ExtraFieldsTable tableinfo in GlobalVars.GlobalDictionaryExtraTablesByType[entityType.Name].Values)
            {
                // Skipped tables only remove a pass: the inner loop does not depend on tableinfo.
                if (tableinfo.AllowMultipleRegistries) continue;

                foreach (string cname in fieldCols)
                {
                    // Null and DBNull are skipped, so a database NULL leaves any value already on
                    // the object as it was.
                    if (row[cname] == null || row[cname] == DBNull.Value) continue;

                    // Only fields declared as bool in the extra-field metadata go through
                    // DbUtil.GetBoolean. Unresolved columns and all other types get the raw value
                    // the data provider returned.
                    EntityExtraField field = ResolveField(cname, entityType);
                    if (field != null && field.FieldType == typeof(bool))
                    {
                        extObject[cname] = DbUtil.GetBoolean(_currentDb.DbType, row[cname]);
                    }
                    else
                    {
                        extObject[cname] = row[cname];
                    }
                }
            }
        }

        /// <summary>
        /// Maps a "table.column" name to its field metadata. The part before the first dot is
        /// looked up among T's extra tables, and the part after it among that table's fields, which
        /// are keyed by GetFullTableName. Returns null for a name without a dot, an unknown table
        /// or an unknown column. Example: "Extra1.Color" gives table "Extra1" and column "Color".
        /// For "a.b.c" the column is "b".
        /// </summary>
        private EntityExtraField ResolveField(string fieldCol, Type entityType)
        {
            string[] parts = fieldCol.Split('.');
            if (parts.Length < 2) return null;

            string tableName = parts[0];
            string shortCol = parts[1];

            if (!GlobalVars.GlobalDictionaryExtraTablesByType[entityType.Name].ContainsKey(tableName))
                return null;

            ExtraFieldsTable tableinfo = GlobalVars.GlobalDictionaryExtraTablesByType[entityType.Name][tableName];
            if (!GlobalVars.GlobalDictionaryExtraFieldsByTable[tableinfo.GetFullTableName()].ContainsKey(shortCol))
                return null;

            return GlobalVars.GlobalDictionaryExtraFieldsByTable[tableinfo.GetFullTableName()][shortCol];
        }


        /// <summary>
        /// Fills many entities from one query. It runs only on MySQL, and only when T has extra
        /// tables and a mapped base table. The side data is read in full with no filter, and each
        /// row is matched to an entity in values by its key columns, so the cost grows with rows
        /// times entities. Rows with no matching entity are ignored, and entities without a row are
        /// left unchanged.
        /// </summary>
        public void FillAll(List<T> values)
        {
            try
            {
                if ((_currentDb.DbType == DbTypes.MySql) &&
                    GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(typeof(T).Name) &&
                    GlobalVars.TypeToTableNameMapping.ContainsKey(typeof(T)))
                {
                    string entityTableName = GlobalVars.TypeToTableNameMapping[typeof(T)];

                    HashSet<string> fieldColumns, keyColumns;
                    string query = ExtendableObjectDataProvider.GetTableQuery<T>(entityTableName, out fieldColumns, out keyColumns);

                    // The key columns are copied into a list so that IsSameEntity can pair
                    // keyCols[i] with keyProperties[i] by index. Both come from enumerating the
                    // same HashSet, so they share its order.
                    var keyCols = new List<string>(keyColumns);

                    List<PropertyInfo> keyProperties = new List<PropertyInfo>();
                    foreach (string keyCol in keyColumns)
                    {
                        // Key columns arrive as "baseTable.Property", and removing the base table
                        // prefix gives the property name on T. A column with no matching property
                        // adds null, which makes IsSameEntity return false for every entity, so no
                        // row is matched.
                        PropertyInfo keyPropertyInfo = typeof(T).GetProperty(keyCol.Replace(entityTableName + ".", ""));
                        keyProperties.Add(keyPropertyInfo);
                    }

                    if (query != null)
                    {
                        // The query has no WHERE clause here, so every extra row of the type is
                        // loaded at once.
                        DataTable rows = _currentDb.GetDataTable(query);
                        if (rows != null)
                        {
                            foreach (DataRow reader in rows.Rows)
                            {
                                T currentValue = default(T);
                                // FirstOrDefault takes the first matching entity, so when values
                                // holds duplicate keys only the first of them is filled.
                                currentValue = values.FirstOrDefault(x => IsSameEntity(x, keyProperties, keyCols, entityTableName, reader));

                                if (currentValue != null)
                                {
                                    foreach (string c in fieldColumns)
                                    {
                                        // We need to check if the extrafield type is bool, and if so, call the DbUtils method to convert the value from database to bool
                                        // We can cast values to bool when the database is long like SQlite or MySql, but it fails in MSSQL (throws casting exception)
                                        if (reader[c] != null && reader[c] != DBNull.Value)
                                        {
                                            EntityExtraField field = null;

                                            string[] splitedFieldCol = c.Split('.');
                                            if (splitedFieldCol.Length >= 2)
                                            {
                                                string tableNam = splitedFieldCol[0];
                                                string shortColName = splitedFieldCol[1];

                                                if (GlobalVars.GlobalDictionaryExtraTablesByType[typeof(T).Name].ContainsKey(tableNam))
                                                {
                                                    // A short column named "id", in any case, is treated
                                                    // as an int field without a metadata lookup. Its
                                                    // value is therefore copied raw and never passed
                                                    // through the bool conversion.
                                                    if (shortColName.Equals("id", StringComparison.CurrentCultureIgnoreCase))
                                                    {
                                                        field = new EntityExtraField()
                                                        {
                                                            FieldType = typeof(int),
                                                            Name = shortColName,
                                                            TableName = tableNam
                                                        };
                                                    }
                                                    else
                                                    {
                                                        ExtraFieldsTable extraTableInfo = GlobalVars.GlobalDictionaryExtraTablesByType[typeof(T).Name][tableNam];

                                                        if (GlobalVars.GlobalDictionaryExtraFieldsByTable[extraTableInfo.GetFullTableName()].ContainsKey(shortColName))
                                                        {
                                                            field = GlobalVars.GlobalDictionaryExtraFieldsByTable[extraTableInfo.GetFullTableName()][shortColName];
                                                        }
                                                    }
                                                }
                                            }

                                            // A column that cannot be resolved to metadata is
                                            // still copied, as its raw value.
                                            if (field != null)
                                            {
                                                if (field.FieldType == typeof(bool))
                                                {
                                                    currentValue[c] = DbUtil.GetBoolean(_currentDb.DbType, reader[c]);
                                                }
                                                else
                                                {
                                                    currentValue[c] = reader[c];
                                                }
                                            }
                                            else
                                            {
                                                currentValue[c] = reader[c];
                                            }                                                
                                         }
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Same matching as the list overload above, except that T1 supplies the entities and their
        /// key properties, while T still chooses the table, the query and the metadata. An optional
        /// whereClause narrows the rows read. Unlike the T overload, an "id" column has no special
        /// case and goes through the general metadata lookup.
        /// </summary>
        public void FillAll<T1>(List<T1> values, string whereClause = null, DbParameter[] commandParameters = null) where T1 : ExtendableObject
        {
            try
            {
                if ((_currentDb.DbType == DbTypes.MySql) &&
                    GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(typeof(T).Name) &&
                    GlobalVars.TypeToTableNameMapping.ContainsKey(typeof(T)))
                {
                    string entityTableName = GlobalVars.TypeToTableNameMapping[typeof(T)];

                    HashSet<string> fieldColumns, keyColumns;
                    string query = ExtendableObjectDataProvider.GetTableQuery<T>(entityTableName, out fieldColumns, out keyColumns);

                    var keyCols = new List<string>(keyColumns);

                    List<PropertyInfo> keyProperties = new List<PropertyInfo>();
                    foreach (string keyCol in keyColumns)
                    {
                        // Properties are read from T1, so T1 needs key properties with the same
                        // names as T's key columns; otherwise no row matches.
                        PropertyInfo keyPropertyInfo = typeof(T1).GetProperty(keyCol.Replace(entityTableName + ".", ""));
                        keyProperties.Add(keyPropertyInfo);
                    }

                    if (query != null)
                    {
                        if (!String.IsNullOrEmpty(whereClause))
                        {
                            // whereClause is appended as given after the text from GetTableQuery,
                            // and its placeholders are bound from commandParameters.
                            query += " WHERE " + whereClause;
                        }

                        DataTable rows = _currentDb.GetDataTable(query, commandParameters);
                        if (rows != null)
                        {
                            foreach (DataRow reader in rows.Rows)
                            {
                                T1 currentValue = default(T1);
                                currentValue = values.FirstOrDefault(x => IsSameEntity(x, keyProperties, keyCols, entityTableName, reader));

                                if (currentValue != null)
                                {
                                    foreach (string c in fieldColumns)
                                    {
                                        // We need to check if the extrafield type is bool, and if so, call the DbUtils method to convert the value from database to bool
                                        // We can cast values to bool when the database is long like SQlite or MySql, but it fails in MSSQL (throws casting exception)
                                        if (reader[c] != null && reader[c] != DBNull.Value)
                                        {
                                            EntityExtraField field = null;

                                            string[] splitedFieldCol = c.Split('.');
                                            if (splitedFieldCol.Length >= 2)
                                            {
                                                string tableNam = splitedFieldCol[0];
                                                string shortColName = splitedFieldCol[1];

                                                if (GlobalVars.GlobalDictionaryExtraTablesByType[typeof(T).Name].ContainsKey(tableNam))
                                                {
                                                    ExtraFieldsTable extraTableInfo = GlobalVars.GlobalDictionaryExtraTablesByType[typeof(T).Name][tableNam];

                                                    if (GlobalVars.GlobalDictionaryExtraFieldsByTable[extraTableInfo.GetFullTableName()].ContainsKey(shortColName))
                                                    {
                                                        field = GlobalVars.GlobalDictionaryExtraFieldsByTable[extraTableInfo.GetFullTableName()][shortColName];
                                                    }
                                                }
                                            }

                                            if (field != null)
                                            {
                                                if (field.FieldType == typeof(bool))
                                                {
                                                    currentValue[c] = DbUtil.GetBoolean(_currentDb.DbType, reader[c]);
                                                }
                                                else
                                                {
                                                    currentValue[c] = reader[c];
                                                }
                                            }
                                            else
                                            {
                                                currentValue[c] = reader[c];
                                            } 
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

      

        /// <summary>
        /// Finds entities by key value instead of by scanning: each key column's value, converted
        /// to a string, is tried as a key of the dictionary. The table, query and metadata still
        /// come from T, while the entities are of type T1. No "id" special case is applied.
        /// </summary>
        public void FillAll<T1>(Dictionary<string, T1> values, string whereClause = null, DbParameter[] commandParameters = null) where T1 : ExtendableObject
        {
            try
            {
                if ((_currentDb.DbType == DbTypes.MySql) &&
                    GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(typeof (T).Name) &&
                    GlobalVars.TypeToTableNameMapping.ContainsKey(typeof(T)))
                {

                  
                    HashSet<string> keycolumns;
                    HashSet<string> columns;
                    string query = ExtendableObjectDataProvider.GetTableQuery<T>(GlobalVars.TypeToTableNameMapping[typeof(T)], out columns, out keycolumns);
                    if (query != null)
                    {
                        if (!String.IsNullOrEmpty(whereClause))
                        {
                            query += " WHERE " + whereClause;
                        }

                        DataTable rows = _currentDb.GetDataTable(query, commandParameters);
                        if (rows != null)
                        {
                            foreach (DataRow reader in rows.Rows)
                            {
                                T1 currentValue = default(T1);
                                // With several key columns, every one is tried and the last one
                                // that matches a dictionary key decides the entity. Example: key
                                // columns A and B with row values "7" and "9", and a dictionary
                                // holding both "7" and "9", fill the entity stored under "9".
                                foreach (string k in keycolumns)
                                {
                                    if (reader[k] != null && values.ContainsKey(reader[k].ToString()))
                                    {
                                        currentValue = values[reader[k].ToString()];
                                    }
                                }
                                // currentValue is still null when no key column matched, and the
                                // row is skipped.
                                if (currentValue != null)
                                {
                                    foreach (string c in columns)
                                    {
                                        // We need to check if the extrafield type is bool, and if so, call the DbUtils method to convert the value from database to bool
                                        // We can cast values to bool when the database is long like SQlite or MySql, but it fails in MSSQL (throws casting exception)
                                        if (reader[c] != null && reader[c] != DBNull.Value)
                                        {
                                            EntityExtraField field = null;

                                            string[] splitedFieldCol = c.Split('.');
                                            if (splitedFieldCol.Length >= 2)
                                            {
                                                string tableNam = splitedFieldCol[0];
                                                string shortColName = splitedFieldCol[1];

                                                if (GlobalVars.GlobalDictionaryExtraTablesByType[typeof(T).Name].ContainsKey(tableNam))
                                                {
                                                    ExtraFieldsTable extraTableInfo = GlobalVars.GlobalDictionaryExtraTablesByType[typeof(T).Name][tableNam];

                                                    if (GlobalVars.GlobalDictionaryExtraFieldsByTable[extraTableInfo.GetFullTableName()].ContainsKey(shortColName))
                                                    {
                                                        field = GlobalVars.GlobalDictionaryExtraFieldsByTable[extraTableInfo.GetFullTableName()][shortColName];
                                                    }
                                                }
                                            }

                                            if (field != null)
                                            {
                                                if (field.FieldType == typeof(bool))
                                                {
                                                    currentValue[c] = DbUtil.GetBoolean(_currentDb.DbType, reader[c]);
                                                }
                                                else
                                                {
                                                    currentValue[c] = reader[c];
                                                }
                                            }
                                            else
                                            {
                                                currentValue[c] = reader[c];
                                            }                                            
                                        }
                                    }
                                }

                            }
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Compares the entity's key property values with the row's key columns as strings,
        /// position by position. For example, an int property 42 matches a long column value 42
        /// because both print "42". Any exception, such as a null property value, a null
        /// PropertyInfo or a missing column, counts as no match. With zero keys every entity
        /// matches.
        /// </summary>
        private bool IsSameEntity(object value, List<PropertyInfo> keyProperties, List<string> keys, string entityTableName, DataRow record)
        {
            try
            {
                for (int i = 0; i < keys.Count; i++)
                {
                    if (!keyProperties[i].GetValue(value,null).ToString().Equals(record[keys[i]].ToString()))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }



        /// <summary>
        /// Uses the same dictionary lookup as the generic dictionary overload, with no filter and
        /// with the "id" special case. Unlike the other overloads, a column is copied only when it
        /// is an "id" column or resolves to a known extra field; any other column is not written.
        /// </summary>
        public void FillAll(Dictionary<string, T> values)
        {
            try
            {
                if ((_currentDb.DbType == DbTypes.MySql) &&
                    GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(typeof(T).Name) &&
                    GlobalVars.TypeToTableNameMapping.ContainsKey(typeof(T)))
                {

                    HashSet<string> keycolumns;
                    HashSet<string> columns;
                    string query = ExtendableObjectDataProvider.GetTableQuery<T>(GlobalVars.TypeToTableNameMapping[typeof(T)], out columns, out keycolumns);
                    if (query != null)
                    {
                        DataTable rows = _currentDb.GetDataTable(query);
                        if (rows != null)
                        {
                            foreach (DataRow reader in rows.Rows)
                            {
                                T currentValue = default(T);

                               
                                foreach (string k in keycolumns)
                                {
                                    if (reader[k] != null && values.ContainsKey(reader[k].ToString()))
                                    {
                                        currentValue = values[reader[k].ToString()];
                                    }
                                }

                                if (currentValue != null)
                                {
                                    foreach (string c in columns)
                                    {
                                        // This DBNull test is equivalent to the != DBNull.Value
                                        // comparison used in the other overloads.
                                        if (reader[c] != null && !(reader[c] is DBNull))
                                        {
                                            EntityExtraField field = null;
                                           
                                            string[] splitedFieldCol = c.Split('.');
                                            if (splitedFieldCol.Length >= 2)
                                            {
                                                string tableNam = splitedFieldCol[0];
                                                string shortColName = splitedFieldCol[1];

                                                if (GlobalVars.GlobalDictionaryExtraTablesByType[typeof(T).Name].ContainsKey(tableNam))
                                                {
                                                    if (shortColName.Equals("id", StringComparison.CurrentCultureIgnoreCase))
                                                     {
                                                         field = new EntityExtraField()
                                                         {
                                                             FieldType = typeof(int),
                                                             Name = shortColName,
                                                             TableName = tableNam
                                                         };
                                                     }
                                                    else
                                                    {
                                                        ExtraFieldsTable extraTableInfo = GlobalVars.GlobalDictionaryExtraTablesByType[typeof(T).Name][tableNam];

                                                        if (GlobalVars.GlobalDictionaryExtraFieldsByTable[extraTableInfo.GetFullTableName()].ContainsKey(shortColName))
                                                        {
                                                            field = GlobalVars.GlobalDictionaryExtraFieldsByTable[extraTableInfo.GetFullTableName()][shortColName];
                                                        }
                                                    }
                                                }
                                            }

                                            // There is no else branch here, so columns without
                                            // metadata are dropped instead of being copied raw.
                                            if (field != null)
                                            {
                                                if (field.FieldType == typeof(bool))
                                                {
                                                    currentValue[c] = DbUtil.GetBoolean(_currentDb.DbType, reader[c]);
                                                }
                                                else
                                                {
                                                    currentValue[c] = reader[c];
                                                }
                                            }
                                        }
                                    }

                                }

                            }
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Uses the same lookup by key value, but each dictionary value is cast to T. A value of
        /// another type throws InvalidCastException; the catch logs it, and rows already processed
        /// keep their values. Every non-null column is copied raw, without a metadata lookup or
        /// bool conversion.
        /// </summary>
        public void FillAll(Dictionary<string, object> values)
        {
            try
            {
                if ((_currentDb.DbType == DbTypes.MySql) &&
                    GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(typeof(T).Name) &&
                    GlobalVars.TypeToTableNameMapping.ContainsKey(typeof(T)))
                {

                    HashSet<string> keycolumns;
                    HashSet<string> columns;
                    string query = ExtendableObjectDataProvider.GetTableQuery<T>(GlobalVars.TypeToTableNameMapping[typeof(T)], out columns, out keycolumns);
                    if (query != null)
                    {
                        DataTable rows = _currentDb.GetDataTable(query);
                        if (rows != null)
                        {
                            foreach (DataRow reader in rows.Rows)
                            {
                                T currentValue = default(T);


                                foreach (string k in keycolumns)
                                {
                                    if (reader[k] != null && values.ContainsKey(reader[k].ToString()))
                                    {
                                        currentValue = (T)values[reader[k].ToString()];
                                    }
                                }

                                if (currentValue != null)
                                {
                                    foreach (string c in columns)
                                    {
                                        if (reader[c] != null && reader[c] != DBNull.Value)
                                        {
                                            currentValue[c] = reader[c];
                                        }
                                    }

                                }

                            }
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }


        /// <summary>
        /// Fills the extra fields marked by a document detail with the proper reference object.
        /// </summary>
        /// <param name="extObject">To object to populate</param>
        /// <param name="documentGuid">The unique identification of the document.</param>
        /// <param name="detailGuid">The unique identification of a document detail (guid)</param>
        public void FillExtraTableReference(ref T extObject, Guid documentGuid, string detailGuid = null)
        {
            try
            {
                // A null detailGuid is passed to Get as an empty string, so the provider always
                // receives a string.
                string DocDetail_guid = string.Empty;

                if (detailGuid != null)
                {
                    DocDetail_guid = detailGuid;
                }



                DocumentExtraFieldReferenceProvider provider = new DocumentExtraFieldReferenceProvider(this._currentDb);
                // The reference is looked up by the document guid string and the detail guid. A
                // null result means there is no reference, and the object is left untouched.
                DocumentExtraFieldReference docRef = provider.Get(documentGuid.ToString(), DocDetail_guid);

                if (docRef != null)
                {

                    // BaseTypeName chooses the reference type, compared case-insensitively. An
                    // empty name, "Entity" and any unrecognized name all fall back to Entity.
                    // Example: "xdfree02" selects XDfree02.
                    Type referenceObjectTypeToFill = null;

                    if (string.IsNullOrEmpty(docRef.BaseTypeName))
                    {
                        referenceObjectTypeToFill = typeof(Entity);
                    }
                    else if (docRef.BaseTypeName.Equals("Entity", StringComparison.InvariantCultureIgnoreCase))
                    {
                        referenceObjectTypeToFill = typeof(Entity);
                    }
                    else if (docRef.BaseTypeName.Equals("ItemBE", StringComparison.InvariantCultureIgnoreCase))
                    {
                        referenceObjectTypeToFill = typeof(ItemBE);
                    }
                    else if (docRef.BaseTypeName.Equals("XDFree01", StringComparison.InvariantCultureIgnoreCase))
                    {
                        referenceObjectTypeToFill = typeof(XDfree01);
                    }
                    else if (docRef.BaseTypeName.Equals("XDFree02", StringComparison.InvariantCultureIgnoreCase))
                    {
                        referenceObjectTypeToFill = typeof(XDfree02);
                    }
                    else if (docRef.BaseTypeName.Equals("XDFree03", StringComparison.InvariantCultureIgnoreCase))
                    {
                        referenceObjectTypeToFill = typeof(XDfree03);
                    }
                    else
                    {
                        referenceObjectTypeToFill = typeof(Entity);
                    }

                    // The reference itself is stored under "DocumentExtraFieldReference",
                    // replacing any earlier one, so that SaveExtraTableReference and
                    // DeleteExtraTableReference can find it later.
                    if (extObject.CustomValues.ContainsKey(typeof(DocumentExtraFieldReference).Name))
                    {
                        extObject.CustomValues[typeof(DocumentExtraFieldReference).Name] = docRef;
                    }
                    else
                    {
                        extObject.CustomValues.Add(typeof(DocumentExtraFieldReference).Name, docRef);
                    }

                    // XDfree types are read as a whole record through their own provider. Other
                    // types go through the registry that the reference returns.
                    if (referenceObjectTypeToFill.InheritsFrom(typeof(XDfreeBE)))
                    {



                        // The result is used without a null check. If Select returns null, the
                        // reads below throw and the catch logs the error: the reference above is
                        // already stored, but no "ExtraTableReferences." value is written.
                        XDfreeBE refObj = new XDfreeProvider(docRef.BaseTypeName).Select(docRef.ExtraFieldRegistryId);


                        // Example: BaseTypeName "XDFree01" gives
                        // "ExtraTableReferences.XDFree01.TableId". The name is used exactly as
                        // stored in the reference, without changing its case.
                        string referenceObjectPrefix = string.Format("ExtraTableReferences.{0}.TableId", docRef.BaseTypeName);
                        // Existing keys are updated through the object's indexer and new keys are
                        // added to CustomValues, so repeated fills overwrite entries instead of
                        // adding duplicates.
                        if (extObject.CustomValues.ContainsKey(referenceObjectPrefix))
                        {
                            extObject[referenceObjectPrefix] = refObj.TableId;
                        }
                        else
                        {
                            extObject.CustomValues.Add(referenceObjectPrefix, refObj.TableId);
                        }

                        referenceObjectPrefix = string.Format("ExtraTableReferences.{0}.Id", docRef.BaseTypeName);
                        if (extObject.CustomValues.ContainsKey(referenceObjectPrefix))
                        {
                            extObject[referenceObjectPrefix] = refObj.Id;
                        }
                        else
                        {
                            extObject.CustomValues.Add(referenceObjectPrefix, refObj.Id);
                        }

                        referenceObjectPrefix = string.Format("ExtraTableReferences.{0}.KeyId", docRef.BaseTypeName);
                        if (extObject.CustomValues.ContainsKey(referenceObjectPrefix))
                        {
                            extObject[referenceObjectPrefix] = refObj.KeyId;
                        }
                        else
                        {
                            extObject.CustomValues.Add(referenceObjectPrefix, refObj.KeyId);
                        }
                        referenceObjectPrefix = string.Format("ExtraTableReferences.{0}.Name", docRef.BaseTypeName);
                        if (extObject.CustomValues.ContainsKey(referenceObjectPrefix))
                        {
                            extObject[referenceObjectPrefix] = refObj.Name;
                        }
                        else
                        {
                            extObject.CustomValues.Add(referenceObjectPrefix, refObj.Name);
                        }

                        // Each custom value of the reference record is copied under the same
                        // prefix, for example "ExtraTableReferences.XDFree01.Color".
                        foreach (KeyValuePair<string, object> pair in refObj.CustomValues)
                        {
                            referenceObjectPrefix = string.Format("ExtraTableReferences.{0}.{1}", docRef.BaseTypeName, pair.Key);
                            if (extObject.CustomValues.ContainsKey(referenceObjectPrefix))
                            {
                                extObject[referenceObjectPrefix] = pair.Value;
                            }
                            else
                            {
                                extObject.CustomValues.Add(referenceObjectPrefix, pair.Value);
                            }
                        }
                    }
                    else
                    {
                        // GetRegistry receives the reference type's name and its key names read
                        // with GetKeys(true). A null result writes nothing beyond the reference
                        // stored above.
                        ExtraFieldsRegistry fillRegistry = docRef.GetRegistry(referenceObjectTypeToFill.Name, referenceObjectTypeToFill.GetKeys(true));

                        if (fillRegistry != null)
                        {
                            if (extObject.CustomValues.ContainsKey(typeof(ExtraFieldsRegistry).Name))
                            {
                                extObject.CustomValues[typeof(ExtraFieldsRegistry).Name] = fillRegistry;
                            }
                            else
                            {
                                extObject.CustomValues.Add(typeof(ExtraFieldsRegistry).Name, fillRegistry);
                            }

                            // In this branch the prefix uses ExtraTableName rather than
                            // BaseTypeName, for example "ExtraTableReferences.Extra1.Id".
                            string referenceObjectPrefix = string.Format("ExtraTableReferences.{0}.Id", docRef.ExtraTableName);
                            if (extObject.CustomValues.ContainsKey(referenceObjectPrefix))
                            {
                                extObject[referenceObjectPrefix] = fillRegistry.Id;
                            }
                            else
                            {
                                extObject.CustomValues.Add(referenceObjectPrefix, fillRegistry.Id);
                            }

                            foreach (KeyValuePair<string, object> pair in fillRegistry.Values)
                            {
                                referenceObjectPrefix = string.Format("ExtraTableReferences.{0}.{1}", docRef.ExtraTableName, pair.Key);
                                if (extObject.CustomValues.ContainsKey(referenceObjectPrefix))
                                {
                                    extObject[referenceObjectPrefix] = pair.Value;
                                }
                                else
                                {
                                    extObject.CustomValues.Add(referenceObjectPrefix, pair.Value);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Fills the extra fields marked by a document detail with the proper reference object.
        /// This is on the provider that includes an internal bag to cache the extra records, to allow faster querying.
        /// This can be used right after a FillAll
        /// </summary>
        /// <param name="extObject">The ext object.</param>
        /// <param name="values">The cached references, indexed by detail GUID.</param>
        /// <param name="detailGuid">The detail GUID.</param>
        public void FillExtraTableReference(ref T extObject, Dictionary<string, DocumentExtraFieldReference> values, string detailGuid)
        {
            try
            {
                // References come from a dictionary prepared by the caller and keyed by detail
                // guid, so no database lookup is needed for the reference. A missing key leaves
                // the object untouched. A null detailGuid makes TryGetValue throw
                // ArgumentNullException, which the catch logs.
                DocumentExtraFieldReference docRef;

                if (values.TryGetValue(detailGuid, out docRef))
                {
                    // extObject is passed by value, but T is a class type, so the changes still
                    // reach the caller's object.
                    FillExtraTableReferenceObject(extObject, docRef);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Applies the same type mapping and key writes as the database-backed
        /// FillExtraTableReference, but checks the XDfree record for null before use. It has no try
        /// block of its own, so its errors reach the caller's catch.
        /// </summary>
        private void FillExtraTableReferenceObject(T extObject, DocumentExtraFieldReference docRef)
        {
            if (docRef != null)
            {

                Type referenceObjectTypeToFill = null;

                if (string.IsNullOrEmpty(docRef.BaseTypeName))
                {
                    referenceObjectTypeToFill = typeof(Entity);
                }
                else if (docRef.BaseTypeName.Equals("Entity", StringComparison.InvariantCultureIgnoreCase))
                {
                    referenceObjectTypeToFill = typeof(Entity);
                }
                else if (docRef.BaseTypeName.Equals("ItemBE", StringComparison.InvariantCultureIgnoreCase))
                {
                    referenceObjectTypeToFill = typeof(ItemBE);
                }
                else if (docRef.BaseTypeName.Equals("XDFree01", StringComparison.InvariantCultureIgnoreCase))
                {
                    referenceObjectTypeToFill = typeof(XDfree01);
                }
                else if (docRef.BaseTypeName.Equals("XDFree02", StringComparison.InvariantCultureIgnoreCase))
                {
                    referenceObjectTypeToFill = typeof(XDfree02);
                }
                else if (docRef.BaseTypeName.Equals("XDFree03", StringComparison.InvariantCultureIgnoreCase))
                {
                    referenceObjectTypeToFill = typeof(XDfree03);
                }
                else
                {
                    referenceObjectTypeToFill = typeof(Entity);
                }

                if (extObject.CustomValues.ContainsKey(typeof(DocumentExtraFieldReference).Name))
                {
                    extObject.CustomValues[typeof(DocumentExtraFieldReference).Name] = docRef;
                }
                else
                {
                    extObject.CustomValues.Add(typeof(DocumentExtraFieldReference).Name, docRef);
                }



                if (referenceObjectTypeToFill.InheritsFrom(typeof(XDfreeBE)))
                {

                    XDfreeBE refObj = new XDfreeProvider(docRef.BaseTypeName).Select(docRef.ExtraFieldRegistryId);

                    // When no XDfree record is found, only the reference stored above is added to
                    // the object.
                    if (refObj != null)
                    {
                        string referenceObjectPrefix = string.Format("ExtraTableReferences.{0}.TableId", docRef.BaseTypeName);
                        if (extObject.CustomValues.ContainsKey(referenceObjectPrefix))
                        {
                            extObject[referenceObjectPrefix] = refObj.TableId;
                        }
                        else
                        {
                            extObject.CustomValues.Add(referenceObjectPrefix, refObj.TableId);
                        }

                        referenceObjectPrefix = string.Format("ExtraTableReferences.{0}.Id", docRef.BaseTypeName);
                        if (extObject.CustomValues.ContainsKey(referenceObjectPrefix))
                        {
                            extObject[referenceObjectPrefix] = refObj.Id;
                        }
                        else
                        {
                            extObject.CustomValues.Add(referenceObjectPrefix, refObj.Id);
                        }

                        referenceObjectPrefix = string.Format("ExtraTableReferences.{0}.KeyId", docRef.BaseTypeName);
                        if (extObject.CustomValues.ContainsKey(referenceObjectPrefix))
                        {
                            extObject[referenceObjectPrefix] = refObj.KeyId;
                        }
                        else
                        {
                            extObject.CustomValues.Add(referenceObjectPrefix, refObj.KeyId);
                        }

                        referenceObjectPrefix = string.Format("ExtraTableReferences.{0}.Name", docRef.BaseTypeName);
                        if (extObject.CustomValues.ContainsKey(referenceObjectPrefix))
                        {
                            extObject[referenceObjectPrefix] = refObj.Name;
                        }
                        else
                        {
                            extObject.CustomValues.Add(referenceObjectPrefix, refObj.Name);
                        }

                        foreach (KeyValuePair<string, object> pair in refObj.CustomValues)
                        {
                            referenceObjectPrefix = string.Format("ExtraTableReferences.{0}.{1}", docRef.BaseTypeName, pair.Key);
                            if (extObject.CustomValues.ContainsKey(referenceObjectPrefix))
                            {
                                extObject[referenceObjectPrefix] = pair.Value;
                            }
                            else
                            {
                                extObject.CustomValues.Add(referenceObjectPrefix, pair.Value);
                            }
                        }
                    }
                }
                else
                {
                    ExtraFieldsRegistry fillRegistry = docRef.GetRegistry(referenceObjectTypeToFill.Name, referenceObjectTypeToFill.GetKeys(true));

                    if (fillRegistry != null)
                    {
                        if (extObject.CustomValues.ContainsKey(typeof(ExtraFieldsRegistry).Name))
                        {
                            extObject.CustomValues[typeof(ExtraFieldsRegistry).Name] = fillRegistry;
                        }
                        else
                        {
                            extObject.CustomValues.Add(typeof(ExtraFieldsRegistry).Name, fillRegistry);
                        }

                        string referenceObjectPrefix = string.Format("ExtraTableReferences.{0}.Id", docRef.ExtraTableName);
                        if (extObject.CustomValues.ContainsKey(referenceObjectPrefix))
                        {
                            extObject[referenceObjectPrefix] = fillRegistry.Id;
                        }
                        else
                        {
                            extObject.CustomValues.Add(referenceObjectPrefix, fillRegistry.Id);
                        }

                        foreach (KeyValuePair<string, object> pair in fillRegistry.Values)
                        {
                            referenceObjectPrefix = string.Format("ExtraTableReferences.{0}.{1}", docRef.ExtraTableName, pair.Key);
                            if (extObject.CustomValues.ContainsKey(referenceObjectPrefix))
                            {
                                extObject[referenceObjectPrefix] = pair.Value;
                            }
                            else
                            {
                                extObject.CustomValues.Add(referenceObjectPrefix, pair.Value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the reference that a FillExtraTableReference call stored on the object; an object
        /// without one is skipped. Errors are logged and then rethrown, so a failed save reaches
        /// the caller, unlike the fill and delete methods.
        /// </summary>
        public void SaveExtraTableReference(T extObject, bool isNew)
        {
            try
            {
                if (extObject.CustomValues.ContainsKey(typeof(DocumentExtraFieldReference).Name))
                {
                    DocumentExtraFieldReference docRef = (DocumentExtraFieldReference)extObject.CustomValues[typeof(DocumentExtraFieldReference).Name];
                    DocumentExtraFieldReferenceProvider provider = new DocumentExtraFieldReferenceProvider(this._currentDb);
                    provider.Save(docRef, isNew);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the reference stored on the object, if there is one. Errors are logged and not
        /// rethrown.
        /// </summary>
        public void DeleteExtraTableReference(T extObject)
        {
            try
            {
                if (extObject.CustomValues.ContainsKey(typeof(DocumentExtraFieldReference).Name))
                {
                    DocumentExtraFieldReference docRef = (DocumentExtraFieldReference)extObject.CustomValues[typeof(DocumentExtraFieldReference).Name];
                    DocumentExtraFieldReferenceProvider provider = new DocumentExtraFieldReferenceProvider(this._currentDb);
                    provider.Delete(docRef);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);                
            }
        }

        /// <summary>
        /// Method for saving extra field values to the database.
        /// This method is responsible to decide if will save or update the information, and will also take care of properly 
        /// saving foregin key references to master object.
        /// </summary>
        /// <param name="Entity">The extendable object to be saved.</param>
        /// <param name="ForceInsert">if set to <c>true</c> [force insert].</param>
        public void Save(T Entity, bool ForceInsert = false)
        {
            // Writes the extra values of one entity, one side table at a time. Every CustomValues
            // key is split at its first dot, and the prefix names the extra table. Entries are
            // ignored unless "{prefix}_{TypeName}_extrafields" is a registered extra-field table.
            // Each table is written once, when its first entry is reached, from a record that
            // ConvertToRecord builds from all of the table's fields.
            Type etype = null;
            etype = typeof(T);

            // The prefixed key names are the key columns of the side table, and keyValues is
            // paired with them by index.
            List<string> entityKeys = _entitykeysWithPrefix;
            if (GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(etype.Name))
            {
                object[] keyValues = etype.GetKeysValues(Entity, true);

                RalnoRa.Entities.ExtendableObject LocalEntity = (RalnoRa.Entities.ExtendableObject)Entity;

                HashSet<string> hashtSavedTables = new HashSet<string>();
                // Indexing with ElementAt instead of foreach lets InsertRecord add a "table.Id"
                // entry to CustomValues inside the loop without invalidating an enumerator. Each
                // ElementAt call enumerates the bag again, so the cost grows quadratically with
                // the number of entries.
                for (int i = 0; i < LocalEntity.CustomValues.Count; i++)
                {
                    KeyValuePair<string, object> pair = LocalEntity.CustomValues.ElementAt(i);

                    string tableName = string.Empty;

                    // A key without a dot, or one that starts with a dot, gives an empty prefix.
                    // Example: "Extra1.Color" on type Item gives prefix "Extra1" and table
                    // "Extra1_Item_extrafields".
                    int n = pair.Key.IndexOf(".");
                    if (n > 0)
                    {
                        tableName = pair.Key.Substring(0, n);
                    }

                    string tableIndexer = string.Format("{0}_{1}_extrafields", tableName, etype.Name);
                    if (GlobalVars.GlobalDictionaryExtraFieldsByTable.ContainsKey(tableIndexer)
                        && !hashtSavedTables.Contains(tableName))
                    {
                        Dictionary<string, EntityExtraField> entityFields = GlobalVars.GlobalDictionaryExtraFieldsByTable[tableIndexer];

                        ExtraTableRecord record = LocalEntity.ConvertToRecord(tableName, entityFields.Values.ToList());
                        List<DbParameter> pp = new List<DbParameter>();
                        // A new record (Id 0) or a forced insert goes straight to InsertRecord. A
                        // forced insert keeps the record's existing non-zero Id.
                        if ((record.Id == 0) | ForceInsert)
                        {
                            InsertRecord(tableIndexer, entityKeys, keyValues, record, LocalEntity, tableName);
                        }
                        else
                        {
                            // Otherwise the database is asked whether a row with this Id exists.
                            // The LIMIT 1 syntax requires an engine that supports it, such as
                            // MySQL.
                            string checkIfExistQuerry = "SELECT 1 FROM " + tableIndexer + " WHERE Id = @p_id LIMIT 1";
                            pp.Add(_currentDb.CreateParameter("@p_id", record.Id));

                            object existValue = _currentDb.ExecuteScalarCommand(checkIfExistQuerry, pp.ToArray());
                            int existValueInteger;
                            // Any result that parses as an integer means the row exists. A null
                            // result, meaning no row, falls through to an insert that uses the
                            // record's current Id.
                            if (existValue != null && int.TryParse(existValue.ToString(), out existValueInteger))
                            {

                                    string updatequerry = string.Format("UPDATE {0}", tableIndexer);
                                    string whereparc = " WHERE Id = @p_id";
                                    string setparc = " SET ";
                                    // The entity key columns are always set, so the row follows
                                    // the entity's current key values.
                                    for (int keynr = 0; keynr < entityKeys.Count; keynr++)
                                    {
                                        string key = entityKeys[keynr];
                                        object value = keyValues[keynr];
                                        setparc += string.Format(" {0} = @p_{0}, ", key);
                                        pp.Add(_currentDb.CreateParameter("@p_" + key, value));
                                    }

                                    // With no custom values nothing is updated for this table; the
                                    // key columns are not written on their own.
                                    if (record.CustomValues.Count > 0)
                                    {
                                        for (int j = 0; j < record.CustomValues.Count; j++)
                                        {
                                            string field = record.CustomValues.ElementAt(j).Key;
                                            object value = record.CustomValues.ElementAt(j).Value;

                                            // Only the last field leaves out the trailing comma,
                                            // which ends the SET list.
                                            if (j == record.CustomValues.Count - 1)
                                            {
                                                setparc += string.Format(" {0} = @p_{0} ", field);
                                            }
                                            else
                                            {
                                                setparc += string.Format(" {0} = @p_{0}, ", field);
                                            }
                                            pp.Add(_currentDb.CreateParameter("@p_" + field, value));

                                            // A custom field whose name equals an entity key,
                                            // ignoring case, also adds a WHERE condition on that
                                            // key's value.
                                            string existediKey = entityKeys.FirstOrDefault(x => field.Equals(x, StringComparison.InvariantCultureIgnoreCase));
                                            if (existediKey != null)
                                            {
                                                whereparc += string.Format(" AND {0} = @p_{1}", existediKey, field);
                                            }
                                        }

                                        // Example: keys [K] and fields [Color, Size] give "UPDATE
                                        // t SET  K = @p_K,  Color = @p_Color,  Size = @p_Size
                                        // WHERE Id = @p_id".
                                        updatequerry = updatequerry + setparc + whereparc;

                                        _currentDb.ExecuteCommand(updatequerry,pp.ToArray());
                                    }
                            }
                            else
                            {
                                InsertRecord(tableIndexer, entityKeys, keyValues, record, LocalEntity, tableName);
                            }
                        }
                        // Marking the prefix stops later entries of the same table from writing it
                        // again.
                        hashtSavedTables.Add(tableName);
                    }
                }                
            }         

        }


        /// <summary>
        /// Method for deleting the extra field values of an extendable object from the database.
        /// </summary>
        /// <param name="Entity">The extendable object whose extra values are deleted.</param>
        public void Delete(T Entity)
        {
            // Removes the entity's row from each side table registered for T that appears in
            // CustomValues, once per table. The row is identified by the Id that ConvertToRecord
            // reads from the bag.
            if (GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(typeof(T).Name))
            {
                RalnoRa.Entities.ExtendableObject LocalEntity = (RalnoRa.Entities.ExtendableObject)Entity;

                HashSet<string> hashtSavedTables = new HashSet<string>();
                foreach (KeyValuePair<string, object> pair in LocalEntity.CustomValues)
                {
                    string tableName = string.Empty;

                    int n = pair.Key.IndexOf(".");
                    if (n > 0)
                    {
                        tableName = pair.Key.Substring(0, n);
                    }


                    string tableIndexer = string.Format("{0}_{1}_extrafields", tableName, typeof(T).Name);
                    if (GlobalVars.GlobalDictionaryExtraFieldsByTable.ContainsKey(tableIndexer)
                        && !hashtSavedTables.Contains(tableName))
                    {
                        Dictionary<string, EntityExtraField> entityFields = GlobalVars.GlobalDictionaryExtraFieldsByTable[tableIndexer];

                        ExtraTableRecord record = LocalEntity.ConvertToRecord(tableName, entityFields.Values.ToList());

                        string SQLDelete = "Delete from " + tableIndexer + " Where  Id = @p_id";
                        _currentDb.ExecuteCommand(SQLDelete, _currentDb.CreateParameter("@p_id", record.Id));
                    }
                    // The prefix is marked even when its table is not registered; this only makes
                    // later entries with the same prefix skip the check.
                    hashtSavedTables.Add(tableName);
                }
            }
        }

        private void InsertRecord(string fullTableName, List<string> entitykeys, object[] keyValues, ExtraTableRecord record, ExtendableObject extObject, string tableName)
        {
            List<DbParameter> pp = new List<DbParameter>();

            if (record.Id == 0)
            {
                record.Id = GetNextFreeId(fullTableName);
                if (record.Id == 0)
                    throw new InvalidOperationException("Could not obtain a new Id for " + fullTableName);
                extObject.CustomValues[tableName + ".Id"] = record.Id;
            }

            string querry = string.Format("INSERT INTO {0}", fullTableName);
            string parca1 = "( ";
            string parca2 = " VALUES ( ";

            parca1 += "Id, ";
            parca2 += "@p_id, ";
            pp.Add(_currentDb.CreateParameter("@p_id", record.Id));
            for (int keynr = 0; keynr < entitykeys.Count; keynr++)
            {
                string key = entitykeys[keynr];
                object value = keyValues[keynr];

                parca1 += key + ", ";
                parca2 += "@p_" + key + ", ";
                pp.Add(_currentDb.CreateParameter("@p_" + key, value));
            }
            // Only the last custom field closes the column lists. With no custom values no insert
            // runs, even though a new Id may already have been written back to the object.
            if (record.CustomValues.Count > 0)
            {
                for (int j = 0; j < record.CustomValues.Count; j++)
                {
                    string field = record.CustomValues.ElementAt(j).Key;
                    object value = record.CustomValues.ElementAt(j).Value;

                    if (j == record.CustomValues.Count - 1)
                    {
                        parca1 += field + ")";
                        parca2 += "@p_" + field + ")";
                    }
                    else
                    {
                        parca1 += field + ", ";
                        parca2 += "@p_" + field + ", ";
                    }
                    pp.Add(_currentDb.CreateParameter("@p_" + field, value));
                }

                // Example: keys [K] and fields [Color] give "INSERT INTO t( Id, K, Color) VALUES (
                // @p_id, @p_K, @p_Color)".
                querry = querry + parca1 + parca2;
                _currentDb.ExecuteCommand(querry, pp.ToArray());
            }
        }

        /// <summary>
        /// Gets the next free id to be used in the insert an extra values for MyISAM tables (that do not support autoincrement)
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns></returns>
        public int GetNextFreeId(string tableName)
        {
            // Example: a highest Id of 41 gives 42, and an empty table, where MAX returns NULL,
            // gives 1. The value is only read, not reserved, so it stays free only until the next
            // insert into that table.
            string Query = "SELECT IFNULL( MAX(Id) + 1,1) FROM " + tableName;

            try
            {
                DataRow row = _currentDb.GetDataRow(Query);
                if (row != null)
                    return Convert.ToInt32(row[0].ToString());

                // Returns 0 when no row comes back or the query fails. The caller then stops
                // without inserting.
                return 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return 0;
            }
        }


        /// <summary>
        /// Deletes all extra field values from a given document guid, to be used before saving a bundle of detail objects.        
        /// </summary>
        /// <param name="documentGuid">The document guid.</param>
        public void DeleteAllDetails(Guid documentGuid)
        {
            DeleteAllDetails(documentGuid.ToString());
        }


        /// <summary>
        /// Deletes all extra field values from a given document guid, to be used before saving a bundle of detail objects.        
        /// </summary>
        /// <param name="documentGuid">The document guid.</param>
        public void DeleteAllDetails(string documentGuid)
        {
            // The regular document path reads detail rows from DocumentsBodys; the suspended path
            // below uses SuspendedDocumentsBodys.
            DeleteAllDetails("DocumentsBodys", documentGuid);
        }

        /// <summary>
        /// Deletes all extra field values from a suspended document, to be used before saving a suspended detail objects.        
        /// </summary>
        /// <param name="documentGuid">The document guid.</param>
        public void DeleteAllSuspendedDetails(string documentGuid)
        {
            DeleteAllDetails("SuspendedDocumentsBodys", documentGuid);
        }

        /// <summary>
        /// Works on the extra tables of SalesDocumentDetail, whatever T is, and does nothing when
        /// that type has none. For each table it deletes the extra rows whose
        /// SalesDocumentDetail_guid matches a detail row with the given DocumentGuid. The "DELETE
        /// t.* FROM t INNER JOIN" form is MySQL syntax.
        /// </summary>
        private void DeleteAllDetails(string detailsTableName, string documentGuid)
        {
            if (GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(typeof(SalesDocumentDetail).Name))
            {
                string deleteSQL = @"DELETE {0}.* FROM {0} INNER JOIN {1} ON {0}.SalesDocumentDetail_guid={1}.Guid
                                              WHERE {1}.DocumentGuid = @p_docGuid";
                Dictionary<string, ExtraFieldsTable> extraTables = GlobalVars.GlobalDictionaryExtraTablesByType[typeof(SalesDocumentDetail).Name];

                // The same parameter array is reused for every table's command.
                DbParameter[] parameters = { _currentDb.CreateParameter("@p_docGuid", documentGuid) };

                foreach (ExtraFieldsTable tbl in extraTables.Values)
                {
                    // Placeholder {0} becomes the extra table's full name and {1} becomes the
                    // details table.
                    string query = string.Format(deleteSQL, tbl.GetFullTableName(), detailsTableName);

                    _currentDb.ExecuteCommand(query, parameters);
                }
            }
        }



        public void UpdateTableRecords(T entity, List<object> oldKeys)
        {
            Type etype = typeof(T);

            List<string> entityKeys = _entitykeysWithPrefix;

            if (GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(etype.Name))
            {
                Dictionary<string, ExtraFieldsTable> extraTables = GlobalVars.GlobalDictionaryExtraTablesByType[etype.Name];
                object[] keyValues = etype.GetKeysValues(entity, true);

                const string queryformat = "UPDATE {0} SET {1} WHERE {2}";

                foreach (ExtraFieldsTable table in extraTables.Values)
                {
                    if (table.AllowMultipleRegistries)
                    {
                        string[] setConditions = new string[entityKeys.Count];
                        string[] whereConditions = new string[entityKeys.Count];

                        List<DbParameter> paramlist = new List<DbParameter>();

                        // Uses the same "{name}_{TypeName}_extrafields" pattern that Save builds
                        // from the CustomValues prefix.
                        string fullTablename = table.Name + "_" + etype.Name + "_extrafields";
                        for (int keyIndex = 0; keyIndex < entityKeys.Count; keyIndex++)
                        {
                            // Example: two keys give "SET k0=@value0,k1=@value1 WHERE k0=@key0 AND
                            // k1=@key1", with the new values bound to @value and the old values
                            // bound to @key.
                            DbParameter parameter = _currentDb.CreateParameter(string.Format("@value{0}", keyIndex), keyValues[keyIndex]);
                            setConditions[keyIndex] = entityKeys[keyIndex] + "=" + parameter.ParameterName;
                            paramlist.Add(parameter);

                            parameter = _currentDb.CreateParameter(string.Format("@key{0}", keyIndex), oldKeys[keyIndex]);
                            whereConditions[keyIndex] = entityKeys[keyIndex] + "=" + parameter.ParameterName;
                            paramlist.Add(parameter);
                        }

                        // With no keys there is nothing to match, so no command is run.
                        if (entityKeys.Count > 0)
                        {
                            _currentDb.ExecuteCommand(string.Format(queryformat, fullTablename, string.Join(",", setConditions), string.Join(" AND ", whereConditions)),paramlist.ToArray());
                        }
                    }
                }
            }
        }
    }
}
