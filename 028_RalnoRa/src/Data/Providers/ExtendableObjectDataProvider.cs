/*
 * Reads and writes the extra-field columns attached to an ExtendableObject's base table, using the
 * registries in GlobalVars to learn which extra tables and fields exist for a type. getTableQuery
 * builds one SELECT that LEFT JOINs every single-record extra table onto the entity table by its
 * key columns, and it returns the column aliases it used. Fill, the FillAll overloads and
 * IsSameEntity then read rows through those aliases and copy non-null values into the object's
 * indexer. Save and Delete go the other way: they group CustomValues by the prefix before the
 * first dot and issue INSERT, UPDATE or DELETE on the matching "{prefix}_{Type}_extrafields"
 * table. FillExtraTableReference and its save and delete partners handle a per-document link to an
 * extra-table record kept in CustomValues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using System.Reflection;
using System.Data;
using RalnoRa.Utils;
using RalnoRa.License;
using System.Data.Common;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// One instance serves one entity type, because the cached key lists and getTableQuery's
    /// default entity type both come from T.
    /// </summary>
    public class ExtendableObjectDataProvider<T> where T : ExtendableObject
    {
        /// <summary>
        /// Key property names of T. Fill looks up each one's DBField attribute, if any, to get the
        /// real column name.
        /// </summary>
        List<string> _entitykeys;
        /// <summary>
        /// Prefixed key names. Save uses them as the key column names of the extra tables and as
        /// parameter suffixes.
        /// </summary>
        List<string> _entitykeysWithPrefix;
        /// <summary>
        /// Every query and command in this class runs on this connection. The constructor sets it
        /// once and nothing changes it afterwards.
        /// </summary>
        DbUniversal _currentDb;

        /// <summary>
        /// Holds the reference Db.CurrentDatabase returns at construction, so a later change of the
        /// current database does not reach this instance.
        /// </summary>
        public ExtendableObjectDataProvider()
        {
            // GetKeys with false gives the plain key names and with true the prefixed form. Later
            // code pairs these two lists, and the key values, by index.
            _entitykeys = Extensions.GetKeys(typeof(T),false);
            _entitykeysWithPrefix = Extensions.GetKeys(typeof(T), true);
            _currentDb = Db.CurrentDatabase;
        }
        /// <summary>
        /// Same set-up as the default constructor, but every statement runs on the supplied
        /// database.
        /// </summary>
        public ExtendableObjectDataProvider(DbUniversal context)
        {
            _entitykeys = Extensions.GetKeys(typeof(T), false);
            _entitykeysWithPrefix = Extensions.GetKeys(typeof(T), true);
            _currentDb = context;
        }

        /// <summary>
        /// Passing null makes the overload below take the table mapped to T in
        /// GlobalVars.TypeToTableNameMapping.
        /// </summary>
        public void Fill(ref T extObject)
        {
            this.Fill(ref extObject,null);
        }
        /// <summary>
        /// Loads the single-row extra tables for one record. This only runs when the active program
        /// is SyvoVan1 and extra tables are registered for T. BaseTableName overrides the table
        /// mapped to T; if neither gives a name, nothing is loaded.
        /// </summary>
        public void Fill(ref T extObject,string BaseTableName)
        {
            Type objectType = null;
            objectType = typeof(T);

            List<string> keys = _entitykeys;

            if (SolroMex.DefaultXDProg == XDProg.SyvoVan1 && GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(objectType.Name))
            {
                string xs_entityTableName = BaseTableName;
                if (string.IsNullOrEmpty(xs_entityTableName))
                {
                    xs_entityTableName = GlobalVars.TypeToTableNameMapping[objectType];
                }
                if (string.IsNullOrEmpty(xs_entityTableName))
                    return;

                HashSet<string> KeyCols, FieldCols;
                // Returns SELECT ... FROM ... LEFT JOIN ..., or null when T has no single-record
                // extra table with fields. FieldCols receives the aliases of the extra columns to
                // copy; KeyCols is not used here.
                string xs_sql = getTableQuery(xs_entityTableName, out FieldCols, out KeyCols, objectType);
                if (xs_sql != null)
                {
                    // One slot per key. A key whose value is null gets no condition, and its slot
                    // stays null.
                    DbParameter[] pars = new DbParameter[keys.Count];
                    xs_sql += "WHERE ";
                    object[] keyValues = Extensions.GetKeysValues(objectType, extObject, true);
                    int Max = keys.Count - 1;
                    // Trace with keys Code and Branch on table Items, neither with DBField: the
                    // loop appends "WHERE  Items.Code = @p_Code AND  Items.Branch = @p_Branch ",
                    // and Max keeps the last condition free of AND.
                    for (int i = 0; i < keys.Count; i++)
                    {
                        if (keyValues[i] != null)
                        {
                            PropertyInfo pi = objectType.GetProperty(keys[i]);
                            if (pi != null)
                            {
                                // A DBField attribute renames the column. A property Code mapped
                                // to column ItemCode gives the condition " Items.ItemCode = "
                                // followed by a parameter built as @p_ItemCode.
                                DBField attr = pi.GetCustomAttributes(typeof(DBField), false).FirstOrDefault() as DBField;
                                if (attr != null)
                                {
                                    pars[i] = _currentDb.CreateParameter("@p_" + attr.FieldName,keyValues[i]);
                                    
                                    if (i == Max)
                                    {
                                        xs_sql += string.Format(" {0}.{1} = {2} ", xs_entityTableName, attr.FieldName, pars[i].ParameterName);
                                    }
                                    else
                                    {
                                        xs_sql += string.Format(" {0}.{1} = {2} AND ", xs_entityTableName, attr.FieldName, pars[i].ParameterName);
                                    }
                                }
                                else
                                {
                                    // Without the attribute, the property name itself serves as
                                    // the column name and the parameter suffix.
                                    pars[i] = _currentDb.CreateParameter("@p_" + keys[i], keyValues[i]);
                                    
                                    if (i == Max)
                                    {
                                        xs_sql += string.Format(" {0}.{1} = {2} ", xs_entityTableName, keys[i], pars[i].ParameterName);
                                    }
                                    else
                                    {
                                        xs_sql += string.Format(" {0}.{1} = {2} AND ", xs_entityTableName, keys[i], pars[i].ParameterName);
                                    }
                                }
                            }
                        }
                    }
                    // Query and conversion failures are logged and swallowed. The object keeps
                    // whatever values were copied before the failure.
                    try
                    {
                        // Only one row is read, so the keys are meant to pick a single entity row.
                        // The LEFT JOINs keep that row even when an extra table has no record; its
                        // extra columns then come back as DBNull and are skipped.
                        DataRow row = _currentDb.GetDataRow(xs_sql, pars);
                        if (row != null)
                        {
                            // This lookup cannot miss, because the outer condition already checked
                            // ContainsKey for objectType.Name.
                            Dictionary<string, ExtraFieldsTable> extraTables = GlobalVars.GlobalDictionaryExtraTablesByType[objectType.Name];
                            foreach (ExtraFieldsTable extraField in extraTables.Values)
                            {
                                // The copy below runs once for each registered table that allows
                                // only one record. FieldCols already covers all such tables at
                                // once.
                                if (!extraField.AllowMultipleRegistries)
                                {
                                    //FieldCols
                                    foreach (string key in FieldCols)
                                    {
                                        // DBNull columns are skipped, so a missing extra record
                                        // does not overwrite values already on the object.
                                        if (row[key] != null && row[key] != DBNull.Value)
                                        {
                                            EntityExtraField fieldType = null;
                                            // An alias such as "Ext.Flag" splits into the extra
                                            // table's Name and the field name. These two parts
                                            // locate the EntityExtraField definition in the two
                                            // GlobalVars registries.
                                            var keySplit = key.Split('.');
                                            if (keySplit.Length >= 2)
                                            {
                                                var extraTableName = keySplit[0];
                                                var extraFieldName = keySplit[1];
                                                if (GlobalVars.GlobalDictionaryExtraTablesByType[typeof(T).Name].ContainsKey(extraTableName))
                                                {
                                                    var extraTable = GlobalVars.GlobalDictionaryExtraTablesByType[typeof(T).Name][extraTableName];
                                                    if (GlobalVars.GlobalDictionaryExtraFieldsByTable[extraTable.GetFullTableName()].ContainsKey(extraFieldName))
                                                        fieldType = GlobalVars.GlobalDictionaryExtraFieldsByTable[extraTable.GetFullTableName()][extraFieldName];
                                                }
                                            }
                                            if (fieldType != null)
                                            {
                                                // Boolean fields go through the database type's
                                                // GetBoolean, because the stored value need not be a
                                                // bool. All other values, and columns with no
                                                // registered definition, are copied as read.
                                                if (fieldType.FieldType == typeof(bool))
                                                {
                                                    extObject[key] = _currentDb.DbType.GetBoolean(row[key]);
                                                }
                                                else
                                                {
                                                    extObject[key] = row[key];
                                                }
                                            }
                                            else
                                            {
                                                extObject[key] = row[key];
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
            }


        }

        /// <summary>
        /// Loads extra fields for a whole list in one query. It reads every row of T's table joined
        /// with its extra tables and matches each row to a list element. It runs only when the
        /// database type is eDbTypes.Postgre and T has both extra tables and a table mapping;
        /// otherwise the list is left untouched. Failures are logged and swallowed.
        /// </summary>
        public void FillAll(List<T> values)
        {
            try
            {

                if (_currentDb.DbType == eDbTypes.Postgre && GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(typeof(T).Name) && GlobalVars.TypeToTableNameMapping.ContainsKey(typeof(T)))
                {
                    string entityTableName = GlobalVars.TypeToTableNameMapping[typeof(T)];
                    HashSet<string> keyCols, FieldCols;
                    // Passing null makes getTableQuery use T for properties and extra tables.
                    string xs_sql = this.getTableQuery(entityTableName, out FieldCols, out keyCols, null);
                    if (xs_sql != null)
                    {
                        // There is no WHERE clause, so the cost grows with the size of the table,
                        // not the size of the list.
                        DataTable dt = _currentDb.GetDataTable(xs_sql);
                        if (dt != null)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                // Each row is found by a linear search with IsSameEntity, so the
                                // work is rows times list length. A row that matches no element is
                                // skipped; when several elements match, only the first is filled.
                                var entityTmp = values.FirstOrDefault((x) => { return this.IsSameEntity(x,keyCols,entityTableName,row); });
                                if (entityTmp != null)
                                {
                                    foreach (string key in FieldCols)
                                    {
                                        // Same copy rule as Fill: skip DBNull, convert registered
                                        // bool fields, and copy everything else unchanged.
                                        if (row[key] != null && row[key] != DBNull.Value)
                                        {

                                            EntityExtraField fieldType = null;
                                            var keySplit = key.Split('.');
                                            if (keySplit.Length >= 2)
                                            {
                                                var extraTableName = keySplit[0];
                                                var extraFieldName = keySplit[1];
                                                if (GlobalVars.GlobalDictionaryExtraTablesByType[typeof(T).Name].ContainsKey(extraTableName))
                                                {
                                                    var extraTable = GlobalVars.GlobalDictionaryExtraTablesByType[typeof(T).Name][extraTableName];
                                                    if (GlobalVars.GlobalDictionaryExtraFieldsByTable[extraTable.GetFullTableName()].ContainsKey(extraFieldName))
                                                        fieldType = GlobalVars.GlobalDictionaryExtraFieldsByTable[extraTable.GetFullTableName()][extraFieldName];
                                                }
                                            }
                                            if (fieldType != null)
                                            {
                                                if (fieldType.FieldType == typeof(bool))
                                                {
                                                    entityTmp[key] = _currentDb.DbType.GetBoolean(row[key]);
                                                }
                                                else
                                                {
                                                    entityTmp[key] = row[key];
                                                }
                                            }
                                            else
                                            {
                                                entityTmp[key] = row[key];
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
        /// Variant whose table metadata comes from T1 while the list holds T2, with an optional
        /// filter. whereClause is appended verbatim after " WHERE ", and commandParameters go to
        /// GetDataTable, so any placeholders in the clause must be bound there.
        /// </summary>
        public void FillAll<T1,T2>(List<T2> values, string whereClause = null, DbParameter[] commandParameters = null) where T2 : ExtendableObject
        {
            try
            {

                if (_currentDb.DbType == eDbTypes.Postgre && GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(typeof(T1).Name) && GlobalVars.TypeToTableNameMapping.ContainsKey(typeof(T1)))
                {
                    string entityTableName = GlobalVars.TypeToTableNameMapping[typeof(T1)];
                    HashSet<string> keyCols, FieldCols;
                    // objectType is T1, so T1 supplies the extra tables and the properties
                    // inspected. getTableQuery still takes the key names themselves from T.
                    string xs_sql = this.getTableQuery(entityTableName, out FieldCols, out keyCols, typeof(T1));
                    if (xs_sql != null)
                    {
                        if (whereClause != null)
                        {
                            // The filter may refer to the entity table or to any joined extra
                            // table, since all of them appear in the FROM clause.
                            xs_sql += " WHERE " + whereClause;
                        }
                        DataTable dt = _currentDb.GetDataTable(xs_sql, commandParameters);
                        if (dt != null)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                // Each row is matched to a T2 element by reading the key
                                // properties by name off the element through reflection. An
                                // element lacking such a property makes IsSameEntity return false.
                                var entityTmp = values.FirstOrDefault((x) => { return this.IsSameEntity(x, keyCols, entityTableName, row); });
                                if (entityTmp != null)
                                {
                                    foreach (string key in FieldCols)
                                    {
                                        if (row[key] != null && row[key] != DBNull.Value)
                                        {

                                            EntityExtraField fieldType = null;
                                            var keySplit = key.Split('.');
                                            if (keySplit.Length >= 2)
                                            {
                                                var extraTableName = keySplit[0];
                                                var extraFieldName = keySplit[1];
                                                if (GlobalVars.GlobalDictionaryExtraTablesByType[typeof(T1).Name].ContainsKey(extraTableName))
                                                {
                                                    var extraTable = GlobalVars.GlobalDictionaryExtraTablesByType[typeof(T1).Name][extraTableName];
                                                    if (GlobalVars.GlobalDictionaryExtraFieldsByTable[extraTable.GetFullTableName()].ContainsKey(extraFieldName))
                                                        fieldType = GlobalVars.GlobalDictionaryExtraFieldsByTable[extraTable.GetFullTableName()][extraFieldName];
                                                }
                                            }
                                            if (fieldType != null)
                                            {
                                                if (fieldType.FieldType == typeof(bool))
                                                {
                                                    entityTmp[key] = _currentDb.DbType.GetBoolean(row[key]);
                                                }
                                                else
                                                {
                                                    entityTmp[key] = row[key];
                                                }
                                            }
                                            else
                                            {
                                                entityTmp[key] = row[key];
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
        /// Builds the SELECT shared by Fill and FillAll and reports the DataRow column names it
        /// creates. keyCols gets "table.key" for each key property found on objectType; fieldCols
        /// gets "Name.Id" and "Name.field" for each included extra table. Returns null when no
        /// extra table qualifies or no join can be formed.
        /// </summary>
        private string getTableQuery(string entityTableName, out HashSet<string> fieldCols, out HashSet<string> keyCols,Type objectType=null)
        {
            if (objectType == null)
            {
                objectType = typeof(T);
            }
            // objectType must have registered extra tables. Every public caller checks ContainsKey
            // before calling this method.
            Dictionary<string, ExtraFieldsTable> extraTables = GlobalVars.GlobalDictionaryExtraTablesByType[objectType.Name];
            keyCols = new HashSet<string>();
            fieldCols = new HashSet<string>();
            string colHeader = "SELECT ";
            // Key names come from T even when objectType is another type. A key with no matching
            // property on objectType is left out of both the column list and the joins.
            List<string> keysWithPrefix = Extensions.GetKeys(typeof(T), true);
            List<string> keys = Extensions.GetKeys(typeof(T), false);
            foreach (string key in keys)
            {
                PropertyInfo pi = objectType.GetProperty(key);
                if (pi != null)
                {
                    DBField attr = pi.GetCustomAttributes(typeof(DBField), false).FirstOrDefault() as DBField;
                    if (attr != null)
                    {
                        // Keys with a DBField attribute select the column name but alias it under
                        // the property name. keyCols records the same alias, and the DataRow is
                        // indexed by that.
                        colHeader += string.Format(" {0}.{1} AS '{0}.{2}', ", entityTableName, attr.FieldName,key);
                        // keyCols always stores the property-name form, matching the alias,
                        // whichever column was selected.
                        keyCols.Add(string.Format("{0}.{1}", entityTableName, key));
                    }
                    else
                    {
                        // Every key column ends in a comma. Extra columns always follow and close
                        // the list, because the method returns null when there are none.
                        colHeader += string.Format(" {0}.{1} AS '{0}.{1}', ", entityTableName, key);
                        keyCols.Add(string.Format("{0}.{1}",  entityTableName, key));
                    }
                }
            }

            // Only tables that allow a single record per entity and have at least one registered
            // field take part. A LEFT JOIN to a table with several records per entity would return
            // the entity row once per record.
            var sequence = extraTables.Values.Where((x) => { return !x.AllowMultipleRegistries && GlobalVars.GlobalDictionaryExtraFieldsByTable.ContainsKey(x.GetFullTableName()) && GlobalVars.GlobalDictionaryExtraFieldsByTable[x.GetFullTableName()].Count > 0; });
            List<ExtraFieldsTable> list2 = new List<ExtraFieldsTable>(sequence);
            // An empty list ends the build with null, which every caller treats as nothing to
            // load.
            if (list2 == null || list2.Count == 0)
                return null;
            string joins = string.Empty;
            // Example: entity table Items with key Code, and one extra table named Ext with full
            // name ExtFull and fields A and B, gives "SELECT  Items.Code AS 'Items.Code',
            // ExtFull.Id AS 'Ext.Id', ExtFull.A AS 'Ext.A', ExtFull.B AS 'Ext.B'  FROM Items LEFT
            // JOIN ExtFull ON Items.Code = ExtFull.{prefixed Code} ".
            foreach (ExtraFieldsTable extraField in list2)
            {
                string extraFieldName = extraField.Name;
                
                    
                string extraTableName = extraField.GetFullTableName();
                
                if (GlobalVars.GlobalDictionaryExtraFieldsByTable.ContainsKey(extraTableName))
                {
                    

                    // Columns are aliased by the table's Name, not its full table name. fieldCols
                    // entries therefore read like "Ext.A", which the fill methods split to find
                    // the field definition.
                    colHeader += string.Format("{0}.Id AS '{1}.Id', ", extraTableName, extraFieldName);
                    fieldCols.Add(string.Format("{0}.Id", extraFieldName));
                    Dictionary<string, EntityExtraField> extraFields = GlobalVars.GlobalDictionaryExtraFieldsByTable[extraTableName];
                    foreach (EntityExtraField ef in extraFields.Values)
                    {
                        // Only the last field of the last table is written without a trailing
                        // comma, so the column list ends correctly just before FROM.
                        if (extraField.Equals(list2.Last()))
                        {
                            if (ef.Equals(extraFields.Values.Last()))
                            {
                                colHeader += string.Format("{0}.{1} AS '{2}.{1}' ", extraTableName, ef.Name,extraFieldName);
                            }
                            else
                            {
                                colHeader += string.Format("{0}.{1} AS '{2}.{1}', ", extraTableName, ef.Name, extraFieldName);
                            }
                        }
                        else
                        {
                            colHeader += string.Format("{0}.{1} AS '{2}.{1}', ", extraTableName, ef.Name, extraFieldName);
                        }
                        fieldCols.Add(string.Format("{0}.{1}", extraFieldName, ef.Name));
                    }
                    // Each extra table is joined on all key columns. The first key opens LEFT JOIN
                    // ... ON, and each later key adds an AND condition. Each condition matches the
                    // entity column, renamed by DBField when present, to the extra table's
                    // prefixed key column at the same index.
                    for (int i = 0; i < keys.Count; i++)
                    {
                        string key = keys[i];
                        PropertyInfo pi = objectType.GetProperty(key);
                        if (pi != null)
                        {
                            DBField attr = pi.GetCustomAttributes(typeof(DBField), false).FirstOrDefault() as DBField;
                            if (attr != null)
                            {
                                if (key.Equals(keys[0])) joins += " LEFT JOIN " + extraTableName + string.Format(" ON {0}.{1} = {2}.{3} ", entityTableName, attr.FieldName, extraTableName, keysWithPrefix[i]);
                                else joins += string.Format(" AND {0}.{1} = {2}.{3} ", entityTableName, attr.FieldName, extraTableName, keysWithPrefix[i]);
                            }
                            else
                            {
                                if (key.Equals(keys[0])) joins += " LEFT JOIN " + extraTableName + string.Format(" ON {0}.{1} = {2}.{3} ", entityTableName, key, extraTableName, keysWithPrefix[i]);
                                else joins += string.Format(" AND {0}.{1} = {2}.{3} ", entityTableName, key, extraTableName, keysWithPrefix[i]);
                            }
                        }
                    }
                }
            }
            // joins is empty only when no key property was found on objectType. In that case null
            // is returned, so no unjoined query runs.
            if (string.IsNullOrEmpty(joins))
            {
                colHeader = null;
            }
            else
            {
                colHeader += " FROM " + entityTableName + joins;
            }
            return colHeader;
        }

        /// <summary>
        /// Compares an object with a row on every key column. The "table." prefix is stripped to
        /// get the property name (for example "Items.Code" gives Code), and the property value is
        /// compared with object.Equals against the row value. Boxed values of different types, such
        /// as Int32 5 and Int64 5, compare unequal. A missing property, a null property value or
        /// any other exception gives false; an empty key set gives true.
        /// </summary>
        private bool IsSameEntity(object value,HashSet<string> Keys,string entityTableName, DataRow record)
        {
            try
            {
                foreach (string key in Keys)
                {
                    string kk = key.Replace(entityTableName + ".", "");
                    var p = value.GetType().GetProperty(kk);

                    if (p.GetValue(value, null).Equals(record[key]) == false)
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
        /// Dictionary variant keyed by the string form of a key value, which avoids the list
        /// version's linear search. For each row every key column is tried, and when several match,
        /// the match from the column visited last in KeyCols wins. Fields are copied as read with
        /// DBNull skipped; there is no bool conversion here.
        /// </summary>
        public void FillAll(Dictionary<string, T> values)
        {
            try
            {

                if (_currentDb.DbType == eDbTypes.Postgre && GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(typeof(T).Name) && GlobalVars.TypeToTableNameMapping.ContainsKey(typeof(T)))
                {
                    string entityTableName = GlobalVars.TypeToTableNameMapping[typeof(T)]; ;
                    HashSet<string> KeyCols, FieldCols;
                    string xs_sql = this.getTableQuery(entityTableName, out FieldCols, out KeyCols, null);
                    if (xs_sql != null)
                    {
                        DataTable dt = _currentDb.GetDataTable(xs_sql);
                        if (dt != null)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                T entity = null;
                                // KeyCols holds aliases such as "Items.Code", which are also the
                                // DataRow column names.
                                foreach (string Key in KeyCols)
                                {
                                    if (row[Key] != null &&values.ContainsKey(row[Key].ToString()))
                                    {
                                        entity = values[row[Key].ToString()];
                                    }
                                }
                                if (entity != null)
                                {
                                    foreach (string key in FieldCols)
                                    {
                                        if (row[key] != null && !(row[key]  is DBNull))
                                        {
                                            entity[key] = row[key];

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
        /// Same as the Dictionary&lt;string, T&gt; variant, but for a dictionary of objects. Each
        /// matched value is cast to T; a value of another type throws InvalidCastException, which
        /// the outer catch logs, and the remaining rows are then not filled.
        /// </summary>
        public void FillAll(Dictionary<string, object> values)
        {
            try
            {

                if (_currentDb.DbType == eDbTypes.Postgre && GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(typeof(T).Name) && GlobalVars.TypeToTableNameMapping.ContainsKey(typeof(T)))
                {
                    string entityTableName = GlobalVars.TypeToTableNameMapping[typeof(T)]; ;
                    HashSet<string> KeyCols, FieldCols;
                    string xs_sql = this.getTableQuery(entityTableName, out FieldCols, out KeyCols, null);
                    if (xs_sql != null)
                    {
                        DataTable dt = _currentDb.GetDataTable(xs_sql);
                        if (dt != null)
                        {
                            foreach (DataRow row in dt.Rows)
                            {
                                T entity = null;
                                foreach (string Key in KeyCols)
                                {
                                    if (row[Key] != null && values.ContainsKey(row[Key].ToString()))
                                    {
                                        entity = (T)values[row[Key].ToString()];
                                    }
                                }
                                if (entity != null)
                                {
                                    foreach (string key in FieldCols)
                                    {
                                        if (row[key] != null && row[key] != DBNull.Value)
                                        {
                                            entity[key] = row[key];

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
        /// Looks up the extra-table reference stored for a document, or for one of its details when
        /// detailGuid is given, and copies it onto extObject. The reference itself goes into
        /// CustomValues under "DocumentExtraFieldReference", where SaveExtraTableReference and
        /// DeleteExtraTableReference later find it.
        /// </summary>
        public void FillExtraTableReference(ref T extObject, Guid documentGuid, string detailGuid = null)
        {
            try
            {

                string detail = string.Empty;
                if (detailGuid != null)
                {
                    detail = detailGuid;
                }
                DocumentExtraFieldReferenceProvider extReferenceProvider = new DocumentExtraFieldReferenceProvider(_currentDb);
                DocumentExtraFieldReference extReference = extReferenceProvider.Get(documentGuid.ToString(), detail);
                if (extReference != null)
                {
                    Type objectType = null;
                    // BaseTypeName chooses the type whose keys and registries are used. The match
                    // ignores case, and an empty or unrecognised name falls back to Entity.
                    if (string.IsNullOrEmpty(extReference.BaseTypeName))
                    {
                        objectType = typeof(Entity);
                    }
                    else if (extReference.BaseTypeName.Equals("Entity", StringComparison.InvariantCultureIgnoreCase)) objectType = typeof(Entity);
                    else if (extReference.BaseTypeName.Equals("ItemBE", StringComparison.InvariantCultureIgnoreCase)) objectType = typeof(ItemBE);
                    else if (extReference.BaseTypeName.Equals("XDFree01", StringComparison.InvariantCultureIgnoreCase)) objectType = typeof(XDfree01);
                    else if (extReference.BaseTypeName.Equals("XDFree02", StringComparison.InvariantCultureIgnoreCase)) objectType = typeof(XDfree02);
                    else if (extReference.BaseTypeName.Equals("XDFree03", StringComparison.InvariantCultureIgnoreCase)) objectType = typeof(XDfree03);
                    else objectType = typeof(Entity);
                    // Each value is replaced when its key already exists and added otherwise, so a
                    // repeat call overwrites earlier values instead of adding a duplicate key.
                    if (extObject.CustomValues.ContainsKey(typeof(DocumentExtraFieldReference).Name))
                    {
                        extObject.CustomValues[typeof(DocumentExtraFieldReference).Name] = extReference;
                    }
                    else
                    {
                        extObject.CustomValues.Add(typeof(DocumentExtraFieldReference).Name, extReference);
                    }
                    // For types derived from XDfreeBE, the record is fetched by
                    // ExtraFieldRegistryId through an XDfreeProvider built from BaseTypeName. Its
                    // TableId, Id, KeyId, Name and custom values are stored under
                    // "ExtraTableReferences.{BaseTypeName}.{field}". Existing keys are written
                    // through the object's indexer; new ones go through CustomValues.Add.
                    if (Extensions.InheritsFrom(objectType, typeof(XDfreeBE)))
                    {
                        XDfreeProvider freeProvider = new XDfreeProvider(extReference.BaseTypeName);
                        var freeEnt = freeProvider.Select(extReference.ExtraFieldRegistryId);
                        // BaseTypeName "XDFree01" gives keys such as
                        // "ExtraTableReferences.XDFree01.TableId". The key uses BaseTypeName as
                        // stored, so its letter case follows the stored reference, not the matched
                        // type.
                        string tableReferenceKey = string.Format("ExtraTableReferences.{0}.TableId", extReference.BaseTypeName);
                        if (extObject.CustomValues.ContainsKey(tableReferenceKey))
                        {
                            extObject[tableReferenceKey] = freeEnt.TableId;
                        }
                        else
                        {
                            extObject.CustomValues.Add(tableReferenceKey, freeEnt.TableId);
                        }
                        tableReferenceKey = string.Format("ExtraTableReferences.{0}.Id", extReference.BaseTypeName);
                        if (extObject.CustomValues.ContainsKey(tableReferenceKey))
                        {
                            extObject[tableReferenceKey] = freeEnt.Id;
                        }
                        else
                        {
                            extObject.CustomValues.Add(tableReferenceKey, freeEnt.Id);
                        }
                        tableReferenceKey = string.Format("ExtraTableReferences.{0}.KeyId", extReference.BaseTypeName);
                        if (extObject.CustomValues.ContainsKey(tableReferenceKey))
                        {
                            extObject[tableReferenceKey] = freeEnt.KeyId;
                        }
                        else
                        {
                            extObject.CustomValues.Add(tableReferenceKey, freeEnt.KeyId);
                        }
                        tableReferenceKey = string.Format("ExtraTableReferences.{0}.Name", extReference.BaseTypeName);
                        if (extObject.CustomValues.ContainsKey(tableReferenceKey))
                        {
                            extObject[tableReferenceKey] = freeEnt.Name;
                        }
                        else
                        {
                            extObject.CustomValues.Add(tableReferenceKey, freeEnt.Name);
                        }
                        // Each custom value of the fetched record keeps its own key under the same
                        // prefix; for example, Color becomes
                        // "ExtraTableReferences.{BaseTypeName}.Color".
                        foreach (var item in freeEnt.CustomValues)
                        {
                            tableReferenceKey = string.Format("ExtraTableReferences.{0}.{1}", extReference.BaseTypeName, item.Key);
                            if (extObject.CustomValues.ContainsKey(tableReferenceKey))
                            {
                                extObject[tableReferenceKey] = item.Value;
                            }
                            else
                            {
                                extObject.CustomValues.Add(tableReferenceKey, item.Value);
                            }
                        }
                    }
                    else
                    {
                        // Other types resolve an ExtraFieldsRegistry through the reference, using
                        // the type name and its prefixed keys. A null registry leaves only the
                        // reference stored on the object.
                        ExtraFieldsRegistry registry = extReference.GetRegistry(objectType.Name, Extensions.GetKeys(objectType, true));
                        if (registry != null)
                        {
                            if (extObject.CustomValues.ContainsKey(typeof(ExtraFieldsRegistry).Name))
                            {
                                extObject.CustomValues[typeof(ExtraFieldsRegistry).Name] = registry;
                            }
                            else
                            {
                                extObject.CustomValues.Add(typeof(ExtraFieldsRegistry).Name, registry);
                            }
                            // Registry values are keyed by the extra table's name, not by the base
                            // type as in the branch above.
                            string tableReferenceKey = string.Format("ExtraTableReferences.{0}.Id", extReference.ExtraTableName);
                            if (extObject.CustomValues.ContainsKey(tableReferenceKey))
                            {
                                extObject[tableReferenceKey] = registry.Id;
                            }
                            else
                            {
                                extObject.CustomValues.Add(tableReferenceKey, registry.Id);
                            }
                            foreach (var item in registry.Values)
                            {
                                tableReferenceKey = string.Format("ExtraTableReferences.{0}.{1}", extReference.ExtraTableName, item.Key);
                                if (extObject.CustomValues.ContainsKey(tableReferenceKey))
                                {
                                    extObject[tableReferenceKey] = item.Value;
                                }
                                else
                                {
                                    extObject.CustomValues.Add(tableReferenceKey, item.Value);
                                }
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed. Values written before it stay on the
                // object.
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Persists the reference that FillExtraTableReference stored, passing isNew through to
        /// DocumentExtraFieldReferenceProvider.Save. An object without a stored reference is left
        /// alone.
        /// </summary>
        public void SaveExtraTableReference(T extObject, bool isNew)
        {
            try
            {
                if (extObject.CustomValues.ContainsKey(typeof(DocumentExtraFieldReference).Name))
                {
                    DocumentExtraFieldReference extRef = (DocumentExtraFieldReference)extObject.CustomValues[typeof(DocumentExtraFieldReference).Name];
                    DocumentExtraFieldReferenceProvider provider = new DocumentExtraFieldReferenceProvider(_currentDb);
                    provider.Save(extRef, isNew);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Unlike the other methods here, a failure is logged and then rethrown to the
                // caller.
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the stored reference record through the provider. Objects without one are
        /// skipped, and failures are only logged.
        /// </summary>
        public void DeleteExtraTableReference(T extObject)
        {
            try
            {
                if (extObject.CustomValues.ContainsKey(typeof(DocumentExtraFieldReference).Name))
                {
                    DocumentExtraFieldReference extRef = (DocumentExtraFieldReference)extObject.CustomValues[typeof(DocumentExtraFieldReference).Name];
                    DocumentExtraFieldReferenceProvider provider = new DocumentExtraFieldReferenceProvider(_currentDb);
                    provider.Delete(extRef);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Writes each extra table touched by the entity's CustomValues. For type Item, a value
        /// keyed "Ext.Amount" belongs to prefix Ext and table "Ext_Item_extrafields". Nothing
        /// happens when T has no registered extra tables.
        /// </summary>
        public void Save(T Entity,bool ForceInsert=false)
        {
            Type objectType = null;
            objectType = typeof(T);

            List<string> keysWithPrefix = _entitykeysWithPrefix;
            if (GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(objectType.Name))
            {
                object[] keysValues = Extensions.GetKeysValues(objectType, Entity, true);
                ExtendableObject eo = (ExtendableObject)Entity;
                // Holds the prefixes already written in this call, so each table is written once
                // even though many of its values appear in CustomValues.
                HashSet<string> tablesInDb = new HashSet<string>();

                // The loop reads by position, so the write of a new Id into CustomValues below
                // does not happen inside a foreach over that same collection.
                for (int i = 0; i < eo.CustomValues.Count; i++)
                {
                    var CustomValue = eo.CustomValues.ElementAt(i);
                    string prefix =string.Empty; 
                    int index = CustomValue.Key.IndexOf(".");
                    // A key without a dot, or starting with one, gets an empty prefix. It is
                    // written only if a table named "_{type}_extrafields" is registered.
                    if (index > 0)
                    {
                         prefix = CustomValue.Key.Substring(0, index);
                    }
                   
                    string tableKey = string.Format("{0}_{1}_extrafields", prefix, objectType.Name);
                    if (GlobalVars.GlobalDictionaryExtraFieldsByTable.ContainsKey(tableKey) && !tablesInDb.Contains(prefix))
                    {
                        Dictionary<string, EntityExtraField> fieldList = GlobalVars.GlobalDictionaryExtraFieldsByTable[tableKey];
                        // ConvertToRecord gathers the entity's values for this prefix against the
                        // registered field list. The record's Id decides between insert and
                        // update.
                        ExtraTableRecord record = eo.ConvertToRecord(prefix, fieldList.Values.ToList());
                        // Sized for the Id, every key and every field, which is exactly the number
                        // of parameters either branch creates.
                        DbParameter[] pars = new DbParameter[record.CustomValues.Count + keysWithPrefix.Count + 1];
                        // An Id of 0 means no record exists yet. ForceInsert inserts even a record
                        // that already has an Id, and keeps that Id.
                        if (record.Id == 0 || ForceInsert)
                        {
                            if (record.Id == 0)
                            {
                                // The new Id is MAX(Id)+1, read just before the insert. Two
                                // concurrent saves can pick the same Id. A failed read returns 0,
                                // and then the save stops without inserting.
                                record.Id = GetNextFreeId(tableKey);
                                if (record.Id == 0)
                                    throw new InvalidOperationException("Could not obtain a new Id for " + tableKey);
                                // The new Id is stored under the prefix's Id key, the same key
                                // that Fill and FillAll set from the "Name.Id" alias.
                                eo.CustomValues[prefix + ".Id"] = record.Id;
                            }

                            // Trace with key K, fields A and B and Id 5: the statement becomes
                            // "INSERT INTO t( Id, K, A, B) VALUES ( @p_Id, @p_K, @p_A, @p_B)" with
                            // five parameters.
                            string xs_sql = string.Format("INSERT INTO {0}", tableKey);
                            string xs_cols = "( ";
                            string xs_values = " VALUES ( ";
                            int j = 0;
                            xs_cols += "Id, ";
                            xs_values += "@p_Id, ";
                            pars[j] = _currentDb.CreateParameter("@p_Id", (object)record.Id);
                            j++;
                            for (int i2 = 0; i2 < keysWithPrefix.Count; i2++)
                            {
                                string key = keysWithPrefix[i2];
                                object keyValue = keysValues[i2];
                                xs_cols += key + ", ";
                                xs_values += "@p_" + key + ", ";
                                pars[j] = _currentDb.CreateParameter("@p_" + key, keyValue);
                                j++;
                            }
                            // The statement is closed and run only when the record has fields.
                            // With none, nothing is inserted, even though an Id may already have
                            // been assigned above.
                            if (record.CustomValues.Count > 0)
                            {
                                for (int i3 = 0; i3 < record.CustomValues.Count; i3++)
                                {
                                    string fieldName;
                                    KeyValuePair<string, object> kvp = record.CustomValues.ElementAt(i3);
                                    fieldName = kvp.Key;
                                    object fieldValue;
                                    fieldValue = record.CustomValues.ElementAt(i3).Value;
                                    if (i3 == record.CustomValues.Count - 1)
                                    {
                                        xs_cols = xs_cols + fieldName + ")";
                                        xs_values = xs_values + "@p_" + fieldName + ")";
                                    }
                                    else
                                    {
                                        xs_cols = xs_cols + fieldName + ", ";
                                        xs_values = xs_values + "@p_" + fieldName + ", ";
                                    }
                              
                                        pars[j] = _currentDb.CreateParameter("@p_" + fieldName, fieldValue);
                                        j++;
                                    
                                }
                                xs_sql = xs_sql + xs_cols + xs_values;
                                _currentDb.ExecuteCommand(xs_sql, pars);
                                
                            }
                        }
                        else
                        {
                            // Trace with the same key and fields: "UPDATE t SET  K = @p_K,  A =
                            // @p_A,  B = @p_B  WHERE Id = @p_Id and K= @p_K". Because the keys are
                            // matched as well as the Id, an Id belonging to another entity updates
                            // nothing.
                            string xs_sql = string.Format("UPDATE {0}", tableKey);
                            string xs_where = " WHERE Id = @p_Id";
                            string xs_set = " SET ";
                            int j = 0;
                            pars[j] = _currentDb.CreateParameter("@p_Id", (object)record.Id);
                            j++;
                            for (int i2 = 0; i2 < keysWithPrefix.Count; i2++)
                            {
                                string key = keysWithPrefix[i2];
                                object keyValue = keysValues[i2];
                                xs_set += string.Format(" {0} = @p_{0}, ", key);
                                xs_where += string.Format(" and {0}= @p_{0}", key);
                                pars[j] = _currentDb.CreateParameter("@p_" + key, keyValue);
                                j++;
                            }
                            if (record.CustomValues.Count > 0)
                            {
                                for (int i3 = 0; i3 < record.CustomValues.Count; i3++)
                                {
                                    KeyValuePair<string, object> kvp = record.CustomValues.ElementAt(i3);
                                    string field = kvp.Key;
                                    object fieldValue;
                                    fieldValue = record.CustomValues.ElementAt(i3).Value;
                                    if (i3 == record.CustomValues.Count - 1)
                                    {
                                        xs_set += string.Format(" {0} = @p_{0} ", field);
                                    }
                                    else
                                    {
                                        xs_set += string.Format(" {0} = @p_{0}, ", field);
                                    }
                                    pars[j] = _currentDb.CreateParameter("@p_" + field, fieldValue);
                                    j++;
                                    // A field whose name equals a key name, ignoring case, adds
                                    // one more condition tying that key column to the field's
                                    // parameter.
                                    string keyName = keysWithPrefix.FirstOrDefault((x) => { return field.Equals(x, StringComparison.InvariantCultureIgnoreCase); });
                                    if (keyName != null)
                                    {
                                        xs_where += string.Format(" AND {0} = @p_{1}", keyName, field);
                                    }
                                }
                                xs_sql = xs_sql + xs_set + xs_where;
                                _currentDb.ExecuteCommand(xs_sql, pars);
                               
                            }
                        }
                        tablesInDb.Add(prefix);
                    }
                }
            }

        }

        /// <summary>
        /// Deletes the extra-table record for each registered prefix found in CustomValues, once
        /// per prefix. The match is by the record Id alone, not by the entity keys.
        /// </summary>
        public void Delete(T Entity)
        {
            if (GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(typeof(T).Name))
            {
                ExtendableObject eo = (ExtendableObject)Entity;
                HashSet<string> tablesInDb = new HashSet<string>();

                foreach (var CustomValue in eo.CustomValues)
                {
                    string prefix = string.Empty;
                    int index = CustomValue.Key.IndexOf(".");
                    if (index > 0)
                    {
                        prefix = CustomValue.Key.Substring(0, index);
                    }
                    string tableKey = string.Format("{0}_{1}_extrafields", prefix, typeof(T).Name);
                    if (GlobalVars.GlobalDictionaryExtraFieldsByTable.ContainsKey(tableKey) && !tablesInDb.Contains(prefix))
                    {
                        Dictionary<string, EntityExtraField> fieldList = GlobalVars.GlobalDictionaryExtraFieldsByTable[tableKey];
                        ExtraTableRecord record = eo.ConvertToRecord(prefix, fieldList.Values.ToList());
                        string xs_sql = "Delete from " + tableKey + " Where  Id = @p_id";
                        DbParameter[] pars = new DbParameter[1] {  _currentDb.CreateParameter("@p_id", (object)record.Id) };
                        _currentDb.ExecuteCommand(xs_sql, pars);
                    }
                    // Unlike Save, the prefix is recorded whether or not a table matched. The
                    // effect is still that each prefix is visited once.
                    tablesInDb.Add(prefix);

                }
            }


        }

        /// <summary>
        /// Returns one more than the highest Id in the table, for example 42 when the highest is
        /// 41. An empty table gives 1, because MAX gives NULL and IFNULL turns it into 1. Returns 0
        /// when no row comes back or the query fails, and Save treats 0 as failure. tableName is
        /// joined into the SQL text as given.
        /// </summary>
        public int GetNextFreeId(string tableName)
        {
            DataRow row;
            string sql = "SELECT IFNULL( MAX(Id) + 1,1) FROM " + tableName;
            try
            {
                row = _currentDb.GetDataRow(sql);
                if (row != null)
                    return Convert.ToInt32(row[0].ToString());
                else return 0;

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return 0;
            }

             
        }

        /// <summary>
        /// Removes the extra-field records of every detail line of a document, using the private
        /// overload on the DocumentsBodys table.
        /// </summary>
        public void DeleteAllDetails(Guid documentGuid)
        {
            this.DeleteAllDetails(documentGuid.ToString());
        }

        public void DeleteAllDetails(string documentGuid)
        {
            DeleteAllDetails("DocumentsBodys", documentGuid);
        }

        /// <summary>
        /// Same removal for suspended documents, whose detail lines are in SuspendedDocumentsBodys.
        /// </summary>
        public void DeleteAllSuspendedDetails(string documentGuid)
        {
            DeleteAllDetails("SuspendedDocumentsBodys", documentGuid);
        }

        /// <summary>
        /// Works on SalesDocumentDetail's extra tables whatever T is. For each registered table, it
        /// deletes the rows joined through SalesDocumentDetail_guid to a detail row whose
        /// DocumentGuid matches, using the multi-table DELETE ... INNER JOIN form. The same
        /// parameter array is reused for every statement.
        /// </summary>
        private void DeleteAllDetails(string detailsTableName, string documentGuid)
        {
            if (GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(typeof(SalesDocumentDetail).Name))
            {
                var sql = @"DELETE {0}.* FROM {0} INNER JOIN {1} ON {0}.SalesDocumentDetail_guid={1}.Guid
                                       WHERE {1}.DocumentGuid = @p_docGuid";
                Dictionary<string, ExtraFieldsTable> extraTables = GlobalVars.GlobalDictionaryExtraTablesByType[typeof(SalesDocumentDetail).Name];
                DbParameter[] pars = new DbParameter[] { _currentDb.CreateParameter("@p_docGuid", documentGuid) };
                foreach (ExtraFieldsTable table in extraTables.Values)
                {
                    // {0} becomes the extra table's full name and {1} the detail table passed in.
                    string query = string.Format(sql, table.GetFullTableName(), detailsTableName);
                    _currentDb.ExecuteCommand(query, pars);
                }
            }
        }

    }
}
