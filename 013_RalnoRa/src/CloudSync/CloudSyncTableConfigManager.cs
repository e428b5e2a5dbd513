/*
 * Turns one ICloudTableConfigProvider into SQL and then into CloudSyncTable objects, using a clone
 * of the current database taken at construction. GenerateQuery either fills the <<LIMIT>> and
 * <<WHERE>> markers of the provider's custom query, or builds a SELECT with join, WHERE, ORDER BY
 * and LIMIT followed by one extra SELECT per table relation in depth-first order. A single call
 * therefore returns a multi-result DataSet. The FromDataSet methods read result set 0 as the main
 * table and locate each relation's result set by that same depth-first position through
 * RelationIndexOf, nesting them as related data. Fill, FillByDate and FillSingleEntity differ only
 * in the filter and parameters they pass, and each reports failures through
 * CloudSyncService.NotifyError.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Data;

namespace RalnoRa.CloudSync
{
    /// <summary>
    /// This class owns a ICloudTableConfigProvider and implements all the methods necessary to build the Table models, rows and related data
    /// Instances of this class abstract the creation of the Cloud tables and their queries
    /// </summary>
    public class CloudSyncTableConfigManager
    {
        private readonly ICloudTableConfigProvider _provider;
        /// <summary>
        /// Stays null when no current database exists at construction. The fill methods then fail
        /// inside their try blocks and report through NotifyError.
        /// </summary>
        private readonly DbUniversal _currentDb;

        /// <summary>
        /// Constructor intializes the current db, and sets the ICloudTableConfigProvider that will be managed
        /// </summary>
        /// <param name="provider"></param>
        public CloudSyncTableConfigManager(ICloudTableConfigProvider provider)
        {
            _provider = provider;
            if (Db.CurrentDatabase != null)
            {
                _currentDb = Db.CurrentDatabase.Clone();
            }
        }

        /// <summary>
        /// Build the query of the model, executes it and transforms the result in a CloudSyncTable
        /// </summary>
        /// <returns>CloudSyncTable</returns>
        public CloudSyncTable Fill(int limit = 0)
        {
            CloudSyncTable cloudsyncData = null;

            try
            {
                // Selects rows whose provider stamp column differs from the stamp stored in
                // cloudsync for this entity type, or that have no stored stamp. A stamp of 7
                // against a CloudSyncStamp of 5 is selected; 7 against 7 is not.
                string sJoin = " left join cloudsync on cloudsync.EntityType = '" + _provider.TableName + "'";
                string sClause = @" (" + _provider.SyncCollumnName + @" != ifnull(CloudSyncStamp, 0)
                        OR CloudSyncStamp IS NULL)";

                // Provider parameters are passed when present. With a custom query the clause and
                // join above are ignored and only the limit is applied.
                var dataSet = _provider.Parameters != null ? _currentDb.GetDataSet(GenerateQuery(limit, _provider.OrderBy, sClause, sJoin), _provider.Parameters) : _currentDb.GetDataSet(GenerateQuery(limit, _provider.OrderBy, sClause, sJoin));
                cloudsyncData = FromDataSet(dataSet);
                dataSet.Dispose();
            }
            catch (Exception ex)
            {
                CloudSyncService.Instance.NotifyError("Fill: " + ex.Message, ex, CloudSyncServiceCategory.TableConfiguration);
            }
            return cloudsyncData;
        }

        /// <summary>
        /// Build the query of the model using a filter date (TractionDate, RequestDate, WorkingDate), executes it and transforms the result in a CloudSyncTable
        /// </summary>
        /// <returns>CloudSyncTable</returns>
        public List<CloudSyncTable> FillByDate(int maxTableSize, DateTime date)
        {
            List<CloudSyncTable> cloudsyncData = new List<CloudSyncTable>();

            try
            {
                // The provider's parameters are copied and @p_syncDate is added as the date
                // without its time. A null Parameters array counts as empty.
                var parameters = new List<IDbDataParameter>(_provider.Parameters ?? new IDbDataParameter[0]) { _currentDb.CreateParameter("@p_syncDate", date.Date) };
                // No stamp clause and no limit here: every row of that day is read and then split
                // into tables of at most maxTableSize rows.
                var dataSet = _currentDb.GetDataSet(GenerateQuery(orderBy: _provider.OrderBy, filterByDate: date), parameters.ToArray());
                cloudsyncData = FromDataSet(maxTableSize, dataSet);
                dataSet.Dispose();
            }
            catch (Exception ex)
            {
                CloudSyncService.Instance.NotifyError("Fill: " + ex.Message, ex, CloudSyncServiceCategory.TableConfiguration);
            }
            return cloudsyncData;
        }

        /// <summary>
        /// Build the query of the model by receiving the object, executes it and transforms the result in a CloudSyncTable
        /// </summary>
        /// <returns></returns>
        internal CloudSyncTable FillSingleEntity(object entity)
        {
            CloudSyncTable cloudsyncData = null;

            try
            {
                // The provider returns the WHERE clause and its parameters. A null tuple, which
                // the accumulated-totals base returns, ends in the catch and gives null.
                var singleEntityParameters = _provider.GetSingleEntityParameters(entity);
                string sClause = singleEntityParameters.Item1;

                var dataSet = singleEntityParameters.Item2 != null ? _currentDb.GetDataSet(GenerateQuery(0, _provider.OrderBy, sClause, ""), singleEntityParameters.Item2) : _currentDb.GetDataSet(GenerateQuery(0, _provider.OrderBy, sClause, ""));
                cloudsyncData = FromDataSet(dataSet);
            }
            catch (Exception ex)
            {
                CloudSyncService.Instance.NotifyError("FillSingleEntity: " + ex.Message, ex, CloudSyncServiceCategory.TableConfiguration);
            }
            return cloudsyncData;
        }

        /// <summary>
        /// Tranforms a dataset into a CloudSyncTable for backward compatibility
        /// First table is the main model
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public CloudSyncTable FromDataSet(DataSet data)
        {
            // Result set 0 becomes the main table with its columns and all its rows. Each
            // top-level relation is then attached together with its own nested relations.
            CloudSyncTable cloudsyncData = new CloudSyncTable(_provider.TypeName);
            cloudsyncData.FillColumns(data.Tables[0].Columns);

            foreach (DataRow dataRow in data.Tables[0].Rows)
            {
                cloudsyncData.AddRow(dataRow);
            }

            if (_provider.TableRelations != null)
            {
                foreach (var tableRelation in _provider.TableRelations)
                {
                    cloudsyncData.AddRelatedData(FromRelatedTable(data, tableRelation));
                }
            }

            return cloudsyncData;
        }

        /// <summary>
        /// Tranforms a dataset into a List of CloudSyncTable, partition depends of maxTableSize
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public List<CloudSyncTable> FromDataSet(int limit, DataSet data)
        {
            List<CloudSyncTable> tableList = new List<CloudSyncTable>();
            CloudSyncTable cloudsyncData = new CloudSyncTable(_provider.TypeName);

            int counter = 0;

            cloudsyncData.FillColumns(data.Tables[0].Columns);

            foreach (DataRow dataRow in data.Tables[0].Rows)
            {
                // Splits rows into chunks of limit rows. With limit 2 and 5 rows, the counter lets
                // rows 1 and 2 in; row 3 closes the first table and starts a new one with the
                // counter at 1. This gives tables of 2, 2 and 1 rows.
                if (counter++ < limit)
                {
                    cloudsyncData.AddRow(dataRow);
                }
                else
                {
                    tableList.Add(cloudsyncData);
                    cloudsyncData = new CloudSyncTable(_provider.TypeName);
                    cloudsyncData.FillColumns(data.Tables[0].Columns);
                    cloudsyncData.AddRow(dataRow);
                    counter = 1;
                }
            }

            // The last chunk is added only if it holds rows, so an empty result set yields an
            // empty list.
            if (cloudsyncData.Values.Count > 0)
            {
                tableList.Add(cloudsyncData);
            }


            if (_provider.TableRelations != null)
            {
                foreach (var tableRelation in _provider.TableRelations)
                {
                    // Each chunk receives the full related result sets, not only the rows that
                    // belong to its own main rows.
                    foreach (var table in tableList)
                    {
                        table.AddRelatedData(FromRelatedTable(data, tableRelation));
                    }
                }
            }

            return tableList;
        }

        /// <summary>
        /// Add a related table using recursion
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        internal List<CloudSyncTable> FromRelatedTable(DataSet data, TableRelation tableRelation)
        {
            List<CloudSyncTable> tableRelationList = new List<CloudSyncTable>();
            // Always returns a one-element list. The result set is picked by the relation's
            // depth-first position, and nested relations are read recursively in the same way.
            var dataTable = data.Tables[RelationIndexOf(tableRelation)];

            CloudSyncTable cloudsyncData = new CloudSyncTable(tableRelation.TypeName);
            cloudsyncData.FillColumns(dataTable.Columns);

            foreach (DataRow dataRow in dataTable.Rows)
            {
                cloudsyncData.AddRow(dataRow);
            }

            if (tableRelation.InnerTableRelation != null)
            {
                foreach (var subRelation in tableRelation.InnerTableRelation)
                {
                    cloudsyncData.AddRelatedData(FromRelatedTable(data, subRelation));
                }
            }

            tableRelationList.Add(cloudsyncData);

            return tableRelationList;
        }


        /// <summary>
        /// Search for the desired TableRelation in the ICloudConfigProvider
        /// </summary>
        /// <param name="tableRelation"></param>
        /// <returns></returns>
        public int RelationIndexOf(TableRelation tableRelation)
        {
            int count;
            // Result sets follow GenerateQuery's order: the main table at 0, then each relation
            // before its inner relations. For relations A (with inner A1) and B, A is 1, A1 is 2
            // and B is 3. A relation is identified by its origin and destination table pair, and 0
            // is returned when no pair matches.
            if (RelationIndexOfRecursion(tableRelation, _provider.TableRelations, out count))
            {
                return count;
            }
            return 0;
        }

        /// <summary>
        /// Search for the desired TableRelation in the ICloudConfigProvider
        /// </summary>
        /// <param name="toFind"></param>
        /// <param name="currentNode"></param>
        /// <param name="counter"></param>
        /// <returns></returns>
        private bool RelationIndexOfRecursion(TableRelation toFind, List<TableRelation> currentNode, out int counter)
        {
            // The counter starts at 1 for the first relation of this level. It grows by the size
            // of every subtree passed over, each relation included, so on a match it holds the
            // offset from the level's parent.
            counter = 1;

            if (currentNode != null)
            {
                foreach (var relation in currentNode)
                {
                    if (toFind.DestinationTable.Equals(relation.DestinationTable) && toFind.OriginTable.Equals(relation.OriginTable))
                    {
                        return true;
                    }

                    int innercounter;

                    if (RelationIndexOfRecursion(toFind, relation.InnerTableRelation, out innercounter))
                    {
                        counter += innercounter;
                        return true;
                    }
                    counter += innercounter;
                }
            }

            return false;
        }


        /// <summary>
        /// Main method for generating a query, it takes the base query from ICloudTableConfigProvider and applies postfixes for custom clauses, joins, etc
        /// </summary>
        /// <param name="orderBy"></param>
        /// <param name="mainSQLclause"></param>
        /// <param name="mainJoinClause"></param>
        /// <returns></returns>
        internal string GenerateQuery(int limit = 0, string orderBy = "", string mainSQLclause = "", string mainJoinClause = "", DateTime? filterByDate = null)
        {
            string completeQuery = string.Empty;

            if (_provider.CustomQuery != null)
            {
                // A custom query gets a LIMIT only for a positive limit, and a literal date filter
                // on TableName.SyncDate. mainSQLclause, mainJoinClause and orderBy are not used on
                // this path, and no relation queries are added.
                var sLimit = limit > 0 ? $" LIMIT {limit}" : string.Empty;
                completeQuery = _provider.CustomQuery;
                completeQuery = completeQuery.Replace("<<LIMIT>>", sLimit);

                var filterByDateString = !filterByDate.HasValue ? string.Empty : string.Format(" AND DATE({0}.SyncDate) = DATE('{1:yyyy-MM-dd}')", _provider.TableName, filterByDate.Value);
                completeQuery = completeQuery.Replace("<<WHERE>>", filterByDateString);
            }
            else
            {
                // The date filter (FillByDate) takes its date from the @p_syncDate parameter.
                if (filterByDate.HasValue)
                {
                    mainSQLclause += (mainSQLclause != string.Empty ? " AND " : string.Empty) + "DATE(" + _provider.TableName + ".SyncDate) = DATE(@p_syncDate)";
                }

                // Only the main table's columns are selected, so a join added here filters rows
                // without adding columns to result set 0.
                string sMainQuery = @"SELECT " + _provider.TableName + ".* FROM " + _provider.TableName;

                if (mainJoinClause != string.Empty)
                {
                    sMainQuery += mainJoinClause;
                }

                if (mainSQLclause != string.Empty)
                {
                    sMainQuery += @" WHERE " + mainSQLclause;

                    // Provider WhereClauses are ANDed after the main clause, or they form the
                    // whole WHERE when there is no main clause.
                    if (_provider.WhereClauses != null && _provider.WhereClauses.Length > 0)
                    {
                        for (int i = 0; i < _provider.WhereClauses.Length; i++)
                        {
                            sMainQuery += @" AND " + _provider.WhereClauses[i];
                        }
                    }
                }
                else if (_provider.WhereClauses != null && _provider.WhereClauses.Length > 0)
                {
                    var whereClauses = string.Join(" AND ", _provider.WhereClauses);
                    sMainQuery += @" WHERE " + whereClauses;
                }

                if (orderBy != string.Empty)
                {
                    sMainQuery += @" ORDER BY " + orderBy;
                }

                if (limit != 0)
                {
                    sMainQuery += $" LIMIT {limit}";
                }

                completeQuery += sMainQuery + ";";

                foreach (var relation in _provider.TableRelations)
                {
                    // Each related query uses the filtered, ordered and limited main query as a
                    // derived table aliased with the table name. The related rows are therefore
                    // only those of the selected main rows.
                    var relatedQuery = GenerateQueryRelated(relation, "(" + sMainQuery + ") AS " + _provider.TableName);
                    completeQuery += relatedQuery;
                }
            }

            return completeQuery;
        }


        /// <summary>
        /// Generates the inner query for the related tables
        /// </summary>
        /// <param name="relation"></param>
        /// <param name="parentQuery"></param>
        /// <returns></returns>
        private string GenerateQueryRelated(TableRelation relation, string parentQuery)
        {
            string completeQuery = string.Empty;
            string joinClause = string.Empty;
            string orderBy = string.Empty;
            string relatedQuery;

            // OriginColumns and DestinationColumns are paired by index. Origin (Id, Shop) with
            // destination (DocId, ShopId) gives Dest.DocId = Orig.Id AND Dest.ShopId = Orig.Shop.
            for (int i = 0; i < relation.OriginColumns.Count; i++)
            {
                if (joinClause != string.Empty)
                {
                    joinClause += " AND ";
                }
                joinClause += relation.DestinationTable + "." + relation.DestinationColumns[i] + " = " + relation.OriginTable + "." + relation.OriginColumns[i];
            }

            relatedQuery = @" " + parentQuery + @"
                                INNER JOIN " + relation.DestinationTable + @" ON " + joinClause + @" ";

            // GROUP BY uses destination-table columns only: GroupBy (Code) gives GROUP BY
            // Dest.Code.
            if (relation.GroupBy != null && relation.GroupBy.Count > 0)
            {
                string groupByString = string.Empty;

                for (int i = 0; i < relation.GroupBy.Count; i++)
                {
                    if (groupByString != string.Empty)
                    {
                        groupByString += ", ";
                    }
                    groupByString += relation.DestinationTable + "." + relation.GroupBy[i];
                }
                relatedQuery += " GROUP BY " + groupByString;
            }

            completeQuery += @"SELECT " + relation.DestinationTable + ".* FROM " + relatedQuery + ";";

            if (relation.InnerTableRelation != null)
            {
                foreach (var subRelation in relation.InnerTableRelation)
                {
                    // Sub-relations reuse the whole parent FROM clause, join included, in
                    // parentheses, so their join conditions can reach columns of this relation's
                    // destination table.
                    var relatedSubQuery = GenerateQueryRelated(subRelation, "(" + relatedQuery + ")");
                    completeQuery += relatedSubQuery;
                }
            }

            return completeQuery;
        }

        /// <summary>
        /// Build the CloudSyncTable by receiving the object to delete
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        internal CloudSyncTable FillDeleteEntity(object entity)
        {
            // The table is flagged as a delete and filled with the key column and value pairs from
            // the provider. If that fails, the error is reported and the flagged table is still
            // returned with whatever keys were added.
            CloudSyncTable cloudsyncData = new CloudSyncTable(_provider.TypeName);
            cloudsyncData.Delete = true;

            try
            {
                var keyDictionary = _provider.GetDeleteEntityKeyValues(entity);

                for (int i = 0; i < keyDictionary.Length; i++)
                {
                    cloudsyncData.AddValue(keyDictionary[i].Item1, keyDictionary[i].Item2, false, false);
                }
            }
            catch (Exception ex)
            {
                CloudSyncService.Instance.NotifyError("FillDeleteEntity: " + ex.Message, ex, CloudSyncServiceCategory.TableConfiguration);
            }

            return cloudsyncData;
        }
    }
}
