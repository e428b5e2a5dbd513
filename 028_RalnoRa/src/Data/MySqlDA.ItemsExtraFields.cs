/*
 * Reads the ItemsExtraFields table, in which each row holds an ItemKeyId plus ten name/value
 * string pairs, through the GetDataTable helper of this partial data-access class. One method maps
 * every row into a list of ItemsExtraFieldsBE objects, another returns the raw table, and the
 * third builds a table with one row per requested key, filling in blanks when a key has no stored
 * row. The first two log a failure and throw it again, while the keyed lookup logs it and returns
 * null, so callers must handle both outcomes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using MySql.Data.MySqlClient;
 


namespace RalnoRa.Data
{
  public partial class MySqlDA 
  {

		// Get all record from "ItemsExtraFields"
		public List<ItemsExtraFieldsBE> ItemsExtraFieldsSelectAll()
		{
			// The column names listed here must match the names read back from each DataRow below.
			// If a column is renamed in only one place, IsNull or the indexer throws for every
			// row.
			string sSQL = "SELECT " +
				"ItemKeyId, " +
				"PropertyName1,"+
				"PropertyValue1, " +
				"PropertyName2, " +
				"PropertyValue2, " +
				"PropertyName3, " +
				"PropertyValue3, " +
				"PropertyName4, " +
				"PropertyValue4, " +
				"PropertyName5, " +
				"PropertyValue5, " +
				"PropertyName6, " +
				"PropertyValue6, " +
				"PropertyName7, " +
				"PropertyValue7, " +
				"PropertyName8, " +
				"PropertyValue8, " +
				"PropertyName9, " +
				"PropertyValue9, " +
				"PropertyName10, " +
				"PropertyValue10 " +
				"FROM ItemsExtraFields;";

			ItemsExtraFieldsBE item = null;
			DataRow drItem;
			DataTable ds;
			List<ItemsExtraFieldsBE> itemsExtraFieldsList;
			try
			{
				ds = GetDataTable(sSQL);
				// A null table makes the method return null rather than an empty list. An empty
				// table gives an empty list.
				if (ds != null)
				{
					itemsExtraFieldsList = new List<ItemsExtraFieldsBE>();
					for (int i = 0; i < ds.Rows.Count; i++)
					{
						drItem = ds.Rows[i];
						// A column that is null in the database becomes "" on the entity, so
						// callers never see null strings in these properties. Non-string column
						// types are turned into text with ToString.
						if (drItem != null)
						{
							item = new ItemsExtraFieldsBE();
							// ItemKeyId is taken from the row as well, so the list keeps each
							// record's key even though the query has no ORDER BY and row order
							// depends on the database.
							if (!drItem.IsNull("ItemKeyId")) item.ItemKeyId = drItem["ItemKeyId"].ToString(); else item.ItemKeyId = "";
							if (!drItem.IsNull("PropertyName1")) item.PropertyName1 = drItem["PropertyName1"].ToString(); else item.PropertyName1 = "";
							if (!drItem.IsNull("PropertyValue1")) item.PropertyValue1 = drItem["PropertyValue1"].ToString(); else item.PropertyValue1 = "";
							if (!drItem.IsNull("PropertyName2")) item.PropertyName2 = drItem["PropertyName2"].ToString(); else item.PropertyName2 = "";
							if (!drItem.IsNull("PropertyValue2")) item.PropertyValue2 = drItem["PropertyValue2"].ToString(); else item.PropertyValue2 = "";
							if (!drItem.IsNull("PropertyName3")) item.PropertyName3 = drItem["PropertyName3"].ToString(); else item.PropertyName3 = "";
							if (!drItem.IsNull("PropertyValue3")) item.PropertyValue3 = drItem["PropertyValue3"].ToString(); else item.PropertyValue3 = "";
							if (!drItem.IsNull("PropertyName4")) item.PropertyName4 = drItem["PropertyName4"].ToString(); else item.PropertyName4 = "";
							if (!drItem.IsNull("PropertyValue4")) item.PropertyValue4 = drItem["PropertyValue4"].ToString(); else item.PropertyValue4 = "";
							if (!drItem.IsNull("PropertyName5")) item.PropertyName5 = drItem["PropertyName5"].ToString(); else item.PropertyName5 = "";
							if (!drItem.IsNull("PropertyValue5")) item.PropertyValue5 = drItem["PropertyValue5"].ToString(); else item.PropertyValue5 = "";
							if (!drItem.IsNull("PropertyName6")) item.PropertyName6 = drItem["PropertyName6"].ToString(); else item.PropertyName6 = "";
							if (!drItem.IsNull("PropertyValue6")) item.PropertyValue6 = drItem["PropertyValue6"].ToString(); else item.PropertyValue6 = "";
							if (!drItem.IsNull("PropertyName7")) item.PropertyName7 = drItem["PropertyName7"].ToString(); else item.PropertyName7 = "";
							if (!drItem.IsNull("PropertyValue7")) item.PropertyValue7 = drItem["PropertyValue7"].ToString(); else item.PropertyValue7 = "";
							if (!drItem.IsNull("PropertyName8")) item.PropertyName8 = drItem["PropertyName8"].ToString(); else item.PropertyName8 = "";
							if (!drItem.IsNull("PropertyValue8")) item.PropertyValue8 = drItem["PropertyValue8"].ToString(); else item.PropertyValue8 = "";
							if (!drItem.IsNull("PropertyName9")) item.PropertyName9 = drItem["PropertyName9"].ToString(); else item.PropertyName9 = "";
							if (!drItem.IsNull("PropertyValue9")) item.PropertyValue9 = drItem["PropertyValue9"].ToString(); else item.PropertyValue9 = "";
							if (!drItem.IsNull("PropertyName10")) item.PropertyName10 = drItem["PropertyName10"].ToString(); else item.PropertyName10 = "";
							if (!drItem.IsNull("PropertyValue10")) item.PropertyValue10 = drItem["PropertyValue10"].ToString(); else item.PropertyValue10 = "";

							itemsExtraFieldsList.Add(item);
						}
					}
					return itemsExtraFieldsList;
				}
				else
				{
					return null;
				}
			}
			catch (Exception ex)
			{
				// The exception is logged first so the failure is recorded even if the caller
				// swallows the rethrown exception.
				Log.Write(ex);
				throw ex;
			}
		}

		// Get all record of "ItemsExtraFields" 
		public DataTable GetAllItemsExtraFields()
		{
			// This selects the same columns as ItemsExtraFieldsSelectAll but returns the DataTable
			// as it comes back, so null columns stay DBNull instead of becoming "".
			string sSQL = "SELECT ItemKeyId," +
										"    PropertyName1,  PropertyValue1,        PropertyName2,  PropertyValue2," + 
										"       PropertyName3,  PropertyValue3,        PropertyName4,  PropertyValue4," + 
										"       PropertyName5,  PropertyValue5,        PropertyName6,  PropertyValue6," + 
										"       PropertyName7,  PropertyValue7,        PropertyName8,  PropertyValue8," + 
										"       PropertyName9,  PropertyValue9,        PropertyName10, PropertyValue10" + 
										"  FROM ItemsExtraFields;";
			DataTable dt;
			try
			{
				dt = GetDataTable(sSQL);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
			// Whatever GetDataTable returns, null included, is passed on to the caller unchanged.
			return dt;
		}
		// Get all record of "ItemsExtraFields" filter by array of itemkeyId. If not exist, keyId create with row filled by "".
		public DataTable GetAllItemsExtraFields(string[] itemsKeyId)
		{
			DataTable result, dtExtraField;
			DataRow dr;
			int i;
			MySqlParameter[] pars;
			try
			{
				// The condition 1=2 matches no rows, so this returns an empty table that has the
				// real column schema. The rows added below can then use the same column names.
				result = GetDataTable("select * from ItemsExtraFields where 1=2;");
				// The output has exactly one row per entry of itemsKeyId, in the same order, with
				// one query per key. Duplicate keys produce duplicate rows, and an empty array
				// gives an empty table.
				for (i = 0; i < itemsKeyId.Length; i++)
				{
					pars = new MySqlParameter[1];
					// The key is passed as a parameter, so its text is sent as a value and is not
					// pasted into the SQL.
					pars[0] = new MySqlParameter("@p_itemKeyId", itemsKeyId[i]);
					dtExtraField = GetDataTable("select * from ItemsExtraFields where ItemKeyId=@p_itemKeyId;", pars);
					// The row is added to result before it is filled. It stays in the table
					// whichever branch below runs.
					dr = result.Rows.Add();
					// When several stored rows share a key, only the first one returned is copied.
					// A null database value becomes "" because DBNull.ToString returns an empty
					// string.
					if (dtExtraField != null && dtExtraField.Rows.Count >= 1)
					{
						dr["ItemKeyId"] = dtExtraField.Rows[0]["ItemKeyId"].ToString();
						dr["PropertyName1"] = dtExtraField.Rows[0]["PropertyName1"].ToString();
						dr["PropertyValue1"] = dtExtraField.Rows[0]["PropertyValue1"].ToString();
						dr["PropertyName2"] = dtExtraField.Rows[0]["PropertyName2"].ToString();
						dr["PropertyValue2"] = dtExtraField.Rows[0]["PropertyValue2"].ToString();
						dr["PropertyName3"] = dtExtraField.Rows[0]["PropertyName3"].ToString();
						dr["PropertyValue3"] = dtExtraField.Rows[0]["PropertyValue3"].ToString();
						dr["PropertyName4"] = dtExtraField.Rows[0]["PropertyName4"].ToString();
						dr["PropertyValue4"] = dtExtraField.Rows[0]["PropertyValue4"].ToString();
						dr["PropertyName5"] = dtExtraField.Rows[0]["PropertyName5"].ToString();
						dr["PropertyValue5"] = dtExtraField.Rows[0]["PropertyValue5"].ToString();
						dr["PropertyName6"] = dtExtraField.Rows[0]["PropertyName6"].ToString();
						dr["PropertyValue6"] = dtExtraField.Rows[0]["PropertyValue6"].ToString();
						dr["PropertyName7"] = dtExtraField.Rows[0]["PropertyName7"].ToString();
						dr["PropertyValue7"] = dtExtraField.Rows[0]["PropertyValue7"].ToString();
						dr["PropertyName8"] = dtExtraField.Rows[0]["PropertyName8"].ToString();
						dr["PropertyValue8"] = dtExtraField.Rows[0]["PropertyValue8"].ToString();
						dr["PropertyName9"] = dtExtraField.Rows[0]["PropertyName9"].ToString();
						dr["PropertyValue9"] = dtExtraField.Rows[0]["PropertyValue9"].ToString();
						dr["PropertyName10"] = dtExtraField.Rows[0]["PropertyName10"].ToString();
						dr["PropertyValue10"] = dtExtraField.Rows[0]["PropertyValue10"].ToString();
					}
					else
					{
						// When no row is stored, the requested key itself is used and every name
						// and value is blank. For example, keys ["A","B"] with only A stored give
						// A's data followed by a row for B with twenty empty strings.
						dr["ItemKeyId"] = itemsKeyId[i];
						dr["PropertyName1"] = "";
						dr["PropertyValue1"] = "";
						dr["PropertyName2"] = "";
						dr["PropertyValue2"] = "";
						dr["PropertyName3"] = "";
						dr["PropertyValue3"] = "";
						dr["PropertyName4"] = "";
						dr["PropertyValue4"] = "";
						dr["PropertyName5"] = "";
						dr["PropertyValue5"] = "";
						dr["PropertyName6"] = "";
						dr["PropertyValue6"] = "";
						dr["PropertyName7"] = "";
						dr["PropertyValue7"] = "";
						dr["PropertyName8"] = "";
						dr["PropertyValue8"] = "";
						dr["PropertyName9"] = "";
						dr["PropertyValue9"] = "";
						dr["PropertyName10"] = "";
						dr["PropertyValue10"] = "";
					}
				}
				// The returned table is built in memory. Nothing in this method writes the blank
				// rows for missing keys back to the database.
				return result;
			}
			catch (Exception ex)
			{
				// Unlike the other two methods, a failure here, including a null itemsKeyId array,
				// is logged with a label and turned into a null return, and no exception reaches
				// the caller.
				Log.Write("ItemsExtraFieldsSearch:");
				Log.Write(ex);
				return null;
			}
		}
  }
}
