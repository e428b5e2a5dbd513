/*
 * Reads and writes the SQLite tables for item groups and their complement items, using the class's
 * shared GetDataTable and ExecuteCommand helpers. One query lists the items of type 3 that are not
 * yet linked as complements to a given group, and maps each row field by field into an ItemBE,
 * with empty, zero or false defaults for nulls. A second command replaces one group's complement
 * links with a copy of another group's links. A third inserts a full item group row with a sync
 * stamp taken from the current local time. Every failure is logged; the list and copy methods turn
 * failures into null or false, while the insert rethrows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;
using MySql.Data.MySqlClient;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Npgsql;
using NpgsqlTypes;

namespace RalnoRa.Data
{
	public partial class SqliteDA
	{
		#region ItemGroupComplements

		/// <summary>
		/// Builds the list of candidate complements for a group: every Items row with ItemType 3
		/// whose KeyId is not already stored as a ComplementKeyId for that group. Only
		/// itemGroupBE.Id is used. Because the parameter is built before the try block, a null
		/// itemGroupBE throws to the caller instead of being logged. Any error inside the try is
		/// logged and gives null, so callers must tell null (failure) apart from an empty list
		/// (nothing to add).
		/// </summary>
		public List<ItemBE> GetAvaiableConfiguredItemsGroupComplements (ItemGroupBE itemGroupBE)
		{
			SqliteParameter[] paramsContr = new SqliteParameter[] { new SqliteParameter ("@p_groupId", itemGroupBE.Id) };

			List<ItemBE> items = new List<ItemBE> ();

			// The left join against the group's complement keys, followed by "ComplementKeyId is
			// null", keeps only items with no match. For example, if group 7 links keys A and B
			// and the type-3 items have KeyIds A, B and C, only C comes back. An item whose KeyId
			// is null never matches, so it is always included.
			string strcommand = @"select 
 Items.*
 from Items 
 left join 
 (
  select ComplementKeyId from ItemsGroupsComplements where 
   GroupId = @p_groupId
  ) tabx on 
  Items.KeyId = tabx.complementKeyid
 where 
  tabx.ComplementKeyId is null and 
  Items.ItemType = 3; ";

			// Both the query and the row mapping run in this try block, so one row that fails to
			// convert throws away the rows already mapped, and the method returns null.
			try {
				// GetDataTable binds @p_groupId from paramsContr. Items.* must supply every column
				// named below, because DataRow's string indexer throws for an unknown column, and
				// that ends in the catch.
				DataTable dataTable = this.GetDataTable (strcommand, paramsContr);
				for (int i = 0; i < dataTable.Rows.Count; i++) {
					DataRow row = dataTable.Rows [i];
					ItemBE item = new ItemBE ();
					// Id is read without a null check. A DBNull Id turns into an empty string,
					// Convert.ToInt32 rejects it with a FormatException, and the whole call
					// returns null.
					item.Id = Convert.ToInt32 (dataTable.Rows [i] ["Id"].ToString ());
					// Each of the following columns follows the same pattern: test IsNull first,
					// then convert. Text defaults to "", integers and decimals default to 0, and
					// flags default to false, so the returned item never holds null strings for
					// these fields.
					if (!row.IsNull ("KeyId")) {
						item.KeyId = row ["KeyId"].ToString ();
					} else {
						item.KeyId = "";
					}
					if (!row.IsNull ("GroupId")) {
						// Integer columns are converted through their text form with
						// Convert.ToInt32. A stored value such as "2.5" or "abc" throws a
						// FormatException and makes the whole method return null.
						item.GroupId = Convert.ToInt32 (row ["GroupId"].ToString ());
					} else {
						item.GroupId = 0;
					}
					if (!row.IsNull ("Description")) {
						item.Description = row ["Description"].ToString ();
					} else {
						item.Description = "";
					}
					if (!row.IsNull ("ShortName1")) {
						item.ShortName1 = row ["ShortName1"].ToString ();
					} else {
						item.ShortName1 = "";
					}
					if (!row.IsNull ("ShortName2")) {
						item.ShortName2 = row ["ShortName2"].ToString ();
					} else {
						item.ShortName2 = "";
					}

					if (!row.IsNull ("ShortName3")) {
						item.ShortName3 = row ["ShortName3"].ToString ();
					} else {
						item.ShortName3 = "";
					}

					if (!row.IsNull ("ShortName4")) {
						item.ShortName4 = row ["ShortName4"].ToString ();
					} else {
						item.ShortName4 = "";
					}

					if (!row.IsNull ("ShortName5")) {
						item.ShortName5 = row ["ShortName5"].ToString ();
					} else {
						item.ShortName5 = "";
					}

					if (!row.IsNull ("Barcode")) {
						item.Barcode = row ["Barcode"].ToString ();
					} else {
						item.Barcode = "";
					}

					if (!row.IsNull ("RetailPrice1")) {
						// Decimal columns go through StringUtils.StringToDecimal on the text form
						// of the value, rather than a direct cast from the stored type.
						item.RetailPrice1 = StringUtils.StringToDecimal (row ["RetailPrice1"].ToString ());
					} else {
						item.RetailPrice1 = 0;
					}
					if (!row.IsNull ("RetailPrice2")) {
						item.RetailPrice2 = StringUtils.StringToDecimal (row ["RetailPrice2"].ToString ());
					} else {
						item.RetailPrice2 = 0;
					}
					if (!row.IsNull ("RetailPrice3")) {
						item.RetailPrice3 = StringUtils.StringToDecimal (row ["RetailPrice3"].ToString ());
					} else {
						item.RetailPrice3 = 0;
					}
					if (!row.IsNull ("RetailPrice4")) {
						item.RetailPrice4 = StringUtils.StringToDecimal (row ["RetailPrice4"].ToString ());
					} else {
						item.RetailPrice4 = 0;
					}
					if (!row.IsNull ("RetailPrice5")) {
						item.RetailPrice5 = StringUtils.StringToDecimal (row ["RetailPrice5"].ToString ());
					} else {
						item.RetailPrice5 = 0;
					}

					if (!row.IsNull ("Tax1")) {
						// Tax1 to Tax5 are whole numbers here, so a fractional tax value in the
						// table would fail Convert.ToInt32.
						item.Tax1 = Convert.ToInt32 (row ["Tax1"].ToString ());
					} else {
						item.Tax1 = 0;
					}

					if (!row.IsNull ("Tax2")) {
						item.Tax2 = Convert.ToInt32 (row ["Tax2"].ToString ());
					} else {
						item.Tax2 = 0;
					}

					if (!row.IsNull ("Tax3")) {
						item.Tax3 = Convert.ToInt32 (row ["Tax3"].ToString ());
					} else {
						item.Tax3 = 0;
					}

					if (!row.IsNull ("Tax4")) {
						item.Tax4 = Convert.ToInt32 (row ["Tax4"].ToString ());
					} else {
						item.Tax4 = 0;
					}

					if (!row.IsNull ("Tax5")) {
						item.Tax5 = Convert.ToInt32 (row ["Tax5"].ToString ());
					} else {
						item.Tax5 = 0;
					}
					if (!row.IsNull ("ItemType")) {
						item.ItemType = Convert.ToInt32 (row ["ItemType"].ToString ());
					} else {
						item.ItemType = 0;
					}
					if (!row.IsNull ("UnitOfSale")) {
						item.UnitOfSale = Convert.ToInt32 (row ["UnitOfSale"].ToString ());
					} else {
						item.UnitOfSale = 0;
					}
					if (!row.IsNull ("CurrentStock")) {
						item.CurrentStock = StringUtils.StringToDecimal (row ["CurrentStock"].ToString ());
					} else {
						item.CurrentStock = 0;
					}
					if (!row.IsNull ("WarningStock")) {
						item.WarningStock = StringUtils.StringToDecimal (row ["WarningStock"].ToString ());
					} else {
						item.WarningStock = 0;
					}
					if (!row.IsNull ("ReplacementItem")) {
						item.ReplacementItem = row ["ReplacementItem"].ToString ();
					} else {
						item.ReplacementItem = "";
					}
					if (!row.IsNull ("ProductionWarehouse")) {
						item.ProductionWarehouse = Convert.ToInt32 (row ["ProductionWarehouse"].ToString ());
					} else {
						item.ProductionWarehouse = 0;
					}
					if (!row.IsNull ("SaleComission")) {
						item.SaleComission = StringUtils.StringToDecimal (row ["SaleComission"].ToString ());
					} else {
						item.SaleComission = 0;
					}
					if (!row.IsNull ("MaxDiscount")) {
						item.MaxDiscount = StringUtils.StringToDecimal (row ["MaxDiscount"].ToString ());
					} else {
						item.MaxDiscount = 0;
					}
					if (!row.IsNull ("OrdersPrintingOrder")) {
						item.OrdersPrintingOrder = Convert.ToInt32 (row ["OrdersPrintingOrder"].ToString ());
					} else {
						item.OrdersPrintingOrder = 0;
					}
					if (!row.IsNull ("DocumentsPrintingOrder")) {
						item.DocumentsPrintingOrder = Convert.ToInt32 (row ["DocumentsPrintingOrder"].ToString ());
					} else {
						item.DocumentsPrintingOrder = 0;
					}
					if (!row.IsNull ("Printer1")) {
						// A printer flag is true only when the column text is exactly "1". Stored
						// values such as "0", "2" or "True" all map to false. The same rule is
						// used for every boolean column in this mapping.
						item.Printer1 = row ["Printer1"].ToString () == "1" ? true : false;
					} else {
						item.Printer1 = false;
					}
					if (!row.IsNull ("Printer2")) {
						item.Printer2 = row ["Printer2"].ToString () == "1" ? true : false;
					} else {
						item.Printer2 = false;
					}
					if (!row.IsNull ("Printer3")) {
						item.Printer3 = row ["Printer3"].ToString () == "1" ? true : false;
					} else {
						item.Printer3 = false;
					}
					if (!row.IsNull ("Printer4")) {
						item.Printer4 = row ["Printer4"].ToString () == "1" ? true : false;
					} else {
						item.Printer4 = false;
					}
					if (!row.IsNull ("Printer5")) {
						item.Printer5 = row ["Printer5"].ToString () == "1" ? true : false;
					} else {
						item.Printer5 = false;
					}
					if (!row.IsNull ("Printer6")) {
						item.Printer6 = row ["Printer6"].ToString () == "1" ? true : false;
					} else {
						item.Printer6 = false;
					}


					if (!row.IsNull ("Printer7")) {
						item.Printer7 = row ["Printer7"].ToString () == "1" ? true : false;
					} else {
						item.Printer7 = false;
					}
					if (!row.IsNull ("Printer8")) {
						item.Printer8 = row ["Printer8"].ToString () == "1" ? true : false;
					} else {
						item.Printer8 = false;
					}
					if (!row.IsNull ("Printer9")) {
						item.Printer9 = row ["Printer9"].ToString () == "1" ? true : false;
					} else {
						item.Printer9 = false;
					}
					if (!row.IsNull ("Printer10")) {
						item.Printer10 = row ["Printer10"].ToString () == "1" ? true : false;
					} else {
						item.Printer10 = false;
					}
					if (!row.IsNull ("Printer11")) {
						item.Printer11 = row ["Printer11"].ToString () == "1" ? true : false;
					} else {
						item.Printer11 = false;
					}
					if (!row.IsNull ("Printer12")) {
						item.Printer12 = row ["Printer12"].ToString () == "1" ? true : false;
					} else {
						item.Printer12 = false;
					}
					if (!row.IsNull ("Printer13")) {
						item.Printer13 = row ["Printer13"].ToString () == "1" ? true : false;
					} else {
						item.Printer13 = false;
					}
					if (!row.IsNull ("Printer14")) {
						item.Printer14 = row ["Printer14"].ToString () == "1" ? true : false;
					} else {
						item.Printer14 = false;
					}
					if (!row.IsNull ("Printer15")) {
						item.Printer15 = row ["Printer15"].ToString () == "1" ? true : false;
					} else {
						item.Printer15 = false;
					}
					if (!row.IsNull ("Printer16")) {
						item.Printer16 = row ["Printer16"].ToString () == "1" ? true : false;
					} else {
						item.Printer16 = false;
					}
					if (!row.IsNull ("Printer17")) {
						item.Printer17 = row ["Printer17"].ToString () == "1" ? true : false;
					} else {
						item.Printer17 = false;
					}
					if (!row.IsNull ("Printer18")) {
						item.Printer18 = row ["Printer18"].ToString () == "1" ? true : false;
					} else {
						item.Printer18 = false;
					}
					if (!row.IsNull ("Printer19")) {
						item.Printer19 = row ["Printer19"].ToString () == "1" ? true : false;
					} else {
						item.Printer19 = false;
					}
					if (!row.IsNull ("Printer20")) {
						item.Printer20 = row ["Printer20"].ToString () == "1" ? true : false;
					} else {
						item.Printer20 = false;
					}
					if (!row.IsNull ("Remote1")) {
						// Remote1 to Remote5 are read as integers, unlike the Printer columns,
						// which are read as "1" flags.
						item.Remote1 = Convert.ToInt32 (row ["Remote1"].ToString ());
					} else {
						item.Remote1 = 0;
					}
					if (!row.IsNull ("Remote2")) {
						item.Remote2 = Convert.ToInt32 (row ["Remote2"].ToString ());
					} else {
						item.Remote2 = 0;
					}
					if (!row.IsNull ("Remote3")) {
						item.Remote3 = Convert.ToInt32 (row ["Remote3"].ToString ());
					} else {
						item.Remote3 = 0;
					}
					if (!row.IsNull ("Remote4")) {
						item.Remote4 = Convert.ToInt32 (row ["Remote4"].ToString ());
					} else {
						item.Remote4 = 0;
					}
					if (!row.IsNull ("Remote5")) {
						item.Remote5 = Convert.ToInt32 (row ["Remote5"].ToString ());
					} else {
						item.Remote5 = 0;
					}
					if (!row.IsNull ("StockControl")) {
						item.StockControl = row ["StockControl"].ToString () == "1" ? true : false;
					} else {
						item.StockControl = false;
					}
					if (!row.IsNull ("ReplacementReports")) {
						// The column is named ReplacementReports but fills the property
						// ReplacementReportsIncluded. The group insert below writes a column named
						// ReplacementReportsIncluded, so the two tables use different names for
						// this value.
						item.ReplacementReportsIncluded = row ["ReplacementReports"].ToString () == "1" ? true : false;
					} else {
						item.ReplacementReportsIncluded = false;
					}
					if (!row.IsNull ("Calories")) {
						// Calories, Proteins, Fats and CarbonHydrates are decimals parsed in the
						// same way as the prices, and default to 0 when null.
						item.Calories = StringUtils.StringToDecimal (row ["Calories"].ToString ());
					} else {
						item.Calories = 0;
					}
					if (!row.IsNull ("Proteins")) {
						item.Proteins = StringUtils.StringToDecimal (row ["Proteins"].ToString ());
					} else {
						item.Proteins = 0;
					}
					if (!row.IsNull ("Fats")) {
						item.Fats = StringUtils.StringToDecimal (row ["Fats"].ToString ());
					} else {
						item.Fats = 0;
					}
					if (!row.IsNull ("CarbonHydrates")) {
						item.CarbonHydrates = StringUtils.StringToDecimal (row ["CarbonHydrates"].ToString ());
					} else {
						item.CarbonHydrates = 0;
					}
					if (!row.IsNull ("Image")) {
						item.Image = row ["Image"].ToString ();
					} else {
						item.Image = "";
					}
					if (!row.IsNull ("Video")) {
						item.Video = row ["Video"].ToString ();
					} else {
						item.Video = "";
					}
					if (!row.IsNull ("ExtraDescription")) {
						item.ExtraDescription = row ["ExtraDescription"].ToString ();
					} else {
						item.ExtraDescription = "";
					}
					if (!row.IsNull ("RequiresQuantity")) {
						item.RequiresQuantity = row ["RequiresQuantity"].ToString () == "1" ? true : false;
					} else {
						item.RequiresQuantity = false;
					}
					if (!row.IsNull ("QuantityFromBalance")) {
						item.QuantityFromBalance = row ["QuantityFromBalance"].ToString () == "1" ? true : false;
					} else {
						item.QuantityFromBalance = false;
					}
					if (!row.IsNull ("BarcodeType")) {
						// BarcodeType is an integer code, read as text and converted, with 0 when
						// null.
						item.BarcodeType = Convert.ToInt32 (row ["BarcodeType"].ToString ());
					} else {
						item.BarcodeType = 0;
					}
					if (!row.IsNull ("ServiceTxAuto")) {
						item.ServiceTxAuto = row ["ServiceTxAuto"].ToString () == "1" ? true : false;
					} else {
						item.ServiceTxAuto = false;
					}
					if (!row.IsNull ("GroupOnOrders")) {
						item.GroupOnOrders = row ["GroupOnOrders"].ToString () == "1" ? true : false;
					} else {
						item.GroupOnOrders = false;
					}
					if (!row.IsNull ("PurchasePrice")) {
						item.PurchasePrice = StringUtils.StringToDecimal (row ["PurchasePrice"].ToString ());
					} else {
						item.PurchasePrice = 0;
					}
					if (!row.IsNull ("LocalPrinting")) {
						item.LocalPrinting = row ["LocalPrinting"].ToString () == "1" ? true : false;
					} else {
						item.LocalPrinting = false;
					}
					if (!row.IsNull ("GroupOnKitchen")) {
						item.GroupOnKitchen = row ["GroupOnKitchen"].ToString () == "1" ? true : false;
					} else {
						item.GroupOnKitchen = false;
					}
					if (!row.IsNull ("AskingPrice")) {
						item.AskingPrice = row ["AskingPrice"].ToString () == "1" ? true : false;
					} else {
						item.AskingPrice = false;
					}
					if (!row.IsNull ("NotMinConsumption")) {
						item.NotMinConsumption = row ["NotMinConsumption"].ToString () == "1" ? true : false;
					} else {
						item.NotMinConsumption = false;
					}
					// PreparationTime has no else branch. When the column is null, the property
					// keeps whatever value a new ItemBE starts with instead of being set
					// explicitly.
					if (!row.IsNull ("PreparationTime")) {
						item.PreparationTime = StringUtils.StringToDecimal (row ["PreparationTime"].ToString ());
					}

					// Items are added in the order the query returns them; the SQL has no ORDER
					// BY, so that order is not fixed.
					items.Add (item);
				}

				// A group that already links every type-3 item, or an Items table with no type-3
				// rows, gives an empty list rather than null.
				return items;
			} catch (Exception ex) {
				Log.Write (ex);
				return null;
			}
		}

		/// <summary>
		/// Replaces the complement links of toItemGroupId with a copy of the links of
		/// fromItemGroupId. For example, if source 3 links A and B and destination 5 links C, then
		/// 5 ends up with A and B, and C is gone. It returns true when ExecuteCommand does not
		/// throw, and false after logging an exception.
		/// </summary>
		public bool ItemGroupComplementCopy (int fromItemGroupId, int toItemGroupId)
		{
			// The delete must run before the insert, or the destination would keep its old links
			// alongside the copies. When both ids are equal, the delete empties that group first,
			// so the insert finds nothing to copy and the group ends with no complements.
			string sql = @"delete from ItemsGroupsComplements where groupId = @p_destinationItem;
			insert into ItemsGroupsComplements (groupId, ComplementKeyId)
			select 
			@p_destinationItem, 
			ComplementKeyId 
			from ItemsGroupsComplements 
			where 
				groupId = @p_sourceItem; ";

			// Only two parameters are bound, although @p_destinationItem appears twice in the SQL.
			// The names must match the placeholders exactly, because the values are bound by name,
			// not by position.
			SqliteParameter[] parameters = new SqliteParameter[2];
			parameters [0] = new SqliteParameter ("@p_sourceItem", fromItemGroupId);
			parameters [1] = new SqliteParameter ("@p_destinationItem", toItemGroupId);

			try {
				this.ExecuteCommand (sql, parameters);
				// Success does not depend on how many rows were copied. A source group with no
				// links still returns true, and it leaves the destination with no links.
				return true;
			} catch (Exception ex) {
				Log.Write (ex);
				return false;
			}
		}

		#endregion


		#region ItemGroup

		/// <summary>
		/// Inserts one ItemsGroups row from an ItemGroupBE, including the Id the caller supplies,
		/// and returns whatever ExecuteCommand returns. Unlike the two methods above, it logs an
		/// exception and then rethrows it, so callers must handle failures themselves.
		/// </summary>
		public int ItemGroupInsert (ItemGroupBE itemGroup)
		{
			SqliteParameter[] parameters;
			// The array has fifty slots, and the try block fills indices 0 to 49 in sequence.
			// Resizing the array or skipping an index would leave a null entry in what is passed
			// to ExecuteCommand.
			parameters = new SqliteParameter[50];

			// The column list and the values list are matched by position. A column added or moved
			// in one list must be moved in the other at the same place, and every @p_ placeholder
			// needs a parameter with the same name in the array.
			string strcommand = @"Insert into ItemsGroups(
			     Id, 
			     IdParent, 
			     ParentOrder, 
			     Description, 
			     ItemType, 
			     SaleComission, 
			     MaxDiscount
			    , OrdersPrintingOrder, 
			     DocumentsPrintingOrder, 
			     ReplacementReportsIncluded, 
			     Printer1, 
			     Printer2, 
			     Printer3
			    , Printer4, 
			     Printer5, 
			     Printer6, 
			     Printer7, 
			     Printer8, 
			     Printer9, 
			     Printer10, 
			     Printer11, 
			     Printer12, 
			     Printer13
			    , Printer14, 
			     Printer15, 
			     Printer16, 
			     Printer17, 
			     Printer18, 
			     Printer19, 
			     Printer20, 
			     Remote1, 
			     Remote2, 
			     Remote3
			    , Remote4, 
			     Remote5, 
			     StockControl, 
			     Calories, 
			     Proteins, 
			     Fats, 
			     CarbonHydrates, 
			     Image, 
			     Video, 
			     ExtraDescription, 
			     SyncStamp,
			     VisibleOnFAMIX, 
			     VisibleOnAUTOPLU, 
			     VisibleOnDELIVERY
			     , VisibleOnMobile )
			values(
			     @p_id, 
			     @p_idParent, 
			     @p_parentOrder, 
			     @p_description, 
			     @p_itemType, 
			     @p_saleComission
			    , @p_maxDiscount, 
			     @p_ordersPrintingOrder, 
			     @p_documentsPrintingOrder, 
			     @p_replacementReportsIncluded, 
			     @p_printer1
			    , @p_printer2, 
			     @p_printer3, 
			     @p_printer4, 
			     @p_printer5, 
			     @p_printer6, 
			     @p_printer7, 
			     @p_printer8, 
			     @p_printer9
			    , @p_printer10, 
			     @p_printer11, 
			     @p_printer12, 
			     @p_printer13, 
			     @p_printer14, 
			     @p_printer15, 
			     @p_printer16, 
			     @p_printer17
			    , @p_printer18, 
			     @p_printer19, 
			     @p_printer20, 
			     @p_remote1, 
			     @p_remote2, 
			     @p_remote3, 
			     @p_remote4, 
			     @p_remote5
			    , @p_stockControl, 
			     @p_calories, 
			     @p_proteins, 
			     @p_fats, 
			     @p_carbonHydrates, 
			     @p_image, 
			     @p_video, 
			     @p_extraDescription, 
			     @p_syncStamp,@p_visibleOnFAMIX, 
			     @p_visibleOnAUTOPLU, 
			     @p_VisibleOnDELIVERY
			     , @p_visibleOnMobile );";

			try {
				// Each parameter is created with an explicit DbType and then given its value. The
				// index order follows the SQL lists, except at slots 5 and 6.
				parameters [0] = new SqliteParameter ("@p_id", DbType.Int32);
				parameters [0].Value = itemGroup.Id;
				parameters [1] = new SqliteParameter ("@p_idParent", DbType.Int32);
				parameters [1].Value = itemGroup.IdParent;
				parameters [2] = new SqliteParameter ("@p_parentOrder", DbType.Int32);
				parameters [2].Value = itemGroup.ParentOrder;
				parameters [3] = new SqliteParameter ("@p_description", DbType.String);
				parameters [3].Value = itemGroup.Description;
				// Size is set only on the description, the commission and discount decimals, and
				// the four nutrition decimals; the other parameters leave it unset.
				parameters [3].Size = 30;
				parameters [4] = new SqliteParameter ("@p_itemType", DbType.Int32);
				parameters [4].Value = itemGroup.ItemType;
				parameters [5] = new SqliteParameter ("@p_unitOfSale", DbType.Int32);
				parameters [5].Value = itemGroup.UnitOfSale;
				parameters [6] = new SqliteParameter ("@p_productionWarehouse", DbType.Int32);
				parameters [6].Value = itemGroup.ProductionWarehouse;
				parameters [7] = new SqliteParameter ("@p_saleComission", DbType.Decimal);
				parameters [7].Value = itemGroup.SaleComission;
				parameters [7].Size = 3;
				parameters [8] = new SqliteParameter ("@p_maxDiscount", DbType.Decimal);
				parameters [8].Value = itemGroup.MaxDiscount;
				parameters [8].Size = 3;
				parameters [9] = new SqliteParameter ("@p_ordersPrintingOrder", DbType.Int32);
				parameters [9].Value = itemGroup.OrdersPrintingOrder;
				parameters [10] = new SqliteParameter ("@p_documentsPrintingOrder", DbType.Int32);
				parameters [10].Value = itemGroup.DocumentsPrintingOrder;
				// Boolean properties are bound with DbType.Boolean, while the item reader above
				// treats a stored flag as true only when its text is "1".
				parameters [11] = new SqliteParameter ("@p_replacementReportsIncluded", DbType.Boolean);
				parameters [11].Value = itemGroup.ReplacementReportsIncluded;
				parameters [12] = new SqliteParameter ("@p_printer1", DbType.Boolean);
				parameters [12].Value = itemGroup.Printer1;
				parameters [13] = new SqliteParameter ("@p_printer2", DbType.Boolean);
				parameters [13].Value = itemGroup.Printer2;
				parameters [14] = new SqliteParameter ("@p_printer3", DbType.Boolean);
				parameters [14].Value = itemGroup.Printer3;
				parameters [15] = new SqliteParameter ("@p_printer4", DbType.Boolean);
				parameters [15].Value = itemGroup.Printer4;
				parameters [16] = new SqliteParameter ("@p_printer5", DbType.Boolean);
				parameters [16].Value = itemGroup.Printer5;
				parameters [17] = new SqliteParameter ("@p_printer6", DbType.Boolean);
				parameters [17].Value = itemGroup.Printer6;
				parameters [18] = new SqliteParameter ("@p_printer7", DbType.Boolean);
				parameters [18].Value = itemGroup.Printer7;
				parameters [19] = new SqliteParameter ("@p_printer8", DbType.Boolean);
				parameters [19].Value = itemGroup.Printer8;
				parameters [20] = new SqliteParameter ("@p_printer9", DbType.Boolean);
				parameters [20].Value = itemGroup.Printer9;
				parameters [21] = new SqliteParameter ("@p_printer10", DbType.Boolean);
				parameters [21].Value = itemGroup.Printer10;
				parameters [22] = new SqliteParameter ("@p_printer11", DbType.Boolean);
				parameters [22].Value = itemGroup.Printer11;
				parameters [23] = new SqliteParameter ("@p_printer12", DbType.Boolean);
				parameters [23].Value = itemGroup.Printer12;
				parameters [24] = new SqliteParameter ("@p_printer13", DbType.Boolean);
				parameters [24].Value = itemGroup.Printer13;
				parameters [25] = new SqliteParameter ("@p_printer14", DbType.Boolean);
				parameters [25].Value = itemGroup.Printer14;
				parameters [26] = new SqliteParameter ("@p_printer15", DbType.Boolean);
				parameters [26].Value = itemGroup.Printer15;
				parameters [27] = new SqliteParameter ("@p_printer16", DbType.Boolean);
				parameters [27].Value = itemGroup.Printer16;
				parameters [28] = new SqliteParameter ("@p_printer17", DbType.Boolean);
				parameters [28].Value = itemGroup.Printer17;
				parameters [29] = new SqliteParameter ("@p_printer18", DbType.Boolean);
				parameters [29].Value = itemGroup.Printer18;
				parameters [30] = new SqliteParameter ("@p_printer19", DbType.Boolean);
				parameters [30].Value = itemGroup.Printer19;
				parameters [31] = new SqliteParameter ("@p_printer20", DbType.Boolean);
				parameters [31].Value = itemGroup.Printer20;
				parameters [32] = new SqliteParameter ("@p_remote1", DbType.Int32);
				parameters [32].Value = itemGroup.Remote1;
				parameters [33] = new SqliteParameter ("@p_remote2", DbType.Int32);
				parameters [33].Value = itemGroup.Remote2;
				parameters [34] = new SqliteParameter ("@p_remote3", DbType.Int32);
				parameters [34].Value = itemGroup.Remote3;
				parameters [35] = new SqliteParameter ("@p_remote4", DbType.Int32);
				parameters [35].Value = itemGroup.Remote4;
				parameters [36] = new SqliteParameter ("@p_remote5", DbType.Int32);
				parameters [36].Value = itemGroup.Remote5;
				parameters [37] = new SqliteParameter ("@p_stockControl", DbType.Boolean);
				parameters [37].Value = itemGroup.StockControl;
				parameters [38] = new SqliteParameter ("@p_calories", DbType.Decimal);
				parameters [38].Value = itemGroup.Calories;
				parameters [38].Size = 12;
				parameters [39] = new SqliteParameter ("@p_proteins", DbType.Decimal);
				parameters [39].Value = itemGroup.Proteins;
				parameters [39].Size = 12;
				parameters [40] = new SqliteParameter ("@p_fats", DbType.Decimal);
				parameters [40].Value = itemGroup.Fats;
				parameters [40].Size = 12;
				parameters [41] = new SqliteParameter ("@p_carbonHydrates", DbType.Decimal);
				parameters [41].Value = itemGroup.CarbonHydrates;
				parameters [41].Size = 12;
				parameters [42] = new SqliteParameter ("@p_image", DbType.String);
				parameters [42].Value = itemGroup.Image;
				parameters [43] = new SqliteParameter ("@p_video", DbType.String);
				parameters [43].Value = itemGroup.Video;
				parameters [44] = new SqliteParameter ("@p_extraDescription", DbType.String);
				parameters [44].Value = itemGroup.ExtraDescription;
				// SyncStamp is not read from itemGroup. Each insert stamps the row with
				// DateTime.Now, which is local time, at the moment the parameter is built.
				parameters [45] = new SqliteParameter ("@p_syncStamp", DbType.DateTime);
				parameters [45].Value = DateTime.Now;
				parameters [46] = new SqliteParameter ("@p_visibleOnFAMIX", DbType.Boolean);
				parameters [46].Value = itemGroup.VisibleOnFAMIX;
				parameters [47] = new SqliteParameter ("@p_visibleOnAUTOPLU", DbType.Boolean);
				parameters [47].Value = itemGroup.VisibleOnAUTOPLU;
				parameters [48] = new SqliteParameter ("@p_VisibleOnDELIVERY", DbType.Boolean);
				parameters [48].Value = itemGroup.VisibleOnDELIVERY;
				parameters [49] = new SqliteParameter ("@p_VisibleOnMobile", DbType.Boolean);
				parameters [49].Value = itemGroup.VisibleOnMobile;




				// Returns the result of ExecuteCommand for the insert. A failure, such as a
				// duplicate Id, reaches the catch below.
				return this.ExecuteCommand (strcommand, parameters);
			} catch (Exception ex) {
				Log.Write (ex);
				// Using "throw ex" rethrows the same exception object, but the stack trace callers
				// see starts here instead of at the original throw point.
				throw ex;
			}
		}

		#endregion
	}
}
