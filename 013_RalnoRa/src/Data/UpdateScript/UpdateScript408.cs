/*
 * Indexes businessaccountledger by ApplicationSessionDate on MySQL and SQLite, logging any error
 * and returning normally instead of throwing.
 */
using RalnoRa.Utils;

namespace RalnoRa.Data.UpdateScript
{
	class UpdateScript408 : IUpdateScript
	{
		public int Version => 408;

		public void ExecuteMySQL(MySqlDA mySqlDA)
		{
			try
			{
				// MySQL has no IF NOT EXISTS here, so rerunning raises a duplicate-name error that
				// the catch logs.
				var sql = @"CREATE INDEX idx_applicationsessiondate ON businessaccountledger(ApplicationSessionDate);";

				mySqlDA.ExecuteCommand(sql);
			}
			catch (System.Exception ex)
			{
				 Log.Write(ex);
			}
		}

		public void ExecuteSQLite(SqliteDA sqliteDA)
		{
			try
			{
				var sql = @"CREATE INDEX IF NOT EXISTS idx_applicationsessiondate ON businessaccountledger(ApplicationSessionDate);";
				 sqliteDA.ExecuteCommand(sql);	
			}
			catch (System.Exception ex)
			{
				 Log.Write(ex);
			}
		}
	}
}
