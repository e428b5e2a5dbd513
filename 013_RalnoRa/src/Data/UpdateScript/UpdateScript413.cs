/*
 * Indexes seriesdiscounthistory by documentguid on both databases, logging errors rather than
 * throwing them.
 */
using RalnoRa.Utils;

namespace RalnoRa.Data.UpdateScript
{
	class UpdateScript413 : IUpdateScript
	{
		public int Version => 413;

		public void ExecuteMySQL(MySqlDA mySqlDA)
		{
			try
			{
				 mySqlDA.ExecuteCommand("ALTER TABLE `seriesdiscounthistory` ADD INDEX `idx_documentguid` (`documentguid` ASC);");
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
				 // IF NOT EXISTS makes a rerun on SQLite a no-op, whereas a repeat on MySQL raises
				 // a duplicate-name error that the catch logs.
				 sqliteDA.ExecuteCommand("CREATE INDEX IF NOT EXISTS idx_documentguid ON seriesdiscounthistory (documentguid);");
			}
			catch (System.Exception ex)
			{
				 Log.Write(ex);
			}
		}
	}
}
