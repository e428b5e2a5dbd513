/*
 * Adds one item row to the Items table with a parameterized MySQL insert, as one part of a partial
 * data-access class. ItemInsert pairs each column in a fixed SQL text with a named placeholder and
 * fills a parameter array from the item's properties. It then runs two side steps before the
 * insert: registering a scheduler resource when the item is flagged as one, and saving the item's
 * extendable data. The statement runs through ExecuteCommand, whose result goes back to the
 * caller, and any exception is logged and thrown on.
 */
using System;
using System.Data.OleDb;
using System.Data.Common;
using System.Drawing;
using MySql.Data.MySqlClient;

using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Data.Providers;

namespace RalnoRa.Data
{
	public partial class MySqlDA
	{
		#region Item

		/// <summary>
		/// Inserts one item and returns whatever ExecuteCommand reports for the statement. The work
		/// runs in a fixed order: the optional scheduler resource insert, then the extendable data
		/// save, then the row insert. The first two finish before the row exists, and nothing in
		/// this method reverses them if a later step throws. A null item fails at the first
		/// property read inside the try, so the NullReferenceException is logged and rethrown like
		/// any other error.
		/// </summary>
		public int ItemInsert(ItemBE item)
		{
            // The length must match the number of slots assigned below, which are 0 through 127,
            // all filled. Adding a column means raising this size and appending a slot; otherwise
            // the new assignment throws IndexOutOfRangeException, which the catch logs and
            // rethrows.
            MySqlParameter[] parameters = new MySqlParameter[128];

            // The column list and the values list are matched by position, so the Nth column
            // receives the Nth placeholder. A new column therefore has to go into both lists at
            // the same position. It also needs a parameter below whose name matches its
            // placeholder, because placeholders bind to parameters by name and not by array index.
            string sqlQuery = "Insert into Items(" +
                        "    KeyId, GroupId, Description, ShortName1, ShortName2, ShortName3, ShortName4, ShortName5, Barcode, RetailPrice1" +
                        "    , RetailPrice2, RetailPrice3, RetailPrice4, RetailPrice5, Tax1, Tax2, Tax3, Tax4, Tax5, ItemType, UnitOfSale" +
                        "    , CurrentStock, WarningStock, ReplacementItem, ProductionWarehouse, SaleComission, MaxDiscount, OrdersPrintingOrder" +
                        "    , DocumentsPrintingOrder, Printer1, Printer2, Printer3, Printer4, Printer5, Printer6, Printer7, Printer8" +
                        "    , Printer9, Printer10, Printer11, Printer12, Printer13, Printer14, Printer15, Printer16, Printer17, Printer18" +
                        "    , Printer19, Printer20, Remote1, Remote2, Remote3, Remote4, Remote5, StockControl, ReplacementReports, Calories, Proteins" +
                        "    , Fats, CarbonHydrates, Image, Video, ExtraDescription, RequiresQuantity, QuantityFromBalance, BarcodeType, ServiceTxAuto, GroupOnOrders " + 
                        "    , PurchasePrice, LocalPrinting, GroupOnKitchen, AskingPrice, NotMinConsumption, PreparationTime, SyncStamp, GroupOnAccount, KerbWeight, ShowComplements, Capacity, CapacityUnit " +
                        "    , FollowItem " + 
                        "    , NetPrice1, NetPrice2, NetPrice3, NetPrice4, NetPrice5, PurchaseNetPrice, PictureId, ThumbId, Discontinued, Commission, SchedulerResource " + 
                        "    , NcmCode, NcmRegion, MaxQuantityFractionated, StockType, MinimumStockWarning, NegativeStockPermission, WarningMessage, CreationDate " + 
                        "    , MarginRef1, MarginRef2, MarginRef3, MarginRef4, MarginRef5 " + 
                        "    , IcmsCode, IcmsTax, PisInCode, PisInTax, PisOutCode, PisOutTax, CofinsInCode " + 
                        "    , CofinsInTax, CofinsOutCode, CofinsOutTax, IpiCode, IpiTax, Measure1, Measure2, Measure3, Cfop, VisibleOnFamiX, VisibleOnAutoPLU, VisibleOnDelivery, VisibleOnFamiN, VisibleOnMobile, AlternativeTaxId " +
						")" +
						"values(" + 
                        "    @p_keyId, @p_groupId, @p_description, @p_shortName1, @p_shortName2, @p_shortName3, @p_shortName4, @p_shortName5" + 
                        "    , @p_barcode, @p_retailPrice1, @p_retailPrice2, @p_retailPrice3, @p_retailPrice4, @p_retailPrice5, @p_tax1" +
                        "    , @p_tax2, @p_tax3, @p_tax4, @p_tax5, @p_itemType, @p_unitOfSale, @p_currentStock, @p_warningStock, @p_replacementItem" +
                        "    , @p_productionWarehouse, @p_saleComission, @p_maxDiscount, @p_ordersPrintingOrder, @p_documentsPrintingOrder" +
                        "    , @p_printer1, @p_printer2, @p_printer3, @p_printer4, @p_printer5, @p_printer6, @p_printer7, @p_printer8" +
                        "    , @p_printer9, @p_printer10, @p_printer11, @p_printer12, @p_printer13, @p_printer14, @p_printer15, @p_printer16" +
                        "    , @p_printer17, @p_printer18, @p_printer19, @p_printer20, @p_remote1, @p_remote2, @p_remote3, @p_remote4" +
                        "    , @p_remote5, @p_stockControl, @p_replacementReports ,@p_calories, @p_proteins, @p_fats, @p_carbonHydrates" +
                        "    , @p_image, @p_video, @p_extraDescription, @p_requiresQuantity, @p_quantityFromBalance, @p_barcodeType, @p_serviceTxAuto, @p_groupOnOrders " +
						"    , @p_purchasePrice, @p_localPrinting, @p_groupOnKitchen, @p_askingPrice, @p_notMinConsumption, @p_preparationTime, @p_SyncStamp, @p_groupOnAccount, @p_kerbWeight " + 
                        "    , @p_showComplements, @p_capacity, @p_capacityUnit, @p_followItem" +
                        "    , @p_netPrice1, @p_netPrice2, @p_netPrice3, @p_netPrice4, @p_netPrice5, @p_purchaseNetPrice, @p_pictureId, @p_thumbid, @p_discontinued, @p_commission, @p_schedulerResource" + 
                        "    , @p_NcmCode, @p_NcmRegion, @p_MaxQuantityFractionated, @p_stockType, @p_minStockWarning, @p_negativeStockPerm, @p_WarningMessage, @p_creationDate" +
                        "    , @p_marginRef1, @p_marginRef2, @p_marginRef3, @p_marginRef4, @p_marginRef5 " +
                        "    , @p_IcmsCode, @p_IcmsTax, @p_PisInCode, @p_PisInTax, @p_PisOutCode, @p_PisOutTax, @p_CofinsInCode, @p_CofinsInTax, @p_CofinsOutCode, @p_CofinsOutTax, @p_IpiCode, @p_IpiTax " +
                        "    , @p_measure1, @p_measure2, @p_measure3, @p_Cfop, @p_visibleOnFamiX, @p_visibleOnAutoPLU, @p_visibleOnDelivery, @p_visibleOnFamiN, @p_visibleOnMobile, @p_alternativeTaxId " +
                        ");";

			// Every parameter read, both side steps and the insert itself sit inside this block,
			// so any failure along the way reaches the catch, is written to the log and is then
			// thrown on to the caller.
			try
			{
                parameters[0] = new MySqlParameter("@p_id", item.Id);
				parameters[1] = new MySqlParameter("@p_keyId", item.KeyId);
				parameters[2] = new MySqlParameter("@p_groupId", item.GroupId);
				// Description is also handed to the scheduler resource step below, so when the
				// item is a scheduler resource the same text lands in both places.
				parameters[3] = new MySqlParameter("@p_description", item.Description);
				parameters[4] = new MySqlParameter("@p_shortName1", item.ShortName1);
				parameters[5] = new MySqlParameter("@p_shortName2", item.ShortName2);
				parameters[6] = new MySqlParameter("@p_shortName3", item.ShortName3);
				parameters[7] = new MySqlParameter("@p_shortName4", item.ShortName4);
				parameters[8] = new MySqlParameter("@p_shortName5", item.ShortName5);
				parameters[9] = new MySqlParameter("@p_barcode", item.Barcode);
				parameters[10] = new MySqlParameter("@p_retailPrice1", item.RetailPrice1);
				parameters[11] = new MySqlParameter("@p_retailPrice2", item.RetailPrice2);
				parameters[12] = new MySqlParameter("@p_retailPrice3", item.RetailPrice3);
				parameters[13] = new MySqlParameter("@p_retailPrice4", item.RetailPrice4);
				parameters[14] = new MySqlParameter("@p_retailPrice5", item.RetailPrice5);
				parameters[15] = new MySqlParameter("@p_tax1", item.Tax1);
				parameters[16] = new MySqlParameter("@p_tax2", item.Tax2);
				parameters[17] = new MySqlParameter("@p_tax3", item.Tax3);
				parameters[18] = new MySqlParameter("@p_tax4", item.Tax4);
				parameters[19] = new MySqlParameter("@p_tax5", item.Tax5);
				parameters[20] = new MySqlParameter("@p_itemType", item.ItemType);
				parameters[21] = new MySqlParameter("@p_unitOfSale", item.UnitOfSale);
				parameters[22] = new MySqlParameter("@p_currentStock", item.CurrentStock);
				parameters[23] = new MySqlParameter("@p_warningStock", item.WarningStock);
				parameters[24] = new MySqlParameter("@p_replacementItem", item.ReplacementItem);
				parameters[25] = new MySqlParameter("@p_productionWarehouse", item.ProductionWarehouse);
				parameters[26] = new MySqlParameter("@p_saleComission", item.SaleComission);
				parameters[27] = new MySqlParameter("@p_maxDiscount", item.MaxDiscount);
				parameters[28] = new MySqlParameter("@p_ordersPrintingOrder", item.OrdersPrintingOrder);
				parameters[29] = new MySqlParameter("@p_documentsPrintingOrder", item.DocumentsPrintingOrder);
				// Twenty printer slots map one to one onto the columns Printer1 through Printer20.
				// Renaming or dropping one needs matching changes in the column list, the values
				// list and here.
				parameters[30] = new MySqlParameter("@p_printer1", item.Printer1);
				parameters[31] = new MySqlParameter("@p_printer2", item.Printer2);
				parameters[32] = new MySqlParameter("@p_printer3", item.Printer3);
				parameters[33] = new MySqlParameter("@p_printer4", item.Printer4);
				parameters[34] = new MySqlParameter("@p_printer5", item.Printer5);
				parameters[35] = new MySqlParameter("@p_printer6", item.Printer6);
				parameters[36] = new MySqlParameter("@p_printer7", item.Printer7);
				parameters[37] = new MySqlParameter("@p_printer8", item.Printer8);
				parameters[38] = new MySqlParameter("@p_printer9", item.Printer9);
				parameters[39] = new MySqlParameter("@p_printer10", item.Printer10);
				parameters[40] = new MySqlParameter("@p_printer11", item.Printer11);
				parameters[41] = new MySqlParameter("@p_printer12", item.Printer12);
				parameters[42] = new MySqlParameter("@p_printer13", item.Printer13);
				parameters[43] = new MySqlParameter("@p_printer14", item.Printer14);
				parameters[44] = new MySqlParameter("@p_printer15", item.Printer15);
				parameters[45] = new MySqlParameter("@p_printer16", item.Printer16);
				parameters[46] = new MySqlParameter("@p_printer17", item.Printer17);
				parameters[47] = new MySqlParameter("@p_printer18", item.Printer18);
				parameters[48] = new MySqlParameter("@p_printer19", item.Printer19);
				parameters[49] = new MySqlParameter("@p_printer20", item.Printer20);
				// Five remote slots follow the same one-to-one pattern as the printers, on columns
				// Remote1 through Remote5.
				parameters[50] = new MySqlParameter("@p_remote1", item.Remote1);
				parameters[51] = new MySqlParameter("@p_remote2", item.Remote2);
				parameters[52] = new MySqlParameter("@p_remote3", item.Remote3);
				parameters[53] = new MySqlParameter("@p_remote4", item.Remote4);
				parameters[54] = new MySqlParameter("@p_remote5", item.Remote5);
				parameters[55] = new MySqlParameter("@p_stockControl", item.StockControl);
				parameters[56] = new MySqlParameter("@p_calories", item.Calories);
				parameters[57] = new MySqlParameter("@p_proteins", item.Proteins);
				parameters[58] = new MySqlParameter("@p_fats", item.Fats);
				parameters[59] = new MySqlParameter("@p_carbonHydrates", item.CarbonHydrates);
                parameters[60] = new MySqlParameter("@p_image", item.Image);
                parameters[61] = new MySqlParameter("@p_video", item.Video);
				parameters[62] = new MySqlParameter("@p_extraDescription", item.ExtraDescription);
				// Array order does not need to follow column order. This parameter sits at slot 63
				// but comes before calories in the SQL, and name binding still puts it in the
				// ReplacementReports column. The value comes from ReplacementReportsIncluded, not
				// from a property named after the column.
				parameters[63] = new MySqlParameter("@p_replacementReports", item.ReplacementReportsIncluded);
				parameters[64] = new MySqlParameter("@p_requiresQuantity", item.RequiresQuantity);
				parameters[65] = new MySqlParameter("@p_quantityFromBalance", item.QuantityFromBalance);
				parameters[66] = new MySqlParameter("@p_barcodeType", item.BarcodeType);
				parameters[67] = new MySqlParameter("@p_serviceTxAuto", item.ServiceTxAuto);
				parameters[68] = new MySqlParameter("@p_groupOnOrders", item.GroupOnOrders);
				parameters[69] = new MySqlParameter("@p_purchasePrice", item.PurchasePrice);
				parameters[70] = new MySqlParameter("@p_localPrinting", item.LocalPrinting);
				parameters[71] = new MySqlParameter("@p_groupOnKitchen", item.GroupOnKitchen);
				parameters[72] = new MySqlParameter("@p_askingPrice", item.AskingPrice);
				parameters[73] = new MySqlParameter("@p_notMinConsumption", item.NotMinConsumption);
				parameters[74] = new MySqlParameter("@p_preparationTime", item.PreparationTime);
                // SyncStamp is not taken from the item. Each insert stamps the machine's local
                // time (DateTime.Now, not UTC) at the moment this line runs, so the stored value
                // marks when the row was written.
                parameters[75] = new MySqlParameter("@p_syncStamp", DateTime.Now);
				parameters[76] = new MySqlParameter("@p_groupOnAccount", item.GroupOnAccount);
				parameters[77] = new MySqlParameter("@p_kerbWeight", item.KerbWeight);
				parameters[78] = new MySqlParameter("@p_showComplements", item.ShowComplements);
				parameters[79] = new MySqlParameter("@p_capacity", item.Capacity);
				parameters[80] = new MySqlParameter("@p_capacityUnit", item.CapacityUnit);
				parameters[81] = new MySqlParameter("@p_followItem", item.FollowItem);
                parameters[82] = new MySqlParameter("@p_netPrice1", item.NetPrice1);
                parameters[83] = new MySqlParameter("@p_netPrice2", item.NetPrice2);
                parameters[84] = new MySqlParameter("@p_netPrice3", item.NetPrice3);
                parameters[85] = new MySqlParameter("@p_netPrice4", item.NetPrice4);
                parameters[86] = new MySqlParameter("@p_netPrice5", item.NetPrice5);
                parameters[87] = new MySqlParameter("@p_purchaseNetPrice", item.PurchaseNetPrice);
                // ThumbId is stored in the row and is also passed to the scheduler resource step,
                // together with Description and SchedulerResource.
                parameters[88] = new MySqlParameter("@p_pictureId", item.PictureId);
                parameters[89] = new MySqlParameter("@p_thumbId", item.ThumbId);
                parameters[90] = new MySqlParameter("@p_discontinued", item.Discontinued);
                parameters[91] = new MySqlParameter("@p_commission", item.Commission);
                // The same SchedulerResource value goes into the row's column and, when
                // IsSchedulerResource is true, to the scheduler provider below, so both hold the
                // same identifier.
                parameters[92] = new MySqlParameter("@p_schedulerResource", item.SchedulerResource);
                parameters[93] = new MySqlParameter("@p_NcmCode", item.NcmCode);
                parameters[94] = new MySqlParameter("@p_NcmRegion", item.NcmRegion);
                parameters[95] = new MySqlParameter("@p_MaxQuantityFractionated", item.MaxQuantityFractionated);
                
                // The five stock-related slots continue the numbering straight after 95 with no
                // gap. The blank line only groups them.
                parameters[96] = new MySqlParameter("@p_stockType", item.StockType);
                parameters[97] = new MySqlParameter("@p_minStockWarning", item.MinimumStockWarning);
                parameters[98] = new MySqlParameter("@p_negativeStockPerm", item.NegativeStockPermission);
                parameters[99] = new MySqlParameter("@p_warningMessage", item.WarningMessage);
                // CreationDate comes from the item as given, unlike the sync stamp, so the caller
                // decides what creation time is stored.
                parameters[100] = new MySqlParameter("@p_creationDate", item.CreationDate);

                // The five margin references are bound one per column, parallel to the five retail
                // and net price levels above.
                parameters[101] = new MySqlParameter("@p_marginRef1", item.MarginRef1);
                parameters[102] = new MySqlParameter("@p_marginRef2", item.MarginRef2);
                parameters[103] = new MySqlParameter("@p_marginRef3", item.MarginRef3);
                parameters[104] = new MySqlParameter("@p_marginRef4", item.MarginRef4);
                parameters[105] = new MySqlParameter("@p_marginRef5", item.MarginRef5);

                // Tax fields come in code and rate pairs, with separate In and Out pairs for PIS
                // and COFINS. Each name must match its placeholder in the values list for the
                // binding to land in the right column.
                parameters[106] = new MySqlParameter("@p_IcmsCode", item.IcmsCode);
                parameters[107] = new MySqlParameter("@p_IcmsTax", item.IcmsTax);
                parameters[108] = new MySqlParameter("@p_PisInCode", item.PisInCode);
                parameters[109] = new MySqlParameter("@p_PisInTax", item.PisInTax);
                parameters[110] = new MySqlParameter("@p_PisOutCode", item.PisOutCode);
                parameters[111] = new MySqlParameter("@p_PisOutTax", item.PisOutTax);
                parameters[112] = new MySqlParameter("@p_CofinsInCode", item.CofinsInCode);
                parameters[113] = new MySqlParameter("@p_CofinsInTax", item.CofinsInTax);
                parameters[114] = new MySqlParameter("@p_CofinsOutCode", item.CofinsOutCode);
                parameters[115] = new MySqlParameter("@p_CofinsOutTax", item.CofinsOutTax);
                parameters[116] = new MySqlParameter("@p_IpiCode", item.IpiCode);
                parameters[117] = new MySqlParameter("@p_IpiTax", item.IpiTax);
                parameters[118] = new MySqlParameter("@p_measure1", item.Measure1);
                parameters[119] = new MySqlParameter("@p_measure2", item.Measure2);
                parameters[120] = new MySqlParameter("@p_measure3", item.Measure3);
                parameters[121] = new MySqlParameter("@p_Cfop", item.Cfop);
                // The visibility flags are written as the item holds them, and this method derives
                // none of them from other fields.
                parameters[122] = new MySqlParameter("@p_visibleOnFamiX", item.VisibleOnFamiX);
                parameters[123] = new MySqlParameter("@p_visibleOnAutoPLU", item.VisibleOnAutoPLU);
                parameters[124] = new MySqlParameter("@p_visibleOnDelivery", item.VisibleOnDelivery);
                parameters[125] = new MySqlParameter("@p_visibleOnFamiN", item.VisibleOnFamiN);
                parameters[126] = new MySqlParameter("@p_visibleOnMobile", item.VisibleOnMobile);
                parameters[127] = new MySqlParameter("@p_alternativeTaxId", item.AlternativeTaxId);

                // Runs only when IsSchedulerResource is true. It receives SchedulerResource,
                // Description, ThumbId and the ItemBE type. It runs before the item row is
                // inserted, so if it throws, neither the extendable save nor the insert is
                // attempted.
                if (item.IsSchedulerResource) new SchedulerResourceProvider().InsertSchedulerResource(item.SchedulerResource, item.Description, item.ThumbId, typeof(ItemBE));

                // Saves the item's extendable data through the generic provider, with false as the
                // second argument. It runs after the scheduler step and before the row insert, so
                // an exception here stops the insert from being tried, while a scheduler resource
                // already added stays in place.
                new ExtendableObjectDataProvider<ItemBE>().Save(item, false);

                // The int returned is passed back unchanged from ExecuteCommand, which receives
                // the full SQL text and all 128 parameters.
                return ExecuteCommand(sqlQuery, parameters);
			}
            catch (Exception e) { Log.Write(e); throw e; }
		}
        #endregion
    }
}
