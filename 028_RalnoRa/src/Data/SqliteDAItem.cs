/*
 * Writes one edited item back to the SQLite Items table. ItemUpdate copies each column value from
 * an ItemBE into a named SqliteParameter. It pairs that array with a single UPDATE statement that
 * finds the row by KeyId and passes both to the class's ExecuteCommand, returning its integer
 * result. SyncStamp always gets the current local time; every other assigned column takes its
 * value from the item, so the caller must supply a fully populated object. Failures are logged and
 * then thrown on to the caller.
 */
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class SqliteDA
    {
        #region Public Methods

        #region Update

        /// <summary>
        /// Overwrites every listed column of the row whose KeyId equals item.KeyId. Columns outside
        /// the SET list keep their stored values, and KeyId itself is never changed here. Nothing
        /// is merged with the stored row, so a property left at its default replaces the stored
        /// value: a RetailPrice3 of 0 on the item is written over an earlier price. A null item
        /// fails on the first property read inside the try, and that failure is logged and
        /// rethrown.
        /// </summary>
        public int ItemUpdate(ItemBE item)
        {
            // Exactly 125 slots, indexes 0 to 124, all filled below. Adding a column means adding
            // its placeholder to the SQL, enlarging this size and binding a parameter of the same
            // name. Writing to an index past 124 throws IndexOutOfRangeException, which the catch
            // logs and rethrows.
            SqliteParameter[] parameters = new SqliteParameter[125];

            // Placeholders are matched to parameters by name, not by position. For example,
            // @p_replacementReports comes before @p_calories in this text but is bound at index
            // 63, after @p_extraDescription at 62. Each placeholder needs a parameter spelled
            // exactly as it is here, and several names shorten their column, such as
            // @p_minStockWarning for MinimumStockWarning and @p_negativeStockPerm for
            // NegativeStockPermission. A KeyId that matches no row makes the statement change
            // nothing and raises no SQL error.
            string sql = @"Update Items 
                    Set 
                        GroupId = @p_groupId, Description = @p_description, ShortName1 = @p_shortName1, ShortName2 = @p_shortName2
                        , ShortName3 = @p_shortName3, ShortName4 = @p_shortName4, ShortName5 = @p_shortName5, Barcode = @p_barcode
                        , RetailPrice1 = @p_retailPrice1, RetailPrice2 = @p_retailPrice2, RetailPrice3 = @p_retailPrice3, RetailPrice4 = @p_retailPrice4
                        , RetailPrice5 = @p_retailPrice5, Tax1 = @p_tax1, Tax2 = @p_tax2, Tax3 = @p_tax3, Tax4 = @p_tax4, Tax5 = @p_tax5
                        , ItemType = @p_itemType, UnitOfSale = @p_unitOfSale, CurrentStock = @p_currentStock, WarningStock = @p_warningStock
                        , ReplacementItem = @p_replacementItem, ProductionWarehouse = @p_productionWarehouse, SaleComission = @p_saleComission
                        , MaxDiscount = @p_maxDiscount, OrdersPrintingOrder = @p_ordersPrintingOrder, DocumentsPrintingOrder = @p_documentsPrintingOrder
                        , Printer1 = @p_printer1, Printer2 = @p_printer2, Printer3 = @p_printer3, Printer4 = @p_printer4, Printer5 = @p_printer5
                        , Printer6 = @p_printer6, Printer7 = @p_printer7, Printer8 = @p_printer8, Printer9 = @p_printer9, Printer10 = @p_printer10
                        , Printer11 = @p_printer11, Printer12 = @p_printer12, Printer13 = @p_printer13, Printer14 = @p_printer14
                        , Printer15 = @p_printer15, Printer16 = @p_printer16, Printer17 = @p_printer17, Printer18 = @p_printer18
                        , Printer19 = @p_printer19, Printer20 = @p_printer20, Remote1 = @p_remote1, Remote2 = @p_remote2, Remote3 = @p_remote3
                        , Remote4 = @p_remote4, Remote5 = @p_remote5, StockControl = @p_stockControl, ReplacementReports = @p_replacementReports 
                        ,Calories = @p_calories, Proteins = @p_proteins
                        , Fats = @p_fats, CarbonHydrates = @p_carbonHydrates, Image = @p_image, Video = @p_video, ExtraDescription = @p_extraDescription 
                        , RequiresQuantity = @p_requiresQuantity, QuantityFromBalance = @p_quantityFromBalance, BarcodeType = @p_barcodeType, ServiceTxAuto = @p_serviceTxAuto 
                        , GroupOnOrders = @p_groupOnOrders, PurchasePrice = @p_purchasePrice, LocalPrinting = @p_localPrinting, GroupOnKitchen = @p_groupOnKitchen, AskingPrice = @p_askingPrice, NotMinConsumption = @p_notMinConsumption 
                        , PreparationTime = @p_preparationTime, SyncStamp = @p_syncStamp, GroupOnAccount = @p_groupOnAccount, KerbWeight = @p_kerbWeight, ShowComplements = @p_showComplements, Capacity = @p_capacity, CapacityUnit = @p_capacityUnit, FollowItem = @p_followItem 
                        , NetPrice1 = @p_netPrice1, NetPrice2 = @p_netPrice2, NetPrice3 = @p_netPrice3, NetPrice4 = @p_netPrice4, NetPrice5 = @p_netPrice5, PurchaseNetPrice = @p_purchaseNetPrice, PictureId = @p_pictureId, ThumbId = @p_thumbId, Discontinued = @p_discontinued, Commission = @p_commission, SchedulerResource = @p_schedulerResource 
                        , NcmCode = @p_ncmCode, NcmRegion = @p_ncmRegion, MaxQuantityFractionated = @p_maxQuantityFractionated 
                        , StockType = @p_stockType 
                        , MinimumStockWarning = @p_minStockWarning, NegativeStockPermission = @p_negativeStockPerm, WarningMessage = @p_warningMessage, CreationDate = @p_creationDate
                        , MarginRef1 = @p_marginRef1, MarginRef2 = @p_marginRef2, MarginRef3 = @p_marginRef3, MarginRef4 = @p_marginRef4, MarginRef5 = @p_marginRef5 
                        , IcmsCode = @p_IcmsCode, IcmsTax = @p_IcmsTax, PisInCode = @p_PisInCode, PisInTax = @p_PisInTax, PisOutCode = @p_PisOutCode, PisOutTax = @p_PisOutTax, CofinsInCode = @p_CofinsInCode, CofinsInTax = @p_CofinsInTax, CofinsOutCode = @p_CofinsOutCode, CofinsOutTax = @p_CofinsOutTax, IpiCode = @p_IpiCode, IpiTax = @p_IpiTax, Cfop = @p_Cfop 
                        , VisibleOnFamiX = @p_visibleOnFamiX, VisibleOnAutoPLU = @p_visibleOnAutoPLU, VisibleOnDelivery = @p_visibleOnDelivery, VisibleOnFamiN = @p_visibleOnFamiN, VisibleOnMobile = @p_visibleOnMobile 
                        , AlternativeTaxId = @p_alternativeTaxId 
                    Where 
                        KeyId = @p_keyId;";

            // Declared outside the try so it can be returned after the block. The compiler accepts
            // the return because the catch always ends in a throw, so the return is reached only
            // after ExecuteCommand has assigned val.
            int val;

            // Building the parameters and running the command share one try, so an error while
            // reading the item and an error from the database take the same log-and-rethrow path.
            try
            {
                parameters[0] = new SqliteParameter("@p_id", DbType.Int32);
                parameters[0].Value = item.Id;

                // KeyId is the only value used in the WHERE clause, so it must hold the stored key
                // of an existing row for anything to change. It is declared with Size 25, the same
                // as ReplacementItem at index 24.
                parameters[1] = new SqliteParameter("@p_keyId", DbType.String);
                parameters[1].Value = item.KeyId;
                parameters[1].Size = 25;

                // GroupId is sent as Int32. To move an item to another group, only this property
                // needs to change before the call, because every other column is rewritten with
                // the item's current values.
                parameters[2] = new SqliteParameter("@p_groupId", DbType.Int32);
                parameters[2].Value = item.GroupId;

                // Description is the widest declared text here, with Size 200, against 20 for the
                // short names and the barcode.
                parameters[3] = new SqliteParameter("@p_description", DbType.String);
                parameters[3].Value = item.Description;
                parameters[3].Size = 200;

                // The five short names follow one pattern: each is a String of Size 20, bound to
                // ShortName1 through ShortName5 at indexes 4 to 8.
                parameters[4] = new SqliteParameter("@p_shortName1", DbType.String);
                parameters[4].Value = item.ShortName1;
                parameters[4].Size = 20;

                parameters[5] = new SqliteParameter("@p_shortName2", DbType.String);
                parameters[5].Value = item.ShortName2;
                parameters[5].Size = 20;

                parameters[6] = new SqliteParameter("@p_shortName3", DbType.String);
                parameters[6].Value = item.ShortName3;
                parameters[6].Size = 20;

                parameters[7] = new SqliteParameter("@p_shortName4", DbType.String);
                parameters[7].Value = item.ShortName4;
                parameters[7].Size = 20;

                parameters[8] = new SqliteParameter("@p_shortName5", DbType.String);
                parameters[8].Value = item.ShortName5;
                parameters[8].Size = 20;

                parameters[9] = new SqliteParameter("@p_barcode", DbType.String);
                parameters[9].Value = item.Barcode;
                parameters[9].Size = 20;

                // The five retail prices occupy indexes 10 to 14 as Decimal with Size 12. The five
                // Tax values follow at 15 to 19 with the same 1-to-5 numbering, so RetailPrice1 is
                // at 10 and Tax1 is at 15.
                parameters[10] = new SqliteParameter("@p_retailPrice1", DbType.Decimal);
                parameters[10].Value = item.RetailPrice1;
                parameters[10].Size = 12;

                parameters[11] = new SqliteParameter("@p_retailPrice2", DbType.Decimal);
                parameters[11].Value = item.RetailPrice2;
                parameters[11].Size = 12;

                parameters[12] = new SqliteParameter("@p_retailPrice3", DbType.Decimal);
                parameters[12].Value = item.RetailPrice3;
                parameters[12].Size = 12;

                parameters[13] = new SqliteParameter("@p_retailPrice4", DbType.Decimal);
                parameters[13].Value = item.RetailPrice4;
                parameters[13].Size = 12;

                parameters[14] = new SqliteParameter("@p_retailPrice5", DbType.Decimal);
                parameters[14].Value = item.RetailPrice5;
                parameters[14].Size = 12;

                parameters[15] = new SqliteParameter("@p_tax1", DbType.Int32);
                parameters[15].Value = item.Tax1;

                parameters[16] = new SqliteParameter("@p_tax2", DbType.Int32);
                parameters[16].Value = item.Tax2;

                parameters[17] = new SqliteParameter("@p_tax3", DbType.Int32);
                parameters[17].Value = item.Tax3;

                parameters[18] = new SqliteParameter("@p_tax4", DbType.Int32);
                parameters[18].Value = item.Tax4;

                parameters[19] = new SqliteParameter("@p_tax5", DbType.Int32);
                parameters[19].Value = item.Tax5;

                // ItemType and UnitOfSale are passed as Int32 values.
                parameters[20] = new SqliteParameter("@p_itemType", DbType.Int32);
                parameters[20].Value = item.ItemType;

                parameters[21] = new SqliteParameter("@p_unitOfSale", DbType.Int32);
                parameters[21].Value = item.UnitOfSale;

                // Stock figures are Decimal with Size 12, so a parameter can carry fractional
                // quantities such as 2.5 as well as whole counts.
                parameters[22] = new SqliteParameter("@p_currentStock", DbType.Decimal);
                parameters[22].Value = item.CurrentStock;
                parameters[22].Size = 12;

                parameters[23] = new SqliteParameter("@p_warningStock", DbType.Decimal);
                parameters[23].Value = item.WarningStock;
                parameters[23].Size = 12;

                // ReplacementItem is a String with the same declared Size of 25 as KeyId at index
                // 1.
                parameters[24] = new SqliteParameter("@p_replacementItem", DbType.String);
                parameters[24].Value = item.ReplacementItem;
                parameters[24].Size = 25;

                parameters[25] = new SqliteParameter("@p_productionWarehouse", DbType.Int32);
                parameters[25].Value = item.ProductionWarehouse;

                // SaleComission and MaxDiscount declare Size 3 rather than the 12 used for prices.
                // The SaleComission column is separate from the Commission column bound at index
                // 91, and both are written on every update.
                parameters[26] = new SqliteParameter("@p_saleComission", DbType.Decimal);
                parameters[26].Value = item.SaleComission;
                parameters[26].Size = 3;

                parameters[27] = new SqliteParameter("@p_maxDiscount", DbType.Decimal);
                parameters[27].Value = item.MaxDiscount;
                parameters[27].Size = 3;

                // OrdersPrintingOrder and DocumentsPrintingOrder are Int32 values set just before
                // the block of printer flags.
                parameters[28] = new SqliteParameter("@p_ordersPrintingOrder", DbType.Int32);
                parameters[28].Value = item.OrdersPrintingOrder;

                parameters[29] = new SqliteParameter("@p_documentsPrintingOrder", DbType.Int32);
                parameters[29].Value = item.DocumentsPrintingOrder;

                // Twenty Boolean flags, Printer1 through Printer20, fill indexes 30 to 49. Each
                // index equals the printer number plus 29, so Printer12 sits at 41 and Printer20
                // at 49.
                parameters[30] = new SqliteParameter("@p_printer1", DbType.Boolean);
                parameters[30].Value = item.Printer1;

                parameters[31] = new SqliteParameter("@p_printer2", DbType.Boolean);
                parameters[31].Value = item.Printer2;

                parameters[32] = new SqliteParameter("@p_printer3", DbType.Boolean);
                parameters[32].Value = item.Printer3;

                parameters[33] = new SqliteParameter("@p_printer4", DbType.Boolean);
                parameters[33].Value = item.Printer4;

                parameters[34] = new SqliteParameter("@p_printer5", DbType.Boolean);
                parameters[34].Value = item.Printer5;

                parameters[35] = new SqliteParameter("@p_printer6", DbType.Boolean);
                parameters[35].Value = item.Printer6;

                parameters[36] = new SqliteParameter("@p_printer7", DbType.Boolean);
                parameters[36].Value = item.Printer7;

                parameters[37] = new SqliteParameter("@p_printer8", DbType.Boolean);
                parameters[37].Value = item.Printer8;

                parameters[38] = new SqliteParameter("@p_printer9", DbType.Boolean);
                parameters[38].Value = item.Printer9;

                parameters[39] = new SqliteParameter("@p_printer10", DbType.Boolean);
                parameters[39].Value = item.Printer10;

                parameters[40] = new SqliteParameter("@p_printer11", DbType.Boolean);
                parameters[40].Value = item.Printer11;

                parameters[41] = new SqliteParameter("@p_printer12", DbType.Boolean);
                parameters[41].Value = item.Printer12;

                parameters[42] = new SqliteParameter("@p_printer13", DbType.Boolean);
                parameters[42].Value = item.Printer13;

                parameters[43] = new SqliteParameter("@p_printer14", DbType.Boolean);
                parameters[43].Value = item.Printer14;

                parameters[44] = new SqliteParameter("@p_printer15", DbType.Boolean);
                parameters[44].Value = item.Printer15;

                parameters[45] = new SqliteParameter("@p_printer16", DbType.Boolean);
                parameters[45].Value = item.Printer16;

                parameters[46] = new SqliteParameter("@p_printer17", DbType.Boolean);
                parameters[46].Value = item.Printer17;

                parameters[47] = new SqliteParameter("@p_printer18", DbType.Boolean);
                parameters[47].Value = item.Printer18;

                parameters[48] = new SqliteParameter("@p_printer19", DbType.Boolean);
                parameters[48].Value = item.Printer19;

                parameters[49] = new SqliteParameter("@p_printer20", DbType.Boolean);
                parameters[49].Value = item.Printer20;

                // Remote1 to Remote5 follow the printers at indexes 50 to 54 and are Int32 values,
                // not Boolean flags.
                parameters[50] = new SqliteParameter("@p_remote1", DbType.Int32);
                parameters[50].Value = item.Remote1;

                parameters[51] = new SqliteParameter("@p_remote2", DbType.Int32);
                parameters[51].Value = item.Remote2;

                parameters[52] = new SqliteParameter("@p_remote3", DbType.Int32);
                parameters[52].Value = item.Remote3;

                parameters[53] = new SqliteParameter("@p_remote4", DbType.Int32);
                parameters[53].Value = item.Remote4;

                parameters[54] = new SqliteParameter("@p_remote5", DbType.Int32);
                parameters[54].Value = item.Remote5;

                // StockControl is a Boolean at index 55, the last slot before the nutrition
                // values.
                parameters[55] = new SqliteParameter("@p_stockControl", DbType.Boolean);
                parameters[55].Value = item.StockControl;

                // The four nutrition values, Calories, Proteins, Fats and CarbonHydrates, are
                // Decimal with Size 12, the same form as the prices.
                parameters[56] = new SqliteParameter("@p_calories", DbType.Decimal);
                parameters[56].Value = item.Calories;
                parameters[56].Size = 12;

                parameters[57] = new SqliteParameter("@p_proteins", DbType.Decimal);
                parameters[57].Value = item.Proteins;
                parameters[57].Size = 12;

                parameters[58] = new SqliteParameter("@p_fats", DbType.Decimal);
                parameters[58].Value = item.Fats;
                parameters[58].Size = 12;

                parameters[59] = new SqliteParameter("@p_carbonHydrates", DbType.Decimal);
                parameters[59].Value = item.CarbonHydrates;
                parameters[59].Size = 12;

                // Image, Video and ExtraDescription are Strings with no Size set, unlike the short
                // names, barcode and description above.
                parameters[60] = new SqliteParameter("@p_image", DbType.String);
                parameters[60].Value = item.Image;

                parameters[61] = new SqliteParameter("@p_video", DbType.String);
                parameters[61].Value = item.Video;

                parameters[62] = new SqliteParameter("@p_extraDescription", DbType.String);
                parameters[62].Value = item.ExtraDescription;

                // The value comes from ReplacementReportsIncluded, whose name differs from the
                // ReplacementReports column. A rename on either side has to be carried into this
                // line.
                parameters[63] = new SqliteParameter("@p_replacementReports", DbType.Boolean);
                parameters[63].Value = item.ReplacementReportsIncluded;

                // A run of Boolean options starts here. BarcodeType at 66 breaks it as an Int32,
                // and PurchasePrice at 69 as a Decimal of Size 12.
                parameters[64] = new SqliteParameter("@p_requiresQuantity", DbType.Boolean);
                parameters[64].Value = item.RequiresQuantity;

                parameters[65] = new SqliteParameter("@p_quantityFromBalance", DbType.Boolean);
                parameters[65].Value = item.QuantityFromBalance;

                parameters[66] = new SqliteParameter("@p_barcodeType", DbType.Int32);
                parameters[66].Value = item.BarcodeType;

                parameters[67] = new SqliteParameter("@p_serviceTxAuto", DbType.Boolean);
                parameters[67].Value = item.ServiceTxAuto;

                parameters[68] = new SqliteParameter("@p_groupOnOrders", DbType.Boolean);
                parameters[68].Value = item.GroupOnOrders;

                // PurchasePrice has Size 12 like the retail prices, while PurchaseNetPrice at
                // index 87 has no Size.
                parameters[69] = new SqliteParameter("@p_purchasePrice", DbType.Decimal);
                parameters[69].Value = item.PurchasePrice;
                parameters[69].Size = 12;

                parameters[70] = new SqliteParameter("@p_localPrinting", DbType.Boolean);
                parameters[70].Value = item.LocalPrinting;

                parameters[71] = new SqliteParameter("@p_groupOnKitchen", DbType.Boolean);
                parameters[71].Value = item.GroupOnKitchen;

                parameters[72] = new SqliteParameter("@p_askingPrice", DbType.Boolean);
                parameters[72].Value = item.AskingPrice;

                parameters[73] = new SqliteParameter("@p_notMinConsumption");
                parameters[73].Value = item.NotMinConsumption;

                // PreparationTime is Decimal, so a fractional value such as 7.5 can be passed
                // without rounding in this code.
                parameters[74] = new SqliteParameter("@p_preparationTime", DbType.Decimal);
                parameters[74].Value = item.PreparationTime;

                // SyncStamp ignores the item and takes DateTime.Now, the local clock at the moment
                // the parameters are built. As a result, every successful update gives the row a
                // new time, even if no other value changed.
                parameters[75] = new SqliteParameter("@p_syncStamp", DbType.DateTime);
                parameters[75].Value = DateTime.Now;

                parameters[76] = new SqliteParameter("@p_groupOnAccount", DbType.Boolean);
                parameters[76].Value = item.GroupOnAccount;

                parameters[77] = new SqliteParameter("@p_kerbWeight", DbType.Decimal);
                parameters[77].Value = item.KerbWeight;
                parameters[77].Size = 12;

                parameters[78] = new SqliteParameter("@p_showComplements", DbType.Boolean);
                parameters[78].Value = item.ShowComplements;

                // Capacity and CapacityUnit are both bound as Decimal with no Size.
                parameters[79] = new SqliteParameter("@p_capacity", DbType.Decimal);
                parameters[79].Value = item.Capacity;

                parameters[80] = new SqliteParameter("@p_capacityUnit", DbType.Decimal);
                parameters[80].Value = item.CapacityUnit;

                parameters[81] = new SqliteParameter("@p_followItem", DbType.Boolean);
                parameters[81].Value = item.FollowItem;

                // NetPrice1 to NetPrice5 at indexes 82 to 86 use the same numbering as the retail
                // prices but have no Size.
                parameters[82] = new SqliteParameter("@p_netPrice1", DbType.Decimal);
                parameters[82].Value = item.NetPrice1;

                parameters[83] = new SqliteParameter("@p_netPrice2", DbType.Decimal);
                parameters[83].Value = item.NetPrice2;

                parameters[84] = new SqliteParameter("@p_netPrice3", DbType.Decimal);
                parameters[84].Value = item.NetPrice3;

                parameters[85] = new SqliteParameter("@p_netPrice4", DbType.Decimal);
                parameters[85].Value = item.NetPrice4;

                parameters[86] = new SqliteParameter("@p_netPrice5", DbType.Decimal);
                parameters[86].Value = item.NetPrice5;

                parameters[87] = new SqliteParameter("@p_purchaseNetPrice", DbType.Decimal);
                parameters[87].Value = item.PurchaseNetPrice;

                // PictureId, ThumbId and SchedulerResource at 88, 89 and 92 are bound as Guid
                // values.
                parameters[88] = new SqliteParameter("@p_pictureId", DbType.Guid);
                parameters[88].Value = item.PictureId;

                parameters[89] = new SqliteParameter("@p_thumbId", DbType.Guid);
                parameters[89].Value = item.ThumbId;

                parameters[90] = new SqliteParameter("@p_discontinued", DbType.Boolean);
                parameters[90].Value = item.Discontinued;

                parameters[91] = new SqliteParameter("@p_commission", DbType.Decimal);
                parameters[91].Value = item.Commission;

                parameters[92] = new SqliteParameter("@p_schedulerResource", DbType.Guid);
                parameters[92].Value = item.SchedulerResource;

                // NcmCode, NcmRegion, MaxQuantityFractionated, StockType, MinimumStockWarning and
                // NegativeStockPermission, at indexes 93 to 98, are all sent as Int32.
                parameters[93] = new SqliteParameter("@p_ncmCode", DbType.Int32);
                parameters[93].Value = item.NcmCode;

                parameters[94] = new SqliteParameter("@p_ncmRegion", DbType.Int32);
                parameters[94].Value = item.NcmRegion;

                parameters[95] = new SqliteParameter("@p_maxQuantityFractionated", DbType.Int32);
                parameters[95].Value = item.MaxQuantityFractionated;

                parameters[96] = new SqliteParameter("@p_stockType", DbType.Int32);
                parameters[96].Value = item.StockType;

                parameters[97] = new SqliteParameter("@p_minStockWarning", DbType.Int32);
                parameters[97].Value = item.MinimumStockWarning;

                parameters[98] = new SqliteParameter("@p_negativeStockPerm", DbType.Int32);
                parameters[98].Value = item.NegativeStockPermission;

                // WarningMessage is a String with no Size, bound under the same column name it
                // updates.
                parameters[99] = new SqliteParameter("@p_warningMessage", DbType.String);
                parameters[99].Value = item.WarningMessage;

                // CreationDate is in the SET list, so the stored creation date is replaced by
                // whatever the item holds. The caller must carry the original value through, or a
                // default DateTime overwrites it.
                parameters[100] = new SqliteParameter("@p_creationDate", DbType.DateTime);
                parameters[100].Value = item.CreationDate;

                // MarginRef1 to MarginRef5 at indexes 101 to 105 follow the same 1-to-5 numbering
                // as the prices, as Decimal values.
                parameters[101] = new SqliteParameter("@p_marginRef1", DbType.Decimal);
                parameters[101].Value = item.MarginRef1;

                parameters[102] = new SqliteParameter("@p_marginRef2", DbType.Decimal);
                parameters[102].Value = item.MarginRef2;

                parameters[103] = new SqliteParameter("@p_marginRef3", DbType.Decimal);
                parameters[103].Value = item.MarginRef3;

                parameters[104] = new SqliteParameter("@p_marginRef4", DbType.Decimal);
                parameters[104].Value = item.MarginRef4;

                parameters[105] = new SqliteParameter("@p_marginRef5", DbType.Decimal);
                parameters[105].Value = item.MarginRef5;

                // The tax block alternates an Int32 code with a Decimal rate: IcmsCode at 106,
                // then IcmsTax at 107. The pattern repeats for PisIn, PisOut, CofinsIn, CofinsOut
                // and Ipi up to IpiTax at 117, and Cfop stands alone at 118.
                parameters[106] = new SqliteParameter("@p_IcmsCode", DbType.Int32);
                parameters[106].Value = item.IcmsCode;

                parameters[107] = new SqliteParameter("@p_IcmsTax", DbType.Decimal);
                parameters[107].Value = item.IcmsTax;

                parameters[108] = new SqliteParameter("@p_PisInCode", DbType.Int32);
                parameters[108].Value = item.PisInCode;

                parameters[109] = new SqliteParameter("@p_PisInTax", DbType.Decimal);
                parameters[109].Value = item.PisInTax;

                parameters[110] = new SqliteParameter("@p_PisOutCode", DbType.Int32);
                parameters[110].Value = item.PisOutCode;

                parameters[111] = new SqliteParameter("@p_PisOutTax", DbType.Decimal);
                parameters[111].Value = item.PisOutTax;

                parameters[112] = new SqliteParameter("@p_CofinsInCode", DbType.Int32);
                parameters[112].Value = item.CofinsInCode;

                parameters[113] = new SqliteParameter("@p_CofinsInTax", DbType.Decimal);
                parameters[113].Value = item.CofinsInTax;

                parameters[114] = new SqliteParameter("@p_CofinsOutCode", DbType.Int32);
                parameters[114].Value = item.CofinsOutCode;

                parameters[115] = new SqliteParameter("@p_CofinsOutTax", DbType.Decimal);
                parameters[115].Value = item.CofinsOutTax;

                parameters[116] = new SqliteParameter("@p_IpiCode", DbType.Int32);
                parameters[116].Value = item.IpiCode;

                parameters[117] = new SqliteParameter("@p_IpiTax", DbType.Decimal);
                parameters[117].Value = item.IpiTax;

                parameters[118] = new SqliteParameter("@p_Cfop", DbType.Int32);
                parameters[118].Value = item.Cfop;

                // The five visibility settings at indexes 119 to 123 are bound as Int32, except
                // VisibleOnFamiN, which is Boolean. A type change on an item property means
                // changing the DbType here too.
                parameters[119] = new SqliteParameter("@p_visibleOnFamiX", DbType.Int32);
                parameters[119].Value = item.VisibleOnFamiX;

                parameters[120] = new SqliteParameter("@p_visibleOnAutoPLU", DbType.Int32);
                parameters[120].Value = item.VisibleOnAutoPLU;

                parameters[121] = new SqliteParameter("@p_visibleOnDelivery", DbType.Int32);
                parameters[121].Value = item.VisibleOnDelivery;

                parameters[122] = new SqliteParameter("@p_visibleOnFamiN", DbType.Boolean);
                parameters[122].Value = item.VisibleOnFamiN;

                parameters[123] = new SqliteParameter("@p_visibleOnMobile", DbType.Int32);
                parameters[123].Value = item.VisibleOnMobile;

                // Index 124 is the last slot in the array, so the next parameter added needs the
                // array size raised from 125 to 126.
                parameters[124] = new SqliteParameter("@p_alternativeTaxId", DbType.Int32);
                parameters[124].Value = item.AlternativeTaxId;

                // Passes the SQL text and the full array to the class's ExecuteCommand, and its
                // integer result becomes the method's return value.
                val = this.ExecuteCommand(sql, parameters);
            }
            catch (Exception ex)
            {
                // The exception is logged before it is thrown again, so the failure is recorded
                // even if a caller later catches it and carries on.
                Log.Write(ex);
                throw ex;
            }

            // Reached only when building every parameter and ExecuteCommand both completed without
            // throwing.
            return val;
        }
        #endregion Update
        #endregion Public Methods

    }
}
