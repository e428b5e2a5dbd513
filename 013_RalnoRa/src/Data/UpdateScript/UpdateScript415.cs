/*
 * Queues resynchronisation of accumulated totals on MySQL. For each distinct close day in
 * documentsheaders and each of five accumulated entity types, it writes a cloudaccsync row flagged
 * NeedSync and NeedUpdate. One multi-statement command builds a temporary list of the types,
 * cross-joins it with the days and drops the list. Any error is logged and swallowed, and SQLite
 * is untouched.
 */
using RalnoRa.Utils;

namespace RalnoRa.Data.UpdateScript
{
	class UpdateScript415 : IUpdateScript
	{
		public int Version => 415;

		public void ExecuteMySQL(MySqlDA mySqlDA)
		{
			try
			{
				 // Example: documents closed on two distinct days give 2 × 5 = 10 candidate rows,
				 // since DISTINCT applies to the day and type pair. Where a candidate hits an
				 // existing unique key in cloudaccsync, ON DUPLICATE KEY UPDATE only rewrites
				 // SyncDate, so the existing row keeps its NeedSync, NeedUpdate, ExclusiveTerminal
				 // and ExpiryDate values.
				 mySqlDA.ExecuteCommand(@"CREATE TEMPORARY TABLE IF NOT EXISTS accumulatedTypes(
                                   EntityType VARCHAR(55)
                                   );
                                INSERT INTO accumulatedTypes VALUES 
                                        ('itemaccumulatedtotal'),
                                        ('itemgroupaccumulatedtotal'),
                                        ('terminalaccumulatedtotal'),
                                        ('salesmanaccumulatedtotal'),
                                        ('itemhourlyaccumulatedtotal');
                                INSERT INTO cloudaccsync
                                        (
                                            SyncDate,
                                            NeedSync,
                                            NeedUpdate,
                                            ExclusiveTerminal,
                                            ExpiryDate,
                                            EntityType
                                        )
                                        (
                                            SELECT
                                                DISTINCT(Date(d.CloseDate)) AS SyncDate,
                                                true AS NeedSync,
                                                true AS NeedUpdate,
                                                0 AS ExclusiveTerminal,
                                                null AS ExpiryDate,
                                                e.EntityType AS EntityType
                                            FROM documentsheaders AS d
                                            CROSS join accumulatedTypes AS e
                                        ) ON DUPLICATE KEY UPDATE
                                            SyncDate = Date(d.CLoseDate);
                                DROP TABLE IF EXISTS accumulatedTypes;");
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}

		public void ExecuteSQLite(SqliteDA sqliteDA)
		{
			
		}
	}
}
