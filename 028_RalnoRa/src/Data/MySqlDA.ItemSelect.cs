/*
 * Reads item records from the MySQL Items table into ItemBE entities, as part of the partial
 * MySqlDA class. ItemSelect(int) runs one parameterized query by Id through GetDataRow. It copies
 * each non-null column into the entity, converting through text to int, decimal, bool, Guid or
 * DateTime, and it logs and rethrows any failure. GetItemsSearchList runs a lighter Id, KeyId and
 * Description query over items that are not discontinued, optionally filtered with LIKE, through
 * Db.CurrentDatabase; it logs failures without rethrowing. ItemSelect(string) forwards a code
 * lookup to a two-argument overload, and the methods here keep no fields of their own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;


using MySql.Data.MySqlClient;

using Npgsql;

using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class MySqlDA
    {
    

        #region Items

        /// <summary>
        /// Loads one item by its numeric Id, or returns null when GetDataRow yields no row. A
        /// column is copied only when it is not DBNull, so a NULL column leaves that ItemBE
        /// property at whatever the entity itself initializes it to. SyncStamp is the one
        /// exception: it falls back to the current time. Any exception from the query or from a
        /// conversion is written to the log and then thrown again to the caller.
        /// </summary>
        public RalnoRa.Entities.ItemBE ItemSelect(int itemId)
        {
            string sQry = "";

            // Several nullable columns are wrapped in ifnull with a default and cast, so they
            // never arrive as NULL and their IsNull checks below never skip them. For example, a
            // NULL GroupOnOrders comes back as 1 cast to signed, a NULL PurchasePrice as 0 cast to
            // decimal(18,6), and a NULL Capacity as 0. Every read below is by column name, so
            // these aliases must match those strings; the order of the list does not matter.
            sQry = "Select      KeyId, GroupId, Description, ShortName1, ShortName2, ShortName3, ShortName4, ShortName5, Barcode, RetailPrice1    , RetailPrice2, RetailPrice3, RetailPrice4, RetailPrice5, Tax1, Tax2, Tax3, Tax4, Tax5, ItemType, UnitOfSale    , CurrentStock, WarningStock, ReplacementItem, ProductionWarehouse, SaleComission, MaxDiscount, OrdersPrintingOrder    , DocumentsPrintingOrder, Printer1, Printer2, Printer3, Printer4, Printer5, Printer6, Printer7, Printer8    , Printer9, Printer10, Printer11, Printer12, Printer13, Printer14, Printer15, Printer16, Printer17, Printer18    , Printer19, Printer20, Remote1, Remote2, Remote3, Remote4, Remote5, StockControl, ReplacementReports, Calories, Proteins    , Fats, CarbonHydrates, Image, Video, ExtraDescription, RequiresQuantity, QuantityFromBalance, BarcodeType, ServiceTxAuto    , cast(ifnull(GroupOnOrders,1)as signed) as GroupOnOrders, cast(ifnull(PurchasePrice,0)as decimal(18,6)) as PurchasePrice,cast(ifnull(LocalPrinting,0)as signed) as LocalPrinting " +
                "" +
                "\t, cast(ifnull(GroupOnKitchen,1)as signed) as GroupOnKitchen, cast(ifnull(AskingPrice, 1)as signed) as AskingPrice, cast(ifnull(NotMinConsumption,0)as signed) as NotMinConsumption    , ifnull(PreparationTime,0) as PreparationTime, SyncStamp, cast(ifnull(GroupOnAccount, 1)as signed) as GroupOnAccount, ifnull(KerbWeight,0) as KerbWeight    , cast(ifnull(ShowComplements,0) as signed) as ShowComplements, ifnull(Capacity, 0) as Capacity, ifnull(CapacityUnit, 1) as CapacityUnit, cast(ifnull(FollowItem,1) as signed) as FollowItem    , NetPrice1, NetPrice2, NetPrice3, NetPrice4, NetPrice5, PurchaseNetPrice, PictureId, ThumbId, Discontinued, Commission, SchedulerResource    , NcmCode, NcmRegion, ifnull(MaxQuantityFractionated, 0) as MaxQuantityFractionated, StockType, MinimumStockWarning, NegativeStockPermission, WarningMessage, CreationDate    , MarginRef1, MarginRef2, MarginRef3, MarginRef4, MarginRef5    , IcmsCode, IcmsTax, PisInCode, PisInTax, PisOutCode, PisOutTax, CofinsInCode, CofinsInTax, CofinsOutCode, CofinsOutTax, IpiCode, IpiTax, Measure1, Measure2, Measure3, Cfop    , VisibleOnFamiX, VisibleOnAutoPLU, VisibleOnDelivery, VisibleOnFamiN, VisibleOnMobile, AlternativeTaxId " +
                "    From Items" +
                "    " +
                "Where " +
                "       Id = @p_id;";

            // A single-element array carries the value for the @p_id placeholder; the parameter
            // name must match the one in the query text.
            MySqlParameter[] param = new MySqlParameter[1];

            try
            {
                // The int itself is bound as the value, and the parameter is built inside the try,
                // so a failure here is also logged and rethrown.
                param[0] = new MySqlParameter("@p_id", itemId);

                // GetDataRow runs the query with the parameter array and hands back one row; the
                // null check below treats a missing row as no such item.
                DataRow objRow = GetDataRow(sQry, param);

                if (objRow != null)
                {
                    RalnoRa.Entities.ItemBE objItem = new RalnoRa.Entities.ItemBE();

                    // Id comes from the argument, not from the row, because the query does not
                    // select it; the Where clause guarantees they are equal.
                    objItem.Id = itemId;

                    if (!objRow.IsNull("KeyId"))
                    {
                        // Text columns are copied through ToString with no trimming, so an empty
                        // string stored in the table stays an empty string on the entity rather
                        // than null.
                        objItem.KeyId = objRow["KeyId"].ToString();
                    }

                    if (!objRow.IsNull("GroupId"))
                    {
                        // Integer columns are converted to text and parsed with Convert.ToInt32. A
                        // value such as "3" becomes 3, while text that is not a whole number in
                        // Int32 range, such as "2.5", throws and ends the whole load through the
                        // catch.
                        objItem.GroupId = Convert.ToInt32(objRow["GroupId"].ToString());
                    }

                    if (!objRow.IsNull("Description"))
                    {
                        objItem.Description = objRow["Description"].ToString();
                    }

                    if (!objRow.IsNull("ShortName1"))
                    {
                        objItem.ShortName1 = objRow["ShortName1"].ToString();
                    }

                    if (!objRow.IsNull("ShortName2"))
                    {
                        objItem.ShortName2 = objRow["ShortName2"].ToString();
                    }

                    if (!objRow.IsNull("ShortName3"))
                    {
                        objItem.ShortName3 = objRow["ShortName3"].ToString();
                    }

                    if (!objRow.IsNull("ShortName4"))
                    {
                        objItem.ShortName4 = objRow["ShortName4"].ToString();
                    }

                    if (!objRow.IsNull("ShortName5"))
                    {
                        objItem.ShortName5 = objRow["ShortName5"].ToString();
                    }

                    if (!objRow.IsNull("Barcode"))
                    {
                        objItem.Barcode = objRow["Barcode"].ToString();
                    }

                    if (!objRow.IsNull("RetailPrice1"))
                    {
                        // Decimal columns go through StringUtils.StringToDecimal on the value's
                        // text, so the result depends on how that helper reads the formatted
                        // number.
                        objItem.RetailPrice1 = StringUtils.StringToDecimal(objRow["RetailPrice1"].ToString());
                    }

                    if (!objRow.IsNull("RetailPrice2"))
                    {
                        objItem.RetailPrice2 = StringUtils.StringToDecimal(objRow["RetailPrice2"].ToString());
                    }

                    if (!objRow.IsNull("RetailPrice3"))
                    {
                        objItem.RetailPrice3 = StringUtils.StringToDecimal(objRow["RetailPrice3"].ToString());
                    }

                    if (!objRow.IsNull("RetailPrice4"))
                    {
                        objItem.RetailPrice4 = StringUtils.StringToDecimal(objRow["RetailPrice4"].ToString());
                    }

                    if (!objRow.IsNull("RetailPrice5"))
                    {
                        objItem.RetailPrice5 = StringUtils.StringToDecimal(objRow["RetailPrice5"].ToString());
                    }
                    // PurchasePrice can never be DBNull here, because the query replaces NULL with
                    // 0. This branch therefore always runs, and a NULL in the table yields zero
                    // rather than the entity default.
                    if (!objRow.IsNull("PurchasePrice"))
                    {
                        objItem.PurchasePrice = StringUtils.StringToDecimal(objRow["PurchasePrice"].ToString());
                    }

                    if (!objRow.IsNull("Tax1"))
                    {
                        // The five tax columns are parsed as integers, unlike the price columns
                        // above them, which are decimals.
                        objItem.Tax1 = Convert.ToInt32(objRow["Tax1"].ToString());
                    }

                    if (!objRow.IsNull("Tax2"))
                    {
                        objItem.Tax2 = Convert.ToInt32(objRow["Tax2"].ToString());
                    }

                    if (!objRow.IsNull("Tax3"))
                    {
                        objItem.Tax3 = Convert.ToInt32(objRow["Tax3"].ToString());
                    }

                    if (!objRow.IsNull("Tax4"))
                    {
                        objItem.Tax4 = Convert.ToInt32(objRow["Tax4"].ToString());
                    }

                    if (!objRow.IsNull("Tax5"))
                    {
                        objItem.Tax5 = Convert.ToInt32(objRow["Tax5"].ToString());
                    }

                    if (!objRow.IsNull("ItemType"))
                    {
                        objItem.ItemType = Convert.ToInt32(objRow["ItemType"].ToString());
                    }

                    if (!objRow.IsNull("UnitOfSale"))
                    {
                        objItem.UnitOfSale = Convert.ToInt32(objRow["UnitOfSale"].ToString());
                    }

                    if (!objRow.IsNull("CurrentStock"))
                    {
                        // Stock quantities are read as decimals, so fractional stock values are
                        // kept as stored.
                        objItem.CurrentStock = StringUtils.StringToDecimal(objRow["CurrentStock"].ToString());
                    }

                    if (!objRow.IsNull("WarningStock"))
                    {
                        objItem.WarningStock = StringUtils.StringToDecimal(objRow["WarningStock"].ToString());
                    }

                    if (!objRow.IsNull("ReplacementItem"))
                    {
                        objItem.ReplacementItem = objRow["ReplacementItem"].ToString();
                    }

                    if (!objRow.IsNull("ProductionWarehouse"))
                    {
                        objItem.ProductionWarehouse = Convert.ToInt32(objRow["ProductionWarehouse"].ToString());
                    }

                    if (!objRow.IsNull("SaleComission"))
                    {
                        objItem.SaleComission = StringUtils.StringToDecimal(objRow["SaleComission"].ToString());
                    }

                    if (!objRow.IsNull("MaxDiscount"))
                    {
                        objItem.MaxDiscount = StringUtils.StringToDecimal(objRow["MaxDiscount"].ToString());
                    }

                    if (!objRow.IsNull("OrdersPrintingOrder"))
                    {
                        objItem.OrdersPrintingOrder = Convert.ToInt32(objRow["OrdersPrintingOrder"].ToString());
                    }

                    if (!objRow.IsNull("DocumentsPrintingOrder"))
                    {
                        objItem.DocumentsPrintingOrder = Convert.ToInt32(objRow["DocumentsPrintingOrder"].ToString());
                    }

                    if (!objRow.IsNull("Printer1"))
                    {
                        // Flag columns are passed as the raw object to DbUtil.GetBoolean instead
                        // of as text, so that helper decides how the stored value maps to true or
                        // false. The same pattern repeats for each of the twenty printer columns.
                        objItem.Printer1 = DbUtil.GetBoolean(objRow["Printer1"]);
                    }

                    if (!objRow.IsNull("Printer2"))
                    {
                        objItem.Printer2 = DbUtil.GetBoolean(objRow["Printer2"]);
                    }

                    if (!objRow.IsNull("Printer3"))
                    {
                        objItem.Printer3 = DbUtil.GetBoolean(objRow["Printer3"]);
                    }

                    if (!objRow.IsNull("Printer4"))
                    {
                        objItem.Printer4 = DbUtil.GetBoolean(objRow["Printer4"]);
                    }

                    if (!objRow.IsNull("Printer5"))
                    {
                        objItem.Printer5 = DbUtil.GetBoolean(objRow["Printer5"]);
                    }

                    if (!objRow.IsNull("Printer6"))
                    {
                        objItem.Printer6 = DbUtil.GetBoolean(objRow["Printer6"]);
                    }

                    if (!objRow.IsNull("Printer7"))
                    {
                        objItem.Printer7 = DbUtil.GetBoolean(objRow["Printer7"]);
                    }

                    if (!objRow.IsNull("Printer8"))
                    {
                        objItem.Printer8 = DbUtil.GetBoolean(objRow["Printer8"]);
                    }

                    if (!objRow.IsNull("Printer9"))
                    {
                        objItem.Printer9 = DbUtil.GetBoolean(objRow["Printer9"]);
                    }

                    if (!objRow.IsNull("Printer10"))
                    {
                        objItem.Printer10 = DbUtil.GetBoolean(objRow["Printer10"]);
                    }

                    if (!objRow.IsNull("Printer11"))
                    {
                        objItem.Printer11 = DbUtil.GetBoolean(objRow["Printer11"]);
                    }

                    if (!objRow.IsNull("Printer12"))
                    {
                        objItem.Printer12 = DbUtil.GetBoolean(objRow["Printer12"]);
                    }

                    if (!objRow.IsNull("Printer13"))
                    {
                        objItem.Printer13 = DbUtil.GetBoolean(objRow["Printer13"]);
                    }

                    if (!objRow.IsNull("Printer14"))
                    {
                        objItem.Printer14 = DbUtil.GetBoolean(objRow["Printer14"]);
                    }

                    if (!objRow.IsNull("Printer15"))
                    {
                        objItem.Printer15 = DbUtil.GetBoolean(objRow["Printer15"]);
                    }

                    if (!objRow.IsNull("Printer16"))
                    {
                        objItem.Printer16 = DbUtil.GetBoolean(objRow["Printer16"]);
                    }

                    if (!objRow.IsNull("Printer17"))
                    {
                        objItem.Printer17 = DbUtil.GetBoolean(objRow["Printer17"]);
                    }

                    if (!objRow.IsNull("Printer18"))
                    {
                        objItem.Printer18 = DbUtil.GetBoolean(objRow["Printer18"]);
                    }

                    if (!objRow.IsNull("Printer19"))
                    {
                        objItem.Printer19 = DbUtil.GetBoolean(objRow["Printer19"]);
                    }

                    if (!objRow.IsNull("Printer20"))
                    {
                        objItem.Printer20 = DbUtil.GetBoolean(objRow["Printer20"]);
                    }

                    if (!objRow.IsNull("Remote1"))
                    {
                        // Remote1 to Remote5 are parsed as integers, not as flags, even though
                        // they follow the printer flags in the query.
                        objItem.Remote1 = Convert.ToInt32(objRow["Remote1"].ToString());
                    }

                    if (!objRow.IsNull("Remote2"))
                    {
                        objItem.Remote2 = Convert.ToInt32(objRow["Remote2"].ToString());
                    }

                    if (!objRow.IsNull("Remote3"))
                    {
                        objItem.Remote3 = Convert.ToInt32(objRow["Remote3"].ToString());
                    }

                    if (!objRow.IsNull("Remote4"))
                    {
                        objItem.Remote4 = Convert.ToInt32(objRow["Remote4"].ToString());
                    }

                    if (!objRow.IsNull("Remote5"))
                    {
                        objItem.Remote5 = Convert.ToInt32(objRow["Remote5"].ToString());
                    }

                    if (!objRow.IsNull("StockControl"))
                    {
                        objItem.StockControl = DbUtil.GetBoolean(objRow["StockControl"]);
                    }

                    if (!objRow.IsNull("ReplacementReports"))
                    {
                        // The ReplacementReports column feeds the ReplacementReportsIncluded
                        // property. The names differ, so renaming either side must keep this
                        // pairing intact.
                        objItem.ReplacementReportsIncluded = DbUtil.GetBoolean(objRow["ReplacementReports"]);
                    }

                    if (!objRow.IsNull("Calories"))
                    {
                        // Nutrition values are read as decimals like the prices, through the same
                        // text-based helper.
                        objItem.Calories = StringUtils.StringToDecimal(objRow["Calories"].ToString());
                    }

                    if (!objRow.IsNull("Proteins"))
                    {
                        objItem.Proteins = StringUtils.StringToDecimal(objRow["Proteins"].ToString());
                    }

                    if (!objRow.IsNull("Fats"))
                    {
                        objItem.Fats = StringUtils.StringToDecimal(objRow["Fats"].ToString());
                    }

                    if (!objRow.IsNull("CarbonHydrates"))
                    {
                        objItem.CarbonHydrates = StringUtils.StringToDecimal(objRow["CarbonHydrates"].ToString());
                    }

                    if (!objRow.IsNull("Image"))
                    {
                        objItem.Image = objRow["Image"].ToString();
                    }

                    if (!objRow.IsNull("Video"))
                    {
                        objItem.Video = objRow["Video"].ToString();
                    }

                    if (!objRow.IsNull("ExtraDescription"))
                    {
                        objItem.ExtraDescription = objRow["ExtraDescription"].ToString();
                    }

                    if (!objRow.IsNull("RequiresQuantity"))
                    {
                        objItem.RequiresQuantity = DbUtil.GetBoolean(objRow["RequiresQuantity"]);
                    }

                    if (!objRow.IsNull("QuantityFromBalance"))
                    {
                        objItem.QuantityFromBalance = DbUtil.GetBoolean(objRow["QuantityFromBalance"]);
                    }

                    if (!objRow.IsNull("BarcodeType"))
                    {
                        objItem.BarcodeType = Convert.ToInt32(objRow["BarcodeType"].ToString());
                    }

                    if (!objRow.IsNull("ServiceTxAuto"))
                    {
                        objItem.ServiceTxAuto = DbUtil.GetBoolean(objRow["ServiceTxAuto"]);
                    }

                    // The query defaults GroupOnOrders, GroupOnKitchen, AskingPrice,
                    // GroupOnAccount and FollowItem to 1 when NULL. It defaults LocalPrinting,
                    // NotMinConsumption and ShowComplements to 0. Each of these therefore always
                    // reaches GetBoolean with a number and always overwrites the entity default.
                    if (!objRow.IsNull("GroupOnOrders"))
                    {
                        objItem.GroupOnOrders = DbUtil.GetBoolean(objRow["GroupOnOrders"]);
                    }

                    if (!objRow.IsNull("LocalPrinting"))
                    {
                        objItem.LocalPrinting = DbUtil.GetBoolean(objRow["LocalPrinting"]);
                    }

                    if (!objRow.IsNull("GroupOnKitchen"))
                    {
                        objItem.GroupOnKitchen = DbUtil.GetBoolean(objRow["GroupOnKitchen"]);
                    }

                    if (!objRow.IsNull("AskingPrice"))
                    {
                        objItem.AskingPrice = DbUtil.GetBoolean(objRow["AskingPrice"]);
                    }

                    if (!objRow.IsNull("NotMinConsumption"))
                    {
                        objItem.NotMinConsumption = DbUtil.GetBoolean(objRow["NotMinConsumption"]);
                    }

                    if (!objRow.IsNull("PreparationTime"))
                    {
                        // PreparationTime is defaulted to 0 by the query, so it is always parsed
                        // and always set.
                        objItem.PreparationTime = StringUtils.StringToDecimal(objRow["PreparationTime"].ToString());
                    }

                    if (!objRow.IsNull("SyncStamp"))
                    {
                        // The stored value is turned into text and parsed back with
                        // Convert.ToDateTime, which reads it using the current culture; text that
                        // culture cannot parse throws.
                        objItem.SyncStamp = Convert.ToDateTime(objRow["SyncStamp"].ToString());
                    } else {
                        // A NULL SyncStamp is the only column replaced by a runtime value. The
                        // entity gets DateTime.Now at load time, so two loads of the same row can
                        // return different stamps.
                        objItem.SyncStamp = DateTime.Now;
                    }

                    if (!objRow.IsNull("GroupOnAccount"))
                    {
                        objItem.GroupOnAccount = DbUtil.GetBoolean(objRow["GroupOnAccount"]);
                    }

                    if (!objRow.IsNull("KerbWeight"))
                    {
                        // KerbWeight and Capacity are defaulted to 0 and CapacityUnit to 1 by the
                        // query, so these three always overwrite the entity's defaults.
                        objItem.KerbWeight = StringUtils.StringToDecimal(objRow["KerbWeight"].ToString());
                    }

                    if (!objRow.IsNull("ShowComplements"))
                    {
                        objItem.ShowComplements = DbUtil.GetBoolean(objRow["ShowComplements"]);
                    }

                    if (!objRow.IsNull("Capacity"))
                    {
                        objItem.Capacity = StringUtils.StringToDecimal(objRow["Capacity"].ToString());
                    }

                    if (!objRow.IsNull("CapacityUnit"))
                    {
                        objItem.CapacityUnit = Convert.ToInt32(objRow["CapacityUnit"].ToString());
                    }

                    if (!objRow.IsNull("FollowItem"))
                    {
                        objItem.FollowItem = DbUtil.GetBoolean(objRow["FollowItem"]);
                    }

                    if (!objRow.IsNull("NetPrice1"))
                    {
                        objItem.NetPrice1 = StringUtils.StringToDecimal(objRow["NetPrice1"].ToString());
                    }

                    if (!objRow.IsNull("NetPrice2"))
                    {
                        objItem.NetPrice2 = StringUtils.StringToDecimal(objRow["NetPrice2"].ToString());
                    }

                    if (!objRow.IsNull("NetPrice3"))
                    {
                        objItem.NetPrice3 = StringUtils.StringToDecimal(objRow["NetPrice3"].ToString());
                    }

                    if (!objRow.IsNull("NetPrice4"))
                    {
                        objItem.NetPrice4 = StringUtils.StringToDecimal(objRow["NetPrice4"].ToString());
                    }

                    if (!objRow.IsNull("NetPrice5"))
                    {
                        objItem.NetPrice5 = StringUtils.StringToDecimal(objRow["NetPrice5"].ToString());
                    }

                    if (!objRow.IsNull("PurchaseNetPrice"))
                    {
                        objItem.PurchaseNetPrice = StringUtils.StringToDecimal(objRow["PurchaseNetPrice"].ToString());
                    }

                    // Guid columns need two guards. IsNull skips DBNull, and IsNullOrEmpty skips
                    // an empty string, which new Guid cannot parse. Any other text that is not in
                    // a Guid format still throws.
                    if (!objRow.IsNull("PictureId") && !string.IsNullOrEmpty(objRow["PictureId"].ToString()))
                    {
                        objItem.PictureId = new System.Guid(objRow["PictureId"].ToString());
                    }

                    if (!objRow.IsNull("ThumbId") && !string.IsNullOrEmpty(objRow["ThumbId"].ToString()))
                    {
                        objItem.ThumbId = new System.Guid(objRow["ThumbId"].ToString());
                    }

                    if (!objRow.IsNull("Discontinued"))
                    {
                        objItem.Discontinued = DbUtil.GetBoolean(objRow["Discontinued"]);
                    }

                    if (!objRow.IsNull("Commission"))
                    {
                        objItem.Commission = StringUtils.StringToDecimal(objRow["Commission"].ToString());
                    }

                    if (!objRow.IsNull("SchedulerResource") && !string.IsNullOrEmpty(objRow["SchedulerResource"].ToString()))
                    {
                        // SchedulerResource uses the same two guards as the picture and thumbnail
                        // ids before being parsed as a Guid.
                        objItem.SchedulerResource = new System.Guid(objRow["SchedulerResource"].ToString());
                    }

                    if (!objRow.IsNull("NcmCode"))
                    {
                        objItem.NcmCode = Convert.ToInt32(objRow["NcmCode"].ToString());
                    }

                    if (!objRow.IsNull("NcmRegion"))
                    {
                        objItem.NcmRegion = Convert.ToInt32(objRow["NcmRegion"].ToString());
                    }

                    if (!objRow.IsNull("MaxQuantityFractionated"))
                    {
                        // MaxQuantityFractionated is defaulted to 0 by the query, so it is always
                        // parsed as a whole number.
                        objItem.MaxQuantityFractionated = Convert.ToInt32(objRow["MaxQuantityFractionated"].ToString());
                    }

                    if (!objRow.IsNull("StockType"))
                    {
                        objItem.StockType = Convert.ToInt32(objRow["StockType"].ToString());
                    }

                    if (!objRow.IsNull("MinimumStockWarning"))
                    {
                        objItem.MinimumStockWarning = Convert.ToInt32(objRow["MinimumStockWarning"].ToString());
                    }

                    if (!objRow.IsNull("NegativeStockPermission"))
                    {
                        objItem.NegativeStockPermission = Convert.ToInt32(objRow["NegativeStockPermission"].ToString());
                    }

                    if (!objRow.IsNull("WarningMessage"))
                    {
                        objItem.WarningMessage = objRow["WarningMessage"].ToString();
                    }

                    if (!objRow.IsNull("CreationDate"))
                    {
                        // CreationDate has no fallback. A NULL value leaves the entity's default
                        // in place, unlike SyncStamp.
                        objItem.CreationDate = Convert.ToDateTime(objRow["CreationDate"].ToString());
                    }

                    if (!objRow.IsNull("MarginRef1"))
                    {
                        objItem.MarginRef1 = StringUtils.StringToDecimal(objRow["MarginRef1"].ToString());
                    }

                    if (!objRow.IsNull("MarginRef2"))
                    {
                        objItem.MarginRef2 = StringUtils.StringToDecimal(objRow["MarginRef2"].ToString());
                    }

                    if (!objRow.IsNull("MarginRef3"))
                    {
                        objItem.MarginRef3 = StringUtils.StringToDecimal(objRow["MarginRef3"].ToString());
                    }

                    if (!objRow.IsNull("MarginRef4"))
                    {
                        objItem.MarginRef4 = StringUtils.StringToDecimal(objRow["MarginRef4"].ToString());
                    }

                    if (!objRow.IsNull("MarginRef5"))
                    {
                        objItem.MarginRef5 = StringUtils.StringToDecimal(objRow["MarginRef5"].ToString());
                    }

                    if (!objRow.IsNull("IcmsCode"))
                    {
                        // Each fiscal code column is parsed as an integer, and the rate column
                        // beside it as a decimal.
                        objItem.IcmsCode = Convert.ToInt32(objRow["IcmsCode"].ToString());
                    }

                    if (!objRow.IsNull("IcmsTax"))
                    {
                        objItem.IcmsTax = StringUtils.StringToDecimal(objRow["IcmsTax"].ToString());
                    }

                    if (!objRow.IsNull("PisInCode"))
                    {
                        objItem.PisInCode = Convert.ToInt32(objRow["PisInCode"].ToString());
                    }

                    if (!objRow.IsNull("PisInTax"))
                    {
                        objItem.PisInTax = StringUtils.StringToDecimal(objRow["PisInTax"].ToString());
                    }

                    if (!objRow.IsNull("PisOutCode"))
                    {
                        objItem.PisOutCode = Convert.ToInt32(objRow["PisOutCode"].ToString());
                    }

                    if (!objRow.IsNull("PisOutTax"))
                    {
                        objItem.PisOutTax = StringUtils.StringToDecimal(objRow["PisOutTax"].ToString());
                    }

                    if (!objRow.IsNull("CofinsInCode"))
                    {
                        objItem.CofinsInCode = Convert.ToInt32(objRow["CofinsInCode"].ToString());
                    }

                    if (!objRow.IsNull("CofinsInTax"))
                    {
                        objItem.CofinsInTax = StringUtils.StringToDecimal(objRow["CofinsInTax"].ToString());
                    }

                    if (!objRow.IsNull("CofinsOutCode"))
                    {
                        objItem.CofinsOutCode = Convert.ToInt32(objRow["CofinsOutCode"].ToString());
                    }

                    if (!objRow.IsNull("CofinsOutTax"))
                    {
                        objItem.CofinsOutTax = StringUtils.StringToDecimal(objRow["CofinsOutTax"].ToString());
                    }

                    if (!objRow.IsNull("IpiCode"))
                    {
                        objItem.IpiCode = Convert.ToInt32(objRow["IpiCode"].ToString());
                    }

                    if (!objRow.IsNull("IpiTax"))
                    {
                        objItem.IpiTax = StringUtils.StringToDecimal(objRow["IpiTax"].ToString());
                    }

                    if (!objRow.IsNull("Measure1"))
                    {
                        objItem.Measure1 = StringUtils.StringToDecimal(objRow["Measure1"].ToString());
                    }

                    if (!objRow.IsNull("Measure2"))
                    {
                        objItem.Measure2 = StringUtils.StringToDecimal(objRow["Measure2"].ToString());
                    }

                    if (!objRow.IsNull("Measure3"))
                    {
                        objItem.Measure3 = StringUtils.StringToDecimal(objRow["Measure3"].ToString());
                    }

                    if (!objRow.IsNull("Cfop"))
                    {
                        objItem.Cfop = Convert.ToInt32(objRow["Cfop"].ToString ());
                    }

                    if (!objRow.IsNull("VisibleOnFamiX"))
                    {
                        // The visibility columns are read as integers, except VisibleOnFamiN,
                        // which goes through GetBoolean. A change to any of these column types
                        // must be matched by the reader used here.
                        objItem.VisibleOnFamiX  = Convert.ToInt32(objRow["VisibleOnFamiX"].ToString ());
                    }

                    if (!objRow.IsNull("VisibleOnAutoPLU"))
                    {
                        objItem.VisibleOnAutoPLU = Convert.ToInt32(objRow["VisibleOnAutoPLU"].ToString());
                    }

                    if (!objRow.IsNull("VisibleOnDelivery"))
                    {
                        objItem.VisibleOnDelivery= Convert.ToInt32(objRow["VisibleOnDelivery"].ToString());
                    }

                    if (!objRow.IsNull("VisibleOnFamiN"))
                    {
                        objItem.VisibleOnFamiN= DbUtil.GetBoolean(objRow["VisibleOnFamiN"]);
                    }
                    
                    if (!objRow.IsNull("AlternativeTaxId"))
                    {
                        // AlternativeTaxId is read before VisibleOnMobile, the reverse of the
                        // query's order. Because every lookup is by name, that order has no
                        // effect.
                        objItem.AlternativeTaxId = Convert.ToInt32(objRow["AlternativeTaxId"].ToString());
                    }

                    if (!objRow.IsNull("VisibleOnMobile"))
                    {
                        objItem.VisibleOnMobile = Convert.ToInt32(objRow["VisibleOnMobile"].ToString());
                    }
                    
                    // The filled entity is returned only from inside the try. A conversion failure
                    // on any column therefore keeps a partly filled item from reaching the caller.
                    return objItem;
                }
                else
                {
                    // A missing Id is not treated as an error: null is returned without logging,
                    // so callers must check for it.
                    return null;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged before it is rethrown, so a failure appears both in the
                // log and in the caller's exception path.
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Get a list of the items according to the search criteria
        /// The search criteria will be applied to the code or 
        /// the description
        /// </summary>
        /// <param name="searchCriteria">search criteria</param>
        /// <returns>List of items</returns>
        public List<ItemBE> GetItemsSearchList(string searchCriteria)
        {
            // The rows come back as a DataTable, so every matching item is returned, not only the
            // first.
            DataTable items;
            // The list is created before the try, so the method always returns a list. It is empty
            // when nothing matches or when the query fails before any row is added.
            List<ItemBE> itemsList = new List<ItemBE>();
            ItemBE item;
            string qry;
            
            // A blank or whitespace-only criterion lists all items that are not discontinued.
            // searchCriteria must not be null: Trim runs outside the try, so that exception would
            // reach the caller without being logged.
            if (searchCriteria.Trim() == "")
            {
                // ifnull(discontinued, 0) = 0 treats a NULL Discontinued as not discontinued, so
                // such items are listed. Only the three columns the list fills are selected,
                // ordered by Description.
                qry = "select Id,KeyId,Description from Items where ifnull(discontinued, 0) = 0 Order by Description;";
            }
            else
            {
                // This query takes no parameters, so the criterion is passed through
                // MySqlHelper.EscapeString before being concatenated into the SQL text.
                string escapedCriteria = MySqlHelper.EscapeString(searchCriteria);
                // The escaped criterion is wrapped in % on both sides, so it matches anywhere in
                // KeyId or Description; for example, "ola" matches a Description of "Cola Zero".
                // The criterion is not trimmed here, so leading or trailing spaces stay part of
                // the pattern.
                qry = "Select Id,KeyId,Description from Items Where ifnull(discontinued, 0) = 0 and (KeyId like '%" + escapedCriteria + "%' or Description like '%" + escapedCriteria + "%') order by Description;";
            }

            try
            {
                // The query runs through Db.CurrentDatabase rather than this class's GetDataRow,
                // with no parameter array.
                items = Db.CurrentDatabase.GetDataTable(qry);

                for (int i = 0; i < items.Rows.Count; i++)
                {
                    item = new ItemBE();
                    // Only Id, KeyId and Description are filled, and every other ItemBE property
                    // keeps its default. A caller that needs the full record must load it with
                    // ItemSelect by Id.
                    item.Id = Convert.ToInt32(items.Rows[i]["Id"].ToString());
                    item.KeyId = items.Rows[i]["KeyId"].ToString();
                    item.Description = items.Rows[i]["Description"].ToString();
                    // If a row fails to convert, the loop stops there and the catch takes over.
                    // Items added before the failure are still in the returned list.
                    itemsList.Add(item);
                }
            }
            catch (Exception ex)
            {
                // Unlike ItemSelect, this method does not rethrow the exception, so callers cannot
                // tell a failed query from an empty result.
                RalnoRa.Utils.Log.Write(ex);
            }

            return itemsList;
        }

        /// <summary>
        /// Select a item by its code
        /// </summary>
        /// <param name="itemKeyId">item's code</param>
        /// <returns>item</returns>
        public RalnoRa.Entities.ItemBE ItemSelect(string itemKeyId)
        {
            // The code lookup forwards to the two-argument overload with false as its second
            // argument; that overload decides what the flag controls.
            return ItemSelect(itemKeyId, false);
        }

        #endregion
    }
}
