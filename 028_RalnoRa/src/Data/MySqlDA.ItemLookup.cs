/*
 * Looks up one row of the Items table and maps it onto an ItemBE, and suggests the next item key
 * to offer. ItemSelect builds one SELECT whose WHERE clause matches either Barcode or KeyId
 * against a single parameter. It reads the row through the class's GetDataRow and copies each
 * non-null column into the entity, using a converter chosen by the column's type.
 * GetNewSugestedKeyId asks MySQL for the highest existing key plus one, either as a plain number
 * or after the prefix in IniFile.ItemsPrefix, and then steps past the 9000–9199 band. Both methods
 * log exceptions with Log.Write; the lookup rethrows, while the key suggestion returns an empty
 * string.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class MySqlDA 
    {
        /// <summary>
        /// Returns the item whose KeyId equals itemKeyId, or, when isBarCode is true, whose
        /// non-blank Barcode does. It returns null when GetDataRow gives back no row. Conversion
        /// and database errors are logged and rethrown, so callers can tell "not found" (null)
        /// apart from a failure (an exception).
        /// </summary>
        public ItemBE ItemSelect(string itemKeyId, bool isBarCode)
        {
            ItemBE item;
            DataRow row;
            // One parameter is enough for both WHERE variants, because each compares a single
            // column with @p_KeyId.
            MySqlParameter[] param = new MySqlParameter[1];
            // The ifnull/cast wrappers give defaults to NULL columns. GroupOnOrders,
            // GroupOnKitchen, AskingPrice, GroupOnAccount, FollowItem and CapacityUnit become 1;
            // LocalPrinting, NotMinConsumption, ShowComplements, PurchasePrice, PreparationTime,
            // KerbWeight, Capacity and MaxQuantityFractionated become 0. Those columns never take
            // the IsNull skip below, so they always overwrite the entity's defaults. The text ends
            // in a bare Where, so one of the two branches below must be appended before it runs.
            string query = @"Select 
                    Id, KeyId, GroupId, Description, ShortName1, ShortName2, ShortName3, ShortName4, ShortName5, Barcode, RetailPrice1    
                    , RetailPrice2, RetailPrice3, RetailPrice4, RetailPrice5, Tax1, Tax2, Tax3, Tax4, Tax5, ItemType, UnitOfSale    
                    , CurrentStock, WarningStock, ReplacementItem, ProductionWarehouse, SaleComission, MaxDiscount, OrdersPrintingOrder    
                    , DocumentsPrintingOrder, Printer1, Printer2, Printer3, Printer4, Printer5, Printer6, Printer7, Printer8    
                    , Printer9, Printer10, Printer11, Printer12, Printer13, Printer14, Printer15, Printer16, Printer17, Printer18    
                    , Printer19, Printer20, Remote1, Remote2, Remote3, Remote4, Remote5, StockControl, ReplacementReports 
                    ,Calories, Proteins    , Fats, CarbonHydrates, Image, Video, ExtraDescription, RequiresQuantity, QuantityFromBalance, BarcodeType, ServiceTxAuto    
                    , cast(ifnull(GroupOnOrders,1)as signed) as GroupOnOrders, cast(ifnull(PurchasePrice,0)as decimal(18,6)) as PurchasePrice, cast(ifnull(LocalPrinting,0)as signed) as LocalPrinting 
	                , cast(ifnull(GroupOnKitchen,1)as signed) as GroupOnKitchen, cast(ifnull(AskingPrice, 1)as signed) as AskingPrice, cast(ifnull(NotMinConsumption,0)as signed) as NotMinConsumption    
                    , ifnull(PreparationTime,0) as PreparationTime, SyncStamp, cast(ifnull(GroupOnAccount, 1)as signed) as GroupOnAccount, ifnull(KerbWeight,0) as KerbWeight    
                    , cast(ifnull(ShowComplements,0) as signed) as ShowComplements, ifnull(Capacity, 0) as Capacity, ifnull(CapacityUnit, 1) as CapacityUnit, cast(ifnull(FollowItem,1) as signed) as FollowItem    
                    , NetPrice1, NetPrice2, NetPrice3, NetPrice4, NetPrice5, PurchaseNetPrice, PictureId, ThumbId, Discontinued, Commission, SchedulerResource    
                    , NcmCode, NcmRegion, ifnull(MaxQuantityFractionated, 0) as MaxQuantityFractionated, StockType, MinimumStockWarning, NegativeStockPermission, WarningMessage, CreationDate    
                    , MarginRef1, MarginRef2, MarginRef3, MarginRef4, MarginRef5    
                    , IcmsCode, IcmsTax, PisInCode, PisInTax, PisOutCode, PisOutTax, CofinsInCode, CofinsInTax, CofinsOutCode, CofinsOutTax, IpiCode, IpiTax, Measure1, Measure2, Measure3, Cfop    
                    , VisibleOnFamiX, VisibleOnAutoPLU, VisibleOnDelivery, VisibleOnFamiN, VisibleOnMobile, AlternativeTaxId 
                    From Items
                    Where";
            if (isBarCode)
            {
                // The Trim/ifnull test keeps rows with a NULL, empty or all-space Barcode out of
                // the result. For example, searching for '' against a row whose Barcode is ''
                // passes the equality but fails the second condition, so an item with no barcode
                // is never returned.
                query += @"
                     Barcode = @p_KeyId and Trim(ifnull(Barcode,'')) != '' ;";
            }
            else
            {
                // The KeyId lookup has no blank test; it matches on KeyId alone.
                query += @"
                     KeyId = @p_KeyId;";
            }

            try
            {
                // The key goes in as a parameter rather than being concatenated into the query, so
                // quotes inside a key or barcode need no escaping here.
                param[0] = new MySqlParameter("@p_keyId", itemKeyId);

                // Only the single DataRow handed back is mapped. A null row is the one "not found"
                // signal this method checks.
                row = this.GetDataRow(query, param);
                if (row != null)
                {
                    // Each column below is copied only when it is not DBNull. A NULL therefore
                    // leaves the property at whatever value a new ItemBE already holds.
                    item = new ItemBE();

                    // Integer columns are converted from their string form with Convert.ToInt32.
                    // Text such as '1.5' throws FormatException, which lands in the catch block
                    // and is rethrown.
                    if (!row.IsNull("Id")) item.Id = Convert.ToInt32(row["Id"].ToString());
                    item.KeyId = row["KeyId"].ToString();
                    if (!row.IsNull("GroupId")) item.GroupId = Convert.ToInt32(row["GroupId"].ToString());
                    if (!row.IsNull("Description")) item.Description = row["Description"].ToString();
                    if (!row.IsNull("ShortName1")) item.ShortName1 = row["ShortName1"].ToString();
                    if (!row.IsNull("ShortName2")) item.ShortName2 = row["ShortName2"].ToString();
                    if (!row.IsNull("ShortName3")) item.ShortName3 = row["ShortName3"].ToString();
                    if (!row.IsNull("ShortName4")) item.ShortName4 = row["ShortName4"].ToString();
                    if (!row.IsNull("ShortName5")) item.ShortName5 = row["ShortName5"].ToString();
                    if (!row.IsNull("Barcode")) item.Barcode = row["Barcode"].ToString();
                    // Decimal-valued columns are converted from their text through
                    // StringUtils.StringToDecimal.
                    if (!row.IsNull("RetailPrice1")) item.RetailPrice1 = StringUtils.StringToDecimal(row["RetailPrice1"].ToString());
                    if (!row.IsNull("RetailPrice2")) item.RetailPrice2 = StringUtils.StringToDecimal(row["RetailPrice2"].ToString());
                    if (!row.IsNull("RetailPrice3")) item.RetailPrice3 = StringUtils.StringToDecimal(row["RetailPrice3"].ToString());
                    if (!row.IsNull("RetailPrice4")) item.RetailPrice4 = StringUtils.StringToDecimal(row["RetailPrice4"].ToString());
                    if (!row.IsNull("RetailPrice5")) item.RetailPrice5 = StringUtils.StringToDecimal(row["RetailPrice5"].ToString());
                    if (!row.IsNull("PurchasePrice")) item.PurchasePrice = StringUtils.StringToDecimal(row["PurchasePrice"].ToString());
                    if (!row.IsNull("Tax1")) item.Tax1 = Convert.ToInt32(row["Tax1"].ToString());
                    if (!row.IsNull("Tax2")) item.Tax2 = Convert.ToInt32(row["Tax2"].ToString());
                    if (!row.IsNull("Tax3")) item.Tax3 = Convert.ToInt32(row["Tax3"].ToString());
                    if (!row.IsNull("Tax4")) item.Tax4 = Convert.ToInt32(row["Tax4"].ToString());
                    if (!row.IsNull("Tax5")) item.Tax5 = Convert.ToInt32(row["Tax5"].ToString());
                    if (!row.IsNull("ItemType")) item.ItemType = Convert.ToInt32(row["ItemType"].ToString());
                    if (!row.IsNull("UnitOfSale")) item.UnitOfSale = Convert.ToInt32(row["UnitOfSale"].ToString());
                    if (!row.IsNull("CurrentStock")) item.CurrentStock = StringUtils.StringToDecimal(row["CurrentStock"].ToString());
                    if (!row.IsNull("WarningStock")) item.WarningStock = StringUtils.StringToDecimal(row["WarningStock"].ToString());
                    if (!row.IsNull("ReplacementItem")) item.ReplacementItem = row["ReplacementItem"].ToString();
                    if (!row.IsNull("ProductionWarehouse")) item.ProductionWarehouse = Convert.ToInt32(row["ProductionWarehouse"].ToString());
                    if (!row.IsNull("SaleComission")) item.SaleComission = StringUtils.StringToDecimal(row["SaleComission"].ToString());
                    if (!row.IsNull("MaxDiscount")) item.MaxDiscount = StringUtils.StringToDecimal(row["MaxDiscount"].ToString());
                    if (!row.IsNull("OrdersPrintingOrder")) item.OrdersPrintingOrder =
                            Convert.ToInt32(row["OrdersPrintingOrder"].ToString());
                    if (!row.IsNull("DocumentsPrintingOrder")) item.DocumentsPrintingOrder =
                            Convert.ToInt32(row["DocumentsPrintingOrder"].ToString());
                    // Flag columns are passed to DbUtil.GetBoolean as the raw column object, not
                    // as text.
                    if (!row.IsNull("Printer1")) item.Printer1 = DbUtil.GetBoolean(row["Printer1"]);
                    if (!row.IsNull("Printer2")) item.Printer2 = DbUtil.GetBoolean(row["Printer2"]);
                    if (!row.IsNull("Printer3")) item.Printer3 = DbUtil.GetBoolean(row["Printer3"]);
                    if (!row.IsNull("Printer4")) item.Printer4 = DbUtil.GetBoolean(row["Printer4"]);
                    if (!row.IsNull("Printer5")) item.Printer5 = DbUtil.GetBoolean(row["Printer5"]);
                    if (!row.IsNull("Printer6")) item.Printer6 = DbUtil.GetBoolean(row["Printer6"]);
                    if (!row.IsNull("Printer7")) item.Printer7 = DbUtil.GetBoolean(row["Printer7"]);
                    if (!row.IsNull("Printer8")) item.Printer8 = DbUtil.GetBoolean(row["Printer8"]);
                    if (!row.IsNull("Printer9")) item.Printer9 = DbUtil.GetBoolean(row["Printer9"]);
                    if (!row.IsNull("Printer10")) item.Printer10 = DbUtil.GetBoolean(row["Printer10"]);
                    if (!row.IsNull("Printer11")) item.Printer11 = DbUtil.GetBoolean(row["Printer11"]);
                    if (!row.IsNull("Printer12")) item.Printer12 = DbUtil.GetBoolean(row["Printer12"]);
                    if (!row.IsNull("Printer13")) item.Printer13 = DbUtil.GetBoolean(row["Printer13"]);
                    if (!row.IsNull("Printer14")) item.Printer14 = DbUtil.GetBoolean(row["Printer14"]);
                    if (!row.IsNull("Printer15")) item.Printer15 = DbUtil.GetBoolean(row["Printer15"]);
                    if (!row.IsNull("Printer16")) item.Printer16 = DbUtil.GetBoolean(row["Printer16"]);
                    if (!row.IsNull("Printer17")) item.Printer17 = DbUtil.GetBoolean(row["Printer17"]);
                    if (!row.IsNull("Printer18")) item.Printer18 = DbUtil.GetBoolean(row["Printer18"]);
                    if (!row.IsNull("Printer19")) item.Printer19 = DbUtil.GetBoolean(row["Printer19"]);
                    if (!row.IsNull("Printer20")) item.Printer20 = DbUtil.GetBoolean(row["Printer20"]);
                    if (!row.IsNull("Remote1")) item.Remote1 = Convert.ToInt32(row["Remote1"].ToString());
                    if (!row.IsNull("Remote2")) item.Remote2 = Convert.ToInt32(row["Remote2"].ToString());
                    if (!row.IsNull("Remote3")) item.Remote3 = Convert.ToInt32(row["Remote3"].ToString());
                    if (!row.IsNull("Remote4")) item.Remote4 = Convert.ToInt32(row["Remote4"].ToString());
                    if (!row.IsNull("Remote5")) item.Remote5 = Convert.ToInt32(row["Remote5"].ToString());
                    if (!row.IsNull("StockControl")) item.StockControl = DbUtil.GetBoolean(row["StockControl"]);
                    if (!row.IsNull("ReplacementReports")) item.ReplacementReportsIncluded = DbUtil.GetBoolean(row["ReplacementReports"]);
                    if (!row.IsNull("Calories")) item.Calories = StringUtils.StringToDecimal(row["Calories"].ToString());
                    if (!row.IsNull("Proteins")) item.Proteins = StringUtils.StringToDecimal(row["Proteins"].ToString());
                    if (!row.IsNull("Fats")) item.Fats = StringUtils.StringToDecimal(row["Fats"].ToString());
                    if (!row.IsNull("CarbonHydrates")) item.CarbonHydrates = StringUtils.StringToDecimal(row["CarbonHydrates"].ToString());
                    if (!row.IsNull("Image")) item.Image = row["Image"].ToString();
                    if (!row.IsNull("Video")) item.Video = row["Video"].ToString();
                    if (!row.IsNull("ExtraDescription")) item.ExtraDescription = row["ExtraDescription"].ToString();
                    if (!row.IsNull("RequiresQuantity")) item.RequiresQuantity = DbUtil.GetBoolean(row["RequiresQuantity"]);
                    if (!row.IsNull("QuantityFromBalance")) item.QuantityFromBalance = DbUtil.GetBoolean(row["QuantityFromBalance"]);
                    if (!row.IsNull("BarcodeType")) item.BarcodeType = Convert.ToInt32(row["BarcodeType"].ToString());
                    if (!row.IsNull("ServiceTxAuto")) item.ServiceTxAuto = DbUtil.GetBoolean(row["ServiceTxAuto"]);
                    if (!row.IsNull("GroupOnOrders")) item.GroupOnOrders = DbUtil.GetBoolean(row["GroupOnOrders"]);
                    if (!row.IsNull("LocalPrinting")) item.LocalPrinting = DbUtil.GetBoolean(row["LocalPrinting"]);
                    if (!row.IsNull("GroupOnKitchen")) item.GroupOnKitchen = DbUtil.GetBoolean(row["GroupOnKitchen"]);
                    if (!row.IsNull("AskingPrice")) item.AskingPrice = DbUtil.GetBoolean(row["AskingPrice"]);
                    if (!row.IsNull("NotMinConsumption")) item.NotMinConsumption = DbUtil.GetBoolean(row["NotMinConsumption"]);
                    if (!row.IsNull("PreparationTime")) item.PreparationTime = StringUtils.StringToDecimal(row["PreparationTime"].ToString());
                    // Convert.ToDateTime parses the stamp's text form using the current culture. A
                    // NULL SyncStamp is filled with the local clock time at the moment of reading,
                    // so two reads of the same NULL row give different stamps.
                    if (!row.IsNull("SyncStamp")) item.SyncStamp = Convert.ToDateTime(row["SyncStamp"].ToString());
                    else
                    {
                        item.SyncStamp = DateTime.Now;
                    }
                    if (!row.IsNull("GroupOnAccount")) item.GroupOnAccount = DbUtil.GetBoolean(row["GroupOnAccount"]);
                    if (!row.IsNull("KerbWeight")) item.KerbWeight = StringUtils.StringToDecimal(row["KerbWeight"].ToString());
                    if (!row.IsNull("ShowComplements")) item.ShowComplements = DbUtil.GetBoolean(row["ShowComplements"]);
                    if (!row.IsNull("SyncStamp")) item.SyncStamp = Convert.ToDateTime(row["SyncStamp"].ToString());
                    if (!row.IsNull("Capacity")) item.Capacity = StringUtils.StringToDecimal(row["Capacity"].ToString());
                    if (!row.IsNull("CapacityUnit")) item.CapacityUnit = Convert.ToInt32(row["CapacityUnit"].ToString());
                    if (!row.IsNull("FollowItem")) item.FollowItem = DbUtil.GetBoolean(row["FollowItem"]);
                    if (!row.IsNull("NetPrice1")) item.NetPrice1 = StringUtils.StringToDecimal(row["NetPrice1"].ToString());
                    if (!row.IsNull("NetPrice2")) item.NetPrice2 = StringUtils.StringToDecimal(row["NetPrice2"].ToString());
                    if (!row.IsNull("NetPrice3")) item.NetPrice3 = StringUtils.StringToDecimal(row["NetPrice3"].ToString());
                    if (!row.IsNull("NetPrice4")) item.NetPrice4 = StringUtils.StringToDecimal(row["NetPrice4"].ToString());
                    if (!row.IsNull("NetPrice5")) item.NetPrice5 = StringUtils.StringToDecimal(row["NetPrice5"].ToString());
                    if (!row.IsNull("PurchaseNetPrice")) item.PurchaseNetPrice = StringUtils.StringToDecimal(row["PurchaseNetPrice"].ToString());
                    // The empty-string check stops new Guid from throwing on ''. Any other text
                    // that is not a GUID still throws FormatException and is rethrown.
                    if (!row.IsNull("PictureId") && !string.IsNullOrEmpty(row["PictureId"].ToString()))
                        item.PictureId = new System.Guid(row["PictureId"].ToString());
                    if (!row.IsNull("ThumbId") && !string.IsNullOrEmpty(row["ThumbId"].ToString()))
                        item.ThumbId = new System.Guid(row["ThumbId"].ToString());
                    if (!row.IsNull("Discontinued")) item.Discontinued = DbUtil.GetBoolean(row["Discontinued"]);
                    if (!row.IsNull("Commission")) item.Commission = StringUtils.StringToDecimal(row["Commission"].ToString());
                    if (!row.IsNull("SchedulerResource") && !string.IsNullOrEmpty(row["SchedulerResource"].ToString()))
                        item.SchedulerResource = new System.Guid(row["SchedulerResource"].ToString());
                    if (!row.IsNull("PictureId") && !string.IsNullOrEmpty(row["PictureId"].ToString()))
                        item.PictureId = new System.Guid(row["PictureId"].ToString());
                    if (!row.IsNull("ThumbId") && !string.IsNullOrEmpty(row["ThumbId"].ToString()))
                        item.ThumbId = new System.Guid(row["ThumbId"].ToString());
                    if (!row.IsNull("Discontinued")) item.Discontinued = DbUtil.GetBoolean(row["Discontinued"]);
                    if (!row.IsNull("Commission")) item.Commission = StringUtils.StringToDecimal(row["Commission"].ToString());
                    if (!row.IsNull("SchedulerResource") && !string.IsNullOrEmpty(row["SchedulerResource"].ToString()))
                        item.SchedulerResource = new System.Guid(row["SchedulerResource"].ToString());
                    if (!row.IsNull("NcmCode")) item.NcmCode = Convert.ToInt32(row["NcmCode"].ToString());
                    if (!row.IsNull("NcmRegion")) item.NcmRegion = Convert.ToInt32(row["NcmRegion"].ToString());
                    if (!row.IsNull("MaxQuantityFractionated")) item.MaxQuantityFractionated =
                            Convert.ToInt32(row["MaxQuantityFractionated"].ToString());
                    if (!row.IsNull("StockType")) item.StockType = Convert.ToInt32(row["StockType"].ToString());
                    if (!row.IsNull("MinimumStockWarning")) item.MinimumStockWarning =
                            Convert.ToInt32(row["MinimumStockWarning"].ToString());
                    if (!row.IsNull("NegativeStockPermission")) item.NegativeStockPermission =
                            Convert.ToInt32(row["NegativeStockPermission"].ToString());
                    if (!row.IsNull("WarningMessage")) item.WarningMessage = row["WarningMessage"].ToString();
                    // Unlike SyncStamp, a NULL CreationDate gets no fallback and keeps the
                    // entity's default.
                    if (!row.IsNull("CreationDate")) item.CreationDate = Convert.ToDateTime(row["CreationDate"].ToString());
                    if (!row.IsNull("MarginRef1")) item.MarginRef1 = StringUtils.StringToDecimal(row["MarginRef1"].ToString());
                    if (!row.IsNull("MarginRef2")) item.MarginRef2 = StringUtils.StringToDecimal(row["MarginRef2"].ToString());
                    if (!row.IsNull("MarginRef3")) item.MarginRef3 = StringUtils.StringToDecimal(row["MarginRef3"].ToString());
                    if (!row.IsNull("MarginRef4")) item.MarginRef4 = StringUtils.StringToDecimal(row["MarginRef4"].ToString());
                    if (!row.IsNull("MarginRef5")) item.MarginRef5 = StringUtils.StringToDecimal(row["MarginRef5"].ToString());
                    if (!row.IsNull("IcmsCode")) item.IcmsCode = Convert.ToInt32(row["IcmsCode"].ToString());
                    if (!row.IsNull("IcmsTax")) item.IcmsTax = StringUtils.StringToDecimal(row["IcmsTax"].ToString());
                    if (!row.IsNull("PisInCode")) item.PisInCode = Convert.ToInt32(row["PisInCode"].ToString());
                    if (!row.IsNull("PisInTax")) item.PisInTax = StringUtils.StringToDecimal(row["PisInTax"].ToString());
                    if (!row.IsNull("PisOutCode")) item.PisOutCode = Convert.ToInt32(row["PisOutCode"].ToString());
                    if (!row.IsNull("PisOutTax")) item.PisOutTax = StringUtils.StringToDecimal(row["PisOutTax"].ToString());
                    if (!row.IsNull("CofinsInCode")) item.CofinsInCode = Convert.ToInt32(row["CofinsInCode"].ToString());
                    if (!row.IsNull("CofinsInTax")) item.CofinsInTax = StringUtils.StringToDecimal(row["CofinsInTax"].ToString());
                    if (!row.IsNull("CofinsOutCode")) item.CofinsOutCode = Convert.ToInt32(row["CofinsOutCode"].ToString());
                    if (!row.IsNull("CofinsOutTax")) item.CofinsOutTax = StringUtils.StringToDecimal(row["CofinsOutTax"].ToString());
                    if (!row.IsNull("IpiCode")) item.IpiCode = Convert.ToInt32(row["IpiCode"].ToString());
                    if (!row.IsNull("IpiTax")) item.IpiTax = StringUtils.StringToDecimal(row["IpiTax"].ToString());
                    if (!row.IsNull("Measure1")) item.Measure1 = StringUtils.StringToDecimal(row["Measure1"].ToString());
                    if (!row.IsNull("Measure2")) item.Measure2 = StringUtils.StringToDecimal(row["Measure2"].ToString());
                    if (!row.IsNull("Measure3")) item.Measure3 = StringUtils.StringToDecimal(row["Measure3"].ToString());
                    if (!row.IsNull("Cfop")) item.Cfop = Convert.ToInt32(row["Cfop"].ToString());
                    if (!row.IsNull("VisibleOnFamiX")) item.VisibleOnFamiX = Convert.ToInt32(row["VisibleOnFamiX"].ToString());
                    if (!row.IsNull("VisibleOnAutoPLU")) item.VisibleOnAutoPLU = Convert.ToInt32(row["VisibleOnAutoPLU"].ToString());
                    if (!row.IsNull("VisibleOnDelivery")) item.VisibleOnDelivery = Convert.ToInt32(row["VisibleOnDelivery"].ToString());
                    // VisibleOnFamiN is read as a flag, while the other VisibleOn columns are read
                    // as integers.
                    if (!row.IsNull("VisibleOnFamiN")) item.VisibleOnFamiN = DbUtil.GetBoolean(row["VisibleOnFamiN"]);
                    if (!row.IsNull("VisibleOnMobile")) item.VisibleOnMobile = Convert.ToInt32(row["VisibleOnMobile"].ToString());
                    if (!row.IsNull("AlternativeTaxId")) item.AlternativeTaxId = Convert.ToInt32(row["AlternativeTaxId"].ToString());

                    return item;
                }
                // Reached only when no row matched the key or barcode.
                return null;
            }
            catch (System.Exception ex)
            {
                // The exception is written to the log here before it propagates to the caller.
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the next item key to offer as a default. Without a prefix, this is the highest
        /// numeric KeyId outside 9000–9199 plus one; with a prefix, it is the prefix followed by
        /// the highest numeric suffix plus one. It returns "1" when the query yields nothing usable
        /// and "" when the query fails.
        /// </summary>
        public string GetNewSugestedKeyId()
        {
            DataRow row;
            // MySQL casts a non-numeric KeyId such as 'ABC' to 0, and ifnull turns NULL into 0, so
            // such keys never raise the maximum. The WHERE clause leaves out keys from 9000 to
            // 9199, so keys 1, 2, 15 and 9005 give 16. On an empty table MAX is NULL, and NULL + 1
            // stays NULL.
            string query = @"select 
    max(ifnull(cast(KeyId as signed),0)) + 1 as newKeyId 
    from Items 
    where 
        ifnull(cast(KeyId as signed),0) < 9000 or 
        ifnull(cast(KeyId as signed),0) >= 9200;";
            // Any non-blank prefix switches to the prefixed query; a blank or whitespace-only
            // prefix keeps the numeric one.
            if (IniFile.ItemsPrefix.Trim() != "")
            {
                // Backslashes and single quotes are doubled because the prefix is spliced into
                // quoted MySQL string literals, where the backslash is an escape character and a
                // doubled quote stands for one quote.
                string prefix = IniFile.ItemsPrefix.Trim().Replace("\\", "\\\\").Replace("'", "''");
                // replace strips every occurrence of the prefix from KeyId before the cast, and
                // concat puts the prefix back in front of the maximum plus one. With prefix 'A'
                // and keys 'A1' and 'A7', the suffixes 1 and 7 give 'A8'. With no matching keys,
                // ifnull makes the maximum 0 and the result is 'A1'.
                query = @"select 	concat('" + prefix + @"',ifnull(max(cast(replace(keyid,'" +    prefix + @"','') as signed)),0) + 1) as KeyId 
	from Items 
	where 	KeyId like '" + prefix + @"%';";
}
            try
            {

                string value = "";
                int result = 0;
                // Unlike ItemSelect, this query runs through Db.CurrentDatabase and takes no
                // parameters.
                row = Db.CurrentDatabase.GetDataRow(query);
                if (row != null)
                {
                    // A NULL result, such as the numeric query gives on an empty table, becomes ""
                    // through DBNull's ToString.
                    value = row[0].ToString();
                }
                // Only a value that parses as an int is range-checked. A prefixed result like 'A8'
                // fails TryParse and passes through unchanged. A numeric result is rewritten from
                // the parsed int, so text such as '07' from a numeric prefix comes back as '7'.
                if (int.TryParse(value, out result))
                {
                    // A suggestion that lands in 9000–9199 jumps to 9200; for example, a highest
                    // key of 8999 makes the query yield 9000, and "9200" is returned. Because the
                    // query ignores keys inside that band, an existing key of 9200 or higher
                    // pushes the result above it instead, e.g. 9250 gives 9251.
                    if (result >= 9000 && result < 9200)
                    {
                        return "9200";
                    }
                    else
                    {
                        value = result.ToString();
                    }
                }
                // An empty value means no usable maximum was found, so numbering starts at "1",
                // with no prefix even when one is configured.
                if (value == "")
                {
                    return "1";
                }
                else
                {
                    return value;
                }
            }
            catch (System.Exception ex)
            {
                // A failure is logged and reported as an empty string instead of being thrown, so
                // callers get "" rather than an exception.
                Log.Write(ex);
                return "";
            }
        }
    }
}
