/*
 * Looks up one row of the Items table, either by item key or by barcode, and copies its columns
 * into a new ItemBE. Each value is read as text and converted to an int, decimal, bool, Guid or
 * DateTime, and the defaults for missing values come partly from ifnull in the SQL and partly from
 * else branches in C#. It also suggests the next key for a new item: a plain number that skips the
 * 9000–9199 range, or the configured ItemsPrefix followed by the next number in that series. Both
 * methods read a single DataRow and log any exception through Log.Write; the lookup then rethrows
 * it, while the key suggestion returns an empty string.
 */
using System;
using System.Data;
using Mono.Data.Sqlite;
using RalnoRa.Entities;
using RalnoRa.Utils;
namespace RalnoRa.Data
{
    public partial class SqliteDA
    {
        #region Item

        /// <summary>
        /// Returns null when no row matches. Otherwise it returns an ItemBE with every non-null
        /// column mapped onto it; a column that is null and has no else branch leaves the property
        /// at whatever ItemBE starts with. When isBarCode is true, itemKeyId is compared against
        /// Barcode instead of KeyId.
        /// </summary>
        public ItemBE ItemSelect(string itemKeyId, bool isBarCode)
        {
            ItemBE item = null;
            DataRow dr;
            SqliteParameter[] spa = new SqliteParameter[1];
            // Columns wrapped in ifnull get their defaults inside the query, so they never come
            // back as DBNull. For example, a NULL GroupOnOrders arrives as 1 and maps to true, and
            // a NULL PurchasePrice arrives as 0.00. The column aliases keep the original names, so
            // the dr["..."] lookups below still find them.
            string sql =
                "Select " +
                "    Id, KeyId, GroupId, Description, ShortName1, ShortName2, ShortName3, ShortName4, ShortName5, Barcode, RetailPrice1 " +
                "    , RetailPrice2, RetailPrice3, RetailPrice4, RetailPrice5, Tax1, Tax2, Tax3, Tax4, Tax5, ItemType, UnitOfSale " +
                "    , CurrentStock, WarningStock, ReplacementItem, ProductionWarehouse, SaleComission, MaxDiscount, OrdersPrintingOrder " +
                "    , DocumentsPrintingOrder, Printer1, Printer2, Printer3, Printer4, Printer5, Printer6, Printer7, Printer8 " +
                "    , Printer9, Printer10, Printer11, Printer12, Printer13, Printer14, Printer15, Printer16, Printer17, Printer18 " +
                "    , Printer19, Printer20, Remote1, Remote2, Remote3, Remote4, Remote5, StockControl, ReplacementReports ," +
                "Calories, Proteins " +
                "    , Fats, CarbonHydrates, Image, Video, ExtraDescription, RequiresQuantity, QuantityFromBalance, BarcodeType, ServiceTxAuto " +
                " , ifnull(GroupOnOrders,1) as GroupOnOrders, ifnull(PurchasePrice,0.00) as PurchasePrice, ifnull(LocalPrinting,0) as LocalPrinting " +
                " , ifnull(GroupOnKitchen,1) as GroupOnKitchen, ifnull(AskingPrice, 1) as AskingPrice, ifnull(NotMinConsumption,0) as NotMinConsumption " +
                " , ifnull(PreparationTime,0) as PreparationTime, SyncStamp, ifnull(GroupOnAccount,1) as GroupOnAccount, ifnull(KerbWeight,0) as KerbWeight " +
                " , ifnull(ShowComplements,0) as ShowComplements, ifnull(Capacity,0) as Capacity, ifnull(CapacityUnit, 1) as CapacityUnit, ifnull(FollowItem,1) as FollowItem " +
                "    , NetPrice1, NetPrice2, NetPrice3, NetPrice4, NetPrice5, PurchaseNetPrice, PictureId, ThumbId, Discontinued, Commission, SchedulerResource " +
                " , NcmCode, NcmRegion, ifnull(MaxQuantityFractionated, 0) as MaxQuantityFractionated, StockType, MinimumStockWarning, NegativeStockPermission " +
                " , WarningMessage, CreationDate, MarginRef1, MarginRef2, MarginRef3, MarginRef4, MarginRef5 " +
                " , IcmsCode, IcmsTax, PisInCode, PisInTax, PisOutCode, PisOutTax, CofinsInCode, CofinsInTax, CofinsOutCode, CofinsOutTax, IpiCode, IpiTax, Cfop " +
                " , VisibleOnFamiX, VisibleOnAutoPLU, VisibleOnDelivery, VisibleOnFamiN, VisibleOnMobile " +
                " From Items " +
                "Where";
            // The query text ends at "Where", and one of the two branches below supplies the
            // condition. Each branch also ends the statement with its semicolon.
            if (isBarCode)
            {
                // The extra Trim/ifnull test stops a blank or whitespace-only barcode from
                // matching anything. For example, itemKeyId "" could equal a stored '' barcode,
                // but the trimmed value is '' and the row is excluded.
                sql += "     Barcode = @p_KeyId and Trim(ifnull(Barcode,'')) != '' ;";
            }
            else
            {
                // Key lookups are an exact match on KeyId and have no blank filter, so an empty
                // itemKeyId matches an item whose KeyId is stored as ''.
                sql += "     KeyId = @p_KeyId;";
            }
            try
            {
                // The key is bound as a parameter, so itemKeyId is never spliced into the SQL
                // text.
                spa[0] = new SqliteParameter("@p_keyId", DbType.String);
                spa[0].Value = itemKeyId;
                // A null row means nothing matched, and the method goes straight to the final
                // return null.
                dr = GetDataRow(sql, spa);
                if (dr != null)
                {
                    item = new ItemBE();
                    // Every field follows the same pattern: skip DBNull, then convert from the
                    // column's string form. A value that cannot be parsed throws a
                    // FormatException, which the catch below logs and rethrows.
                    if (!dr.IsNull("Id"))
                    {
                        item.Id = Convert.ToInt32(dr["Id"].ToString());
                    }
                    // KeyId is read without a null check; DBNull.ToString() gives an empty string,
                    // so a null key becomes "".
                    item.KeyId = dr["KeyId"].ToString();
                    if (!dr.IsNull("GroupId"))
                    {
                        item.GroupId = Convert.ToInt32(dr["GroupId"].ToString());
                    }
                    if (!dr.IsNull("Description"))
                    {
                        item.Description = dr["Description"].ToString();
                    }
                    if (!dr.IsNull("ShortName1"))
                    {
                        item.ShortName1 = dr["ShortName1"].ToString();
                    }
                    if (!dr.IsNull("ShortName2"))
                    {
                        item.ShortName2 = dr["ShortName2"].ToString();
                    }
                    if (!dr.IsNull("ShortName3"))
                    {
                        item.ShortName3 = dr["ShortName3"].ToString();
                    }
                    if (!dr.IsNull("ShortName4"))
                    {
                        item.ShortName4 = dr["ShortName4"].ToString();
                    }
                    if (!dr.IsNull("ShortName5"))
                    {
                        item.ShortName5 = dr["ShortName5"].ToString();
                    }
                    if (!dr.IsNull("Barcode"))
                    {
                        item.Barcode = dr["Barcode"].ToString();
                    }
                    if (!dr.IsNull("RetailPrice1"))
                    {
                        // Price, stock, nutrition and tax-rate columns are all parsed from their
                        // text form by StringUtils.StringToDecimal. They are never passed to
                        // Convert.ToDecimal directly.
                        item.RetailPrice1 = StringUtils.StringToDecimal(dr["RetailPrice1"].ToString());
                    }
                    if (!dr.IsNull("RetailPrice2"))
                    {
                        item.RetailPrice2 = StringUtils.StringToDecimal(dr["RetailPrice2"].ToString());
                    }
                    if (!dr.IsNull("RetailPrice3"))
                    {
                        item.RetailPrice3 = StringUtils.StringToDecimal(dr["RetailPrice3"].ToString());
                    }
                    if (!dr.IsNull("RetailPrice4"))
                    {
                        item.RetailPrice4 = StringUtils.StringToDecimal(dr["RetailPrice4"].ToString());
                    }
                    if (!dr.IsNull("RetailPrice5"))
                    {
                        item.RetailPrice5 = StringUtils.StringToDecimal(dr["RetailPrice5"].ToString());
                    }
                    if (!dr.IsNull("PurchasePrice"))
                    {
                        item.PurchasePrice = StringUtils.StringToDecimal(dr["PurchasePrice"].ToString());
                    }
                    // Tax1 to Tax5 are stored as whole numbers, so text such as "1.5" would fail
                    // Convert.ToInt32.
                    if (!dr.IsNull("Tax1"))
                    {
                        item.Tax1 = Convert.ToInt32(dr["Tax1"].ToString());
                    }
                    if (!dr.IsNull("Tax2"))
                    {
                        item.Tax2 = Convert.ToInt32(dr["Tax2"].ToString());
                    }
                    if (!dr.IsNull("Tax3"))
                    {
                        item.Tax3 = Convert.ToInt32(dr["Tax3"].ToString());
                    }
                    if (!dr.IsNull("Tax4"))
                    {
                        item.Tax4 = Convert.ToInt32(dr["Tax4"].ToString());
                    }
                    if (!dr.IsNull("Tax5"))
                    {
                        item.Tax5 = Convert.ToInt32(dr["Tax5"].ToString());
                    }
                    if (!dr.IsNull("ItemType"))
                    {
                        item.ItemType = Convert.ToInt32(dr["ItemType"].ToString());
                    }
                    if (!dr.IsNull("UnitOfSale"))
                    {
                        item.UnitOfSale = Convert.ToInt32(dr["UnitOfSale"].ToString());
                    }
                    if (!dr.IsNull("CurrentStock"))
                    {
                        item.CurrentStock = StringUtils.StringToDecimal(dr["CurrentStock"].ToString());
                    }
                    if (!dr.IsNull("WarningStock"))
                    {
                        item.WarningStock = StringUtils.StringToDecimal(dr["WarningStock"].ToString());
                    }
                    if (!dr.IsNull("ReplacementItem"))
                    {
                        item.ReplacementItem = dr["ReplacementItem"].ToString();
                    }
                    if (!dr.IsNull("ProductionWarehouse"))
                    {
                        item.ProductionWarehouse = Convert.ToInt32(dr["ProductionWarehouse"].ToString());
                    }
                    if (!dr.IsNull("SaleComission"))
                    {
                        item.SaleComission = StringUtils.StringToDecimal(dr["SaleComission"].ToString());
                    }
                    if (!dr.IsNull("MaxDiscount"))
                    {
                        item.MaxDiscount = StringUtils.StringToDecimal(dr["MaxDiscount"].ToString());
                    }
                    if (!dr.IsNull("OrdersPrintingOrder"))
                    {
                        item.OrdersPrintingOrder = Convert.ToInt32(dr["OrdersPrintingOrder"].ToString());
                    }
                    if (!dr.IsNull("DocumentsPrintingOrder"))
                    {
                        item.DocumentsPrintingOrder = Convert.ToInt32(dr["DocumentsPrintingOrder"].ToString());
                    }
                    // Convert.ToBoolean on a string accepts only "True" or "False" (ignoring case
                    // and surrounding spaces). So Printer1–Printer20, StockControl,
                    // RequiresQuantity, QuantityFromBalance, Discontinued and similar flags must
                    // come from the provider in that form. Text such as "1" throws here.
                    if (!dr.IsNull("Printer1"))
                    {
                        item.Printer1 = Convert.ToBoolean(dr["Printer1"].ToString());
                    }
                    if (!dr.IsNull("Printer2"))
                    {
                        item.Printer2 = Convert.ToBoolean(dr["Printer2"].ToString());
                    }
                    if (!dr.IsNull("Printer3"))
                    {
                        item.Printer3 = Convert.ToBoolean(dr["Printer3"].ToString());
                    }
                    if (!dr.IsNull("Printer4"))
                    {
                        item.Printer4 = Convert.ToBoolean(dr["Printer4"].ToString());
                    }
                    if (!dr.IsNull("Printer5"))
                    {
                        item.Printer5 = Convert.ToBoolean(dr["Printer5"].ToString());
                    }
                    if (!dr.IsNull("Printer6"))
                    {
                        item.Printer6 = Convert.ToBoolean(dr["Printer6"].ToString());
                    }
                    if (!dr.IsNull("Printer7"))
                    {
                        item.Printer7 = Convert.ToBoolean(dr["Printer7"].ToString());
                    }
                    if (!dr.IsNull("Printer8"))
                    {
                        item.Printer8 = Convert.ToBoolean(dr["Printer8"].ToString());
                    }
                    if (!dr.IsNull("Printer9"))
                    {
                        item.Printer9 = Convert.ToBoolean(dr["Printer9"].ToString());
                    }
                    if (!dr.IsNull("Printer10"))
                    {
                        item.Printer10 = Convert.ToBoolean(dr["Printer10"].ToString());
                    }
                    if (!dr.IsNull("Printer11"))
                    {
                        item.Printer11 = Convert.ToBoolean(dr["Printer11"].ToString());
                    }
                    if (!dr.IsNull("Printer12"))
                    {
                        item.Printer12 = Convert.ToBoolean(dr["Printer12"].ToString());
                    }
                    if (!dr.IsNull("Printer13"))
                    {
                        item.Printer13 = Convert.ToBoolean(dr["Printer13"].ToString());
                    }
                    if (!dr.IsNull("Printer14"))
                    {
                        item.Printer14 = Convert.ToBoolean(dr["Printer14"].ToString());
                    }
                    if (!dr.IsNull("Printer15"))
                    {
                        item.Printer15 = Convert.ToBoolean(dr["Printer15"].ToString());
                    }
                    if (!dr.IsNull("Printer16"))
                    {
                        item.Printer16 = Convert.ToBoolean(dr["Printer16"].ToString());
                    }
                    if (!dr.IsNull("Printer17"))
                    {
                        item.Printer17 = Convert.ToBoolean(dr["Printer17"].ToString());
                    }
                    if (!dr.IsNull("Printer18"))
                    {
                        item.Printer18 = Convert.ToBoolean(dr["Printer18"].ToString());
                    }
                    if (!dr.IsNull("Printer19"))
                    {
                        item.Printer19 = Convert.ToBoolean(dr["Printer19"].ToString());
                    }
                    if (!dr.IsNull("Printer20"))
                    {
                        item.Printer20 = Convert.ToBoolean(dr["Printer20"].ToString());
                    }
                    // Remote1 to Remote5 are integers, not flags, even though they sit next to the
                    // printer flags.
                    if (!dr.IsNull("Remote1"))
                    {
                        item.Remote1 = Convert.ToInt32(dr["Remote1"].ToString());
                    }
                    if (!dr.IsNull("Remote2"))
                    {
                        item.Remote2 = Convert.ToInt32(dr["Remote2"].ToString());
                    }
                    if (!dr.IsNull("Remote3"))
                    {
                        item.Remote3 = Convert.ToInt32(dr["Remote3"].ToString());
                    }
                    if (!dr.IsNull("Remote4"))
                    {
                        item.Remote4 = Convert.ToInt32(dr["Remote4"].ToString());
                    }
                    if (!dr.IsNull("Remote5"))
                    {
                        item.Remote5 = Convert.ToInt32(dr["Remote5"].ToString());
                    }
                    if (!dr.IsNull("StockControl"))
                    {
                        item.StockControl = Convert.ToBoolean(dr["StockControl"].ToString());
                    }
                    if (!dr.IsNull("ReplacementReports"))
                    {
                        // The ReplacementReports column is stored in a property with a different
                        // name, ReplacementReportsIncluded.
                        item.ReplacementReportsIncluded = Convert.ToBoolean(dr["ReplacementReports"].ToString());
                    }
                    if (!dr.IsNull("Calories"))
                    {
                        item.Calories = StringUtils.StringToDecimal(dr["Calories"].ToString());
                    }
                    if (!dr.IsNull("Proteins"))
                    {
                        item.Proteins = StringUtils.StringToDecimal(dr["Proteins"].ToString());
                    }
                    if (!dr.IsNull("Fats"))
                    {
                        item.Fats = StringUtils.StringToDecimal(dr["Fats"].ToString());
                    }
                    if (!dr.IsNull("CarbonHydrates"))
                    {
                        item.CarbonHydrates = StringUtils.StringToDecimal(dr["CarbonHydrates"].ToString());
                    }
                    if (!dr.IsNull("Image"))
                    {
                        item.Image = dr["Image"].ToString();
                    }
                    if (!dr.IsNull("Video"))
                    {
                        item.Video = dr["Video"].ToString();
                    }
                    if (!dr.IsNull("ExtraDescription"))
                    {
                        item.ExtraDescription = dr["ExtraDescription"].ToString();
                    }
                    if (!dr.IsNull("RequiresQuantity"))
                    {
                        item.RequiresQuantity = Convert.ToBoolean(dr["RequiresQuantity"].ToString());
                    }
                    if (!dr.IsNull("QuantityFromBalance"))
                    {
                        item.QuantityFromBalance = Convert.ToBoolean(dr["QuantityFromBalance"].ToString());
                    }
                    if (!dr.IsNull("BarcodeType"))
                    {
                        item.BarcodeType = Convert.ToInt32(dr["BarcodeType"].ToString());
                    }
                    // Unlike the Convert.ToBoolean flags above, this flag is parsed leniently:
                    // "1", or "true" in any letter case, gives true, and any other text gives
                    // false. A NULL column also gives false.
                    if (!dr.IsNull("ServiceTxAuto"))
                    {
                        Console.WriteLine(dr["ServiceTxAuto"].ToString());
                        if (dr["ServiceTxAuto"].ToString() == "1" || dr["ServiceTxAuto"].ToString().ToUpper() == "TRUE")
                        {
                            item.ServiceTxAuto = true;
                        }
                        else
                        {
                            item.ServiceTxAuto = false;
                        }
                    }
                    else
                    {
                        item.ServiceTxAuto = false;
                    }
                    // The else branch only runs if the column could be null, but the ifnull in the
                    // query turns NULL into 1. So a missing value ends up true either way.
                    if (!dr.IsNull("GroupOnOrders"))
                    {
                        if (dr["GroupOnOrders"].ToString() == "1" || dr["GroupOnOrders"].ToString().ToUpper() == "TRUE")
                        {
                            item.GroupOnOrders = true;
                        }
                        else
                        {
                            item.GroupOnOrders = false;
                        }
                    }
                    else
                    {
                        item.GroupOnOrders = true;
                    }
                    // ifnull(LocalPrinting,0) in the query means a NULL reaches this test as "0"
                    // and yields false. That matches the else branch.
                    if (!dr.IsNull("LocalPrinting"))
                    {
                        if (dr["LocalPrinting"].ToString() == "1" || dr["LocalPrinting"].ToString().ToUpper() == "TRUE")
                        {
                            item.LocalPrinting = true;
                        }
                        else
                        {
                            item.LocalPrinting = false;
                        }
                    }
                    else
                    {
                        item.LocalPrinting = false;
                    }
                    // GroupOnKitchen, AskingPrice, NotMinConsumption, ShowComplements and
                    // FollowItem have no else branch. Their ifnull in the query (1, 1, 0, 0, 1
                    // respectively) is what guarantees they are never left unset.
                    if (!dr.IsNull("GroupOnKitchen"))
                    {
                        if (dr["GroupOnKitchen"].ToString() == "1" || dr["GroupOnKitchen"].ToString().ToUpper() == "TRUE")
                        {
                            item.GroupOnKitchen = true;
                        }
                        else
                        {
                            item.GroupOnKitchen = false;
                        }
                    }
                    if (!dr.IsNull("AskingPrice"))
                    {
                        if (dr["AskingPrice"].ToString() == "1" || dr["AskingPrice"].ToString().ToUpper() == "TRUE")
                        {
                            item.AskingPrice = true;
                        }
                        else
                        {
                            item.AskingPrice = false;
                        }
                    }
                    if (!dr.IsNull("NotMinConsumption"))
                    {
                        if (dr["NotMinConsumption"].ToString() == "1" || dr["NotMinConsumption"].ToString().ToUpper() == "TRUE")
                        {
                            item.NotMinConsumption = true;
                        }
                        else
                        {
                            item.NotMinConsumption = false;
                        }
                    }
                    // PreparationTime is parsed as a decimal; ifnull makes a NULL arrive as 0.
                    if (!dr.IsNull("PreparationTime"))
                    {
                        item.PreparationTime = StringUtils.StringToDecimal(dr["PreparationTime"].ToString());
                    }
                    // Convert.ToDateTime parses the stored text using the current culture's date
                    // rules.
                    if (!dr.IsNull("SyncStamp"))
                    {
                        item.SyncStamp = Convert.ToDateTime(dr["SyncStamp"].ToString());
                    }
                    else
                    {
                        // When no SyncStamp is stored, the current local time at the moment of
                        // reading is used instead.
                        item.SyncStamp = DateTime.Now;
                    }
                    // The test here is inverted compared with the other lenient flags: only "0" or
                    // "false" (any case) give false. Any other text, for example "2" or "yes",
                    // gives true. Together with ifnull(GroupOnAccount,1), the default is true.
                    if (!dr.IsNull("GroupOnAccount"))
                    {
                        if (dr["GroupOnAccount"].ToString() == "0" || dr["GroupOnAccount"].ToString().ToUpper() == "FALSE")
                        {
                            item.GroupOnAccount = false;
                        }
                        else
                        {
                            item.GroupOnAccount = true;
                        }
                    }
                    else
                    {
                        item.GroupOnAccount = true;
                    }
                    // KerbWeight and Capacity default to 0 through ifnull; CapacityUnit defaults
                    // to 1.
                    if (!dr.IsNull("KerbWeight"))
                    {
                        item.KerbWeight = StringUtils.StringToDecimal(dr["KerbWeight"].ToString());
                    }
                    if (!dr.IsNull("ShowComplements"))
                    {
                        if (dr["ShowComplements"].ToString() == "1" || dr["ShowComplements"].ToString().ToUpper() == "TRUE")
                        {
                            item.ShowComplements = true;
                        }
                        else
                        {
                            item.ShowComplements = false;
                        }
                    }
                    if (!dr.IsNull("Capacity"))
                    {
                        item.Capacity = StringUtils.StringToDecimal(dr["Capacity"].ToString());
                    }
                    if (!dr.IsNull("CapacityUnit"))
                    {
                        item.CapacityUnit = Convert.ToInt32(dr["CapacityUnit"].ToString());
                    }
                    if (!dr.IsNull("FollowItem"))
                    {
                        if (dr["FollowItem"].ToString() == "1" || dr["FollowItem"].ToString().ToUpper() == "TRUE")
                        {
                            item.FollowItem = true;
                        }
                        else
                        {
                            item.FollowItem = false;
                        }
                    }
                    // NetPrice1 to NetPrice5 pair with RetailPrice1 to RetailPrice5 and use the
                    // same decimal parsing.
                    if (!dr.IsNull("NetPrice1"))
                    {
                        item.NetPrice1 = StringUtils.StringToDecimal(dr["NetPrice1"].ToString());
                    }
                    if (!dr.IsNull("NetPrice2"))
                    {
                        item.NetPrice2 = StringUtils.StringToDecimal(dr["NetPrice2"].ToString());
                    }
                    if (!dr.IsNull("NetPrice3"))
                    {
                        item.NetPrice3 = StringUtils.StringToDecimal(dr["NetPrice3"].ToString());
                    }
                    if (!dr.IsNull("NetPrice4"))
                    {
                        item.NetPrice4 = StringUtils.StringToDecimal(dr["NetPrice4"].ToString());
                    }
                    if (!dr.IsNull("NetPrice5"))
                    {
                        item.NetPrice5 = StringUtils.StringToDecimal(dr["NetPrice5"].ToString());
                    }
                    if (!dr.IsNull("PurchaseNetPrice"))
                    {
                        item.PurchaseNetPrice = StringUtils.StringToDecimal(dr["PurchaseNetPrice"].ToString());
                    }
                    // A Guid is built only from non-empty text, so both NULL and '' leave
                    // PictureId unset. A non-empty value that is not a valid Guid makes new Guid
                    // throw.
                    if (!dr.IsNull("PictureId") && !string.IsNullOrEmpty(dr["PictureId"].ToString()))
                    {
                        item.PictureId = new Guid(dr["PictureId"].ToString());
                    }
                    if (!dr.IsNull("ThumbId") && !string.IsNullOrEmpty(dr["ThumbId"].ToString()))
                    {
                        item.ThumbId = new Guid(dr["ThumbId"].ToString());
                    }
                    if (!dr.IsNull("Discontinued"))
                    {
                        item.Discontinued = Convert.ToBoolean(dr["Discontinued"].ToString());
                    }
                    if (!dr.IsNull("Commission"))
                    {
                        item.Commission = StringUtils.StringToDecimal(dr["Commission"].ToString());
                    }
                    // SchedulerResource uses the same empty-text guard as PictureId and ThumbId
                    // before it is parsed as a Guid.
                    if (!dr.IsNull("SchedulerResource") && !string.IsNullOrEmpty(dr["SchedulerResource"].ToString()))
                    {
                        item.SchedulerResource = new Guid(dr["SchedulerResource"].ToString());
                    }
                    if (!dr.IsNull("NcmCode"))
                    {
                        item.NcmCode = Convert.ToInt32(dr["NcmCode"].ToString());
                    }
                    if (!dr.IsNull("NcmRegion"))
                    {
                        item.NcmRegion = Convert.ToInt32(dr["NcmRegion"].ToString());
                    }
                    // ifnull makes a missing MaxQuantityFractionated read as 0.
                    if (!dr.IsNull("MaxQuantityFractionated"))
                    {
                        item.MaxQuantityFractionated = Convert.ToInt32(dr["MaxQuantityFractionated"].ToString());
                    }
                    if (!dr.IsNull("StockType"))
                    {
                        item.StockType = Convert.ToInt32(dr["StockType"].ToString());
                    }
                    if (!dr.IsNull("MinimumStockWarning"))
                    {
                        item.MinimumStockWarning = Convert.ToInt32(dr["MinimumStockWarning"].ToString());
                    }
                    if (!dr.IsNull("NegativeStockPermission"))
                    {
                        item.NegativeStockPermission = Convert.ToInt32(dr["NegativeStockPermission"].ToString());
                    }
                    if (!dr.IsNull("WarningMessage"))
                    {
                        item.WarningMessage = dr["WarningMessage"].ToString();
                    }
                    // CreationDate has no fallback, unlike SyncStamp; a NULL leaves the property
                    // at its initial value.
                    if (!dr.IsNull("CreationDate"))
                    {
                        item.CreationDate = Convert.ToDateTime(dr["CreationDate"].ToString());
                    }
                    // MarginRef1 to MarginRef5 follow the same decimal pattern as the prices.
                    if (!dr.IsNull("MarginRef1"))
                    {
                        item.MarginRef1 = StringUtils.StringToDecimal(dr["MarginRef1"].ToString());
                    }
                    if (!dr.IsNull("MarginRef2"))
                    {
                        item.MarginRef2 = StringUtils.StringToDecimal(dr["MarginRef2"].ToString());
                    }
                    if (!dr.IsNull("MarginRef3"))
                    {
                        item.MarginRef3 = StringUtils.StringToDecimal(dr["MarginRef3"].ToString());
                    }
                    if (!dr.IsNull("MarginRef4"))
                    {
                        item.MarginRef4 = StringUtils.StringToDecimal(dr["MarginRef4"].ToString());
                    }
                    if (!dr.IsNull("MarginRef5"))
                    {
                        item.MarginRef5 = StringUtils.StringToDecimal(dr["MarginRef5"].ToString());
                    }
                    // Each fiscal tax comes as an integer code column followed by a decimal rate
                    // column (Icms, PisIn, PisOut, CofinsIn, CofinsOut, Ipi). Cfop is a single
                    // integer.
                    if (!dr.IsNull("IcmsCode"))
                    {
                        item.IcmsCode = Convert.ToInt32(dr["IcmsCode"].ToString());
                    }
                    if (!dr.IsNull("IcmsTax"))
                    {
                        item.IcmsTax = StringUtils.StringToDecimal(dr["IcmsTax"].ToString());
                    }
                    if (!dr.IsNull("PisInCode"))
                    {
                        item.PisInCode = Convert.ToInt32(dr["PisInCode"].ToString());
                    }
                    if (!dr.IsNull("PisInTax"))
                    {
                        item.PisInTax = StringUtils.StringToDecimal(dr["PisInTax"].ToString());
                    }
                    if (!dr.IsNull("PisOutCode"))
                    {
                        item.PisOutCode = Convert.ToInt32(dr["PisOutCode"].ToString());
                    }
                    if (!dr.IsNull("PisOutTax"))
                    {
                        item.PisOutTax = StringUtils.StringToDecimal(dr["PisOutTax"].ToString());
                    }
                    if (!dr.IsNull("CofinsInCode"))
                    {
                        item.CofinsInCode = Convert.ToInt32(dr["CofinsInCode"].ToString());
                    }
                    if (!dr.IsNull("CofinsInTax"))
                    {
                        item.CofinsInTax = StringUtils.StringToDecimal(dr["CofinsInTax"].ToString());
                    }
                    if (!dr.IsNull("CofinsOutCode"))
                    {
                        item.CofinsOutCode = Convert.ToInt32(dr["CofinsOutCode"].ToString());
                    }
                    if (!dr.IsNull("CofinsOutTax"))
                    {
                        item.CofinsOutTax = StringUtils.StringToDecimal(dr["CofinsOutTax"].ToString());
                    }
                    if (!dr.IsNull("IpiCode"))
                    {
                        item.IpiCode = Convert.ToInt32(dr["IpiCode"].ToString());
                    }
                    if (!dr.IsNull("IpiTax"))
                    {
                        item.IpiTax = StringUtils.StringToDecimal(dr["IpiTax"].ToString());
                    }
                    if (!dr.IsNull("Cfop"))
                    {
                        item.Cfop = Convert.ToInt32(dr["Cfop"].ToString());
                    }
                    // These three columns are read without a null check. A NULL would become ""
                    // through ToString, and Convert.ToInt32("") throws, so the row is expected to
                    // hold a number here.
                    item.VisibleOnFamiX = Convert.ToInt32(dr["VisibleOnFamiX"].ToString());
                    item.VisibleOnAutoPLU = Convert.ToInt32(dr["VisibleOnAutoPLU"].ToString());
                    item.VisibleOnDelivery = Convert.ToInt32(dr["VisibleOnDelivery"].ToString());
                    // This column is passed to DbUtil.GetBoolean as the raw value rather than its
                    // string form, unlike the other columns.
                    item.VisibleOnFamiN = DbUtil.GetBoolean(dr["VisibleOnFamiN"]);
                    // VisibleOnMobile is guarded, so a NULL leaves it at ItemBE's initial value.
                    if (!dr.IsNull("VisibleOnMobile"))
                    {
                        item.VisibleOnMobile = Convert.ToInt32(dr["VisibleOnMobile"].ToString());
                    }
                    // The fully populated item is returned from inside the null-row check.
                    return item;
                }
                return null;
            }
            catch (Exception Ex)
            {
                // Conversion and database errors are written to the log and then rethrown, so
                // callers see the failure rather than a null item.
                Log.Write(Ex);
                throw Ex;
            }
        }

        /// <summary>
        /// Suggests a key for a new item as text. It returns "1" when nothing usable is found and
        /// "" when the query fails.
        /// </summary>
        public string GetNewSugestedKeyId()
        {
            DataRow dr;
            // In numeric mode, keys are cast to integers and keys in 9000–9199 are excluded before
            // taking the maximum. SQLite's cast reads leading digits and turns other text into 0,
            // so "12A" counts as 12 and "ABC" as 0. Example: keys 1, 57 and 9100 give max 57, so
            // 58 is suggested.
            var sql = "select " +
                      "    max(ifnull(cast(KeyId as integer),0)) + 1 as newKeyId " +
                      "    from Items " +
                      "    where " +
                      "        ifnull(cast(KeyId as integer),0) < 9000 or " +
                      "        ifnull(cast(KeyId as integer),0) >= 9200;";
            // Only a non-blank ItemsPrefix switches to prefixed keys. A prefix made only of spaces
            // counts as blank.
            if (IniFile.ItemsPrefix.Trim() != "")
            {
                // Single quotes are doubled because the prefix is concatenated into SQL string
                // literals instead of being bound as a parameter.
                string prefix = IniFile.ItemsPrefix.Trim().Replace("'", "''");
                // The prefix is stripped from each matching key, the rest is cast to an integer,
                // and one is added to the maximum. Example with prefix "AB" and keys AB7 and AB12:
                // 7 and 12 give 13, and the result is "AB13". If no key has the prefix, the
                // maximum is NULL, the concatenation is NULL, and the method falls through to "1".
                sql = "select " +
                      "\t'" + prefix + "' || cast(max(ifnull(cast(replace(KeyId,'" + prefix + "','') as INTEGER),0)) + 1 as varchar) " +
                      "\tfrom Items " +
                      "\twhere " +
                      "\tKeyId like '" + prefix + "%';";
            }
            try
            {
                string result = "";
                int intKey = 0;

                // This goes through Db.CurrentDatabase rather than the GetDataRow overload used by
                // ItemSelect, and it passes no parameters.
                dr = Db.CurrentDatabase.GetDataRow(sql);

                if (dr != null)
                {
                    // The first column is read by position, because the prefixed query gives its
                    // column no alias.
                    result = dr[0].ToString();
                }

                // Parsing succeeds for the numeric query's normal result. It fails for a prefixed
                // result such as "AB13", which then passes through unchanged.
                if (int.TryParse(result, out intKey))
                {
                    // A maximum of 8999 gives 9000, which falls inside the 9000–9199 range that
                    // the query skips. The suggestion then jumps to 9200. If 9200 already exists,
                    // the maximum is at least 9200, so this branch is not reached.
                    if (intKey >= 9000 && intKey < 9200)
                    {
                        return "9200";
                    }

                    // The parsed number is written back as its plain integer text.
                    result = intKey.ToString();
                }

                // An empty table, or a query that returns a NULL value, gives "" here. In that
                // case the first key, "1", is suggested.
                if (result == "")
                {
                    return "1";
                }
                return result;
            }
            catch (Exception ex)
            {
                // Errors are logged and "" is returned instead of thrown, so callers must read an
                // empty string as "no suggestion".
                Log.Write(ex);
                return "";
            }
        }


        #endregion
    }
}
