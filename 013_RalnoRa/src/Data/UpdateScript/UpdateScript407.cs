/*
 * Renames the dashboard key TotalPerDay to TotalSalesPerDay inside every stored DashboardConfig on
 * MySQL; the SQLite step does nothing.
 */
namespace RalnoRa.Data.UpdateScript
{
	class UpdateScript407 : IUpdateScript
	{
		public int Version => 407;

		public void ExecuteMySQL(MySqlDA mySqlDA)
		{
			string sql = @"update dynamicDashboard set DashboardConfig = replace(DashboardConfig,'TotalPerDay','TotalSalesPerDay');";
			mySqlDA.ExecuteCommand(sql);
		}

		public void ExecuteSQLite(SqliteDA sqliteDA)
		{
			
		}

		
	}
}
