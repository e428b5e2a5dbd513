/*
 * Loads the items registered as complements of one item group and turns each database row into an
 * ItemBE. A single parameterized query matches Items.KeyId against the ComplementKeyId values
 * stored for the group in ItemsGroupsComplements. GetDataTable runs the query, and each row is
 * copied column by column, with every NULL column replaced by an empty string, zero or false. Any
 * exception raised while querying or mapping is logged and makes the method return null, so
 * callers must tell null (failure) apart from an empty list (a group with no complements).
 */
using System;
using System.Linq;
using System.Data;
using System.Drawing;
using System.Collections.Generic;
using Mono.Data.Sqlite;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
	public partial class SqliteDA
	{
		/// <summary>
		/// Returns the complement items for groupId in the order the query yields them; the query
		/// has no ORDER BY, so that order is not fixed by this code.
		/// </summary>
		public List<ItemBE> GetAllItemGroupComplement(int groupId)
		{
			// One slot, matching the single @p_groupId placeholder in the query below.
			SqliteParameter[] sParams = new SqliteParameter[1];
            
			List<ItemBE> itemsList = new List<ItemBE>();
            
            // The link goes through KeyId, not the numeric Id: an Items row is returned when its
            // KeyId equals some ComplementKeyId listed for the group. Because IN is used rather
            // than a join, an item listed twice for the same group still comes back once.
            // Complements are not filtered by Items.GroupId, so they may belong to any group.
            string consultaSQLComplements = 
                @"select 	* 
				from Items 
				where 
					KeyId in ( 
						select  
							ComplementKeyId 
							From ItemsGroupsComplements 
							where 
							groupId = @p_groupId 
						); ";
			
			// Binding the value as a typed Int32 parameter keeps groupId out of the SQL text
			// itself.
			sParams[0] = new SqliteParameter("@p_groupId", DbType.Int32);
			sParams[0].Value = groupId;
            
			// Everything that can fail, the query and every conversion below, sits inside this
			// try, so one bad row throws away the whole result.
			try
			{
				//datos de los items
				DataTable dt = GetDataTable(consultaSQLComplements, sParams);
                // The list gains exactly one ItemBE per DataTable row; zero rows gives an empty
                // list, not null.
                for(int x=0; x < dt.Rows.Count; x ++)
				{
                    DataRow dr = dt.Rows[x];
                    ItemBE ent = new ItemBE();
                    // Id is the only column read without an IsNull check; a NULL Id turns into an
                    // empty string, Convert.ToInt32 throws FormatException, and the method returns
                    // null.
                    ent.Id = Convert.ToInt32(dt.Rows[x]["Id"].ToString());
                    
					// Each text column follows this pattern: the stored text when present, an
					// empty string when the column is NULL, so string properties are never left
					// null by this method.
					if (!dr.IsNull("KeyId")) {						
						ent.KeyId = dr["KeyId"].ToString();
					}
					else {						
						ent.KeyId = "";
					}
					
					// GroupId is the item's own stored group and can differ from the groupId
					// argument, since complements are not limited to the queried group.
					if (!dr.IsNull("GroupId")){
						ent.GroupId = Convert.ToInt32(dr["GroupId"].ToString());
					} else {
						ent.GroupId = 0;
					}
					
					if (!dr.IsNull("Description")){
						ent.Description = dr["Description"].ToString();
					} else {
						ent.Description = "";
					}
					
					if (!dr.IsNull("ShortName1")){
						ent.ShortName1 = dr["ShortName1"].ToString();
					}
					else{
						ent.ShortName1 = "";
					}
					
					if (!dr.IsNull("ShortName2")){
						ent.ShortName2 = dr["ShortName2"].ToString();
					} else {
						ent.ShortName2 = "";
					}
					
					if (!dr.IsNull("ShortName3")){
						ent.ShortName3 = dr["ShortName3"].ToString();
					} else {
						ent.ShortName3 = "";
					}
					
					if (!dr.IsNull("ShortName4")){
						ent.ShortName4 = dr["ShortName4"].ToString();
					} else {
						ent.ShortName4 = "";
					}
					
					if (!dr.IsNull("ShortName5")){
						ent.ShortName5 = dr["ShortName5"].ToString();
					} else {
						ent.ShortName5 = "";
					}
					
					if (!dr.IsNull("Barcode")){
						ent.Barcode = dr["Barcode"].ToString();
					} else {
						ent.Barcode = "";
					}
					
					// Decimal columns pass through StringToDecimal on their text form; a NULL
					// column becomes 0 without calling it.
					if (!dr.IsNull("RetailPrice1")){
						ent.RetailPrice1 = dr["RetailPrice1"].ToString().StringToDecimal();
					} else {
						ent.RetailPrice1 = 0;
					}
					
					if (!dr.IsNull("RetailPrice2")){
						ent.RetailPrice2 = dr["RetailPrice2"].ToString().StringToDecimal();
					} else {
						ent.RetailPrice2 = 0;
					}
						
					if (!dr.IsNull("RetailPrice3")){
						ent.RetailPrice3 = dr["RetailPrice3"].ToString().StringToDecimal();
					} else {
						ent.RetailPrice3 = 0;
					}
					
					if (!dr.IsNull("RetailPrice4")){
						ent.RetailPrice4 = dr["RetailPrice4"].ToString().StringToDecimal();
					} else {
						ent.RetailPrice4 = 0;
					}
					
					if (!dr.IsNull("RetailPrice5")){
						ent.RetailPrice5 = dr["RetailPrice5"].ToString().StringToDecimal();
					} else {
						ent.RetailPrice5 = 0;
					}
					
					if (!dr.IsNull("Tax1")){
						// Integer columns use Convert.ToInt32 on the text, so a stored value such
						// as "1.5" or "abc" throws and makes the whole call return null, while
						// NULL becomes 0.
						ent.Tax1 = Convert.ToInt32(dr["Tax1"].ToString());
					} else {
						ent.Tax1 = 0;
					}
					
					if (!dr.IsNull("Tax2")){
						ent.Tax2 = Convert.ToInt32(dr["Tax2"].ToString());
					} else {
						ent.Tax2 = 0;
					}
					
					if (!dr.IsNull("Tax3")){
						ent.Tax3 = Convert.ToInt32(dr["Tax3"].ToString());
					} else {
						ent.Tax3 = 0;
					}
					
					if (!dr.IsNull("Tax4")){
						ent.Tax4 = Convert.ToInt32(dr["Tax4"].ToString());
					} else {
						ent.Tax4 = 0;
					}
					
					if (!dr.IsNull("Tax5")){
						ent.Tax5 = Convert.ToInt32(dr["Tax5"].ToString());
					} else {
						ent.Tax5 = 0;
					}
					
					if (!dr.IsNull("ItemType")){
						ent.ItemType = Convert.ToInt32(dr["ItemType"].ToString());
					} else {
						ent.ItemType = 0;
					}
					
					if (!dr.IsNull("UnitOfSale")){
						ent.UnitOfSale = Convert.ToInt32(dr["UnitOfSale"].ToString());
					} else {
						ent.UnitOfSale = 0;
					}
					
					if (!dr.IsNull("CurrentStock")){
						ent.CurrentStock = dr["CurrentStock"].ToString().StringToDecimal();
					} else {
						ent.CurrentStock = 0;
					}
					
					if (!dr.IsNull("WarningStock")){
						ent.WarningStock = dr["WarningStock"].ToString().StringToDecimal();
					} else {
						ent.WarningStock = 0;
					}

					if (!dr.IsNull("ReplacementItem")){
						ent.ReplacementItem = dr["ReplacementItem"].ToString();
					} else {
						ent.ReplacementItem = "";
					}
					
					if (!dr.IsNull("ProductionWarehouse")){
						ent.ProductionWarehouse = Convert.ToInt32(dr["ProductionWarehouse"].ToString());
					} else {
						ent.ProductionWarehouse = 0;
					}
			
					if (!dr.IsNull("SaleComission")){
						ent.SaleComission = dr["SaleComission"].ToString().StringToDecimal(); ;
					} else {
						ent.SaleComission = 0;
					}
					
					if (!dr.IsNull("MaxDiscount")){
						ent.MaxDiscount = dr["MaxDiscount"].ToString().StringToDecimal(); ;
					} else {
						ent.MaxDiscount = 0;
					}

					if (!dr.IsNull("OrdersPrintingOrder")){
						ent.OrdersPrintingOrder = Convert.ToInt32(dr["OrdersPrintingOrder"].ToString());
					} else {
						ent.OrdersPrintingOrder = 0;
					}
					
					if (!dr.IsNull("DocumentsPrintingOrder")){
						ent.DocumentsPrintingOrder = Convert.ToInt32(dr["DocumentsPrintingOrder"].ToString());
					} else {
						ent.DocumentsPrintingOrder = 0;
					}
					
					if (!dr.IsNull("Printer1")){
						// A flag is true only when its text is exactly "1"; "0", "2", "true" or ""
						// all give false, and NULL also gives false. The same rule applies to all
						// twenty printer flags and the other boolean columns below.
						ent.Printer1 = (dr["Printer1"].ToString() == "1") ? true : false;
					} else {
						ent.Printer1 = false;
					}
					
					if (!dr.IsNull("Printer2")){
						ent.Printer2 = (dr["Printer2"].ToString() == "1") ? true : false;
					} else {
						ent.Printer2 = false;
					}
					
					if (!dr.IsNull("Printer3")){
						ent.Printer3 = (dr["Printer3"].ToString() == "1") ? true : false;
					} else {
						ent.Printer3 = false;
					}
					
					if (!dr.IsNull("Printer4")){
						ent.Printer4 = (dr["Printer4"].ToString() == "1") ? true : false;
					} else {
						ent.Printer4 = false;
					}
					
					if (!dr.IsNull("Printer5")){
						ent.Printer5 = (dr["Printer5"].ToString() == "1") ? true : false;
					} else {
						ent.Printer5 = false;
					}
					
					if (!dr.IsNull("Printer6")){
						ent.Printer6 = (dr["Printer6"].ToString() == "1") ? true : false;
					} else {
						ent.Printer6 = false;
					}
					
					if (!dr.IsNull("Printer7")){
						ent.Printer7 = (dr["Printer7"].ToString() == "1") ? true : false;
					} else {
						ent.Printer7 = false;
					}
					
					if (!dr.IsNull("Printer8")){
						ent.Printer8 = (dr["Printer8"].ToString() == "1") ? true : false;
					} else {
						ent.Printer8 = false;
					}
					
					if (!dr.IsNull("Printer9")){
						ent.Printer9 = (dr["Printer9"].ToString() == "1") ? true : false;
					} else {
						ent.Printer9 = false;
					}
					
					if (!dr.IsNull("Printer10")){
						ent.Printer10 = (dr["Printer10"].ToString() == "1") ? true : false;
					} else {
						ent.Printer10 = false;
					}
							
					if (!dr.IsNull("Printer11")){
						ent.Printer11 = (dr["Printer11"].ToString() == "1") ? true : false;
					} else {
						ent.Printer11 = false;
					}
					
					if (!dr.IsNull("Printer12")){
						ent.Printer12 = (dr["Printer12"].ToString() == "1") ? true : false;
					} else {
						ent.Printer12 = false;
					}
					
					if (!dr.IsNull("Printer13")){
						ent.Printer13 = (dr["Printer13"].ToString() == "1") ? true : false;
					} else {
						ent.Printer13 = false;
					}
					
					if (!dr.IsNull("Printer14")){
						ent.Printer14 = (dr["Printer14"].ToString() == "1") ? true : false;
					} else {
						ent.Printer14 = false;
					}
					
					if (!dr.IsNull("Printer15")){
						ent.Printer15 = (dr["Printer15"].ToString() == "1") ? true : false;
					} else {
						ent.Printer15 = false;
					}
					
					if (!dr.IsNull("Printer16")){
						ent.Printer16 = (dr["Printer16"].ToString() == "1") ? true : false;
					} else {
						ent.Printer16 = false;
					}
					
					if (!dr.IsNull("Printer17")){
						ent.Printer17 = (dr["Printer17"].ToString() == "1") ? true : false;
					} else {
						ent.Printer17 = false;
					}
					
					if (!dr.IsNull("Printer18")){
						ent.Printer18 = (dr["Printer18"].ToString() == "1") ? true : false;
					} else {
						ent.Printer18 = false;
					}
					
					if (!dr.IsNull("Printer19")){
						ent.Printer19 = (dr["Printer19"].ToString() == "1") ? true : false;
					} else {
						ent.Printer19 = false;
					}
					
					if (!dr.IsNull("Printer20")){
						ent.Printer20 = (dr["Printer20"].ToString() == "1") ? true : false;
					} else {
						ent.Printer20 = false;
					}
					
					if (!dr.IsNull("Remote1")){
						// The five Remote values are integers with the same NULL-to-0 rule as the
						// tax columns.
						ent.Remote1 = Convert.ToInt32(dr["Remote1"].ToString());
					} else { 		
						ent.Remote1 = 0;
					}
							
					if (!dr.IsNull("Remote2")){
						ent.Remote2 = Convert.ToInt32(dr["Remote2"].ToString());
					} else { 		
						ent.Remote2 = 0;
					}

					if (!dr.IsNull("Remote3")){
						ent.Remote3 = Convert.ToInt32(dr["Remote3"].ToString());
					} else { 		
						ent.Remote3 = 0;
					}
					
					if (!dr.IsNull("Remote4")){
						ent.Remote4 = Convert.ToInt32(dr["Remote4"].ToString());
					} else { 		
						ent.Remote4 = 0;
					}
					
					if (!dr.IsNull("Remote5")){
						ent.Remote5 = Convert.ToInt32(dr["Remote5"].ToString());
					} else { 		
						ent.Remote5 = 0;
					}
					
					if (!dr.IsNull("StockControl")){
						ent.StockControl = (dr["StockControl"].ToString() == "1") ? true : false;
					} else {
						ent.StockControl = false;
					}
					
					// The column name ReplacementReports differs from the property it fills,
					// ReplacementReportsIncluded; renaming either side has to keep this pairing.
					if (!dr.IsNull("ReplacementReports")){
						ent.ReplacementReportsIncluded = (dr["ReplacementReports"].ToString() == "1") ? true : false;
					} else { 		
						ent.ReplacementReportsIncluded = false;
					}
					
					// The four nutrition values are decimals read like the prices, with NULL
					// giving 0.
					if (!dr.IsNull("Calories")){
						ent.Calories = dr["Calories"].ToString().StringToDecimal();
					} else { 		
						ent.Calories = 0;
					}
					
					if (!dr.IsNull("Proteins")){
						ent.Proteins = dr["Proteins"].ToString().StringToDecimal();
					} else { 		
						ent.Proteins = 0;
					}

					if (!dr.IsNull("Fats")){
						ent.Fats= dr["Fats"].ToString().StringToDecimal();
					} else { 		
						ent.Fats= 0;
					}
					
					if (!dr.IsNull("CarbonHydrates")){
						ent.CarbonHydrates = dr["CarbonHydrates"].ToString().StringToDecimal();
					} else { 		
						ent.CarbonHydrates = 0;
					}
					
					// Image and Video are kept as plain text, an empty string when NULL; this code
					// does not load any file they might name.
					if (!dr.IsNull("Image")){
						ent.Image = dr["Image"].ToString();
					} else { 		
						ent.Image = "";
					}
					
					if (!dr.IsNull("Video")){
						ent.Video = dr["Video"].ToString();
					} else { 		
						ent.Video= "";
					}
					
					if (!dr.IsNull("ExtraDescription")){
						ent.ExtraDescription = dr["ExtraDescription"].ToString();
					} else { 		
						ent.ExtraDescription = "";
					}
						
					if (!dr.IsNull("RequiresQuantity")){
						ent.RequiresQuantity = (dr["RequiresQuantity"].ToString() == "1") ? true : false;
					} else { 		
						ent.RequiresQuantity = false;
					}

					if (!dr.IsNull("QuantityFromBalance")){
						ent.QuantityFromBalance = (dr["QuantityFromBalance"].ToString() == "1") ? true : false;
					} else { 		
						ent.QuantityFromBalance = false;
					}
	
					// BarcodeType is an integer code read like the taxes, NULL giving 0.
					if (!dr.IsNull("BarcodeType")){
						ent.BarcodeType = Convert.ToInt32(dr["BarcodeType"].ToString());
					} else { 		
						ent.BarcodeType = 0;
					}
					
					if (!dr.IsNull("ServiceTxAuto")){
						ent.ServiceTxAuto = (dr["ServiceTxAuto"].ToString() == "1") ? true : false;
					} else { 		
						ent.ServiceTxAuto = false;
					}

					if (!dr.IsNull("GroupOnOrders")){
						ent.GroupOnOrders = (dr["GroupOnOrders"].ToString() == "1") ? true : false;
					} else { 		
						ent.GroupOnOrders = false;
					}
					
					// PurchasePrice follows the same decimal rule as the retail prices.
					if (!dr.IsNull("PurchasePrice")){
						ent.PurchasePrice = dr["PurchasePrice"].ToString().StringToDecimal(); ;
					} else { 		
						ent.PurchasePrice = 0;;
					}

					if (!dr.IsNull("LocalPrinting")){
						ent.LocalPrinting = (dr["LocalPrinting"].ToString() == "1") ? true : false;
					} else { 		
						ent.LocalPrinting = false;
					}
					
					if (!dr.IsNull("GroupOnKitchen")){
						ent.GroupOnKitchen = (dr["GroupOnKitchen"].ToString() == "1") ? true : false;
					} else { 		
						ent.GroupOnKitchen = false;
					}
					
					if (!dr.IsNull("AskingPrice")){
						ent.AskingPrice = (dr["AskingPrice"].ToString() == "1") ? true : false;
					} else { 		
						ent.AskingPrice = false;
					}
					
					if (!dr.IsNull("NotMinConsumption")){
						ent.NotMinConsumption = (dr["NotMinConsumption"].ToString() == "1") ? true : false;
					} else { 		
						ent.NotMinConsumption = false;
					}
					
					// Unlike every other column, PreparationTime has no else branch, so a NULL
					// value leaves whatever a freshly constructed ItemBE already holds.
					if (!dr.IsNull("PreparationTime")){
						ent.PreparationTime = dr["PreparationTime"].ToString().StringToDecimal();
					} 
                    
					// Only fully mapped items reach the list; an exception part way through a row
					// skips this line and jumps to the catch.
					itemsList.Add(ent);
				}
				
                // Returned from inside the try, so a list is handed back only when every row
                // converted without an exception.
                return itemsList;
			}
			catch(Exception ex)
			{
                // Failures are logged rather than rethrown; this also catches the
                // ArgumentException that IsNull raises when a named column is absent from the
                // result.
                Log.Write(ex);
				// Null here means the query or a conversion failed, and any items already built in
				// itemsList are discarded.
				return null;
			}
		}
	}
}
