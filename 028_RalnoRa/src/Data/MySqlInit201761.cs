/*
 * Schema step tied to DbScriptRunFromVersion.Version201761 that registers one boolean column,
 * AskPrice on ItemAttributeMapping, through AddDatabaseColumn and returns the resulting
 * dictionary, while both command hooks return empty strings.
 */
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
	//NOVAS COLUNAS
	public class MySqlInit201761 : DatabaseInitializerBase
	{
		public MySqlInit201761(MySqlDA db)
			: base(db, DbScriptRunFromVersion.Version201761)
		{
		}

		public override Dictionary<string, string> GetColumnCreationDictionary()
		{
			AddDatabaseColumn(new DbBool("ItemAttributeMapping", "AskPrice", true, ""));
			return ColumnCreationDictionary;
		}

		public override string GetExecuteCommands()
		{
			return string.Empty;
		}

		public override string GetPostExecuteCommands()
		{
			return string.Empty;
		}
	}
}
