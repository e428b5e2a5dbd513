/*
 * Indexes cashieraccountsessiondeclarations by CashierAccountSessionGuid and deletes
 * checking-account customers whose customerkeyid is '0', using the same two statements on MySQL
 * and SQLite; errors are logged, not thrown.
 */
using RalnoRa.Utils;

namespace RalnoRa.Data.UpdateScript
{
	class UpdateScript409 : IUpdateScript
	{
		public int Version => 409;

		public void ExecuteMySQL(MySqlDA mySqlDA)
		{
			try
			{
				var createIndex = @"CREATE INDEX idx_decla ON cashieraccountsessiondeclarations(CashierAccountSessionGuid);";
				var delete = @"delete from checkingaccountcustomers where customerkeyid = '0';";
				// Both statements share one try, so if the index creation throws, for example on
				// an existing index, the delete is skipped on that run.
				mySqlDA.ExecuteCommand(createIndex);
				mySqlDA.ExecuteCommand(delete);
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
				var createIndex = @"CREATE INDEX idx_decla ON cashieraccountsessiondeclarations(CashierAccountSessionGuid);";
				var delete = @"delete from checkingaccountcustomers where customerkeyid = '0';";

				sqliteDA.ExecuteCommand(createIndex);
				sqliteDA.ExecuteCommand(delete);
			}
			catch (System.Exception ex)
			{
				Log.Write(ex);
			}
		}
	}
}
