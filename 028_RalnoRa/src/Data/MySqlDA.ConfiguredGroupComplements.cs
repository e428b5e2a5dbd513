/*
 * Lists type-3 items not yet linked as complements of a given group, copies one group's complement
 * links onto another, and manages one ItemsExtraFields row per item key. Every method builds
 * parameterised SQL and runs it through the shared MySqlDA helpers GetDataTable, GetDataRow or
 * ExecuteCommand, passing values as named MySqlParameter objects. Rows read back are mapped column
 * by column into ItemBE or ItemsExtraFieldsBE, with null text turned into empty strings and null
 * numbers into zero. The complement methods log failures and return null or false. The extra-field
 * methods log and rethrow, so their callers must handle the exception.
 */
using System;
using System.Collections.Generic;
using System.Data;

using MySql.Data.MySqlClient;
using RalnoRa.Utils;
using RalnoRa.Entities;


namespace RalnoRa.Data
{
    

    public partial class MySqlDA
    {
        /// <summary>
        /// Returns every item with ItemType 3 whose KeyId is not among the ComplementKeyId values
        /// stored for this group in ItemsGroupsComplements. For example, if group 7 already lists
        /// keys A and B, and the type-3 items have keys A, B and C, only the C item comes back. An
        /// empty list means every type-3 item is already linked to the group. A null result means
        /// the query or the mapping of some row threw.
        /// </summary>
        public List<ItemBE> GetAvaiableConfiguredItemsGroupComplements(ItemGroupBE itemGroupBE)
        {
            // One slot, matching the single @p_groupId placeholder used inside the subquery.
            MySqlParameter[] p = new MySqlParameter[1];

            // The list is filled only inside the try block, and it is returned only when every row
            // has mapped without an exception.
            List<ItemBE> ret = new List<ItemBE>();

            // The left join against the group's complement keys leaves tabx.ComplementKeyId null
            // only where no link row matched, so the null test works as an anti-join. An item
            // whose KeyId is null can never satisfy the join condition, so it is returned whenever
            // its ItemType is 3. Items.* brings back every Items column, and each name read below
            // must exist in the result or the row indexer throws.
            string sql =    @"select 
                                Items.* 
                            from Items 
                            left join 
                            (
                                select 
                                    ComplementKeyId 
                                from ItemsGroupsComplements where 
                                    GroupId = @p_groupId
                            ) tabx on 
                                Items.KeyId = tabx.complementKeyid
                            where 
                                tabx.ComplementKeyId is null and 
                                Items.ItemType = 3; ";

            // itemGroupBE.Id is read before the try block, so a null itemGroupBE raises
            // NullReferenceException straight to the caller instead of being logged and turned
            // into null.
            p[0] = new MySqlParameter("@p_groupId", itemGroupBE.Id);

            try
            {
                // Both the query failure and every conversion failure below land in the same
                // catch, so the caller cannot tell them apart.
                DataTable dt = GetDataTable(sql, p);

                // The index form is kept because the loop body reads the current row both through
                // dt.Rows[i] and through dtrow.
                for (int i = 0; i < dt.Rows.Count; i++)
                {

                    // dtrow and dt.Rows[i] refer to the same DataRow, and the mapping below uses
                    // both forms interchangeably.
                    var dtrow = dt.Rows[i];

                    // A new ItemBE is created for each row. Properties that have no else branch
                    // below keep whatever value ItemBE gives them on construction.
                    ItemBE itemBE = new ItemBE();

                    // Id has no null check. A null Id turns into an empty string, Convert.ToInt32
                    // throws FormatException, and the whole call returns null instead of skipping
                    // that row.
                    itemBE.Id = Convert.ToInt32(dt.Rows[i]["Id"].ToString());

                    // Text columns all follow this pattern: the stored string when present,
                    // otherwise an empty string, so these ItemBE properties are never left null by
                    // this method.
                    if (!dtrow.IsNull("KeyId"))
                    {
                        itemBE.KeyId = dtrow["KeyId"].ToString();
                    }
                    else
                    {
                        itemBE.KeyId = "";
                    }

                    // Integer columns are converted through their string form, so a stored 4
                    // becomes "4" and then 4. Text that is not an integer throws and ends the
                    // method with a null result. A null column gives 0.
                    if (!dtrow.IsNull("GroupId"))
                    {
                        itemBE.GroupId = Convert.ToInt32(dt.Rows[i]["GroupId"].ToString());
                    }
                    else
                    {
                        itemBE.GroupId = 0;
                    }


                    if (!dtrow.IsNull("Description"))
                    {
                        itemBE.Description = dtrow["Description"].ToString();
                    }
                    else
                    {
                        itemBE.Description = "";
                    }

                    if (!dtrow.IsNull("ShortName1"))
                    {
                        itemBE.ShortName1 = dtrow["ShortName1"].ToString();
                    }
                    else
                    {
                        itemBE.ShortName1 = "";
                    }

                    if (!dtrow.IsNull("ShortName2"))
                    {
                        itemBE.ShortName2 = dtrow["ShortName2"].ToString();
                    }
                    else
                    {
                        itemBE.ShortName2 = "";
                    }

                    if (!dtrow.IsNull("ShortName3"))
                    {
                        itemBE.ShortName3 = dtrow["ShortName3"].ToString();
                    }
                    else
                    {
                        itemBE.ShortName3 = "";
                    }

                    if (!dtrow.IsNull("ShortName4"))
                    {
                        itemBE.ShortName4 = dtrow["ShortName4"].ToString();
                    }
                    else
                    {
                        itemBE.ShortName4 = "";
                    }

                    if (!dtrow.IsNull("ShortName5"))
                    {
                        itemBE.ShortName5 = dtrow["ShortName5"].ToString();
                    }
                    else
                    {
                        itemBE.ShortName5 = "";
                    }

                    // Barcode is kept as text even though a numeric BarcodeType column is read
                    // further down.
                    if (!dtrow.IsNull("Barcode"))
                    {
                        itemBE.Barcode = dtrow["Barcode"].ToString();
                    }
                    else
                    {
                        itemBE.Barcode = "";
                    }

                    // RetailPrice1 to RetailPrice5 pass their string form to
                    // StringUtils.StringToDecimal. A null column gives 0 rather than leaving the
                    // previous value.
                    if (!dtrow.IsNull("RetailPrice1"))
                    {
                        itemBE.RetailPrice1 = StringUtils.StringToDecimal(dtrow["RetailPrice1"].ToString());
                    }
                    else
                    {
                        itemBE.RetailPrice1 = 0;
                    }

                    if (!dtrow.IsNull("RetailPrice2"))
                    {
                        itemBE.RetailPrice2 = StringUtils.StringToDecimal(dtrow["RetailPrice2"].ToString());
                    }
                    else
                    {
                        itemBE.RetailPrice2 = 0;
                    }
                    
                    if (!dtrow.IsNull("RetailPrice3"))
                    {
                        itemBE.RetailPrice3 = StringUtils.StringToDecimal(dtrow["RetailPrice3"].ToString());
                    }
                    else
                    {
                        itemBE.RetailPrice3 = 0;
                    }
                    
                    if (!dtrow.IsNull("RetailPrice4"))
                    {
                        itemBE.RetailPrice4 = StringUtils.StringToDecimal(dtrow["RetailPrice4"].ToString());
                    }
                    else
                    {
                        itemBE.RetailPrice4 = 0;
                    }
                    
                    if (!dtrow.IsNull("RetailPrice5"))
                    {
                        itemBE.RetailPrice5 = StringUtils.StringToDecimal(dtrow["RetailPrice5"].ToString());
                    }
                    else
                    {
                        itemBE.RetailPrice5 = 0;
                    }
                        
                    // Tax1 to Tax5 are read as integers with the same null-to-zero rule as the
                    // other int columns.
                    if (!dtrow.IsNull("Tax1"))
                    {
                        itemBE.Tax1 = Convert.ToInt32(dtrow["Tax1"].ToString());
                    }
                    else
                    {
                        itemBE.Tax1 = 0;
                    }
                        
                    if (!dtrow.IsNull("Tax2"))
                    {
                        itemBE.Tax2 = Convert.ToInt32(dtrow["Tax2"].ToString());
                    }
                    else
                    {
                        itemBE.Tax2 = 0;
                    }
                        
                    if (!dtrow.IsNull("Tax3"))
                    {
                        itemBE.Tax3 = Convert.ToInt32(dtrow["Tax3"].ToString());
                    }
                    else
                    {
                        itemBE.Tax3 = 0;
                    }
                        
                    if (!dtrow.IsNull("Tax4"))
                    {
                        itemBE.Tax4 = Convert.ToInt32(dtrow["Tax4"].ToString());
                    }
                    else
                    {
                        itemBE.Tax4 = 0;
                    }
                        
                    if (!dtrow.IsNull("Tax5"))
                    {
                        itemBE.Tax5 = Convert.ToInt32(dtrow["Tax5"].ToString());
                    }
                    else
                    {
                        itemBE.Tax5 = 0;
                    }
                        
                    // The WHERE clause admits only rows with ItemType 3, so this property is 3 on
                    // every returned item unless that filter changes.
                    if (!dtrow.IsNull("ItemType"))
                    {
                        itemBE.ItemType = Convert.ToInt32(dtrow["ItemType"].ToString());
                    }
                    else
                    {
                        itemBE.ItemType = 0;
                    }

                    // UnitOfSale is an integer code, read with the null-to-zero rule.
                    if (!dtrow.IsNull("UnitOfSale"))
                    {
                        itemBE.UnitOfSale = Convert.ToInt32(dtrow["UnitOfSale"].ToString());
                    }
                    else
                    {
                        itemBE.UnitOfSale = 0;
                    }
                        
                    // Stock levels are decimals, so fractional quantities survive the mapping.
                    if (!dtrow.IsNull("CurrentStock"))
                    {
                        itemBE.CurrentStock = StringUtils.StringToDecimal(dtrow["CurrentStock"].ToString());
                    }
                    else
                    {
                        itemBE.CurrentStock = 0;
                    }
                        
                    if (!dtrow.IsNull("WarningStock"))
                    {
                        itemBE.WarningStock = StringUtils.StringToDecimal(dtrow["WarningStock"].ToString());
                    }
                    else
                    {
                        itemBE.WarningStock = 0;
                    }
                        
                    // ReplacementItem is kept as text, unlike the numeric columns around it. A
                    // null value becomes an empty string.
                    if (!dtrow.IsNull("ReplacementItem"))
                    {
                        itemBE.ReplacementItem = dtrow["ReplacementItem"].ToString();
                    }
                    else
                    {
                        itemBE.ReplacementItem = "";
                    }
                      
                    // ProductionWarehouse is an integer read with the null-to-zero rule.
                    if (!dtrow.IsNull("ProductionWarehouse"))
                    {
                        itemBE.ProductionWarehouse = Convert.ToInt32(dtrow["ProductionWarehouse"].ToString());
                    }
                    else
                    {
                        itemBE.ProductionWarehouse = 0;
                    }
                        
                    // The commission and maximum discount are decimal values, and both default to
                    // zero when null.
                    if (!dtrow.IsNull("SaleComission"))
                    {
                        itemBE.SaleComission = StringUtils.StringToDecimal(dtrow["SaleComission"].ToString());
                    }
                    else
                    {
                        itemBE.SaleComission = 0;
                    }
                        
                    if (!dtrow.IsNull("MaxDiscount"))
                    {
                        itemBE.MaxDiscount = StringUtils.StringToDecimal(dtrow["MaxDiscount"].ToString());
                    }
                    else
                    {
                        itemBE.MaxDiscount = 0;
                    }
                        
                    // The two printing-order columns are integers, and both fall back to 0 when
                    // null.
                    if (!dtrow.IsNull("OrdersPrintingOrder"))
                    {
                        itemBE.OrdersPrintingOrder = Convert.ToInt32(dtrow["OrdersPrintingOrder"].ToString());
                    }
                    else
                    {
                        itemBE.OrdersPrintingOrder = 0;
                    }
                        
                    if (!dtrow.IsNull("DocumentsPrintingOrder"))
                    {
                        itemBE.DocumentsPrintingOrder = Convert.ToInt32(dtrow["DocumentsPrintingOrder"].ToString());
                    }
                    else
                    {
                        itemBE.DocumentsPrintingOrder = 0;
                    }
                    
                    // Boolean flags have no else branch: a null column leaves the ItemBE property
                    // at its construction default. Non-null values go to DbUtil.GetBoolean as the
                    // raw column object, not as a string, unlike the numeric fields.
                    if (!dtrow.IsNull("Printer1"))
                    {
                        itemBE.Printer1 = DbUtil.GetBoolean(dtrow["Printer1"]);
                    }
                        
                    if (!dtrow.IsNull("Printer2"))
                    {
                        itemBE.Printer2 = DbUtil.GetBoolean(dtrow["Printer2"]);
                    }
                    
                    if (!dtrow.IsNull("Printer3"))
                    {
                        itemBE.Printer3 = DbUtil.GetBoolean(dtrow["Printer3"]);
                    }
                    
                    if (!dtrow.IsNull("Printer4"))
                    {
                        itemBE.Printer4 = DbUtil.GetBoolean(dtrow["Printer4"]);
                    }
                    
                    if (!dtrow.IsNull("Printer5"))
                    {
                        itemBE.Printer5 = DbUtil.GetBoolean(dtrow["Printer5"]);
                    }
                    
                    if (!dtrow.IsNull("Printer6"))
                    {
                        itemBE.Printer6 = DbUtil.GetBoolean(dtrow["Printer6"]);
                    }
                    
                    if (!dtrow.IsNull("Printer7"))
                    {
                        itemBE.Printer7 = DbUtil.GetBoolean(dtrow["Printer7"]);
                    }
                    
                    if (!dtrow.IsNull("Printer8"))
                    {
                        itemBE.Printer8 = DbUtil.GetBoolean(dtrow["Printer8"]);
                    }
                    
                    if (!dtrow.IsNull("Printer9"))
                    {
                        itemBE.Printer9 = DbUtil.GetBoolean(dtrow["Printer9"]);
                    }
                    
                    if (!dtrow.IsNull("Printer10"))
                    {
                        itemBE.Printer10 = DbUtil.GetBoolean(dtrow["Printer10"]);
                    }
                    
                    if (!dtrow.IsNull("Printer11"))
                    {
                        itemBE.Printer11 = DbUtil.GetBoolean(dtrow["Printer11"]);
                    }
                    
                    if (!dtrow.IsNull("Printer12"))
                    {
                        itemBE.Printer12 = DbUtil.GetBoolean(dtrow["Printer12"]);
                    }
                    
                    if (!dtrow.IsNull("Printer13"))
                    {
                        itemBE.Printer13 = DbUtil.GetBoolean(dtrow["Printer13"]);
                    }
                    
                    if (!dtrow.IsNull("Printer14"))
                    {
                        itemBE.Printer14 = DbUtil.GetBoolean(dtrow["Printer14"]);
                    }
                    
                    if (!dtrow.IsNull("Printer15"))
                    {
                        itemBE.Printer15 = DbUtil.GetBoolean(dtrow["Printer15"]);
                    }
                    
                    if (!dtrow.IsNull("Printer16"))
                    {
                        itemBE.Printer16 = DbUtil.GetBoolean(dtrow["Printer16"]);
                    }
                    
                    if (!dtrow.IsNull("Printer17"))
                    {
                        itemBE.Printer17 = DbUtil.GetBoolean(dtrow["Printer17"]);
                    }
                    
                    if (!dtrow.IsNull("Printer18"))
                    {
                        itemBE.Printer18 = DbUtil.GetBoolean(dtrow["Printer18"]);
                    }
                    
                    if (!dtrow.IsNull("Printer19"))
                    {
                        itemBE.Printer19 = DbUtil.GetBoolean(dtrow["Printer19"]);
                    }
                    
                    if (!dtrow.IsNull("Printer20"))
                    {
                        itemBE.Printer20 = DbUtil.GetBoolean(dtrow["Printer20"]);
                    }

                    // Remote1 to Remote5 are integers, and each is set to 0 when null rather than
                    // left at the default.
                    if (!dtrow.IsNull("Remote1"))
                    {
                        itemBE.Remote1 = Convert.ToInt32(dtrow["Remote1"].ToString());
                    }
                    else
                    {
                        itemBE.Remote1 = 0;
                    }
                        
                    if (!dtrow.IsNull("Remote2"))
                    {
                        itemBE.Remote2 = Convert.ToInt32(dtrow["Remote2"].ToString());
                    }
                    else
                    {
                        itemBE.Remote2 = 0;
                    }
                        
                    if (!dtrow.IsNull("Remote3"))
                    {
                        itemBE.Remote3 = Convert.ToInt32(dtrow["Remote3"].ToString());
                    }
                    else
                    {
                        itemBE.Remote3 = 0;
                    }
                        
                    if (!dtrow.IsNull("Remote4"))
                    {
                        itemBE.Remote4 = Convert.ToInt32(dtrow["Remote4"].ToString());
                    }
                    else
                    {
                        itemBE.Remote4 = 0;
                    }
                        
                    if (!dtrow.IsNull("Remote5"))
                    {
                        itemBE.Remote5 = Convert.ToInt32(dtrow["Remote5"].ToString());
                    }
                    else
                    {
                        itemBE.Remote5 = 0;
                    }
                    
                    // StockControl follows the boolean rule: it is set only when the column is not
                    // null.
                    if (!dtrow.IsNull("StockControl"))
                    {
                        itemBE.StockControl = DbUtil.GetBoolean(dtrow["StockControl"]);
                    }
                    
                    // The column ReplacementReports fills the property ReplacementReportsIncluded.
                    // The names differ, so a rename on either side has to be matched here by hand.
                    if (!dtrow.IsNull("ReplacementReports"))
                    {
                        itemBE.ReplacementReportsIncluded = DbUtil.GetBoolean(dtrow["ReplacementReports"]);
                    }
                                       
                    // Calories, Proteins, Fats and CarbonHydrates are decimals that default to
                    // zero when null.
                    if (!dtrow.IsNull("Calories"))
                    {
                        itemBE.Calories = StringUtils.StringToDecimal(dtrow["Calories"].ToString());
                    }
                    else
                    {
                        itemBE.Calories = 0;
                    }
                        
                    if (!dtrow.IsNull("Proteins"))
                    {
                        itemBE.Proteins = StringUtils.StringToDecimal(dtrow["Proteins"].ToString());
                    }
                    else
                    {
                        itemBE.Proteins = 0;
                    }
                        
                    if (!dtrow.IsNull("Fats"))
                    {
                        itemBE.Fats = StringUtils.StringToDecimal(dtrow["Fats"].ToString());
                    }
                    else
                    {
                        itemBE.Fats = 0;
                    }
                        
                    if (!dtrow.IsNull("CarbonHydrates"))
                    {
                        itemBE.CarbonHydrates = StringUtils.StringToDecimal(dtrow["CarbonHydrates"].ToString());
                    }
                    else
                    {
                        itemBE.CarbonHydrates = 0;
                    }

                    // Image and Video are stored as text and copied unchanged, with an empty
                    // string for null.
                    if (!dtrow.IsNull("Image"))
                    {
                        itemBE.Image = dtrow["Image"].ToString();
                    }
                    else
                    {
                        itemBE.Image = "";
                    }
                        
                    if (!dtrow.IsNull("Video"))
                    {
                        itemBE.Video = dtrow["Video"].ToString();
                    }
                    else
                    {
                        itemBE.Video = "";
                    }
                        
                    // ExtraDescription is a text column in the Items table itself, separate from
                    // the ItemsExtraFields table handled further down.
                    if (!dtrow.IsNull("ExtraDescription"))
                    {
                        itemBE.ExtraDescription = dtrow["ExtraDescription"].ToString();
                    }
                    else
                    {
                        itemBE.ExtraDescription = "";
                    }
                        
                    // RequiresQuantity and QuantityFromBalance follow the boolean rule without an
                    // else branch.
                    if (!dtrow.IsNull("RequiresQuantity"))
                    {
                        itemBE.RequiresQuantity = DbUtil.GetBoolean(dtrow["RequiresQuantity"]);
                    }
                  
                    if (!dtrow.IsNull("QuantityFromBalance"))
                    {
                        itemBE.QuantityFromBalance = DbUtil.GetBoolean(dtrow["QuantityFromBalance"]);
                    }
                        
                    // BarcodeType is an integer code that defaults to 0 when null.
                    if (!dtrow.IsNull("BarcodeType"))
                    {
                        itemBE.BarcodeType = Convert.ToInt32(dtrow["BarcodeType"].ToString());
                    }
                    else
                    {
                        itemBE.BarcodeType = 0;
                    }
                        
                    // ServiceTxAuto and GroupOnOrders are set only when their column holds a
                    // value.
                    if (!dtrow.IsNull("ServiceTxAuto"))
                    {
                        itemBE.ServiceTxAuto = DbUtil.GetBoolean(dtrow["ServiceTxAuto"]);
                    }

                    if (!dtrow.IsNull("GroupOnOrders"))
                    {
                        itemBE.GroupOnOrders = DbUtil.GetBoolean(dtrow["GroupOnOrders"]);
                    }

                    // PurchasePrice is a decimal with the usual zero default.
                    if (!dtrow.IsNull("PurchasePrice"))
                    {
                        itemBE.PurchasePrice = StringUtils.StringToDecimal(dtrow["PurchasePrice"].ToString());
                    }
                    else
                    {
                        itemBE.PurchasePrice = 0;
                    }
                        
                    // LocalPrinting, GroupOnKitchen, AskingPrice and NotMinConsumption all follow
                    // the boolean rule.
                    if (!dtrow.IsNull("LocalPrinting"))
                    {
                        itemBE.LocalPrinting = DbUtil.GetBoolean(dtrow["LocalPrinting"]);
                    }
                        
                    if (!dtrow.IsNull("GroupOnKitchen"))
                    {
                        itemBE.GroupOnKitchen = DbUtil.GetBoolean(dtrow["GroupOnKitchen"]);
                    }
                        
                    if (!dtrow.IsNull("AskingPrice"))
                    {
                        itemBE.AskingPrice = DbUtil.GetBoolean(dtrow["AskingPrice"]);
                    }

                    if (!dtrow.IsNull("NotMinConsumption"))
                    {
                        itemBE.NotMinConsumption = DbUtil.GetBoolean(dtrow["NotMinConsumption"]);
                    }
                    
                    // PreparationTime is decimal but has no else branch, unlike the other decimal
                    // columns. A null value therefore leaves the ItemBE default in place instead
                    // of setting 0.
                    if (!dtrow.IsNull("PreparationTime"))
                    {
                        itemBE.PreparationTime = StringUtils.StringToDecimal(dtrow["PreparationTime"].ToString());
                    }

                    // Rows are appended in the order the DataTable holds them. The SQL has no
                    // ORDER BY, so callers should not rely on any particular order.
                    ret.Add(itemBE);

                }
                // Reached only when every row mapped without an exception. With no matching items
                // this is an empty list, not null.
                return ret;
            }

            catch(Exception ex)
            {
                // Every failure in the try is logged and turned into null, so callers must test
                // for null before iterating the result.
                Log.Write(ex);
                return null;
            }

        }

        /// <summary>
        /// Replaces the complement items assigned to the destination item group
        /// with those assigned to the source item group.
        /// </summary>
        /// <param name="fromItemGroupId">Source Item Group Id</param>
        /// <param name="toItemGroupId">Destination Item Group Id</param>
        /// <returns>True on success, false if an error occurred.</returns>
        public bool ItemGroupComplementCopy(int fromItemGroupId, int toItemGroupId)
        {
            // The command text holds two statements. The delete clears the destination's links
            // first, then the insert-select copies each source ComplementKeyId under the
            // destination id, one row per source row, since there is no DISTINCT. If both ids are
            // equal, the delete empties that group before the select reads it, so the group ends
            // with no complements. A source group with no rows leaves the destination empty.
            string sql = 
                
                @"delete from ItemsGroupsComplements where groupId = @p_destinationItem;
                insert into ItemsGroupsComplements
                (groupId, ComplementKeyId)
                select 
                	@p_destinationItem, 
	                ComplementKeyId 
                from ItemsGroupsComplements 
                where 
		            groupId = @p_sourceItem; ";

            // The two entries are matched to the SQL by name, not by position. @p_destinationItem
            // appears twice in the text but needs only one parameter entry.
            MySqlParameter[] p = new MySqlParameter[2];
            
            p[0] = new MySqlParameter("@p_sourceItem", fromItemGroupId);
            p[1] = new MySqlParameter("@p_destinationItem", toItemGroupId);
           
            try
            {
                // The value ExecuteCommand returns is ignored here. Getting past this call without
                // an exception is what counts as success.
                ExecuteCommand(sql, p);
                return true;
                
            }

            catch (Exception ex)
            {
                // The exception is logged and reported only as false, so callers cannot tell which
                // statement failed.
                Log.Write(ex);
                return false;
            }
        }


        /// <summary>
        /// Inserts one ItemsExtraFields row for itemsExtraField.ItemKeyId, holding its ten
        /// name/value pairs and the current local time as SyncStamp. It returns whatever
        /// ExecuteCommand returns. Unlike the complement methods, errors are logged and then
        /// rethrown to the caller.
        /// </summary>
        public int ItemsExtraFieldsInsert(ItemsExtraFieldsBE itemsExtraField)
        {
            // 22 slots: the item key, ten names, ten values and the sync stamp. Adding a property
            // pair means growing this array, the column list and the VALUES list together.
            MySqlParameter[] p = new MySqlParameter[22];

            // Each name/value pair sits side by side in the VALUES list, matching the column order
            // above, so the Nth name and Nth value always land in PropertyNameN and
            // PropertyValueN.
            string sql =

                
@"INSERT INTO ItemsExtraFields(
	ItemKeyId,     
    PropertyName1,  
    PropertyValue1,    
    PropertyName2,  
    PropertyValue2,    
    PropertyName3,  
    PropertyValue3,    
    PropertyName4,  
    PropertyValue4,    
    PropertyName5,  
    PropertyValue5,    
    PropertyName6,  
    PropertyValue6,    
    PropertyName7,  
    PropertyValue7,    
    PropertyName8,  
    PropertyValue8,    
    PropertyName9,  
    PropertyValue9,    
    PropertyName10, 
    PropertyValue10, 
    SyncStamp
)
VALUES (
	@p_itemKeyId, 
	@p_propertyName1, @p_propertyValue1, 
	@p_propertyName2, @p_propertyValue2, 
	@p_propertyName3, @p_propertyValue3, 
	@p_propertyName4, @p_propertyValue4, 
	@p_propertyName5, @p_propertyValue5, 
	@p_propertyName6, @p_propertyValue6, 
	@p_propertyName7, @p_propertyValue7, 
	@p_propertyName8, @p_propertyValue8, 
	@p_propertyName9, @p_propertyValue9, 
	@p_propertyName10,@p_propertyValue10,
    @p_syncStamp
);";


            try
            {   

                // The parameters are built inside the try, so a null itemsExtraField raises
                // NullReferenceException here, which is logged and then rethrown.
                p[0] = new MySqlParameter("@p_ItemKeyId", itemsExtraField.ItemKeyId);
                p[1] = new MySqlParameter("@p_propertyName1", itemsExtraField.PropertyName1);
                p[2] = new MySqlParameter("@p_propertyValue1", itemsExtraField.PropertyValue1);
                p[3] = new MySqlParameter("@p_propertyName2", itemsExtraField.PropertyName2);
                p[4] = new MySqlParameter("@p_propertyValue2", itemsExtraField.PropertyValue2);
                p[5] = new MySqlParameter("@p_propertyName3", itemsExtraField.PropertyName3);
                p[6] = new MySqlParameter("@p_propertyValue3", itemsExtraField.PropertyValue3);
                p[7] = new MySqlParameter("@p_propertyName4", itemsExtraField.PropertyName4);
                p[8] = new MySqlParameter("@p_propertyValue4", itemsExtraField.PropertyValue4);
                p[9] = new MySqlParameter("@p_propertyName5", itemsExtraField.PropertyName5);
                p[10] = new MySqlParameter("@p_propertyValue5", itemsExtraField.PropertyValue5);
                p[11] = new MySqlParameter("@p_propertyName6", itemsExtraField.PropertyName6);
                p[12] = new MySqlParameter("@p_propertyValue6", itemsExtraField.PropertyValue6);
                p[13] = new MySqlParameter("@p_propertyName7", itemsExtraField.PropertyName7);
                p[14] = new MySqlParameter("@p_propertyValue7", itemsExtraField.PropertyValue7);
                p[15] = new MySqlParameter("@p_propertyName8", itemsExtraField.PropertyName8);
                p[16] = new MySqlParameter("@p_propertyValue8", itemsExtraField.PropertyValue8);
                p[17] = new MySqlParameter("@p_propertyName9", itemsExtraField.PropertyName9);
                p[18] = new MySqlParameter("@p_propertyValue9", itemsExtraField.PropertyValue9);
                p[19] = new MySqlParameter("@p_propertyName10", itemsExtraField.PropertyName10);
                p[20] = new MySqlParameter("@p_propertyValue10", itemsExtraField.PropertyValue10);
                // DateTime.Now is the local machine time, taken while the parameters are built.
                // Every insert and update therefore stamps the row with the moment of that write.
                p[21] = new MySqlParameter("@p_syncStamp", DateTime.Now);

                // The result of ExecuteCommand is passed straight back to the caller without any
                // check.
                return ExecuteCommand(sql, p);
                
            }
            
            catch (Exception ex)
            {
                // The exception is logged here and then thrown again, so the caller still receives
                // it.
                Log.Write(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Overwrites all ten name/value pairs and the SyncStamp of the row whose ItemKeyId
        /// matches. The key appears only in the WHERE clause and is never changed. If no row has
        /// that key the UPDATE touches nothing, so the first save for an item has to go through
        /// ItemsExtraFieldsInsert.
        /// </summary>
        public int ItemsExtraFieldsUpdate(ItemsExtraFieldsBE itemsExtraField)
        {
            // This uses the same 22-slot layout as the insert, with the key used for matching in
            // the WHERE clause rather than written.
            MySqlParameter[] p = new MySqlParameter[22];

            // Every pair is assigned, so an empty or null pair on itemsExtraField overwrites what
            // was stored. There is no partial update.
            string sql = 

            @"Update ItemsExtraFields
	        Set        
    
			    
    
        PropertyName1  = @p_propertyName1 ,
        PropertyValue1  = @p_propertyValue1,
        PropertyName2  = @p_propertyName2 , 
        PropertyValue2  = @p_propertyValue2,
        PropertyName3  = @p_propertyName3 , 
        PropertyValue3  = @p_propertyValue3,
        PropertyName4  = @p_propertyName4 , 
        PropertyValue4  = @p_propertyValue4,
        PropertyName5  = @p_propertyName5 , 
        PropertyValue5  = @p_propertyValue5,
        PropertyName6  = @p_propertyName6 , 
        PropertyValue6  = @p_propertyValue6,
        PropertyName7  = @p_propertyName7 , 
        PropertyValue7  = @p_propertyValue7,
        PropertyName8  = @p_propertyName8 , 
        PropertyValue8  = @p_propertyValue8,
        PropertyName9  = @p_propertyName9 ,
        PropertyValue9  = @p_propertyValue9,
        PropertyName10 = @p_propertyName10, 
        PropertyValue10 = @p_propertyValue10,
        SyncStamp = @p_syncStamp     
	        Where 
		        ItemKeyId = @p_itemKeyId;";

            try
            {
                

                // As in the insert, a null argument fails here inside the try and is logged before
                // it is rethrown.
                p[0] = new MySqlParameter("@p_ItemKeyId", itemsExtraField.ItemKeyId);
                p[1] = new MySqlParameter("@p_propertyName1", itemsExtraField.PropertyName1);
                p[2] = new MySqlParameter("@p_propertyValue1", itemsExtraField.PropertyValue1);
                p[3] = new MySqlParameter("@p_propertyName2", itemsExtraField.PropertyName2);
                p[4] = new MySqlParameter("@p_propertyValue2", itemsExtraField.PropertyValue2);
                p[5] = new MySqlParameter("@p_propertyName3", itemsExtraField.PropertyName3);
                p[6] = new MySqlParameter("@p_propertyValue3", itemsExtraField.PropertyValue3);
                p[7] = new MySqlParameter("@p_propertyName4", itemsExtraField.PropertyName4);
                p[8] = new MySqlParameter("@p_propertyValue4", itemsExtraField.PropertyValue4);
                p[9] = new MySqlParameter("@p_propertyName5", itemsExtraField.PropertyName5);
                p[10] = new MySqlParameter("@p_propertyValue5", itemsExtraField.PropertyValue5);
                p[11] = new MySqlParameter("@p_propertyName6", itemsExtraField.PropertyName6);
                p[12] = new MySqlParameter("@p_propertyValue6", itemsExtraField.PropertyValue6);
                p[13] = new MySqlParameter("@p_propertyName7", itemsExtraField.PropertyName7);
                p[14] = new MySqlParameter("@p_propertyValue7", itemsExtraField.PropertyValue7);
                p[15] = new MySqlParameter("@p_propertyName8", itemsExtraField.PropertyName8);
                p[16] = new MySqlParameter("@p_propertyValue8", itemsExtraField.PropertyValue8);
                p[17] = new MySqlParameter("@p_propertyName9", itemsExtraField.PropertyName9);
                p[18] = new MySqlParameter("@p_propertyValue9", itemsExtraField.PropertyValue9);
                p[19] = new MySqlParameter("@p_propertyName10", itemsExtraField.PropertyName10);
                p[20] = new MySqlParameter("@p_propertyValue10", itemsExtraField.PropertyValue10);
                // The update refreshes SyncStamp to the current local time, just as the insert
                // sets it.
                p[21] = new MySqlParameter("@p_syncStamp", DateTime.Now);

                // The caller receives the raw ExecuteCommand result.
                return ExecuteCommand(sql, p);

            }

            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Removes the extra-field row keyed by itemsExtraField.ItemKeyId. Only the key is read, so
        /// the property pairs on the argument have no effect.
        /// </summary>
        public int ItemsExtraFieldsDelete(ItemsExtraFieldsBE itemsExtraField)
        {
            MySqlParameter[] p = new MySqlParameter[1];

            string sql =

@"DELETE FROM itemsextrafields
WHERE ItemKeyId = @p_ItemKeyId;";

            try
            {

                // A null argument throws here inside the try, so it is logged and then rethrown.
                p[0] = new MySqlParameter("@p_ItemKeyId", itemsExtraField.ItemKeyId);

                // The result of ExecuteCommand is returned unchanged.
                return ExecuteCommand(sql, p);

            }

            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Loads the extra-field row for one item key and maps it into a new ItemsExtraFieldsBE. It
        /// returns null when GetDataRow gives back no row. SyncStamp is not selected, so the
        /// returned object never carries it.
        /// </summary>
        public ItemsExtraFieldsBE ItemsExtraFieldsSelect(string itemKeyId)
        {
            MySqlParameter[] p = new MySqlParameter[1];

            string sql =

@"SELECT PropertyName1,
        PropertyValue1,
        PropertyName2,
        PropertyValue2,
        PropertyName3,
        PropertyValue3,
        PropertyName4,
        PropertyValue4,
        PropertyName5,
        PropertyValue5,
        PropertyName6,
        PropertyValue6,
        PropertyName7,
        PropertyValue7,
        PropertyName8,
        PropertyValue8,
        PropertyName9,
        PropertyValue9,
        PropertyName10,
        PropertyValue10
    FROM ItemsExtraFields
WHERE ItemKeyId = @p_ItemKeyId;";


            try
            {
                // The key is passed as a parameter rather than placed into the SQL text.
                p[0] = new MySqlParameter("@p_ItemKeyId", itemKeyId);

                // The null test below handles GetDataRow giving back no row for this key.
                DataRow dr = GetDataRow(sql, p);

                if (dr != null)
                {
                    ItemsExtraFieldsBE itemsExtraFieldsBE = new ItemsExtraFieldsBE();

                    // ItemKeyId is not in the SELECT list, so it is copied from the argument
                    // instead of from the row.
                    itemsExtraFieldsBE.ItemKeyId = itemKeyId;

                    #region propriedades extra
                    // All twenty columns map to the property of the same name as strings, with an
                    // empty string for null. A returned object therefore never has null names or
                    // values.
                    if (!dr.IsNull("PropertyName1"))
                    {
                        itemsExtraFieldsBE.PropertyName1 = dr["PropertyName1"].ToString();
                    }
                    else
                    {
                        itemsExtraFieldsBE.PropertyName1 = "";
                    }

                    if (!dr.IsNull("PropertyValue1"))
                    {
                        itemsExtraFieldsBE.PropertyValue1 = dr["PropertyValue1"].ToString();
                    }
                    else
                    {
                        itemsExtraFieldsBE.PropertyValue1 = "";
                    }

                    if (!dr.IsNull("PropertyName2"))
                    {
                        itemsExtraFieldsBE.PropertyName2 = dr["PropertyName2"].ToString();
                    }
                    else
                    {
                        itemsExtraFieldsBE.PropertyName2 = "";
                    }

                    if (!dr.IsNull("PropertyValue2"))
                    {
                        itemsExtraFieldsBE.PropertyValue2 = dr["PropertyValue2"].ToString();
                    }
                    else
                    {
                        itemsExtraFieldsBE.PropertyValue2 = "";
                    }

                    if (!dr.IsNull("PropertyName3"))
                    {
                        itemsExtraFieldsBE.PropertyName3 = dr["PropertyName3"].ToString();
                    }
                    else
                    {
                        itemsExtraFieldsBE.PropertyName3 = "";
                    }

                    if (!dr.IsNull("PropertyValue3"))
                    {
                        itemsExtraFieldsBE.PropertyValue3 = dr["PropertyValue3"].ToString();
                    }
                    else
                    {
                        itemsExtraFieldsBE.PropertyValue3 = "";
                    }

                    if (!dr.IsNull("PropertyName4"))
                    {
                        itemsExtraFieldsBE.PropertyName4 = dr["PropertyName4"].ToString();
                    }
                    else
                    {
                        itemsExtraFieldsBE.PropertyName4 = "";
                    }

                    if (!dr.IsNull("PropertyValue4"))
                    {
                        itemsExtraFieldsBE.PropertyValue4 = dr["PropertyValue4"].ToString();
                    }
                    else
                    {
                        itemsExtraFieldsBE.PropertyValue4 = "";
                    }

                    if (!dr.IsNull("PropertyName5"))
                    {
                        itemsExtraFieldsBE.PropertyName5 = dr["PropertyName5"].ToString();
                    }
                    else
                    {
                        itemsExtraFieldsBE.PropertyName5 = "";
                    }

                    if (!dr.IsNull("PropertyValue5"))
                    {
                        itemsExtraFieldsBE.PropertyValue5 = dr["PropertyValue5"].ToString();
                    }
                    else
                    {
                        itemsExtraFieldsBE.PropertyValue5 = "";
                    }
                    if (!dr.IsNull("PropertyName6"))
                    {
                        itemsExtraFieldsBE.PropertyName6 = dr["PropertyName6"].ToString();
                    }
                    else
                    {
                        itemsExtraFieldsBE.PropertyName6 = "";
                    }

                    if (!dr.IsNull("PropertyValue6"))
                    {
                        itemsExtraFieldsBE.PropertyValue6 = dr["PropertyValue6"].ToString();
                    }
                    else
                    {
                        itemsExtraFieldsBE.PropertyValue6 = "";
                    }

                    if (!dr.IsNull("PropertyName7"))
                    {
                        itemsExtraFieldsBE.PropertyName7 = dr["PropertyName7"].ToString();
                    }
                    else
                    {
                        itemsExtraFieldsBE.PropertyName7 = "";
                    }

                    if (!dr.IsNull("PropertyValue7"))
                    {
                        itemsExtraFieldsBE.PropertyValue7 = dr["PropertyValue7"].ToString();
                    }
                    else
                    {
                        itemsExtraFieldsBE.PropertyValue7 = "";
                    }

                    if (!dr.IsNull("PropertyName8"))
                    {
                        itemsExtraFieldsBE.PropertyName8 = dr["PropertyName8"].ToString();
                    }
                    else
                    {
                        itemsExtraFieldsBE.PropertyName8 = "";
                    }

                    if (!dr.IsNull("PropertyValue8"))
                    {
                        itemsExtraFieldsBE.PropertyValue8 = dr["PropertyValue8"].ToString();
                    }
                    else
                    {
                        itemsExtraFieldsBE.PropertyValue8 = "";
                    }

                    if (!dr.IsNull("PropertyName9"))
                    {
                        itemsExtraFieldsBE.PropertyName9 = dr["PropertyName9"].ToString();
                    }
                    else
                    {
                        itemsExtraFieldsBE.PropertyName9 = "";
                    }

                    if (!dr.IsNull("PropertyValue9"))
                    {
                        itemsExtraFieldsBE.PropertyValue9 = dr["PropertyValue9"].ToString();
                    }
                    else
                    {
                        itemsExtraFieldsBE.PropertyValue9 = "";
                    }

                    if (!dr.IsNull("PropertyName10"))
                    {
                        itemsExtraFieldsBE.PropertyName10 = dr["PropertyName10"].ToString();
                    }
                    else
                    {
                        itemsExtraFieldsBE.PropertyName10 = "";
                    }

                    if (!dr.IsNull("PropertyValue10"))
                    {
                        itemsExtraFieldsBE.PropertyValue10 = dr["PropertyValue10"].ToString();
                    }
                    else
                    {
                        itemsExtraFieldsBE.PropertyValue10 = "";
                    }
                    #endregion

                    return itemsExtraFieldsBE;
                }
                else
                {
                    // No matching row gives null, not an empty object, so callers can tell a
                    // missing record from one whose fields are all blank.
                    return null;
                }
            }

            catch (Exception ex)
            {
                // The error is logged and then rethrown, matching the other extra-field methods.
                Log.Write(ex);
                throw ex;
            }
        }

    }
}
