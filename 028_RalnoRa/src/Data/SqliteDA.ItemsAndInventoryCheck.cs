/*
 * Reads product data and stock figures through Db.CurrentDatabase with SQLite-style SQL, and
 * shapes the results for callers. GetAllItems maps every row of Items into an ItemBE,
 * GetAlternativeBarcodes resolves a scanned code against ItemsBarcodes,
 * GetNewSugestedKeyIdGenericItem proposes the next numeric item key, and GetInventoryCheckList
 * builds a count sheet of stock as at a given day. The methods share no state beyond the current
 * database and can be called in any order. Apart from GetAlternativeBarcodes, which has no catch,
 * they log exceptions with Log.Write and return null or an empty string instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Newtonsoft.Json.Linq;


namespace RalnoRa.Data {
	public partial class SqliteDA {
		/// <summary>
		/// Loads all items ordered by id and returns one ItemBE per row, or an empty list when the
		/// table has no rows. Any exception, including a conversion failure in a single row, is
		/// caught below and turns the whole result into null, so callers must test for null rather
		/// than for an empty list.
		/// </summary>
		public List<ItemBE> GetAllItems() {
			try {
				string sqlItems = "select * from Items order by id;";

				DataTable items = Db.CurrentDatabase.GetDataTable(sqlItems);
				List<ItemBE> res = new List<ItemBE>();

				for (int i = 0; i < items.Rows.Count; i++) {
					DataRow dr = items.Rows[i];

					ItemBE item = new ItemBE();

					// Id is read without a NULL check: a NULL Id becomes "" and Convert.ToInt32
					// throws a FormatException, so the whole load returns null.
					item.Id = (Convert.ToInt32(items.Rows[i]["Id"].ToString()));

					// From here each nullable column is assigned only when it is not DBNull, so a
					// NULL leaves the ItemBE property at its own default. Values are turned into
					// text and parsed again, so a number stored either as text or as a numeric
					// value converts the same way.
					if (!dr.IsNull("KeyId")) {
						item.KeyId = (dr["KeyId"].ToString());
					}
					if (!dr.IsNull("GroupId")) {
						item.GroupId = (Convert.ToInt32(dr["GroupId"].ToString()));
					}
					if (!dr.IsNull("Description")) {
						item.Description = (dr["Description"].ToString());
					}
					if (!dr.IsNull("ShortName1")) {
						item.ShortName1 = (dr["ShortName1"].ToString());
					}
					if (!dr.IsNull("ShortName2")) {
						item.ShortName2 = (dr["ShortName2"].ToString());
					}
					if (!dr.IsNull("ShortName3")) {
						item.ShortName3 = (dr["ShortName3"].ToString());
					}
					if (!dr.IsNull("ShortName4")) {
						item.ShortName4 = (dr["ShortName4"].ToString());
					}
					if (!dr.IsNull("ShortName5")) {
						item.ShortName5 = (dr["ShortName5"].ToString());
					}
					if (!dr.IsNull("Barcode")) {
						item.Barcode = (dr["Barcode"].ToString());
					}
					if (!dr.IsNull("RetailPrice1")) {
						// Decimal columns go through StringUtils.StringToDecimal, and integer
						// columns go through Convert.ToInt32 on the text.
						item.RetailPrice1 = (StringUtils.StringToDecimal(dr["RetailPrice1"].ToString()));
					}
					if (!dr.IsNull("RetailPrice2")) {
						item.RetailPrice2 = (StringUtils.StringToDecimal(dr["RetailPrice2"].ToString()));
					}
					if (!dr.IsNull("RetailPrice3")) {
						item.RetailPrice3 = (StringUtils.StringToDecimal(dr["RetailPrice3"].ToString()));
					}
					if (!dr.IsNull("RetailPrice4")) {
						item.RetailPrice4 = (StringUtils.StringToDecimal(dr["RetailPrice4"].ToString()));
					}
					if (!dr.IsNull("RetailPrice5")) {
						item.RetailPrice5 = (StringUtils.StringToDecimal(dr["RetailPrice5"].ToString()));
					}
					if (!dr.IsNull("AverageCostPrice")) {
						item.AverageCostPrice = (StringUtils.StringToDecimal(dr["AverageCostPrice"].ToString()));
					}
					if (!dr.IsNull("PurchasePrice")) {
						item.PurchasePrice = (StringUtils.StringToDecimal(dr["PurchasePrice"].ToString()));
					}
					if (!dr.IsNull("Tax1")) {
						item.Tax1 = (Convert.ToInt32(dr["Tax1"].ToString()));
					}
					if (!dr.IsNull("Tax2")) {
						item.Tax2 = (Convert.ToInt32(dr["Tax2"].ToString()));
					}
					if (!dr.IsNull("Tax3")) {
						item.Tax3 = (Convert.ToInt32(dr["Tax3"].ToString()));
					}
					if (!dr.IsNull("Tax4")) {
						item.Tax4 = (Convert.ToInt32(dr["Tax4"].ToString()));
					}
					if (!dr.IsNull("Tax5")) {
						item.Tax5 = (Convert.ToInt32(dr["Tax5"].ToString()));
					}
					if (!dr.IsNull("ItemType")) {
						item.ItemType = (Convert.ToInt32(dr["ItemType"].ToString()));
					}
					if (!dr.IsNull("UnitOfSale")) {
						item.UnitOfSale = (Convert.ToInt32(dr["UnitOfSale"].ToString()));
					}
					if (!dr.IsNull("CurrentStock")) {
						item.CurrentStock = (StringUtils.StringToDecimal(dr["CurrentStock"].ToString()));
					}
					if (!dr.IsNull("WarningStock")) {
						item.WarningStock = (StringUtils.StringToDecimal(dr["WarningStock"].ToString()));
					}
					if (!dr.IsNull("ReplacementItem")) {
						item.ReplacementItem = (dr["ReplacementItem"].ToString());
					}
					if (!dr.IsNull("ProductionWarehouse")) {
						item.ProductionWarehouse = (Convert.ToInt32(dr["ProductionWarehouse"].ToString()));
					}
					if (!dr.IsNull("SaleComission")) {
						item.SaleComission = (StringUtils.StringToDecimal(dr["SaleComission"].ToString()));
					}
					if (!dr.IsNull("MaxDiscount")) {
						item.MaxDiscount = (StringUtils.StringToDecimal(dr["MaxDiscount"].ToString()));
					}
					if (!dr.IsNull("OrdersPrintingOrder")) {
						item.OrdersPrintingOrder = (Convert.ToInt32(dr["OrdersPrintingOrder"].ToString()));
					}
					if (!dr.IsNull("DocumentsPrintingOrder")) {
						item.DocumentsPrintingOrder = (Convert.ToInt32(dr["DocumentsPrintingOrder"].ToString()));
					}
					if (!dr.IsNull("Printer1")) {
						// Convert.ToBoolean on a string accepts only "True" or "False" in any
						// letter case, so the Printer columns must hold text of that form; a
						// stored 1 or 0 becomes "1" or "0" and throws.
						item.Printer1 = (Convert.ToBoolean(dr["Printer1"].ToString()));
					}
					if (!dr.IsNull("Printer2")) {
						item.Printer2 = (Convert.ToBoolean(dr["Printer2"].ToString()));
					}
					if (!dr.IsNull("Printer3")) {
						item.Printer3 = (Convert.ToBoolean(dr["Printer3"].ToString()));
					}
					if (!dr.IsNull("Printer4")) {
						item.Printer4 = (Convert.ToBoolean(dr["Printer4"].ToString()));
					}
					if (!dr.IsNull("Printer5")) {
						item.Printer5 = (Convert.ToBoolean(dr["Printer5"].ToString()));
					}
					if (!dr.IsNull("Printer6")) {
						item.Printer6 = (Convert.ToBoolean(dr["Printer6"].ToString()));
					}
					if (!dr.IsNull("Printer7")) {
						item.Printer7 = (Convert.ToBoolean(dr["Printer7"].ToString()));
					}
					if (!dr.IsNull("Printer8")) {
						item.Printer8 = (Convert.ToBoolean(dr["Printer8"].ToString()));
					}
					if (!dr.IsNull("Printer9")) {
						item.Printer9 = (Convert.ToBoolean(dr["Printer9"].ToString()));
					}
					if (!dr.IsNull("Printer10")) {
						item.Printer10 = (Convert.ToBoolean(dr["Printer10"].ToString()));
					}
					if (!dr.IsNull("Printer11")) {
						item.Printer11 = (Convert.ToBoolean(dr["Printer11"].ToString()));
					}
					if (!dr.IsNull("Printer12")) {
						item.Printer12 = (Convert.ToBoolean(dr["Printer12"].ToString()));
					}
					if (!dr.IsNull("Printer13")) {
						item.Printer13 = (Convert.ToBoolean(dr["Printer13"].ToString()));
					}
					if (!dr.IsNull("Printer14")) {
						item.Printer14 = (Convert.ToBoolean(dr["Printer14"].ToString()));
					}
					if (!dr.IsNull("Printer15")) {
						item.Printer15 = (Convert.ToBoolean(dr["Printer15"].ToString()));
					}
					if (!dr.IsNull("Printer16")) {
						item.Printer16 = (Convert.ToBoolean(dr["Printer16"].ToString()));
					}
					if (!dr.IsNull("Printer17")) {
						item.Printer17 = (Convert.ToBoolean(dr["Printer17"].ToString()));
					}
					if (!dr.IsNull("Printer18")) {
						item.Printer18 = (Convert.ToBoolean(dr["Printer18"].ToString()));
					}
					if (!dr.IsNull("Printer19")) {
						item.Printer19 = (Convert.ToBoolean(dr["Printer19"].ToString()));
					}
					if (!dr.IsNull("Printer20")) {
						item.Printer20 = (Convert.ToBoolean(dr["Printer20"].ToString()));
					}
					if (!dr.IsNull("Remote1")) {
						item.Remote1 = (Convert.ToInt32(dr["Remote1"].ToString()));
					}
					if (!dr.IsNull("Remote2")) {
						item.Remote2 = (Convert.ToInt32(dr["Remote2"].ToString()));
					}
					if (!dr.IsNull("Remote3")) {
						item.Remote3 = (Convert.ToInt32(dr["Remote3"].ToString()));
					}
					if (!dr.IsNull("Remote4")) {
						item.Remote4 = (Convert.ToInt32(dr["Remote4"].ToString()));
					}
					if (!dr.IsNull("Remote5")) {
						item.Remote5 = (Convert.ToInt32(dr["Remote5"].ToString()));
					}
					if (!dr.IsNull("StockControl")) {
						// StockControl and the ReplacementReports column below use the same strict
						// True/False parsing as the printer flags.
						item.StockControl = (Convert.ToBoolean(dr["StockControl"].ToString()));
					}
					if (!dr.IsNull("ReplacementReports")) {
						// The column ReplacementReports feeds the property
						// ReplacementReportsIncluded; the names differ.
						item.ReplacementReportsIncluded = (Convert.ToBoolean(dr["ReplacementReports"].ToString()));
					}
					if (!dr.IsNull("Calories")) {
						item.Calories = (StringUtils.StringToDecimal(dr["Calories"].ToString()));
					}
					if (!dr.IsNull("Proteins")) {
						item.Proteins = (StringUtils.StringToDecimal(dr["Proteins"].ToString()));
					}
					if (!dr.IsNull("Fats")) {
						item.Fats = (StringUtils.StringToDecimal(dr["Fats"].ToString()));
					}
					if (!dr.IsNull("CarbonHydrates")) {
						item.CarbonHydrates = (StringUtils.StringToDecimal(dr["CarbonHydrates"].ToString()));
					}
					if (!dr.IsNull("Image")) {
						item.Image = (dr["Image"].ToString());
					}
					if (!dr.IsNull("Video")) {
						item.Video = (dr["Video"].ToString());
					}
					if (!dr.IsNull("ExtraDescription")) {
						item.ExtraDescription = (dr["ExtraDescription"].ToString());
					}
					if (!dr.IsNull("RequiresQuantity")) {
						item.RequiresQuantity = (Convert.ToBoolean(dr["RequiresQuantity"].ToString()));
					}
					if (!dr.IsNull("QuantityFromBalance")) {
						item.QuantityFromBalance = (Convert.ToBoolean(dr["QuantityFromBalance"].ToString()));
					}
					// BarcodeType gets an explicit 0 when NULL instead of relying on the ItemBE
					// default.
					if (!dr.IsNull("BarcodeType")) {
						item.BarcodeType = (Convert.ToInt32(dr["BarcodeType"].ToString()));
					}
					else {
						item.BarcodeType = 0;
					}
					// These flags are parsed leniently. "1", or "true" in any case (ToUpper gives
					// "TRUE"), gives true. Any other text, such as "0" or "yes", gives false. A
					// NULL gives false here.
					if (!dr.IsNull("ServiceTxAuto")) {
						if (dr["ServiceTxAuto"].ToString() == "1" || dr["ServiceTxAuto"].ToString().ToUpper() == "TRUE") {
							item.ServiceTxAuto = true;
						}
						else {
							item.ServiceTxAuto = false;
						}
					}
					else {
						item.ServiceTxAuto = false;
					}
					// Unlike ServiceTxAuto, a NULL GroupOnOrders defaults to true.
					if (!dr.IsNull("GroupOnOrders")) {
						if (dr["GroupOnOrders"].ToString() == "1" || dr["GroupOnOrders"].ToString().ToUpper() == "TRUE") {
							item.GroupOnOrders = true;
						}
						else {
							item.GroupOnOrders = false;
						}
					}
					else {
						item.GroupOnOrders = true;
					}
					// A NULL LocalPrinting also defaults to true.
					if (!dr.IsNull("LocalPrinting")) {
						if (dr["LocalPrinting"].ToString() == "1" || dr["LocalPrinting"].ToString().ToUpper() == "TRUE") {
							item.LocalPrinting = true;
						}
						else {
							item.LocalPrinting = false;
						}
					}
					else {
						item.LocalPrinting = true;
					}
					// A NULL GroupOnKitchen defaults to true as well.
					if (!dr.IsNull("GroupOnKitchen")) {
						if (dr["GroupOnKitchen"].ToString() == "1" || dr["GroupOnKitchen"].ToString().ToUpper() == "TRUE") {
							item.GroupOnKitchen = true;
						}
						else {
							item.GroupOnKitchen = false;
						}
					}
					else {
						item.GroupOnKitchen = true;
					}
					// A NULL AskingPrice defaults to false.
					if (!dr.IsNull("AskingPrice")) {
						if (dr["AskingPrice"].ToString() == "1" || dr["AskingPrice"].ToString().ToUpper() == "TRUE") {
							item.AskingPrice = true;
						}
						else {
							item.AskingPrice = false;
						}
					}
					else {
						item.AskingPrice = false;
					}
					// A NULL NotMinConsumption defaults to false.
					if (!dr.IsNull("NotMinConsumption")) {
						if (dr["NotMinConsumption"].ToString() == "1" || dr["NotMinConsumption"].ToString().ToUpper() == "TRUE") {
							item.NotMinConsumption = true;
						}
						else {
							item.NotMinConsumption = false;
						}
					}
					else {
						item.NotMinConsumption = false;
					}
					if (!dr.IsNull("PreparationTime")) {
						item.PreparationTime = (StringUtils.StringToDecimal(dr["PreparationTime"].ToString()));
					}
					if (!dr.IsNull("KerbWeight")) {
						item.KerbWeight = (StringUtils.StringToDecimal(dr["KerbWeight"].ToString()));
					}
					// A NULL ShowComplements defaults to false.
					if (!dr.IsNull("ShowComplements")) {
						if (dr["ShowComplements"].ToString() == "1" || dr["ShowComplements"].ToString().ToUpper() == "TRUE") {
							item.ShowComplements = true;
						}
						else {
							item.ShowComplements = false;
						}
					}
					else {
						item.ShowComplements = false;
					}
					if (!dr.IsNull("Capacity")) {
						item.Capacity = (StringUtils.StringToDecimal(dr["Capacity"].ToString()));
					}
					if (!dr.IsNull("CapacityUnit")) {
						item.CapacityUnit = (Convert.ToInt32(dr["CapacityUnit"].ToString()));
					}
					// FollowItem has no else branch, so a NULL leaves whatever value ItemBE starts
					// with.
					if (!dr.IsNull("FollowItem")) {
						if (dr["FollowItem"].ToString() == "1" || dr["FollowItem"].ToString().ToUpper() == "TRUE") {
							item.FollowItem = true;
						}
						else {
							item.FollowItem = false;
						}
					}
					if (!dr.IsNull("SyncStamp")) {
						// Convert.ToDateTime parses the text with the current culture, so the
						// stored format must be one that culture can read.
						item.SyncStamp = Convert.ToDateTime(dr["SyncStamp"].ToString());
					}
					if (!dr.IsNull("NetPrice1")) {
						item.NetPrice1 = StringUtils.StringToDecimal(dr["NetPrice1"].ToString());
					}
					if (!dr.IsNull("NetPrice2")) {
						item.NetPrice2 = StringUtils.StringToDecimal(dr["NetPrice2"].ToString());
					}
					if (!dr.IsNull("NetPrice3")) {
						item.NetPrice3 = StringUtils.StringToDecimal(dr["NetPrice3"].ToString());
					}
					if (!dr.IsNull("NetPrice4")) {
						item.NetPrice4 = StringUtils.StringToDecimal(dr["NetPrice4"].ToString());
					}
					if (!dr.IsNull("NetPrice5")) {
						item.NetPrice5 = StringUtils.StringToDecimal(dr["NetPrice5"].ToString());
					}
					if (!dr.IsNull("PurchaseNetPrice")) {
						item.PurchaseNetPrice = StringUtils.StringToDecimal(dr["PurchaseNetPrice"].ToString());
					}
					// Guid columns skip both NULL and empty text. Non-empty text must be in a
					// format the Guid constructor accepts, or it throws and the whole load returns
					// null.
					if (!dr.IsNull("PictureId") && !string.IsNullOrEmpty(dr["PictureId"].ToString())) {
						item.PictureId = new Guid(dr["PictureId"].ToString());
					}
					if (!dr.IsNull("ThumbId") && !string.IsNullOrEmpty(dr["ThumbId"].ToString())) {
						item.ThumbId = new Guid(dr["ThumbId"].ToString());
					}
					// Discontinued uses the strict True/False parsing, unlike the lenient flags
					// above.
					if (!dr.IsNull("Discontinued")) {
						item.Discontinued = (Convert.ToBoolean(dr["Discontinued"].ToString()));
					}
					if (!dr.IsNull("Commission")) {
						item.Commission = (StringUtils.StringToDecimal(dr["Commission"].ToString()));
					}
					if (!dr.IsNull("SchedulerResource") && !string.IsNullOrEmpty(dr["SchedulerResource"].ToString())) {
						item.SchedulerResource = new Guid(dr["SchedulerResource"].ToString());
					}
					if (!dr.IsNull("NcmCode")) {
						item.NcmCode = (Convert.ToInt32(dr["NcmCode"].ToString()));
					}
					if (!dr.IsNull("NcmRegion")) {
						item.NcmRegion = (Convert.ToInt32(dr["NcmRegion"].ToString()));
					}
					if (!dr.IsNull("MaxQuantityFractionated")) {
						item.MaxQuantityFractionated = (Convert.ToInt32(dr["MaxQuantityFractionated"].ToString()));
					}
					if (!dr.IsNull("StockType")) {
						item.StockType = (Convert.ToInt32(dr["StockType"].ToString()));
					}
					if (!dr.IsNull("MinimumStockWarning")) {
						item.MinimumStockWarning = (Convert.ToInt32(dr["MinimumStockWarning"].ToString()));
					}
					if (!dr.IsNull("NegativeStockPermission")) {
						item.NegativeStockPermission = (Convert.ToInt32(dr["NegativeStockPermission"].ToString()));
					}
					if (!dr.IsNull("WarningMessage")) {
						item.WarningMessage = (dr["WarningMessage"].ToString());
					}
					if (!dr.IsNull("CreationDate")) {
						item.CreationDate = Convert.ToDateTime(dr["CreationDate"].ToString());
					}
					if (!dr.IsNull("MarginRef1")) {
						item.MarginRef1 = StringUtils.StringToDecimal(dr["MarginRef1"].ToString());
					}
					if (!dr.IsNull("MarginRef2")) {
						item.MarginRef2 = StringUtils.StringToDecimal(dr["MarginRef2"].ToString());
					}
					if (!dr.IsNull("MarginRef3")) {
						item.MarginRef3 = StringUtils.StringToDecimal(dr["MarginRef3"].ToString());
					}
					if (!dr.IsNull("MarginRef4")) {
						item.MarginRef4 = StringUtils.StringToDecimal(dr["MarginRef4"].ToString());
					}
					if (!dr.IsNull("MarginRef5")) {
						item.MarginRef5 = StringUtils.StringToDecimal(dr["MarginRef5"].ToString());
					}
					if (!dr.IsNull("IcmsCode")) {
						item.IcmsCode = Convert.ToInt32(dr["IcmsCode"].ToString());
					}
					if (!dr.IsNull("IcmsTax")) {
						item.IcmsTax = StringUtils.StringToDecimal(dr["IcmsTax"].ToString());
					}
					if (!dr.IsNull("PisInCode")) {
						item.PisInCode = Convert.ToInt32(dr["PisInCode"].ToString());
					}
					if (!dr.IsNull("PisInTax")) {
						item.PisInTax = StringUtils.StringToDecimal(dr["PisInTax"].ToString());
					}
					if (!dr.IsNull("PisOutCode")) {
						item.PisOutCode = Convert.ToInt32(dr["PisOutCode"].ToString());
					}
					if (!dr.IsNull("PisOutTax")) {
						item.PisOutTax = StringUtils.StringToDecimal(dr["PisOutTax"].ToString());
					}
					if (!dr.IsNull("CofinsInCode")) {
						item.CofinsInCode = Convert.ToInt32(dr["CofinsInCode"].ToString());
					}
					if (!dr.IsNull("CofinsInTax")) {
						item.CofinsInTax = StringUtils.StringToDecimal(dr["CofinsInTax"].ToString());
					}
					if (!dr.IsNull("CofinsOutCode")) {
						item.CofinsOutCode = Convert.ToInt32(dr["CofinsOutCode"].ToString());
					}
					if (!dr.IsNull("CofinsOutTax")) {
						item.CofinsOutTax = StringUtils.StringToDecimal(dr["CofinsOutTax"].ToString());
					}
					if (!dr.IsNull("IpiCode")) {
						item.IpiCode = Convert.ToInt32(dr["IpiCode"].ToString());
					}
					if (!dr.IsNull("IpiTax")) {
						item.IpiTax = StringUtils.StringToDecimal(dr["IpiTax"].ToString());
					}
					if (!dr.IsNull("Cfop")) {
						item.Cfop = Convert.ToInt32(dr["Cfop"].ToString());
					}


					// These three columns and VisibleOnFamiN are read with no NULL check, so each
					// must exist in the result and hold a value. A NULL becomes "" and makes
					// Convert.ToInt32 throw. VisibleOnFamiN is read through DbUtil.GetBoolean
					// rather than parsed here.
					item.VisibleOnFamiX = Convert.ToInt32(dr["VisibleOnFamiX"].ToString());
					item.VisibleOnAutoPLU = Convert.ToInt32(dr["VisibleOnAutoPLU"].ToString());
					item.VisibleOnDelivery = Convert.ToInt32(dr["VisibleOnDelivery"].ToString());
					item.VisibleOnFamiN = DbUtil.GetBoolean(dr["VisibleOnFamiN"]);
					// VisibleOnMobile is the only visibility column that tolerates NULL.
					if (!dr.IsNull("VisibleOnMobile")) {
						item.VisibleOnMobile = Convert.ToInt32(dr["VisibleOnMobile"].ToString());
					}


					res.Add(item);
				}
				return res;
			}
			catch (Exception ex) {
				// A failure on any row discards the partly built list; only the exception is
				// logged.
				Log.Write(ex);
				return null;
			}
		}

		/// <summary>
		/// Resolves a scanned code to an ItemBE that carries only the barcode-row fields. A null
		/// barcode throws at Trim, since this method has no catch. Empty or whitespace-only input
		/// returns null without querying.
		/// </summary>
		public ItemBE GetAlternativeBarcodes(string barcode) {
			if (barcode.Trim() == "") {
				return null;
			}
			// There are two ways to match. The first is a LIKE comparison with the whole code, so
			// % and _ in the input act as wildcards. The second pads both sides with seven spaces
			// and compares their leading characters. SQLite counts substr positions from 1, so a
			// start of 0 with length 7 yields six characters. For example, the input "1234567890"
			// gives "123456" and matches a stored "1234569999". A short input "123" gives "123   "
			// and matches only barcodes that start with "123" followed by spaces.
			string xSql =
						"select " +
						"    ItemsBarcodes.ItemKeyId, " +
						"    ItemsBarcodes.Barcode, " +
						"    ItemsBarcodes.BarcodeType, " +
						"    ItemsBarcodes.Description, " +
						"    ItemsBarcodes.Quantity, " +
						"    ItemsBarcodes.RetailPrice " +
						"    from ItemsBarcodes " +
						"    Where " +
						"		(ItemsBarcodes.Barcode like '<<BARCODE>>') or " +
						"        (substr((ItemsBarcodes.Barcode || '       '),0,7) like " +
						"             substr(('<<BARCODE>>' || '       '),0,7)); ";

			// The placeholder appears twice and Replace substitutes both. Doubling single quotes
			// keeps the input inside the SQL string literals.
			xSql = xSql.Replace("<<BARCODE>>", barcode.Replace("'", "''"));

			// Only the one row returned by GetDataRow is used, even if several barcodes match.
			DataRow dr = Db.CurrentDatabase.GetDataRow(xSql);

			if (dr != null) {
				ItemBE item = new ItemBE();

				// None of these columns is checked for NULL. A NULL BarcodeType becomes "" and
				// Convert.ToInt32 throws out of this method. Quantity and RetailPrice land in
				// PackQuantityHolder and PackPriceHolder, and every other ItemBE field keeps its
				// default.
				item.KeyId = (dr["ItemKeyId"].ToString());
				item.Barcode = dr["Barcode"].ToString();
				item.BarcodeType = Convert.ToInt32(dr["BarcodeType"].ToString());
				item.Description = dr["Description"].ToString();
				item.PackQuantityHolder = StringUtils.StringToDecimal(dr["Quantity"].ToString());
				item.PackPriceHolder = StringUtils.StringToDecimal(dr["RetailPrice"].ToString());

				return item;
			}
			else {
				return null;
			}
		}

		/// <summary>
		/// Suggests the next key at or above 9050 as the highest numeric KeyId in that range plus
		/// one. For example, keys 9050, 9051 and 9100 give "9101". In SQLite, a NULL key becomes 0
		/// through ifnull and non-numeric text casts to 0, so neither reaches the 9050 threshold.
		/// </summary>
		public string GetNewSugestedKeyIdGenericItem() {
			DataRow dr;
			string xSql =
				"select " +
				"    max(ifnull(cast(KeyId as integer),0)) + 1 as newKeyId " +
				"    from Items " +
				"    where " +
				"        ifnull(cast(KeyId as integer),0) >= 9050;";

			try {
				// An aggregate query yields a row even when nothing matches. In that case max() is
				// NULL, NULL + 1 is NULL, and DBNull's ToString gives "". So no keys in range, no
				// row and an error all return "". The callers must supply their own starting key,
				// since 9050 is never suggested here.
				dr = Db.CurrentDatabase.GetDataRow(xSql);

				if (dr != null) {
					return dr[0].ToString();
				}
				else {
					return "";
				}
			}
			catch (Exception ex) {
				Log.Write(ex);
				return "";
			}
		}

		/// <summary>
		/// Builds a count sheet with one row per item. Quantity is the item's stock as at 23:59:59
		/// on endDate, Count starts at 0 for the user to fill in, and CheckDate is the same cut-off
		/// on every row. A WarehouseId of 0 means all warehouses.
		/// </summary>
		public DataTable GetInventoryCheckList(DateTime endDate, int WarehouseId) {

			try {
				// In the first branch of the union, each stock movement up to the end of endDate
				// adds its quantity, or subtracts it when StockFlow is 2. For example, movements
				// of 10 and 4 in some other flow plus 3 with flow 2 sum to 10 + 4 - 3 = 11. The
				// date is written into the SQL as yyyy-MM-dd text, so the time part of endDate is
				// ignored.
				string sql = @"
					select
						groupid,
						productcategory,
						itemkeyid,
						description,
						barcode,
						unitofmeasure,
						purchasenetprice,
						sum(quantity) as quantity,
						0 as Count,
						discontinued,
						datetime('" + endDate.ToString("yyyy-MM-dd") + @" 23:59:59') as CheckDate
						from (
								select
									items.GroupId as GroupId,
									items.StockType as ProductCategory,
									items.KeyId as ItemKeyId,
									items.Description as Description,
									items.Barcode as Barcode,
									units.ShortName as UnitOfMeasure,
									items.PurchaseNetPrice as PurchaseNetPrice,
									case when od.StockFlow = 2 then
										-1 * od.Quantity
									else
										od.Quantity
									end as Quantity,
									ifnull(items.discontinued,0) as Discontinued
									from itemstockorders od
									left join items on
										od.itemkeyid = items.keyid
									left join xconfigitemsunits units on
										items.unitofsale = units.id
									where
										od.TaxPointDate <= datetime('" + endDate.ToString("yyyy-MM-dd") + @" 23:59:59') ";

				// A non-zero WarehouseId narrows the movements to the warehouse passed in.
				if (WarehouseId != 0) {
					sql += " and warehouseid = " + WarehouseId.ToString();
				}

				// Items whose type is in (0,1,2,11) are kept, and keys from 9000 to 9099 are
				// excluded, in both branches. A movement with no matching item has a NULL ItemType
				// after the left join and is dropped by this filter. In the second branch, every
				// stock-controlled item contributes a zero-quantity row. That row keeps items
				// without movements on the sheet and does not change any sum. The warehouse filter
				// applies only to the movement branch, so these zero rows appear for every
				// warehouse.
				sql += @" and items.ItemType in (0,1,2,11) and
										not (cast(items.KeyId as INTEGER) >= 9000 and cast(items.keyid as INTEGER) <= 9099)
							union all
								select
									items.GroupId as GroupId,
									items.StockType as ProductCategory,
									items.KeyId as ItemKeyId,
									items.Description as Description,
									items.Barcode as Barcode,
									units.ShortName as UnitOfMeasure,
									items.PurchaseNetPrice as PurchaseNetPrice,
									0 Quantity,
									ifnull(items.discontinued,0) as Discontinued
									from items 
									left join xconfigitemsunits units on
										items.unitofsale = units.id
									where
										items.ItemType in (0,1,2,11) and
										items.StockControl = 1 and
										not (cast(items.KeyId as INTEGER) >= 9000 and cast(items.keyid as INTEGER) <= 9099)
							)tabx	
						group by
							itemkeyid
						order by
							groupid,
							ifnull(cast(ItemKeyId AS signed), 9999999999),itemKeyId;";

				// The outer query groups by item key to add the movements and the zero row
				// together. It orders by group, then by the key cast to a number, and puts keys
				// whose cast is NULL last through 9999999999. The key text breaks ties. A failure
				// is logged and returns null instead of a table.
				DataTable res = Db.CurrentDatabase.GetDataTable(sql);

				return res;
			}
			catch (Exception ex) {
				Log.Write(ex);
				return null;
			}
		}

	}
}
