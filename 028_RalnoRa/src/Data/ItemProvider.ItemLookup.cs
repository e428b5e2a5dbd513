/*
 * Looks up one item by its key or by its barcode and returns it as a fully populated ItemBE, or
 * null when no row matches. The SELECT text is assembled at runtime: dialect-specific cast
 * fragments come from DbUtil for _currentDb.DbType, and ten name/value column pairs come from the
 * joined extra-fields table. The single row from GetDataRow is copied into the entity column by
 * column, skipping NULLs. The entity is then enriched from the category map, the composite and
 * contract detail loaders, the extendable-object provider and the attribute mapping and price
 * providers, several of which resolve ids against the GlobalVars caches. Any exception inside the
 * query-and-map block is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class ItemProvider : IEntityProvider<ItemBE>
    {
        /// <summary>
        /// KeyId is matched against Items.Barcode when isBarcode is true and against Items.KeyId
        /// otherwise. The result is null when the query returns no row; otherwise it is a new
        /// ItemBE built from that row plus the related data loaded at the end.
        /// </summary>
        public ItemBE Get(String KeyId, Boolean isBarcode)
        {
            ItemBE _item;
            DataRow _r;
            // The SQL has one placeholder in either WHERE branch, so a one-slot parameter array is
            // enough.
            DbParameter[] _parameters = new DbParameter[1];

            // The whole category map is loaded before the query on every call and is later looked
            // up by the KeyId read from the row, so a search by barcode still finds the item's
            // categories.
            var categoriesProvider = new ItemCategoriesProvider(_currentDb);
            var categories = categoriesProvider.GetItemCategories();

            // Columns are aliased to the exact names the mapping code reads with _r["..."]. The
            // fragments spliced in with DbUtil.CastToInt and DbUtil.CastToDecimal are produced for
            // the current _currentDb.DbType, so this text differs per database type. The ifnull
            // wrappers turn NULL into a fixed value in the query itself. For example, a NULL
            // Capacity reads back as 0 and a NULL CapacityUnit as 1, so their IsNull checks below
            // see a value.
            String cmdText = @"Select     Items.Id as Id, Items.KeyId as KeyId, Items.GroupId as GroupId, Items.Description as Description, Items.ShortName1 as ShortName1, Items.ShortName2 as ShortName2, Items.ShortName3 as ShortName3, Items.ShortName4 as ShortName4, Items.ShortName5 as ShortName5, Items.Barcode as Barcode, Items.RetailPrice1 as RetailPrice1
    , Items.RetailPrice2, Items.RetailPrice3, Items.RetailPrice4, Items.RetailPrice5, Items.Tax1, Items.Tax2, Items.Tax3, Items.Tax4, Items.Tax5, Items.ItemType, Items.UnitOfSale
    , Items.CurrentStock as CurrentStock, Items.AverageCostPrice as AverageCostPrice, Items.WarningStock as WarningStock, Items.ReplacementItem as ReplacementItem, Items.ProductionWarehouse as ProductionWarehouse, Items.SaleComission as SaleComission, Items.MaxDiscount as MaxDiscount, Items.OrdersPrintingOrder as OrdersPrintingOrder
    , Items.DocumentsPrintingOrder as DocumentsPrintingOrder, Items.Printer1 as Printer1, Items.Printer2 as Printer2, Items.Printer3 as Printer3, Items.Printer4 as Printer4, Items.Printer5 as Printer5, Items.Printer6 as Printer6, Items.Printer7 as Printer7, Items.Printer8 as Printer8
    , Items.Printer9 as Printer9, Items.Printer10 as Printer10, Items.Printer11 as Printer11, Items.Printer12 as Printer12, Items.Printer13 as Printer13, Items.Printer14 as Printer14, Items.Printer15 as Printer15, Items.Printer16 as Printer16, Items.Printer17 as Printer17, Items.Printer18 as Printer18
    , Items.Printer19 as Printer19, Items.Printer20 as Printer20, Items.Remote1 as Remote1, Items.Remote2 as Remote2, Items.Remote3 as Remote3, Items.Remote4 as Remote4, Items.Remote5 as Remote5, Items.StockControl as StockControl, Items.ReplacementReports as ReplacementReports,Items.Calories as Calories, Items.Proteins as Proteins
    , Items.Fats as Fats, Items.CarbonHydrates as CarbonHydrates, Items.Image as Image, Items.Video as Video, Items.ExtraDescription as ExtraDescription, Items.RequiresQuantity as RequiresQuantity, Items.QuantityFromBalance as QuantityFromBalance, Items.BarcodeType as BarcodeType, Items.ServiceTxAuto as ServiceTxAuto
    , " + DbUtil.CastToInt(_currentDb.DbType, "Items.GroupOnOrders", 1) + @" as GroupOnOrders
    , " + DbUtil.CastToDecimal(_currentDb.DbType, "Items.PurchasePrice", 12, 6, 0) + @" as PurchasePrice
    , " + DbUtil.CastToInt(_currentDb.DbType, "Items.LocalPrinting", 0) + @" as LocalPrinting
    , " + DbUtil.CastToInt(_currentDb.DbType, "Items.GroupOnKitchen", 1) + @" as GroupOnKitchen
    , " + DbUtil.CastToInt(_currentDb.DbType, "Items.AskingPrice", 1) + @" as AskingPrice
    , " + DbUtil.CastToInt(_currentDb.DbType, "Items.NotMinConsumption", 0) + @" as NotMinConsumption
    , ifnull(Items.PreparationTime,0) as PreparationTime, Items.SyncStamp as SyncStamp
    , " + DbUtil.CastToInt(_currentDb.DbType, "Items.GroupOnAccount", 1) + @" as GroupOnAccount
    , ifnull(Items.KerbWeight,0) as KerbWeight
    , " + DbUtil.CastToInt(_currentDb.DbType, "Items.ShowComplements", 0) + @" as ShowComplements
    , ifnull(Items.Capacity, 0) as Capacity, ifnull(Items.CapacityUnit, 1) as CapacityUnit
    , " + DbUtil.CastToInt(_currentDb.DbType, "Items.FollowItem", 1) + @" as FollowItem
    , Items.NetPrice1 as NetPrice1, Items.NetPrice2 as NetPrice2, Items.NetPrice3 as NetPrice3, Items.NetPrice4 as NetPrice4, Items.NetPrice5 as NetPrice5, Items.PurchaseNetPrice as PurchaseNetPrice, Items.PictureId as PictureId, Items.ThumbId as ThumbId, Items.Discontinued as Discontinued, Items.Commission as Commission, Items.SchedulerResource as SchedulerResource
    , Items.NcmCode as NcmCode, Items.NcmRegion as NcmRegion, ifnull(Items.MaxQuantityFractionated, 0) as MaxQuantityFractionated, Items.StockType as StockType, Items.MinimumStockWarning as MinimumStockWarning, Items.NegativeStockPermission as NegativeStockPermission, Items.WarningMessage as WarningMessage, Items.CreationDate as CreationDate
   , Items.MarginRef1 as MarginRef1, Items.MarginRef2 as MarginRef2, Items.MarginRef3 as MarginRef3, Items.MarginRef4 as MarginRef4, Items.MarginRef5 as MarginRef5, Items.FixedWeight as FixedWeight, Items.FirstIntervalTime as FirstIntervalTime, Items.SecondIntervalTime as SecondIntervalTime, Items.FirstIntervalPriceLine as FirstIntervalPriceLine, Items.SecondIntervalPriceLine as SecondIntervalPriceLine, Items.QuantityCalcMode as QuantityCalcMode
    , Items.IcmsCode as IcmsCode, Items.IcmsTax as IcmsTax, Items.PisInCode as PisInCode, Items.PisInTax as PisInTax, Items.PisOutCode as PisOutCode, Items.PisOutTax as PisOutTax, Items.CofinsInCode as CofinsInCode, Items.CofinsInTax as CofinsInTax, Items.CofinsOutCode as CofinsOutCode, Items.CofinsOutTax as CofinsOutTax, Items.IpiCode as IpiCode, Items.IpiTax as IpiTax, Items.TaxOverProfit as TaxOverProfit, Items.Measure1 as Measure1, Items.Measure2 as Measure2, Items.Measure3 as Measure3, Items.Cfop as Cfop
    , Items.VisibleOnFamiX, Items.VisibleOnAutoPLU, Items.VisibleOnDelivery, Items.VisibleOnFamiN, Items.VisibleOnMobile, Items.AlternativeTaxId, Items.ExtraTableType, Items.PLU as PLU, Items.ProductionPrinter as ProductionPrinter, Items.FixedCostPrice as FixedCostPrice, Items.ItemAttributePriceMode as ItemAttributePriceMode, Items.BatchTypeId as BatchTypeId, Items.SerialNumberTypeId as SerialNumberTypeId
    , Items.CompositeType, Items.CompositePriceType, Items.CompositeDetailsPriceType, Items.ClosedComposite, Items.ExcludeDetailOnDocs, Items.CompositeNeededComponents, Items.BarcodeAttributeMaskId, Items.CestCode, Items.ExpireTimeUnit, Items.ExpireTime, Items.Max_Value, Items.TaxInclude  ";

            // Appends ten name/value pairs. For i = 1 it adds ",ief.PropertyName1,
            // ief.PropertyValue1", and so on through i = 10. These column names must match the
            // PropertyName1..10 and PropertyValue1..10 reads further down.
            for (Int32 i = 1; i <= 10; i++)
            {
                cmdText += string.Format(@",ief.PropertyName{0}, ief.PropertyValue{0}", i);
            }

            // A left join keeps items that have no ItemsExtraFields row. In that case all twenty
            // ief columns come back NULL, and the ExtraInfo assignments below are skipped.
            cmdText += @" from Items left join ItemsExtraFields as ief on ief.itemKeyId=items.keyid";

            // The WHERE body is chosen by isBarcode and is appended right after this keyword, so
            // each branch supplies its own leading spaces and terminating semicolon.
            cmdText += " Where";
            if (isBarcode)
            {
                // The extra Trim(ifnull(...)) condition keeps items with a blank or NULL barcode
                // out of barcode searches. For example, KeyId = "" with isBarcode = true would
                // otherwise match every item whose Barcode is ''. With this condition it matches
                // none, and the method returns null.
                cmdText += @"     Barcode = @p_KeyId and Trim(ifnull(Barcode,'')) != '' ;";
            }
            else
            {
                // Key lookup: matches the item whose KeyId equals the supplied value.
                cmdText += @"     KeyId = @p_KeyId;";
            }

            // Only the query and the mapping are inside the try. An exception from the category
            // load above reaches the caller without passing through Log.Write.
            try
            {
                // The lookup value is bound as a parameter, not concatenated into cmdText.
                _parameters[0] = _currentDb.CreateParameter("@p_keyId", KeyId);

                // GetDataRow yields a single DataRow or null. A null result skips all mapping and
                // falls through to the return null at the end of the try.
                _r = _currentDb.GetDataRow(cmdText, _parameters);
                if (_r != null)
                {
                    // Where a column is NULL and the code below has no else branch, the property
                    // keeps whatever value a fresh ItemBE holds. Only AverageCostPrice,
                    // ServiceTxAuto, GroupOnOrders, LocalPrinting and SyncStamp get explicit
                    // fallbacks.
                    _item = new ItemBE();
                    // Integer columns are read by converting the cell to a string and then using
                    // Convert.ToInt32. This works whatever numeric type the provider returns, as
                    // long as the text is a plain integer. Text such as "3.0" makes
                    // Convert.ToInt32 throw FormatException, which ends up in the catch block.
                    if (!_r.IsNull("Id"))
                        _item.Id = Convert.ToInt32(_r["Id"].ToString());

                    // KeyId is read without a NULL check; a DBNull cell converts to an empty
                    // string. The value matters later because the category map and the detail,
                    // mapping and price lookups are all keyed by _item.KeyId.
                    _item.KeyId = _r["KeyId"].ToString();

                    if (!_r.IsNull("GroupId"))
                        _item.GroupId = Convert.ToInt32(_r["GroupId"].ToString());
                    if (!_r.IsNull("Description"))
                        _item.Description = _r["Description"].ToString();
                    if (!_r.IsNull("ShortName1"))
                        _item.ShortName1 = _r["ShortName1"].ToString();
                    if (!_r.IsNull("ShortName2"))
                        _item.ShortName2 = _r["ShortName2"].ToString();
                    if (!_r.IsNull("ShortName3"))
                        _item.ShortName3 = _r["ShortName3"].ToString();
                    if (!_r.IsNull("ShortName4"))
                        _item.ShortName4 = _r["ShortName4"].ToString();
                    if (!_r.IsNull("ShortName5"))
                        _item.ShortName5 = _r["ShortName5"].ToString();
                    if (!_r.IsNull("Barcode"))
                        _item.Barcode = _r["Barcode"].ToString();
                    // Money and quantity columns go through StringUtils.StringToDecimal rather
                    // than Convert, so their parsing rules are those of that helper.
                    if (!_r.IsNull("RetailPrice1"))
                        _item.RetailPrice1 = StringUtils.StringToDecimal(_r["RetailPrice1"].ToString());
                    if (!_r.IsNull("RetailPrice2"))
                        _item.RetailPrice2 = StringUtils.StringToDecimal(_r["RetailPrice2"].ToString());
                    if (!_r.IsNull("RetailPrice3"))
                        _item.RetailPrice3 = StringUtils.StringToDecimal(_r["RetailPrice3"].ToString());
                    if (!_r.IsNull("RetailPrice4"))
                        _item.RetailPrice4 = StringUtils.StringToDecimal(_r["RetailPrice4"].ToString());
                    if (!_r.IsNull("RetailPrice5"))
                        _item.RetailPrice5 = StringUtils.StringToDecimal(_r["RetailPrice5"].ToString());
                    if (!_r.IsNull("PurchasePrice"))
                        _item.PurchasePrice = StringUtils.StringToDecimal(_r["PurchasePrice"].ToString());
                    // Tax1..Tax5 are stored on the item as integers, not as decimal rates.
                    if (!_r.IsNull("Tax1"))
                        _item.Tax1 = Convert.ToInt32(_r["Tax1"].ToString());
                    if (!_r.IsNull("Tax2"))
                        _item.Tax2 = Convert.ToInt32(_r["Tax2"].ToString());
                    if (!_r.IsNull("Tax3"))
                        _item.Tax3 = Convert.ToInt32(_r["Tax3"].ToString());
                    if (!_r.IsNull("Tax4"))
                        _item.Tax4 = Convert.ToInt32(_r["Tax4"].ToString());
                    if (!_r.IsNull("Tax5"))
                        _item.Tax5 = Convert.ToInt32(_r["Tax5"].ToString());
                    if (!_r.IsNull("ItemType"))
                        _item.ItemType = Convert.ToInt32(_r["ItemType"].ToString());
                    if (!_r.IsNull("UnitOfSale"))
                        _item.UnitOfSale = Convert.ToInt32(_r["UnitOfSale"].ToString());
                    if (!_r.IsNull("CurrentStock"))
                        _item.CurrentStock = StringUtils.StringToDecimal(_r["CurrentStock"].ToString());
                    // A NULL average cost is written as an explicit 0, so callers get a defined
                    // number no matter what the entity's default is.
                    if (!_r.IsNull("AverageCostPrice"))
                        _item.AverageCostPrice = StringUtils.StringToDecimal(_r["AverageCostPrice"].ToString());
                    else
                        _item.AverageCostPrice = 0;
                    if (!_r.IsNull("WarningStock"))
                        _item.WarningStock = StringUtils.StringToDecimal(_r["WarningStock"].ToString());
                    if (!_r.IsNull("ReplacementItem"))
                        _item.ReplacementItem = _r["ReplacementItem"].ToString();
                    if (!_r.IsNull("ProductionWarehouse"))
                        _item.ProductionWarehouse = Convert.ToInt32(_r["ProductionWarehouse"].ToString());
                    if (!_r.IsNull("SaleComission"))
                        _item.SaleComission = StringUtils.StringToDecimal(_r["SaleComission"].ToString());
                    if (!_r.IsNull("MaxDiscount"))
                        _item.MaxDiscount = StringUtils.StringToDecimal(_r["MaxDiscount"].ToString());
                    if (!_r.IsNull("OrdersPrintingOrder"))
                        _item.OrdersPrintingOrder = Convert.ToInt32(_r["OrdersPrintingOrder"].ToString());
                    if (!_r.IsNull("DocumentsPrintingOrder"))
                        _item.DocumentsPrintingOrder = Convert.ToInt32(_r["DocumentsPrintingOrder"].ToString());
                    // Flag columns are turned into Boolean by DbUtil.GetBoolean together with the
                    // current DbType. Every flag below uses this same helper.
                    if (!_r.IsNull("Printer1"))
                        _item.Printer1 = DbUtil.GetBoolean(_currentDb.DbType, _r["Printer1"]);
                    if (!_r.IsNull("Printer2"))
                        _item.Printer2 = DbUtil.GetBoolean(_currentDb.DbType, _r["Printer2"]);
                    if (!_r.IsNull("Printer3"))
                        _item.Printer3 = DbUtil.GetBoolean(_currentDb.DbType, _r["Printer3"]);
                    if (!_r.IsNull("Printer4"))
                        _item.Printer4 = DbUtil.GetBoolean(_currentDb.DbType, _r["Printer4"]);
                    if (!_r.IsNull("Printer5"))
                        _item.Printer5 = DbUtil.GetBoolean(_currentDb.DbType, _r["Printer5"]);
                    if (!_r.IsNull("Printer6"))
                        _item.Printer6 = DbUtil.GetBoolean(_currentDb.DbType, _r["Printer6"]);
                    if (!_r.IsNull("Printer7"))
                        _item.Printer7 = DbUtil.GetBoolean(_currentDb.DbType, _r["Printer7"]);
                    if (!_r.IsNull("Printer8"))
                        _item.Printer8 = DbUtil.GetBoolean(_currentDb.DbType, _r["Printer8"]);
                    if (!_r.IsNull("Printer9"))
                        _item.Printer9 = DbUtil.GetBoolean(_currentDb.DbType, _r["Printer9"]);
                    if (!_r.IsNull("Printer10"))
                        _item.Printer10 = DbUtil.GetBoolean(_currentDb.DbType, _r["Printer10"]);
                    if (!_r.IsNull("Printer11"))
                        _item.Printer11 = DbUtil.GetBoolean(_currentDb.DbType, _r["Printer11"]);
                    if (!_r.IsNull("Printer12"))
                        _item.Printer12 = DbUtil.GetBoolean(_currentDb.DbType, _r["Printer12"]);
                    if (!_r.IsNull("Printer13"))
                        _item.Printer13 = DbUtil.GetBoolean(_currentDb.DbType, _r["Printer13"]);
                    if (!_r.IsNull("Printer14"))
                        _item.Printer14 = DbUtil.GetBoolean(_currentDb.DbType, _r["Printer14"]);
                    if (!_r.IsNull("Printer15"))
                        _item.Printer15 = DbUtil.GetBoolean(_currentDb.DbType, _r["Printer15"]);
                    if (!_r.IsNull("Printer16"))
                        _item.Printer16 = DbUtil.GetBoolean(_currentDb.DbType, _r["Printer16"]);
                    if (!_r.IsNull("Printer17"))
                        _item.Printer17 = DbUtil.GetBoolean(_currentDb.DbType, _r["Printer17"]);
                    if (!_r.IsNull("Printer18"))
                        _item.Printer18 = DbUtil.GetBoolean(_currentDb.DbType, _r["Printer18"]);
                    if (!_r.IsNull("Printer19"))
                        _item.Printer19 = DbUtil.GetBoolean(_currentDb.DbType, _r["Printer19"]);
                    if (!_r.IsNull("Printer20"))
                        _item.Printer20 = DbUtil.GetBoolean(_currentDb.DbType, _r["Printer20"]);
                    // Remote1..Remote5 are read as integers, unlike the Boolean
                    // Printer1..Printer20 flags above.
                    if (!_r.IsNull("Remote1"))
                        _item.Remote1 = Convert.ToInt32(_r["Remote1"].ToString());
                    if (!_r.IsNull("Remote2"))
                        _item.Remote2 = Convert.ToInt32(_r["Remote2"].ToString());
                    if (!_r.IsNull("Remote3"))
                        _item.Remote3 = Convert.ToInt32(_r["Remote3"].ToString());
                    if (!_r.IsNull("Remote4"))
                        _item.Remote4 = Convert.ToInt32(_r["Remote4"].ToString());
                    if (!_r.IsNull("Remote5"))
                        _item.Remote5 = Convert.ToInt32(_r["Remote5"].ToString());
                    if (!_r.IsNull("StockControl"))
                        _item.StockControl = DbUtil.GetBoolean(_currentDb.DbType, _r["StockControl"]);
                    // The ReplacementReports column fills the ReplacementReportsIncluded property;
                    // the names differ.
                    if (!_r.IsNull("ReplacementReports"))
                        _item.ReplacementReportsIncluded = DbUtil.GetBoolean(_currentDb.DbType, _r["ReplacementReports"]);
                    if (!_r.IsNull("Calories"))
                        _item.Calories = StringUtils.StringToDecimal(_r["Calories"].ToString());
                    if (!_r.IsNull("Proteins"))
                        _item.Proteins = StringUtils.StringToDecimal(_r["Proteins"].ToString());
                    if (!_r.IsNull("Fats"))
                        _item.Fats = StringUtils.StringToDecimal(_r["Fats"].ToString());
                    if (!_r.IsNull("CarbonHydrates"))
                        _item.CarbonHydrates = StringUtils.StringToDecimal(_r["CarbonHydrates"].ToString());
                    if (!_r.IsNull("Image"))
                        _item.Image = _r["Image"].ToString();
                    if (!_r.IsNull("Video"))
                        _item.Video = _r["Video"].ToString();
                    if (!_r.IsNull("ExtraDescription"))
                        _item.ExtraDescription = _r["ExtraDescription"].ToString();
                    if (!_r.IsNull("RequiresQuantity"))
                        _item.RequiresQuantity = DbUtil.GetBoolean(_currentDb.DbType, _r["RequiresQuantity"]);
                    if (!_r.IsNull("QuantityFromBalance"))
                        _item.QuantityFromBalance = DbUtil.GetBoolean(_currentDb.DbType, _r["QuantityFromBalance"]);
                    if (!_r.IsNull("BarcodeType"))
                        _item.BarcodeType = Convert.ToInt32(_r["BarcodeType"].ToString());
                    // A NULL ServiceTxAuto is written as false explicitly.
                    if (!_r.IsNull("ServiceTxAuto"))
                        _item.ServiceTxAuto = DbUtil.GetBoolean(_currentDb.DbType, _r["ServiceTxAuto"]);
                    else
                        _item.ServiceTxAuto = false;
                    // A NULL GroupOnOrders becomes true, while a NULL LocalPrinting just below
                    // becomes false. Each flag's fallback is chosen independently, so check each
                    // one before changing it.
                    if (!_r.IsNull("GroupOnOrders"))
                        _item.GroupOnOrders = DbUtil.GetBoolean(_currentDb.DbType, _r["GroupOnOrders"]);
                    else
                        _item.GroupOnOrders = true;
                    if (!_r.IsNull("LocalPrinting"))
                        _item.LocalPrinting = DbUtil.GetBoolean(_currentDb.DbType, _r["LocalPrinting"]);
                    else
                        _item.LocalPrinting = false;
                    if (!_r.IsNull("GroupOnKitchen"))
                        _item.GroupOnKitchen = DbUtil.GetBoolean(_currentDb.DbType, _r["GroupOnKitchen"]);
                    if (!_r.IsNull("AskingPrice"))
                        _item.AskingPrice = DbUtil.GetBoolean(_currentDb.DbType, _r["AskingPrice"]);
                    if (!_r.IsNull("NotMinConsumption"))
                        _item.NotMinConsumption = DbUtil.GetBoolean(_currentDb.DbType, _r["NotMinConsumption"]);
                    // PreparationTime is wrapped in ifnull(...,0) in the SELECT, so a NULL in the
                    // table arrives here as 0 and is assigned.
                    if (!_r.IsNull("PreparationTime"))
                        _item.PreparationTime = StringUtils.StringToDecimal(_r["PreparationTime"].ToString());
                    // The timestamp is parsed from its string form with Convert.ToDateTime, which
                    // uses the current culture's date format. A NULL stamp is replaced with the
                    // local time at the moment of this read.
                    if (!_r.IsNull("SyncStamp"))
                        _item.SyncStamp = Convert.ToDateTime(_r["SyncStamp"].ToString());
                    else
                        _item.SyncStamp = DateTime.Now;
                    if (!_r.IsNull("GroupOnAccount"))
                        _item.GroupOnAccount = DbUtil.GetBoolean(_currentDb.DbType, _r["GroupOnAccount"]);
                    // KerbWeight also comes through ifnull(...,0), so a NULL stored weight becomes
                    // 0 here.
                    if (!_r.IsNull("KerbWeight"))
                        _item.KerbWeight = StringUtils.StringToDecimal(_r["KerbWeight"].ToString());
                    if (!_r.IsNull("ShowComplements"))
                        _item.ShowComplements = DbUtil.GetBoolean(_currentDb.DbType, _r["ShowComplements"]);
                    if (!_r.IsNull("SyncStamp"))
                        _item.SyncStamp = Convert.ToDateTime(_r["SyncStamp"].ToString());
                    // Capacity and CapacityUnit arrive as 0 and 1 respectively when NULL in the
                    // table, because of the ifnull wrappers in the SELECT.
                    if (!_r.IsNull("Capacity"))
                        _item.Capacity = StringUtils.StringToDecimal(_r["Capacity"].ToString());
                    if (!_r.IsNull("CapacityUnit"))
                        _item.CapacityUnit = Convert.ToInt32(_r["CapacityUnit"].ToString());

                    // FollowItem, like GroupOnOrders and the other CastToInt columns, is converted
                    // to a number by the SQL fragment before GetBoolean reads it.
                    if (!_r.IsNull("FollowItem"))
                        _item.FollowItem = DbUtil.GetBoolean(_currentDb.DbType, _r["FollowItem"]);
                    // NetPrice1..NetPrice5 follow the same numbering as RetailPrice1..RetailPrice5
                    // above.
                    if (!_r.IsNull("NetPrice1"))
                        _item.NetPrice1 = StringUtils.StringToDecimal(_r["NetPrice1"].ToString());
                    if (!_r.IsNull("NetPrice2"))
                        _item.NetPrice2 = StringUtils.StringToDecimal(_r["NetPrice2"].ToString());
                    if (!_r.IsNull("NetPrice3"))
                        _item.NetPrice3 = StringUtils.StringToDecimal(_r["NetPrice3"].ToString());
                    if (!_r.IsNull("NetPrice4"))
                        _item.NetPrice4 = StringUtils.StringToDecimal(_r["NetPrice4"].ToString());
                    if (!_r.IsNull("NetPrice5"))
                        _item.NetPrice5 = StringUtils.StringToDecimal(_r["NetPrice5"].ToString());
                    if (!_r.IsNull("PurchaseNetPrice"))
                        _item.PurchaseNetPrice = StringUtils.StringToDecimal(_r["PurchaseNetPrice"].ToString());
                    // The Guid is built only when the cell is neither NULL nor an empty string. A
                    // non-empty value that is not GUID text makes the Guid constructor throw
                    // FormatException, which is caught, logged and rethrown.
                    if (!_r.IsNull("PictureId") && !string.IsNullOrEmpty(_r["PictureId"].ToString()))
                        _item.PictureId = new Guid(_r["PictureId"].ToString());
                    if (!_r.IsNull("ThumbId") && !string.IsNullOrEmpty(_r["ThumbId"].ToString()))
                        _item.ThumbId = new Guid(_r["ThumbId"].ToString());

                    if (!_r.IsNull("Discontinued"))
                        _item.Discontinued = DbUtil.GetBoolean(_currentDb.DbType, _r["Discontinued"]);
                    if (!_r.IsNull("Commission"))
                        _item.Commission = StringUtils.StringToDecimal(_r["Commission"].ToString());
                    // SchedulerResource uses the same NULL-or-empty guard before being parsed as a
                    // Guid.
                    if (!_r.IsNull("SchedulerResource") && !string.IsNullOrEmpty(_r["SchedulerResource"].ToString()))
                        _item.SchedulerResource = new Guid(_r["SchedulerResource"].ToString());

                    if (!_r.IsNull("PictureId") && !string.IsNullOrEmpty(_r["PictureId"].ToString()))
                        _item.PictureId = new Guid(_r["PictureId"].ToString());
                    if (!_r.IsNull("ThumbId") && !string.IsNullOrEmpty(_r["ThumbId"].ToString()))
                        _item.ThumbId = new Guid(_r["ThumbId"].ToString());

                    if (!_r.IsNull("Discontinued"))
                        _item.Discontinued = DbUtil.GetBoolean(_currentDb.DbType, _r["Discontinued"]);
                    if (!_r.IsNull("Commission"))
                        _item.Commission = StringUtils.StringToDecimal(_r["Commission"].ToString());
                    if (!_r.IsNull("SchedulerResource") && !string.IsNullOrEmpty(_r["SchedulerResource"].ToString()))
                        _item.SchedulerResource = new Guid(_r["SchedulerResource"].ToString());

                    // NCM and CEST codes are stored as integers, so any text that is not an
                    // integer fails in Convert.ToInt32.
                    if (!_r.IsNull("NcmCode"))
                        _item.NcmCode = Convert.ToInt32(_r["NcmCode"].ToString());
                    if (!_r.IsNull("NcmRegion"))
                        _item.NcmRegion = Convert.ToInt32(_r["NcmRegion"].ToString());
                    if (!_r.IsNull("CestCode"))
                        _item.CestCode = Convert.ToInt32(_r["CestCode"].ToString());
                    // MaxQuantityFractionated is wrapped in ifnull(...,0) in the SELECT, so a NULL
                    // in the table yields 0 here.
                    if (!_r.IsNull("MaxQuantityFractionated"))
                        _item.MaxQuantityFractionated = Convert.ToInt32(_r["MaxQuantityFractionated"].ToString());
                    if (!_r.IsNull("StockType"))
                        _item.StockType = Convert.ToInt32(_r["StockType"].ToString());
                    if (!_r.IsNull("MinimumStockWarning"))
                        _item.MinimumStockWarning = Convert.ToInt32(_r["MinimumStockWarning"].ToString());
                    if (!_r.IsNull("NegativeStockPermission"))
                        _item.NegativeStockPermission = Convert.ToInt32(_r["NegativeStockPermission"].ToString());
                    if (!_r.IsNull("WarningMessage"))
                        _item.WarningMessage = _r["WarningMessage"].ToString();
                    // CreationDate is parsed with Convert.ToDateTime from its string form, like
                    // SyncStamp, and has no fallback when NULL.
                    if (!_r.IsNull("CreationDate"))
                        _item.CreationDate = Convert.ToDateTime(_r["CreationDate"].ToString());
                    if (!_r.IsNull("MarginRef1"))
                        _item.MarginRef1 = StringUtils.StringToDecimal(_r["MarginRef1"].ToString());
                    if (!_r.IsNull("MarginRef2"))
                        _item.MarginRef2 = StringUtils.StringToDecimal(_r["MarginRef2"].ToString());
                    if (!_r.IsNull("MarginRef3"))
                        _item.MarginRef3 = StringUtils.StringToDecimal(_r["MarginRef3"].ToString());
                    if (!_r.IsNull("MarginRef4"))
                        _item.MarginRef4 = StringUtils.StringToDecimal(_r["MarginRef4"].ToString());
                    if (!_r.IsNull("MarginRef5"))
                        _item.MarginRef5 = StringUtils.StringToDecimal(_r["MarginRef5"].ToString());
                    if (!_r.IsNull("FixedWeight"))
                        _item.FixedWeight = StringUtils.StringToDecimal(_r["FixedWeight"].ToString());
                    // The interval times and their price-line numbers are plain integers taken
                    // straight from the row.
                    if (!_r.IsNull("FirstIntervalTime"))
                        _item.FirstIntervalTime = Convert.ToInt32(_r["FirstIntervalTime"].ToString());
                    if (!_r.IsNull("SecondIntervalTime"))
                        _item.SecondIntervalTime = Convert.ToInt32(_r["SecondIntervalTime"].ToString());
                    if (!_r.IsNull("FirstIntervalPriceLine"))
                        _item.FirstIntervalPriceLine = Convert.ToInt32(_r["FirstIntervalPriceLine"].ToString());
                    if (!_r.IsNull("SecondIntervalPriceLine"))
                        _item.SecondIntervalPriceLine = Convert.ToInt32(_r["SecondIntervalPriceLine"].ToString());
                    // The stored number is assigned only if ItemQuantityCalcMode declares it. For
                    // example, a stored 99 with no member of that value leaves QuantityCalcMode at
                    // its default. The Composite and ExpireTimeUnit casts further down have no
                    // such check.
                    if (!_r.IsNull("QuantityCalcMode"))
                    {
                        int eval = Convert.ToInt32(_r["QuantityCalcMode"].ToString());
                        if (Enum.IsDefined(typeof(ItemQuantityCalcMode), eval))
                        {
                            _item.QuantityCalcMode = (ItemQuantityCalcMode)eval;
                        }
                    }
                    // Each tax group is read as a code and a rate: codes are integers and rates
                    // are decimals via StringToDecimal.
                    if (!_r.IsNull("IcmsCode"))
                        _item.IcmsCode = Convert.ToInt32(_r["IcmsCode"].ToString());
                    if (!_r.IsNull("IcmsTax"))
                        _item.IcmsTax = StringUtils.StringToDecimal(_r["IcmsTax"].ToString());
                    if (!_r.IsNull("PisInCode"))
                        _item.PisInCode = Convert.ToInt32(_r["PisInCode"].ToString());
                    if (!_r.IsNull("PisInTax"))
                        _item.PisInTax = StringUtils.StringToDecimal(_r["PisInTax"].ToString());
                    if (!_r.IsNull("PisOutCode"))
                        _item.PisOutCode = Convert.ToInt32(_r["PisOutCode"].ToString());
                    if (!_r.IsNull("PisOutTax"))
                        _item.PisOutTax = StringUtils.StringToDecimal(_r["PisOutTax"].ToString());
                    if (!_r.IsNull("CofinsInCode"))
                        _item.CofinsInCode = Convert.ToInt32(_r["CofinsInCode"].ToString());
                    if (!_r.IsNull("CofinsInTax"))
                        _item.CofinsInTax = StringUtils.StringToDecimal(_r["CofinsInTax"].ToString());
                    if (!_r.IsNull("CofinsOutCode"))
                        _item.CofinsOutCode = Convert.ToInt32(_r["CofinsOutCode"].ToString());
                    if (!_r.IsNull("CofinsOutTax"))
                        _item.CofinsOutTax = StringUtils.StringToDecimal(_r["CofinsOutTax"].ToString());
                    if (!_r.IsNull("IpiCode"))
                        _item.IpiCode = Convert.ToInt32(_r["IpiCode"].ToString());
                    if (!_r.IsNull("IpiTax"))
                        _item.IpiTax = StringUtils.StringToDecimal(_r["IpiTax"].ToString());
                    if (!_r.IsNull("TaxOverProfit"))
                        _item.TaxOverProfit = DbUtil.GetBoolean(_currentDb.DbType, _r["TaxOverProfit"]);
                    if (!_r.IsNull("Measure1"))
                        _item.Measure1 = StringUtils.StringToDecimal(_r["Measure1"].ToString());
                    if (!_r.IsNull("Measure2"))
                        _item.Measure2 = StringUtils.StringToDecimal(_r["Measure2"].ToString());
                    if (!_r.IsNull("Measure3"))
                        _item.Measure3 = StringUtils.StringToDecimal(_r["Measure3"].ToString());
                    if (!_r.IsNull("Cfop"))
                        _item.Cfop = Convert.ToInt32(_r["Cfop"].ToString());

                    // These ten pairs come from the ItemsExtraFields join built in the loop above.
                    // Each name and each value is copied on its own, so a row may fill a name
                    // without its value or a value without its name.
                    if (!_r.IsNull("PropertyName1"))
                        _item.ExtraInfo.PropertyName1 = _r["PropertyName1"].ToString();
                    if (!_r.IsNull("PropertyValue1"))
                        _item.ExtraInfo.PropertyValue1 = _r["PropertyValue1"].ToString();
                    if (!_r.IsNull("PropertyName2"))
                        _item.ExtraInfo.PropertyName2 = _r["PropertyName2"].ToString();
                    if (!_r.IsNull("PropertyValue2"))
                        _item.ExtraInfo.PropertyValue2 = _r["PropertyValue2"].ToString();
                    if (!_r.IsNull("PropertyName3"))
                        _item.ExtraInfo.PropertyName3 = _r["PropertyName3"].ToString();
                    if (!_r.IsNull("PropertyValue3"))
                        _item.ExtraInfo.PropertyValue3 = _r["PropertyValue3"].ToString();
                    if (!_r.IsNull("PropertyName4"))
                        _item.ExtraInfo.PropertyName4 = _r["PropertyName4"].ToString();
                    if (!_r.IsNull("PropertyValue4"))
                        _item.ExtraInfo.PropertyValue4 = _r["PropertyValue4"].ToString();
                    if (!_r.IsNull("PropertyName5"))
                        _item.ExtraInfo.PropertyName5 = _r["PropertyName5"].ToString();
                    if (!_r.IsNull("PropertyValue5"))
                        _item.ExtraInfo.PropertyValue5 = _r["PropertyValue5"].ToString();
                    if (!_r.IsNull("PropertyName6"))
                        _item.ExtraInfo.PropertyName6 = _r["PropertyName6"].ToString();
                    if (!_r.IsNull("PropertyValue6"))
                        _item.ExtraInfo.PropertyValue6 = _r["PropertyValue6"].ToString();
                    if (!_r.IsNull("PropertyName7"))
                        _item.ExtraInfo.PropertyName7 = _r["PropertyName7"].ToString();
                    if (!_r.IsNull("PropertyValue7"))
                        _item.ExtraInfo.PropertyValue7 = _r["PropertyValue7"].ToString();
                    if (!_r.IsNull("PropertyName8"))
                        _item.ExtraInfo.PropertyName8 = _r["PropertyName8"].ToString();
                    if (!_r.IsNull("PropertyValue8"))
                        _item.ExtraInfo.PropertyValue8 = _r["PropertyValue8"].ToString();
                    if (!_r.IsNull("PropertyName9"))
                        _item.ExtraInfo.PropertyName9 = _r["PropertyName9"].ToString();
                    if (!_r.IsNull("PropertyValue9"))
                        _item.ExtraInfo.PropertyValue9 = _r["PropertyValue9"].ToString();
                    if (!_r.IsNull("PropertyName10"))
                        _item.ExtraInfo.PropertyName10 = _r["PropertyName10"].ToString();
                    if (!_r.IsNull("PropertyValue10"))
                        _item.ExtraInfo.PropertyValue10 = _r["PropertyValue10"].ToString();

                    // Most visibility columns are read as integers, but VisibleOnFamiN goes
                    // through the GetBoolean overload that takes no DbType.
                    if (!_r.IsNull("VisibleOnFamiX"))
                        _item.VisibleOnFamiX = Convert.ToInt32(_r["VisibleOnFamiX"].ToString());
                    // DataRow resolves column names by first trying an exact match and then a
                    // case-insensitive one, so "VisibleOnAUTOPLU" finds the VisibleOnAutoPLU
                    // column.
                    if (!_r.IsNull("VisibleOnAutoPLU"))
                        _item.VisibleOnAutoPLU = Convert.ToInt32(_r["VisibleOnAUTOPLU"].ToString());
                    if (!_r.IsNull("VisibleOnDelivery"))
                        _item.VisibleOnDelivery = Convert.ToInt32(_r["VisibleOnDelivery"].ToString());
                    if (!_r.IsNull("VisibleOnFamiN"))
                        _item.VisibleOnFamiN = DbUtil.GetBoolean(_r["VisibleOnFamiN"]);
                    if (!_r.IsNull("VisibleOnMobile"))
                        _item.VisibleOnMobile = Convert.ToInt32(_r["VisibleOnMobile"].ToString());
                    if (!_r.IsNull("AlternativeTaxId"))
                        _item.AlternativeTaxId = Convert.ToInt32(_r["AlternativeTaxId"].ToString());
                    // ExtraTableType is kept as a string, not converted to a number.
                    if (!_r.IsNull("ExtraTableType"))
                        _item.ExtraTableType = _r["ExtraTableType"].ToString();

                    if (!_r.IsNull("PLU"))
                        _item.PLU = Convert.ToInt32(_r["PLU"].ToString());
                    if (!_r.IsNull("ProductionPrinter"))
                        _item.ProductionPrinter = Convert.ToInt32(_r["ProductionPrinter"].ToString());

                    // FixedCostPrice is a flag read through the DbType-aware GetBoolean.
                    if (!_r.IsNull("FixedCostPrice"))
                        _item.FixedCostPrice = DbUtil.GetBoolean(_currentDb.DbType, _r["FixedCostPrice"]);

                    // The price mode is stored only if the item has AttributeInfo. The integer is
                    // cast to ItemAttributePriceMode without checking that the value is declared.
                    if (!_r.IsNull("ItemAttributePriceMode") && _item.AttributeInfo != null)
                        _item.AttributeInfo.PriceMode = (ItemAttributePriceMode)Convert.ToInt32(_r["ItemAttributePriceMode"].ToString());

                    // Batch types are resolved through the GlobalVars.GlobalBatchTypes cache
                    // rather than a query, so the cache must be loaded before Get is called. An id
                    // missing from the cache leaves BatchType unassigned.
                    if(!_r.IsNull("BatchTypeId"))
                    {
                        int batchTypeId = Convert.ToInt32(_r["BatchTypeId"].ToString());
                        if (GlobalVars.GlobalBatchTypes.ContainsKey(batchTypeId))
                        {
                            _item.BatchType = GlobalVars.GlobalBatchTypes[batchTypeId];
                        }
                    }

                    // Serial number types follow the same rule: they are looked up in
                    // GlobalVars.GlobalSerialNumberTypes, and an id that is not cached is ignored.
                    if(!_r.IsNull("SerialNumberTypeId"))
                    {
                        int serialNumberTypeId = Convert.ToInt32(_r["SerialNumberTypeId"].ToString());
                        if (GlobalVars.GlobalSerialNumberTypes.ContainsKey(serialNumberTypeId))
                        {
                            _item.SerialNumberType = GlobalVars.GlobalSerialNumberTypes[serialNumberTypeId];
                        }
                    }

                    // Load Categories, if any
                    if (categories.ContainsKey(_item.KeyId))
                        _item.Categories = categories[_item.KeyId];

                    // The composite settings are plain integer-to-enum casts, so any stored number
                    // is kept even if the enum does not declare it.
                    if (!_r.IsNull("CompositeType"))
                    {
                        _item.CompositeType = (CompositeType)(Convert.ToInt32(_r["CompositeType"].ToString()));
                    }

                    if (!_r.IsNull("CompositePriceType"))
                    {
                        _item.CompositePriceType = (CompositePriceType)(Convert.ToInt32(_r["CompositePriceType"].ToString()));
                    }

                    if (!_r.IsNull("CompositeDetailsPriceType"))
                    {
                        _item.CompositeDetailsPriceType = (CompositeDetailsPriceType)(Convert.ToInt32(_r["CompositeDetailsPriceType"].ToString()));
                    }

                    if (!_r.IsNull("ClosedComposite"))
                    {
                        _item.ClosedComposite = DbUtil.GetBoolean(_currentDb.DbType, _r["ClosedComposite"]);
                    }

                    if (!_r.IsNull("ExcludeDetailOnDocs"))
                    {
                        _item.ExcludeDetailOnDocs = DbUtil.GetBoolean(_currentDb.DbType, _r["ExcludeDetailOnDocs"]);
                    }

                    if (!_r.IsNull("CompositeNeededComponents"))
                    {
                        // Unlike its neighbours, this converts the raw cell object directly
                        // instead of its string form.
                        _item.CompositeNeededComponents = Convert.ToInt32(_r["CompositeNeededComponents"]);
                    }

                    if (!_r.IsNull("BarcodeAttributeMaskId"))
                    {
                        _item.BarcodeAttributeMaskId = Convert.ToInt32(_r["BarcodeAttributeMaskId"].ToString());
                    }
                    // Load CompositeDetails, if any
                    if (_item.ItemType == (int)RalnoRa.Utils.ItemType.Composite)
                        _item.CompositeDetails = LoadItemCompositeDetails(_item.KeyId);
                    // ExpireTimeUnit is cast to PeriodicityUnity, and ExpireTime just below gives
                    // the count in that unit.
                    if (!_r.IsNull("ExpireTimeUnit"))
                    {
                        _item.ExpireTimeUnit = (PeriodicityUnity)Convert.ToInt32(_r["ExpireTimeUnit"].ToString());
                    }

                    if (!_r.IsNull("ExpireTime"))
                    {
                        _item.ExpireTime = Convert.ToInt32(_r["ExpireTime"].ToString());
                    }

                    // Max_Value is parsed by Convert.ToDecimal from its string form, which follows
                    // the current culture. The other decimal columns use
                    // StringUtils.StringToDecimal instead.
                    if (!_r.IsNull("Max_Value"))
                    {
                        _item.MaxValue = Convert.ToDecimal(_r["Max_Value"].ToString());
                    }

                    // TaxInclude is the last column taken from the row; everything after this
                    // loads related data by KeyId.
                    if (!_r.IsNull("TaxInclude"))
                        _item.TaxInclude = DbUtil.GetBoolean(_currentDb.DbType, _r["TaxInclude"]);

                    // Load ContractDetails, if any
                    if (_item.ItemType == (int)RalnoRa.Utils.ItemType.Contract)
                        _item.ItemContractDetails = LoadItemContractDetails(_item.KeyId);                    

                    // Fill receives the item by ref after all row columns are mapped. The
                    // attribute steps and the return then use whatever object Fill leaves in
                    // _item.
                    ExtendableObjectDataProvider<ItemBE>  extendableObjectDataProvider = new ExtendableObjectDataProvider<ItemBE>(_currentDb);
                    extendableObjectDataProvider.Fill(ref _item);
                    // Attribute mappings and prices are loaded only when AttributeInfo exists,
                    // since both are added into its collections.
                    if (_item.AttributeInfo != null)
                    {
                        ItemAttributeMappingProvider itemAttributeMappingProvider = new ItemAttributeMappingProvider(_currentDb);
                        // Each mapping row links this item to one attribute value and carries that
                        // value's order plus the item-specific StockControl and AskPrice for the
                        // attribute.
                        List<ItemAttributeMapping> attributeMappingList = itemAttributeMappingProvider.GetForItem(_item.KeyId);
                        if (attributeMappingList.Count > 0)
                        {
                            foreach (ItemAttributeMapping mapping in attributeMappingList)
                            {
                                // An attribute is added once and then gets more values on later
                                // mappings. For example, mappings (attr 3, value 1, order 0) and
                                // (attr 3, value 3, order 1) produce one cloned attribute 3
                                // holding values 1 and 3. The clone's Values list is cleared
                                // first, so only mapped values appear. StockControl and AskPrice
                                // come from the first mapping that creates it.
                                ItemAttribute attribute = _item.AttributeInfo.Attributes.FirstOrDefault(x => x.Id == mapping.AttributeId);
                                if (attribute == null && GlobalVars.GlobalDicItemAttribute.ContainsKey(mapping.AttributeId))
                                {
                                    attribute = GlobalVars.GlobalDicItemAttribute[mapping.AttributeId].Clone();
                                    attribute.Values.Clear();
                                    attribute.StockControl = mapping.StockControl;
                                    attribute.AskPrice = mapping.AskPrice;
                                    _item.AttributeInfo.Attributes.Add(attribute);
                                }
                                // The value is looked up by AttributeValueId in the global
                                // definition, cloned and given the mapping's ValueOrder. A value
                                // id that the definition does not list is skipped.
                                if (GlobalVars.GlobalDicItemAttribute.ContainsKey(mapping.AttributeId)) { 
                                    ItemAttributeValue value = GlobalVars.GlobalDicItemAttribute[mapping.AttributeId].Values.FirstOrDefault(x => x.Id == mapping.AttributeValueId);
                                    if (value != null)
                                    {
                                        ItemAttributeValue newValue = value.Clone();
                                        newValue.Order = mapping.ValueOrder;
                                        attribute.Values.Add(newValue);
                                    }
                               
                                }
                            }

                        }
                        // Per-item attribute prices are appended to AttributePriceInfo.Prices as
                        // returned; a null list adds nothing.
                        ItemAttributePricesProvider itemAttributePricesProvider = new ItemAttributePricesProvider(_currentDb);
                        List<ItemAttributePrices> attributePricesList = itemAttributePricesProvider.GetForItem(_item.KeyId);
                        if (attributePricesList != null) {
                            foreach (ItemAttributePrices price in attributePricesList) {
                                _item.AttributeInfo.AttributePriceInfo.Prices.Add(price);
                            }
                        }
                    }
                    // The returned item carries the row data plus categories, composite or
                    // contract details, extendable data and attribute data.
                    return _item;
                }
                // Reached only when GetDataRow found no matching row.
                return null;
            }
            catch (Exception ex)
            {
                // The exception is written to the log and then thrown again, so callers still see
                // the failure and never get a partly filled item.
                Log.Write(ex);
                throw ex;
            }
        }
    }
}
