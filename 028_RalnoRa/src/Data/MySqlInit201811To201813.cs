/*
 * Defines three database initializers, one for each DbScriptRunFromVersion value from 201811 to
 * 201813, and each passes its MySqlDA and version to DatabaseInitializerBase. None adds work of
 * its own: both command methods return empty strings, and the column dictionary is the inherited
 * ColumnCreationDictionary, returned unchanged.
 */
using MySql.Data.MySqlClient;
using System;

namespace RalnoRa.Data
{
	public class MySqlInit201811 : DatabaseInitializerBase
	{
		public MySqlInit201811(MySqlDA db) : base(db, DbScriptRunFromVersion.Version201811)
		{
		}

		public override string GetExecuteCommands()
		{
			return string.Empty;
		}

		public override System.Collections.Generic.Dictionary<string, string> GetColumnCreationDictionary()
		{
			// Returns the base's dictionary as it is, with no entries added or removed for this
			// version; the two classes below do the same.
			return ColumnCreationDictionary;
		}

		public override string GetPostExecuteCommands()
		{
			return string.Empty;
		}
	}

	// Version 2018-12
	public class MySqlInit201812 : DatabaseInitializerBase
	{
		public MySqlInit201812(MySqlDA db) : base(db, DbScriptRunFromVersion.Version201812)
		{
		}

		public override string GetExecuteCommands()
		{
			return string.Empty;
		}

		public override System.Collections.Generic.Dictionary<string, string> GetColumnCreationDictionary()
		{
			return ColumnCreationDictionary;
		}

		public override string GetPostExecuteCommands()
		{
			return string.Empty;
		}
	}

	public class MySqlInit201813 : DatabaseInitializerBase
	{
		public MySqlInit201813(MySqlDA db) : base(db, DbScriptRunFromVersion.Version201813)
		{
		}

		public override string GetExecuteCommands()
		{
			return string.Empty;
		}

		public override System.Collections.Generic.Dictionary<string, string> GetColumnCreationDictionary()
		{
			return ColumnCreationDictionary;
		}

		public override string GetPostExecuteCommands()
		{
			return string.Empty;
		}
	}
}
