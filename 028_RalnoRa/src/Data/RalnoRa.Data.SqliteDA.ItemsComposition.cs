/*
 * Adds one ItemsComposition row from an ItemCompositionBE, binding its two keys, description,
 * quantity and SyncStamp as named parameters and returning the ExecuteCommand result; a failure is
 * logged and then thrown again.
 */
using System;
using System.Data;

using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
	public partial class SqliteDA
	{		
		public int ItemCompositionInsert(ItemCompositionBE itemComposition)
		{
			Mono.Data.Sqlite.SqliteParameter[] parameters = new Mono.Data.Sqlite.SqliteParameter[5];
			string cmd = "Insert into ItemsComposition("
				+ "   ItemKeyId, "
				+ "	CompositionKeyId, "
				+ "	Description, "
				+ "	Quantity, "
				+ "	SyncStamp)"
				+ "values("
				+ "   @p_itemKeyId, "
				+ "	@p_compositionKeyId, "
				+ "	@p_description, "
				+ "	@p_quantity, "
				+ "	@p_syncStamp);";

			int retValue;
			try
			{				
				// The five array entries line up with the five placeholders in the INSERT text, so
				// adding a column means changing the array size, both SQL lists and the parameter
				// setup together.
				parameters[0] = new Mono.Data.Sqlite.SqliteParameter("@p_itemKeyId", DbType.String);
				parameters[0].Value = itemComposition.ItemKeyId;
				parameters[0].Size = 25;
				parameters[1] = new Mono.Data.Sqlite.SqliteParameter("@p_compositionKeyId", DbType.String);
				parameters[1].Value = itemComposition.CompositionKeyId;
				parameters[1].Size = 25;
				parameters[2] = new Mono.Data.Sqlite.SqliteParameter("@p_description", DbType.String);
				parameters[2].Value = itemComposition.Description;
				parameters[2].Size = 255;
				parameters[3] = new Mono.Data.Sqlite.SqliteParameter("@p_quantity", DbType.Decimal);
				parameters[3].Value = itemComposition.Quantity;
				parameters[4] = new Mono.Data.Sqlite.SqliteParameter("@p_syncStamp", DbType.DateTime);
				// Unlike the extra-fields writes, the stamp comes from the entity, so the caller
				// decides which time is recorded.
				parameters[4].Value = itemComposition.SyncStamp;
				retValue = this.ExecuteCommand(cmd, parameters);
			}
			catch(Exception error)
			{
				Log.Write(error);
				throw error;
			} 
			return retValue;			
		}
	}
}
