/*
 * Maps configuration entities to rows of a Config table keyed by the pair Id and SecondaryId,
 * keeping each entity's serialized form in the Data column. Reads build parameterized SQL, run it
 * through the one DbUniversal held by the instance, and pass the Data text to each entity's
 * Deserialize. Writes call Serialize, and for IConfigExtended instances they also store
 * Description, UserId and PermissionType. Most methods log and rethrow errors, but InsertUpdate
 * and Save(List) log and return false, and Load logs and returns normally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Class responsable to assure the communication between the application Configurations and database
    /// </summary> 
    public class ConfigProvider : IEntityProvider<IConfig>
    {
        /// <summary>
        /// Every query, command and transaction in this class goes through this reference. It is
        /// set once by a constructor and never reassigned.
        /// </summary>
        DbUniversal _currentDb;

        /// <summary>
        /// Takes the DbUniversal from Db.CurrentDatabase once, at construction, and keeps using
        /// that reference for the life of the instance.
        /// </summary>
        public ConfigProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Binds the provider to the DbUniversal the caller supplies instead of Db.CurrentDatabase.
        /// </summary>
        public ConfigProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Gets the data from one Configuration from database given the perimeters receveid
        /// in the new config instance
        /// </summary>
        /// <param name="config">
        /// A <see cref="IConfig"/> used to obtain the id and the secondary if of the configuration
        /// The value obtained from the query will be deserialized into the Entity
        /// </param>
        /// <returns>
        /// True if the configuration was found, false otherwise
        /// </returns>
        public bool Get(IConfig config)
        {
            // Starts empty so that a matching row whose Data is NULL still reaches Deserialize,
            // with an empty string.
            string data = "";

            const string cmd =
                @"Select 
	Data, 
	Description, 
	UserId, 
	PermissionType
From Config 
Where 
	Id = @p_id
	AND 
	SecondaryId = @p_secondaryId;";

            try
            {
                DbParameter[] parameters = new DbParameter[2];
                parameters[0] = _currentDb.CreateParameter("@p_id", config.Id);
				parameters[1] = _currentDb.CreateParameter ("@p_secondaryId", config.SecondaryId);
                
                // The code reads a null row as no match. Description, UserId and PermissionType
                // are selected, but only Data is used below.
                DataRow rowData = _currentDb.GetDataRow(cmd, parameters);
                
                // When no row matches, the entity is left exactly as it was passed in and the
                // method returns false.
                if (rowData != null)
                {
                    if (!rowData.IsNull("Data"))
                    {
                        data = rowData["Data"].ToString();
                    }

                    config.Deserialize(data);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                // Logs and rethrows, so callers get the exception rather than a false result.
                throw ex;
            }
        }

        /// <summary>
        /// Passes a null user, which selects the query without the permission filter in
        /// GetAll(UserBE).
        /// </summary>
        public List<T> GetAll<T>() where T : IConfig, new()
        {
            return this.GetAll<T>((UserBE)null);
        }

        /// <summary>
        /// Returns each config of type T paired with its SecondaryId as text, so callers can tell
        /// apart instances that share the same Id.
        /// </summary>
        public List<KeyValuePair<string, T>> GetAllPairs<T>() where T : IConfig, new()
        {
            const string cmd = @"SELECT SecondaryId, Data FROM Config WHERE Id = @p_id;";

            try
            {
                DbParameter[] parameters = new DbParameter[1];
                // This instance exists only to read Id from T's parameterless constructor; that Id
                // picks which family of rows the query returns.
                T config = new T();
                parameters[0] = _currentDb.CreateParameter("@p_id", config.Id);

                DataTable dataTable = _currentDb.GetDataTable(cmd,
                                                              parameters);

                // A null table gives a null result rather than an empty list, so callers must
                // handle both.
                if (dataTable == null)
                {
                    return null;
                }

                string json = "";

                DataRow dataRow;
                List<KeyValuePair<string, T>> list = new List<KeyValuePair<string, T>>();
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    dataRow = dataTable.Rows[i];
                    // Rows with NULL Data are skipped, so the list can be shorter than the row
                    // count.
                    if (dataRow != null &&
                        !dataRow.IsNull("Data"))
                    {
                        // A new instance for each row, so every list entry is a separate object
                        // and the probe instance above is never returned.
                        config = new T();
                        json = dataRow["Data"].ToString();
                        config.Deserialize(json);
                        list.Add(new KeyValuePair<string, T>(dataRow["SecondaryId"].ToString(), config));
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                throw ex;
            }

        }

        /// <summary>
        /// With a user, returns only the configs of T's family that the user may see. With null, it
        /// returns every config of that family. Rows with NULL Data are dropped in both cases.
        /// </summary>
        public List<T> GetAll<T>(UserBE userToFilter) where T : IConfig, new()
        {
            string json = "";

            DataRow dataRow;
            DataTable dataTable;
            DbParameter[] parameters = new DbParameter[1];
            string cmd = "";
            // Visibility rule: PermissionType 0 is visible to all, 1 only when UserId equals the
            // user's Id, and 2 only when an assetsgrouppermissions row whose Guid equals the
            // SecondaryId has the user's GroupId. The LEFT JOIN keeps configs that have no group
            // rows. DISTINCT collapses the duplicates the join makes: a type-0 config linked to
            // two groups joins twice, giving two identical rows that become one.
            if (userToFilter != null)
            {
                //filtrar pelo usuário
                cmd = @"SELECT  
	distinct SecondaryId, 
	Data, 
	Description, 
	UserId, 
	PermissionType
	
	FROM Config AS cfg
	
	LEFT JOIN assetsgrouppermissions AS agp
         ON agp.Guid = cfg.SecondaryId
	
	WHERE cfg.Id = @p_id 
		
		AND 
		
		( 
			PermissionType = 0 
			
			OR 
			
			(PermissionType = 1 AND UserId = @p_userId) 
			
			OR 
			
			(PermissionType = 2 AND agp.GroupId = @p_groupId)
		)";
                // The array is replaced with three slots. Slot 0 (@p_id) is filled later inside
                // the try for both branches, so that index must stay free here.
                parameters = new DbParameter[3];
                parameters[1] = _currentDb.CreateParameter("@p_userId", userToFilter.Id);
                parameters[2] = _currentDb.CreateParameter("@p_groupId", userToFilter.GroupId);
            }
            else
            {
                // The query without a user ignores PermissionType and returns every row for the
                // Id. The derived table yields the same columns as a direct select.
                cmd = @"SELECT * FROM
( SELECT 
	SecondaryId, 
	Data, 
	Description, 
	UserId, 
	PermissionType
  FROM Config
  WHERE Id = @p_id
) as FilterView 
";

            }
            try
            {
                // As in GetAllPairs, T's parameterless constructor supplies the Id that selects
                // the rows.
                T config = new T();
                
                parameters[0] = _currentDb.CreateParameter("@p_id", config.Id);

                dataTable = _currentDb.GetDataTable(cmd,
                                                          parameters);

                if (dataTable == null)
                {
                    return null;
                }
                List<T> list = new List<T>();
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    dataRow = dataTable.Rows[i];
                    if (dataRow != null && 
					    !dataRow.IsNull("Data"))
                    {                        
                        // A fresh instance for each row. The first instance only fed the @p_id
                        // parameter.
                        config = new T();
                        json = dataRow["Data"].ToString();
                        config.Deserialize(json);
                        list.Add(config);
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Uses the given id instead of T's own Id and applies no permission filter. Every returned
        /// row is deserialized into a new T, whatever family the id names.
        /// </summary>
        public List<T> GetAll<T>(string id) where T : IConfig, new()
        {
            string json = "";

            DataRow dataRow;
            DataTable dataTable;
            DbParameter[] parameters = new DbParameter[1];
            string cmd = "";
            cmd = @"SELECT * FROM
( SELECT 
	SecondaryId, 
	Data, 
	Description, 
	UserId, 
	PermissionType
  FROM Config
  WHERE Id = @p_id
) as FilterView 
";
            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_id", id);

                dataTable = _currentDb.GetDataTable(cmd,
                                                          parameters);

                if (dataTable == null)
                {
                    return null;
                }
                List<T> list = new List<T>();
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    dataRow = dataTable.Rows[i];
                    if (dataRow != null &&
                        !dataRow.IsNull("Data"))
                    {
                        T config = new T();
                        json = dataRow["Data"].ToString();
                        config.Deserialize(json);
                        list.Add(config);
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Removes the row matching both keys. It returns true whenever the command runs without
        /// throwing, including when no row matched, because the ExecuteCommand result is not read.
        /// </summary>
        public bool Delete(IConfig config)
        {
            const string cmd =
@"Delete from Config 
   Where 
   Id = @p_id
   AND SecondaryId = @p_secondaryId;";

            try
            {
                DbParameter[] parameters = new DbParameter[2];
                parameters[0] = _currentDb.CreateParameter("@p_id", config.Id);
				parameters[1] = _currentDb.CreateParameter ("@p_secondaryId", config.SecondaryId);

                _currentDb.ExecuteCommand(cmd, parameters);
                return true;
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// The caller chooses insert or update. Errors already logged inside Insert or Update are
        /// logged a second time here before being rethrown.
        /// </summary>
        public bool Save(IConfig config, bool isNew)
        {
            try
            {
                if (isNew)
                {
                    this.Insert(config);
                }
                else
                {
                    // An update whose keys match no row changes nothing, and the method still
                    // returns true.
                    this.Update(config);
                }
                return true;
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Goes through InsertUpdate, which swallows its own errors and returns false. This method
        /// returns that result.
        /// </summary>
        public bool Save(IConfig config)
        {
            try
            {
                return this.InsertUpdate(config);
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                throw ex;
            }
        }

        #region INSERT / UPDATE

        /// <summary>
        /// Used by Save(IConfig, bool). It writes one new row in a single command with no
        /// transaction of its own.
        /// </summary>
        private void Insert(IConfig config)
        {
            DbParameter[] parameters = null;
            String cmd = "";
            try
            {
                // The runtime type picks the column set. Extended configs write all six columns,
                // while plain ones write only Id, SecondaryId and Data and leave the other columns
                // out of the statement.
                if (config is IConfigExtended)
                {
                    IConfigExtended configExtended = config as IConfigExtended;
                    cmd =
@"Insert into Config
(
    Id, 
	SecondaryId, 
	Description,
    Data,
    UserId,
    PermissionType
)

values
(
    @p_id, 
	@p_secondaryId,
	@p_description,
	@p_data,
	@p_userId,
	@p_permissionType
)
;";

                    parameters = new DbParameter[6];
                    parameters[0] = _currentDb.CreateParameter("@p_id", configExtended.Id);
					parameters[1] = _currentDb.CreateParameter ("@p_secondaryId", configExtended.SecondaryId);
					parameters[2] = _currentDb.CreateParameter ("@p_description", configExtended.Description);
					parameters[3] = _currentDb.CreateParameter ("@p_data", configExtended.Serialize ());
                    parameters[4] = _currentDb.CreateParameter("@p_userId", configExtended.UserId);
                    // Stored as an int so it matches the numeric 0, 1 and 2 comparisons in the
                    // GetAll(UserBE) filter.
                    parameters[5] = _currentDb.CreateParameter("@p_permissionType", (int)configExtended.PermissionType);
                }
                else
                {
                    cmd =
@"Insert into Config
(
    Id, 
    SecondaryId, 
    Data
)
values
(
    @p_id, 
    @p_secondaryId, 
    @p_data
);";

                    parameters = new DbParameter[3];
                    parameters[0] = _currentDb.CreateParameter("@p_id", config.Id);
					parameters[1] = _currentDb.CreateParameter ("@p_secondaryId", config.SecondaryId);
					parameters[2] = _currentDb.CreateParameter ("@p_data", config.Serialize ());
                }

                _currentDb.ExecuteCommand(cmd, parameters);
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Used by Save(IConfig, bool). It rewrites the row that matches both keys.
        /// </summary>
        private void Update(IConfig config)
        {
            DbParameter[] parameters = null;
            String cmd = "";
            try
            {
                if (config is IConfigExtended)
                {
                    {
                        IConfigExtended configExtended = config as IConfigExtended;
                        cmd =
    @"Update Config
	Set 
		Data = @p_data, 
		Description = @p_description, 
		UserId = @p_userId, 
		PermissionType = @p_permissionType 
    
    Where 
        Id = @p_id
        AND
        SecondaryId = @p_secondaryId;";


                        parameters = new DbParameter[6];
                        parameters[0] = _currentDb.CreateParameter("@p_id", configExtended.Id);
						parameters[1] = _currentDb.CreateParameter ("@p_secondaryId", configExtended.SecondaryId);
						parameters[2] = _currentDb.CreateParameter ("@p_description", configExtended.Description);
						parameters[3] = _currentDb.CreateParameter ("@p_data", configExtended.Serialize ());
                        parameters[4] = _currentDb.CreateParameter("@p_userId", configExtended.UserId);
                        parameters[5] = _currentDb.CreateParameter("@p_permissionType", (int)configExtended.PermissionType);
                    }
                }
                else
                {
                    // A plain config overwrites only Data, so the Description, UserId and
                    // PermissionType already on the row are kept as they were.
                    cmd =
@"Update Config
    Set 
        Data = @p_data

    Where 
        Id = @p_id
        AND
        SecondaryId = @p_secondaryId;";

                    parameters = new DbParameter[3];
                    parameters[0] = _currentDb.CreateParameter("@p_id", config.Id);
					parameters[1] = _currentDb.CreateParameter ("@p_secondaryId", config.SecondaryId);
					parameters[2] = _currentDb.CreateParameter ("@p_data", config.Serialize ());
                }

                _currentDb.ExecuteCommand(cmd, parameters);
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                throw ex;
            }
        }

        #endregion

        /// <summary>
        /// Get's found flag is discarded, so the caller cannot tell a loaded entity from one left
        /// unchanged because no row matched.
        /// </summary>
        public void Fill(IConfig Entity)
        {
            this.Get(Entity);
        }


        /// <summary>
        /// Checks if the Config exists
        /// </summary>
        /// <param name="config">
        /// The config instance with the Ids needed to check it's existance
        /// </param>
        /// <returns>
        /// Returns true if the config exists on the database
        /// </returns>
        public bool ConfigExists(IConfig config)
        {
            DbParameter[] parameters = new DbParameter[2];

            // Selecting the constant 1 returns one non-null column for any match, so existence is
            // checked without reading Data.
            string cmd = @"Select 1 FROM Config WHERE Id = @p_id AND SecondaryId = @p_secondaryId;";

            try
            {
                bool ConfigExists = false;
                parameters[0] = _currentDb.CreateParameter("@p_id", config.Id);
				parameters[1] = _currentDb.CreateParameter ("@p_secondaryId", config.SecondaryId);
                
                DataRow row = _currentDb.GetDataRow(cmd, parameters);
                // A non-null row whose first column is not NULL counts as a match; anything else
                // leaves the result false.
                if(row != null && !row.IsNull(0))
                {
                    ConfigExists = true;
                }

                return ConfigExists;
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Writes every item in one transaction. Each item gets an insert that turns into an update
        /// when its keys already exist. The first failure rolls back all earlier items in the list,
        /// then the exception is logged and rethrown.
        /// </summary>
        public void Insert<T>(List<T> data) where T : IConfig
        {
            DbParameter[] parameters = null;
            String cmd = "";

            // StartTransaction sits outside the try, so an exception from it propagates directly
            // without reaching RollbackTransaction or the log.
            _currentDb.StartTransaction();
            try
            {
                foreach (T t in data)
                {
                    // Assigning to IConfig lets the check below test each item's runtime type.
                    IConfig config = t;
                    if (config is IConfigExtended)
                    {
                        IConfigExtended configExtended = config as IConfigExtended;
                        // On a duplicate key, the update list sets Data, UserId and PermissionType
                        // but not Description, so an existing row keeps its old Description while
                        // a new row receives the given one.
                        cmd =
    @"Insert into Config
(
    Id, 
	SecondaryId, 
	Description,
    Data,
    UserId,
    PermissionType
)

values
(
    @p_id, 
	@p_secondaryId,
	@p_description,
	@p_data,
	@p_userId,
	@p_permissionType
)
    
ON DUPLICATE KEY UPDATE Id = @p_id, SecondaryId = @p_secondaryId, Data = @p_data, UserId = @p_userId, PermissionType = @p_permissionType;";

                        parameters = new DbParameter[6];
                        parameters[0] = _currentDb.CreateParameter("@p_id", configExtended.Id);
						parameters[1] = _currentDb.CreateParameter ("@p_secondaryId", configExtended.SecondaryId);
						parameters[2] = _currentDb.CreateParameter ("@p_description", configExtended.Description);
						parameters[3] = _currentDb.CreateParameter ("@p_data", configExtended.Serialize ());
						parameters[4] = _currentDb.CreateParameter ("@p_userId", configExtended.UserId);
						parameters[5] = _currentDb.CreateParameter ("@p_permissionType", (int)configExtended.PermissionType);
                    }
                    else
                    {
                        // For plain configs, only Data changes on a duplicate key.
                        cmd =
    @"Insert into Config
(
    Id, 
    SecondaryId, 
    Data
)
values
(
    @p_id, 
    @p_secondaryId, 
    @p_data
)

ON DUPLICATE KEY UPDATE Id = @p_id, SecondaryId = @p_secondaryId, Data = @p_data;";

                        parameters = new DbParameter[3];
                        parameters[0] = _currentDb.CreateParameter("@p_id", config.Id);
						parameters[1] = _currentDb.CreateParameter ("@p_secondaryId", config.SecondaryId);
						parameters[2] = _currentDb.CreateParameter ("@p_data", config.Serialize ());
                    }

                    _currentDb.ExecuteCommand(cmd, parameters);
                }
                
                _currentDb.CommitTransaction();
            }

            catch (Exception ex)
            {
                _currentDb.RollbackTransaction();
                
                Utils.Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Replaces the row with the same keys by deleting and then inserting inside one
        /// transaction. Unlike Update, a plain config's replacement row carries only Id,
        /// SecondaryId and Data, so columns the old row held beyond those are not carried over. Any
        /// failure is logged and turned into false; nothing is thrown.
        /// </summary>
        public bool InsertUpdate(IConfig config)
        {
            DbParameter[] parameters = null;
            String cmd = "";

            try
            {

                if (config is IConfigExtended)
                {
                    IConfigExtended configExtended = config as IConfigExtended;
                    // Two statements are sent as one command text, so the provider behind
                    // ExecuteCommand has to accept several statements in one command.
                    cmd =
                    @"delete from config where id = @p_id and secondaryId = @p_secondaryId;" +
                    @"INSERT INTO Config (Id, SecondaryId, Description, Data, UserId, PermissionType) " +
                    @"VALUE (@p_id, @p_secondaryId, @p_description, @p_data, @p_userId, @p_permissionType); ";

                    parameters = new DbParameter[6];
					parameters[0] = _currentDb.CreateParameter ("@p_id", configExtended.Id);
					parameters[1] = _currentDb.CreateParameter ("@p_secondaryId", configExtended.SecondaryId);
					parameters[2] = _currentDb.CreateParameter ("@p_description", configExtended.Description);
					parameters[3] = _currentDb.CreateParameter ("@p_data", configExtended.Serialize ());
					parameters[4] = _currentDb.CreateParameter ("@p_userId", configExtended.UserId);
					parameters[5] = _currentDb.CreateParameter ("@p_permissionType", (int)configExtended.PermissionType);

                }
                else
                {
                    cmd =
                            @"delete from config where id = @p_id and secondaryId = @p_secondaryId;" +
                            @"INSERT INTO Config (Id, SecondaryId, Data)" +
                            @"VALUES (@p_id, @p_secondaryId, @p_data); ";

                    parameters = new DbParameter[3];
                    parameters[0] = _currentDb.CreateParameter("@p_id", config.Id);
					parameters[1] = _currentDb.CreateParameter ("@p_secondaryId", config.SecondaryId);
					parameters[2] = _currentDb.CreateParameter ("@p_data", config.Serialize ());
                }
                
                // The transaction covers the delete and the insert, so a failing insert rolls back
                // the delete and leaves the old row in place.
                _currentDb.StartTransaction();
                try
                {
                    _currentDb.ExecuteCommand(cmd, parameters);
                    _currentDb.CommitTransaction();
                }
                catch
                {
                    // Rolls back and then rethrows to the outer catch, which logs the error and
                    // returns false.
                    _currentDb.RollbackTransaction();
                    throw;
                }
                
                return true;
            }
            
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Id LIKE '%DefaultView' matches any Id ending in DefaultView, and SecondaryId is compared
        /// with the user id. So these configs are stored one row per user, with the user's id in
        /// SecondaryId.
        /// </summary>
        public List<DefaultViewConfig> GetDefaultViews(int userId)
        {
            List<DefaultViewConfig> list = new List<DefaultViewConfig>();
            string cmd = "SELECT Id, SecondaryId, Data, Description, UserId, PermissionType " +
                       " FROM Config " +
                       " WHERE Id LIKE '%DefaultView' " +
                       "AND SecondaryId = @p_userId";

            try
            {
                DbParameter[] parameters = new DbParameter[1];
                parameters[0] = _currentDb.CreateParameter("@p_userId", userId);

                DataTable dataTable = _currentDb.GetDataTable(cmd, parameters);
                if (dataTable != null)
                {
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        DataRow row = dataTable.Rows[i];
                        // One DefaultViewConfig type covers every matching family. SetId copies
                        // the row's actual Id, and a row with NULL Data is still added, just
                        // without deserialized content.
                        DefaultViewConfig config = new DefaultViewConfig();
                        if (!row.IsNull("Id"))
                        {
                            config.SetId(row["Id"].ToString());
                        }

                        if (!row.IsNull("Data"))
                        {
                            config.Deserialize(row["Data"].ToString());
                        }
                        list.Add(config);
                    }
                }

                // When the table is null this returns an empty list, unlike the GetAll methods,
                // which return null.
                return list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

        }

        /// <summary>
        /// Same lookup as GetDefaultViews, for Ids ending in InitialView, stored one row per user
        /// under SecondaryId.
        /// </summary>
        public List<InitialViewConfig> GetInitialViews(int userId)
        {
            List<InitialViewConfig> list = new List<InitialViewConfig>();
            string cmd = "SELECT Id, SecondaryId, Data, Description, UserId, PermissionType" +
                       " FROM Config " +
                       " WHERE Id LIKE '%InitialView' " +
                       "AND SecondaryId = @p_userId";

            try
            {
                DbParameter[] parameters = new DbParameter[1];
                parameters[0] = _currentDb.CreateParameter("@p_userId", userId);

                DataTable dataTable = _currentDb.GetDataTable(cmd, parameters);
                if (dataTable != null)
                {
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        DataRow row = dataTable.Rows[i];
                        InitialViewConfig config = new InitialViewConfig();

                        if (!row.IsNull("Id"))
                        {
                            config.SetId(row["Id"].ToString());
                        }

                        if (!row.IsNull("Data"))
                        {
                            // Data holds a JSON string literal, for example "\"abc\"" becomes abc.
                            // It is put straight into InitialViewId instead of going through
                            // Deserialize.
                            config.InitialViewId = JsonConvert.DeserializeObject<string>(row["Data"].ToString());
                        }

                        list.Add(config);
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

        }

        /// <summary>
        /// Builds one batch of upserts sent in a single command, with no explicit transaction. On a
        /// duplicate key only the non-key columns are updated, and for extended configs that
        /// includes Description.
        /// </summary>
        public bool Save(List<IConfig> configs)
        {
            string cmd = "";
            List<DbParameter> parameters = new List<DbParameter>();
            try
            {
                for (int i = 0; i < configs.Count; i++)
                {
                    var config = configs[i];
                    if (config is IConfigExtended)
                    {
                        IConfigExtended configExtended = config as IConfigExtended;
                        // Each parameter name carries the item's list index so names stay unique
                        // within the batch. Item 0 uses @p_id0 and item 1 uses @p_id1, and both
                        // share one parameter array.
                        cmd +=
                            @"INSERT INTO Config (Id, SecondaryId, Description, Data, UserId, PermissionType) " +
                            string.Format(@"VALUE (@p_id{0}, @p_secondaryId{0}, @p_description{0}, @p_data{0}, @p_userId{0}, @p_permissionType{0}) ON DUPLICATE KEY UPDATE Description = @p_description{0},  Data = @p_data{0}, UserId = @p_userId{0}, PermissionType = @p_permissionType{0};", i);

                        parameters.Add(_currentDb.CreateParameter("@p_id" + i, configExtended.Id));
                        parameters.Add(_currentDb.CreateParameter("@p_secondaryId" + i, configExtended.SecondaryId));
                        parameters.Add(_currentDb.CreateParameter("@p_description" + i, configExtended.Description));
                        parameters.Add(_currentDb.CreateParameter("@p_data" + i, configExtended.Serialize()));
                        parameters.Add(_currentDb.CreateParameter("@p_userId" + i, configExtended.UserId));
                        parameters.Add(_currentDb.CreateParameter("@p_permissionType" + i, (int)configExtended.PermissionType));

                    }
                    else
                    {
                        cmd += string.Format(@"INSERT INTO Config (Id, SecondaryId, Data) VALUES (@p_id{0}, @p_secondaryId{0}, @p_data{0}) ON DUPLICATE KEY UPDATE Data = @p_data{0};", i);

                        parameters.Add(_currentDb.CreateParameter("@p_id" + i, config.Id));
                        parameters.Add(_currentDb.CreateParameter("@p_secondaryId" + i, config.SecondaryId));
                        parameters.Add(_currentDb.CreateParameter("@p_data" + i, config.Serialize()));
                    
                    }
                }
                // The whole batch goes to the database in this one call. Any error is logged and
                // reported as false instead of thrown.
                _currentDb.ExecuteCommand(cmd, parameters.ToArray());

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }

        }
        /// <summary>
        /// Loads several configs with one query. Each config is then matched to its row in memory
        /// by both keys and deserialized in place.
        /// </summary>
        public void Load(List<IConfig> configs)
        {
            string cmd = "SELECT Id, SecondaryId, Data, Description, UserId, PermissionType FROM Config WHERE ";
            List<DbParameter> parameters = new List<DbParameter>();
            for (int i = 0; i < configs.Count; i++)
            {
                var config = configs[i];
                // Only the first clause omits OR. Two configs give " (Id = @p_id0 AND SecondaryId
                // = @p_secondaryId0 ) OR (Id = @p_id1 AND SecondaryId = @p_secondaryId1 )".
                if (i == 0)
                {
                    cmd += string.Format(" (Id = @p_id{0} AND SecondaryId = @p_secondaryId{0} )", i);
                }
                else
                {
                    cmd += string.Format(" OR (Id = @p_id{0} AND SecondaryId = @p_secondaryId{0} )", i);
                }
                parameters.Add(_currentDb.CreateParameter("@p_id" + i, config.Id));
                parameters.Add(_currentDb.CreateParameter("@p_secondaryId" + i, config.SecondaryId));
            }

            // Parameter building happens before this try, so an exception there propagates. Errors
            // inside the try are only logged, so configs may be left partly loaded with no signal
            // to the caller.
            try
            {


                DataTable dt = _currentDb.GetDataTable(cmd, parameters.ToArray());

                if (dt != null)
                {
                    for (int i = 0; i < configs.Count; i++)
                    {
                        var config = configs[i];

                        // DataTable.Select filters the fetched rows in memory with a filter
                        // expression built from the config's keys, pairing each config with its
                        // own row among all results.
                        var rows = dt.Select("Id = '" + config.Id + "' AND SecondaryId = '" + config.SecondaryId + "'");
                        // Only the first matching row is used. A config with no row keeps whatever
                        // state it already had.
                        if (rows.Length > 0)
                        {
                            var row = rows[0];
                            // Data is read without a NULL check. A NULL value becomes an empty
                            // string through DBNull.ToString before it reaches Deserialize.
                            config.Deserialize(row["Data"].ToString());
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
