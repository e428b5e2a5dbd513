/*
 * Saves one item and its dependent records inside a single database transaction, choosing an
 * INSERT or an UPDATE of the Items row by the caller's isNew flag. Each branch fills a 156-slot
 * parameter array from the ItemBE and runs its statement. On SQLite it first writes the scheduler
 * resource and extendable-object data. Both branches then store categories, plus attribute,
 * composite and contract details gated by license modules. Both finish by saving the extra fields
 * through ItemsExtraFieldsProvider, committing, and only then stamping the item's SyncStamp. Any
 * exception rolls the whole unit back, is logged and is rethrown.
 */
using System;
using System.Data.Common;

using RalnoRa;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Data.Providers;

namespace RalnoRa.Data
{
	public partial class ItemProvider : IEntityProvider<ItemBE>
	{
        #region IEntityProvider<ItemBE> Members
        /// <summary>
        /// Writes the item and returns true on success; there is no false path, because every
        /// failure leaves by the rethrow in the catch block. isNew selects the INSERT branch or the
        /// UPDATE-by-KeyId branch and is also passed on to the extra-fields save.
        /// deleteAppointments is read in only one place: the UPDATE branch on SQLite, which hands
        /// it to UpdateSchedulerResource. The INSERT branch ignores it.
        /// </summary>
        public bool Save (ItemBE item, bool isNew, bool deleteAppointments)
		{
            // Built before the try block on the same _currentDb the rest of the method uses. A
            // failure in this constructor therefore happens before StartTransaction and never
            // reaches the rollback in the catch.
            ItemsExtraFieldsProvider provider = new ItemsExtraFieldsProvider(this._currentDb);

			try
			{
			    // Captured once so the SyncStamp column written by either branch and the
			    // item.SyncStamp set after commit hold the same value. If each read DateTime.Now
			    // separately, the in-memory stamp would drift from the stored one.
			    DateTime dtNow = DateTime.Now;
				// Everything from here to CommitTransaction is one unit. That includes the Items
				// row, the scheduler resource, categories, attribute, composite and contract
				// details, and the extra fields. A throw at any of these steps is caught below and
				// rolls back all of them.
				this._currentDb.StartTransaction();
								
				// true takes the INSERT path with a fresh creation date. false takes the UPDATE
				// path, which matches the existing row by KeyId and writes back the item's own
				// creation date.
				if(isNew)
				{
					// Sized to exactly the 156 assignments p[0] through p[155] below. Adding a
					// column means adding a placeholder, a column name, an assignment and growing
					// this length, and the same again in the UPDATE branch.
					DbParameter[] p = new DbParameter[156];
					// The column list and the values list run in the same order, one placeholder
					// per column. KeyId is inserted from the item as supplied by the caller; this
					// statement does not generate it.
					string query = @"Insert into Items(
                    KeyId, GroupId, Description, ShortName1, ShortName2, ShortName3, ShortName4, ShortName5, Barcode, RetailPrice1
                    , RetailPrice2, RetailPrice3, RetailPrice4, RetailPrice5, Tax1, Tax2, Tax3, Tax4, Tax5, ItemType, UnitOfSale
                    , CurrentStock, WarningStock, ReplacementItem, ProductionWarehouse, SaleComission, MaxDiscount, OrdersPrintingOrder
                    , DocumentsPrintingOrder, Printer1, Printer2, Printer3, Printer4, Printer5, Printer6, Printer7, Printer8
                    , Printer9, Printer10, Printer11, Printer12, Printer13, Printer14, Printer15, Printer16, Printer17, Printer18
                    , Printer19, Printer20, Remote1, Remote2, Remote3, Remote4, Remote5, StockControl, ReplacementReports, Calories, Proteins
                    , Fats, CarbonHydrates, Image, Video, ExtraDescription, RequiresQuantity, QuantityFromBalance, BarcodeType, ServiceTxAuto, GroupOnOrders 
                    , PurchasePrice, LocalPrinting, GroupOnKitchen, AskingPrice, NotMinConsumption, PreparationTime, SyncStamp, GroupOnAccount, KerbWeight, ShowComplements, Capacity, CapacityUnit, FollowItem  
                    , NetPrice1, NetPrice2, NetPrice3, NetPrice4, NetPrice5, PurchaseNetPrice, PictureId, ThumbId, Discontinued, Commission, SchedulerResource 
                    , NcmCode, NcmRegion, MaxQuantityFractionated, StockType, MinimumStockWarning, NegativeStockPermission, WarningMessage, CreationDate 
                    , MarginRef1, MarginRef2, MarginRef3, MarginRef4, MarginRef5, FixedWeight, FirstIntervalTime, SecondIntervalTime, FirstIntervalPriceLine, SecondIntervalPriceLine, QuantityCalcMode 
                    , IcmsCode, IcmsTax, PisInCode, PisInTax, PisOutCode, PisOutTax, CofinsInCode, CofinsInTax, CofinsOutCode, CofinsOutTax, IpiCode, IpiTax
                    , TaxOverProfit, Measure1, Measure2, Measure3 
                    , EcoTaxValue, Formula, Cfop, VisibleOnFamiX, VisibleOnAutoPLU, VisibleOnDelivery, VisibleOnFamiN, AlternativeTaxId, ExtraTableType, PLU, ProductionPrinter, FixedCostPrice, ItemAttributePriceMode, BatchTypeId, SerialNumberTypeId 
                    , CompositeType, CompositePriceType, CompositeDetailsPriceType, VisibleOnMobile, ClosedComposite, ExcludeDetailOnDocs, CompositeNeededComponents, BarcodeAttributeMaskId, CestCode, ExpireTimeUnit, ExpireTime
                    , Max_Value, TaxInclude) 
                    values(
                    @p_keyId, @p_groupId, @p_description, @p_shortName1, @p_shortName2, @p_shortName3, @p_shortName4, @p_shortName5
                    , @p_barcode, @p_retailPrice1, @p_retailPrice2, @p_retailPrice3, @p_retailPrice4, @p_retailPrice5, @p_tax1
                    , @p_tax2, @p_tax3, @p_tax4, @p_tax5, @p_itemType, @p_unitOfSale, @p_currentStock, @p_warningStock, @p_replacementItem 
                    , @p_productionWarehouse, @p_saleComission, @p_maxDiscount, @p_ordersPrintingOrder, @p_documentsPrintingOrder 
                    , @p_printer1, @p_printer2, @p_printer3, @p_printer4, @p_printer5, @p_printer6, @p_printer7, @p_printer8 
                    , @p_printer9, @p_printer10, @p_printer11, @p_printer12, @p_printer13, @p_printer14, @p_printer15, @p_printer16 
                    , @p_printer17, @p_printer18, @p_printer19, @p_printer20, @p_remote1, @p_remote2, @p_remote3, @p_remote4 
                    , @p_remote5, @p_stockControl, @p_replacementReports ,@p_calories, @p_proteins, @p_fats, @p_carbonHydrates 
                    , @p_image, @p_video, @p_extraDescription, @p_requiresQuantity, @p_quantityFromBalance, @p_barcodeType, @p_serviceTxAuto, @p_groupOnOrders  
                    , @p_purchasePrice, @p_localPrinting, @p_groupOnKitchen, @p_askingPrice, @p_notMinConsumption, @p_preparationTime, @p_SyncStamp, @p_groupOnAccount, @p_kerbWeight  
                    , @p_showComplements, @p_capacity, @p_capacityUnit, @p_followItem, @p_netPrice1, @p_netPrice2, @p_netPrice3, @p_netPrice4, @p_netPrice5, @p_purchaseNetPrice, @p_pictureId, @p_thumbid, @p_discontinued, @p_commission, @p_schedulerResource 
                    , @p_NcmCode, @p_NcmRegion, @p_MaxQuantityFractionated, @p_stockType, @p_minStockWarning, @p_negativeStockPerm, @p_WarningMessage, @p_creationDate 
                    , @p_marginRef1, @p_marginRef2, @p_marginRef3, @p_marginRef4, @p_marginRef5, @p_fixedWeight, @p_firstIntervalTime, @p_secondIntervalTime, @p_firstIntervalPriceLine, @p_secondIntervalPriceLine, @p_quantityCalcMode  
                    , @p_IcmsCode, @p_IcmsTax, @p_PisInCode, @p_PisInTax, @p_PisOutCode, @p_PisOutTax, @p_CofinsInCode, @p_CofinsInTax, @p_CofinsOutCode, @p_CofinsOutTax, @p_IpiCode, @p_IpiTax
                    , @p_taxOverProfit, @p_measure1, @p_measure2, @p_measure3 
                    , @p_ecoTaxValue, @p_formula, @p_Cfop, @p_visibleOnFamiX, @p_visibleOnAutoPLU, @p_visibleOnDelivery, @p_visibleOnFamiN, @p_alternativeTaxId, @p_extraTableType, @p_plu, @p_productionPrinter, @p_fixedCostPrice, @p_ItemAttributePriceMode, @p_batchTypeId, @p_serialNumberTypeId 
                    , @p_compositeType, @p_compositePriceType, @p_compositeDetailsPriceType, @p_visibleOnMobile, @p_closedComposite, @p_excludeDetailOnDocs, @p_CompositeNeededComponents, @p_barcodeAttributeMaskId, @p_cestCode, ";
					// The verbatim string above ends with a trailing comma after @p_cestCode.
					// These two appends supply the last four placeholders and the closing
					// parenthesis, so any edit to the string has to keep that comma and the append
					// together.
					query += " @p_ExpireTimeUnit, @p_ExpireTime, @p_Max_Value, @p_TaxInclude ";
					query += ");";

					p[0] = this._currentDb.CreateParameter("@p_id", item.Id);
					// KeyId is the value every later step keys on: the categories, composite
					// details and contract details saves, and the ItemKeyId copied into ExtraInfo
					// near the end.
					p[1] = this._currentDb.CreateParameter("@p_keyId", item.KeyId);
                    p[2] = this._currentDb.CreateParameter("@p_groupId", item.GroupId);
                    p[3] = this._currentDb.CreateParameter("@p_description", item.Description);
                    p[4] = this._currentDb.CreateParameter("@p_shortName1", item.ShortName1);
                    p[5] = this._currentDb.CreateParameter("@p_shortName2", item.ShortName2);
                    p[6] = this._currentDb.CreateParameter("@p_shortName3", item.ShortName3);
                    p[7] = this._currentDb.CreateParameter("@p_shortName4", item.ShortName4);
                    p[8] = this._currentDb.CreateParameter("@p_shortName5", item.ShortName5);
                    p[9] = this._currentDb.CreateParameter("@p_barcode", item.Barcode);
                    p[10] = this._currentDb.CreateParameter("@p_retailPrice1", item.RetailPrice1);
                    p[11] = this._currentDb.CreateParameter("@p_retailPrice2", item.RetailPrice2);
                    p[12] = this._currentDb.CreateParameter("@p_retailPrice3", item.RetailPrice3);
                    p[13] = this._currentDb.CreateParameter("@p_retailPrice4", item.RetailPrice4);
                    p[14] = this._currentDb.CreateParameter("@p_retailPrice5", item.RetailPrice5);
                    p[15] = this._currentDb.CreateParameter("@p_tax1", item.Tax1);
                    p[16] = this._currentDb.CreateParameter("@p_tax2", item.Tax2);
                    p[17] = this._currentDb.CreateParameter("@p_tax3", item.Tax3);
                    p[18] = this._currentDb.CreateParameter("@p_tax4", item.Tax4);
                    p[19] = this._currentDb.CreateParameter("@p_tax5", item.Tax5);
                    p[20] = this._currentDb.CreateParameter("@p_itemType", item.ItemType);
                    p[21] = this._currentDb.CreateParameter("@p_unitOfSale", item.UnitOfSale);
                    p[22] = this._currentDb.CreateParameter("@p_currentStock", item.CurrentStock);
                    p[23] = this._currentDb.CreateParameter("@p_warningStock", item.WarningStock);
                    p[24] = this._currentDb.CreateParameter("@p_replacementItem", item.ReplacementItem);
                    p[25] = this._currentDb.CreateParameter("@p_productionWarehouse", item.ProductionWarehouse);
                    p[26] = this._currentDb.CreateParameter("@p_saleComission", item.SaleComission);
                    p[27] = this._currentDb.CreateParameter("@p_maxDiscount", item.MaxDiscount);
                    p[28] = this._currentDb.CreateParameter("@p_ordersPrintingOrder", item.OrdersPrintingOrder);
                    p[29] = this._currentDb.CreateParameter("@p_documentsPrintingOrder", item.DocumentsPrintingOrder);
                    // Printer1 through Printer20 map one to one onto the columns of the same
                    // names. Remote1 through Remote5 follow the same pattern.
                    p[30] = this._currentDb.CreateParameter("@p_printer1", item.Printer1);
                    p[31] = this._currentDb.CreateParameter("@p_printer2", item.Printer2);
                    p[32] = this._currentDb.CreateParameter("@p_printer3", item.Printer3);
                    p[33] = this._currentDb.CreateParameter("@p_printer4", item.Printer4);
                    p[34] = this._currentDb.CreateParameter("@p_printer5", item.Printer5);
                    p[35] = this._currentDb.CreateParameter("@p_printer6", item.Printer6);
                    p[36] = this._currentDb.CreateParameter("@p_printer7", item.Printer7);
                    p[37] = this._currentDb.CreateParameter("@p_printer8", item.Printer8);
                    p[38] = this._currentDb.CreateParameter("@p_printer9", item.Printer9);
                    p[39] = this._currentDb.CreateParameter("@p_printer10", item.Printer10);
                    p[40] = this._currentDb.CreateParameter("@p_printer11", item.Printer11);
                    p[41] = this._currentDb.CreateParameter("@p_printer12", item.Printer12);
                    p[42] = this._currentDb.CreateParameter("@p_printer13", item.Printer13);
                    p[43] = this._currentDb.CreateParameter("@p_printer14", item.Printer14);
                    p[44] = this._currentDb.CreateParameter("@p_printer15", item.Printer15);
                    p[45] = this._currentDb.CreateParameter("@p_printer16", item.Printer16);
                    p[46] = this._currentDb.CreateParameter("@p_printer17", item.Printer17);
                    p[47] = this._currentDb.CreateParameter("@p_printer18", item.Printer18);
                    p[48] = this._currentDb.CreateParameter("@p_printer19", item.Printer19);
                    p[49] = this._currentDb.CreateParameter("@p_printer20", item.Printer20);
                    p[50] = this._currentDb.CreateParameter("@p_remote1", item.Remote1);
                    p[51] = this._currentDb.CreateParameter("@p_remote2", item.Remote2);
                    p[52] = this._currentDb.CreateParameter("@p_remote3", item.Remote3);
                    p[53] = this._currentDb.CreateParameter("@p_remote4", item.Remote4);
                    p[54] = this._currentDb.CreateParameter("@p_remote5", item.Remote5);
                    p[55] = this._currentDb.CreateParameter("@p_stockControl", item.StockControl);
                    p[56] = this._currentDb.CreateParameter("@p_calories", item.Calories);
                    p[57] = this._currentDb.CreateParameter("@p_proteins", item.Proteins);
                    p[58] = this._currentDb.CreateParameter("@p_fats", item.Fats);
                    p[59] = this._currentDb.CreateParameter("@p_carbonHydrates", item.CarbonHydrates);
                    p[60] = this._currentDb.CreateParameter("@p_image", item.Image);
                    p[61] = this._currentDb.CreateParameter("@p_video", item.Video);
                    p[62] = this._currentDb.CreateParameter("@p_extraDescription", item.ExtraDescription);
                    // The ReplacementReports column is filled from the ReplacementReportsIncluded
                    // property; the property name differs from the column name.
                    p[63] = this._currentDb.CreateParameter("@p_replacementReports", item.ReplacementReportsIncluded);
                    p[64] = this._currentDb.CreateParameter("@p_requiresQuantity", item.RequiresQuantity);
                    p[65] = this._currentDb.CreateParameter("@p_quantityFromBalance", item.QuantityFromBalance);
                    p[66] = this._currentDb.CreateParameter("@p_barcodeType", item.BarcodeType);
                    p[67] = this._currentDb.CreateParameter("@p_serviceTxAuto", item.ServiceTxAuto);
					p[68] = this._currentDb.CreateParameter("@p_groupOnOrders", item.GroupOnOrders);
					p[69] = this._currentDb.CreateParameter("@p_purchasePrice", item.PurchasePrice);
					p[70] = this._currentDb.CreateParameter("@p_localPrinting", item.LocalPrinting);
					p[71] = this._currentDb.CreateParameter("@p_groupOnKitchen", item.GroupOnKitchen);
					p[72] = this._currentDb.CreateParameter("@p_askingPrice", item.AskingPrice);
					p[73] = this._currentDb.CreateParameter("@p_notMinConsumption", item.NotMinConsumption);
					p[74] = this._currentDb.CreateParameter("@p_preparationTime", item.PreparationTime);
					// The stored SyncStamp always comes from dtNow, not from the item. Whatever
					// SyncStamp the caller set on the item is ignored here and overwritten after
					// commit.
					p[75] = this._currentDb.CreateParameter("@p_syncStamp", dtNow);
					p[76] = this._currentDb.CreateParameter("@p_groupOnAccount", item.GroupOnAccount);
					p[77] = this._currentDb.CreateParameter("@p_kerbWeight", item.KerbWeight);
					p[78] = this._currentDb.CreateParameter("@p_showComplements", item.ShowComplements);
					p[79] = this._currentDb.CreateParameter("@p_capacity", item.Capacity);
					p[80] = this._currentDb.CreateParameter("@p_capacityUnit", item.CapacityUnit);
					p[81] = this._currentDb.CreateParameter("@p_followItem", item.FollowItem);
					p[82] = this._currentDb.CreateParameter("@p_netPrice1", item.NetPrice1);
					p[83] = this._currentDb.CreateParameter("@p_netPrice2", item.NetPrice2);
					p[84] = this._currentDb.CreateParameter("@p_netPrice3", item.NetPrice3);
					p[85] = this._currentDb.CreateParameter("@p_netPrice4", item.NetPrice4);
					p[86] = this._currentDb.CreateParameter("@p_netPrice5", item.NetPrice5);
					p[87] = this._currentDb.CreateParameter("@p_purchaseNetPrice", item.PurchaseNetPrice);
					p[88] = this._currentDb.CreateParameter("@p_pictureId", item.PictureId);
					p[89] = this._currentDb.CreateParameter("@p_thumbId", item.ThumbId);
					p[90] = this._currentDb.CreateParameter("@p_discontinued", item.Discontinued);
					p[91] = this._currentDb.CreateParameter("@p_commission", item.Commission);
					p[92] = this._currentDb.CreateParameter("@p_schedulerResource", item.SchedulerResource);
					p[93] = this._currentDb.CreateParameter("@p_NcmCode", item.NcmCode);
					p[94] = this._currentDb.CreateParameter("@p_NcmRegion", item.NcmRegion);
					p[95] = this._currentDb.CreateParameter("@p_MaxQuantityFractionated", item.MaxQuantityFractionated);
					p[96] = this._currentDb.CreateParameter("@p_stockType", item.StockType);
					p[97] = this._currentDb.CreateParameter("@p_minStockWarning", item.MinimumStockWarning);
					p[98] = this._currentDb.CreateParameter("@p_negativeStockPerm", item.NegativeStockPermission);
					p[99] = this._currentDb.CreateParameter("@p_warningMessage", item.WarningMessage);
					// The creation date on insert is a second DateTime.Now call, separate from
					// dtNow. CreationDate and SyncStamp of a new row can therefore differ by the
					// time spent between the two calls. Any CreationDate already on the item is
					// not used.
					p[100] = this._currentDb.CreateParameter("@p_creationDate", System.DateTime.Now);
					p[101] = this._currentDb.CreateParameter("@p_marginRef1", item.MarginRef1);
					p[102] = this._currentDb.CreateParameter("@p_marginRef2", item.MarginRef2);
					p[103] = this._currentDb.CreateParameter("@p_marginRef3", item.MarginRef3);
					p[104] = this._currentDb.CreateParameter("@p_marginRef4", item.MarginRef4);
					p[105] = this._currentDb.CreateParameter("@p_marginRef5", item.MarginRef5);
					p[106] = this._currentDb.CreateParameter("@p_fixedWeight", item.FixedWeight);
					p[107] = this._currentDb.CreateParameter("@p_firstIntervalTime", item.FirstIntervalTime);
					p[108] = this._currentDb.CreateParameter("@p_secondIntervalTime", item.SecondIntervalTime);
					p[109] = this._currentDb.CreateParameter("@p_firstIntervalPriceLine", item.FirstIntervalPriceLine);
					p[110] = this._currentDb.CreateParameter("@p_secondIntervalPriceLine", item.SecondIntervalPriceLine);
					p[111] = this._currentDb.CreateParameter("@p_quantityCalcMode", item.QuantityCalcMode);
					p[112] = this._currentDb.CreateParameter("@p_IcmsCode", item.IcmsCode);
					p[113] = this._currentDb.CreateParameter("@p_IcmsTax", item.IcmsTax);
					p[114] = this._currentDb.CreateParameter("@p_PisInCode", item.PisInCode);
					p[115] = this._currentDb.CreateParameter("@p_PisInTax", item.PisInTax);
					p[116] = this._currentDb.CreateParameter("@p_PisOutCode", item.PisOutCode);
					p[117] = this._currentDb.CreateParameter("@p_PisOutTax", item.PisOutTax);
					p[118] = this._currentDb.CreateParameter("@p_CofinsInCode", item.CofinsInCode);
					p[119] = this._currentDb.CreateParameter("@p_CofinsInTax", item.CofinsInTax);
					p[120] = this._currentDb.CreateParameter("@p_CofinsOutCode", item.CofinsOutCode);
					p[121] = this._currentDb.CreateParameter("@p_CofinsOutTax", item.CofinsOutTax);
					p[122] = this._currentDb.CreateParameter("@p_IpiCode", item.IpiCode);
					p[123] = this._currentDb.CreateParameter("@p_IpiTax", item.IpiTax);
					p[124] = this._currentDb.CreateParameter("@p_taxOverProfit", item.TaxOverProfit);
					p[125] = this._currentDb.CreateParameter("@p_measure1", item.Measure1);
					p[126] = this._currentDb.CreateParameter("@p_measure2", item.Measure2);
					p[127] = this._currentDb.CreateParameter("@p_measure3", item.Measure3);
					p[128] = this._currentDb.CreateParameter("@p_ecoTaxValue", item.EcoTaxValue);
					p[129] = this._currentDb.CreateParameter("@p_formula", item.Formula);
					p[130] = this._currentDb.CreateParameter("@p_Cfop", item.Cfop);
					p[131] = this._currentDb.CreateParameter("@p_VisibleOnFamiX", item.VisibleOnFamiX);
					p[132] = this._currentDb.CreateParameter("@p_VisibleOnAutoPLU", item.VisibleOnAutoPLU);
					p[133] = this._currentDb.CreateParameter("@p_VisibleOnDelivery", item.VisibleOnDelivery);
					p[134] = this._currentDb.CreateParameter("@p_VisibleOnFamiN", item.VisibleOnFamiN);
					p[135] = this._currentDb.CreateParameter("@p_alternativeTaxId", item.AlternativeTaxId);
					p[136] = this._currentDb.CreateParameter("@p_extraTableType", item.ExtraTableType);
					p[137] = this._currentDb.CreateParameter("@p_plu", item.PLU);
					p[138] = this._currentDb.CreateParameter("@p_productionPrinter", item.ProductionPrinter);
					p[139] = this._currentDb.CreateParameter("@p_fixedCostPrice", item.FixedCostPrice);
					// A missing AttributeInfo is written as ItemAttributePriceMode.Undefined, so
					// the column always receives a value instead of a null dereference aborting
					// the save.
					if (item.AttributeInfo != null)
					{
						p[140] = this._currentDb.CreateParameter("@p_ItemAttributePriceMode", item.AttributeInfo.PriceMode);
					}
					else
					{
						p[140] = this._currentDb.CreateParameter("@p_ItemAttributePriceMode", ItemAttributePriceMode.Undefined);
                    }
                    // A null BatchType is stored as 0 rather than its Id. Reading code has to
                    // treat 0 in BatchTypeId as "no batch type object".
                    if (item.BatchType != null)
                    {
                        p[141] = this._currentDb.CreateParameter("@p_batchTypeId", item.BatchType.Id);
                    }
                    else
                    {
                        p[141] = this._currentDb.CreateParameter("@p_batchTypeId", 0);
                    }
                    // Same fallback for the serial number type: null becomes 0 in
                    // SerialNumberTypeId.
                    if (item.SerialNumberType != null)
                    {
                        p[142] = this._currentDb.CreateParameter("@p_serialNumberTypeId", item.SerialNumberType.Id);
                    }
                    else
                    {
                        p[142] = this._currentDb.CreateParameter("@p_serialNumberTypeId", 0);
                    }
                    p[143] = this._currentDb.CreateParameter("@p_compositeType", item.CompositeType);
                    p[144] = this._currentDb.CreateParameter("@p_compositePriceType", item.CompositePriceType);
                    p[145] = this._currentDb.CreateParameter("@p_compositeDetailsPriceType", item.CompositeDetailsPriceType);
                    p[146] = this._currentDb.CreateParameter("@p_visibleOnMobile", item.VisibleOnMobile);
					p[147] = this._currentDb.CreateParameter("@p_closedComposite", item.ClosedComposite);
					p[148] = this._currentDb.CreateParameter("@p_excludeDetailOnDocs", item.ExcludeDetailOnDocs);		
					p[149] = this._currentDb.CreateParameter("@p_CompositeNeededComponents", item.CompositeNeededComponents);		
					p[150] = this._currentDb.CreateParameter("@p_barcodeAttributeMaskId", item.BarcodeAttributeMaskId);
					p[151] = this._currentDb.CreateParameter("@p_cestCode", item.CestCode);
					p[152] = this._currentDb.CreateParameter("@p_ExpireTimeUnit", item.ExpireTimeUnit);
					p[153] = this._currentDb.CreateParameter("@p_ExpireTime", item.ExpireTime);
					// The MaxValue property is stored in the Max_Value column, matching the
					// @p_Max_Value placeholder appended to the query above.
					p[154] = this._currentDb.CreateParameter("@p_Max_Value", item.MaxValue);
					p[155] = this._currentDb.CreateParameter("@p_TaxInclude", item.TaxInclude);
					// Only on SQLite do the scheduler resource and extendable-object writes happen
					// here, before the Items INSERT runs. Other database types skip both and go
					// straight to the INSERT.
					if (this._currentDb.DbType == (int)DatabaseType.SQLite)
					{
						// A scheduler resource row is created only when the item is flagged as
						// one. It receives the item's SchedulerResource, Description and ThumbId,
						// tagged with typeof(ItemBE).
						if(item.IsSchedulerResource)
						{
							SchedulerResourceProvider schedulerResourceDAO = new SchedulerResourceProvider(this._currentDb);
							schedulerResourceDAO.InsertSchedulerResource(item.SchedulerResource, item.Description, item.ThumbId, typeof(ItemBE));
						}

						// Passes false as the second argument regardless of isNew; the same call
						// appears unchanged in the UPDATE branch.
						new ExtendableObjectDataProvider<ItemBE>(this._currentDb).Save(item, false);
					}

					// Runs the INSERT with the full parameter array. A failure here, such as a
					// duplicate key, throws into the catch and undoes the SQLite writes made just
					// above.
					this._currentDb.ExecuteCommand(query, p);

					// Categories are saved after the Items row exists and are keyed by KeyId, not
					// by Id.
					this.SaveItemCategories(item.KeyId, item.Categories);

					// Attribute info is written only when the Fridge license module is active.
					// Without it, item.AttributeInfo is still read for the price mode column above
					// but is not saved further.
					if(SolroMex.IsModuleActive(LicenseModules.Fridge))//Fridge Logistics module
					{
						this.SaveAttributeInfo(item);
					}

					// The conditions short-circuit left to right, so CompositeDetails is
					// null-checked before Count is read. For example, a composite item with three
					// details saves them only if ItemComposition is licensed. A null or empty list
					// skips the call entirely.
					if(item.ItemType == (int)ItemTypes.CompositeItem && item.CompositeDetails != null && item.CompositeDetails.Count > 0 && SolroMex.IsModuleActive(LicenseModules.ItemComposition))//Composition Module
					{
						this.SaveItemCompositeDetails(item.KeyId, item.CompositeDetails);
					}

					// Same four-part gate for contract items: correct ItemType, a non-null and
					// non-empty ItemContractDetails, and the Contract module active. Otherwise
					// SaveItemContractDetails is not called.
					if(item.ItemType == (int)ItemTypes.ItemContract && item.ItemContractDetails != null && item.ItemContractDetails.Count > 0 && SolroMex.IsModuleActive(LicenseModules.Contract))//Contracts module
					{
						this.SaveItemContractDetails(item.KeyId, item.ItemContractDetails);
					}
				}
				else
				{
					// Also 156 slots, but the order differs from the INSERT array from index 135
					// on, because visibleOnMobile moves to 135. For example,
					// ItemAttributePriceMode is p[140] on insert and p[141] here. Edits must
					// follow each branch's own numbering.
					DbParameter[] p = new DbParameter[156];
					// The SET list covers every column of the INSERT except KeyId, which is the
					// match key, and CurrentStock, so an update leaves the stored stock as it is.
					// CreationDate is in the list and is rewritten from the item. If no row has
					// this KeyId, nothing changes and the method still returns true, because the
					// command's result is not checked.
					string query = @"Update Items 
                    Set 
                        GroupId = @p_groupId, Description = @p_description, ShortName1 = @p_shortName1, ShortName2 = @p_shortName2
                        , ShortName3 = @p_shortName3, ShortName4 = @p_shortName4, ShortName5 = @p_shortName5, Barcode = @p_barcode 
                        , RetailPrice1 = @p_retailPrice1, RetailPrice2 = @p_retailPrice2, RetailPrice3 = @p_retailPrice3, RetailPrice4 = @p_retailPrice4 
                        , RetailPrice5 = @p_retailPrice5, Tax1 = @p_tax1, Tax2 = @p_tax2, Tax3 = @p_tax3, Tax4 = @p_tax4, Tax5 = @p_tax5 
                        , ItemType = @p_itemType, UnitOfSale = @p_unitOfSale, StockControl = @p_StockControl, WarningStock = @p_warningStock 
                        , ReplacementItem = @p_replacementItem, ProductionWarehouse = @p_productionWarehouse, SaleComission = @p_saleComission 
                        , MaxDiscount = @p_maxDiscount, OrdersPrintingOrder = @p_ordersPrintingOrder, DocumentsPrintingOrder = @p_documentsPrintingOrder 
                        , Printer1 = @p_printer1, Printer2 = @p_printer2, Printer3 = @p_printer3, Printer4 = @p_printer4, Printer5 = @p_printer5 
                        , Printer6 = @p_printer6, Printer7 = @p_printer7, Printer8 = @p_printer8, Printer9 = @p_printer9, Printer10 = @p_printer10 
                        , Printer11 = @p_printer11, Printer12 = @p_printer12, Printer13 = @p_printer13, Printer14 = @p_printer14 
                        , Printer15 = @p_printer15, Printer16 = @p_printer16, Printer17 = @p_printer17, Printer18 = @p_printer18 
                        , Printer19 = @p_printer19, Printer20 = @p_printer20, Remote1 = @p_remote1, Remote2 = @p_remote2, Remote3 = @p_remote3 
                        , Remote4 = @p_remote4, Remote5 = @p_remote5, ReplacementReports = @p_replacementReports ,Calories = @p_calories, Proteins = @p_proteins 
                        , Fats = @p_fats, CarbonHydrates = @p_carbonHydrates, Image = @p_image, Video = @p_video, ExtraDescription = @p_extraDescription 
                        , RequiresQuantity = @p_requiresQuantity, QuantityFromBalance = @p_quantityFromBalance, BarcodeType = @p_barcodeType, ServiceTxAuto = @p_serviceTxAuto 
                        , GroupOnOrders = @p_groupOnOrders, PurchasePrice = @p_purchasePrice, LocalPrinting = @p_localPrinting, GroupOnKitchen = @p_groupOnKitchen
						, AskingPrice = @p_askingPrice, NotMinConsumption = @p_notMinConsumption , PreparationTime = @p_preparationTime, SyncStamp = @p_syncStamp
							, GroupOnAccount = @p_groupOnAccount, KerbWeight = @p_kerbWeight, ShowComplements = @p_showComplements, Capacity = @p_capacity
							, CapacityUnit = @p_capacityUnit, FollowItem = @p_followItem 
                        , NetPrice1 = @p_netPrice1, NetPrice2 = @p_netPrice2, NetPrice3 = @p_netPrice3, NetPrice4 = @p_netPrice4, NetPrice5 = @p_netPrice5, PurchaseNetPrice = @p_purchaseNetPrice, PictureId = @p_pictureId
						, ThumbId = @p_thumbId, Discontinued = @p_discontinued, Commission = @p_commission, SchedulerResource = @p_schedulerResource 
                        , NcmCode = @p_ncmCode, NcmRegion = @p_ncmRegion, MaxQuantityFractionated = @p_maxQuantityFractionated, StockType = @p_stockType 
                        , MinimumStockWarning = @p_minStockWarning, NegativeStockPermission = @p_negativeStockPerm, WarningMessage = @p_warningMessage, CreationDate = @p_creationDate 
                        , MarginRef1 = @p_marginRef1, MarginRef2 = @p_marginRef2, MarginRef3 = @p_marginRef3, MarginRef4 = @p_marginRef4, MarginRef5 = @p_marginRef5 
                        , FixedWeight = @p_fixedWeight,	FirstIntervalTime = @p_firstIntervalTime, SecondIntervalTime = @p_secondIntervalTime, FirstIntervalPriceLine = @p_firstIntervalPriceLine, SecondIntervalPriceLine = @p_secondIntervalPriceLine, QuantityCalcMode = @p_quantityCalcMode 
                        , IcmsCode = @p_IcmsCode, IcmsTax = @p_IcmsTax, PisInCode = @p_PisInCode, PisInTax = @p_PisInTax, PisOutCode = @p_PisOutCode, PisOutTax = @p_PisOutTax, CofinsInCode = @p_CofinsInCode, CofinsInTax = @p_CofinsInTax, CofinsOutCode = @p_CofinsOutCode, CofinsOutTax = @p_CofinsOutTax, IpiCode = @p_IpiCode, IpiTax = @p_IpiTax
                        , TaxOverProfit = @p_taxOverProfit, Measure1 = @p_measure1, Measure2 = @p_measure2, Measure3 = @p_measure3 
                        , EcoTaxValue = @p_ecoTaxValue, Formula = @p_formula, Cfop = @p_Cfop 
                        , VisibleOnFamiX = @p_visibleOnFamiX, VisibleOnAutoPLU = @p_visibleOnAutoPLU, VisibleOnDelivery = @p_visibleOnDelivery, VisibleOnFamiN = @p_visibleOnFamiN , VisibleOnMobile = @p_visibleOnMobile
                        , AlternativeTaxId = @p_alternativeTaxId, ExtraTableType = @p_extraTableType, PLU =  @p_plu, ProductionPrinter = @p_productionPrinter, FixedCostPrice = @p_fixedCostprice, ItemAttributePriceMode = @p_ItemAttributePriceMode, BatchTypeId = @p_batchTypeId, SerialNumberTypeId = @p_serialNumberTypeId 
                        , CompositeType = @p_compositeType, CompositePriceType = @p_compositePriceType, CompositeDetailsPriceType = @p_compositeDetailsPriceType 
                        , ClosedComposite = @p_closedComposite, ExcludeDetailOnDocs = @p_excludeDetailOnDocs, CompositeNeededComponents = @p_CompositeNeededComponents, BarcodeAttributeMaskId = @p_barcodeAttributeMaskId, CestCode = @p_cestCode, ExpireTimeUnit = @p_ExpireTimeUnit, ExpireTime = @p_ExpireTime
						, Max_Value = @p_Max_Value, TaxInclude = @p_TaxInclude
					Where 
						KeyId = @p_keyId;";

					p[0] = this._currentDb.CreateParameter("@p_id", item.Id);
					// This is the value the WHERE clause matches on, so it must be the KeyId of an
					// existing row for the update to change anything.
					p[1] = this._currentDb.CreateParameter("@p_keyId", item.KeyId);
                    p[2] = this._currentDb.CreateParameter("@p_groupId", item.GroupId);
                    p[3] = this._currentDb.CreateParameter("@p_description", item.Description);
                    p[4] = this._currentDb.CreateParameter("@p_shortName1", item.ShortName1);
                    p[5] = this._currentDb.CreateParameter("@p_shortName2", item.ShortName2);
                    p[6] = this._currentDb.CreateParameter("@p_shortName3", item.ShortName3);
                    p[7] = this._currentDb.CreateParameter("@p_shortName4", item.ShortName4);
                    p[8] = this._currentDb.CreateParameter("@p_shortName5", item.ShortName5);
                    p[9] = this._currentDb.CreateParameter("@p_barcode", item.Barcode);
                    p[10] = this._currentDb.CreateParameter("@p_retailPrice1", item.RetailPrice1);
                    p[11] = this._currentDb.CreateParameter("@p_retailPrice2", item.RetailPrice2);
                    p[12] = this._currentDb.CreateParameter("@p_retailPrice3", item.RetailPrice3);
                    p[13] = this._currentDb.CreateParameter("@p_retailPrice4", item.RetailPrice4);
                    p[14] = this._currentDb.CreateParameter("@p_retailPrice5", item.RetailPrice5);
                    p[15] = this._currentDb.CreateParameter("@p_tax1", item.Tax1);
                    p[16] = this._currentDb.CreateParameter("@p_tax2", item.Tax2);
                    p[17] = this._currentDb.CreateParameter("@p_tax3", item.Tax3);
                    p[18] = this._currentDb.CreateParameter("@p_tax4", item.Tax4);
                    p[19] = this._currentDb.CreateParameter("@p_tax5", item.Tax5);
                    p[20] = this._currentDb.CreateParameter("@p_itemType", item.ItemType);
                    p[21] = this._currentDb.CreateParameter("@p_unitOfSale", item.UnitOfSale);
                    p[22] = this._currentDb.CreateParameter("@p_currentStock", item.CurrentStock);
                    p[23] = this._currentDb.CreateParameter("@p_warningStock", item.WarningStock);
                    p[24] = this._currentDb.CreateParameter("@p_replacementItem", item.ReplacementItem);
                    p[25] = this._currentDb.CreateParameter("@p_productionWarehouse", item.ProductionWarehouse);
                    p[26] = this._currentDb.CreateParameter("@p_saleComission", item.SaleComission);
                    p[27] = this._currentDb.CreateParameter("@p_maxDiscount", item.MaxDiscount);
                    p[28] = this._currentDb.CreateParameter("@p_ordersPrintingOrder", item.OrdersPrintingOrder);
                    p[29] = this._currentDb.CreateParameter("@p_documentsPrintingOrder", item.DocumentsPrintingOrder);
                    p[30] = this._currentDb.CreateParameter("@p_printer1", item.Printer1);
                    p[31] = this._currentDb.CreateParameter("@p_printer2", item.Printer2);
                    p[32] = this._currentDb.CreateParameter("@p_printer3", item.Printer3);
                    p[33] = this._currentDb.CreateParameter("@p_printer4", item.Printer4);
                    p[34] = this._currentDb.CreateParameter("@p_printer5", item.Printer5);
                    p[35] = this._currentDb.CreateParameter("@p_printer6", item.Printer6);
                    p[36] = this._currentDb.CreateParameter("@p_printer7", item.Printer7);
                    p[37] = this._currentDb.CreateParameter("@p_printer8", item.Printer8);
                    p[38] = this._currentDb.CreateParameter("@p_printer9", item.Printer9);
                    p[39] = this._currentDb.CreateParameter("@p_printer10", item.Printer10);
                    p[40] = this._currentDb.CreateParameter("@p_printer11", item.Printer11);
                    p[41] = this._currentDb.CreateParameter("@p_printer12", item.Printer12);
                    p[42] = this._currentDb.CreateParameter("@p_printer13", item.Printer13);
                    p[43] = this._currentDb.CreateParameter("@p_printer14", item.Printer14);
                    p[44] = this._currentDb.CreateParameter("@p_printer15", item.Printer15);
                    p[45] = this._currentDb.CreateParameter("@p_printer16", item.Printer16);
                    p[46] = this._currentDb.CreateParameter("@p_printer17", item.Printer17);
                    p[47] = this._currentDb.CreateParameter("@p_printer18", item.Printer18);
                    p[48] = this._currentDb.CreateParameter("@p_printer19", item.Printer19);
                    p[49] = this._currentDb.CreateParameter("@p_printer20", item.Printer20);
                    p[50] = this._currentDb.CreateParameter("@p_remote1", item.Remote1);
                    p[51] = this._currentDb.CreateParameter("@p_remote2", item.Remote2);
                    p[52] = this._currentDb.CreateParameter("@p_remote3", item.Remote3);
                    p[53] = this._currentDb.CreateParameter("@p_remote4", item.Remote4);
                    p[54] = this._currentDb.CreateParameter("@p_remote5", item.Remote5);
                    p[55] = this._currentDb.CreateParameter("@p_stockControl", item.StockControl);
                    p[56] = this._currentDb.CreateParameter("@p_calories", item.Calories);
                    p[57] = this._currentDb.CreateParameter("@p_proteins", item.Proteins);
                    p[58] = this._currentDb.CreateParameter("@p_fats", item.Fats);
                    p[59] = this._currentDb.CreateParameter("@p_carbonHydrates", item.CarbonHydrates);
                    p[60] = this._currentDb.CreateParameter("@p_image", item.Image);
                    p[61] = this._currentDb.CreateParameter("@p_video", item.Video);
                    p[62] = this._currentDb.CreateParameter("@p_extraDescription", item.ExtraDescription);
                    p[63] = this._currentDb.CreateParameter("@p_replacementReports", item.ReplacementReportsIncluded);
                    p[64] = this._currentDb.CreateParameter("@p_requiresQuantity", item.RequiresQuantity);
                    p[65] = this._currentDb.CreateParameter("@p_quantityFromBalance", item.QuantityFromBalance);
                    p[66] = this._currentDb.CreateParameter("@p_barcodeType", item.BarcodeType);
                    p[67] = this._currentDb.CreateParameter("@p_serviceTxAuto", item.ServiceTxAuto);
					p[68] = this._currentDb.CreateParameter("@p_groupOnOrders", item.GroupOnOrders);
					p[69] = this._currentDb.CreateParameter("@p_purchasePrice", item.PurchasePrice);
					p[70] = this._currentDb.CreateParameter("@p_localPrinting", item.LocalPrinting);
					p[71] = this._currentDb.CreateParameter("@p_groupOnKitchen", item.GroupOnKitchen);
					p[72] = this._currentDb.CreateParameter("@p_askingPrice", item.AskingPrice);
					p[73] = this._currentDb.CreateParameter("@p_notMinConsumption", item.NotMinConsumption);
					p[74] = this._currentDb.CreateParameter("@p_preparationTime", item.PreparationTime);
					// As in the INSERT branch, SyncStamp is forced to dtNow on every update, not
					// taken from the item.
					p[75] = this._currentDb.CreateParameter("@p_syncStamp", dtNow);
					p[76] = this._currentDb.CreateParameter("@p_groupOnAccount", item.GroupOnAccount);
					p[77] = this._currentDb.CreateParameter("@p_kerbWeight", item.KerbWeight);
					p[78] = this._currentDb.CreateParameter("@p_showComplements", item.ShowComplements);
					p[79] = this._currentDb.CreateParameter("@p_capacity", item.Capacity);
					p[80] = this._currentDb.CreateParameter("@p_capacityUnit", item.CapacityUnit);
					p[81] = this._currentDb.CreateParameter("@p_followItem", item.FollowItem);
					p[82] = this._currentDb.CreateParameter("@p_netPrice1", item.NetPrice1);
					p[83] = this._currentDb.CreateParameter("@p_netPrice2", item.NetPrice2);
					p[84] = this._currentDb.CreateParameter("@p_netPrice3", item.NetPrice3);
					p[85] = this._currentDb.CreateParameter("@p_netPrice4", item.NetPrice4);
					p[86] = this._currentDb.CreateParameter("@p_netPrice5", item.NetPrice5);
					p[87] = this._currentDb.CreateParameter("@p_purchaseNetPrice", item.PurchaseNetPrice);
					p[88] = this._currentDb.CreateParameter("@p_pictureId", item.PictureId);
					p[89] = this._currentDb.CreateParameter("@p_thumbId", item.ThumbId);
					p[90] = this._currentDb.CreateParameter("@p_discontinued", item.Discontinued);
					p[91] = this._currentDb.CreateParameter("@p_commission", item.Commission);
					p[92] = this._currentDb.CreateParameter("@p_schedulerResource", item.SchedulerResource);
					p[93] = this._currentDb.CreateParameter("@p_NcmCode", item.NcmCode);
					p[94] = this._currentDb.CreateParameter("@p_NcmRegion", item.NcmRegion);
					p[95] = this._currentDb.CreateParameter("@p_MaxQuantityFractionated", item.MaxQuantityFractionated);
					p[96] = this._currentDb.CreateParameter("@p_stockType", item.StockType);
					p[97] = this._currentDb.CreateParameter("@p_minStockWarning", item.MinimumStockWarning);
					p[98] = this._currentDb.CreateParameter("@p_negativeStockPerm", item.NegativeStockPermission);
					p[99] = this._currentDb.CreateParameter("@p_warningMessage", item.WarningMessage);
					// Unlike the INSERT branch, the update writes back whatever CreationDate the
					// item holds. An item built without its loaded creation date would store that
					// default value over the original.
					p[100] = this._currentDb.CreateParameter("@p_creationDate", item.CreationDate);
					p[101] = this._currentDb.CreateParameter("@p_marginRef1", item.MarginRef1);
					p[102] = this._currentDb.CreateParameter("@p_marginRef2", item.MarginRef2);
					p[103] = this._currentDb.CreateParameter("@p_marginRef3", item.MarginRef3);
					p[104] = this._currentDb.CreateParameter("@p_marginRef4", item.MarginRef4);
					p[105] = this._currentDb.CreateParameter("@p_marginRef5", item.MarginRef5);
					p[106] = this._currentDb.CreateParameter("@p_fixedWeight", item.FixedWeight);
					p[107] = this._currentDb.CreateParameter("@p_firstIntervalTime", item.FirstIntervalTime);
					p[108] = this._currentDb.CreateParameter("@p_secondIntervalTime", item.SecondIntervalTime);
					p[109] = this._currentDb.CreateParameter("@p_firstIntervalPriceLine", item.FirstIntervalPriceLine);
					p[110] = this._currentDb.CreateParameter("@p_secondIntervalPriceLine", item.SecondIntervalPriceLine);
					p[111] = this._currentDb.CreateParameter("@p_quantityCalcMode", item.QuantityCalcMode);
					p[112] = this._currentDb.CreateParameter("@p_IcmsCode", item.IcmsCode);
					p[113] = this._currentDb.CreateParameter("@p_IcmsTax", item.IcmsTax);
					p[114] = this._currentDb.CreateParameter("@p_PisInCode", item.PisInCode);
					p[115] = this._currentDb.CreateParameter("@p_PisInTax", item.PisInTax);
					p[116] = this._currentDb.CreateParameter("@p_PisOutCode", item.PisOutCode);
					p[117] = this._currentDb.CreateParameter("@p_PisOutTax", item.PisOutTax);
					p[118] = this._currentDb.CreateParameter("@p_CofinsInCode", item.CofinsInCode);
					p[119] = this._currentDb.CreateParameter("@p_CofinsInTax", item.CofinsInTax);
					p[120] = this._currentDb.CreateParameter("@p_CofinsOutCode", item.CofinsOutCode);
					p[121] = this._currentDb.CreateParameter("@p_CofinsOutTax", item.CofinsOutTax);
					p[122] = this._currentDb.CreateParameter("@p_IpiCode", item.IpiCode);
					p[123] = this._currentDb.CreateParameter("@p_IpiTax", item.IpiTax);
					p[124] = this._currentDb.CreateParameter("@p_taxOverProfit", item.TaxOverProfit);
					p[125] = this._currentDb.CreateParameter("@p_measure1", item.Measure1);
					p[126] = this._currentDb.CreateParameter("@p_measure2", item.Measure2);
					p[127] = this._currentDb.CreateParameter("@p_measure3", item.Measure3);
					p[128] = this._currentDb.CreateParameter("@p_ecoTaxValue", item.EcoTaxValue);
					p[129] = this._currentDb.CreateParameter("@p_formula", item.Formula);
					p[130] = this._currentDb.CreateParameter("@p_Cfop", item.Cfop);
					p[131] = this._currentDb.CreateParameter("@p_VisibleOnFamiX", item.VisibleOnFamiX);
					p[132] = this._currentDb.CreateParameter("@p_VisibleOnAutoPLU", item.VisibleOnAutoPLU);
					p[133] = this._currentDb.CreateParameter("@p_VisibleOnDelivery", item.VisibleOnDelivery);
					p[134] = this._currentDb.CreateParameter("@p_VisibleOnFamiN", item.VisibleOnFamiN);
					// VisibleOnMobile sits at index 135 here, next to the other visibility flags,
					// whereas the INSERT array places it at 146.
					p[135] = this._currentDb.CreateParameter("@p_visibleOnMobile", item.VisibleOnMobile);
					p[136] = this._currentDb.CreateParameter("@p_alternativeTaxId", item.AlternativeTaxId);
					p[137] = this._currentDb.CreateParameter("@p_extraTableType", item.ExtraTableType);
					p[138] = this._currentDb.CreateParameter("@p_plu", item.PLU);
					p[139] = this._currentDb.CreateParameter("@p_productionPrinter", item.ProductionPrinter);
					p[140] = this._currentDb.CreateParameter("@p_fixedCostPrice", item.FixedCostPrice);
					// Same fallback as on insert: no AttributeInfo means
					// ItemAttributePriceMode.Undefined is written.
					if (item.AttributeInfo != null)
					{
						p[141] = this._currentDb.CreateParameter("@p_ItemAttributePriceMode", item.AttributeInfo.PriceMode);
					}
					else
					{
						p[141] = this._currentDb.CreateParameter("@p_ItemAttributePriceMode", ItemAttributePriceMode.Undefined);
                    }
                    // A null BatchType or SerialNumberType again becomes 0 in its Id column.
                    if (item.BatchType != null)
                    {
                        p[142] = this._currentDb.CreateParameter("@p_batchTypeId", item.BatchType.Id);
                    }
                    else
                    {
                        p[142] = this._currentDb.CreateParameter("@p_batchTypeId", 0);
                    }
                    if (item.SerialNumberType != null)
                    {
                        p[143] = this._currentDb.CreateParameter("@p_serialNumberTypeId", item.SerialNumberType.Id);
                    }
                    else
                    {
                        p[143] = this._currentDb.CreateParameter("@p_serialNumberTypeId", 0);
                    }
                    p[144] = this._currentDb.CreateParameter("@p_compositeType", item.CompositeType);
                    p[145] = this._currentDb.CreateParameter("@p_compositePriceType", item.CompositePriceType);
                    p[146] = this._currentDb.CreateParameter("@p_compositeDetailsPriceType", item.CompositeDetailsPriceType);
                    p[147] = this._currentDb.CreateParameter("@p_closedComposite", item.ClosedComposite);
					p[148] = this._currentDb.CreateParameter("@p_excludeDetailOnDocs", item.ExcludeDetailOnDocs);	
					p[149] = this._currentDb.CreateParameter("@p_CompositeNeededComponents", item.CompositeNeededComponents);	
					p[150] = this._currentDb.CreateParameter("@p_barcodeAttributeMaskId", item.BarcodeAttributeMaskId);	
					p[151] = this._currentDb.CreateParameter("@p_cestCode", item.CestCode);
					p[152] = this._currentDb.CreateParameter("@p_ExpireTimeUnit", item.ExpireTimeUnit);
					p[153] = this._currentDb.CreateParameter("@p_ExpireTime", item.ExpireTime);
					p[154] = this._currentDb.CreateParameter("@p_Max_Value", item.MaxValue);
					p[155] = this._currentDb.CreateParameter("@p_TaxInclude", item.TaxInclude);

					// Only on SQLite, and before the Items UPDATE runs. Unlike the INSERT branch,
					// this call is not gated by IsSchedulerResource; the flag is passed in so
					// UpdateSchedulerResource decides what to do with it. deleteAppointments goes
					// along with it.
					if(this._currentDb.DbType == (int)DatabaseType.SQLite)
					{
						new SchedulerResourceProvider(this._currentDb).UpdateSchedulerResource(item.IsSchedulerResource, item.SchedulerResource, item.Description, item.ThumbId, typeof(ItemBE), deleteAppointments);

						// Same extendable-object save as the INSERT branch, with false as the
						// second argument.
						new ExtendableObjectDataProvider<ItemBE>(this._currentDb).Save(item, false);
					}

					// Runs the UPDATE. Any error is caught below, and the scheduler and
					// extendable-object writes just made are rolled back with it.
					this._currentDb.ExecuteCommand(query, p);

					// Categories are rewritten through the same call as on insert, keyed by KeyId.
					this.SaveItemCategories(item.KeyId, item.Categories);

					// Attribute info is saved only under the Fridge module, as in the INSERT
					// branch.
					if (SolroMex.IsModuleActive(LicenseModules.Fridge))//Fridge Logistics module
					{
						this.SaveAttributeInfo(item);
					}

					// Only a composite item with at least one detail under an active
					// ItemComposition license reaches SaveItemCompositeDetails. An item whose
					// details list is now null or empty skips the call.
					if(item.ItemType == (int)ItemTypes.CompositeItem && item.CompositeDetails != null && item.CompositeDetails.Count > 0 && SolroMex.IsModuleActive(LicenseModules.ItemComposition))//Composition module
					{
						this.SaveItemCompositeDetails(item.KeyId, item.CompositeDetails);
					}

					// Contract details follow the same gate as on insert: ItemContract type, a
					// non-empty list and the Contract module.
					if(item.ItemType == (int)ItemTypes.ItemContract && item.ItemContractDetails != null && item.ItemContractDetails.Count > 0 && SolroMex.IsModuleActive(LicenseModules.Contract))//Contracts module
					{
						this.SaveItemContractDetails(item.KeyId, item.ItemContractDetails);
					}
				}

				// Runs for both branches after the Items row is written. It ties the extra-fields
				// record to the item through its KeyId. A null ExtraInfo throws here, and the
				// whole transaction is rolled back.
				item.ExtraInfo.ItemKeyId = item.KeyId;
				// The same isNew flag tells the extra-fields provider whether to create or update
				// its record. This provider was built on the same _currentDb as the rest of the
				// method.
				provider.Save(item.ExtraInfo, isNew); ;

				// Committed only after every write above has succeeded, so partial saves of an
				// item and its dependents are not left behind.
				this._currentDb.CommitTransaction();
				// The in-memory stamp is updated only after a successful commit. If any step
				// fails, the item keeps its previous SyncStamp, matching the rolled-back row.
				item.SyncStamp = dtNow;
			}
			catch(Exception ex)
			{
				// Any exception from the Items statement or from any dependent save lands here.
				// The transaction is rolled back first, then the error is logged and thrown on, so
				// callers never see a true result for a failed save.
				this._currentDb.RollbackTransaction();
				Log.Write(ex);
				throw ex;
			}
			// Reached only when the commit succeeded; every failure has already left the method
			// through the rethrow.
			return true;
		}
        #endregion
	}
}
