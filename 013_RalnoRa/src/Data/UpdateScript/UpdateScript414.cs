/*
 * On MySQL only, adds a composite index on documentextrafieldreference over DocGuid then
 * BaseTypeName, which also serves lookups by DocGuid alone; errors are only logged.
 */
using System;
using RalnoRa.Utils;

namespace RalnoRa.Data.UpdateScript
{
	class UpdateScript414 : IUpdateScript
	{
		public int Version => 414;

		public void ExecuteMySQL(MySqlDA mySqlDA)
		{
			try
			{
				 mySqlDA.ExecuteCommand("ALTER TABLE `documentextrafieldreference` ADD INDEX `idx_docguid_basetypename` (`DocGuid` ASC, `BaseTypeName` ASC);");
			}
			catch (Exception ex)
			{
				Log.Write(ex);
			}
		}

		public void ExecuteSQLite(SqliteDA sqliteDA)
		{
			
		}
	}
}
