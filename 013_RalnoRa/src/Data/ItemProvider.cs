/*
 * Reads item records from the items table and builds ItemBE objects from them. Every query here
 * goes through the shared _currentDb. The list methods build their SQL with GetSelectQuery and
 * load the item categories once. They then hand each returned row to GetFromDataRow, together with
 * those categories and whether the Documents license module is active. On a failure they log the
 * exception, then return an empty list or null depending on the method.
 */
using System;
using System.Collections.Generic;

using MySqlConnector;

using Npgsql;

using System.Data;
using System.Linq;
using System.Linq.Expressions;

using Dapper;

using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class ItemProvider : IEntityProvider<ItemBE>, IEntityProvider<ItemBE, string>
    {
        /// <summary>
        /// Database handle for every query here; GetAllForGroupId also passes it to
        /// ItemCategoriesProvider.
        /// </summary>
        private readonly DbUniversal _currentDb;

        public Tuple<int, int> GetCloudSyncStatus()
        {
            // Counts matching and non-matching sync stamps, skipping ItemType 8 but keeping a null
            // ItemType. A null CloudSyncStamp falls only into NotSync. With no rows the sums are
            // NULL, which is why both columns are checked with IsNull.
            var sqlCmd = @"select
                sum(case when SyncStamp = CloudSyncStamp THEN 1 ELSE 0 END) AS Sync,
                sum(case when SyncStamp != CloudSyncStamp or cloudsyncstamp is null THEN 1 ELSE 0 END) as NotSync
            from items
            where ifnull(items.ItemType, 0) != 8;";
            var countRow = _currentDb.GetDataRow(sqlCmd);
            // Example: three items, two with equal stamps and one with a null cloud stamp, gives
            // (2, 1); a missing row gives (0, 0).
            return countRow != null
                ? new Tuple<int, int>(
                    countRow.IsNull("Sync") ? 0 : Convert.ToInt32(countRow["Sync"].ToString()), 
                    countRow.IsNull("NotSync") ? 0 : Convert.ToInt32(countRow["NotSync"].ToString()))
                : new Tuple<int, int>(0, 0);
        }
        public List<ItemBE> GetAll()
        {
            // The reader path is chosen only for MySql; it takes no loadExtendableFields argument,
            // so extendable fields are never loaded there.
            if (IniFile.DbType == DatabaseType.MySql)
            {
                return GetAllWithDataReader();
            }

            return GetAllWithDataTable();
        }

        public List<ItemBE> GetAll(bool useDataTable, bool loadExtendableFields = false)
        {
            // Here the caller's flag alone picks the path, whatever the database type.
            if (useDataTable)
            {
                return GetAllWithDataTable(loadExtendableFields);
            }

            return GetAllWithDataReader();
        }

        public void Fill(ItemBE Entity)
        {
            // Callers must not use Fill; it always throws.
            throw new NotSupportedException();
        }

        public List<ItemBE> GetAllForGroupId(int groupId)
        {
            try
            {
                var sqlCmd = GetSelectQuery("where groupid = @p_groupId", "order by items.id;");
                var parList = new[] { _currentDb.CreateParameter("@p_groupId", groupId) };
                var result = new List<ItemBE>();

                // Categories are read once before the loop, so every row is built from the same
                // dictionary.
                var ip = new ItemCategoriesProvider(_currentDb);
                var categoriesDict = ip.GetItemCategories();

                using (var dataTable = _currentDb.GetDataTable(sqlCmd, parList))
                {
                    for (var i = 0; i < dataTable.Rows.Count; i++)
                    {
                        var item = GetFromDataRow(dataTable.Rows[i], categoriesDict, SolroMex.IsModuleActive(License.LicenseModules.Documents), false, false);
                        result.Add(item);
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                // Unlike GetAllWithDataTable, failure here yields an empty list rather than null.
                Log.Write(ex);
                return new List<ItemBE>();
            }
        }

        /// <summary>
        /// The items the generic scales are sent: all items (null), or those of the given item
        /// groups; null on a read error.
        /// </summary>
        public List<ItemBE> GetAllForGenericScales(List<int> itemGroupsIds)
        {
            if (itemGroupsIds == null)
            {
                // This path also returns null on a read error.
                return GetAllWithDataTable();
            }

            try
            {
                var result = new List<ItemBE>();
                // An empty group list returns an empty list without running a query.
                if (itemGroupsIds.Count == 0)
                {
                    return result;
                }

                // One parameter per group id, named by position: ids [5, 7] give "where groupid in
                // (@p_groupId0, @p_groupId1)".
                var parList = itemGroupsIds.Select((groupId, i) => _currentDb.CreateParameter("@p_groupId" + i, groupId)).ToArray();
                var sqlCmd = GetSelectQuery("where groupid in (" + string.Join(", ", parList.Select(x => x.ParameterName)) + ")", "order by items.id;");
                var categoriesDict = new ItemCategoriesProvider(_currentDb).GetItemCategories();
                using (var dataTable = _currentDb.GetDataTable(sqlCmd, parList))
                {
                    for (var i = 0; i < dataTable.Rows.Count; i++)
                    {
                        result.Add(GetFromDataRow(dataTable.Rows[i], categoriesDict, SolroMex.IsModuleActive(License.LicenseModules.Documents), false, false));
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        private List<ItemBE> GetAllWithDataTable(bool loadExtendableFields = false)
        {
            try
            {
                // A null filter selects every item, ordered by id.
                var sqlCmd = GetSelectQuery(null, "order by items.id;");

                var result = new List<ItemBE>();
                var categoriesDict = new ItemCategoriesProvider(_currentDb).GetItemCategories();
                using (var dataTable = _currentDb.GetDataTable(sqlCmd))
                {
                    for (var i = 0; i < dataTable.Rows.Count; i++)
                    {
                        // The Documents module check is repeated for each row;
                        // loadExtendableFields is passed straight through.
                        var item = GetFromDataRow(dataTable.Rows[i], categoriesDict,
                            SolroMex.IsModuleActive(License.LicenseModules.Documents), false, loadExtendableFields);
                        result.Add(item);
                    }
                }

                return result;
                
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Callers must handle null, which marks a failed read as distinct from an empty
                // table.
                return null;
            }
        }
    }
}
