/*
 * On MySQL only, indexes documentsbodys by ParentGuid, logging errors such as an existing index
 * instead of throwing; SQLite is unchanged.
 */
using System;
using RalnoRa.Utils;

namespace RalnoRa.Data.UpdateScript
{
	class UpdateScript412 : IUpdateScript
	{
		public int Version => 412;

		public void ExecuteMySQL(MySqlDA mySqlDA)
		{
			try
			{
				 mySqlDA.ExecuteCommand("ALTER TABLE `documentsbodys` ADD INDEX `idx_parentguid` (`ParentGuid` ASC);");	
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
