/*
 * Reads and edits which complements are set up for items and item groups in the SQLite database.
 * Every method builds a statement with named parameters and passes it to this class's GetDataTable
 * or ExecuteCommand helpers. The item query maps each Items row into an ItemBE, and the copy
 * method replaces one item's complement rows with another's. The group methods insert, delete and
 * list ComplementKeyId values per GroupId. Failures are always logged, but the item query returns
 * null, the copy returns false, and the group methods rethrow, so callers must handle each one
 * differently.
 */
namespace RalnoRa.Data
{
	using System;
	using System.Collections.Generic;
	using Mono.Data.Sqlite;
	using System.Data;
	using RalnoRa.Entities;

	/// <summary>
	/// Class to write the app data when using SQLite as database
	/// </summary>
	public partial class SqliteDA
	{
		#region Items Complements

		/// <summary>
		/// 起用可用配置的物品配件
		/// </summary>
		/// <param name="itemBE">物品BE</param>
		/// <returns>List 物品BE对象</returns>
		public List<ItemBE> GetAvaiableConfiguredItemsComplements(ItemBE itemBE)
		{
			SqliteParameter[] parameters = new SqliteParameter[1];
			List<ItemBE> items = new List<ItemBE>();
			// The inner join against the distinct ItemKeyId list returns only items that own at
			// least one ItemsComplements row, and each such item appears once however many
			// complement rows it has. The item passed in is excluded. For example, if A has
			// complements x and y, C has z, and B has none, asking with C's KeyId returns only A,
			// once.
			string selectStatement = @"select 	* 	from Items 	inner join (select distinct ItemKeyId from ItemsComplements) comp on 		Items.KeyId = comp.ItemKeyId 	where 		Items.KeyId <> @p_itemKeyId ";
			// itemBE.KeyId is read before the try block, so a null itemBE throws to the caller
			// instead of being logged and turned into a null result.
			parameters[0] = new SqliteParameter("@p_itemKeyId", itemBE.KeyId);
			try
			{
				// If the helper returned no table, the Rows access below would throw inside the
				// try, and the catch would turn that into a null result.
				DataTable itemsDataTable = this.GetDataTable(selectStatement, parameters);
				for (int i = 0; i < itemsDataTable.Rows.Count; i++)
				{
					DataRow row = itemsDataTable.Rows[i];
					ItemBE item = new ItemBE();
					// Id is the only column read without an IsNull check. A null Id becomes an
					// empty string, which Convert.ToInt32 rejects, so the whole call fails rather
					// than skipping that row.
					item.Id = Convert.ToInt32(itemsDataTable.Rows[i]["Id"].ToString());
					// Every column below follows the same pattern: a database null maps to
					// string.Empty, 0 or false. Columns are looked up by name, so a column absent
					// from the result makes the indexer throw and fails the whole call.
					if (!row.IsNull("KeyId"))
					{
						item.KeyId = row["KeyId"].ToString();
					}
					else
					{
						item.KeyId = string.Empty;
					}

					if (!row.IsNull("GroupId"))
					{
						item.GroupId = Convert.ToInt32(row["GroupId"].ToString());
					}
					else
					{
						item.GroupId = 0;
					}

					if (!row.IsNull("Description"))
					{
						item.Description = row["Description"].ToString();
					}
					else
					{
						item.Description = string.Empty;
					}

					if (!row.IsNull("ShortName1"))
					{
						item.ShortName1 = row["ShortName1"].ToString();
					}
					else
					{
						item.ShortName1 = string.Empty;
					}

					if (!row.IsNull("ShortName2"))
					{
						item.ShortName2 = row["ShortName2"].ToString();
					}
					else
					{
						item.ShortName2 = string.Empty;
					}

					if (!row.IsNull("ShortName3"))
					{
						item.ShortName3 = row["ShortName3"].ToString();
					}
					else
					{
						item.ShortName3 = string.Empty;
					}

					if (!row.IsNull("ShortName4"))
					{
						item.ShortName4 = row["ShortName4"].ToString();
					}
					else
					{
						item.ShortName4 = string.Empty;
					}

					if (!row.IsNull("ShortName5"))
					{
						item.ShortName5 = row["ShortName5"].ToString();
					}
					else
					{
						item.ShortName5 = string.Empty;
					}

					if (!row.IsNull("Barcode"))
					{
						item.Barcode = row["Barcode"].ToString();
					}
					else
					{
						item.Barcode = string.Empty;
					}

					if (!row.IsNull("RetailPrice1"))
					{
						// Decimal columns are read as text and converted by the shared
						// StringToDecimal helper, not cast straight from the stored value.
						item.RetailPrice1 = Utils.StringUtils.StringToDecimal(row["RetailPrice1"].ToString());
					}
					else
					{
						item.RetailPrice1 = 0;
					}

					if (!row.IsNull("RetailPrice2"))
					{
						item.RetailPrice2 = Utils.StringUtils.StringToDecimal(row["RetailPrice2"].ToString());
					}
					else
					{
						item.RetailPrice2 = 0;
					}

					if (!row.IsNull("RetailPrice3"))
					{
						item.RetailPrice3 = Utils.StringUtils.StringToDecimal(row["RetailPrice3"].ToString());
					}
					else
					{
						item.RetailPrice3 = 0;
					}

					if (!row.IsNull("RetailPrice4"))
					{
						item.RetailPrice4 = Utils.StringUtils.StringToDecimal(row["RetailPrice4"].ToString());
					}
					else
					{
						item.RetailPrice4 = 0;
					}

					if (!row.IsNull("RetailPrice5"))
					{
						item.RetailPrice5 = Utils.StringUtils.StringToDecimal(row["RetailPrice5"].ToString());
					}
					else
					{
						item.RetailPrice5 = 0;
					}

					if (!row.IsNull("Tax1"))
					{
						// Integer columns go through text and Convert.ToInt32. Stored text that is
						// not a whole number, such as "2.5", throws, and the catch then discards
						// every item read so far.
						item.Tax1 = Convert.ToInt32(row["Tax1"].ToString());
					}
					else
					{
						item.Tax1 = 0;
					}

					if (!row.IsNull("Tax2"))
					{
						item.Tax2 = Convert.ToInt32(row["Tax2"].ToString());
					}
					else
					{
						item.Tax2 = 0;
					}

					if (!row.IsNull("Tax3"))
					{
						item.Tax3 = Convert.ToInt32(row["Tax3"].ToString());
					}
					else
					{
						item.Tax3 = 0;
					}

					if (!row.IsNull("Tax4"))
					{
						item.Tax4 = Convert.ToInt32(row["Tax4"].ToString());
					}
					else
					{
						item.Tax4 = 0;
					}

					if (!row.IsNull("Tax5"))
					{
						item.Tax5 = Convert.ToInt32(row["Tax5"].ToString());
					}
					else
					{
						item.Tax5 = 0;
					}

					if (!row.IsNull("ItemType"))
					{
						item.ItemType = Convert.ToInt32(row["ItemType"].ToString());
					}
					else
					{
						item.ItemType = 0;
					}

					if (!row.IsNull("UnitOfSale"))
					{
						item.UnitOfSale = Convert.ToInt32(row["UnitOfSale"].ToString());
					}
					else
					{
						item.UnitOfSale = 0;
					}

					if (!row.IsNull("CurrentStock"))
					{
						item.CurrentStock = Utils.StringUtils.StringToDecimal(row["CurrentStock"].ToString());
					}
					else
					{
						item.CurrentStock = 0;
					}

					if (!row.IsNull("WarningStock"))
					{
						item.WarningStock = Utils.StringUtils.StringToDecimal(row["WarningStock"].ToString());
					}
					else
					{
						item.WarningStock = 0;
					}

					if (!row.IsNull("ReplacementItem"))
					{
						item.ReplacementItem = row["ReplacementItem"].ToString();
					}
					else
					{
						item.ReplacementItem = string.Empty;
					}

					if (!row.IsNull("ProductionWarehouse"))
					{
						item.ProductionWarehouse = Convert.ToInt32(row["ProductionWarehouse"].ToString());
					}
					else
					{
						item.ProductionWarehouse = 0;
					}

					if (!row.IsNull("SaleComission"))
					{
						item.SaleComission = Utils.StringUtils.StringToDecimal(row["SaleComission"].ToString());
					}
					else
					{
						item.SaleComission = 0;
					}

					if (!row.IsNull("MaxDiscount"))
					{
						item.MaxDiscount = Utils.StringUtils.StringToDecimal(row["MaxDiscount"].ToString());
					}
					else
					{
						item.MaxDiscount = 0;
					}

					if (!row.IsNull("OrdersPrintingOrder"))
					{
						item.OrdersPrintingOrder = Convert.ToInt32(row["OrdersPrintingOrder"].ToString());
					}
					else
					{
						item.OrdersPrintingOrder = 0;
					}

					if (!row.IsNull("DocumentsPrintingOrder"))
					{
						item.DocumentsPrintingOrder = Convert.ToInt32(row["DocumentsPrintingOrder"].ToString());
					}
					else
					{
						item.DocumentsPrintingOrder = 0;
					}

					if (!row.IsNull("Printer1"))
					{
						// A flag is true only when its stored text is exactly "1". Stored values
						// of "0", "2" or "true" all give false, and so does null.
						item.Printer1 = (row["Printer1"].ToString() == "1") ? true : false;
					}
					else
					{
						item.Printer1 = false;
					}

					if (!row.IsNull("Printer2"))
					{
						item.Printer2 = (row["Printer2"].ToString() == "1") ? true : false;
					}
					else
					{
						item.Printer2 = false;
					}

					if (!row.IsNull("Printer3"))
					{
						item.Printer3 = (row["Printer3"].ToString() == "1") ? true : false;
					}
					else
					{
						item.Printer3 = false;
					}

					if (!row.IsNull("Printer4"))
					{
						item.Printer4 = (row["Printer4"].ToString() == "1") ? true : false;
					}
					else
					{
						item.Printer4 = false;
					}

					if (!row.IsNull("Printer5"))
					{
						item.Printer5 = (row["Printer5"].ToString() == "1") ? true : false;
					}
					else
					{
						item.Printer5 = false;
					}

					if (!row.IsNull("Printer6"))
					{
						item.Printer6 = (row["Printer6"].ToString() == "1") ? true : false;
					}
					else
					{
						item.Printer6 = false;
					}

					if (!row.IsNull("Printer7"))
					{
						item.Printer7 = (row["Printer7"].ToString() == "1") ? true : false;
					}
					else
					{
						item.Printer7 = false;
					}

					if (!row.IsNull("Printer8"))
					{
						item.Printer8 = (row["Printer8"].ToString() == "1") ? true : false;
					}
					else
					{
						item.Printer8 = false;
					}

					if (!row.IsNull("Printer9"))
					{
						item.Printer9 = (row["Printer9"].ToString() == "1") ? true : false;
					}
					else
					{
						item.Printer9 = false;
					}

					if (!row.IsNull("Printer10"))
					{
						item.Printer10 = (row["Printer10"].ToString() == "1") ? true : false;
					}
					else
					{
						item.Printer10 = false;
					}

					if (!row.IsNull("Printer11"))
					{
						item.Printer11 = (row["Printer11"].ToString() == "1") ? true : false;
					}
					else
					{
						item.Printer11 = false;
					}

					if (!row.IsNull("Printer12"))
					{
						item.Printer12 = (row["Printer12"].ToString() == "1") ? true : false;
					}
					else
					{
						item.Printer12 = false;
					}

					if (!row.IsNull("Printer13"))
					{
						item.Printer13 = (row["Printer13"].ToString() == "1") ? true : false;
					}
					else
					{
						item.Printer13 = false;
					}

					if (!row.IsNull("Printer14"))
					{
						item.Printer14 = (row["Printer14"].ToString() == "1") ? true : false;
					}
					else
					{
						item.Printer14 = false;
					}

					if (!row.IsNull("Printer15"))
					{
						item.Printer15 = (row["Printer15"].ToString() == "1") ? true : false;
					}
					else
					{
						item.Printer15 = false;
					}

					if (!row.IsNull("Printer16"))
					{
						item.Printer16 = (row["Printer16"].ToString() == "1") ? true : false;
					}
					else
					{
						item.Printer16 = false;
					}

					if (!row.IsNull("Printer17"))
					{
						item.Printer17 = (row["Printer17"].ToString() == "1") ? true : false;
					}
					else
					{
						item.Printer17 = false;
					}

					if (!row.IsNull("Printer18"))
					{
						item.Printer18 = (row["Printer18"].ToString() == "1") ? true : false;
					}
					else
					{
						item.Printer18 = false;
					}

					if (!row.IsNull("Printer19"))
					{
						item.Printer19 = (row["Printer19"].ToString() == "1") ? true : false;
					}
					else
					{
						item.Printer19 = false;
					}

					if (!row.IsNull("Printer20"))
					{
						item.Printer20 = (row["Printer20"].ToString() == "1") ? true : false;
					}
					else
					{
						item.Printer20 = false;
					}

					if (!row.IsNull("Remote1"))
					{
						item.Remote1 = Convert.ToInt32(row["Remote1"].ToString());
					}
					else
					{
						item.Remote1 = 0;
					}

					if (!row.IsNull("Remote2"))
					{
						item.Remote2 = Convert.ToInt32(row["Remote2"].ToString());
					}
					else
					{
						item.Remote2 = 0;
					}

					if (!row.IsNull("Remote3"))
					{
						item.Remote3 = Convert.ToInt32(row["Remote3"].ToString());
					}
					else
					{
						item.Remote3 = 0;
					}

					if (!row.IsNull("Remote4"))
					{
						item.Remote4 = Convert.ToInt32(row["Remote4"].ToString());
					}
					else
					{
						item.Remote4 = 0;
					}

					if (!row.IsNull("Remote5"))
					{
						item.Remote5 = Convert.ToInt32(row["Remote5"].ToString());
					}
					else
					{
						item.Remote5 = 0;
					}

					if (!row.IsNull("StockControl"))
					{
						item.StockControl = (row["StockControl"].ToString() == "1") ? true : false;
					}
					else
					{
						item.StockControl = false;
					}

					if (!row.IsNull("ReplacementReports"))
					{
						// The column name ReplacementReports differs from the property it fills,
						// ReplacementReportsIncluded. A rename on either side has to keep this
						// mapping in step.
						item.ReplacementReportsIncluded = (row["ReplacementReports"].ToString() == "1") ? true : false;
					}
					else
					{
						item.ReplacementReportsIncluded = false;
					}

					if (!row.IsNull("Calories"))
					{
						item.Calories = Utils.StringUtils.StringToDecimal(row["Calories"].ToString());
					}
					else
					{
						item.Calories = 0;
					}

					if (!row.IsNull("Proteins"))
					{
						item.Proteins = Utils.StringUtils.StringToDecimal(row["Proteins"].ToString());
					}
					else
					{
						item.Proteins = 0;
					}

					if (!row.IsNull("Fats"))
					{
						item.Fats = Utils.StringUtils.StringToDecimal(row["Fats"].ToString());
					}
					else
					{
						item.Fats = 0;
					}

					if (!row.IsNull("CarbonHydrates"))
					{
						item.CarbonHydrates = Utils.StringUtils.StringToDecimal(row["CarbonHydrates"].ToString());
					}
					else
					{
						item.CarbonHydrates = 0;
					}

					if (!row.IsNull("Image"))
					{
						item.Image = row["Image"].ToString();
					}
					else
					{
						item.Image = string.Empty;
					}

					if (!row.IsNull("Video"))
					{
						item.Video = row["Video"].ToString();
					}
					else
					{
						item.Video = string.Empty;
					}

					if (!row.IsNull("ExtraDescription"))
					{
						item.ExtraDescription = row["ExtraDescription"].ToString();
					}
					else
					{
						item.ExtraDescription = string.Empty;
					}

					if (!row.IsNull("RequiresQuantity"))
					{
						item.RequiresQuantity = (row["RequiresQuantity"].ToString() == "1") ? true : false;
					}
					else
					{
						item.RequiresQuantity = false;
					}

					if (!row.IsNull("QuantityFromBalance"))
					{
						item.QuantityFromBalance = (row["QuantityFromBalance"].ToString() == "1") ? true : false;
					}
					else
					{
						item.QuantityFromBalance = false;
					}

					if (!row.IsNull("BarcodeType"))
					{
						item.BarcodeType = Convert.ToInt32(row["BarcodeType"].ToString());
					}
					else
					{
						item.BarcodeType = 0;
					}

					if (!row.IsNull("ServiceTxAuto"))
					{
						item.ServiceTxAuto = (row["ServiceTxAuto"].ToString() == "1") ? true : false;
					}
					else
					{
						item.ServiceTxAuto = false;
					}

					if (!row.IsNull("GroupOnOrders"))
					{
						item.GroupOnOrders = (row["GroupOnOrders"].ToString() == "1") ? true : false;
					}
					else
					{
						item.GroupOnOrders = false;
					}

					if (!row.IsNull("PurchasePrice"))
					{
						item.PurchasePrice = Utils.StringUtils.StringToDecimal(row["PurchasePrice"].ToString());
					}
					else
					{
						item.PurchasePrice = 0;
					}

					if (!row.IsNull("LocalPrinting"))
					{
						item.LocalPrinting = (row["LocalPrinting"].ToString() == "1") ? true : false;
					}
					else
					{
						item.LocalPrinting = false;
					}

					if (!row.IsNull("GroupOnKitchen"))
					{
						item.GroupOnKitchen = (row["GroupOnKitchen"].ToString() == "1") ? true : false;
					}
					else
					{
						item.GroupOnKitchen = false;
					}

					if (!row.IsNull("AskingPrice"))
					{
						item.AskingPrice = (row["AskingPrice"].ToString() == "1") ? true : false;
					}
					else
					{
						item.AskingPrice = false;
					}

					if (!row.IsNull("NotMinConsumption"))
					{
						item.NotMinConsumption = (row["NotMinConsumption"].ToString() == "1") ? true : false;
					}
					else
					{
						item.NotMinConsumption = false;
					}

					// Unlike the other columns, PreparationTime has no else branch. A null value
					// leaves the property at whatever a new ItemBE starts with.
					if (!row.IsNull("PreparationTime"))
					{
						item.PreparationTime = Utils.StringUtils.StringToDecimal(row["PreparationTime"].ToString());
					}

					// Items are added in the order the query returns them. The statement has no
					// ORDER BY, so callers get no guaranteed sort.
					items.Add(item);
				}

				return items;
			}
			catch (Exception ex)
			{
				// Any exception discards the items already built and returns null. Callers must
				// treat null as a failure and an empty list as no matching items.
				Utils.Log.Write(ex);
				return null;
			}
		}

		/// <summary>
		/// 物品配件复制
		/// </summary>
		/// <param name="fromKeyId">从来的keyid</param>
		/// <param name="toKeyId">由去的keyid</param>
		/// <returns>bool是否成功</returns>
		public bool ItemComplementCopy(string fromKeyId, string toKeyId)
		{
			// The delete runs before the insert-select, so the destination's complements are
			// replaced rather than merged. For example, a source with x and y copied onto a
			// destination holding z leaves the destination with exactly x and y. If both keys are
			// equal, the delete first removes the rows the select would read, and the item ends
			// with none.
			string updateStatement = @"delete from ItemsComplements where ItemKeyId = @p_destinationItem; insert into ItemsComplements (ItemKeyId, ComplementKeyId, ComplementType) select 	@p_destinationItem, 	ComplementKeyId, ComplementType 	from ItemsComplements 	where 		ItemKeyId = @p_sourceItem; ";
			SqliteParameter[] parameters = new SqliteParameter[2];
			parameters[0] = new SqliteParameter("@p_sourceItem", fromKeyId);
			parameters[1] = new SqliteParameter("@p_destinationItem", toKeyId);
			try
			{
				// The helper's result is ignored, so true only means nothing threw. Copying from
				// an item that has no complements still returns true after emptying the
				// destination's list.
				this.ExecuteCommand(updateStatement, parameters);
				return true;
			}
			catch (Exception ex)
			{
				Utils.Log.Write(ex);
				return false;
			}
		}
		/// <summary>
		/// 物品组配件写入
		/// </summary>
		/// <param name="itemGroupComplement">ItemGroupComplementBE</param>
		/// <returns>int是否写入成功是则返回大于0</returns>
		public int ItemGroupComplementInsert(ItemGroupComplementBE itemGroupComplement)
		{
			// Adds one GroupId and ComplementKeyId pair. Nothing here checks whether that pair
			// already exists before inserting.
			SqliteParameter[] parameters = new SqliteParameter[2];
			string insertStatement = "Insert into ItemsGroupsComplements(" +
									"\tGroupId, ComplementKeyId" +
									")" +
									"values(" +
									"\t@p_groupId, @p_complementKeyId);";
			int ret;

			try
			{
				// The parameters are typed explicitly as Int32 and String instead of relying on
				// type inference from the values.
				parameters[0] = new SqliteParameter("@p_groupId", DbType.Int32);
				parameters[0].Value = itemGroupComplement.GroupId;

				parameters[1] = new SqliteParameter("@p_complementKeyId", DbType.String);
				parameters[1].Value = itemGroupComplement.ComplementKeyId;
				// The complement key parameter is given a size of 25, the same value the delete
				// method uses for this key.
				parameters[1].Size = 25;
				// ret carries whatever ExecuteCommand returns, which the summary describes as
				// greater than 0 when the row was written.
				ret = this.ExecuteCommand(insertStatement, parameters);
			}
			catch (Exception ex)
			{
				Utils.Log.Write(ex);
				// Unlike the item query and the copy, an error here is logged and then propagated,
				// so callers need their own exception handling.
				throw ex;
			}

			return ret;
		}

		/// <summary>
		/// 删除物品组配件
		/// </summary>
		/// <param name="itemGroupComplement">ItemGroupComplementBE</param>
		/// <returns>int删除成功返回1</returns>
		public int ItemGroupComplementDelete(ItemGroupComplementBE itemGroupComplement)
		{
			SqliteParameter[] parameters = new SqliteParameter[2];
			// Both GroupId and ComplementKeyId must match, so only that one pairing is removed.
			// The group's other complements and other groups using the same key stay in place.
			string insertStatement = "Delete from ItemsGroupsComplements" +
				"\tWhere" +
				"\t\tGroupId = @p_groupId and ComplementKeyId = @p_complementKeyId;";
			int ret;

			try
			{
				parameters[0] = new SqliteParameter("@p_groupId", DbType.Int32);
				parameters[0].Value = itemGroupComplement.GroupId;

				parameters[1] = new SqliteParameter("@p_complementKeyId", DbType.String);
				parameters[1].Value = itemGroupComplement.ComplementKeyId;
				parameters[1].Size = 25;
				// The count from ExecuteCommand is passed straight back, and the summary treats 1
				// as a successful delete.
				ret = this.ExecuteCommand(insertStatement, parameters);
			}
			catch (Exception ex)
			{
				Utils.Log.Write(ex);
				throw ex;
			}

			return ret;
		}
	
		/// <summary>
		/// 选择一个物品组的配件
		/// </summary>
		/// <returns>string 物品组配件的keyid</returns>
		public List<string> ItemGroupComplementSelect(int itemGroupComplementGroupId)
		{
			List<string> _GroupComplements = new List<string>();
			DataTable resultDataTable;
			SqliteParameter[] parameters = new SqliteParameter[2];
			// ifnull makes a stored null key come back as an empty string, so the returned list
			// can contain "" entries but never null strings.
			string selectrStatement = "select \r\n\t\t\t\t\tifnull(ComplementKeyId,'') as ComplementKeyId\r\n\t\t\t\t          from ItemsGroupsComplements\r\n\t\t\t\t          Where groupId = @p_groupId;";
			try
			{

				parameters[0] = new SqliteParameter("@p_groupId", DbType.Int32);
				parameters[0].Value = itemGroupComplementGroupId;
				// Only the GroupId filter applies, so every complement key assigned to that group
				// is returned, in whatever order the database yields.
				resultDataTable = this.GetDataTable(selectrStatement, parameters);

				// A null table yields an empty list rather than an error, so an empty result alone
				// does not show whether the query ran.
				if (resultDataTable != null)
				{
					for (int i = 0; i < resultDataTable.Rows.Count; i++)
					{
						// The value is read by column position 0, which is the single
						// ComplementKeyId column the select produces.
						_GroupComplements.Add(resultDataTable.Rows[i][0].ToString());
					}
				}
			}
			catch (Exception ex)
			{
				Utils.Log.Write(ex);
				// Query errors are logged and rethrown, so this method returns a list only when
				// the read succeeded.
				throw ex;
			}

			return _GroupComplements;
		}
		#endregion Items Complements
	}
}
