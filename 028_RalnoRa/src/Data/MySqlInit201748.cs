/*
 * Schema step tied to DbScriptRunFromVersion.Version201748 on a MySqlDA database. Its column
 * dictionary gains one DbInt column, DefaultSalesmanId on SalesZone, built with the arguments
 * false and "0". Both command hooks return empty strings.
 */
using System.Collections.Generic;

using RalnoRa.Utils;

namespace RalnoRa.Data
{
	public class MySqlInit201748 : DatabaseInitializerBase
	{
		public MySqlInit201748 (MySqlDA db) : base (db, DbScriptRunFromVersion.Version201748)
		{
		}

		#region implemented abstract members of DatabaseInitializerBase

		public override Dictionary<string, string> GetColumnCreationDictionary ()
		{
			this.AddDatabaseColumn(new DbInt("SalesZone", "DefaultSalesmanId", false, "0"));

			return this.ColumnCreationDictionary;
		}

		public override string GetExecuteCommands ()
		{
			return string.Empty;
		}

		public override string GetPostExecuteCommands ()
		{
			return string.Empty;
		}

		#endregion
	}
}
