/*
 * Reads and writes rows of an "extra fields" table whose columns are not fixed. Each row becomes
 * an ExtraFieldsRegistry with an Id and a Values dictionary from column name to value. _entityKeys
 * names the columns that identify the owning record. Arrays of key values are matched to those
 * names by index and turned into WHERE clauses with parameters @p_0, @p_1 and so on. Table and
 * column names are wrapped by QuoteIdentifier, and values always travel as parameters. Schema
 * helpers use SHOW TABLES and DESCRIBE. Most methods log errors and return false, null, 0 or an
 * empty result instead of throwing.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System.Data;
using System.Linq;
using System.Collections;
using Newtonsoft.Json;
using System.Data.Common;

namespace RalnoRa.Data
{
    public class ExtraFieldsRegistryProvider : IEntityProvider<ExtraFieldsRegistry>
    {
        DbUniversal _currentDb;
        /// <summary>
        /// Set only by the constructors that take tableName; otherwise it stays null. Methods that
        /// query _tableName need one of those constructors, while DeleteAll, DeleteFromTable and
        /// the Describe methods take their table name as an argument.
        /// </summary>
        String _tableName;
        /// <summary>
        /// The order matters: keyValues[i] is always paired with _entityKeys[i].
        /// </summary>
        List<String> _entityKeys;

        public ExtraFieldsRegistryProvider( List<string> entityKeys)
        {
            _currentDb = Db.CurrentDatabase;
            _entityKeys = entityKeys;
        }

        public ExtraFieldsRegistryProvider(String tableName, List<string> entityKeys)
        {
            _currentDb = Db.CurrentDatabase;
            _tableName = tableName;
            _entityKeys = entityKeys;
        }

        public ExtraFieldsRegistryProvider(DbUniversal context, List<string> entityKeys)
        {
            _currentDb = context;
            _entityKeys = entityKeys;
        }

        public ExtraFieldsRegistryProvider(DbUniversal context, String tableName, List<string> entityKeys)
        {
            _currentDb = context;
            _tableName = tableName;
            _entityKeys = entityKeys;
        }

        /// <summary>
        /// In LIKE, "_" matches any single character. The pattern for typeName "animal" therefore
        /// needs at least one character before "animal" and any one character before "extrafields";
        /// "farm_animal_extrafields" matches. Rows are removed from every matching table.
        /// DeleteFromTable's result is not checked, so true only means the table listing succeeded.
        /// </summary>
        public bool DeleteAll(String typeName, object[] keyValues)
        {
            try
            {
                DbParameter[] dbParams ={
                    _currentDb.CreateParameter("@p_pattern", "%_" + typeName + "_extrafields")
                };

                string sql = "SHOW TABLES LIKE @p_pattern";
                DataTable dtTabelas = _currentDb.GetDataTable(sql, dbParams);

                foreach (DataRow drTabela in dtTabelas.Rows)
                {
                    // SHOW TABLES returns the table name in its first and only column.
                    string tableName = (string)drTabela.ItemArray[0];
                    DeleteFromTable(tableName, keyValues);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// The string overload does no lookup and always returns null.
        /// </summary>
        public ExtraFieldsRegistry Get(String KeyId)
        {
            return null;
        }

        /// <summary>
        /// Splits on dots and wraps each part in backticks, doubling any backtick inside a part.
        /// For example, "db.animal_extrafields" becomes "`db`.`animal_extrafields`", and "a`b"
        /// becomes "`a``b`". A null or empty name is returned unchanged.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            return string.Join(".", name.Split('.').Select(part => "`" + part.Replace("`", "``") + "`"));
        }

        /// <summary>
        /// Returns null both when no row has that Id and when the query fails.
        /// </summary>
        public ExtraFieldsRegistry Get(Int32 Id)
        {
            DbParameter[] dbParams ={
                _currentDb.CreateParameter("@p_id", Id)
            };

            String sql = "SELECT * FROM " + QuoteIdentifier(_tableName) + " WHERE Id = @p_id ;";
            try
            {
                DataRow dr = _currentDb.GetDataRow(sql, dbParams);

                if (dr != null)
                {
                    int fieldCount = dr.Table.Columns.Count;
                    ExtraFieldsRegistry efr = new ExtraFieldsRegistry() { Values = new Dictionary<string, object>() };

                    // Here Id is stored only on efr.Id, not in Values.
                    if (!dr.IsNull("Id")) efr.Id = Convert.ToInt32(dr["Id"].ToString());

                    // Key columns are added first so they lead the dictionary. A key name the
                    // table lacks makes IsNull throw, and the catch turns that into a null result.
                    foreach (string key in _entityKeys)
                    {
                        if (!dr.IsNull(key))
                        {
                            efr.Values.Add(key, dr[key]);
                        }
                    }

                    // Starts at column 1 because column 0 is taken to be Id. Columns already added
                    // as keys are skipped, since adding the same key to the dictionary twice would
                    // throw.
                    for (int i = 1; i < fieldCount; i++)
                    {
                        string columnName = dr.Table.Columns[i].ColumnName;

                        if (!dr.IsNull(i) && !_entityKeys.Contains(columnName))
                        {
                            efr.Values.Add(dr.Table.Columns[i].ColumnName, dr[i]);
                        }
                    }
                    return efr;
                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the raw row so callers can read the columns with their database types. On a
        /// missing row or an error the result is null.
        /// </summary>
        public DataRow GetAsDataRow(Int32 Id)
        {
            DbParameter[] dbParams ={
                _currentDb.CreateParameter("@p_id", Id)
            };

            String sql = "SELECT * FROM " + QuoteIdentifier(_tableName) + " WHERE Id = @p_id ;";

            try
            {
                DataRow dr = _currentDb.GetDataRow(sql, dbParams);

                if (dr != null)
                {
                    return dr;
                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// This overload has no outer try, so a failing query reaches the caller. A row that fails
        /// to map is logged and left out while the others are still returned.
        /// </summary>
        public List<ExtraFieldsRegistry> GetAll()
        {

            DataTable dt = new DataTable();
            String sql = "SELECT * FROM " + QuoteIdentifier(_tableName) + " ";
            dt = _currentDb.GetDataTable(sql);

            List<ExtraFieldsRegistry> efrs = new List<ExtraFieldsRegistry>();

            if (dt != null)
            {
                int fieldCount = dt.Columns.Count;
                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {
                        ExtraFieldsRegistry efr = new ExtraFieldsRegistry() { Values = new Dictionary<string, object>() };

                        if (!dr.IsNull("Id")) efr.Id = Convert.ToInt32(dr["Id"].ToString());

                        //se o valor da coluna não for nulo e o nome da coluna for igual a um dos valores de _entityKeys, entao
                        //adiciona a entrada ao dicionario
                        foreach (string key in _entityKeys)
                        {
                            if (!dr.IsNull(key))
                            {
                                efr.Values.Add(key, dr[key]);
                            }
                        }

                        //Em vez de começar a iterar da posição 0, começar em 1, para ignorar a coluna "Id"...
                        for (int i = 1; i < fieldCount; i++)
                        {
                            string columnName = dt.Columns[i].ColumnName;

                            if (!dr.IsNull(i) && !_entityKeys.Contains(columnName))
                            {
                                efr.Values.Add(dt.Columns[i].ColumnName, dr[i]);
                            }
                        }
                        efrs.Add(efr);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex.Message);
                    }
                }
            }
            return efrs;
        }

        public List<ExtraFieldsRegistry> GetAll(String[] keyValues)
        {
            List<ExtraFieldsRegistry> efrs = new List<ExtraFieldsRegistry>();

            try
            {
                /*SQL herdado de *.layout, exemplo: 
                 * SELECT * from animal_extrafields
                 * WHERE animal = "agd"
                 * AND cor = "jlk-s"
                */
                DataTable dt = new DataTable();
                string sql = "SELECT * FROM " + QuoteIdentifier(_tableName); //animal_extrafields
                DbParameter[] dbParams = new DbParameter[_entityKeys.Count];

                for (int i = 0; i < _entityKeys.Count; i++)
                {
                    string key = _entityKeys[i];
                    dbParams[i] = _currentDb.CreateParameter("@p_" + i, keyValues[i]);

                    //a primeira key acrescenta o WHERE
                    if (i == 0)
                        sql += " WHERE ";

                    //as keys seguintes sao separadas por ANDs
                    if (i == _entityKeys.Count - 1)
                        sql += QuoteIdentifier(key) + " = @p_" + i;
                    else
                        sql += QuoteIdentifier(key) + " = @p_" + i + " AND ";
                }

                dt = _currentDb.GetDataTable(sql, dbParams);
                if (dt != null)
                {
                    int fieldCount = dt.Columns.Count;
                    foreach (DataRow dr in dt.Rows)
                    {
                        try
                        {
                            ExtraFieldsRegistry efr = new ExtraFieldsRegistry() { Values = new Dictionary<string, object>() };

                            if (!dr.IsNull("Id"))
                            {
                                efr.Id = Convert.ToInt32(dr["Id"].ToString());
                                // Unlike the other readers, this also puts Id into Values as the
                                // first entry. Save's update branch reads that first entry as the
                                // Id.
                                efr.Values.Add("Id", Convert.ToInt32(dr["Id"].ToString()));
                            }

                            //se o valor da coluna não for nulo e o nome da coluna for igual a um dos valores de _entityKeys, entao
                            //adiciona a entrada ao dicionario
                            foreach (string key in _entityKeys)
                            {
                                if (!dr.IsNull(key))
                                {
                                    efr.Values.Add(key, dr[key]);
                                }
                            }

                            // The loop starts at the number of entries already added (Id plus the
                            // non-null keys), not at a fixed 1. With Id and two keys filled in, it
                            // starts at column 3, so columns before that index are not visited.
                            // Key columns reached here are skipped by the Contains check.
                            for (int i = efr.Values.Count; i < fieldCount; i++)
                            {
                                string columnName = dt.Columns[i].ColumnName;

                                if (!dr.IsNull(i) && !_entityKeys.Contains(columnName))
                                {
                                    efr.Values.Add(dt.Columns[i].ColumnName, dr[i]);
                                }
                            }


                            efrs.Add(efr);
                        }
                        catch (Exception ex)
                        {
                            Log.Write(ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            return efrs;
        }

        /// <summary>
        /// Id is cast to a signed number so values compare numerically: "3" and "10" give 11. An
        /// empty table yields 1 through IFNULL. The result is 0 when there is no row or the query
        /// fails. The number is not reserved, so it holds only until another insert.
        /// </summary>
        public int GetNextFreeId()
        {
            DataRow dr;

            String sql = "SELECT IFNULL( MAX(CAST(Id AS SIGNED)) + 1,1) FROM " + QuoteIdentifier(_tableName);
            try
            {
                dr = _currentDb.GetDataRow(sql);

                if (dr != null)
                {
                    return Convert.ToInt32(dr[0].ToString());
                }
                return 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return 0;
            }
        }

        public bool Delete(ExtraFieldsRegistry Entity)
        {
            return Delete(Entity.Id);
        }

        /// <summary>
        /// Only Id is used, with no entity-key filter. The result is true whenever the command does
        /// not throw.
        /// </summary>
        public bool Delete(int id)
        {
            DbParameter[] dbParams ={
                _currentDb.CreateParameter("@p_id", id)
            };

            String sql = "Delete from " + QuoteIdentifier(_tableName) + " Where  Id = @p_id";
            try
            {
                _currentDb.ExecuteCommand(sql, dbParams);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        public bool DeleteFromTable(string tableName, object[] keyValues)
        {
            try
            {
                string sql = "DELETE FROM " + QuoteIdentifier(tableName) + " WHERE";

                DbParameter[] dbParams = new DbParameter[keyValues.Length];

                for (int i = 0; i < _entityKeys.Count; i++)
                {
                    string key = _entityKeys[i];
                    dbParams[i] = _currentDb.CreateParameter("@p_" + i, keyValues[i]);

                    if (i == _entityKeys.Count - 1)
                        sql += string.Format(" {0} = @p_{1}", QuoteIdentifier(key), i);
                    else
                        sql += string.Format(" {0} = @p_{1} AND", QuoteIdentifier(key), i);
                }

                _currentDb.ExecuteCommand(sql, dbParams);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        public bool Save(ExtraFieldsRegistry Entity, bool isNew)
        {
            try
            {

                if (isNew)
                {
                    int parametersCount = Entity.Values.Count;
                    DbParameter[] dbParams = new DbParameter[parametersCount];

                    string sql = "INSERT INTO " + QuoteIdentifier(_tableName);
                    string fields = "(";
                    string values = " VALUES (";

                    for (int i = 0; i < Entity.Values.Count; i++)
                    {
                        var field = Entity.Values.ElementAt(i);
                        string key = field.Key;

                        var value = Entity.Values.ElementAt(i);
                        object _value = value.Value;

                        if (i == Entity.Values.Count - 1)
                        {
                            fields += QuoteIdentifier(key) + ")";
                            values += "@p_" + i + ")";
                        }
                        else
                        {
                            fields += QuoteIdentifier(key) + ", ";
                            values += "@p_" + i + ", ";
                        }

                        dbParams[i] = _currentDb.CreateParameter("@p_" + i, _value);
                    }

                    sql += fields + values;

                    _currentDb.ExecuteCommand(sql, dbParams);
                }

                else
                {
                    int parametersCount = Entity.Values.Count;
                    DbParameter[] dbParams = new DbParameter[parametersCount];

                    string sql = "UPDATE " + QuoteIdentifier(_tableName);
                    string where = " WHERE Id = @p_0";
                    string _fields = " SET ";

                    // Starts at 1 because entry 0 is the Id, which goes only into the WHERE
                    // clause.
                    for (int i = 1; i < Entity.Values.Count; i++)
                    {
                        var _f = Entity.Values.ElementAt(i);
                        string field = _f.Key;

                        var value = Entity.Values.ElementAt(i);
                        object _value = value.Value;

                        if (i == Entity.Values.Count - 1)
                        {
                            _fields += QuoteIdentifier(field) + " = @p_" + i;
                        }
                        else
                        {
                            _fields += QuoteIdentifier(field) + " = @p_" + i + ", ";
                        }

                        dbParams[i] = _currentDb.CreateParameter("@p_" + i, _value);

                        // The match ignores case, and the name from _entityKeys is what gets
                        // quoted into the WHERE clause. A key column is both set and matched with
                        // the same parameter.
                        string found = _entityKeys.FirstOrDefault(x => field.Equals(x, StringComparison.InvariantCultureIgnoreCase));

                        if (found != null)
                        {
                            where += " AND " + QuoteIdentifier(found) + " = @p_" + i;
                        }
                    }

                    sql += _fields + where;

                    // Slot 0 is filled after the loop because the loop starts at 1. Without this
                    // line, @p_0 in the WHERE clause would have no parameter.
                    dbParams[0] = _currentDb.CreateParameter("@p_0", Entity.Values.ElementAt(0).Value);
                    _currentDb.ExecuteCommand(sql, dbParams);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// A failed query also returns false, so false does not always mean the row is absent.
        /// </summary>
        public bool Exists(int Id)
        {
            String sql = "SELECT Id FROM " + QuoteIdentifier(_tableName) + " WHERE Id = @p_id;";

            try
            {
                DbParameter[] dbParams ={
                    _currentDb.CreateParameter("@p_id", Id)
                };

                DataRow dr = _currentDb.GetDataRow(sql, dbParams);
                if (dr != null)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Log.Write(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Each row that DESCRIBE returns describes one column, and its Field value is the column
        /// name. Names come back in the order DESCRIBE lists them. On error, whatever was collected
        /// so far is returned.
        /// </summary>
        public IEnumerable<string> Describe(string tableName)
        {
            List<string> schemaColumns = new List<string>();

            try
            {
                DataTable dt = new DataTable();
                string sql = "DESCRIBE " + QuoteIdentifier(tableName);
                dt = _currentDb.GetDataTable(sql);

                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        //field é a coluna
                        if (!dr.IsNull("Field"))
                        {
                            schemaColumns.Add(dr["Field"].ToString());

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            return schemaColumns;
        }

        /// <summary>
        /// Maps each column name to its Type text, such as "varchar(50)". Rows lacking either value
        /// are skipped.
        /// </summary>
        public Dictionary<string, string> DescribeWithType(string tableName)
        {
            Dictionary<string, string> schemaColumns = new Dictionary<string, string>();

            try
            {
                DataTable dt = new DataTable();
                string sql = "DESCRIBE " + QuoteIdentifier(tableName);
                dt = _currentDb.GetDataTable(sql);

                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        //field é a coluna, type é o tipo
                        if (!dr.IsNull("Field") && !dr.IsNull("Type"))
                        {
                            schemaColumns.Add(dr["Field"].ToString(), dr["Type"].ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            return schemaColumns;
        }

        /// <summary>
        /// Takes the key names and values as arguments instead of using _entityKeys. The WHERE
        /// clause is added only when keyValues has entries; otherwise every row is returned. Any
        /// error is logged, and the empty DataTable created at the start is returned.
        /// </summary>
        public DataTable GetAll(string[] keys, object[] keyValues)
        {
            DataTable dt = new DataTable();

            try
            {
                DbParameter[] dbParams = new DbParameter[keys.Length];

                string sql = "SELECT * FROM " + QuoteIdentifier(_tableName);

                if ((keyValues != null) && (keyValues.Length > 0))
                {
                    sql += " WHERE ";

                    for (int i = 0; i < keys.Count(); i++)
                    {
                        string key = keys[i];
                        dbParams[i] = _currentDb.CreateParameter("@p_" + i, keyValues[i]);

                        if (i == keys.Length - 1)
                            sql += string.Format("{0} = @p_{1}", QuoteIdentifier(key), i);
                        else
                            sql += string.Format("{0} = @p_{1} AND ", QuoteIdentifier(key), i);
                    }
                }

                dt = _currentDb.GetDataTable(sql, dbParams);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            return dt;
        }

        /// <summary>
        /// Filling an existing object is not supported, and any call throws.
        /// </summary>
        public void Fill(ExtraFieldsRegistry Entity)
        {
            throw new System.NotSupportedException();
        }
    }
}
