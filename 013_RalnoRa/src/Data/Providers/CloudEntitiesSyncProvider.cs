using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.CloudSync;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// Marks stored rows to be sent to the cloud again: a row is sent while its CloudSyncStamp
    /// differs from its SyncStamp, so clearing the CloudSyncStamp queues it.
    /// </summary>
    public class CloudEntitiesSyncProvider
    {
        private readonly DbUniversal _currentDb;

        public CloudEntitiesSyncProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>The documents (headers and lines) dated between the two days, both included.</summary>
        public void MarkDocumentsForSyncBetweenDates(DateTime startDate, DateTime endDate)
        {
            var parameters = new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_startDate", startDate.Date),
                _currentDb.CreateParameter("@p_endDate", endDate.Date.AddDays(1))
            };
            _currentDb.ExecuteCommand(
                @"UPDATE DocumentsHeaders SET CloudSyncStamp = NULL WHERE OsDate >= @p_startDate AND OsDate < @p_endDate;
                  UPDATE DocumentsBodys AS DB INNER JOIN DocumentsHeaders AS DH ON DH.Guid = DB.DocumentGuid
                     SET DB.CloudSyncStamp = NULL WHERE DH.OsDate >= @p_startDate AND DH.OsDate < @p_endDate;",
                parameters);
        }

        /// <summary>
        /// The rows of the given tables, through each table's own reset query (the dates bound as
        /// @p_startDate and @p_endDate when the query uses them).
        /// </summary>
        public void MarkEntitiesForSyncBetweenDates(DateTime startDate, DateTime endDate, List<ICloudTableConfigProvider> providers)
        {
            foreach (var provider in providers)
            {
                string query = provider?.GetResetCloudSyncStampQuery();
                if (string.IsNullOrWhiteSpace(query))
                    continue;

                _currentDb.ExecuteCommand(query, new IDbDataParameter[]
                {
                    _currentDb.CreateParameter("@p_startDate", startDate.Date),
                    _currentDb.CreateParameter("@p_endDate", endDate.Date.AddDays(1))
                });
            }
        }
    }
}
