/*
 * Describes how a table is read for cloud sync: name, ordering, where clauses or a custom query,
 * parameters, sync column and relations. It also builds a single entity's query and parameters,
 * key-value pairs for a delete, and a stamp-reset query. Finally, it reads status and updates sync
 * stamps against a database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.CloudSync
{
	public interface ICloudTableConfigProvider
	{
		string TypeName { get; }
		string TableName { get; }
		string OrderBy { get; }

		string[] WhereClauses { get; }
		string CustomQuery { get; }
		string SyncCollumnName { get; }

		IDbDataParameter[] Parameters { get; }

		List<TableRelation> TableRelations { get; }

		Tuple<string, IDbDataParameter[]> GetSingleEntityParameters(object entity);

		Tuple<string, object>[] GetDeleteEntityKeyValues(object entity);

		string GetResetCloudSyncStampQuery();

		Tuple<int, int> GetCloudSyncStatus(DbUniversal database);
		bool UpdateCloudSyncStamp(CloudSyncTable entity, List<object> values, DbUniversal database);
	}
}
