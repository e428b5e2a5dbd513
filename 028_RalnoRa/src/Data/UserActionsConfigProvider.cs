/*
 * Reads and deletes rows of the usersactionsconfig table, which tie a user group to action keys,
 * through a DbUniversal fixed at construction. Lookups come back in three shapes: single
 * UserActionConfigBE entities, one group's entries keyed by ActionKey, or plain sets of action
 * keys per group. Error handling differs by method. Get and Delete log and rethrow.
 * GetUserActionConfigGroup and GetAll log and return null. The key-set methods let exceptions
 * reach the caller unlogged.
 */
using RalnoRa.Entities;
using RalnoRa.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace RalnoRa.Data
{
    public class UserActionsConfigProvider : IEntityProvider<UserActionConfigBE>
    {

		/// <summary>
		/// Database every query runs against; a constructor sets it once and nothing here reassigns
		/// it.
		/// </summary>
		DbUniversal _currentDb;

		public UserActionsConfigProvider()
		{
            _currentDb = Db.CurrentDatabase; 
        }

        /// <summary>
        /// Lets a caller supply the DbUniversal to use instead of Db.CurrentDatabase.
        /// </summary>
        public UserActionsConfigProvider(DbUniversal context)
        {
            _currentDb = context; 
        }

        /// <summary>
        /// Loads one row by its Id and returns null when no row matches. Id is copied from the
        /// argument, and each other column is copied only when it is not null, so a null column
        /// leaves the entity's default value.
        /// </summary>
        public UserActionConfigBE Get(int userActionConfigId)
        {
            UserActionConfigBE Entity;
            DataRow dr;
            DbParameter[] dbps = new DbParameter[1];
            string sql = @"Select 
                                GroupId, ActionId, ActionKey
                           From UsersActionsConfig
                           Where 
                                Id = @p_id;";
            try
            {
                dbps[0] = _currentDb.CreateParameter("@p_id", userActionConfigId);
                dr = _currentDb.GetDataRow(sql, dbps);

                if (dr != null)
                {
                    Entity = new UserActionConfigBE();
                    Entity.Id = userActionConfigId;
                    if (!dr.IsNull("GroupId"))
                    {
                        Entity.GroupId = Convert.ToInt32(dr["GroupId"].ToString());
                    }
                    if (!dr.IsNull("ActionId"))
                    {
                        Entity.ActionId = Convert.ToInt32(dr["ActionId"].ToString());
                    }
                    if (!dr.IsNull("ActionKey"))
                    {
                        Entity.ActionKey = dr["ActionKey"].ToString();
                    }

                    return Entity;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        public UserActionConfigBE Get(string KeyId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds a dictionary from ActionKey to entity for one group. When two rows share an
        /// ActionKey, the first row read is kept and later ones are dropped. An empty dictionary
        /// means no rows or no table; null means the query threw and the error was logged.
        /// </summary>
        public Dictionary<string, UserActionConfigBE> GetUserActionConfigGroup(int GroupId)
        {
            UserActionConfigBE Entity;
            Dictionary<string, UserActionConfigBE> dic = new Dictionary<string, UserActionConfigBE>();
            DataRow dr;
            DataTable dt;
            DbParameter[] dbps = new DbParameter[1];
            string sql = @"Select 
                                Id, GroupId, ActionId, ActionKey
                           From usersactionsconfig Where GroupId = @p_groupId;";
            try
            {
                dbps[0] = _currentDb.CreateParameter("@p_groupId", GroupId);
                dt = _currentDb.GetDataTable(sql, dbps);
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        dr = dt.Rows[i];
                        // A fresh entity per row, so a null column keeps that entity's default
                        // rather than the previous row's value.
                        Entity = new UserActionConfigBE();
                        if (!dr.IsNull("Id"))
                        {
                            Entity.Id = Convert.ToInt32(dr["Id"].ToString());
                        }
                        if (!dr.IsNull("GroupId"))
                        {
                            Entity.GroupId = Convert.ToInt32(dr["GroupId"].ToString());
                        }
                        if (!dr.IsNull("ActionId"))
                        {
                            Entity.ActionId = Convert.ToInt32(dr["ActionId"].ToString());
                        }
                        if (!dr.IsNull("ActionKey"))
                        {
                            Entity.ActionKey = dr["ActionKey"].ToString();
                        }

                        if (!dic.ContainsKey(Entity.ActionKey))
                        {
                            dic.Add(Entity.ActionKey, Entity);
                        }
                    }

                    return dic;
                }
                else
                {
                    return dic;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Uses the same row mapping as GetUserActionConfigGroup but covers every group and keeps
        /// all rows in a list, duplicates included. Returns an empty list when no table came back
        /// and null after a logged exception.
        /// </summary>
        public List<UserActionConfigBE> GetAll()
        {
            UserActionConfigBE Entity;
            List<UserActionConfigBE> lst = new List<UserActionConfigBE>();
            DataRow dr;
            DataTable dt;
            string sql = @"Select 
                                Id, GroupId, ActionId, ActionKey
                           From usersactionsconfig;";
            try
            {
                dt = _currentDb.GetDataTable(sql);
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        dr = dt.Rows[i];
                        Entity = new UserActionConfigBE();
                        if (!dr.IsNull("Id"))
                        {
                            Entity.Id = Convert.ToInt32(dr["Id"].ToString());
                        }
                        if (!dr.IsNull("GroupId"))
                        {
                            Entity.GroupId = Convert.ToInt32(dr["GroupId"].ToString());
                        }
                        if (!dr.IsNull("ActionId"))
                        {
                            Entity.ActionId = Convert.ToInt32(dr["ActionId"].ToString());
                        }
                        if (!dr.IsNull("ActionKey"))
                        {
                            Entity.ActionKey = dr["ActionKey"].ToString();
                        }

                        lst.Add(Entity);
                    }

                    return lst;
                }
                else
                {
                    return lst;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        public bool Delete(UserActionConfigBE Entity)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Removes every row of the given group. It returns true even when no rows matched, since
        /// only an exception signals failure, and that exception is logged and rethrown.
        /// </summary>
        public bool Delete(int groupId)
        {
            DbParameter[] dbps = new DbParameter[1];
            string sql = @"Delete from usersactionsconfig
                           Where
                                GroupId = @p_groupId;";
            try
            {
                dbps[0] = _currentDb.CreateParameter("@p_groupId", groupId);
                _currentDb.ExecuteCommand(sql, dbps);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        public bool Save(UserActionConfigBE Entity, bool isNew)
        {
            throw new NotImplementedException();
        }

        public void Fill(UserActionConfigBE Entity)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Collects the action keys granted to one group as a set, so a key stored twice appears
        /// once. With no try block, database errors reach the caller without logging; an empty set
        /// means nothing was found.
        /// </summary>
        public HashSet<string> SelectUserActions(int UserGroupId)
        {
            HashSet<string> actionSet = new HashSet<string>();

            DbParameter[] dbps = new DbParameter[1];
            DataTable dt;
            string sql = @"Select ActionKey From usersactionsconfig Where GroupId = @p_groupId;";
            dbps[0] = _currentDb.CreateParameter("@p_groupId", UserGroupId);
            dt = _currentDb.GetDataTable(sql, dbps);

            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // A null ActionKey cell is DBNull, whose ToString gives an empty string, so it
                    // is added as "".
                    actionSet.Add(dr["ActionKey"].ToString());
                }
            }

            return actionSet;
        }

        /// <summary>
        /// Groups all action keys by GroupId in a single query. For example, rows (1, "edit"), (1,
        /// "view"), (2, "edit") give {1: {edit, view}, 2: {edit}}. Groups with no rows are absent
        /// rather than mapped to empty sets.
        /// </summary>
        public Dictionary<int, HashSet<string>> GetAllUserActions()
        {
            Dictionary<int, HashSet<string>> d = new Dictionary<int, HashSet<string>>();
            
            string sql = @"Select GroupId, ActionKey From usersactionsconfig";
            DataTable dt = _currentDb.GetDataTable(sql);
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // GroupId is converted through its text form; a null cell gives an empty
                    // string, which Convert.ToInt32 rejects with a FormatException.
                    int groupId = Convert.ToInt32(dr["GroupId"].ToString());
                    // The set for a group is created on its first row, so later rows of that group
                    // add to the same set.
                    if (!d.ContainsKey(groupId))
                    {
                        d.Add(groupId, new HashSet<string>());
                    }
                    d[groupId].Add(dr["ActionKey"].ToString());
                }
            }

            return d;
        }
    }
}
