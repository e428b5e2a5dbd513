/*
 * Reads and writes ItemsExtraFields rows, each holding an ItemKeyId, ten name/value string pairs
 * and a SyncStamp, by mapping ItemsExtraFieldsBE objects to SQL through the class's
 * ExecuteCommand, GetDataRow and GetDataTable helpers. Insert, update and delete bind every value
 * as a named parameter, while the key-list overload builds its query text by joining in each
 * escaped key. The single-row and list reads turn rows into entities and skip NULL columns; the
 * two GetAllItemsExtraFields overloads hand back DataTables instead. Every method except the
 * key-list overload logs an error and rethrows it; that overload logs and returns null.
 */
using System;
using System.Collections.Generic;
using System.Data;

using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
	public partial class SqliteDA
	{
		/// <summary>
		/// Adds one row with the entity's key and all ten pairs, and returns whatever
		/// ExecuteCommand returns. The array holds 22 entries: the key, twenty pair values in
		/// name/value order, and the stamp, matching the placeholders in the INSERT text; adding a
		/// pair means growing the array, the column list and the VALUES list together.
		/// </summary>
		public int ItemsExtraFieldsInsert(ItemsExtraFieldsBE itemsExtraField)
		{
			Mono.Data.Sqlite.SqliteParameter[] parameters = new Mono.Data.Sqlite.SqliteParameter[22];
			string cmd = "INSERT INTO ItemsExtraFields"
				+ "(	ItemKeyId, "
				+ "	PropertyName1,  PropertyValue1, "
				+ "	PropertyName2,  PropertyValue2, "
				+ "	PropertyName3,  PropertyValue3, "
				+ "	PropertyName4,  PropertyValue4, "
				+ "	PropertyName5,  PropertyValue5, "
				+ "	PropertyName6,  PropertyValue6, "
				+ "	PropertyName7,  PropertyValue7, "
				+ "	PropertyName8,  PropertyValue8, "
				+ "	PropertyName9,  PropertyValue9, "
				+ "	PropertyName10, PropertyValue10, "
				+ "	SyncStamp )"
				+ "VALUES ("
				+ "	@p_itemKeyId, "
				+ "	@p_propertyName1, @p_propertyValue1, "
				+ "	@p_propertyName2, @p_propertyValue2, "
				+ "	@p_propertyName3, @p_propertyValue3, "
				+ "	@p_propertyName4, @p_propertyValue4, "
				+ "	@p_propertyName5, @p_propertyValue5, "
				+ "	@p_propertyName6, @p_propertyValue6, "
				+ "	@p_propertyName7, @p_propertyValue7, "
				+ "	@p_propertyName8, @p_propertyValue8, "
				+ "	@p_propertyName9, @p_propertyValue9, "
				+ "	@p_propertyName10,@p_propertyValue10, "
				+ "    @p_syncStamp );";

			int retValue;
			try
			{
				// Every string parameter in this file declares a Size of 255, the key included,
				// where the composition insert declares 25 for its keys.
				parameters[0] = new Mono.Data.Sqlite.SqliteParameter("@p_itemKeyId", DbType.String);
				parameters[0].Value = itemsExtraField.ItemKeyId;
				parameters[0].Size = 255;
				parameters[1] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyName1", DbType.String);
				parameters[1].Value = itemsExtraField.PropertyName1;
				parameters[1].Size = 255;
				parameters[2] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyValue1", DbType.String);
				parameters[2].Value = itemsExtraField.PropertyValue1;
				parameters[2].Size = 255;
				parameters[3] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyName2", DbType.String);
				parameters[3].Value = itemsExtraField.PropertyName2;
				parameters[3].Size = 255;
				parameters[4] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyValue2", DbType.String);
				parameters[4].Value = itemsExtraField.PropertyValue2;
				parameters[4].Size = 255;
				parameters[5] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyName3", DbType.String);
				parameters[5].Value = itemsExtraField.PropertyName3;
				parameters[5].Size = 255;
				parameters[6] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyValue3", DbType.String);
				parameters[6].Value = itemsExtraField.PropertyValue3;
				parameters[6].Size = 255;
				parameters[7] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyName4", DbType.String);
				parameters[7].Value = itemsExtraField.PropertyName4;
				parameters[7].Size = 255;
				parameters[8] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyValue4", DbType.String);
				parameters[8].Value = itemsExtraField.PropertyValue4;
				parameters[8].Size = 255;
				parameters[9] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyName5", DbType.String);
				parameters[9].Value = itemsExtraField.PropertyName5;
				parameters[9].Size = 255;
				parameters[10] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyValue5", DbType.String);
				parameters[10].Value = itemsExtraField.PropertyValue5;
				parameters[10].Size = 255;
				parameters[11] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyName6", DbType.String);
				parameters[11].Value = itemsExtraField.PropertyName6;
				parameters[11].Size = 255;
				parameters[12] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyValue6", DbType.String);
				parameters[12].Value = itemsExtraField.PropertyValue6;
				parameters[12].Size = 255;
				parameters[13] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyName7", DbType.String);
				parameters[13].Value = itemsExtraField.PropertyName7;
				parameters[13].Size = 255;
				parameters[14] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyValue7", DbType.String);
				parameters[14].Value = itemsExtraField.PropertyValue7;
				parameters[14].Size = 255;
				parameters[15] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyName8", DbType.String);
				parameters[15].Value = itemsExtraField.PropertyName8;
				parameters[15].Size = 255;
				parameters[16] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyValue8", DbType.String);
				parameters[16].Value = itemsExtraField.PropertyValue8;
				parameters[16].Size = 255;
				parameters[17] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyName9", DbType.String);
				parameters[17].Value = itemsExtraField.PropertyName9;
				parameters[17].Size = 255;
				parameters[18] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyValue9", DbType.String);
				parameters[18].Value = itemsExtraField.PropertyValue9;
				parameters[18].Size = 255;
				parameters[19] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyName10", DbType.String);
				parameters[19].Value = itemsExtraField.PropertyName10;
				parameters[19].Size = 255;
				parameters[20] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyValue10", DbType.String);
				parameters[20].Value = itemsExtraField.PropertyValue10;
				parameters[20].Size = 255;
				parameters[21] = new Mono.Data.Sqlite.SqliteParameter("@p_syncStamp", DbType.DateTime);
				// SyncStamp is set to the local clock at the moment of the call rather than taken
				// from the entity, so each write records when it ran on this machine.
				parameters[21].Value = System.DateTime.Now;
				retValue = this.ExecuteCommand(cmd, parameters);
			}
			catch(Exception error)
			{
				// The failure is written to the log before being thrown again, so callers still
				// receive the exception.
				Log.Write(error);
				throw error;
			} 
			return retValue;			
		}
		
		/// <summary>
		/// Overwrites all ten pairs and SyncStamp of the rows whose ItemKeyId equals the entity's
		/// key; the key itself is used only in the WHERE clause. The ExecuteCommand result is
		/// returned as is, and a key with no stored row leaves the table unchanged instead of
		/// adding a row.
		/// </summary>
		public int ItemsExtraFieldsUpdate(ItemsExtraFieldsBE itemsExtraField)
		{
			Mono.Data.Sqlite.SqliteParameter[] parameters = new Mono.Data.Sqlite.SqliteParameter[22];
			string cmd = "Update ItemsExtraFields"
				+ "	Set "
				+ "        PropertyName1  = @p_propertyName1 , PropertyValue1  = @p_propertyValue1,"
				+ "        PropertyName2  = @p_propertyName2 , PropertyValue2  = @p_propertyValue2,"
				+ "        PropertyName3  = @p_propertyName3 , PropertyValue3  = @p_propertyValue3,"
				+ "        PropertyName4  = @p_propertyName4 , PropertyValue4  = @p_propertyValue4,"
				+ "        PropertyName5  = @p_propertyName5 , PropertyValue5  = @p_propertyValue5,"
				+ "        PropertyName6  = @p_propertyName6 , PropertyValue6  = @p_propertyValue6,"
				+ "        PropertyName7  = @p_propertyName7 , PropertyValue7  = @p_propertyValue7,"
				+ "        PropertyName8  = @p_propertyName8 , PropertyValue8  = @p_propertyValue8,"
				+ "        PropertyName9  = @p_propertyName9 , PropertyValue9  = @p_propertyValue9,"
				+ "        PropertyName10 = @p_propertyName10, PropertyValue10 = @p_propertyValue10, "
				+ "		   SyncStamp = @p_syncStamp    "
				+ "	Where "
				+ "		ItemKeyId = @p_itemKeyId;";

			int retValue;
			try
			{
				// The array is filled in the same order as in the insert; the placeholders are
				// named, so each value is bound by its name rather than by its slot.
				parameters[0] = new Mono.Data.Sqlite.SqliteParameter("@p_itemKeyId", DbType.String);
				parameters[0].Value = itemsExtraField.ItemKeyId;
				parameters[0].Size = 255;
				parameters[1] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyName1", DbType.String);
				parameters[1].Value = itemsExtraField.PropertyName1;
				parameters[1].Size = 255;
				parameters[2] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyValue1", DbType.String);
				parameters[2].Value = itemsExtraField.PropertyValue1;
				parameters[2].Size = 255;
				parameters[3] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyName2", DbType.String);
				parameters[3].Value = itemsExtraField.PropertyName2;
				parameters[3].Size = 255;
				parameters[4] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyValue2", DbType.String);
				parameters[4].Value = itemsExtraField.PropertyValue2;
				parameters[4].Size = 255;
				parameters[5] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyName3", DbType.String);
				parameters[5].Value = itemsExtraField.PropertyName3;
				parameters[5].Size = 255;
				parameters[6] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyValue3", DbType.String);
				parameters[6].Value = itemsExtraField.PropertyValue3;
				parameters[6].Size = 255;
				parameters[7] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyName4", DbType.String);
				parameters[7].Value = itemsExtraField.PropertyName4;
				parameters[7].Size = 255;
				parameters[8] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyValue4", DbType.String);
				parameters[8].Value = itemsExtraField.PropertyValue4;
				parameters[8].Size = 255;
				parameters[9] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyName5", DbType.String);
				parameters[9].Value = itemsExtraField.PropertyName5;
				parameters[9].Size = 255;
				parameters[10] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyValue5", DbType.String);
				parameters[10].Value = itemsExtraField.PropertyValue5;
				parameters[10].Size = 255;
				parameters[11] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyName6", DbType.String);
				parameters[11].Value = itemsExtraField.PropertyName6;
				parameters[11].Size = 255;
				parameters[12] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyValue6", DbType.String);
				parameters[12].Value = itemsExtraField.PropertyValue6;
				parameters[12].Size = 255;
				parameters[13] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyName7", DbType.String);
				parameters[13].Value = itemsExtraField.PropertyName7;
				parameters[13].Size = 255;
				parameters[14] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyValue7", DbType.String);
				parameters[14].Value = itemsExtraField.PropertyValue7;
				parameters[14].Size = 255;
				parameters[15] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyName8", DbType.String);
				parameters[15].Value = itemsExtraField.PropertyName8;
				parameters[15].Size = 255;
				parameters[16] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyValue8", DbType.String);
				parameters[16].Value = itemsExtraField.PropertyValue8;
				parameters[16].Size = 255;
				parameters[17] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyName9", DbType.String);
				parameters[17].Value = itemsExtraField.PropertyName9;
				parameters[17].Size = 255;
				parameters[18] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyValue9", DbType.String);
				parameters[18].Value = itemsExtraField.PropertyValue9;
				parameters[18].Size = 255;
				parameters[19] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyName10", DbType.String);
				parameters[19].Value = itemsExtraField.PropertyName10;
				parameters[19].Size = 255;
				parameters[20] = new Mono.Data.Sqlite.SqliteParameter("@p_propertyValue10", DbType.String);
				parameters[20].Value = itemsExtraField.PropertyValue10;
				parameters[20].Size = 255;
				parameters[21] = new Mono.Data.Sqlite.SqliteParameter("@p_syncStamp", DbType.DateTime);
				// As in the insert, the stamp comes from the current local time, not from the
				// entity.
				parameters[21].Value = System.DateTime.Now;
				retValue = this.ExecuteCommand(cmd, parameters);
			}
			catch(Exception error)
			{
				Log.Write(error);
				throw error;
			} 
			return retValue;
		}
		
		/// <summary>
		/// Removes every row whose ItemKeyId equals the entity's key; only that property of the
		/// entity is read, and the ExecuteCommand result is returned.
		/// </summary>
		public int ItemsExtraFieldsDelete(ItemsExtraFieldsBE itemsExtraField)
		{
			Mono.Data.Sqlite.SqliteParameter[] parameters = new Mono.Data.Sqlite.SqliteParameter[1];
			string cmd = "Delete from ItemsExtraFields Where ItemKeyId = @p_itemKeyId ;";

			int retValue;
			try
			{
				parameters[0] = new Mono.Data.Sqlite.SqliteParameter("@p_itemKeyId", DbType.String);
				parameters[0].Value = itemsExtraField.ItemKeyId;
				parameters[0].Size = 255;
				retValue = this.ExecuteCommand(cmd, parameters);
			}
			catch(Exception error)
			{
				Log.Write(error);				
				throw error;
			} 
			return retValue;
		}

		/// <summary>
		/// Looks up one row by key through GetDataRow and maps it to a new entity, or returns null
		/// when GetDataRow yields no row. The key is copied from the argument rather than read back
		/// from the row, and any pair column holding NULL is left at whatever value a fresh
		/// ItemsExtraFieldsBE has.
		/// </summary>
		public ItemsExtraFieldsBE ItemsExtraFieldsSelect(string ItemKeyId)
		{
			ItemsExtraFieldsBE itemsExtraField;
			DataRow rd;
			Mono.Data.Sqlite.SqliteParameter[] parameters = new Mono.Data.Sqlite.SqliteParameter[1];
			string cmd = "SELECT PropertyName1, " +
				"       PropertyValue1, " + 
				"       PropertyName2, " +
				"       PropertyValue2, " +
				"       PropertyName3, " +
				"       PropertyValue3, " +
				"       PropertyName4, " +
				"       PropertyValue4, " +
				"       PropertyName5, " +
				"       PropertyValue5, " +
				"       PropertyName6, " +
				"       PropertyValue6, " +
				"       PropertyName7, " +
				"       PropertyValue7, " +
				"       PropertyName8, " +
				"       PropertyValue8, " +
				"       PropertyName9, " +
				"       PropertyValue9, " +
				"       PropertyName10, " +
				"       PropertyValue10,  " +
				"       SyncStamp" + 
				"  FROM ItemsExtraFields " + 
				" WHERE ItemKeyId = @p_itemKeyId;";

			try
			{
				parameters[0] = new Mono.Data.Sqlite.SqliteParameter("@p_itemKeyId", DbType.String);
				parameters[0].Value = ItemKeyId;
				parameters[0].Size = 255;
				rd = this.GetDataRow(cmd, parameters);
				if(rd != null)
				{
					itemsExtraField = new ItemsExtraFieldsBE();
					itemsExtraField.ItemKeyId = ItemKeyId;
					// Each column is checked with IsNull first, so a database NULL leaves the
					// property untouched instead of becoming the empty string that DBNull.ToString
					// gives.
					if(!rd.IsNull("PropertyName1")) itemsExtraField.PropertyName1 = rd["PropertyName1"].ToString();
					if(!rd.IsNull("PropertyValue1")) itemsExtraField.PropertyValue1 = rd["PropertyValue1"].ToString();
					if(!rd.IsNull("PropertyName2")) itemsExtraField.PropertyName2 = rd["PropertyName2"].ToString();
					if(!rd.IsNull("PropertyValue2")) itemsExtraField.PropertyValue2 = rd["PropertyValue2"].ToString();
					if(!rd.IsNull("PropertyName3")) itemsExtraField.PropertyName3 = rd["PropertyName3"].ToString();
					if(!rd.IsNull("PropertyValue3")) itemsExtraField.PropertyValue3 = rd["PropertyValue3"].ToString();
					if(!rd.IsNull("PropertyName4")) itemsExtraField.PropertyName4 = rd["PropertyName4"].ToString();
					if(!rd.IsNull("PropertyValue4")) itemsExtraField.PropertyValue4 = rd["PropertyValue4"].ToString();
					if(!rd.IsNull("PropertyName5")) itemsExtraField.PropertyName5 = rd["PropertyName5"].ToString();
					if(!rd.IsNull("PropertyValue5")) itemsExtraField.PropertyValue5 = rd["PropertyValue5"].ToString();
					if(!rd.IsNull("PropertyName6")) itemsExtraField.PropertyName6 = rd["PropertyName6"].ToString();
					if(!rd.IsNull("PropertyValue6")) itemsExtraField.PropertyValue6 = rd["PropertyValue6"].ToString();
					if(!rd.IsNull("PropertyName7")) itemsExtraField.PropertyName7 = rd["PropertyName7"].ToString();
					if(!rd.IsNull("PropertyValue7")) itemsExtraField.PropertyValue7 = rd["PropertyValue7"].ToString();
					if(!rd.IsNull("PropertyName8")) itemsExtraField.PropertyName8 = rd["PropertyName8"].ToString();
					if(!rd.IsNull("PropertyValue8")) itemsExtraField.PropertyValue8 = rd["PropertyValue8"].ToString();
					if(!rd.IsNull("PropertyName9")) itemsExtraField.PropertyName9 = rd["PropertyName9"].ToString();
					if(!rd.IsNull("PropertyValue9")) itemsExtraField.PropertyValue9 = rd["PropertyValue9"].ToString();
					if(!rd.IsNull("PropertyName10")) itemsExtraField.PropertyName10 = rd["PropertyName10"].ToString();
					if(!rd.IsNull("PropertyValue10")) itemsExtraField.PropertyValue10 = rd["PropertyValue10"].ToString();
					return itemsExtraField;
				}
				else return null;
			}
			catch(Exception error)
			{
				Log.Write(error);				
				throw error;
			}
		}

		/// <summary>
		/// Reads the whole table with one query and builds one entity per row, returning null when
		/// GetDataTable returns null and an empty list when the table has no rows. SyncStamp is not
		/// selected here, and ItemKeyId is read from each row.
		/// </summary>
		public List<ItemsExtraFieldsBE> ItemsExtraFieldsSelectAll()
		{
			ItemsExtraFieldsBE itemExtraField;
			List<ItemsExtraFieldsBE> list;
			DataRow rd;
			DataTable dt;

			string cmd = "SELECT ItemKeyId,\t" +
				"    PropertyName1,  PropertyValue1, " +
				"    PropertyName2,  PropertyValue2, " +
				"    PropertyName3,  PropertyValue3, " +
				"    PropertyName4,  PropertyValue4, " +
				"    PropertyName5,  PropertyValue5, " +
				"    PropertyName6,  PropertyValue6, " +
				"    PropertyName7,  PropertyValue7, " +
				"    PropertyName8,  PropertyValue8, " +
				"    PropertyName9,  PropertyValue9, " +
				"    PropertyName10, PropertyValue10 " +
				"  FROM ItemsExtraFields;";

			try
			{
				dt = this.GetDataTable(cmd);
				if(dt != null)
				{
					list = new List<ItemsExtraFieldsBE>();
					// Entities are added in the order the DataTable holds its rows; the query has
					// no ORDER BY, so that order is whatever SQLite returns.
					for(int i=0; i< dt.Rows.Count; i++)
					{
						rd = dt.Rows[i];
						if(rd != null)
						{
							itemExtraField = new ItemsExtraFieldsBE();
							// Here ItemKeyId comes from the row itself, and like the pairs it
							// stays unset when the column is NULL.
							if(!rd.IsNull("ItemKeyId")) itemExtraField.ItemKeyId = rd["ItemKeyId"].ToString();
							if(!rd.IsNull("PropertyName1")) itemExtraField.PropertyName1 = rd["PropertyName1"].ToString();
							if(!rd.IsNull("PropertyValue1")) itemExtraField.PropertyValue1 = rd["PropertyValue1"].ToString();
							if(!rd.IsNull("PropertyName2")) itemExtraField.PropertyName2 = rd["PropertyName2"].ToString();
							if(!rd.IsNull("PropertyValue2")) itemExtraField.PropertyValue2 = rd["PropertyValue2"].ToString();
							if(!rd.IsNull("PropertyName3")) itemExtraField.PropertyName3 = rd["PropertyName3"].ToString();
							if(!rd.IsNull("PropertyValue3")) itemExtraField.PropertyValue3 = rd["PropertyValue3"].ToString();
							if(!rd.IsNull("PropertyName4")) itemExtraField.PropertyName4 = rd["PropertyName4"].ToString();
							if(!rd.IsNull("PropertyValue4")) itemExtraField.PropertyValue4 = rd["PropertyValue4"].ToString();
							if(!rd.IsNull("PropertyName5")) itemExtraField.PropertyName5 = rd["PropertyName5"].ToString();
							if(!rd.IsNull("PropertyValue5")) itemExtraField.PropertyValue5 = rd["PropertyValue5"].ToString();
							if(!rd.IsNull("PropertyName6")) itemExtraField.PropertyName6 = rd["PropertyName6"].ToString();
							if(!rd.IsNull("PropertyValue6")) itemExtraField.PropertyValue6 = rd["PropertyValue6"].ToString();
							if(!rd.IsNull("PropertyName7")) itemExtraField.PropertyName7 = rd["PropertyName7"].ToString();
							if(!rd.IsNull("PropertyValue7")) itemExtraField.PropertyValue7 = rd["PropertyValue7"].ToString();
							if(!rd.IsNull("PropertyName8")) itemExtraField.PropertyName8 = rd["PropertyName8"].ToString();
							if(!rd.IsNull("PropertyValue8")) itemExtraField.PropertyValue8 = rd["PropertyValue8"].ToString();
							if(!rd.IsNull("PropertyName9")) itemExtraField.PropertyName9 = rd["PropertyName9"].ToString();
							if(!rd.IsNull("PropertyValue9")) itemExtraField.PropertyValue9 = rd["PropertyValue9"].ToString();
							if(!rd.IsNull("PropertyName10")) itemExtraField.PropertyName10 = rd["PropertyName10"].ToString();
							if(!rd.IsNull("PropertyValue10")) itemExtraField.PropertyValue10 = rd["PropertyValue10"].ToString();
							list.Add(itemExtraField);
						}
					}
					// The list is returned even when empty, so a null result means only that
					// GetDataTable gave null.
					return list;
				}
				else return null;
			}
			catch(Exception error)
			{
				Log.Write(error);
				throw error;
			}
		}

		/// <summary>
		/// Returns the same columns as ItemsExtraFieldsSelectAll as a raw DataTable, with NULL
		/// cells left as DBNull instead of being mapped; whatever GetDataTable returns is passed
		/// through unchanged.
		/// </summary>
		public DataTable GetAllItemsExtraFields()
		{
			string cmd = "SELECT ItemKeyId,\t" +
				"    PropertyName1,  PropertyValue1, " +
				"    PropertyName2,  PropertyValue2, " +
				"    PropertyName3,  PropertyValue3, " +
				"    PropertyName4,  PropertyValue4, " +
				"    PropertyName5,  PropertyValue5, " +
				"    PropertyName6,  PropertyValue6, " +
				"    PropertyName7,  PropertyValue7, " +
				"    PropertyName8,  PropertyValue8, " +
				"    PropertyName9,  PropertyValue9, " +
				"    PropertyName10, PropertyValue10 " +
				"  FROM ItemsExtraFields;";
			DataTable dt;
			try
			{
				dt = this.GetDataTable(cmd);
			}
			catch(Exception error)
			{
				Log.Write(error);
				throw error;
			}
			return dt;
		}

		/// <summary>
		/// Builds a table with one row per entry of itemsKeyId, in the same order, whether or not
		/// the key is stored. For example, keys {"A", "B"} where only A has a row give two rows: A
		/// with its stored pairs, and B with empty strings in all twenty pair columns. Duplicate
		/// keys give duplicate rows, and an empty array gives a table with the columns but no rows.
		/// Any exception, including one from a null array, is logged and turns into a null return
		/// rather than being rethrown.
		/// </summary>
		public DataTable GetAllItemsExtraFields(string[] itemsKeyId)
		{
			DataTable dt, resultado;
			DataRow newRow;
			int i;
			string cmd;
			try
			{
				// The condition 1=2 is never true, so this query returns no rows but gives dt
				// every column of ItemsExtraFields, which the loop below then fills by name.
				cmd = "select * from ItemsExtraFields where 1=2;";
				dt = GetDataTable(cmd);
				for(i=0;i<itemsKeyId.Length;i++)
				{
					// The key is written into the query text rather than bound: a null entry
					// becomes the empty string, and each single quote is doubled so the value
					// stays inside the quoted SQL literal, e.g. ab'c becomes ab''c.
					cmd = "select * from ItemsExtraFields where ItemKeyId='" + (itemsKeyId[i] ?? "").Replace("'", "''") + "';";
					resultado = GetDataTable(cmd);
					// The row is added to dt before its cells are set, so each key gets a row even
					// when the lookup finds nothing; its cells are then filled in place.
					newRow = dt.Rows.Add();
					// Only the first matching row is copied, and later rows with the same key are
					// ignored. Values pass through ToString, so a NULL cell arrives as an empty
					// string, while columns not assigned here, such as SyncStamp, stay DBNull in
					// the new row.
					if(resultado != null && resultado.Rows.Count>=1)
					{
						newRow["ItemKeyId"] = resultado.Rows[0]["ItemKeyId"].ToString();
						newRow["PropertyName1"] = resultado.Rows[0]["PropertyName1"].ToString();
						newRow["PropertyValue1"] = resultado.Rows[0]["PropertyValue1"].ToString();
						newRow["PropertyName2"] = resultado.Rows[0]["PropertyName2"].ToString();
						newRow["PropertyValue2"] = resultado.Rows[0]["PropertyValue2"].ToString();
						newRow["PropertyName3"] = resultado.Rows[0]["PropertyName3"].ToString();
						newRow["PropertyValue3"] = resultado.Rows[0]["PropertyValue3"].ToString();
						newRow["PropertyName4"] = resultado.Rows[0]["PropertyName4"].ToString();
						newRow["PropertyValue4"] = resultado.Rows[0]["PropertyValue4"].ToString();
						newRow["PropertyName5"] = resultado.Rows[0]["PropertyName5"].ToString();
						newRow["PropertyValue5"] = resultado.Rows[0]["PropertyValue5"].ToString();
						newRow["PropertyName6"] = resultado.Rows[0]["PropertyName6"].ToString();
						newRow["PropertyValue6"] = resultado.Rows[0]["PropertyValue6"].ToString();
						newRow["PropertyName7"] = resultado.Rows[0]["PropertyName7"].ToString();
						newRow["PropertyValue7"] = resultado.Rows[0]["PropertyValue7"].ToString();
						newRow["PropertyName8"] = resultado.Rows[0]["PropertyName8"].ToString();
						newRow["PropertyValue8"] = resultado.Rows[0]["PropertyValue8"].ToString();
						newRow["PropertyName9"] = resultado.Rows[0]["PropertyName9"].ToString();
						newRow["PropertyValue9"] = resultado.Rows[0]["PropertyValue9"].ToString();
						newRow["PropertyName10"] = resultado.Rows[0]["PropertyName10"].ToString();
						newRow["PropertyValue10"] = resultado.Rows[0]["PropertyValue10"].ToString();
					}
					else
					{
						// With no match the caller's key is stored as given, not in the escaped
						// form used in the query, and every pair is set to an empty string, the
						// same value a NULL cell gives in the other branch.
						newRow["ItemKeyId"] = itemsKeyId[i];
						newRow["PropertyName1"] = "";
						newRow["PropertyValue1"] = "";
						newRow["PropertyName2"] = "";
						newRow["PropertyValue2"] = "";
						newRow["PropertyName3"] = "";
						newRow["PropertyValue3"] = "";
						newRow["PropertyName4"] = "";
						newRow["PropertyValue4"] = "";
						newRow["PropertyName5"] = "";
						newRow["PropertyValue5"] = "";
						newRow["PropertyName6"] = "";
						newRow["PropertyValue6"] = "";
						newRow["PropertyName7"] = "";
						newRow["PropertyValue7"] = "";
						newRow["PropertyName8"] = "";
						newRow["PropertyValue8"] = "";
						newRow["PropertyName9"] = "";
						newRow["PropertyValue9"] = "";
						newRow["PropertyName10"] = "";
						newRow["PropertyValue10"] = "";
					}
				}
				return dt;
			}
			catch(Exception error)
			{
				// This overload logs a label line and then the error, and returns null instead of
				// rethrowing, so callers must check for null; a failure partway through discards
				// any rows already built.
				Log.Write("ItemsExtraFieldsSearch:");
				Log.Write(error);
				return null;
			}
		}
		
	
	}
}
