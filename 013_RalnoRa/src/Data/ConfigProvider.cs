/*
 * Reads and writes rows of a Config table keyed by the pair Id and SecondaryId, where the Data
 * column holds a string that each IConfig produces with Serialize and reads back with Deserialize.
 * Every query runs through the DbUniversal held in _currentDb, so all methods of one instance
 * share one database object and its StartTransaction, CommitTransaction and RollbackTransaction
 * calls. Readers build parameterized SQL, turn each returned row's Data into a fresh config
 * object, and mostly log then rethrow errors. Writers choose a wider column set when the config
 * also implements IConfigExtended, and they stamp SyncStamp with the local time. Key changes,
 * batch inserts and the single-row upsert rely on wrapping their commands between StartTransaction
 * and a commit or rollback.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Utils;
using RalnoRa.Entities;
using Dapper;
using Dapper.Contrib;
using Dapper.Contrib.Extensions;
using System.Data.Common;
using Newtonsoft.Json;
using System.ComponentModel.Composition;

using System.Linq;

namespace RalnoRa.Data
{
    /// <summary>
    /// Implements both the plain and the string-keyed IEntityProvider for IConfig. The single-key
    /// Get and the untyped GetAll both throw NotSupportedException, so callers must use the
    /// overloads that take a config, a pair of keys or a type parameter.
    /// </summary>
    public class ConfigProvider : IEntityProvider<IConfig>, IEntityProvider<IConfig, string>
    {
        /// <summary>
        /// Set only in the constructors and never reassigned, so any transaction started on it
        /// stays visible to every later call made on this instance.
        /// </summary>
        DbUniversal _currentDb;
        /// <summary>
        /// Captures whatever Db.CurrentDatabase returns at construction time; if that property
        /// later returns another object, this instance keeps the one it captured.
        /// </summary>
        public ConfigProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Uses the given wrapper as it is, and nothing here checks it for null.
        /// </summary>
        public ConfigProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Always throws NotSupportedException. Single lookups go through Get(IConfig) or GetData
        /// instead, and both of those use Id together with SecondaryId.
        /// </summary>
        public IConfig Get(string KeyId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the raw Data text for one Id and SecondaryId pair without deserializing it.
        /// Exceptions are not rethrown: their message goes into the response through AppendError,
        /// so callers must inspect the response instead of catching.
        /// </summary>
        public FunctionResponse<string> GetData(string id, string secondaryId)
        {
            FunctionResponse<string> res = new FunctionResponse<string>();
            DataRow row = null;
            DbParameter[] parameters = new DbParameter[2];

            string sql = "Select Data From Config Where Id = @p_id AND SecondaryId = @p_secondaryId;";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_id", id);
                parameters[1] = _currentDb.CreateParameter("@p_secondaryId", secondaryId);

                row = _currentDb.GetDataRow(sql, parameters);

                // Success becomes true only when a row comes back. When no row is found, Success
                // keeps whatever value FunctionResponse starts with.
                if (row != null)
                {
                    res.Success = true;
                    // A row whose Data is null still counts as found, so Success can be true while
                    // ResponseData is left unset.
                    if (!row.IsNull("Data"))
                    {
                        res.ResponseData = row["Data"].ToString();
                    }
                }
                return res;
            }
            catch (Exception ex)
            {
                res.AppendError(ex.Message);
                return res;
            }


        }

        /// <summary>
        /// Fills the passed config in place from its stored row, keyed by the config's own Id and
        /// SecondaryId, and returns whether a row exists. Errors are logged and rethrown, so false
        /// means only that no row was found.
        /// </summary>
        public bool Get(IConfig config)
        {
            string sData = "";
            DataRow row = null;
            DbParameter[] parameters = new DbParameter[2];

            string sql = "Select " +
                         "\tData, " +
                         "\tDescription, " +
                         "\tUserId, " +
                         "\tPermissionType " +
                         "From Config " +
                         "Where " +
                         "\tId = @p_id" +
                         "\tAND " +
                         "\tSecondaryId = @p_secondaryId;";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_id", config.Id);
                parameters[1] = _currentDb.CreateParameter("@p_secondaryId", config.SecondaryId);

                row = _currentDb.GetDataRow(sql, parameters);

                if (row != null)
                {
                    if (!row.IsNull("Data"))
                    {
                        sData = row["Data"].ToString();
                    }
                    // sData starts out empty, so a null Data column still reaches Deserialize, but
                    // as an empty string, and the config type decides what that means.
                    config.Deserialize(sData);

                    return true;
                }
                else
                {
                    return false;
                }
            }

            catch (Exception exc)
            {
                Log.Write(exc);
                // A bare throw rethrows after logging and keeps the original stack trace.
                throw;
            }

        }

        /// <summary>
        /// Always throws. Each typed GetAll&lt;T&gt; overload needs a T, or an explicit id, to know
        /// which Id to query.
        /// </summary>
        public List<IConfig> GetAll()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Passing a null user selects the unfiltered query in GetAll&lt;T&gt;(UserBE). The cast is
        /// required because a bare null literal would match both the UserBE and the string
        /// overloads.
        /// </summary>
        public List<T> GetAll<T>() where T : IConfig, new()
        {
            return GetAll<T>((UserBE)null);
        }

        /// <summary>
        /// Returns every row stored under T's Id, each paired with its SecondaryId, so callers can
        /// tell apart the several instances kept under one Id. Rows with null Data are skipped. A
        /// null table yields null rather than an empty list.
        /// </summary>
        public List<KeyValuePair<string, T>> GetAllPairs<T>() where T : IConfig, new()
        {
            string sql = "SELECT SecondaryId, Data FROM Config WHERE Id = @p_id;";
            DbParameter[] parameters = new DbParameter[1];

            try
            {
                // This instance exists only to supply the Id that a newly constructed T carries,
                // so T must set its Id with no outside input.
                T query = new T();

                parameters[0] = _currentDb.CreateParameter("@p_id", query.Id);

                var data = _currentDb.GetDataTable(sql, parameters);

                if (data == null)
                {
                    return null;
                }

                string sData = "";
                List<KeyValuePair<string, T>> list = new List<KeyValuePair<string, T>>();


                for (int i = 0; i < data.Rows.Count; i++)
                {
                    DataRow row = data.Rows[i];
                    if (row != null && !row.IsNull("Data"))
                    {
                        // A new T is created per row. For a reference type T, reusing one object
                        // would make every entry in the list point at the same object, holding the
                        // last row's data.
                        query = new T();
                        sData = row["Data"].ToString();
                        query.Deserialize(sData);

                        // A database null in SecondaryId is a DBNull, whose ToString gives an
                        // empty string, so such a row gets an empty key instead of failing.
                        list.Add(new KeyValuePair<string, T>(row["SecondaryId"].ToString(), query));
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Works like GetAll&lt;T&gt;(UserBE), but the Id to query comes from the caller instead of
        /// from a new T. With a user, a row is kept in three cases: PermissionType is 0;
        /// PermissionType is 1 and UserId equals the user's Id; or PermissionType is 2 and an
        /// assetsgrouppermissions row whose Guid equals the SecondaryId has the user's GroupId. The
        /// LEFT JOIN keeps rows with no group entry, so the first two cases still match them.
        /// </summary>
        public List<T> GetAll<T>(UserBE userToFilter, string id) where T : IConfig, new()
        {
            DataRow row = null;
            DbParameter[] parameters = new DbParameter[1];

            string sql = "";

            // Example: for a user with Id 5 and GroupId 3, a PermissionType 1 row with UserId 7 is
            // dropped. A PermissionType 2 row whose SecondaryId has a permission entry with
            // GroupId 3 is kept.
            if (userToFilter != null)
            {
                // DISTINCT collapses the duplicate results that arise when several permission rows
                // join to the same config row, because no assetsgrouppermissions column is
                // selected.
                sql = "SELECT  " +
                        "\tdistinct SecondaryId, " +
                        "\tData, " +
                        "\tDescription, " +
                        "\tUserId, " +
                        "\tPermissionType " +
                        " FROM Config AS cfg " +
                        " LEFT JOIN assetsgrouppermissions AS agp " +
                    "        ON agp.Guid = cfg.SecondaryId " +
                        " WHERE cfg.Id = @p_id " +
                        "\t\tAND " +
                        "\t\t( " +
                        "\t\t\tPermissionType = 0 " +
                        "\t\t\tOR " +
                        "\t\t\t(PermissionType = 1 AND UserId = " + userToFilter.Id.ToString() + ") " +
                        "\t\t\tOR " +
                        "\t\t\t(PermissionType = 2 AND agp.GroupId = " + userToFilter.GroupId.ToString() + ") " +
                        "\t\t)";
            }
            else
            {
                sql = "SELECT " +
                    "SecondaryId, " +
                    "Data, " +
                    "Description, " +
                    "UserId, " +
                    "PermissionType " +
                "FROM Config " +
                        "WHERE Id = @p_id;";
            }

            try
            {
                // The id comes from the caller, so T's own Id is ignored here and T can be filled
                // from rows stored under a different Id.
                parameters[0] = _currentDb.CreateParameter("@p_id", id);
                var data = _currentDb.GetDataTable(sql, parameters);

                if (data == null)
                {
                    return null;
                }

                string sData = string.Empty;
                List<T> list = new List<T>();


                for (int i = 0; i < data.Rows.Count; i++)
                {
                    row = data.Rows[i];
                    // Rows with null Data are left out, so the list can be shorter than the number
                    // of rows returned.
                    if (row != null && !row.IsNull("Data"))
                    {
                        T query = new T();
                        sData = row["Data"].ToString();
                        query.Deserialize(sData);
                        list.Add(query);
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Lists the configs stored under T's Id. When a user is given, they are filtered by the
        /// same three PermissionType cases as in GetAll&lt;T&gt;(UserBE, string). Without a user,
        /// every row for the Id is returned.
        /// </summary>
        public List<T> GetAll<T>(UserBE userToFilter) where T : IConfig, new()
        {
            string sData = "";
            DataRow row = null;
            DbParameter[] parameters = new DbParameter[1];

            string sql = "";

            if (userToFilter != null)
            {
                sql = "SELECT  " +
                        "\tdistinct SecondaryId, " +
                        "\tData, " +
                        "\tDescription, " +
                        "\tUserId, " +
                        "\tPermissionType " +
                        " FROM Config AS cfg " +
                        " LEFT JOIN assetsgrouppermissions AS agp " +
                    "        ON agp.Guid = cfg.SecondaryId " +
                        " WHERE cfg.Id = @p_id " +
                        "\t\tAND " +
                        "\t\t( " +
                        "\t\t\tPermissionType = 0 " +
                        "\t\t\tOR " +
                        "\t\t\t(PermissionType = 1 AND UserId = " + userToFilter.Id.ToString() + ") " +
                        "\t\t\tOR " +
                        "\t\t\t(PermissionType = 2 AND agp.GroupId = " + userToFilter.GroupId.ToString() + ") " +
                        "\t\t)";
            }
            else
            {
                sql = "SELECT " +
                    "SecondaryId, " +
                    "Data, " +
                    "Description, " +
                    "UserId, " +
                    "PermissionType " +
                "FROM Config " +
                        "WHERE Id = @p_id;";
            }

            try
            {
                // This first instance only supplies the Id for @p_id; the loop then replaces it
                // with a fresh T for each row.
                T config = new T();

                parameters[0] = _currentDb.CreateParameter("@p_id", config.Id);
                var data = _currentDb.GetDataTable(sql, parameters);

                if (data == null)
                {
                    // A null table yields null, so callers must handle null as well as an empty
                    // list.
                    return null;
                }

                List<T> list = new List<T>();


                for (int i = 0; i < data.Rows.Count; i++)
                {
                    row = data.Rows[i];
                    if (row != null && !row.IsNull("Data"))
                    {
                        config = new T();
                        sData = row["Data"].ToString();
                        config.Deserialize(sData);
                        list.Add(config);
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns every row for the given Id with no user filter. The outer SELECT over FilterView
        /// adds no condition, so it returns the inner rows unchanged.
        /// </summary>
        public List<T> GetAll<T>(string id) where T : IConfig, new()
        {
            string sData = "";
            DataRow row = null;
            DbParameter[] parameters = new DbParameter[1];

            string sql = "";

            sql = "SELECT * FROM (" +
                " SELECT " +
                "   SecondaryId, " +
                "\tData, " +
                "\tDescription, " +
                "\tUserId, " +
                "\tPermissionType " +
               "  FROM Config " +
               " WHERE Id = @p_id " +
               ") as FilterView ";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_id", id);
                var data = _currentDb.GetDataTable(sql, parameters);

                if (data == null)
                {
                    return null;
                }

                List<T> list = new List<T>();

                for (int i = 0; i < data.Rows.Count; i++)
                {
                    row = data.Rows[i];
                    if (row != null && !row.IsNull("Data"))
                    {
                        T config = new T();
                        sData = row["Data"].ToString();
                        config.Deserialize(sData);
                        list.Add(config);
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Removes the row matching the config's Id and SecondaryId. Returns true whenever the
        /// command runs without an exception, even if no row matched. Errors are logged and
        /// rethrown, so this method never returns false.
        /// </summary>
        public bool Delete(IConfig config)
        {
            DbParameter[] parameters = new DbParameter[2];
            

            string sql = "Delete from Config " +
                   "   Where " +
                   "   Id = @p_id" +
                   "    AND SecondaryId = @p_secondaryId;";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_id", config.Id);
                parameters[1] = _currentDb.CreateParameter("@p_secondaryId", config.SecondaryId);

                _currentDb.ExecuteCommand(sql, parameters);

                return true;
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw;
            }
        }

        /// <summary>
        /// Picks INSERT or UPDATE from the caller's isNew flag without looking at the table. An
        /// update that matches no row changes nothing and still returns true.
        /// </summary>
        public bool Save(IConfig config, bool isNew)
        {
            try
            {
                if (isNew)
                {
                    Insert(config);
                }
                else
                {
                    Update(config);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Método para garantir salvamento de configurações quando há mudança de chave(Id)
        /// caso contrario, o sistema salvaria um registro novo ao invés de atualizar o registro antigo
        /// </summary>
        /// <param name="config"></param>
        /// <param name="isNew"></param>
        /// <param name="oldConfig"></param>
        /// <returns></returns>
        public bool Save(IConfig config, bool isNew, IConfig oldConfig)
        {
            try
            {
                if (isNew)
                {
                    Insert(config);
                }
                else
                {
                    // oldConfig supplies the key of the stored row. Update matches on the new Id
                    // and SecondaryId, so it would miss the stored row once the key has changed.
                    UpdateWithKeyChange(config, oldConfig);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }

        }

        /// <summary>
        /// Replaces the old key's row with a new row instead of updating it, because Update matches
        /// by the current key. Only oldConfig's Id and SecondaryId are used. If either step fails,
        /// RollbackTransaction runs before the rethrow. The same exception is then logged by the
        /// failing Delete or Insert, again here, and again by the calling Save.
        /// </summary>
        private void UpdateWithKeyChange(IConfig config, IConfig oldConfig)
        {
            _currentDb.StartTransaction();

            try
            {
                Delete(oldConfig);
                Insert(config);
                _currentDb.CommitTransaction();
            }
            catch (Exception ex)
            {
                _currentDb.RollbackTransaction();
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Upserts by key. The result comes straight from InsertUpdate, which catches its own
        /// errors, so false means the write failed and was logged.
        /// </summary>
        public bool Save(IConfig config)
        {
            try
            {
                return (InsertUpdate(config));
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw;
            }
        }

        /// <summary>
        /// Adds one new row and throws on any error after logging it. For IConfigExtended, the row
        /// also gets Description, UserId and PermissionType. For a plain IConfig, only the key,
        /// Data and SyncStamp are written, and the other columns take their database defaults.
        /// </summary>
        void Insert(IConfig config)
        {
            DbParameter[] parameters = null;
            string sql = "";

            try
            {
                // The is check means the as cast below cannot yield null inside this branch.
                if (config is IConfigExtended)
                {
                    IConfigExtended configEx = config as IConfigExtended;

                    sql = "Insert into Config(" +
                                  "    Id, " +
                                  "SecondaryId, " +
                                  "Description, " +
                                  "Data, " +
                                  "UserId, " +
                                  "PermissionType, " +
                        "SyncStamp)" +
                        "values(" +

                                  "    @p_id, " +
                                  "@p_secondaryId, " +
                                  "@p_description, " +
                                  "@p_data, " +
                                  "@p_userId, " +
                        "@p_permissionType, " +
                        "@p_syncStamp" +
                        " );";

                    parameters = new DbParameter[7];
                    parameters[0] = _currentDb.CreateParameter("@p_id", configEx.Id);
                    parameters[1] = _currentDb.CreateParameter("@p_secondaryId", configEx.SecondaryId);
                    parameters[2] = _currentDb.CreateParameter("@p_description", configEx.Description);
                    parameters[3] = _currentDb.CreateParameter("@p_data", configEx.Serialize());
                    parameters[4] = _currentDb.CreateParameter("@p_userId", configEx.UserId);
                    // The enum is cast to int so the column holds the number that the read queries
                    // compare against, in their PermissionType = 0, 1 or 2 tests.
                    parameters[5] = _currentDb.CreateParameter("@p_permissionType", (int)configEx.PermissionType);
                    // SyncStamp is the local clock at the moment of writing, and GetAllSyncStamps
                    // later reads it back.
                    parameters[6] = _currentDb.CreateParameter("@p_syncStamp", DateTime.Now);
                }
                else
                {
                    sql = "Insert into Config(" +
                                  "    Id, " +
                                  "SecondaryId, " +
                                  "Data, " +
                        "SyncStamp)" +
                        "values(" +

                                  "    @p_id, " +
                                  "@p_secondaryId, " +
                                  "@p_data, " +
                        "@p_syncStamp);";

                    parameters = new DbParameter[4];
                    parameters[0] = _currentDb.CreateParameter("@p_id", config.Id);
                    parameters[1] = _currentDb.CreateParameter("@p_secondaryId", config.SecondaryId);
                    parameters[2] = _currentDb.CreateParameter("@p_data", config.Serialize());
                    parameters[3] = _currentDb.CreateParameter("@p_syncStamp", DateTime.Now);
                }

                _currentDb.ExecuteCommand(sql, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Rewrites the row at the config's current Id and SecondaryId. Neither key column can
        /// change here, so key changes go through UpdateWithKeyChange. An UPDATE that matches no
        /// row raises no error.
        /// </summary>
        void Update(IConfig config)
        {
            DbParameter[] parameters = null;
            string sql = "";

            try
            {
                if (config is IConfigExtended)
                {
                    IConfigExtended configEx = config as IConfigExtended;

                    sql = "Update Config" +
                      "\tSet " +
                      "\t\tData = @p_data, " +
                      "\t\tDescription = @p_description, " +
                      "\t\tUserId = @p_userId, " +
                      "\t\tPermissionType = @p_permissionType," +
                      "        SyncStamp = @p_syncStamp " +
                           "   Where " +
                           "        Id = @p_id" +
                           "        AND SecondaryId = @p_secondaryId;";

                    parameters = new DbParameter[7];
                    parameters[0] = _currentDb.CreateParameter("@p_id", configEx.Id);
                    parameters[1] = _currentDb.CreateParameter("@p_secondaryId", configEx.SecondaryId);
                    parameters[2] = _currentDb.CreateParameter("@p_description", configEx.Description);
                    parameters[3] = _currentDb.CreateParameter("@p_data", configEx.Serialize());
                    parameters[4] = _currentDb.CreateParameter("@p_userId", configEx.UserId);
                    parameters[5] = _currentDb.CreateParameter("@p_permissionType", (int)configEx.PermissionType);
                    parameters[6] = _currentDb.CreateParameter("@p_syncStamp", DateTime.Now);
                }
                else
                {
                    sql = "Update Config" +
                          "    Set " +
                          "        Data = @p_data, " +
                        "        SyncStamp = @p_syncStamp " +
                               "   Where " +
                               "        Id = @p_id" +
                               "        AND SecondaryId = @p_secondaryId;";

                    parameters = new DbParameter[4];
                    parameters[0] = _currentDb.CreateParameter("@p_id", config.Id);
                    parameters[1] = _currentDb.CreateParameter("@p_secondaryId", config.SecondaryId);
                    parameters[2] = _currentDb.CreateParameter("@p_data", config.Serialize());
                    parameters[3] = _currentDb.CreateParameter("@p_syncStamp", DateTime.Now);
                }

                _currentDb.ExecuteCommand(sql, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }

        }

        /// <summary>
        /// Loads the entity in place through Get and ignores whether a row was found. If no row
        /// exists, the entity keeps its current values, unless Get throws.
        /// </summary>
        public void Fill(IConfig Entity)
        {
            Get(Entity);
        }

        public bool ConfigExists(IConfig config)
        {
            return ConfigExists(config.Id, config.SecondaryId);
        }

        /// <summary>
        /// A null secondary id drops the SecondaryId condition, so this reports whether any row
        /// exists for the Id at all.
        /// </summary>
        public bool ConfigExists(string id)
        {
            return ConfigExists(id, null);
        }

        /// <summary>
        /// Returns true when the query yields a row whose first column is not null; SELECT 1 makes
        /// that column 1 for every match. The SecondaryId condition is appended only when
        /// secondaryId is not null, empty or whitespace, so a whitespace-only value matches any
        /// SecondaryId under the Id.
        /// </summary>
        public bool ConfigExists(string id, string secondaryId)
        {
            DataRow row = null;

            DbParameter[] parameters = new DbParameter[2];
            string sql = "Select 1 FROM Config WHERE Id = @p_id";
            if (!string.IsNullOrWhiteSpace(secondaryId))
                sql += " AND SecondaryId = @p_secondaryId;";

            try
            {
                bool isValid = false;

                parameters[0] = _currentDb.CreateParameter("@p_id", id);
                parameters[1] = _currentDb.CreateParameter("@p_secondaryId", secondaryId);

                row = _currentDb.GetDataRow(sql, parameters);

                if (row != null)
                {
                    if (!row.IsNull(0))
                    {
                        isValid = true;
                    }

                }

                return isValid;
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw;
            }

        }

        /// <summary>
        /// Writes a list in one transaction, with one command per item. Because each statement ends
        /// in MySQL's ON DUPLICATE KEY UPDATE, an item whose key already exists overwrites that
        /// row. Any failure rolls back the whole batch, logs the error and throws. An empty list
        /// starts and then commits a transaction that contains no commands.
        /// </summary>
        public void Insert<T>(List<T> data) where T : IConfig
        {
            DbParameter[] parameters = null;

            string sql = "";

            _currentDb.StartTransaction();

            try
            {
                foreach (T item in data)
                {
                    IConfig config = (IConfig)item;

                    if (config is IConfigExtended)
                    {
                        IConfigExtended configEx = config as IConfigExtended;

                        // When a key already exists, this statement updates Data, UserId,
                        // PermissionType and SyncStamp, but the stored Description stays as it
                        // was.
                        sql = "Insert into Config(" +
                                      "    Id, " +
                                      "SecondaryId, " +
                                      "Description, " +
                                      "Data, " +
                                      "UserId, " +
                                      "PermissionType, " +
                            "SyncStamp)" +
                            "values(" +

                                      "    @p_id, " +
                                      "@p_secondaryId, " +
                                      "@p_description, " +
                                      "@p_data, " +
                                      "@p_userId, " +
                            "@p_permissionType, " +
                            "@p_syncStamp" +
                            " )  ON DUPLICATE KEY UPDATE Id = @p_id, SecondaryId = @p_secondaryId, Data = @p_data, UserId = @p_userId, PermissionType = @p_permissionType, SyncStamp = @p_syncStamp;";

                        parameters = new DbParameter[7];
                        parameters[0] = _currentDb.CreateParameter("@p_id", configEx.Id);
                        parameters[1] = _currentDb.CreateParameter("@p_secondaryId", configEx.SecondaryId);
                        parameters[2] = _currentDb.CreateParameter("@p_description", configEx.Description);
                        parameters[3] = _currentDb.CreateParameter("@p_data", configEx.Serialize());
                        parameters[4] = _currentDb.CreateParameter("@p_userId", configEx.UserId);
                        parameters[5] = _currentDb.CreateParameter("@p_permissionType", (int)configEx.PermissionType);
                        parameters[6] = _currentDb.CreateParameter("@p_syncStamp", DateTime.Now);
                    }
                    else
                    {
                        sql = "Insert into Config(" +
                                      "    Id, " +
                                      "SecondaryId, " +
                                      "Data, " +
                            "SyncStamp)" +
                            "values(" +

                                      "    @p_id, " +
                                      "@p_secondaryId, " +
                                      "@p_data, " +
                            "@p_syncStamp)" +
                            "  ON DUPLICATE KEY UPDATE Id = @p_id, SecondaryId = @p_secondaryId, Data = @p_data, SyncStamp = @p_syncStamp;";

                        parameters = new DbParameter[4];
                        parameters[0] = _currentDb.CreateParameter("@p_id", config.Id);
                        parameters[1] = _currentDb.CreateParameter("@p_secondaryId", config.SecondaryId);
                        parameters[2] = _currentDb.CreateParameter("@p_data", config.Serialize());
                        parameters[3] = _currentDb.CreateParameter("@p_syncStamp", DateTime.Now);
                    }

                    _currentDb.ExecuteCommand(sql, parameters);
                }

                _currentDb.CommitTransaction();
            }
            catch (Exception ex)
            {
                _currentDb.RollbackTransaction();

                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Permitido apenas para rodar no BACKEND
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public bool InsertUpdate(IConfig config)
        {
            // Upserts one config and reports the outcome as a bool instead of throwing: any error,
            // including one at commit, is logged and returns false. On MySQL it uses ON DUPLICATE
            // KEY UPDATE. On other databases it deletes the pair and then inserts it, sending both
            // statements in one command text.
            DbParameter[] parameters = null;
            string sql = "";

            try
            {
                if (config is IConfigExtended)
                {
                    IConfigExtended configEx = config as IConfigExtended;

                    if (_currentDb.DbType == DataBaseType.MySQL)
                    {
                        // When the row already exists, this MySQL form keeps the stored
                        // Description, while the delete-then-insert form used for other databases
                        // writes the new one. The two paths therefore differ on that column.
                        sql = "INSERT INTO Config (Id, SecondaryId, Description, Data, UserId, PermissionType, SyncStamp) " +
                             "VALUE (@p_id, @p_secondaryId, @p_description, @p_data, @p_userId, @p_permissionType, @p_syncStamp) " +
                        "ON DUPLICATE KEY UPDATE Data = @p_data, UserId = @p_userId, PermissionType = @p_permissionType, SyncStamp = @p_syncStamp;";

                    }
                    else
                    {
                        sql = "delete from config where id = @p_id and secondaryId = @p_secondaryId;" +
                                 "INSERT INTO Config (Id, SecondaryId, Description, Data, UserId, PermissionType, SyncStamp) " +
                                 "VALUES (@p_id, @p_secondaryId, @p_description, @p_data, @p_userId, @p_permissionType, @p_syncStamp); ";
                    }



                    parameters = new DbParameter[7];
                    parameters[0] = _currentDb.CreateParameter("@p_id", configEx.Id);
                    // A null SecondaryId is stored as an empty string here. Insert, Update and the
                    // list Save pass SecondaryId through unchanged.
                    parameters[1] = _currentDb.CreateParameter("@p_secondaryId", configEx.SecondaryId ?? "");
                    parameters[2] = _currentDb.CreateParameter("@p_description", configEx.Description);
                    parameters[3] = _currentDb.CreateParameter("@p_data", configEx.Serialize());
                    parameters[4] = _currentDb.CreateParameter("@p_userId", configEx.UserId);
                    parameters[5] = _currentDb.CreateParameter("@p_permissionType", (int)configEx.PermissionType);
                    parameters[6] = _currentDb.CreateParameter("@p_syncStamp", DateTime.Now);
                }
                else
                {
                    if (_currentDb.DbType == DataBaseType.MySQL)
                    {
                        sql = "INSERT INTO Config (Id, SecondaryId, Data, SyncStamp)" +
                        "VALUES (@p_id, @p_secondaryId, @p_data, @p_syncStamp) ON DUPLICATE KEY UPDATE Data = @p_data, SyncStamp = @p_syncStamp;";
                    }
                    else
                    {
                        sql = "delete from config where id = @p_id and secondaryId = @p_secondaryId;" +
                                   "INSERT INTO Config (Id, SecondaryId, Data, SyncStamp)" +
                                   "VALUES (@p_id, @p_secondaryId, @p_data, @p_syncStamp); ";
                    }



                    parameters = new DbParameter[4];
                    parameters[0] = _currentDb.CreateParameter("@p_id", config.Id);
                    parameters[1] = _currentDb.CreateParameter("@p_secondaryId", config.SecondaryId ?? "");
                    parameters[2] = _currentDb.CreateParameter("@p_data", config.Serialize());
                    parameters[3] = _currentDb.CreateParameter("@p_syncStamp", DateTime.Now);
                }

                // The transaction opens only after the SQL and parameters are ready, so a failure
                // inside Serialize goes straight to the outer catch without touching the
                // transaction. The inner catch rolls back and rethrows, and the outer catch then
                // logs and returns false.
                _currentDb.StartTransaction();
                try
                {
                    _currentDb.ExecuteCommand(sql, parameters);
                    _currentDb.CommitTransaction();
                }
                catch
                {
                    _currentDb.RollbackTransaction();
                    throw;
                }

                return true;
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                return false;
            }

        }

        /// <summary>
        /// Método para retornar as viaões padrões do usuario atuar
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public List<DefaultViewConfig> GetDefaultViews(int userId)
        {
            List<DefaultViewConfig> response = new List<DefaultViewConfig>();

            // Selects every row whose Id ends in DefaultView and whose SecondaryId equals the
            // user's id, so one user can have several entries with different Id prefixes. userId
            // is an int, so it enters the text as plain digits.
            string sql = "SELECT " +
                "Id, " +
                "SecondaryId, " +
                "Data, " +
                "Description, " +
                "UserId, " +
                "PermissionType " +
                " FROM Config " +
                " WHERE Id LIKE '%DefaultView' AND SecondaryId = " + userId.ToString();

            try
            {
                DataTable data = _currentDb.GetDataTable(sql);
                if (data != null)
                {
                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        DataRow row = data.Rows[i];

                        DefaultViewConfig itemAux = new DefaultViewConfig();
                        if (!row.IsNull("Id"))
                        {
                            // Each entry receives the stored Id, which is what tells apart the
                            // rows that share this SecondaryId.
                            itemAux.SetId(row["Id"].ToString());
                        }

                        // Unlike the generic readers, a row with null Data is still added, with
                        // only its Id set.
                        if (!row.IsNull("Data"))
                        {
                            itemAux.Deserialize(row["Data"].ToString());
                        }

                        response.Add(itemAux);
                    }
                }

                return response;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Método para retornar as viaões padrões do usuario atuar
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public List<InitialViewConfig> GetInitialViews(int userId)
        {
            List<InitialViewConfig> response = new List<InitialViewConfig>();

            // Same selection as GetDefaultViews, but for Ids that end in InitialView.
            string sql = "SELECT " +
                "Id, " +
                "SecondaryId, " +
                "Data, " +
                "Description, " +
                "UserId, " +
                "PermissionType " +
                " FROM Config " +
                " WHERE Id LIKE '%InitialView' AND SecondaryId = " + userId.ToString();

            try
            {
                DataTable data = _currentDb.GetDataTable(sql);
                if (data != null)
                {
                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        DataRow row = data.Rows[i];

                        InitialViewConfig itemAux = new InitialViewConfig();
                        if (!row.IsNull("Id"))
                        {
                            itemAux.SetId(row["Id"].ToString());
                        }

                        if (!row.IsNull("Data"))
                        {
                            // Data is not passed to Deserialize. It is parsed by JsonConvert as a
                            // JSON string literal, and the resulting text becomes InitialViewId.
                            // Any exception raised in the loop is logged and rethrown, so the
                            // whole list is lost.
                            itemAux.InitialViewId = JsonConvert.DeserializeObject<string>(row["Data"].ToString());
                        }

                        response.Add(itemAux);
                    }
                }

                return response;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public bool Save(List<IConfig> configs)
        {
            string sql = "";
            List<DbParameter> parameters = new List<DbParameter>();

            try
            {
                for (int i = 0; i < configs.Count; i++)
                {
                    IConfig item = configs[i];
                    if (item is IConfigExtended)
                    {
                        IConfigExtended configEx = item as IConfigExtended;

                        // Unlike InsertUpdate's MySQL form, this statement also overwrites
                        // Description when the row already exists.
                        sql += "INSERT INTO Config (Id, SecondaryId, Description, Data, UserId, PermissionType, SyncStamp) " +
                             string.Format("VALUE (@p_id{0}, @p_secondaryId{0}, @p_description{0}, @p_data{0}, @p_userId{0}, @p_permissionType{0}, @p_syncStamp{0}) ON DUPLICATE KEY UPDATE Description = @p_description{0}, " +
                            " Data = @p_data{0}, UserId = @p_userId{0}, PermissionType = @p_permissionType{0}, SyncStamp = @p_syncStamp{0};", i);

                        parameters.Add(_currentDb.CreateParameter("@p_id" + i, configEx.Id));
                        parameters.Add(_currentDb.CreateParameter("@p_secondaryId" + i, configEx.SecondaryId));
                        parameters.Add(_currentDb.CreateParameter("@p_description" + i, configEx.Description));
                        parameters.Add(_currentDb.CreateParameter("@p_data" + i, configEx.Serialize()));
                        parameters.Add(_currentDb.CreateParameter("@p_userId" + i, configEx.UserId));
                        parameters.Add(_currentDb.CreateParameter("@p_permissionType" + i, (int)configEx.PermissionType));
                        parameters.Add(_currentDb.CreateParameter("@p_syncStamp" + i, DateTime.Now));
                    }
                    else
                    {
                        sql += string.Format("INSERT INTO Config (Id, SecondaryId, Data, SyncStamp) " +
                             "VALUES (@p_id{0}, @p_secondaryId{0}, @p_data{0}, @p_syncStamp{0}) ON DUPLICATE KEY UPDATE Data = @p_data{0}, SyncStamp = @p_syncStamp{0};", i);

                        parameters.Add(_currentDb.CreateParameter("@p_id" + i, item.Id));
                        parameters.Add(_currentDb.CreateParameter("@p_secondaryId" + i, item.SecondaryId));
                        parameters.Add(_currentDb.CreateParameter("@p_data" + i, item.Serialize()));
                        parameters.Add(_currentDb.CreateParameter("@p_syncStamp" + i, DateTime.Now));
                    }
                }

                _currentDb.ExecuteCommand(sql, parameters.ToArray());

                return true;
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                return false;
            }

        }

        public void Load(List<IConfig> configs)
        {
            string sql = "SELECT Id, SecondaryId, Data, Description, UserId, PermissionType FROM Config WHERE ";
            List<DbParameter> parameters = new List<DbParameter>();

            for (int i = 0; i < configs.Count; i++)
            {
                IConfig item = configs[i];
                if (i == 0)
                {
                    sql += string.Format(" (Id = @p_id{0} AND SecondaryId = @p_secondaryId{0} )", i);
                }
                else
                {
                    sql += string.Format(" OR (Id = @p_id{0} AND SecondaryId = @p_secondaryId{0} )", i);
                }

                parameters.Add(_currentDb.CreateParameter("@p_id" + i, item.Id));
                parameters.Add(_currentDb.CreateParameter("@p_secondaryId" + i, item.SecondaryId));
            }

            try
            {
                // Failures from here on are logged and not rethrown, so a caller cannot tell a
                // failed load from configs that have no stored rows.
                DataTable dataTable = _currentDb.GetDataTable(sql, parameters.ToArray());
                if (dataTable != null)
                {
                    for (int i = 0; i < configs.Count; i++)
                    {
                        IConfig config = configs[i];
                        // DataTable.Select takes a filter expression, so single quotes in the key
                        // values are doubled to keep each literal intact. A null Id or SecondaryId
                        // turns into an empty literal through ?. and concatenation.
                        DataRow[] dataRows = dataTable.Select("Id = '" + config.Id?.Replace("'", "''") + "' AND SecondaryId = '" + config.SecondaryId?.Replace("'", "''") + "'");

                        // A config with no matching row keeps its current values. When rows do
                        // match, only the first one is used.
                        if (dataRows.Length != 0)
                        {
                            DataRow row = dataRows[0];
                            config.Deserialize(row["Data"].ToString());
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Write(exc);
            }
        }

        /// <summary>
        /// Retorna o Id + Linux nas chaves
        /// Retorna o último syncstamp nos valores
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, DateTime> GetAllSyncStamps()
        {
            try
            {
                // Reads every Config row with no filter.
                DataTable dataTable = _currentDb.GetDataTable("SELECT Id, SecondaryId, SyncStamp FROM Config ");

                if (dataTable == null)
                {
                    // A null table yields an empty dictionary here, whereas the list readers above
                    // return null in that case.
                    return new Dictionary<string, DateTime>();
                }

                Dictionary<string, DateTime> dic = new Dictionary<string, DateTime>();

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    DataRow row = dataTable.Rows[i];

                    if (row != null)
                    {
                        // Keys join Id and SecondaryId with an underscore. Id A with SecondaryId B
                        // gives A_B, and a null SecondaryId gives A_. If two pairs produce the
                        // same text, Add throws, and that exception is logged and rethrown.
                        string key = row["Id"]?.ToString() + "_" + row["SecondaryId"]?.ToString();

                        DateTime value = DateTime.MinValue;
                        if (!row.IsNull("SyncStamp"))
                        {
                            // The stamp is parsed from its text form. A null column, or text that
                            // TryParse cannot read, leaves DateTime.MinValue, so MinValue marks a
                            // row without a usable stamp.
                            DateTime.TryParse(row["SyncStamp"].ToString(), out value);
                        }

                        dic.Add(key, value);
                    }
                }
                return dic;
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw;
            }
        }

    }
}
