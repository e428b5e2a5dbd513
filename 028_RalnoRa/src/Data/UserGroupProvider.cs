/*
 * Loads and stores user groups in the UsersGroups table, each with its permission rows in
 * UsersActionsConfig. Permissions are read and cleared through a UserActionsConfigProvider built
 * on the same DbUniversal object, and written by SaveUserAction. Get and GetAll attach permissions
 * to each group. Insert, Update and Delete run the group change and its permission change inside
 * one StartTransaction/Commit pair, rolling back and rethrowing on failure. On MYSQL, the group is
 * also passed to ExtendableObjectDataProvider within that transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using Npgsql;
using RalnoRa.Entities;
using RalnoRa.Data.Providers;

namespace RalnoRa.Data
{
    public class UserGroupProvider : IEntityProvider<UserGroupBE>
    {

        /// <summary>
        /// The same object is handed to _userActionConfigProvider in the constructor.
        /// </summary>
        private DbUniversal _currentDb;
        private UserActionsConfigProvider _userActionConfigProvider;

        #region Constructor

        public UserGroupProvider()
            : this(Db.CurrentDatabase)
        {
            
        }

        public UserGroupProvider(DbUniversal context)
        {
            this._currentDb = context;
            this._userActionConfigProvider = new UserActionsConfigProvider(context);
        }

        #endregion
        #region IEntityProvider<UserGroupBE> Members

        /// <summary>
        /// KeyId must hold an integer: Convert.ToInt32 throws FormatException on other text and
        /// turns null into 0.
        /// </summary>
        public UserGroupBE Get(string KeyId)
        {
            return Get(Convert.ToInt32(KeyId));
        }

        /// <summary>
        /// Returns null when no row has that Id. Permissions are loaded with a separate query once
        /// the row is found.
        /// </summary>
        public UserGroupBE Get(Int32 userGroupId)
        {
            UserGroupBE item;
            DataRow row;
            
            DbParameter[] parameters = new DbParameter[1];
			String query =
				"Select " +
				"	Description " +
				"From UsersGroups " +
				"Where " +
				"	Id = @p_id;";
			
			try
            {
                parameters[0] = _currentDb.CreateParameter("@p_id",userGroupId);
                row = _currentDb.GetDataRow(query,parameters);
                if (row != null)
                {
                    item = new UserGroupBE();
                    item.Id = userGroupId;
                    if (!row.IsNull("Description")) item.Description = row["Description"].ToString();
                    item.Permissions = _userActionConfigProvider.GetUserActionConfigGroup(userGroupId);
                    
                    return item;
                }
                return null;
            }
			catch (Exception ex)
			{
				Utils.Log.Write(ex);
                throw ex;
			}

        }

        public List<UserGroupBE> GetAll()
        {
            UserGroupBE item;
            List<UserGroupBE> list = new List<UserGroupBE>();
            
            DataRow row;
            DataTable table;
            
			String query =
				"Select  " +
				"	Id, " +
                "	Description " +
                " From usersgroups;";

			try
			{
				table = _currentDb.GetDataTable(query);
                if (table != null)
                {
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        row = table.Rows[i];
                        item = new UserGroupBE();
                        if (!row.IsNull("Id")) item.Id = Convert.ToInt32(row["Id"].ToString());
                        if (!row.IsNull("Description")) item.Description = row["Description"].ToString();
                        // Issues one permission query per group row.
                        item.Permissions = _userActionConfigProvider.GetUserActionConfigGroup(item.Id);
                        list.Add(item);
                    }
                    
                    return list;
                }
                else
                    return list;
			}
			catch (Exception ex)
			{
				Utils.Log.Write(ex);
                throw ex;
			}

        }

        /// <summary>
        /// Removes, in order, the MYSQL extension data, the group row, and then the group's
        /// permission rows, all in one transaction. It returns true or throws after rollback.
        /// </summary>
        public Boolean Delete(UserGroupBE userGroup)
        {
            DbParameter[] parameters = new DbParameter[1];
            String query =
		        "Delete from UsersGroups " +
			    "	Where " +
			    "		Id = @p_id;";

            try
            {
                _currentDb.StartTransaction();

				if (_currentDb.DbType == RalnoRa.Utils.DbTypes.MYSQL)
				{
					(new ExtendableObjectDataProvider<UserGroupBE>(_currentDb)).Delete(userGroup);
				}
				
                parameters[0] = _currentDb.CreateParameter("@p_id", userGroup.Id);
                _currentDb.ExecuteCommand(query, parameters);

                _userActionConfigProvider.Delete(userGroup.Id);

                _currentDb.CommitTransaction();
            }
            catch (Exception ex)
            {
                _currentDb.RollbackTransaction(); 
				Utils.Log.Write(ex);
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Unlike TerminalSyncProvider.Save, failures are logged and rethrown, not turned into
        /// false.
        /// </summary>
        public Boolean Save(UserGroupBE Entity, Boolean isNew)
        {
			try
			{
                if (isNew) Insert(Entity);
                else Update(Entity);
                return true;
			}
			catch (Exception ex)
			{
				Utils.Log.Write(ex);
                throw ex;
			}
        }

        private void Insert(UserGroupBE userGroup)
        {
            // The second statement returns the highest Id in the table, which Insert takes as the
            // new group's Id. With groups 1 to 4 present and Id passed as null, the new row
            // becomes 5 and rows[0] reads 5.
            String query =
				"Insert into UsersGroups " +
				"(" +
				"	Id, " +
				"	Description" +
				")" +
				"values" +
				"(" +
				"	@p_id, " +
				"	@p_description); select max(ifnull(id,0)) from UsersGroups;" ;
	
            DbParameter[] parameters = new DbParameter[2];
                
                try
                {
                    // A new group (Id 0) is numbered by the database: SQLite would store the 0 itself.
                    parameters[0] = _currentDb.CreateParameter("@p_id", userGroup.Id == 0 ? (object)DBNull.Value : userGroup.Id);
                    parameters[1] = _currentDb.CreateParameter("@p_description", userGroup.Description);
                    _currentDb.StartTransaction();
                    DataRow rows = _currentDb.GetDataRow(query, parameters);
                    int userGroupId;
                    // Permissions are saved only when a numeric Id comes back. Otherwise Id is set
                    // to 0 and the transaction still commits, with the group row but no
                    // permissions.
                    if (!rows.IsNull(0) && Int32.TryParse(rows[0].ToString(), out userGroupId))
                    {
                        userGroup.Id = userGroupId;
                        SaveUserAction(userGroup.Permissions, userGroupId);
                    }
                    else
                    {
                        userGroup.Id = 0;
                    }
					// Runs after the Id is known, so the extension data is saved under the real
					// group Id.
					if (_currentDb.DbType == RalnoRa.Utils.DbTypes.MYSQL)
					{
						new ExtendableObjectDataProvider<UserGroupBE>(_currentDb).Save(userGroup, false);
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
        /// Replaces the permission set wholesale. Existing UsersActionsConfig rows for the group
        /// are deleted, then Permissions is written again. An empty dictionary therefore leaves the
        /// group with no permissions.
        /// </summary>
        private void Update(UserGroupBE userGroup)
        {
            String query = 
				"Update UsersGroups " +
				"	Set " +
				"		Description = @p_description " +
				"	Where " +
                "		Id = @p_id;";
            



                    DbParameter[] parameters = new DbParameter[2];
                    try
                    {
                        parameters[0] = _currentDb.CreateParameter("@p_id",userGroup.Id);
                        parameters[1] = _currentDb.CreateParameter("@p_description",userGroup.Description);
                        _currentDb.StartTransaction();
						
						if (_currentDb.DbType == RalnoRa.Utils.DbTypes.MYSQL)
						{
							new ExtendableObjectDataProvider<UserGroupBE>(_currentDb).Save(userGroup, false);
						}
						
                        _userActionConfigProvider.Delete(userGroup.Id);

                        _currentDb.ExecuteCommand(query, parameters);
                        SaveUserAction(userGroup.Permissions, userGroup.Id);
                        _currentDb.CommitTransaction();
                    }
					catch (Exception ex)
					{
                        _currentDb.RollbackTransaction();
                        Utils.Log.Write(ex);
                        throw ex;
					}
        }

        private void SaveUserAction(Dictionary<string, UserActionConfigBE> dictionary, int groupId)
        {
            StringBuilder query = new StringBuilder();
            if (dictionary.Count > 0)
            {
                List<DbParameter> parameters = new List<DbParameter>();
                int index = 0;

                query.Append("Insert into UsersActionsConfig (");
                query.Append("     GroupId, ActionId, ActionKey " );
                query.Append(") values ");

                foreach (var action in dictionary)
                {
                    string keyParameter = "@p_key" + index++;
                    query.Append("(" + groupId + ", " + action.Value.ActionId + ", " + keyParameter + "), ");
                    parameters.Add(_currentDb.CreateParameter(keyParameter, action.Key));
                }
                // Drops the trailing ", " left by the last value tuple before the closing
                // semicolon.
                query.Remove(query.Length-2,2);
                query.Append(";");

                _currentDb.ExecuteCommand(query.ToString(), parameters.ToArray());
            }
        }
        #endregion

        /// <summary>
        /// Not implemented for groups; every call throws NotSupportedException.
        /// </summary>
        public void Fill(UserGroupBE Entity)
        {
            throw new System.NotSupportedException();
        }
    }
}
