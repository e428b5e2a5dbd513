/*
 * On MySQL only, drops foreign key menucomposition_ibfk_2 and then the ItemId index from
 * menucomposition, each only when the existence check finds it.
 */
using RalnoRa.Utils;

namespace RalnoRa.Data.UpdateScript
{
	class UpdateScript410 : IUpdateScript
	{
		public int Version => 410;

		public void ExecuteMySQL(MySqlDA mySqlDA)
		{
			try
			{
				// The foreign key goes first because MySQL refuses to drop an index a foreign key
				// still needs. A separate try block lets the index step run even if this one
				// fails.
				if (mySqlDA.ConstraintExists("menucomposition", "menucomposition_ibfk_2"))
				{
					var dropFK = @"ALTER TABLE `menucomposition` DROP FOREIGN KEY `menucomposition_ibfk_2`;";

					mySqlDA.ExecuteCommand(dropFK);
				}
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}

			try
			{
				if (mySqlDA.IndexExists("menucomposition", "ItemId"))
				{
					var dropIndex = @"ALTER TABLE `menucomposition` DROP INDEX `ItemId` ;";
					mySqlDA.ExecuteCommand(dropIndex);
				}
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}

		public void ExecuteSQLite(SqliteDA sqliteDA)
		{
			// NA
		}
	}
}
