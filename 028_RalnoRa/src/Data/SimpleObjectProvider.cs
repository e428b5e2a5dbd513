/*
 * Generic data access for entities that describe their own table name, column list and primary-key
 * columns. Each operation builds SQL text from that metadata and binds values as parameters named
 * @p_ plus the column name. GetWhere, Get, Delete, Save and Exists all rely on this shared naming
 * so that placeholders match their parameters. Commands run against a DbUniversal, which is either
 * the current global database or one passed in. Failures are logged and rethrown, except in
 * GetNextFreeKeyId, which falls back to "1".
 */
namespace RalnoRa.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;
    using RalnoRa.Entities;
    using RalnoRa.Utils;

    public class SimpleObjectProvider<T> where T : ISimpleObject, new()
    {
        private DbUniversal _currentDb;

        /// <summary>
        /// A blank instance whose only role is to supply table metadata to queries that take no
        /// entity argument.
        /// </summary>
        private T _default;

        public SimpleObjectProvider()
        {
            this._default = new T();
            this._currentDb = Db.CurrentDatabase;
        }

        public SimpleObjectProvider(DbUniversal context)
        {
            this._default = new T();
            this._currentDb = context;
        }

        /// <summary>
        /// Key values must be given in PrimaryKeys order. A wrong count returns default(T), which
        /// is null when T is a class, while correct keys with no matching row return a new,
        /// unfilled T.
        /// </summary>
        public T Get(params object[] primaryKeysValues)
        {
            try
            {
                if (primaryKeysValues.Length != this._default.PrimaryKeys.Length)
                {
                    return default(T);
                }

                var p = new DbParameter[primaryKeysValues.Length];
                // Example: a table Item with fields Id and Name and key Id produces SELECT Id,
                // Name FROM Item WHERE Id = @p_Id; with @p_Id bound to the first argument.
                string sql = "SELECT " + string.Join(", ", this._default.FieldList) + " FROM "
                          + this._default.TableName + " WHERE " + this.GetWhere(this._default) + ";";
                for (int i = 0; i < p.Length; i++)
                {
                    p[i] = this._currentDb.CreateParameter("@p_" + this._default.PrimaryKeys[i], primaryKeysValues[i]);
                }

                var result = new T();

                if (!string.IsNullOrEmpty(sql))
                {
                    DataRow dr = this._currentDb.GetDataRow(sql, p);

                    if (dr != null)
                    {
                        result.Fill(dr);
                    }
                }

                return result;
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }
        }

        /// <summary>
        /// Loads every row of the table with no filter and no ORDER BY, so rows arrive in whatever
        /// order the database returns them.
        /// </summary>
        public List<T> GetAll()
        {
            var result = new List<T>();
            try
            {
                string sql = "SELECT " + string.Join(", ", this._default.FieldList) + " FROM "
                             + this._default.TableName;
                var dt = this._currentDb.GetDataTable(sql);

                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    if (dt.Rows[i] != null)
                    {
                        var t = new T();
                        t.Fill(dt.Rows[i]);

                        if (t != null)
                        {
                            result.Add(t);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }

            return result;
        }

        /// <summary>
        /// Deletes by the entity's primary-key values only. It returns true once the command runs
        /// without throwing, whether or not any row matched.
        /// </summary>
        public bool Delete(T Entity)
        {
            var result = false;

            try
            {
                var p = new DbParameter[Entity.PrimaryKeys.Length];
                for (int i = 0; i < p.Length; i++)
                {
                    p[i] = this._currentDb.CreateParameter("@p_" + Entity.PrimaryKeys[i], Entity.GetValue(Entity.PrimaryKeys[i]));
                }

                string sql = "DELETE FROM " + Entity.TableName + " WHERE " + this.GetWhere(Entity);
                this._currentDb.ExecuteCommand(sql, p);
                result = true;
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }

            return result;
        }

        /// <summary>
        /// isNew alone chooses between INSERT and UPDATE; this method never checks whether a row
        /// already exists.
        /// </summary>
        public bool Save(T entity, bool isNew)
        {
            var result = false;

            try
            {
                // One parameter is created per field, including the keys, so the UPDATE's WHERE
                // clause reuses the key fields' parameters. This requires every primary key to
                // also appear in FieldList.
                var p = new DbParameter[entity.FieldList.Length];
                for (int i = 0; i < entity.FieldList.Length; i++)
                {
                    p[i] = this._currentDb.CreateParameter("@p_" + entity.FieldList[i], entity.GetValue(entity.FieldList[i]));
                }

                string sql = "";
                if (true == isNew)
                {
                    var qListCols = string.Join(",", entity.FieldList);
                    // Fields Id and Name in table Item give INSERT INTO Item (Id,Name) VALUES
                    // (@p_Id, @p_Name);
                    var qListvals = "@p_" + string.Join(", @p_", entity.FieldList);
                    sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2});", entity.TableName, qListCols, qListvals);
                }
                else
                {
                    sql = "UPDATE " + entity.TableName + " SET ";
                    // Every field but the last gets a trailing comma, and the last is appended
                    // without one; keys are joined with AND in the same way. Fields Id and Name
                    // with key Id give UPDATE Item SET Id = @p_Id,Name = @p_Name WHERE Id = @p_Id.
                    // An empty FieldList or PrimaryKeys would index at -1 and throw.
                    for (var i = 0; i < entity.FieldList.Length-1; i++)
                    {
                        sql += string.Format("{0} = @p_{0},", entity.FieldList[i]);
                    }

                    sql += string.Format("{0} = @p_{0}", entity.FieldList[entity.FieldList.Length-1]);
                    sql += " WHERE ";

                    for (var i = 0; i < entity.PrimaryKeys.Length-1; i++)
                    {
                        sql += string.Format("{0} = @p_{0} AND ", entity.PrimaryKeys[i]);
                    }

                    sql += string.Format("{0} = @p_{0}", entity.PrimaryKeys[entity.PrimaryKeys.Length-1]);
                }

                this._currentDb.ExecuteCommand(sql, p);
                result = true;
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }

            return result;
        }

        public void Fill(T Entity)
        {
        }

        /// <summary>
        /// Returns true when at least one row has the entity's key values; a null result table
        /// counts as not found.
        /// </summary>
        private bool Exists(T entity)
        {
            string strSql = "SELECT 1 " +
                            "  FROM " + entity.TableName +
                            " WHERE " + this.GetWhere(entity) + ";";
            try
            {
                var p = new DbParameter[entity.PrimaryKeys.Length];
                for (int i = 0; i < p.Length; i++)
                {
                    p[i] = this._currentDb.CreateParameter("@p_" + entity.PrimaryKeys[i], entity.GetValue(entity.PrimaryKeys[i]));
                }

                var dt = this._currentDb.GetDataTable(strSql, p);
                if (null == dt)
                {
                    return false;
                }
                else if (dt.Rows.Count <= 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }
        }

        private string GetWhere(T entity)
        {
            var listKeys = new string[entity.PrimaryKeys.Length];

            for (int i = 0; i < entity.PrimaryKeys.Length; i++)
            {
                listKeys[i] = entity.PrimaryKeys[i] + " = @p_" + entity.PrimaryKeys[i];
            }

            return string.Join(" AND ", listKeys);
        }

        /// <summary>
        /// Returns one more than the maximum integer value of the first primary key column, as
        /// text. Any exception, such as a failed query or a null row, yields "1" instead.
        /// </summary>
        public string GetNextFreeKeyId()
        {
            string result;
            try
            {
                string strSql = string.Format(" Select Max("+DbUtil.CastToInt(this._currentDb.DbType, "{0}", 0) + ") + 1 as Counter From {1};", this._default.PrimaryKeys[0], this._default.TableName);
                // This queries the provider's own context, so a provider built with another
                // context reads the counter from that database.
                var drCounter = this._currentDb.GetDataRow(strSql);
                string strResult = drCounter[0].ToString();
                result = strResult;
            }
            catch (Exception)
            {
                result = "1";
            }

            return result;
        }
    }
}
