/*
 * Supplies a fixed query for accumulated-total tables: rows of TableName joined to cloudaccsync on
 * SyncDate, kept only for this terminal, for an entity type equal to the table name and for an
 * expiry no older than one hour, with the newest SyncDate first.
 * CloudSyncTableConfigManager.GenerateQuery replaces the <<WHERE>> and <<LIMIT>> markers, so a
 * subclass only names the table and the type. Relations, extra filters, single-entity and delete
 * lookups and stamp updates are all left empty, null or false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Utils;

namespace RalnoRa.CloudSync
{
    public abstract class AccumulatedTotalCloudTableConfigProviderBase<T> : ICloudTableConfigProvider
    {
        public abstract string TableName { get; }

        public string CustomQuery
        {
            get
            {
                return @"
                SELECT * FROM " + TableName + @"
                    INNER JOIN cloudaccsync AS sync
                        ON sync.SyncDate = " + TableName + @".SyncDate
                WHERE sync.ExclusiveTerminal = @p_terminal AND sync.ExpiryDate > date_sub(now(), interval 1 hour) AND sync.EntityType = '" + TableName + @"' <<WHERE>>
                ORDER BY sync." + OrderBy + @"
                <<LIMIT>>;";
            }
        }

        public abstract string TypeName { get; }

        public string[] WhereClauses
        {
            get { return new string[] { }; }
        }

        public string OrderBy
        {
            get { return "SyncDate DESC"; }
        }
        
        public string SyncCollumnName => "SyncStamp";

        public IDbDataParameter[] Parameters
        {
            get
            {
                IDbDataParameter[] parameters = new DbParameter[1];
                // The name must match @p_terminal in CustomQuery, and a new parameter array is
                // built on each access.
                parameters[0] = Db.CurrentDatabase.CreateParameter("@p_terminal", IniFile.Terminal);
                return parameters;
            }
        }

        public List<TableRelation> TableRelations
        {
            get { return new List<TableRelation>(); }
        }

        public Tuple<string, object>[] GetDeleteEntityKeyValues(object entity)
        {
            return null;
        }

        public Tuple<string, IDbDataParameter[]> GetSingleEntityParameters(object entity)
        {
            return null;
        }
        
        public string GetResetCloudSyncStampQuery()
        {
            return string.Empty;
        }

        /// <summary>
        /// Runs the status query from AccumulatedTotalProvider and returns the (Sync, NotSync)
        /// counts. A missing row or a NULL column counts as 0, so no row gives (0, 0).
        /// </summary>
        public Tuple<int, int> GetCloudSyncStatus(DbUniversal database)
        {
            var syncQuery = AccumulatedTotalProvider.GetSyncStatusQuery(this.TableName);

            var statusRow = database.GetDataRow(syncQuery);

            //Fill sync status
            return statusRow != null ?
                new System.Tuple<int, int>(statusRow.IsNull("Sync") ? 0 : System.Convert.ToInt32(statusRow["Sync"].ToString()),
                    statusRow.IsNull("NotSync") ? 0 : System.Convert.ToInt32(statusRow["NotSync"].ToString())) :
                    new System.Tuple<int, int>(0, 0);
        }

        public bool UpdateCloudSyncStamp(CloudSyncTable entity, List<object> values, DbUniversal databse)
        {
            return false;
        }
    }
}
