/*
 * Lists the items that can still be attached as complements to a given item group and turns each
 * Sqlite row into an ItemBE. One query keeps only rows whose ItemType is 3 or 8. It drops the row
 * whose KeyId equals the group's Id, and every KeyId already stored for that group in
 * ItemsGroupsComplements. The rows come back through GetDataTable and are copied column by column
 * into new ItemBE objects, with a default value wherever a column is null. Any exception is logged
 * and turns the whole result into null.
 */
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;
using RalnoRa.Entities;
using RalnoRa.Utils;


namespace RalnoRa.Data
{
	/// <summary>
	/// Sqlite data access.
	/// </summary>
	public partial class SqliteDA
	{
		#region Availability
			/// <summary>
			/// Returns a list with one ItemBE per matching row, an empty list when nothing matches,
			/// and null when anything inside the try fails. A null itemGroupBE throws at the
			/// parameter line, which sits outside the try, so that exception reaches the caller.
			/// </summary>
			public List<ItemBE> GetAvaiableItemGroupComplement(ItemGroupBE itemGroupBE)
		{
			// The SQL uses @p_groupId twice, in the outer filter and in the subquery. Both uses
			// bind to this one named parameter, so the array needs only one entry.
			SqliteParameter[] sqliteParams = new SqliteParameter[] { new SqliteParameter("@p_groupId", itemGroupBE.Id)};
			List<ItemBE> list = new List<ItemBE>();
			
			// Each string piece ends in spaces or tabs so the joined words stay apart. For
			// example, with group Id 5, an ItemType 8 item is returned unless its KeyId reads as 5
			// or is listed as a complementKeyId for groupId 5. An ItemType 3 item already in that
			// table is skipped.
			string sql = "select 	"+
						 "	* 	"+
						 "	from Items "+ 
						 "	where 		"+
						 "		(ItemType = 3 or ItemType =8) and 		"+
						 "		KeyId != @p_groupId and 		"+
						 "		KeyId not in (select complementKeyId from ItemsGroupsComplements where groupId = @p_groupId); ";
			
			// The query and the mapping of every row share this single try. A conversion error on
			// any row therefore discards all rows read so far and returns null, not a partial
			// list.
			try
			{
				var dt = this.GetDataTable(sql, sqliteParams);
				// The loop walks rows by index. dw and dt.Rows[i] refer to the same row, and both
				// forms are used below.
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					var dw = dt.Rows[i];
					var olItem = new ItemBE();
					// Id has no null check. A null Id reads as an empty string, Convert.ToInt32
					// throws, and the catch turns the call into null.
					olItem.Id = Convert.ToInt32(dt.Rows[i]["Id"].ToString());
					// Every other nullable column follows this pattern: read the value as text
					// when present, otherwise fall back to an empty string, 0 or false. The item
					// then never carries null strings from the database.
					if(!dw.IsNull("KeyId")) olItem.KeyId = dw["KeyId"].ToString(); else olItem.KeyId = ""; 
					if(!dw.IsNull("GroupId")) olItem.GroupId = Convert.ToInt32(dw["GroupId"].ToString()); else olItem.GroupId = 0; 
					if(!dw.IsNull("Description")) olItem.Description = dw["Description"].ToString(); else olItem.Description = ""; 
					if(!dw.IsNull("ShortName1")) olItem.ShortName1 = dw["ShortName1"].ToString(); else olItem.ShortName1 = ""; 
					if(!dw.IsNull("ShortName2")) olItem.ShortName2 = dw["ShortName2"].ToString(); else olItem.ShortName2 = "";
					if(!dw.IsNull("ShortName3")) olItem.ShortName3 = dw["ShortName3"].ToString(); else olItem.ShortName3 = "";
					if(!dw.IsNull("ShortName4")) olItem.ShortName4 = dw["ShortName4"].ToString(); else olItem.ShortName4 = "";
					if(!dw.IsNull("ShortName5")) olItem.ShortName5 = dw["ShortName5"].ToString(); else olItem.ShortName5 = ""; 
					if(!dw.IsNull("Barcode")) olItem.Barcode = dw["Barcode"].ToString(); else olItem.Barcode = ""; 
					// Price, stock, commission, discount and nutrition columns go through
					// StringUtils.StringToDecimal on the column's text. Their null fallback is 0.
					if(!dw.IsNull("RetailPrice1")) olItem.RetailPrice1 = StringUtils.StringToDecimal(dw["RetailPrice1"].ToString()); else olItem.RetailPrice1 = 0; 
					if(!dw.IsNull("RetailPrice2")) olItem.RetailPrice2 = StringUtils.StringToDecimal(dw["RetailPrice2"].ToString()); else olItem.RetailPrice2 = 0; 
					if(!dw.IsNull("RetailPrice3")) olItem.RetailPrice3 = StringUtils.StringToDecimal(dw["RetailPrice3"].ToString()); else olItem.RetailPrice3 = 0; 
					if(!dw.IsNull("RetailPrice4")) olItem.RetailPrice4 = StringUtils.StringToDecimal(dw["RetailPrice4"].ToString()); else olItem.RetailPrice4 = 0; 
					if(!dw.IsNull("RetailPrice5")) olItem.RetailPrice5 = StringUtils.StringToDecimal(dw["RetailPrice5"].ToString()); else olItem.RetailPrice5 = 0; 
					// Integer columns are parsed from their text with Convert.ToInt32. A stored
					// value such as 2.5 reads as "2.5", which makes Convert.ToInt32 throw, and the
					// call then returns null.
					if(!dw.IsNull("Tax1")) olItem.Tax1 = Convert.ToInt32(dw["Tax1"].ToString()); else olItem.Tax1 = 0; 
					if(!dw.IsNull("Tax2")) olItem.Tax2 = Convert.ToInt32(dw["Tax2"].ToString()); else olItem.Tax2 = 0; 
					if(!dw.IsNull("Tax3")) olItem.Tax3 = Convert.ToInt32(dw["Tax3"].ToString()); else olItem.Tax3 = 0; 
					if(!dw.IsNull("Tax4")) olItem.Tax4 = Convert.ToInt32(dw["Tax4"].ToString()); else olItem.Tax4 = 0; 
					if(!dw.IsNull("Tax5")) olItem.Tax5 = Convert.ToInt32(dw["Tax5"].ToString()); else olItem.Tax5 = 0; 
					if(!dw.IsNull("ItemType")) olItem.ItemType = Convert.ToInt32(dw["ItemType"].ToString()); else olItem.ItemType = 0; 
					if(!dw.IsNull("UnitOfSale")) olItem.UnitOfSale = Convert.ToInt32(dw["UnitOfSale"].ToString()); else olItem.UnitOfSale = 0; 
					if(!dw.IsNull("CurrentStock")) olItem.CurrentStock = StringUtils.StringToDecimal(dw["CurrentStock"].ToString()); else olItem.CurrentStock = 0; 
					if(!dw.IsNull("WarningStock")) olItem.WarningStock = StringUtils.StringToDecimal(dw["WarningStock"].ToString()); else olItem.WarningStock = 0; 
					if(!dw.IsNull("ReplacementItem")) olItem.ReplacementItem = dw["ReplacementItem"].ToString(); else olItem.ReplacementItem = ""; 
					if(!dw.IsNull("ProductionWarehouse")) olItem.ProductionWarehouse = Convert.ToInt32(dw["ProductionWarehouse"].ToString()); else olItem.ProductionWarehouse = 0; 
					if(!dw.IsNull("SaleComission")) olItem.SaleComission = StringUtils.StringToDecimal(dw["SaleComission"].ToString()); else olItem.SaleComission = 0; 
					if(!dw.IsNull("MaxDiscount")) olItem.MaxDiscount = StringUtils.StringToDecimal(dw["MaxDiscount"].ToString()); else olItem.MaxDiscount = 0; 
					if(!dw.IsNull("OrdersPrintingOrder")) olItem.OrdersPrintingOrder = Convert.ToInt32(dw["OrdersPrintingOrder"].ToString()); else olItem.OrdersPrintingOrder = 0; 
					if(!dw.IsNull("DocumentsPrintingOrder")) olItem.DocumentsPrintingOrder = Convert.ToInt32(dw["DocumentsPrintingOrder"].ToString()); else olItem.DocumentsPrintingOrder = 0; 
					// Each flag column is true only when its text is exactly "1". A stored 1 gives
					// "1" and true, while 0, any other text, or null gives false.
					if(!dw.IsNull("Printer1")) olItem.Printer1 = dw["Printer1"].ToString() == "1" ? true: false; else olItem.Printer1 = false;
					if(!dw.IsNull("Printer2")) olItem.Printer2 = dw["Printer2"].ToString() == "1" ? true: false; else olItem.Printer2 = false;
					if(!dw.IsNull("Printer3")) olItem.Printer3 = dw["Printer3"].ToString() == "1" ? true: false; else olItem.Printer3 = false;
					if(!dw.IsNull("Printer4")) olItem.Printer4 = dw["Printer4"].ToString() == "1" ? true: false; else olItem.Printer4 = false;
					if(!dw.IsNull("Printer5")) olItem.Printer5 = dw["Printer5"].ToString() == "1" ? true: false; else olItem.Printer5 = false;
					if(!dw.IsNull("Printer6")) olItem.Printer6 = dw["Printer6"].ToString() == "1" ? true: false; else olItem.Printer6 = false;
					if(!dw.IsNull("Printer7")) olItem.Printer7 = dw["Printer7"].ToString() == "1" ? true: false; else olItem.Printer7 = false;
					if(!dw.IsNull("Printer8")) olItem.Printer8 = dw["Printer8"].ToString() == "1" ? true: false; else olItem.Printer8 = false;
					if(!dw.IsNull("Printer9")) olItem.Printer9 = dw["Printer9"].ToString() == "1" ? true: false; else olItem.Printer9 = false;
					if(!dw.IsNull("Printer10")) olItem.Printer10 = dw["Printer10"].ToString() == "1" ? true: false; else olItem.Printer10 = false;
					if(!dw.IsNull("Printer11")) olItem.Printer11 = dw["Printer11"].ToString() == "1" ? true: false; else olItem.Printer11 = false;
					if(!dw.IsNull("Printer12")) olItem.Printer12 = dw["Printer12"].ToString() == "1" ? true: false; else olItem.Printer12 = false;
					if(!dw.IsNull("Printer13")) olItem.Printer13 = dw["Printer13"].ToString() == "1" ? true: false; else olItem.Printer13 = false;
					if(!dw.IsNull("Printer14")) olItem.Printer14 = dw["Printer14"].ToString() == "1" ? true: false; else olItem.Printer14 = false;
					if(!dw.IsNull("Printer15")) olItem.Printer15 = dw["Printer15"].ToString() == "1" ? true: false; else olItem.Printer15 = false;
					if(!dw.IsNull("Printer16")) olItem.Printer16 = dw["Printer16"].ToString() == "1" ? true: false; else olItem.Printer16 = false;
					if(!dw.IsNull("Printer17")) olItem.Printer17 = dw["Printer17"].ToString() == "1" ? true: false; else olItem.Printer17 = false;
					if(!dw.IsNull("Printer18")) olItem.Printer18 = dw["Printer18"].ToString() == "1" ? true: false; else olItem.Printer18 = false;
					if(!dw.IsNull("Printer19")) olItem.Printer19 = dw["Printer19"].ToString() == "1" ? true: false; else olItem.Printer19 = false;
					if(!dw.IsNull("Printer20")) olItem.Printer20 = dw["Printer20"].ToString() == "1" ? true: false; else olItem.Printer20 = false;
					// Remote1 to Remote5 are integer columns and default to 0 when null.
					if(!dw.IsNull("Remote1")) olItem.Remote1 = Convert.ToInt32(dw["Remote1"].ToString()); else olItem.Remote1 = 0; 
					if(!dw.IsNull("Remote2")) olItem.Remote2 = Convert.ToInt32(dw["Remote2"].ToString()); else olItem.Remote2 = 0; 
					if(!dw.IsNull("Remote3")) olItem.Remote3 = Convert.ToInt32(dw["Remote3"].ToString()); else olItem.Remote3 = 0; 
					if(!dw.IsNull("Remote4")) olItem.Remote4 = Convert.ToInt32(dw["Remote4"].ToString()); else olItem.Remote4 = 0; 
					if(!dw.IsNull("Remote5")) olItem.Remote5 = Convert.ToInt32(dw["Remote5"].ToString()); else olItem.Remote5 = 0; 
					if(!dw.IsNull("StockControl")) olItem.StockControl = dw["StockControl"].ToString() == "1" ? true: false; else olItem.StockControl = false;
					// The column ReplacementReports fills the property ReplacementReportsIncluded.
					// A rename on either side must keep this pairing.
					if(!dw.IsNull("ReplacementReports")) olItem.ReplacementReportsIncluded = dw["ReplacementReports"].ToString() == "1" ? true: false; else olItem.ReplacementReportsIncluded = false;
					if(!dw.IsNull("Calories")) olItem.Calories = StringUtils.StringToDecimal(dw["Calories"].ToString()); else olItem.Calories = 0; 
					if(!dw.IsNull("Proteins")) olItem.Proteins = StringUtils.StringToDecimal(dw["Proteins"].ToString()); else olItem.Proteins = 0; 
					if(!dw.IsNull("Fats")) olItem.Fats = StringUtils.StringToDecimal(dw["Fats"].ToString()); else olItem.Fats = 0; 
					if(!dw.IsNull("CarbonHydrates")) olItem.CarbonHydrates = StringUtils.StringToDecimal(dw["CarbonHydrates"].ToString()); else olItem.CarbonHydrates = 0; 
					if(!dw.IsNull("Image")) olItem.Image = dw["Image"].ToString(); else olItem.Image = ""; 
					if(!dw.IsNull("Video")) olItem.Video = dw["Video"].ToString(); else olItem.Video = ""; 
					if(!dw.IsNull("ExtraDescription")) olItem.ExtraDescription = dw["ExtraDescription"].ToString(); else olItem.ExtraDescription = "";
					if(!dw.IsNull("RequiresQuantity")) olItem.RequiresQuantity = dw["RequiresQuantity"].ToString() == "1" ? true: false; else olItem.RequiresQuantity = false;
					if(!dw.IsNull("QuantityFromBalance")) olItem.QuantityFromBalance = dw["QuantityFromBalance"].ToString() == "1" ? true: false; else olItem.QuantityFromBalance = false;
					if(!dw.IsNull("BarcodeType")) olItem.BarcodeType = Convert.ToInt32(dw["BarcodeType"].ToString()); else olItem.BarcodeType = 0;
					if(!dw.IsNull("ServiceTxAuto")) olItem.ServiceTxAuto = dw["ServiceTxAuto"].ToString() == "1" ? true: false; else olItem.ServiceTxAuto = false;
					if(!dw.IsNull("GroupOnOrders")) olItem.GroupOnOrders = dw["GroupOnOrders"].ToString() == "1" ? true: false; else olItem.GroupOnOrders = false;
					if(!dw.IsNull("PurchasePrice")) olItem.PurchasePrice = StringUtils.StringToDecimal(dw["PurchasePrice"].ToString()); else olItem.PurchasePrice = 0; 
					if(!dw.IsNull("LocalPrinting")) olItem.LocalPrinting = dw["LocalPrinting"].ToString() == "1" ? true: false; else olItem.LocalPrinting = false;
					if(!dw.IsNull("GroupOnKitchen")) olItem.GroupOnKitchen = dw["GroupOnKitchen"].ToString() == "1" ? true: false; else olItem.GroupOnKitchen = false;
					if(!dw.IsNull("AskingPrice")) olItem.AskingPrice = dw["AskingPrice"].ToString() == "1" ? true: false; else olItem.AskingPrice = false;
					if(!dw.IsNull("NotMinConsumption")) olItem.NotMinConsumption = dw["NotMinConsumption"].ToString() == "1" ? true: false; else olItem.NotMinConsumption = false;
					// PreparationTime has no else branch. When the column is null, the property
					// keeps whatever value a new ItemBE starts with rather than being set to 0.
					if(!dw.IsNull("PreparationTime")) olItem.PreparationTime = StringUtils.StringToDecimal(dw["PreparationTime"].ToString()); 
					
					// The item is added only after every column has converted. A row never appears
					// half filled.
					list.Add(olItem);
				}
				// Callers can tell no matches (an empty list) apart from a failure (null).
				return list;
			}
			catch (Exception e)
			{
				// The exception is logged before returning, because the null result alone does not
				// say what went wrong.
				Log.Write(e);
				// Returning null instead of rethrowing means callers must check for null before
				// using the list.
				return null;
			}
		}
		
		#endregion
	}
}
