/*
 * Reads and writes the links between items and their complements in the MySQL database. Both
 * lookup methods run one parameterized SELECT through GetDataTable and turn each Items row into an
 * ItemBE column by column, with nulls becoming empty strings or zero. If anything throws, they log
 * it and return null, so null means failure and an empty list means no matches. ItemComplementCopy
 * replaces one item's complement rows with another item's in a single ExecuteCommand batch and
 * reports the outcome as a bool. ItemGroupComplementInsert adds one group-to-complement row and,
 * unlike the others, logs and rethrows on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RalnoRa.Utils;
using RalnoRa.Entities;
using MySql.Data.MySqlClient;
using System.Linq.Expressions;
using System.Transactions;

namespace RalnoRa.Data
{
	public partial class MySqlDA
	{
        /// <summary>
        /// Returns the items that can still be added as complements of itemBE. These are items of
        /// ItemType 3 or 8, other than itemBE itself, that are not yet listed as a complement of it
        /// in ItemsComplements. For example, if items A, B, C and D are all type 3 and A already
        /// has complements B and C, calling this with A returns only D. Callers must check for
        /// null, which signals a logged failure, separately from an empty list.
        /// </summary>
        public List<ItemBE> GetAvaiableItemComplement(ItemBE itemBE)
        {
            MySqlParameter[] parms = new MySqlParameter[1];

            List<ItemBE> list = new List<ItemBE>();

			string sqlSelect = @"select 	* 	from Items 	where 		(ItemType = 3 or ItemType = 8) and 		KeyId != @p_itemKeyId and 		KeyId not in (select complementKeyId from ItemsComplements where ItemKeyId = @p_itemKeyId); ";
            
            // The one parameter is used twice in the query, for the self-exclusion and inside the
            // subquery. This line runs before the try block, so a null itemBE throws straight to
            // the caller instead of being logged.
            parms[0] = new MySqlParameter("@p_itemKeyId", itemBE.KeyId);

            try
            {
                // The whole result set is loaded into a DataTable before any mapping starts. A
                // query error surfaces here and is handled by the catch below.
                DataTable dtItems = GetDataTable(sqlSelect, parms);

				for (int i = 0; i < dtItems.Rows.Count; i++)
				{
					DataRow dataRow = dtItems.Rows[i];
					ItemBE item = new ItemBE();
					// Id is the only column read without a null check. A null Id turns into an
					// empty string, and Convert.ToInt32 throws FormatException on it. The catch
					// then makes the entire call return null rather than skipping that row.
					item.Id = Convert.ToInt32(dtItems.Rows[i]["Id"].ToString());
					// Each column follows the same rule: a non-null value is converted to text and
					// parsed, and a null value becomes "" for text fields or 0 for numeric ones.
					// Integer columns go through Convert.ToInt32 on the text, so a value like
					// "3.5" throws and fails the whole call.
					if (!dataRow.IsNull("KeyId")) item.KeyId = dataRow["KeyId"].ToString(); else item.KeyId = "";
					if (!dataRow.IsNull("GroupId")) item.GroupId = Convert.ToInt32(dataRow["GroupId"].ToString()); else item.GroupId = 0;
					if (!dataRow.IsNull("Description")) item.Description = dataRow["Description"].ToString(); else item.Description = "";
					if (!dataRow.IsNull("ShortName1")) item.ShortName1 = dataRow["ShortName1"].ToString(); else item.ShortName1 = "";
					if (!dataRow.IsNull("ShortName2")) item.ShortName2 = dataRow["ShortName2"].ToString(); else item.ShortName2 = "";
					if (!dataRow.IsNull("ShortName3")) item.ShortName3 = dataRow["ShortName3"].ToString(); else item.ShortName3 = "";
					if (!dataRow.IsNull("ShortName4")) item.ShortName4 = dataRow["ShortName4"].ToString(); else item.ShortName4 = "";
					if (!dataRow.IsNull("ShortName5")) item.ShortName5 = dataRow["ShortName5"].ToString(); else item.ShortName5 = "";
					if (!dataRow.IsNull("Barcode")) item.Barcode = dataRow["Barcode"].ToString(); else item.Barcode = "";
					// Decimal columns are parsed from their text form by
					// StringUtils.StringToDecimal, not read as typed values.
					if (!dataRow.IsNull("RetailPrice1")) item.RetailPrice1 = StringUtils.StringToDecimal(dataRow["RetailPrice1"].ToString()); else item.RetailPrice1 = 0;
					if (!dataRow.IsNull("RetailPrice2")) item.RetailPrice2 = StringUtils.StringToDecimal(dataRow["RetailPrice2"].ToString()); else item.RetailPrice2 = 0;
					if (!dataRow.IsNull("RetailPrice3")) item.RetailPrice3 = StringUtils.StringToDecimal(dataRow["RetailPrice3"].ToString()); else item.RetailPrice3 = 0;
					if (!dataRow.IsNull("RetailPrice4")) item.RetailPrice4 = StringUtils.StringToDecimal(dataRow["RetailPrice4"].ToString()); else item.RetailPrice4 = 0;
					if (!dataRow.IsNull("RetailPrice5")) item.RetailPrice5 = StringUtils.StringToDecimal(dataRow["RetailPrice5"].ToString()); else item.RetailPrice5 = 0;
					if (!dataRow.IsNull("Tax1")) item.Tax1 = Convert.ToInt32(dataRow["Tax1"].ToString()); else item.Tax1 = 0;
					if (!dataRow.IsNull("Tax2")) item.Tax2 = Convert.ToInt32(dataRow["Tax2"].ToString()); else item.Tax2 = 0;
					if (!dataRow.IsNull("Tax3")) item.Tax3 = Convert.ToInt32(dataRow["Tax3"].ToString()); else item.Tax3 = 0;
					if (!dataRow.IsNull("Tax4")) item.Tax4 = Convert.ToInt32(dataRow["Tax4"].ToString()); else item.Tax4 = 0;
					if (!dataRow.IsNull("Tax5")) item.Tax5 = Convert.ToInt32(dataRow["Tax5"].ToString()); else item.Tax5 = 0;
					if (!dataRow.IsNull("ItemType")) item.ItemType = Convert.ToInt32(dataRow["ItemType"].ToString()); else item.ItemType = 0;
					if (!dataRow.IsNull("UnitOfSale")) item.UnitOfSale = Convert.ToInt32(dataRow["UnitOfSale"].ToString()); else item.UnitOfSale = 0;
					if (!dataRow.IsNull("CurrentStock")) item.CurrentStock = StringUtils.StringToDecimal(dataRow["CurrentStock"].ToString()); else item.CurrentStock = 0;
					if (!dataRow.IsNull("WarningStock")) item.WarningStock = StringUtils.StringToDecimal(dataRow["WarningStock"].ToString()); else item.WarningStock = 0;
					if (!dataRow.IsNull("ReplacementItem")) item.ReplacementItem = dataRow["ReplacementItem"].ToString(); else item.ReplacementItem = "";
					if (!dataRow.IsNull("ProductionWarehouse")) item.ProductionWarehouse = Convert.ToInt32(dataRow["ProductionWarehouse"].ToString()); else item.ProductionWarehouse = 0;
					if (!dataRow.IsNull("SaleComission")) item.SaleComission = StringUtils.StringToDecimal(dataRow["SaleComission"].ToString()); else item.SaleComission = 0;
					if (!dataRow.IsNull("MaxDiscount")) item.MaxDiscount = StringUtils.StringToDecimal(dataRow["MaxDiscount"].ToString()); else item.MaxDiscount = 0;
					if (!dataRow.IsNull("OrdersPrintingOrder")) item.OrdersPrintingOrder = Convert.ToInt32(dataRow["OrdersPrintingOrder"].ToString()); else item.OrdersPrintingOrder = 0;
					if (!dataRow.IsNull("DocumentsPrintingOrder")) item.DocumentsPrintingOrder = Convert.ToInt32(dataRow["DocumentsPrintingOrder"].ToString()); else item.DocumentsPrintingOrder = 0;
					// Boolean columns, here and further down, have no else branch. When the column
					// is null, the property keeps whatever value a newly constructed ItemBE
					// already has.
					if (!dataRow.IsNull("Printer1")) item.Printer1 = DbUtil.GetBoolean(dataRow["Printer1"]);
					if (!dataRow.IsNull("Printer2")) item.Printer2 = DbUtil.GetBoolean(dataRow["Printer2"]);
					if (!dataRow.IsNull("Printer3")) item.Printer3 = DbUtil.GetBoolean(dataRow["Printer3"]);
					if (!dataRow.IsNull("Printer4")) item.Printer4 = DbUtil.GetBoolean(dataRow["Printer4"]);
					if (!dataRow.IsNull("Printer5")) item.Printer5 = DbUtil.GetBoolean(dataRow["Printer5"]);
					if (!dataRow.IsNull("Printer6")) item.Printer6 = DbUtil.GetBoolean(dataRow["Printer6"]);
					if (!dataRow.IsNull("Printer7")) item.Printer7 = DbUtil.GetBoolean(dataRow["Printer7"]);
					if (!dataRow.IsNull("Printer8")) item.Printer8 = DbUtil.GetBoolean(dataRow["Printer8"]);
					if (!dataRow.IsNull("Printer9")) item.Printer9 = DbUtil.GetBoolean(dataRow["Printer9"]);
					if (!dataRow.IsNull("Printer10")) item.Printer10 = DbUtil.GetBoolean(dataRow["Printer10"]);
					if (!dataRow.IsNull("Printer11")) item.Printer11 = DbUtil.GetBoolean(dataRow["Printer11"]);
					if (!dataRow.IsNull("Printer12")) item.Printer12 = DbUtil.GetBoolean(dataRow["Printer12"]);
					if (!dataRow.IsNull("Printer13")) item.Printer13 = DbUtil.GetBoolean(dataRow["Printer13"]);
					if (!dataRow.IsNull("Printer14")) item.Printer14 = DbUtil.GetBoolean(dataRow["Printer14"]);
					if (!dataRow.IsNull("Printer15")) item.Printer15 = DbUtil.GetBoolean(dataRow["Printer15"]);
					if (!dataRow.IsNull("Printer16")) item.Printer16 = DbUtil.GetBoolean(dataRow["Printer16"]);
					if (!dataRow.IsNull("Printer17")) item.Printer17 = DbUtil.GetBoolean(dataRow["Printer17"]);
					if (!dataRow.IsNull("Printer18")) item.Printer18 = DbUtil.GetBoolean(dataRow["Printer18"]);
					if (!dataRow.IsNull("Printer19")) item.Printer19 = DbUtil.GetBoolean(dataRow["Printer19"]);
					if (!dataRow.IsNull("Printer20")) item.Printer20 = DbUtil.GetBoolean(dataRow["Printer20"]);
					if (!dataRow.IsNull("Remote1")) item.Remote1 = Convert.ToInt32(dataRow["Remote1"].ToString()); else item.Remote1 = 0;
					if (!dataRow.IsNull("Remote2")) item.Remote2 = Convert.ToInt32(dataRow["Remote2"].ToString()); else item.Remote2 = 0;
					if (!dataRow.IsNull("Remote3")) item.Remote3 = Convert.ToInt32(dataRow["Remote3"].ToString()); else item.Remote3 = 0;
					if (!dataRow.IsNull("Remote4")) item.Remote4 = Convert.ToInt32(dataRow["Remote4"].ToString()); else item.Remote4 = 0;
					if (!dataRow.IsNull("Remote5")) item.Remote5 = Convert.ToInt32(dataRow["Remote5"].ToString()); else item.Remote5 = 0;
					if (!dataRow.IsNull("StockControl")) item.StockControl = DbUtil.GetBoolean(dataRow["StockControl"]);
					// The column is named ReplacementReports but the property is
					// ReplacementReportsIncluded. Keep this pairing in mind when renaming either
					// one.
					if (!dataRow.IsNull("ReplacementReports")) item.ReplacementReportsIncluded = DbUtil.GetBoolean(dataRow["ReplacementReports"]);
					if (!dataRow.IsNull("Calories")) item.Calories = StringUtils.StringToDecimal(dataRow["Calories"].ToString()); else item.Calories = 0;
					if (!dataRow.IsNull("Proteins")) item.Proteins = StringUtils.StringToDecimal(dataRow["Proteins"].ToString()); else item.Proteins = 0;
					if (!dataRow.IsNull("Fats")) item.Fats = StringUtils.StringToDecimal(dataRow["Fats"].ToString()); else item.Fats = 0;
					if (!dataRow.IsNull("CarbonHydrates")) item.CarbonHydrates = StringUtils.StringToDecimal(dataRow["CarbonHydrates"].ToString()); else item.CarbonHydrates = 0;
					if (!dataRow.IsNull("Image")) item.Image = dataRow["Image"].ToString(); else item.Image = "";
					if (!dataRow.IsNull("Video")) item.Video = dataRow["Video"].ToString(); else item.Video = "";
					if (!dataRow.IsNull("ExtraDescription")) item.ExtraDescription = dataRow["ExtraDescription"].ToString(); else item.ExtraDescription = "";
					if (!dataRow.IsNull("RequiresQuantity")) item.RequiresQuantity = DbUtil.GetBoolean(dataRow["RequiresQuantity"]);
					if (!dataRow.IsNull("QuantityFromBalance")) item.QuantityFromBalance = DbUtil.GetBoolean(dataRow["QuantityFromBalance"]);
					if (!dataRow.IsNull("BarcodeType")) item.BarcodeType = Convert.ToInt32(dataRow["BarcodeType"].ToString()); else item.BarcodeType = 0;
					if (!dataRow.IsNull("ServiceTxAuto")) item.ServiceTxAuto = DbUtil.GetBoolean(dataRow["ServiceTxAuto"]);
					if (!dataRow.IsNull("GroupOnOrders")) item.GroupOnOrders = DbUtil.GetBoolean(dataRow["GroupOnOrders"]);
					if (!dataRow.IsNull("PurchasePrice")) item.PurchasePrice = StringUtils.StringToDecimal(dataRow["PurchasePrice"].ToString()); else item.PurchasePrice = 0;
					if (!dataRow.IsNull("LocalPrinting")) item.LocalPrinting = DbUtil.GetBoolean(dataRow["LocalPrinting"]);
					if (!dataRow.IsNull("GroupOnKitchen")) item.GroupOnKitchen = DbUtil.GetBoolean(dataRow["GroupOnKitchen"]);
					if (!dataRow.IsNull("AskingPrice")) item.AskingPrice = DbUtil.GetBoolean(dataRow["AskingPrice"]);
					if (!dataRow.IsNull("NotMinConsumption")) item.NotMinConsumption = DbUtil.GetBoolean(dataRow["NotMinConsumption"]);
					// PreparationTime also has no else branch, so a null keeps the ItemBE default
					// instead of being set to 0 explicitly.
					if (!dataRow.IsNull("PreparationTime")) item.PreparationTime = StringUtils.StringToDecimal(dataRow["PreparationTime"].ToString());

					// Items are added in the row order of the DataTable. The query has no ORDER
					// BY, so that order is whatever the server returns.
					list.Add(item);
				}

                // An empty list is returned when no row matches. Null is reserved for the failure
                // path below.
                return list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Any exception, including a parse failure on a single row, discards the partly
                // filled list and yields null.
                return null;
            }
        }

		/// <summary>
		/// Returns every item that already has at least one row as ItemKeyId in ItemsComplements,
		/// leaving out itemBE itself. There is no ItemType filter, unlike the method above. For
		/// example, with rows (A,X), (A,Y) and (B,X), a call with C returns A and B once each, and
		/// a call with A returns only B. It has the same null-on-failure contract as the method
		/// above.
		/// </summary>
		public List<ItemBE> GetAvaiableConfiguredItemsComplements(ItemBE itemBE)
        {
            MySqlParameter[] parms = new MySqlParameter[1];

            List<ItemBE> list = new List<ItemBE>();

			// The DISTINCT derived table collapses an item's many complement rows to one key.
			// Without it, the inner join would repeat an item once per complement row, so A would
			// appear twice in the example above.
			string sqlSelect = @"select 	Items.* 	from Items 	inner join (select distinct ItemKeyId from ItemsComplements) comp on 		Items.KeyId = comp.ItemKeyId 	where 		Items.KeyId <> @p_itemKeyId ";

			// This parameter is bound before the try block, so a null itemBE throws to the caller
			// unlogged.
			parms[0] = new MySqlParameter("@p_itemKeyId", itemBE.KeyId);

            try
            {
                DataTable dtItems = GetDataTable(sqlSelect, parms);

				for (int i = 0; i < dtItems.Rows.Count; i++)
				{
					DataRow dataRow = dtItems.Rows[i];
					ItemBE item = new ItemBE();
					// This row mapping matches the one in GetAvaiableItemComplement line for line.
					// A column added to or changed in one must be changed in the other, or the two
					// lists will hold differently filled ItemBE objects.
					item.Id = Convert.ToInt32(dtItems.Rows[i]["Id"].ToString());
					if (!dataRow.IsNull("KeyId")) item.KeyId = dataRow["KeyId"].ToString(); else item.KeyId = "";
					if (!dataRow.IsNull("GroupId")) item.GroupId = Convert.ToInt32(dataRow["GroupId"].ToString()); else item.GroupId = 0;
					if (!dataRow.IsNull("Description")) item.Description = dataRow["Description"].ToString(); else item.Description = "";
					if (!dataRow.IsNull("ShortName1")) item.ShortName1 = dataRow["ShortName1"].ToString(); else item.ShortName1 = "";
					if (!dataRow.IsNull("ShortName2")) item.ShortName2 = dataRow["ShortName2"].ToString(); else item.ShortName2 = "";
					if (!dataRow.IsNull("ShortName3")) item.ShortName3 = dataRow["ShortName3"].ToString(); else item.ShortName3 = "";
					if (!dataRow.IsNull("ShortName4")) item.ShortName4 = dataRow["ShortName4"].ToString(); else item.ShortName4 = "";
					if (!dataRow.IsNull("ShortName5")) item.ShortName5 = dataRow["ShortName5"].ToString(); else item.ShortName5 = "";
					if (!dataRow.IsNull("Barcode")) item.Barcode = dataRow["Barcode"].ToString(); else item.Barcode = "";
					if (!dataRow.IsNull("RetailPrice1")) item.RetailPrice1 = StringUtils.StringToDecimal(dataRow["RetailPrice1"].ToString()); else item.RetailPrice1 = 0;
					if (!dataRow.IsNull("RetailPrice2")) item.RetailPrice2 = StringUtils.StringToDecimal(dataRow["RetailPrice2"].ToString()); else item.RetailPrice2 = 0;
					if (!dataRow.IsNull("RetailPrice3")) item.RetailPrice3 = StringUtils.StringToDecimal(dataRow["RetailPrice3"].ToString()); else item.RetailPrice3 = 0;
					if (!dataRow.IsNull("RetailPrice4")) item.RetailPrice4 = StringUtils.StringToDecimal(dataRow["RetailPrice4"].ToString()); else item.RetailPrice4 = 0;
					if (!dataRow.IsNull("RetailPrice5")) item.RetailPrice5 = StringUtils.StringToDecimal(dataRow["RetailPrice5"].ToString()); else item.RetailPrice5 = 0;
					if (!dataRow.IsNull("Tax1")) item.Tax1 = Convert.ToInt32(dataRow["Tax1"].ToString()); else item.Tax1 = 0;
					if (!dataRow.IsNull("Tax2")) item.Tax2 = Convert.ToInt32(dataRow["Tax2"].ToString()); else item.Tax2 = 0;
					if (!dataRow.IsNull("Tax3")) item.Tax3 = Convert.ToInt32(dataRow["Tax3"].ToString()); else item.Tax3 = 0;
					if (!dataRow.IsNull("Tax4")) item.Tax4 = Convert.ToInt32(dataRow["Tax4"].ToString()); else item.Tax4 = 0;
					if (!dataRow.IsNull("Tax5")) item.Tax5 = Convert.ToInt32(dataRow["Tax5"].ToString()); else item.Tax5 = 0;
					if (!dataRow.IsNull("ItemType")) item.ItemType = Convert.ToInt32(dataRow["ItemType"].ToString()); else item.ItemType = 0;
					if (!dataRow.IsNull("UnitOfSale")) item.UnitOfSale = Convert.ToInt32(dataRow["UnitOfSale"].ToString()); else item.UnitOfSale = 0;
					if (!dataRow.IsNull("CurrentStock")) item.CurrentStock = StringUtils.StringToDecimal(dataRow["CurrentStock"].ToString()); else item.CurrentStock = 0;
					if (!dataRow.IsNull("WarningStock")) item.WarningStock = StringUtils.StringToDecimal(dataRow["WarningStock"].ToString()); else item.WarningStock = 0;
					if (!dataRow.IsNull("ReplacementItem")) item.ReplacementItem = dataRow["ReplacementItem"].ToString(); else item.ReplacementItem = "";
					if (!dataRow.IsNull("ProductionWarehouse")) item.ProductionWarehouse = Convert.ToInt32(dataRow["ProductionWarehouse"].ToString()); else item.ProductionWarehouse = 0;
					if (!dataRow.IsNull("SaleComission")) item.SaleComission = StringUtils.StringToDecimal(dataRow["SaleComission"].ToString()); else item.SaleComission = 0;
					if (!dataRow.IsNull("MaxDiscount")) item.MaxDiscount = StringUtils.StringToDecimal(dataRow["MaxDiscount"].ToString()); else item.MaxDiscount = 0;
					if (!dataRow.IsNull("OrdersPrintingOrder")) item.OrdersPrintingOrder = Convert.ToInt32(dataRow["OrdersPrintingOrder"].ToString()); else item.OrdersPrintingOrder = 0;
					if (!dataRow.IsNull("DocumentsPrintingOrder")) item.DocumentsPrintingOrder = Convert.ToInt32(dataRow["DocumentsPrintingOrder"].ToString()); else item.DocumentsPrintingOrder = 0;
					if (!dataRow.IsNull("Printer1")) item.Printer1 = DbUtil.GetBoolean(dataRow["Printer1"]);
					if (!dataRow.IsNull("Printer2")) item.Printer2 = DbUtil.GetBoolean(dataRow["Printer2"]);
					if (!dataRow.IsNull("Printer3")) item.Printer3 = DbUtil.GetBoolean(dataRow["Printer3"]);
					if (!dataRow.IsNull("Printer4")) item.Printer4 = DbUtil.GetBoolean(dataRow["Printer4"]);
					if (!dataRow.IsNull("Printer5")) item.Printer5 = DbUtil.GetBoolean(dataRow["Printer5"]);
					if (!dataRow.IsNull("Printer6")) item.Printer6 = DbUtil.GetBoolean(dataRow["Printer6"]);
					if (!dataRow.IsNull("Printer7")) item.Printer7 = DbUtil.GetBoolean(dataRow["Printer7"]);
					if (!dataRow.IsNull("Printer8")) item.Printer8 = DbUtil.GetBoolean(dataRow["Printer8"]);
					if (!dataRow.IsNull("Printer9")) item.Printer9 = DbUtil.GetBoolean(dataRow["Printer9"]);
					if (!dataRow.IsNull("Printer10")) item.Printer10 = DbUtil.GetBoolean(dataRow["Printer10"]);
					if (!dataRow.IsNull("Printer11")) item.Printer11 = DbUtil.GetBoolean(dataRow["Printer11"]);
					if (!dataRow.IsNull("Printer12")) item.Printer12 = DbUtil.GetBoolean(dataRow["Printer12"]);
					if (!dataRow.IsNull("Printer13")) item.Printer13 = DbUtil.GetBoolean(dataRow["Printer13"]);
					if (!dataRow.IsNull("Printer14")) item.Printer14 = DbUtil.GetBoolean(dataRow["Printer14"]);
					if (!dataRow.IsNull("Printer15")) item.Printer15 = DbUtil.GetBoolean(dataRow["Printer15"]);
					if (!dataRow.IsNull("Printer16")) item.Printer16 = DbUtil.GetBoolean(dataRow["Printer16"]);
					if (!dataRow.IsNull("Printer17")) item.Printer17 = DbUtil.GetBoolean(dataRow["Printer17"]);
					if (!dataRow.IsNull("Printer18")) item.Printer18 = DbUtil.GetBoolean(dataRow["Printer18"]);
					if (!dataRow.IsNull("Printer19")) item.Printer19 = DbUtil.GetBoolean(dataRow["Printer19"]);
					if (!dataRow.IsNull("Printer20")) item.Printer20 = DbUtil.GetBoolean(dataRow["Printer20"]);
					if (!dataRow.IsNull("Remote1")) item.Remote1 = Convert.ToInt32(dataRow["Remote1"].ToString()); else item.Remote1 = 0;
					if (!dataRow.IsNull("Remote2")) item.Remote2 = Convert.ToInt32(dataRow["Remote2"].ToString()); else item.Remote2 = 0;
					if (!dataRow.IsNull("Remote3")) item.Remote3 = Convert.ToInt32(dataRow["Remote3"].ToString()); else item.Remote3 = 0;
					if (!dataRow.IsNull("Remote4")) item.Remote4 = Convert.ToInt32(dataRow["Remote4"].ToString()); else item.Remote4 = 0;
					if (!dataRow.IsNull("Remote5")) item.Remote5 = Convert.ToInt32(dataRow["Remote5"].ToString()); else item.Remote5 = 0;
					if (!dataRow.IsNull("StockControl")) item.StockControl = DbUtil.GetBoolean(dataRow["StockControl"]);
					// This line reads the ReplacementReports column into the
					// ReplacementReportsIncluded property, the same name mismatch as in the first
					// mapping.
					if (!dataRow.IsNull("ReplacementReports")) item.ReplacementReportsIncluded = DbUtil.GetBoolean(dataRow["ReplacementReports"]);
					if (!dataRow.IsNull("Calories")) item.Calories = StringUtils.StringToDecimal(dataRow["Calories"].ToString()); else item.Calories = 0;
					if (!dataRow.IsNull("Proteins")) item.Proteins = StringUtils.StringToDecimal(dataRow["Proteins"].ToString()); else item.Proteins = 0;
					if (!dataRow.IsNull("Fats")) item.Fats = StringUtils.StringToDecimal(dataRow["Fats"].ToString()); else item.Fats = 0;
					if (!dataRow.IsNull("CarbonHydrates")) item.CarbonHydrates = StringUtils.StringToDecimal(dataRow["CarbonHydrates"].ToString()); else item.CarbonHydrates = 0;
					if (!dataRow.IsNull("Image")) item.Image = dataRow["Image"].ToString(); else item.Image = "";
					if (!dataRow.IsNull("Video")) item.Video = dataRow["Video"].ToString(); else item.Video = "";
					if (!dataRow.IsNull("ExtraDescription")) item.ExtraDescription = dataRow["ExtraDescription"].ToString(); else item.ExtraDescription = "";
					if (!dataRow.IsNull("RequiresQuantity")) item.RequiresQuantity = DbUtil.GetBoolean(dataRow["RequiresQuantity"]);
					if (!dataRow.IsNull("QuantityFromBalance")) item.QuantityFromBalance = DbUtil.GetBoolean(dataRow["QuantityFromBalance"]);
					if (!dataRow.IsNull("BarcodeType")) item.BarcodeType = Convert.ToInt32(dataRow["BarcodeType"].ToString()); else item.BarcodeType = 0;
					if (!dataRow.IsNull("ServiceTxAuto")) item.ServiceTxAuto = DbUtil.GetBoolean(dataRow["ServiceTxAuto"]);
					if (!dataRow.IsNull("GroupOnOrders")) item.GroupOnOrders = DbUtil.GetBoolean(dataRow["GroupOnOrders"]);
					if (!dataRow.IsNull("PurchasePrice")) item.PurchasePrice = StringUtils.StringToDecimal(dataRow["PurchasePrice"].ToString()); else item.PurchasePrice = 0;
					if (!dataRow.IsNull("LocalPrinting")) item.LocalPrinting = DbUtil.GetBoolean(dataRow["LocalPrinting"]);
					if (!dataRow.IsNull("GroupOnKitchen")) item.GroupOnKitchen = DbUtil.GetBoolean(dataRow["GroupOnKitchen"]);
					if (!dataRow.IsNull("AskingPrice")) item.AskingPrice = DbUtil.GetBoolean(dataRow["AskingPrice"]);
					if (!dataRow.IsNull("NotMinConsumption")) item.NotMinConsumption = DbUtil.GetBoolean(dataRow["NotMinConsumption"]);
					// A null PreparationTime leaves the ItemBE default in place, matching the
					// first mapping.
					if (!dataRow.IsNull("PreparationTime")) item.PreparationTime = StringUtils.StringToDecimal(dataRow["PreparationTime"].ToString());

					list.Add(item);
				}

                // The result is empty when no other item has complements configured.
                return list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // A logged failure returns null, so callers must null-check before iterating.
                return null;
            }
        }

		/// <summary>
		/// Makes toKeyId's complement list an exact copy of fromKeyId's, carrying over
		/// ComplementType and Quantity. Existing destination rows are deleted first, so the
		/// destination ends with no leftovers and no duplicates. If the source has no complements,
		/// the destination ends up with none. If both keys are the same, the delete runs first and
		/// removes the rows the insert would have copied, so that item is left with no complements.
		/// </summary>
		public bool ItemComplementCopy(string fromKeyId, string toKeyId)
		{
			// The delete and the insert-select are sent as one batch in this order. Putting the
			// insert first would let the delete remove the newly copied rows.
			string sqlStatement = @"delete from ItemsComplements where ItemKeyId = @p_destinationItem; insert into ItemsComplements (ItemKeyId, ComplementKeyId, ComplementType, Quantity) select 	@p_destinationItem, 	ComplementKeyId, ComplementType, Quantity 	from ItemsComplements 	where 		ItemKeyId = @p_sourceItem; ";
			
			MySqlParameter[] parms = new MySqlParameter[2];
			parms[0] = new MySqlParameter("@p_sourceItem", fromKeyId);
			// @p_destinationItem appears in both statements, once in the delete filter and once as
			// the ItemKeyId value written on each copied row.
			parms[1] = new MySqlParameter("@p_destinationItem", toKeyId);
			
			try
			{
				// ExecuteCommand's return value is ignored here, so the method reports success no
				// matter how many rows were copied, including zero.
				ExecuteCommand(sqlStatement, parms);
				return true;
			}
			catch (Exception exc)
			{
				Log.Write(exc);
				// Failures are logged and turned into false, so callers see no exception from this
				// method.
				return false;
			}
		}

		/// <summary>
		/// Adds one link row between an item group and a complement key and passes through whatever
		/// ExecuteCommand returns. Nothing here checks for an existing link, so any duplicate rule
		/// depends on the table definition.
		/// </summary>
		public int ItemGroupComplementInsert(ItemGroupComplementBE itemGroupComplement)
		{
		    MySqlParameter[] parms = new MySqlParameter[2];

		    string strSql = @"insert into ItemsGroupsComplements
					          (
					GroupId, ComplementKeyId
					          )
					          values
					          (
					@p_GroupId, @p_ComplementKeyId
					          )";
					
		    try
		    {
		        // Building the parameters inside the try block means a null itemGroupComplement is
		        // logged before it propagates. The object casts make the compiler choose the
		        // name-and-value constructor instead of one that takes a type code.
		        parms[0] = new MySqlParameter("@p_GroupId", (object)itemGroupComplement.GroupId);
		        parms[1] = new MySqlParameter("@p_ComplementKeyId", (object)itemGroupComplement.ComplementKeyId);

		        return ExecuteCommand(strSql, parms);
		    }
		    catch (Exception ex)
		    { 
		        Log.Write(ex);
		        // The exception is logged and then propagated. Unlike the other methods in this
		        // file, a failure here reaches the caller as an exception, not as null or false.
		        throw ex;
		    }
		}

	}
}
