/*
 * Removes NFV, NC and ND document counters that share a series with an NFE counter above 1, and
 * only when ClientCountryCode is 55. It first reads every matching counter Id, then deletes each
 * one through DocumentCounterProvider inside one transaction. Any failure rolls back the open
 * transaction and is rethrown.
 */
using System;
using System.Data;
using System.Collections.Generic;
using RalnoRa.Utils;

namespace RalnoRa.Data.UpdateScript
{
    internal class UpdateScript434 : IUpdateScript
    {
        public int Version => 434;

        public void ExecuteMySQL(MySqlDA mySqlDA)
        {
            Execute(mySqlDA);
        }

        public void ExecuteSQLite(SqliteDA sqliteDA)
        {
            Execute(sqliteDA);
        }

        private void Execute(ISqlDA context)
        {
            if (SolroMex.ClientCountryCode != 55) 
                return;
            
            // A counter qualifies when its document type has KeyId NFV or InvoiceType NC or ND,
            // and some NFE counter on the same SerieId has a Counter above 1. NFE counters at 1 or
            // below on that series keep them from qualifying.
            const string sql = @"
    SELECT x.Id FROM xconfigdocumentscounters AS x
    INNER JOIN xconfigdocumentstypes AS x2 ON x.DocumentId = x2.Id
    WHERE (x2.KeyId = 'NFV' OR x2.InvoiceType IN ('NC', 'ND'))
    AND EXISTS (
	    SELECT 1 FROM xconfigdocumentscounters sx
	    INNER JOIN xconfigdocumentstypes sx2 ON sx.DocumentId = sx2.Id
	    WHERE sx2.KeyId = 'NFE' 
            AND sx.SerieId = x.SerieId
            AND sx.Counter > 1
    );";

            var documentsCounterId = new List<int>();
            try
            {
                using (var reader = context.GetDataReader(sql))
                {
                    // All Ids are read before any delete starts, so the deletes work from a fixed
                    // list.
                    while (reader.Read())
                    {
                        documentsCounterId.Add(reader.GetInt32(0));
                    }
                    context.StartTransaction();
                    var provider = new DocumentCounterProvider(new DbUniversal(context));
                    foreach (int docCounterId in documentsCounterId)
                    {
                        // Each counter is loaded by its Id, and the loaded object is what gets
                        // passed to Delete.
                        provider.Delete(provider.Get(docCounterId));
                    }

                    context.CommitTransaction();
                }

            }
            catch
            {
                if (context.HasActiveTransactions())
                {
                    context.RollbackTransaction();
                }

                throw;
            }
        }
    }
}
