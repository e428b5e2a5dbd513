/*
 * Turns rows of the Items table, left-joined with their ItemsExtraFields row, into ItemBE
 * entities. GetSelectQuery builds the SQL whose column set GetFromDataRow then reads by name:
 * every Items column plus ten PropertyName/PropertyValue pairs. If a row comes from another select
 * that lacks one of those names, the DataRow lookup throws ArgumentException. GetFromDataRow
 * copies the columns in a fixed order and turns most nulls into zero, empty or false. It then
 * attaches categories from a dictionary the caller passes in, and can pull composite details,
 * contract details and extendable fields through other members of the class. Boolean columns are
 * decoded through DbUtil.GetBoolean with the database type held by the shared _currentDb field.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;

using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Data.Providers;
using RalnoRa.License;

namespace RalnoRa.Data
{
	public partial class ItemProvider : IEntityProvider<ItemBE>
	{
		#region Private Methods

		/// <summary>
		/// The select of every Items column with the ten extra-field pairs, then the given where and
		/// order clauses (either may be null).
		/// </summary>
		private string GetSelectQuery(string whereClause, string orderClause)
		{
				// The select starts with every Items column. Each extra-field piece appended after
				// it opens with its own comma, so the column list stays valid without a trailing
				// separator.
				StringBuilder sql = new StringBuilder("select Items.*");
			    // Ten pairs are fetched because GetFromDataRow reads PropertyName1 to
			    // PropertyName10 and PropertyValue1 to PropertyValue10. Changing this bound
			    // without changing those reads makes the mapping throw on a missing column or
			    // leaves fetched pairs unread.
			    for (int i = 1; i <= 10; i++) {
			        // For i = 3 this appends ",ief.PropertyName3, ief.PropertyValue3 ", and the
			        // trailing space keeps the last pair apart from the following "from".
			        sql.Append(string.Format(",ief.PropertyName{0}, ief.PropertyValue{0} ", i));
			    }

				// The left join keeps items that have no extra-field row. For those items every
				// ief column comes back null, which is why each PropertyName and PropertyValue
				// read in GetFromDataRow is guarded by IsNull.
				sql.Append("from Items left join ItemsExtraFields as ief on ief.itemKeyId=items.keyid ");
				// Both clauses are appended as given, so the caller must supply the "where" and
				// "order by" keywords inside them. A null clause becomes an empty string, so
				// GetSelectQuery(null, null) yields the select of all joined rows with no filter
				// or ordering.
				sql.Append(whereClause ?? string.Empty).Append(" ").Append(orderClause ?? string.Empty);
				return sql.ToString();
		}

		/// <summary>
		/// Builds one ItemBE from a row of GetSelectQuery. A StockControl flag counts only with
		/// stocksEnabled; composite and contract details are loaded unless skipDetails, extra fields
		/// with loadExtendableFields. A bad value in a column throws.
		/// </summary>
		private ItemBE GetFromDataRow(DataRow currentRow, Dictionary<string, Dictionary<int, ItemCategories>> itemsCategories, bool stocksEnabled, bool skipDetails, bool loadExtendableFields)
		{
						// A fresh entity is built for each row. Properties whose column has no
						// else branch further down keep whatever value this new ItemBE starts
						// with.
						ItemBE item = new ItemBE();
						// Id is read without a null check. DBNull turns into an empty string and
						// Convert.ToInt32 of "" throws FormatException, so every row must carry an
						// Id.
						item.Id = Convert.ToInt32(currentRow["Id"].ToString());
                        // KeyId is never left null, because a null column becomes "". Later steps
                        // rely on this: the value is copied into ExtraInfo.ItemKeyId and used as
                        // the key into itemsCategories, where a null key would throw
                        // ArgumentNullException.
                        if (!currentRow.IsNull("KeyId")) {
                            item.KeyId = currentRow["KeyId"].ToString();
						} else {
							item.KeyId = "";
						}


						// Integer columns follow one pattern: the value is turned into text and
						// parsed with Convert.ToInt32, and a null column gives 0. Text outside the
						// Int32 range throws OverflowException, and text that is not a whole
						// number throws FormatException.
						if (!currentRow.IsNull("GroupId")) {
							item.GroupId = Convert.ToInt32(currentRow["GroupId"].ToString());
						} else {
							item.GroupId = 0;
						}

						if (!currentRow.IsNull("Description")) {
							item.Description = currentRow["Description"].ToString();
						} else {
							item.Description = "";
						}

						if (!currentRow.IsNull("ShortName1")) {
							item.ShortName1 = currentRow["ShortName1"].ToString();
						} else {
							item.ShortName1 = "";
						}

						if (!currentRow.IsNull("ShortName2")) {
							item.ShortName2 = currentRow["ShortName2"].ToString();
						} else {
							item.ShortName2 = "";
						}

						if (!currentRow.IsNull("ShortName3")) {
							item.ShortName3 = currentRow["ShortName3"].ToString();
						} else {
							item.ShortName3 = "";
						}

						if (!currentRow.IsNull("ShortName4")) {
							item.ShortName4 = currentRow["ShortName4"].ToString();
						} else {
							item.ShortName4 = "";
						}

						if (!currentRow.IsNull("ShortName5")) {
							item.ShortName5 = currentRow["ShortName5"].ToString();
						} else {
							item.ShortName5 = "";
						}

						if (!currentRow.IsNull("Barcode")) {
							item.Barcode = currentRow["Barcode"].ToString();
						} else {
							item.Barcode = "";
						}

						// Prices and the other decimal columns go through their string form into
						// StringUtils.StringToDecimal, and a null column maps to 0m.
						if (!currentRow.IsNull("RetailPrice1")) {
							item.RetailPrice1 = StringUtils.StringToDecimal(currentRow["RetailPrice1"].ToString());
						} else {
							item.RetailPrice1 = 0m;
						}

						if (!currentRow.IsNull("RetailPrice2")) {
							item.RetailPrice2 = StringUtils.StringToDecimal(currentRow["RetailPrice2"].ToString());
						} else {
							item.RetailPrice2 = 0m;
						}

						if (!currentRow.IsNull("RetailPrice3")) {
							item.RetailPrice3 = StringUtils.StringToDecimal(currentRow["RetailPrice3"].ToString());
						} else {
							item.RetailPrice3 = 0m;
						}

						if (!currentRow.IsNull("RetailPrice4")) {
							item.RetailPrice4 = StringUtils.StringToDecimal(currentRow["RetailPrice4"].ToString());
						} else {
							item.RetailPrice4 = 0m;
						}

						if (!currentRow.IsNull("RetailPrice5")) {
							item.RetailPrice5 = StringUtils.StringToDecimal(currentRow["RetailPrice5"].ToString());
						} else {
							item.RetailPrice5 = 0m;
						}

						if (!currentRow.IsNull("AverageCostPrice")) {
							item.AverageCostPrice = StringUtils.StringToDecimal(currentRow["AverageCostPrice"].ToString());
						} else {
							item.AverageCostPrice = 0M;
						}

						if (!currentRow.IsNull("Tax1")) {
							item.Tax1 = Convert.ToInt32(currentRow["Tax1"].ToString());
						} else {
							item.Tax1 = 0;
						}

						if (!currentRow.IsNull("Tax2")) {
							item.Tax2 = Convert.ToInt32(currentRow["Tax2"].ToString());
						} else {
							item.Tax2 = 0;
						}

						if (!currentRow.IsNull("Tax3")) {
							item.Tax3 = Convert.ToInt32(currentRow["Tax3"].ToString());
						} else {
							item.Tax3 = 0;
						}

						if (!currentRow.IsNull("Tax4")) {
							item.Tax4 = Convert.ToInt32(currentRow["Tax4"].ToString());
						} else {
							item.Tax4 = 0;
						}

						if (!currentRow.IsNull("Tax5")) {
							item.Tax5 = Convert.ToInt32(currentRow["Tax5"].ToString());
						} else {
							item.Tax5 = 0;
						}

						// ItemType is read here, before the detail loading at the end of the
						// method, because that loading uses it to decide whether composite or
						// contract details are fetched.
						if (!currentRow.IsNull("ItemType")) {
							item.ItemType = Convert.ToInt32(currentRow["ItemType"].ToString());
						} else {
							item.ItemType = 0;
						}

						if (!currentRow.IsNull("UnitOfSale")) {
							item.UnitOfSale = Convert.ToInt32(currentRow["UnitOfSale"].ToString());
						} else {
							item.UnitOfSale = 0;
						}

						if (!currentRow.IsNull("CurrentStock")) {
							item.CurrentStock = StringUtils.StringToDecimal(currentRow["CurrentStock"].ToString());
						} else {
							item.CurrentStock = 0m;
						}

						if (!currentRow.IsNull("WarningStock")) {
							item.WarningStock = StringUtils.StringToDecimal(currentRow["WarningStock"].ToString());
						} else {
							item.WarningStock = 0m;
						}

						if (!currentRow.IsNull("ReplacementItem")) {
							item.ReplacementItem = currentRow["ReplacementItem"].ToString();
						} else {
							item.ReplacementItem = "";
						}

						if (!currentRow.IsNull("ProductionWarehouse")) {
							item.ProductionWarehouse = Convert.ToInt32(currentRow["ProductionWarehouse"].ToString());
						} else {
							item.ProductionWarehouse = 0;
						}

						if (!currentRow.IsNull("SaleComission")) {
							item.SaleComission = StringUtils.StringToDecimal(currentRow["SaleComission"].ToString());
						} else {
							item.SaleComission = 0m;
						}

						if (!currentRow.IsNull("MaxDiscount")) {
							item.MaxDiscount = StringUtils.StringToDecimal(currentRow["MaxDiscount"].ToString());
						} else {
							item.MaxDiscount = 0m;
						}

						if (!currentRow.IsNull("OrdersPrintingOrder")) {
							item.OrdersPrintingOrder = Convert.ToInt32(currentRow["OrdersPrintingOrder"].ToString());
						} else {
							item.OrdersPrintingOrder = 0;
						}

						if (!currentRow.IsNull("DocumentsPrintingOrder")) {
							item.DocumentsPrintingOrder = Convert.ToInt32(currentRow["DocumentsPrintingOrder"].ToString());
						} else {
							item.DocumentsPrintingOrder = 0;
						}

						// Printer1 to Printer20 are independent flags. A null column reads as
						// false rather than leaving the entity's own value.
						if (!currentRow.IsNull("Printer1")) {
							item.Printer1 = DbUtil.GetBoolean(_currentDb.DbType, currentRow["Printer1"]);
						} else {
							item.Printer1 = false;
						}

						if (!currentRow.IsNull("Printer2")) {
							item.Printer2 = DbUtil.GetBoolean(_currentDb.DbType, currentRow["Printer2"]);
						} else {
							item.Printer2 = false;
						}

						if (!currentRow.IsNull("Printer3")) {
							item.Printer3 = DbUtil.GetBoolean(_currentDb.DbType, currentRow["Printer3"]);
						} else {
							item.Printer3 = false;
						}

						if (!currentRow.IsNull("Printer4")) {
							item.Printer4 = DbUtil.GetBoolean(_currentDb.DbType, currentRow["Printer4"]);
						} else {
							item.Printer4 = false;
						}

						if (!currentRow.IsNull("Printer5")) {
							item.Printer5 = DbUtil.GetBoolean(_currentDb.DbType, currentRow["Printer5"]);
						} else {
							item.Printer5 = false;
						}

						if (!currentRow.IsNull("Printer6")) {
							item.Printer6 = DbUtil.GetBoolean(_currentDb.DbType, currentRow["Printer6"]);
						} else {
							item.Printer6 = false;
						}

						if (!currentRow.IsNull("Printer7")) {
							item.Printer7 = DbUtil.GetBoolean(_currentDb.DbType, currentRow["Printer7"]);
						} else {
							item.Printer7 = false;
						}

						if (!currentRow.IsNull("Printer8")) {
							item.Printer8 = DbUtil.GetBoolean(_currentDb.DbType, currentRow["Printer8"]);
						} else {
							item.Printer8 = false;
						}

						if (!currentRow.IsNull("Printer9")) {
							item.Printer9 = DbUtil.GetBoolean(_currentDb.DbType, currentRow["Printer9"]);
						} else {
							item.Printer9 = false;
						}

						if (!currentRow.IsNull("Printer10")) {
							item.Printer10 = DbUtil.GetBoolean(_currentDb.DbType, currentRow["Printer10"]);
						} else {
							item.Printer10 = false;
						}

						if (!currentRow.IsNull("Printer11")) {
							item.Printer11 = DbUtil.GetBoolean(_currentDb.DbType, currentRow["Printer11"]);
						} else {
							item.Printer11 = false;
						}

						if (!currentRow.IsNull("Printer12")) {
							item.Printer12 = DbUtil.GetBoolean(_currentDb.DbType, currentRow["Printer12"]);
						} else {
							item.Printer12 = false;
						}

						if (!currentRow.IsNull("Printer13")) {
							item.Printer13 = DbUtil.GetBoolean(_currentDb.DbType, currentRow["Printer13"]);
						} else {
							item.Printer13 = false;
						}

						if (!currentRow.IsNull("Printer14")) {
							item.Printer14 = DbUtil.GetBoolean(_currentDb.DbType, currentRow["Printer14"]);
						} else {
							item.Printer14 = false;
						}

						if (!currentRow.IsNull("Printer15")) {
							item.Printer15 = DbUtil.GetBoolean(_currentDb.DbType, currentRow["Printer15"]);
						} else {
							item.Printer15 = false;
						}

						if (!currentRow.IsNull("Printer16")) {
							item.Printer16 = DbUtil.GetBoolean(_currentDb.DbType, currentRow["Printer16"]);
						} else {
							item.Printer16 = false;
						}

						if (!currentRow.IsNull("Printer17")) {
							item.Printer17 = DbUtil.GetBoolean(_currentDb.DbType, currentRow["Printer17"]);
						} else {
							item.Printer17 = false;
						}

						if (!currentRow.IsNull("Printer18")) {
							item.Printer18 = DbUtil.GetBoolean(_currentDb.DbType, currentRow["Printer18"]);
						} else {
							item.Printer18 = false;
						}

						if (!currentRow.IsNull("Printer19")) {
							item.Printer19 = DbUtil.GetBoolean(_currentDb.DbType, currentRow["Printer19"]);
						} else {
							item.Printer19 = false;
						}

						if (!currentRow.IsNull("Printer20")) {
							item.Printer20 = DbUtil.GetBoolean(_currentDb.DbType, currentRow["Printer20"]);
						} else {
							item.Printer20 = false;
						}

						if (!currentRow.IsNull("Remote1")) {
							item.Remote1 = Convert.ToInt32(currentRow["Remote1"].ToString());
						} else {
							item.Remote1 = 0;
						}

						if (!currentRow.IsNull("Remote2")) {
							item.Remote2 = Convert.ToInt32(currentRow["Remote2"].ToString());
						} else {
							item.Remote2 = 0;
						}

						if (!currentRow.IsNull("Remote3")) {
							item.Remote3 = Convert.ToInt32(currentRow["Remote3"].ToString());
						} else {
							item.Remote3 = 0;
						}

						if (!currentRow.IsNull("Remote4")) {
							item.Remote4 = Convert.ToInt32(currentRow["Remote4"].ToString());
						} else {
							item.Remote4 = 0;
						}

						if (!currentRow.IsNull("Remote5")) {
							item.Remote5 = Convert.ToInt32(currentRow["Remote5"].ToString());
						} else {
							item.Remote5 = 0;
						}

						// StockControl is the only flag that also depends on a parameter: it ends
						// up true only when the column is true and stocksEnabled is true. A row
						// with StockControl true gives false when read with stocksEnabled false
						// and true when read with stocksEnabled true. A null column gives false
						// either way.
						if (!currentRow.IsNull("StockControl")) {
							item.StockControl = (DbUtil.GetBoolean(_currentDb.DbType, currentRow["StockControl"]) ? stocksEnabled : false);
						} else {
							item.StockControl = false;
						}

						if (!currentRow.IsNull("ReplacementReports")) {
							item.ReplacementReportsIncluded = DbUtil.GetBoolean(_currentDb.DbType, currentRow["ReplacementReports"]);
						} else {
							item.ReplacementReportsIncluded = false;
						}

						if (!currentRow.IsNull("Calories")) {
							item.Calories = StringUtils.StringToDecimal(currentRow["Calories"].ToString());
						} else {
							item.Calories = 0m;
						}

						if (!currentRow.IsNull("Proteins")) {
							item.Proteins = StringUtils.StringToDecimal(currentRow["Proteins"].ToString());
						} else {
							item.Proteins = 0m;
						}

						if (!currentRow.IsNull("Fats")) {
							item.Fats = StringUtils.StringToDecimal(currentRow["Fats"].ToString());
						} else {
							item.Fats = 0m;
						}

						if (!currentRow.IsNull("CarbonHydrates")) {
							item.CarbonHydrates = StringUtils.StringToDecimal(currentRow["CarbonHydrates"].ToString());
						} else {
							item.CarbonHydrates = 0m;
						}

						if (!currentRow.IsNull("Image")) {
							item.Image = currentRow["Image"].ToString();
						} else {
							item.Image = "";
						}

						if (!currentRow.IsNull("Video")) {
							item.Video = currentRow["Video"].ToString();
						} else {
							item.Video = "";
						}

						if (!currentRow.IsNull("ExtraDescription")) {
							item.ExtraDescription = currentRow["ExtraDescription"].ToString();
						} else {
							item.ExtraDescription = "";
						}

						if (!currentRow.IsNull("RequiresQuantity")) {
							item.RequiresQuantity = DbUtil.GetBoolean(_currentDb.DbType, currentRow["RequiresQuantity"]);
						} else {
							item.RequiresQuantity = false;
						}

						if (!currentRow.IsNull("QuantityFromBalance")) {
							item.QuantityFromBalance = DbUtil.GetBoolean(_currentDb.DbType, currentRow["QuantityFromBalance"]);
						} else {
							item.QuantityFromBalance = false;
						}

						if (!currentRow.IsNull("BarcodeType")) {
							item.BarcodeType = Convert.ToInt32(currentRow["BarcodeType"].ToString());
						} else {
							item.BarcodeType = 0;
						}

						if (!currentRow.IsNull("ServiceTxAuto")) {
							item.ServiceTxAuto = DbUtil.GetBoolean(_currentDb.DbType, currentRow["ServiceTxAuto"]);
						} else {
							item.ServiceTxAuto = false;
						}

						if (!currentRow.IsNull("GroupOnOrders")) {
							item.GroupOnOrders = DbUtil.GetBoolean(_currentDb.DbType, currentRow["GroupOnOrders"]);
						} else {
							item.GroupOnOrders = false;
						}

						if (!currentRow.IsNull("PurchasePrice")) {
							item.PurchasePrice = StringUtils.StringToDecimal(currentRow["PurchasePrice"].ToString());
						} else {
							item.PurchasePrice = 0m;
						}

						if (!currentRow.IsNull("LocalPrinting")) {
							item.LocalPrinting = DbUtil.GetBoolean(_currentDb.DbType, currentRow["LocalPrinting"]);
						} else {
							item.LocalPrinting = false;
						}

						if (!currentRow.IsNull("GroupOnKitchen")) {
							item.GroupOnKitchen = DbUtil.GetBoolean(_currentDb.DbType, currentRow["GroupOnKitchen"]);
						} else {
							item.GroupOnKitchen = false;
						}
						if (!currentRow.IsNull("AskingPrice")) {
							item.AskingPrice = DbUtil.GetBoolean(_currentDb.DbType, currentRow["AskingPrice"]);
						} else {
							item.AskingPrice = false;
						}

						if (!currentRow.IsNull("NotMinConsumption")) {
							item.NotMinConsumption = DbUtil.GetBoolean(_currentDb.DbType, currentRow["NotMinConsumption"]);
						} else {
							item.NotMinConsumption = false;
						}

						// From PreparationTime on, many columns have no else branch. For those, a
						// null leaves the property as the new ItemBE was constructed instead of
						// forcing zero or false.
						if (!currentRow.IsNull("PreparationTime")) {
							item.PreparationTime = StringUtils.StringToDecimal(currentRow["PreparationTime"].ToString());
						}

						if (!currentRow.IsNull("GroupOnAccount")) {
						   item.GroupOnAccount = DbUtil.GetBoolean(_currentDb.DbType, currentRow["GroupOnAccount"]);
						} else {
							item.GroupOnAccount = false;
						}

						if (!currentRow.IsNull("KerbWeight")) {
							item.KerbWeight = StringUtils.StringToDecimal(currentRow["KerbWeight"].ToString());
						} else {
							item.KerbWeight = 0m;
						}

						if (!currentRow.IsNull("ShowComplements")) {
							item.ShowComplements = DbUtil.GetBoolean(_currentDb.DbType, currentRow["ShowComplements"]);
						} else {
							item.ShowComplements = false;
						}

						if (!currentRow.IsNull("Capacity")) {
							item.Capacity = StringUtils.StringToDecimal(currentRow["Capacity"].ToString());
						}

						if (!currentRow.IsNull("CapacityUnit")) {
							item.CapacityUnit = Convert.ToInt32(currentRow["CapacityUnit"].ToString());
						}

						if (!currentRow.IsNull("FollowItem")) {
							item.FollowItem = DbUtil.GetBoolean(_currentDb.DbType, currentRow["FollowItem"]);
						}

						if (!currentRow.IsNull("NetPrice1")) {
							item.NetPrice1 = StringUtils.StringToDecimal(currentRow["NetPrice1"].ToString());
						}

						if (!currentRow.IsNull("NetPrice2")) {
							item.NetPrice2 = StringUtils.StringToDecimal(currentRow["NetPrice2"].ToString());
						}

						if (!currentRow.IsNull("NetPrice3")) {
							item.NetPrice3 = StringUtils.StringToDecimal(currentRow["NetPrice3"].ToString());
						}

						if (!currentRow.IsNull("NetPrice4")) {
							item.NetPrice4 = StringUtils.StringToDecimal(currentRow["NetPrice4"].ToString());
						}

						if (!currentRow.IsNull("NetPrice5")) {
							item.NetPrice5 = StringUtils.StringToDecimal(currentRow["NetPrice5"].ToString());
						}

						if (!currentRow.IsNull("PurchaseNetPrice")) {
							item.PurchaseNetPrice = StringUtils.StringToDecimal(currentRow["PurchaseNetPrice"].ToString());
						}

						// Guid columns are parsed only when they are neither null nor empty,
						// because new Guid("") throws. Any other text that is not in a Guid format
						// still throws FormatException.
						if (!currentRow.IsNull("PictureId")
							&& !string.IsNullOrEmpty(currentRow["PictureId"].ToString())) {
							item.PictureId = new Guid(currentRow["PictureId"].ToString());
						}

						if (!currentRow.IsNull("ThumbId")
							&& !string.IsNullOrEmpty(currentRow["ThumbId"].ToString())) {
							item.ThumbId = new Guid(currentRow["ThumbId"].ToString());
						}

						if (!currentRow.IsNull("Discontinued")) {
							item.Discontinued = DbUtil.GetBoolean(_currentDb.DbType, currentRow["Discontinued"]);
						}

						if (!currentRow.IsNull("Commission")) {
							item.Commission = StringUtils.StringToDecimal(currentRow["Commission"].ToString());
						}

						// SchedulerResource follows the same rule as PictureId and ThumbId: null
						// or empty text leaves the property unset, and anything else must parse as
						// a Guid.
						if (!currentRow.IsNull("SchedulerResource")
							&& !string.IsNullOrEmpty(currentRow["SchedulerResource"].ToString())) {
							item.SchedulerResource = new Guid(currentRow["SchedulerResource"].ToString());
						}
						// NcmCode, NcmRegion and CestCode are parsed as Int32 like the other
						// integer columns, so leading zeros in the stored text are dropped. For
						// example, "01012100" becomes 1012100.
						if (!currentRow.IsNull("NcmCode")) {
							item.NcmCode = Convert.ToInt32(currentRow["NcmCode"].ToString());
						}

						if (!currentRow.IsNull("NcmRegion")) {
							item.NcmRegion = Convert.ToInt32(currentRow["NcmRegion"].ToString());
						}

						if (!currentRow.IsNull("CestCode")) {
							item.CestCode = Convert.ToInt32(currentRow["CestCode"].ToString());
						}
						if (!currentRow.IsNull("MaxQuantityFractionated")) {
							item.MaxQuantityFractionated = Convert.ToInt32(currentRow["MaxQuantityFractionated"].ToString());
						}

						if (!currentRow.IsNull("StockType"))
						{
							item.StockType = Convert.ToInt32(currentRow["StockType"].ToString());
						}

						if (!currentRow.IsNull("MinimumStockWarning"))
						{
							item.MinimumStockWarning = Convert.ToInt32(currentRow["MinimumStockWarning"].ToString());
						}

						if (!currentRow.IsNull("NegativeStockPermission"))
						{
							item.NegativeStockPermission = Convert.ToInt32(currentRow["NegativeStockPermission"].ToString());
						}

						if (!currentRow.IsNull("WarningMessage"))
						{
							item.WarningMessage = currentRow["WarningMessage"].ToString();
						}

						// The date makes a round trip through text: the value is turned into a
						// string and parsed back with Convert.ToDateTime under the current
						// culture. A backend that returns the date as text in a format that
						// culture cannot read makes this throw FormatException.
						if (!currentRow.IsNull("CreationDate"))
						{
							item.CreationDate = Convert.ToDateTime(currentRow["CreationDate"].ToString());
						}

						if (!currentRow.IsNull("MarginRef1"))
						{
							item.MarginRef1 = StringUtils.StringToDecimal(currentRow["MarginRef1"].ToString());
						}

						if (!currentRow.IsNull("MarginRef2"))
						{
							item.MarginRef2 = StringUtils.StringToDecimal(currentRow["MarginRef2"].ToString());
						}

						if (!currentRow.IsNull("MarginRef3"))
						{
							item.MarginRef3 = StringUtils.StringToDecimal(currentRow["MarginRef3"].ToString());
						}

						if (!currentRow.IsNull("MarginRef4"))
						{
							item.MarginRef4 = StringUtils.StringToDecimal(currentRow["MarginRef4"].ToString());
						}

						if (!currentRow.IsNull("MarginRef5"))
						{
							item.MarginRef5 = StringUtils.StringToDecimal(currentRow["MarginRef5"].ToString());
						}

						if (!currentRow.IsNull("FixedWeight"))
						{
							item.FixedWeight = StringUtils.StringToDecimal(currentRow["FixedWeight"].ToString());
						}

						if (!currentRow.IsNull("FirstIntervalTime"))
						{
							item.FirstIntervalTime = Convert.ToInt32(currentRow["FirstIntervalTime"].ToString());
						}
						
						if (!currentRow.IsNull("SecondIntervalTime"))
						{
							item.SecondIntervalTime = Convert.ToInt32(currentRow["SecondIntervalTime"].ToString());
						}

						if (!currentRow.IsNull("FirstIntervalPriceLine"))
						{
							item.FirstIntervalPriceLine = Convert.ToInt32(currentRow["FirstIntervalPriceLine"].ToString());
						}

						if (!currentRow.IsNull("SecondIntervalPriceLine"))
						{
							item.SecondIntervalPriceLine = Convert.ToInt32(currentRow["SecondIntervalPriceLine"].ToString());
						}

						// QuantityCalcMode is the one enum column that is validated.
						// Enum.IsDefined lets through only numbers declared in
						// ItemQuantityCalcMode, so a stored value such as 99, if undeclared,
						// leaves the property untouched instead of storing an undeclared enum
						// value.
						if (!currentRow.IsNull("QuantityCalcMode"))
						{
							int quantityCalcMode = Convert.ToInt32(currentRow["QuantityCalcMode"].ToString());
							if (Enum.IsDefined(typeof(ItemQuantityCalcMode), quantityCalcMode))
							{
								item.QuantityCalcMode = (ItemQuantityCalcMode)quantityCalcMode;
							}
						}

						if (!currentRow.IsNull("IcmsCode"))
						{
							item.IcmsCode = Convert.ToInt32(currentRow["IcmsCode"].ToString());
						}

						if (!currentRow.IsNull("IcmsTax"))
						{
							item.IcmsTax = StringUtils.StringToDecimal(currentRow["IcmsTax"].ToString());
						}

						if (!currentRow.IsNull("PisInCode"))
						{
							item.PisInCode = Convert.ToInt32(currentRow["PisInCode"].ToString());
						}

						if (!currentRow.IsNull("PisInTax"))
						{
							item.PisInTax = StringUtils.StringToDecimal(currentRow["PisInTax"].ToString());
						}

						if (!currentRow.IsNull("PisOutCode"))
						{
							item.PisOutCode = Convert.ToInt32(currentRow["PisOutCode"].ToString());
						}

						if (!currentRow.IsNull("PisOutTax"))
						{
							item.PisOutTax = StringUtils.StringToDecimal(currentRow["PisOutTax"].ToString());
						}

						if (!currentRow.IsNull("CofinsInCode"))
						{
							item.CofinsInCode = Convert.ToInt32(currentRow["CofinsInCode"].ToString());
						}

						if (!currentRow.IsNull("CofinsInTax"))
						{
							item.CofinsInTax = StringUtils.StringToDecimal(currentRow["CofinsInTax"].ToString());
						}

						if (!currentRow.IsNull("CofinsOutCode"))
						{
							item.CofinsOutCode = Convert.ToInt32(currentRow["CofinsOutCode"].ToString());
						}

						if (!currentRow.IsNull("CofinsOutTax"))
						{
							item.CofinsOutTax = StringUtils.StringToDecimal(currentRow["CofinsOutTax"].ToString());
						}

						if (!currentRow.IsNull("IpiCode"))
						{
							item.IpiCode = Convert.ToInt32(currentRow["IpiCode"].ToString());
						}

						if (!currentRow.IsNull("IpiTax"))
						{
							item.IpiTax = StringUtils.StringToDecimal(currentRow["IpiTax"].ToString());
						}

						if (!currentRow.IsNull("TaxOverProfit"))
						{
							item.TaxOverProfit = DbUtil.GetBoolean(_currentDb.DbType, currentRow["TaxOverProfit"]);
						}

						if (!currentRow.IsNull("Measure1"))
						{
							item.Measure1 = StringUtils.StringToDecimal(currentRow["Measure1"].ToString());
						}

						if (!currentRow.IsNull("Measure2"))
						{
							item.Measure2 = StringUtils.StringToDecimal(currentRow["Measure2"].ToString());
						}

						if (!currentRow.IsNull("Measure3"))
						{
							item.Measure3 = StringUtils.StringToDecimal(currentRow["Measure3"].ToString());
						}

						if (!currentRow.IsNull("Cfop"))
						{
							item.Cfop = Convert.ToInt32(currentRow["Cfop"].ToString());
						}

						if (!currentRow.IsNull("EcoTaxValue"))
						{
							item.EcoTaxValue = StringUtils.StringToDecimal(currentRow["EcoTaxValue"].ToString());
						}

						if (!currentRow.IsNull("Formula"))
						{
							item.Formula = currentRow["Formula"].ToString();
						}
						
						// When SyncStamp is null, the local time at the moment of reading is used
						// instead. Two reads of the same row with a null stamp therefore give the
						// item different SyncStamp values.
						if (!currentRow.IsNull("SyncStamp")) {
							item.SyncStamp = Convert.ToDateTime(currentRow["SyncStamp"].ToString());
						} else {
							item.SyncStamp = DateTime.Now;
						}

						//inserir propriedades:
						if (item.ExtraInfo == null) {
							item.ExtraInfo = new ItemsExtraFieldsBE();
						}
						// Links the extra-field block to the item by KeyId, which is "" when the
						// row had no KeyId.
						item.ExtraInfo.ItemKeyId = item.KeyId;

						// Each name and value is copied only when present. With no matching
						// ItemsExtraFields row, all twenty columns are null and ExtraInfo keeps
						// only its ItemKeyId.
						if (!currentRow.IsNull("PropertyName1")) {
							item.ExtraInfo.PropertyName1 = currentRow["PropertyName1"].ToString();
						}

						if (!currentRow.IsNull("PropertyValue1")) {
							item.ExtraInfo.PropertyValue1 = currentRow["PropertyValue1"].ToString();
						}

						if (!currentRow.IsNull("PropertyName2")) {
							item.ExtraInfo.PropertyName2 = currentRow["PropertyName2"].ToString();
						}

						if (!currentRow.IsNull("PropertyValue2")) {
							item.ExtraInfo.PropertyValue2 = currentRow["PropertyValue2"].ToString();
						}

						if (!currentRow.IsNull("PropertyName3")) {
							item.ExtraInfo.PropertyName3 = currentRow["PropertyName3"].ToString();
						}

						if (!currentRow.IsNull("PropertyValue3")) {
							item.ExtraInfo.PropertyValue3 = currentRow["PropertyValue3"].ToString();
						}

						if (!currentRow.IsNull("PropertyName4")) {
							item.ExtraInfo.PropertyName4 = currentRow["PropertyName4"].ToString();
						}

						if (!currentRow.IsNull("PropertyValue4")) {
							item.ExtraInfo.PropertyValue4 = currentRow["PropertyValue4"].ToString();
						}

						if (!currentRow.IsNull("PropertyName5")) {
							item.ExtraInfo.PropertyName5 = currentRow["PropertyName5"].ToString();
						}

						if (!currentRow.IsNull("PropertyValue5")) {
							item.ExtraInfo.PropertyValue5 = currentRow["PropertyValue5"].ToString();
						}

						if (!currentRow.IsNull("PropertyName6")) {
							item.ExtraInfo.PropertyName6 = currentRow["PropertyName6"].ToString();
						}

						if (!currentRow.IsNull("PropertyValue6")) {
							item.ExtraInfo.PropertyValue6 = currentRow["PropertyValue6"].ToString();
						}

						if (!currentRow.IsNull("PropertyName7")) {
							item.ExtraInfo.PropertyName7 = currentRow["PropertyName7"].ToString();
						}

						if (!currentRow.IsNull("PropertyValue7")) {
							item.ExtraInfo.PropertyValue7 = currentRow["PropertyValue7"].ToString();
						}

						if (!currentRow.IsNull("PropertyName8")) {
							item.ExtraInfo.PropertyName8 = currentRow["PropertyName8"].ToString();
						}

						if (!currentRow.IsNull("PropertyValue8")) {
							item.ExtraInfo.PropertyValue8 = currentRow["PropertyValue8"].ToString();
						}

						if (!currentRow.IsNull("PropertyName9")) {
							item.ExtraInfo.PropertyName9 = currentRow["PropertyName9"].ToString();
						}

						if (!currentRow.IsNull("PropertyValue9")) {
							item.ExtraInfo.PropertyValue9 = currentRow["PropertyValue9"].ToString();
						}

						if (!currentRow.IsNull("PropertyName10")) {
							item.ExtraInfo.PropertyName10 = currentRow["PropertyName10"].ToString();
						}

						if (!currentRow.IsNull("PropertyValue10")) {
							item.ExtraInfo.PropertyValue10 = currentRow["PropertyValue10"].ToString();
						}

						//FamiX
						if (!currentRow.IsNull("VisibleOnFamiX"))
						{
							// Most visibility columns are read as integers. VisibleOnFamiN is the
							// exception and is decoded as a boolean through the DbUtil.GetBoolean
							// overload that takes no database type.
							item.VisibleOnFamiX = Convert.ToInt32(currentRow["VisibleOnFamiX"].ToString());
						}

						if (!currentRow.IsNull("VisibleOnAutoPLU"))
						{
							item.VisibleOnAutoPLU = Convert.ToInt32(currentRow["VisibleOnAUTOPLU"].ToString());
						}

						if (!currentRow.IsNull("VisibleOnDelivery"))
						{
							item.VisibleOnDelivery = Convert.ToInt32(currentRow["VisibleOnDelivery"].ToString());
						}

						if (!currentRow.IsNull("VisibleOnFamiN"))
						{
							item.VisibleOnFamiN = DbUtil.GetBoolean(currentRow["VisibleOnFamiN"]);
						}

						if (!currentRow.IsNull("VisibleOnMobile"))
						{
							item.VisibleOnMobile = Convert.ToInt32(currentRow["VisibleOnMobile"].ToString());
						}

						if (!currentRow.IsNull("AlternativeTaxId"))
						{
							item.AlternativeTaxId = Convert.ToInt32(currentRow["AlternativeTaxId"].ToString());
						}

						if (!currentRow.IsNull("ExtraTableType"))
						{
							item.ExtraTableType = currentRow["ExtraTableType"].ToString();
						}

						if (!currentRow.IsNull("PLU")) {
							item.PLU = Convert.ToInt32(currentRow["PLU"].ToString());
						}

						if (!currentRow.IsNull("ProductionPrinter"))
						{
							item.ProductionPrinter = Convert.ToInt32(currentRow["ProductionPrinter"].ToString());
						}

						if (!currentRow.IsNull("FixedCostPrice"))
						{
							item.FixedCostPrice = DbUtil.GetBoolean(currentRow["FixedCostPrice"]);
						}

						// The price mode is written into item.AttributeInfo, so that object must
						// already exist on the new ItemBE. The cast to ItemAttributePriceMode does
						// not check that the number is declared in the enum.
						if (!currentRow.IsNull("ItemAttributePriceMode"))
						{
							item.AttributeInfo.PriceMode = (ItemAttributePriceMode)Convert.ToInt32(currentRow["ItemAttributePriceMode"].ToString());
						}

						// The batch type id is resolved against the process-wide
						// GlobalVars.GlobalBatchTypes dictionary, so those types must be loaded
						// before items are mapped.
						if (!currentRow.IsNull("BatchTypeId")) {
							int batchTypeId = Convert.ToInt32(currentRow["BatchTypeId"].ToString());
							// An id with no entry in the dictionary leaves BatchType unset,
							// without raising an error.
							if (GlobalVars.GlobalBatchTypes.ContainsKey(batchTypeId)) {
								item.BatchType = GlobalVars.GlobalBatchTypes[batchTypeId];
							}
						}

                        // Serial number types are resolved the same way from
                        // GlobalVars.GlobalSerialNumberTypes, and an unknown id is ignored.
                        if (!currentRow.IsNull("SerialNumberTypeId")) {
                            int serialNumberTypeId = Convert.ToInt32(currentRow["SerialNumberTypeId"].ToString());
                            if (GlobalVars.GlobalSerialNumberTypes.ContainsKey(serialNumberTypeId)) {
                                item.SerialNumberType = GlobalVars.GlobalSerialNumberTypes[serialNumberTypeId];
                            }
                        }

                        // The categories dictionary is keyed by item KeyId and must not be null,
                        // or ContainsKey throws. An item absent from it keeps the Categories value
                        // of the new ItemBE. The lookup is in memory, so this step runs no query.
                        if (itemsCategories.ContainsKey(item.KeyId)) {
                            item.Categories = itemsCategories[item.KeyId];
                        }

						//Composites
						if (!currentRow.IsNull("CompositeType"))
						{
							// A null CompositeType defaults to CompositeType.Composite. A present
							// value is cast to the enum without a check, so an undeclared number
							// is kept as it is. The next two columns follow the same pattern, each
							// with its own default.
							item.CompositeType = (CompositeType) Convert.ToInt32(currentRow["CompositeType"].ToString());
						}
						else
						{
							item.CompositeType = CompositeType.Composite;
						}

						if (!currentRow.IsNull("CompositePriceType"))
						{
							item.CompositePriceType = (CompositePriceType) Convert.ToInt32(currentRow["CompositePriceType"].ToString());
						}
						else
						{
							item.CompositePriceType = CompositePriceType.FixedFullPrice;
						}

						if (!currentRow.IsNull("CompositeDetailsPriceType"))
						{
							item.CompositeDetailsPriceType = (CompositeDetailsPriceType) Convert.ToInt32(currentRow["CompositeDetailsPriceType"].ToString());
						}
						else
						{
							item.CompositeDetailsPriceType = CompositeDetailsPriceType.None;
						}

						// ClosedComposite, ExcludeDetailOnDocs and CompositeNeededComponents have
						// no else branch, unlike the three composite columns above, so a null
						// keeps the entity's initial value.
						if (!currentRow.IsNull("ClosedComposite"))
						{
							item.ClosedComposite = DbUtil.GetBoolean(_currentDb.DbType, currentRow["ClosedComposite"]);
						}

						if (!currentRow.IsNull("ExcludeDetailOnDocs"))
						{
							item.ExcludeDetailOnDocs = DbUtil.GetBoolean(_currentDb.DbType, currentRow["ExcludeDetailOnDocs"]);
						}

						if (!currentRow.IsNull("CompositeNeededComponents"))
						{
							item.CompositeNeededComponents = Convert.ToInt32(currentRow["CompositeNeededComponents"].ToString());
						}

						//Barcode Attributes
						if (!currentRow.IsNull("BarcodeAttributeMaskId"))
						{
							item.BarcodeAttributeMaskId = Convert.ToInt32(currentRow["BarcodeAttributeMaskId"].ToString());
						}

						// Composite details are fetched only for composite items and only when
						// skipDetails is false. This step depends on ItemType and KeyId having
						// been read above. It runs once for each matching row, so a caller mapping
						// many rows can pass skipDetails to avoid these extra loads.
						if (!skipDetails && item.ItemType == (int)ItemTypes.CompositeItem) {
							item.CompositeDetails = this.LoadItemCompositeDetails(item.KeyId);
						}

						//Contracts and Frequent Sales
						if (!currentRow.IsNull("ExpireTimeUnit"))
						{
							// The contract columns get explicit defaults when null: a daily expiry
							// unit, an expire time of zero, a max value of zero and TaxInclude
							// false.
							item.ExpireTimeUnit = (PeriodicityUnity)Convert.ToInt32(currentRow["ExpireTimeUnit"].ToString());
						}
						else
						{
							item.ExpireTimeUnit = PeriodicityUnity.Daily;
						}

						if (!currentRow.IsNull("ExpireTime"))
						{
							item.ExpireTime = Convert.ToInt32(currentRow["ExpireTime"].ToString());
						}
						else
						{
							item.ExpireTime = 0;
						}

						if (!currentRow.IsNull("Max_Value"))
						{
							// Max_Value is parsed with Convert.ToDecimal on its string form, which
							// follows the current culture's number format, rather than through
							// StringUtils.StringToDecimal as the other decimal columns are.
							item.MaxValue = Convert.ToDecimal(currentRow["Max_Value"].ToString());
						}
						else
						{
							item.MaxValue = 0m;
						}

						if (!currentRow.IsNull("TaxInclude"))
						{
							// Read through DbUtil.GetBoolean like the other boolean columns, so
							// backends that store the flag as an integer are handled too.
							item.TaxInclude = DbUtil.GetBoolean(_currentDb.DbType, currentRow["TaxInclude"]);
						}
						else
						{
							item.TaxInclude = false;
						}

						// Contract details are loaded under the same skipDetails rule as composite
						// details, and only when ItemType equals ItemTypes.ItemContract. An item
						// therefore gets at most one of the two detail sets.
						if (!skipDetails && item.ItemType == (int)ItemTypes.ItemContract) {
							item.ItemContractDetails = this.LoadItemContractDetails(item.KeyId);
						}

						if (loadExtendableFields)
						{
							// Extendable fields are filled last, after every column has been
							// mapped. Fill takes the item by ref, so the value returned below is
							// whatever Fill leaves in the local variable.
							new ExtendableObjectDataProvider<ItemBE>(_currentDb).Fill(ref item);
						}

						// Nothing is cached here, so two rows with the same KeyId produce two
						// separate ItemBE objects.
						return item;
		}

	#endregion Private Methods
	}
}
