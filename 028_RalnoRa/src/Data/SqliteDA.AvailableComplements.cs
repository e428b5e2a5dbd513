/*
 * Lists the items that could still be attached as complements to a given item. It reads them from
 * the SQLite Items table and turns each row into an ItemBE. A single parameterised query picks the
 * candidates, GetDataTable returns the rows, and each column is copied into the object with a
 * fixed default when it is null. Any exception during the query or the copying is passed to
 * Log.Write and the method returns null. Callers therefore see null on failure and an empty list
 * when nothing qualifies.
 */
using System;
using System.Data;
using Mono.Data.Sqlite;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;
namespace RalnoRa.Data
{
	public partial class SqliteDA
	{
		/// <summary>
		/// itemBE must not be null, because its KeyId is read before the try block. That KeyId is
		/// both excluded from the results and used to find the complements already linked to this
		/// item.
		/// </summary>
		public List<ItemBE> GetAvaiableItemComplement(ItemBE itemBE){

			// One parameter is enough because the query names @p_itemKeyId twice and both uses
			// bind to this same value.
			SqliteParameter[] sqliteParameters = new SqliteParameter[1];

			// Filled as rows are mapped. The list is returned only if every row converts; on any
			// exception it is discarded and the method returns null.
			List<ItemBE> arrayList = new List<ItemBE>();

			// Keeps only rows whose ItemType is 3 or 8. It drops the item itself (KeyId equal to
			// the parameter) and every KeyId already listed as a complementKeyId for this item in
			// ItemsComplements. For example, for item "A" already linked to "B", a type-3 row "B"
			// is left out and a type-8 row "C" is returned.
			string selectCommand = 
				"select " +
				"	* " +
				"	from Items " +
				"	where " +
				"		(ItemType = 3  or ItemType = 8) and " +
				"		KeyId != @p_itemKeyId and " +
				"		KeyId not in (select complementKeyId from ItemsComplements where ItemKeyId = @p_itemKeyId); ";

			// The value is taken from itemBE.KeyId as is. The comparisons in the query are done by
			// SQLite against that bound value.
			sqliteParameters[0] = new SqliteParameter("@p_itemKeyId", itemBE.KeyId);		

			// The try covers both the query and every conversion below, so one bad value in any
			// row makes the whole call return null.
			try{
				// Runs the query with its bound parameter. Each returned row becomes one ItemBE,
				// in the order the rows come back; the query has no ORDER BY.
				DataTable dtItem = GetDataTable(selectCommand, sqliteParameters);					
				for (int i=0;i<dtItem.Rows.Count;i++){

					// Alias for the current row, used by every column read below.
					DataRow itemDataRow = dtItem.Rows[i];

					ItemBE item = new ItemBE();
					// Id is the only column read without an IsNull check. A null Id turns into an
					// empty string, Convert.ToInt32 throws, and the catch returns null.
					item.Id = Convert.ToInt32(dtItem.Rows[i]["Id"].ToString());
					
					// Every column from here on follows the same rule. It is copied when not null;
					// otherwise text columns get "", numeric columns 0 and flag columns false.
					if (!itemDataRow.IsNull("KeyId")){
						item.KeyId = itemDataRow["KeyId"].ToString();
					}else{
						item.KeyId = "";
					}

					if (!itemDataRow.IsNull("GroupId")){
						// Integer columns go through their string form and Convert.ToInt32. A
						// stored value such as "2.5" or "abc" throws a FormatException, which the
						// catch turns into a null result.
						item.GroupId = Convert.ToInt32(itemDataRow["GroupId"].ToString());
					}else{
						item.GroupId = 0;
					}

					if (!itemDataRow.IsNull("Description")){
						item.Description = (itemDataRow["Description"].ToString());
					}else{
						item.Description = "";
					}

					if (!itemDataRow.IsNull("ShortName1")){
						item.ShortName1 = itemDataRow["ShortName1"].ToString();
					}else{
						item.ShortName1 = "";
					}

					if (!itemDataRow.IsNull("ShortName2")){
						item.ShortName2 = itemDataRow["ShortName2"].ToString();
					}else{
						item.ShortName2 = "";
					}

					if (!itemDataRow.IsNull("ShortName3")){
						item.ShortName3 = itemDataRow["ShortName3"].ToString();
					}else{
						item.ShortName3 = "";
					}

					if (!itemDataRow.IsNull("ShortName4")){
						item.ShortName4 = itemDataRow["ShortName4"].ToString();
					}else{
						item.ShortName4 = "";
					}

					if (!itemDataRow.IsNull("ShortName5")){
						item.ShortName5 = itemDataRow["ShortName5"].ToString();
					}else{
						item.ShortName5 = "";
					}

					if (!itemDataRow.IsNull("Barcode")){
						item.Barcode = itemDataRow["Barcode"].ToString();
					}else{
						item.Barcode = "";
					}

					if (!itemDataRow.IsNull("RetailPrice1")){
						// Price columns are decimals converted from their string form by
						// StringUtils.StringToDecimal; a null price becomes 0.
						item.RetailPrice1 = StringUtils.StringToDecimal(itemDataRow["RetailPrice1"].ToString());
					}else{
						item.RetailPrice1 = 0;
					}

					if (!itemDataRow.IsNull("RetailPrice2")){
						item.RetailPrice2 = StringUtils.StringToDecimal(itemDataRow["RetailPrice2"].ToString());
					}else{
						item.RetailPrice2 = 0;
					}

					if (!itemDataRow.IsNull("RetailPrice3")){
						item.RetailPrice3 = StringUtils.StringToDecimal(itemDataRow["RetailPrice3"].ToString());
					}else{
						item.RetailPrice3 = 0;
					}

					if (!itemDataRow.IsNull("RetailPrice4")){
						item.RetailPrice4 = StringUtils.StringToDecimal(itemDataRow["RetailPrice4"].ToString());
					}else{
						item.RetailPrice4 = 0;
					}

					if (!itemDataRow.IsNull("RetailPrice5")){
						item.RetailPrice5 = StringUtils.StringToDecimal(itemDataRow["RetailPrice5"].ToString());
					}else{
						item.RetailPrice5 = 0;
					}

					// The five tax columns are read as integers, each independently defaulting to
					// 0 when null.
					if (!itemDataRow.IsNull("Tax1")) {
						item.Tax1 = Convert.ToInt32(itemDataRow["Tax1"].ToString());
					} else {
						item.Tax1 = 0;
					}

					if (!itemDataRow.IsNull("Tax2")) {
						item.Tax2 = Convert.ToInt32(itemDataRow["Tax2"].ToString());
					} else {
						item.Tax2 = 0;
					}

					if (!itemDataRow.IsNull("Tax3")) {
						item.Tax3 = Convert.ToInt32(itemDataRow["Tax3"].ToString());
					} else {
						item.Tax3 = 0;
					}

					if (!itemDataRow.IsNull("Tax4")) {
						item.Tax4 = Convert.ToInt32(itemDataRow["Tax4"].ToString());
					} else {
						item.Tax4 = 0;
					}

					if (!itemDataRow.IsNull("Tax5")) {
						item.Tax5 = Convert.ToInt32(itemDataRow["Tax5"].ToString());
					} else {
						item.Tax5 = 0;
					}

					// Given the WHERE clause, rows returned here carry ItemType 3 or 8. The 0
					// default would only apply to a row without a type.
					if (!itemDataRow.IsNull("ItemType")) {
						item.ItemType = Convert.ToInt32(itemDataRow["ItemType"].ToString());
					} else {
						item.ItemType = 0;
					}
				
					if (!itemDataRow.IsNull("UnitOfSale")) {
						item.UnitOfSale = Convert.ToInt32(itemDataRow["UnitOfSale"].ToString());
					} else {
						item.UnitOfSale = 0;
					}

					// Stock levels are decimals, so fractional quantities such as 0.5 are kept.
					if (!itemDataRow.IsNull("CurrentStock")) {
						item.CurrentStock = StringUtils.StringToDecimal(itemDataRow["CurrentStock"].ToString());
					} else {
						item.CurrentStock = 0;
					}

					if (!itemDataRow.IsNull("WarningStock")) {
						item.WarningStock = StringUtils.StringToDecimal(itemDataRow["WarningStock"].ToString());
					} else {
						item.WarningStock = 0;
					}

					if (!itemDataRow.IsNull("ReplacementItem")) {
						item.ReplacementItem = itemDataRow["ReplacementItem"].ToString();
					} else {
						item.ReplacementItem = "";
					}

					// Read as an integer, defaulting to 0 when null.
					if (!itemDataRow.IsNull("ProductionWarehouse")) {
						item.ProductionWarehouse = Convert.ToInt32(itemDataRow["ProductionWarehouse"].ToString());
					} else {
						item.ProductionWarehouse = 0;
					}

					if (!itemDataRow.IsNull("SaleComission")) {
						item.SaleComission = StringUtils.StringToDecimal(itemDataRow["SaleComission"].ToString());
					} else {
						item.SaleComission = 0;
					}

					if (!itemDataRow.IsNull("MaxDiscount")) {
						item.MaxDiscount = StringUtils.StringToDecimal(itemDataRow["MaxDiscount"].ToString());
					} else {
						item.MaxDiscount = 0;
					}

					// Both printing-order columns are integers defaulting to 0.
					if (!itemDataRow.IsNull("OrdersPrintingOrder")) {
						item.OrdersPrintingOrder = Convert.ToInt32(itemDataRow["OrdersPrintingOrder"].ToString());
					} else {
						item.OrdersPrintingOrder = 0;
					}

					if (!itemDataRow.IsNull("DocumentsPrintingOrder")) {
						item.DocumentsPrintingOrder = Convert.ToInt32(itemDataRow["DocumentsPrintingOrder"].ToString());
					} else {
						item.DocumentsPrintingOrder = 0;
					}

					// A flag is true only when the column's string form is exactly "1". For
					// example, "1" gives true, while "0", "2" or an empty string give false. The
					// same test is used for every Printer column and every other flag below.
					if (!itemDataRow.IsNull("Printer1")){
						item.Printer1 = (itemDataRow["Printer1"].ToString() == "1")?true:false;
					}else{
						item.Printer1 = false;
					}

					if (!itemDataRow.IsNull("Printer2")){
						item.Printer2 = (itemDataRow["Printer2"].ToString() == "1")?true:false;
					}else{
						item.Printer2 = false;
					}

					if (!itemDataRow.IsNull("Printer3")){
						item.Printer3 = (itemDataRow["Printer3"].ToString() == "1")?true:false;
					}else{
						item.Printer3 = false;
					}

					if (!itemDataRow.IsNull("Printer4")){
						item.Printer4 = (itemDataRow["Printer4"].ToString() == "1")?true:false;
					}else{
						item.Printer4 = false;
					}

					if (!itemDataRow.IsNull("Printer5")){
						item.Printer5 = (itemDataRow["Printer5"].ToString() == "1")?true:false;
					}else{
						item.Printer5 = false;
					}

					if (!itemDataRow.IsNull("Printer6")){
						item.Printer6 = (itemDataRow["Printer6"].ToString() == "1")?true:false;
					}else{
						item.Printer6 = false;
					}

					if (!itemDataRow.IsNull("Printer7")){
						item.Printer7 = (itemDataRow["Printer7"].ToString() == "1")?true:false;
					}else{
						item.Printer7 = false;
					}

					if (!itemDataRow.IsNull("Printer8")){
						item.Printer8 = (itemDataRow["Printer8"].ToString() == "1")?true:false;
					}else{
						item.Printer8 = false;
					}

					if (!itemDataRow.IsNull("Printer9")){
						item.Printer9 = (itemDataRow["Printer9"].ToString() == "1")?true:false;
					}else{
						item.Printer9 = false;
					}

					if (!itemDataRow.IsNull("Printer10")){
						item.Printer10 = (itemDataRow["Printer10"].ToString() == "1")?true:false;
					}else{
						item.Printer10 = false;
					}

					if (!itemDataRow.IsNull("Printer11")){
						item.Printer11 = (itemDataRow["Printer11"].ToString() == "1")?true:false;
					}else{
						item.Printer11 = false;
					}

					if (!itemDataRow.IsNull("Printer12")){
						item.Printer12 = (itemDataRow["Printer12"].ToString() == "1")?true:false;
					}else{
						item.Printer12 = false;
					}

					if (!itemDataRow.IsNull("Printer13")){
						item.Printer13 = (itemDataRow["Printer13"].ToString() == "1")?true:false;
					}else{
						item.Printer13 = false;
					}

					if (!itemDataRow.IsNull("Printer14")){
						item.Printer14 = (itemDataRow["Printer14"].ToString() == "1")?true:false;
					}else{
						item.Printer14 = false;
					}

					if (!itemDataRow.IsNull("Printer15")){
						item.Printer15 = (itemDataRow["Printer15"].ToString() == "1")?true:false;
					}else{
						item.Printer15 = false;
					}

					if (!itemDataRow.IsNull("Printer16")){
						item.Printer16 = (itemDataRow["Printer16"].ToString() == "1")?true:false;
					}else{
						item.Printer16 = false;
					}

					if (!itemDataRow.IsNull("Printer17")){
						item.Printer17 = (itemDataRow["Printer17"].ToString() == "1")?true:false;
					}else{
						item.Printer17 = false;
					}

					if (!itemDataRow.IsNull("Printer18")){
						item.Printer18 = (itemDataRow["Printer18"].ToString() == "1")?true:false;
					}else{
						item.Printer18 = false;
					}

					if (!itemDataRow.IsNull("Printer19")){
						item.Printer19 = (itemDataRow["Printer19"].ToString() == "1")?true:false;
					}else{
						item.Printer19 = false;
					}

					if (!itemDataRow.IsNull("Printer20")){
						item.Printer20 = (itemDataRow["Printer20"].ToString() == "1")?true:false;
					}else{
						item.Printer20 = false;
					}

					// The five Remote columns are integers, each defaulting to 0 when null.
					if (!itemDataRow.IsNull("Remote1")) {
						item.Remote1 = Convert.ToInt32(itemDataRow["Remote1"].ToString());
					} else {
						item.Remote1 = 0;
					}

					if (!itemDataRow.IsNull("Remote2")) {
						item.Remote2 = Convert.ToInt32(itemDataRow["Remote2"].ToString());
					} else {
						item.Remote2 = 0;
					}

					if (!itemDataRow.IsNull("Remote3")) {
						item.Remote3 = Convert.ToInt32(itemDataRow["Remote3"].ToString());
					} else {
						item.Remote3 = 0;
					}

					if (!itemDataRow.IsNull("Remote4")) {
						item.Remote4 = Convert.ToInt32(itemDataRow["Remote4"].ToString());
					} else {
						item.Remote4 = 0;
					}

					if (!itemDataRow.IsNull("Remote5")) {
						item.Remote5 = Convert.ToInt32(itemDataRow["Remote5"].ToString());
					} else {
						item.Remote5 = 0;
					}

					// Uses the same exact-"1" test as the printer flags.
					if (!itemDataRow.IsNull("StockControl")){
						item.StockControl = (itemDataRow["StockControl"].ToString() == "1")?true:false;
					}else{
						item.StockControl = false;
					}

					// The column ReplacementReports fills the property ReplacementReportsIncluded;
					// the two names differ, so both must change together.
					if (!itemDataRow.IsNull("ReplacementReports")){
						item.ReplacementReportsIncluded = (itemDataRow["ReplacementReports"].ToString() == "1")?true:false;
					}else{
						item.ReplacementReportsIncluded = false;
					}

					// The four nutrition values are decimals converted through
					// StringUtils.StringToDecimal, each defaulting to 0.
					if (!itemDataRow.IsNull("Calories")) {
                        item.Calories = StringUtils.StringToDecimal(itemDataRow["Calories"].ToString());
                    } else {
                        item.Calories = 0;
                    }

                    if (!itemDataRow.IsNull("Proteins")) {
                        item.Proteins = StringUtils.StringToDecimal(itemDataRow["Proteins"].ToString());
                    } else {
                        item.Proteins = 0;
                    }

                    if (!itemDataRow.IsNull("Fats")) {
                        item.Fats = StringUtils.StringToDecimal(itemDataRow["Fats"].ToString());
                    } else {
                        item.Fats = 0;
                    }

                    if (!itemDataRow.IsNull("CarbonHydrates")) {
                        item.CarbonHydrates = StringUtils.StringToDecimal(itemDataRow["CarbonHydrates"].ToString());
                    } else {
                        item.CarbonHydrates = 0;
                    }

					// Image, Video and ExtraDescription are copied as text, with "" for null.
					if (!itemDataRow.IsNull("Image")){
						item.Image = itemDataRow["Image"].ToString();
					}else{
						item.Image = "";
					}

					if (!itemDataRow.IsNull("Video")) {
                        item.Video = itemDataRow["Video"].ToString();
                    } else {
                        item.Video = "";
                    }

					if (!itemDataRow.IsNull("ExtraDescription")) {
                        item.ExtraDescription = itemDataRow["ExtraDescription"].ToString();
                    } else {
                        item.ExtraDescription = "";
                    }

					// A null column gives false, the same as any stored value other than "1".
					if (!itemDataRow.IsNull("RequiresQuantity")){
						item.RequiresQuantity = (itemDataRow["RequiresQuantity"].ToString() == "1")?true:false;
					}else{
						item.RequiresQuantity = false;
					}

					if (!itemDataRow.IsNull("QuantityFromBalance")) {
                        item.QuantityFromBalance = (itemDataRow["QuantityFromBalance"].ToString() == "1") ? true : false;
                    } else {
                        item.QuantityFromBalance = false;
                    }

					// An integer, 0 when null.
					if (!itemDataRow.IsNull("BarcodeType")) {
                        item.BarcodeType = Convert.ToInt32(itemDataRow["BarcodeType"].ToString());
                    } else {
                        item.BarcodeType = 0;
                    }

					if (!itemDataRow.IsNull("ServiceTxAuto")) {
                        item.ServiceTxAuto = (itemDataRow["ServiceTxAuto"].ToString() == "1") ? true : false;
                    } else {
                        item.ServiceTxAuto = false;
                    }

					if (!itemDataRow.IsNull("GroupOnOrders")) {
                        item.GroupOnOrders = (itemDataRow["GroupOnOrders"].ToString() == "1") ? true : false;
                    } else {
                        item.GroupOnOrders = false;
                    }

					// Converted like the retail prices, with 0 for null.
					if (!itemDataRow.IsNull("PurchasePrice")) {
                        item.PurchasePrice = StringUtils.StringToDecimal(itemDataRow["PurchasePrice"].ToString());
                    } else {
                        item.PurchasePrice = 0;
                    }

					if (!itemDataRow.IsNull("LocalPrinting")) {
                        item.LocalPrinting = (itemDataRow["LocalPrinting"].ToString() == "1") ? true : false;
                    } else {
                        item.LocalPrinting = false;
                    }

					if (!itemDataRow.IsNull("GroupOnKitchen")) {
                        item.GroupOnKitchen = (itemDataRow["GroupOnKitchen"].ToString() == "1") ? true : false;
                    } else {
                        item.GroupOnKitchen = false;
                    }

					if (!itemDataRow.IsNull("AskingPrice")) {
                        item.AskingPrice = (itemDataRow["AskingPrice"].ToString() == "1") ? true : false;
                    } else {
                        item.AskingPrice = false;
                    }

					if (!itemDataRow.IsNull("NotMinConsumption")) {
                        item.NotMinConsumption = (itemDataRow["NotMinConsumption"].ToString() == "1") ? true : false;
                    } else {
                        item.NotMinConsumption = false;
                    }

					// Unlike every other column, this one has no else branch. A null
					// PreparationTime leaves the property at whatever a new ItemBE starts with
					// instead of an explicit 0.
					if (!itemDataRow.IsNull("PreparationTime")) {
                        item.PreparationTime = StringUtils.StringToDecimal(itemDataRow["PreparationTime"].ToString());
                    }
	
					// Added only after all columns of the row have converted, so a failing row
					// never reaches the list.
					arrayList.Add(item);
				}

				// Returns an empty list, not null, when no item matches the filters.
				return arrayList;

			}catch(Exception ex){
				// The exception is written to the log and not rethrown, so callers learn of the
				// failure only through the null return.
				Log.Write (ex);
				// Null also covers a query that fails before any row is read.
				return null;
			}
		}

	}
}
