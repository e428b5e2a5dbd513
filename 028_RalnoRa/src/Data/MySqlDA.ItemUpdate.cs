/*
 * Writes changes to items in a MySQL Items table and removes them from it, as part of the MySqlDA
 * data access class. ItemUpdate copies nearly every ItemBE property into named parameters of one
 * UPDATE statement matched on KeyId. ItemDelete removes the item row and its ItemsBarCodes rows in
 * one parameterised batch. Each method first calls SchedulerResourceProvider and then
 * ExtendableObjectDataProvider<ItemBE>, and only after both return runs its own SQL through
 * ExecuteCommand, so an exception in an earlier step stops the later ones. Any exception from
 * these steps is written to Log and thrown again to the caller.
 */
using MySql.Data.MySqlClient;
using System;
using System.Linq;
using System.Security.Cryptography;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using Npgsql;
using System.Data.Common;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    #region MySqlDataAccessLayer Class  

    public partial class MySqlDA
    {
        /// <summary>
        /// Overwrites the existing row whose KeyId equals item.KeyId with the item's current
        /// values; since the statement only updates, a missing row is not created. The int returned
        /// is whatever ExecuteCommand yields for the statement, passed back unchanged.
        /// </summary>
        public int ItemUpdate(ItemBE item)
        {
            #region Variáveis

            // Holds one slot per parameter created below, and indices 0 through 127 are all
            // filled. Adding a column means raising this size and filling the new slot, otherwise
            // writing past the end throws IndexOutOfRangeException.
            MySqlParameter[] parameters = new MySqlParameter[128];

            // Each fragment starts with a comma or a space, so assignments stay separated when the
            // strings are joined; a new fragment needs the same leading separator or two
            // assignments run together into invalid SQL. No value is spliced into the text: each
            // column takes an @p_ placeholder bound from the array below. Only the row matching
            // @p_keyId changes, and neither KeyId nor Id is among the assigned columns.
            string commandText = "Update Items " +
                   "Set " +
                   "GroupId = @p_groupId, Description = @p_description, ShortName1 = @p_shortName1, ShortName2 = @p_shortName2 " +
                   ", ShortName3 = @p_shortName3, ShortName4 = @p_shortName4, ShortName5 = @p_shortName5, Barcode = @p_barcode " +

                   ", RetailPrice1 = @p_retailPrice1, RetailPrice2 = @p_retailPrice2, RetailPrice3 = @p_retailPrice3, RetailPrice4 = @p_retailPrice4 " +
                   ", RetailPrice5 = @p_retailPrice5, Tax1 = @p_tax1, Tax2 = @p_tax2, Tax3 = @p_tax3, Tax4 = @p_tax4, Tax5 = @p_tax5 " +
                   ", ItemType = @p_itemType, UnitOfSale = @p_unitOfSale, CurrentStock = @p_currentStock, WarningStock = @p_warningStock " +
                   ", ReplacementItem = @p_replacementItem, ProductionWarehouse = @p_productionWarehouse, SaleComission = @p_saleComission " +
                   ", MaxDiscount = @p_maxDiscount, OrdersPrintingOrder = @p_ordersPrintingOrder, DocumentsPrintingOrder = @p_documentsPrintingOrder " +
                   ", Printer1 = @p_printer1, Printer2 = @p_printer2, Printer3 = @p_printer3, Printer4 = @p_printer4, Printer5 = @p_printer5 " +
                   ", Printer6 = @p_printer6, Printer7 = @p_printer7, Printer8 = @p_printer8, Printer9 = @p_printer9, Printer10 = @p_printer10 " +
                   ", Printer11 = @p_printer11, Printer12 = @p_printer12, Printer13 = @p_printer13, Printer14 = @p_printer14 " +
                   ", Printer15 = @p_printer15, Printer16 = @p_printer16, Printer17 = @p_printer17, Printer18 = @p_printer18 " +
                   ", Printer19 = @p_printer19, Printer20 = @p_printer20, Remote1 = @p_remote1, Remote2 = @p_remote2, Remote3 = @p_remote3 " +
                   ", Remote4 = @p_remote4, Remote5 = @p_remote5, StockControl = @p_stockControl, ReplacementReports = @p_replacementReports " +
                   ",Calories = @p_calories, Proteins = @p_proteins " +
                   ", Fats = @p_fats, CarbonHydrates = @p_carbonHydrates, Image = @p_image, Video = @p_video, ExtraDescription = @p_extraDescription " +
                   " , RequiresQuantity = @p_requiresQuantity, QuantityFromBalance = @p_quantityFromBalance, BarcodeType = @p_barcodeType, ServiceTxAuto = @p_serviceTxAuto " +
                   " , GroupOnOrders = @p_groupOnOrders, PurchasePrice = @p_purchasePrice, LocalPrinting = @p_localPrinting, GroupOnKitchen = @p_groupOnKitchen, AskingPrice = @p_askingPrice " +
                   " , NotMinConsumption = @p_notMinConsumption " +
                   " , PreparationTime = @p_preparationTime, SyncStamp = @p_syncStamp, GroupOnAccount = @p_groupOnAccount, KerbWeight = @p_kerbWeight, ShowComplements = @p_showComplements" +
                   ", Capacity = @p_capacity, CapacityUnit = @p_capacityUnit, FollowItem = @p_followItem " +
                   " , NetPrice1 = @p_netPrice1, NetPrice2 = @p_netPrice2, NetPrice3 = @p_netPrice3, NetPrice4 = @p_netPrice4, NetPrice5 = @p_netPrice5, PurchaseNetPrice = @p_purchaseNetPrice" +
                   ", PictureId = @p_pictureId, ThumbId = @p_thumbId, Discontinued = @p_discontinued, Commission = @p_commission, SchedulerResource = @p_schedulerResource " +
                   " , NcmCode = @p_ncmCode, NcmRegion = @p_ncmRegion, MaxQuantityFractionated = @p_maxQuantityFractionated " +
                   " , StockType = @p_stockType" +
                   " , MinimumStockWarning = @p_minStockWarning, NegativeStockPermission = @p_negativeStockPerm, WarningMessage = @p_warningMessage" +
                   " , CreationDate = @p_creationDate" +
                   " , MarginRef1 = @p_marginRef1, MarginRef2 = @p_marginRef2, MarginRef3 = @p_marginRef3, MarginRef4 = @p_marginRef4, MarginRef5 = @p_marginRef5 " +
                   " , IcmsCode = @p_IcmsCode, IcmsTax = @p_IcmsTax, PisInCode = @p_PisInCode, PisInTax = @p_PisInTax, PisOutCode = @p_PisOutCode, PisOutTax = @p_PisOutTax, CofinsInCode = @p_CofinsInCode, CofinsInTax = @p_CofinsInTax, CofinsOutCode = @p_CofinsOutCode, CofinsOutTax = @p_CofinsOutTax, IpiCode = @p_IpiCode, IpiTax = @p_IpiTax " +
                   " , Measure1 = @p_measure1, Measure2 = @p_measure2, Measure3 = @p_measure3, Cfop = @p_Cfop, VisibleOnFamiX = @p_visibleOnFamiX, VisibleOnAutoPLU = @p_visibleOnAutoPLU, VisibleOnDelivery = @p_visibleOnDelivery, VisibleOnFamiN = @p_visibleOnFamiN " +
                   " , VisibleOnMobile = @p_visibleOnMobile, AlternativeTaxId = @p_alternativeTaxId" +
               "     Where " +
               "         KeyId = @p_keyId;";


            #endregion

            #region Parâmetros

            parameters[0] = new MySqlParameter("@p_id", item.Id);
            // KeyId is used only to pick the row in the WHERE clause, never assigned, so an item
            // whose KeyId matches no row updates nothing.
            parameters[1] = new MySqlParameter("@p_keyId", item.KeyId);
            parameters[2] = new MySqlParameter("@p_groupId", item.GroupId);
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
            // The ReplacementReports column is fed from the ReplacementReportsIncluded property,
            // so the column and property names differ here.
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
            // SyncStamp takes no value from item; it is set from the local clock at the moment the
            // parameters are built, so each update writes a fresh time into the row.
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

            parameters[88] = new MySqlParameter("@p_pictureId", item.PictureId);
            parameters[89] = new MySqlParameter("@p_thumbId", item.ThumbId);
            parameters[90] = new MySqlParameter("@p_discontinued", item.Discontinued);
            parameters[91] = new MySqlParameter("@p_commission", item.Commission);
            parameters[92] = new MySqlParameter("@p_schedulerResource", item.SchedulerResource);

            parameters[93] = new MySqlParameter("@p_NcmCode", item.NcmCode);
            parameters[94] = new MySqlParameter("@p_NcmRegion", item.NcmRegion);
            parameters[95] = new MySqlParameter("@p_MaxQuantityFractionated", item.MaxQuantityFractionated);

            parameters[96] = new MySqlParameter("@p_stockType", item.StockType);

            parameters[97] = new MySqlParameter("@p_minStockWarning", item.MinimumStockWarning);
            parameters[98] = new MySqlParameter("@p_negativeStockPerm", item.NegativeStockPermission);
            parameters[99] = new MySqlParameter("@p_warningMessage", item.WarningMessage);

            // CreationDate is written back from item on every update, so item must still carry the
            // row's original creation date or the stored value is replaced.
            parameters[100] = new MySqlParameter("@p_creationDate", item.CreationDate);

            parameters[101] = new MySqlParameter("@p_marginRef1", item.MarginRef1);
            parameters[102] = new MySqlParameter("@p_marginRef2", item.MarginRef2);
            parameters[103] = new MySqlParameter("@p_marginRef3", item.MarginRef3);
            parameters[104] = new MySqlParameter("@p_marginRef4", item.MarginRef4);
            parameters[105] = new MySqlParameter("@p_marginRef5", item.MarginRef5);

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

            parameters[122] = new MySqlParameter("@p_visibleOnFamiX", item.VisibleOnFamiX);

            parameters[123] = new MySqlParameter("@p_visibleOnAutoPLU", item.VisibleOnAutoPLU);

            parameters[124] = new MySqlParameter("@p_visibleOnDelivery", item.VisibleOnDelivery);
            
            parameters[125] = new MySqlParameter("@p_visibleOnFamiN", item.VisibleOnFamiN);

            parameters[126] = new MySqlParameter("@p_visibleOnMobile", item.VisibleOnMobile);

            parameters[127] = new MySqlParameter("@p_alternativeTaxId", item.AlternativeTaxId);
            #endregion

            // Assigned only inside the try; the catch always rethrows, so the return at the end
            // runs only after ExecuteCommand has returned normally.
            int result;

            try
            {
                // Update Scheduler Resource
                SchedulerResourceProvider schedulerResourceProvider = new SchedulerResourceProvider();
                // First of three steps: hands the scheduler-resource flag and value, the item's
                // Description and ThumbId, and the ItemBE type to the provider before the Items
                // row is written. If this throws, neither the extendable-object save nor the
                // UPDATE runs.
                schedulerResourceProvider.UpdateSchedulerResource(item.IsSchedulerResource, item.SchedulerResource, item.Description, item.ThumbId, typeof(ItemBE), false);

                // Second step: saves item through ExtendableObjectDataProvider<ItemBE> after the
                // scheduler step and before the UPDATE. A failure here leaves the scheduler step
                // already run and the Items row untouched.
                new ExtendableObjectDataProvider<ItemBE>().Save(item, false);

                // Save in database
                result = ExecuteCommand(commandText, parameters); 
            }
            catch (Exception ex)
            {
                // Logs the failure from whichever of the three steps threw before it leaves the
                // method.
                Log.Write(ex);
                // Rethrows so callers still see the failure; the method has no fallback result and
                // returns nothing in this case.
                throw ex;
            }

            // Carries ExecuteCommand's value back to the caller unchanged.
            return result;
        }

        /// <summary>
        /// Removes the item identified by item.KeyId together with every ItemsBarCodes row whose
        /// ItemKeyId holds the same value. Apart from KeyId, the item is passed on only to the
        /// scheduler-resource and extendable-object deletes. The result of ExecuteCommand for the
        /// two-statement batch is returned unchanged.
        /// </summary>
        public int ItemDelete(ItemBE item)
        {
            #region Variáveis

            // One slot is enough because both DELETE statements refer to the same @p_keyId
            // placeholder, which is bound once.
            MySqlParameter[] parameters = new MySqlParameter[1];

            // Two statements joined by a semicolon are sent as one command: first the Items row,
            // then its barcode rows. If no row matches the key, the statements delete nothing and
            // raise no error themselves.
            string commandText = "Delete from Items " +
               "   Where " +
               "       KeyId = @p_keyId;" + "Delete from ItemsBarCodes where ItemKeyId = @p_keyId;";
            #endregion

            #region Parâmetros
            // Only the key is bound; the deletes match on it and on nothing else from item.
            parameters[0] = new MySqlParameter("@p_keyId", item.KeyId);
            #endregion

            // Assigned only inside the try; the rethrowing catch means it is always set when the
            // return is reached.
            int result;

            // The three deletes run in a fixed order, scheduler resource, extendable object, then
            // the SQL rows, mirroring the order used by ItemUpdate.
            try
            {
                // Delete Scheduler Resource
                SchedulerResourceProvider schedulerResourceProvider = new SchedulerResourceProvider();
                // Removes the linked scheduler resource using the SchedulerResource value on item;
                // a throw here stops both later deletes, so the Items row stays in place.
                schedulerResourceProvider.DeleteSchedulerResource(item.SchedulerResource, false);

                // Deletes item through ExtendableObjectDataProvider<ItemBE> before the SQL batch
                // runs, so if the batch then fails this delete and the scheduler delete have
                // already been issued.
                new ExtendableObjectDataProvider<ItemBE>().Delete(item);

                // Delete in database
                result = ExecuteCommand(commandText, parameters);
            }
            catch (Exception ex)
            {
                // Logs the failure from whichever delete step threw before it leaves the method.
                Log.Write(ex);
                // Rethrows so the caller learns that the delete did not complete; no result is
                // returned in this case.
                throw ex;
            }

            // Reached only when the scheduler, extendable-object and SQL deletes all returned
            // without throwing.
            return result;
        }
    }
}
        #endregion
