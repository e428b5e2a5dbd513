/*
 * Writes one item record into the Items table of a SQLite database with a single parameterized
 * INSERT statement. ItemInsert copies each property of the ItemBE into a named SqliteParameter
 * stored in a fixed-size array. It then passes the SQL text and that array to ExecuteCommand, a
 * member of this partial class, and returns whatever that call returns. The column list, the
 * placeholder list and the parameter array are kept in step by hand, so any new column needs a
 * matching placeholder, a parameter with the same name and a larger array. Exceptions raised while
 * building or running the command are logged through Log.Write and then passed on to the caller.
 */
using Mono.Data.Sqlite;
using System;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class SqliteDA
    {
        /// <summary>
        /// Every parameter value is read from a property of item, so item must not be null. The
        /// first property read is item.Id, inside the try block, so a null item raises a
        /// NullReferenceException that is logged and rethrown. One column does not come from item:
        /// SyncStamp is taken from the clock at the moment of the call. The int returned is the
        /// value ExecuteCommand gives back; when an exception occurs, nothing is returned because
        /// the exception propagates.
        /// </summary>
        public int ItemInsert(ItemBE item)
        {
            // The length is fixed at 125, one slot for each index from 0 to 124 filled below. A
            // new parameter written at index 125 without enlarging the array throws
            // IndexOutOfRangeException, which the catch logs and rethrows. If the array were
            // enlarged but a slot left unassigned, that null entry would be handed to
            // ExecuteCommand along with the others.
            SqliteParameter[] parameters = new SqliteParameter[125];

            // Columns and values pair up by position, so the Nth column name takes the Nth value
            // expression, for example Image with @p_image. The placeholder names are what tie each
            // value to a parameter object below, so the array indexes do not have to follow this
            // order. For example, @p_replacementReports comes right after @p_stockControl here,
            // but its parameter is at index 63, after @p_extraDescription.
            string sqlInsert =
                "Insert into Items(" +
                "    KeyId, GroupId, Description, ShortName1, ShortName2, ShortName3, ShortName4, ShortName5, Barcode, RetailPrice1"
                + "    , RetailPrice2, RetailPrice3, RetailPrice4, RetailPrice5, Tax1, Tax2, Tax3, Tax4, Tax5, ItemType, UnitOfSale"
                + "    , CurrentStock, WarningStock, ReplacementItem, ProductionWarehouse, SaleComission, MaxDiscount, OrdersPrintingOrder"
                + "    , DocumentsPrintingOrder, Printer1, Printer2, Printer3, Printer4, Printer5, Printer6, Printer7, Printer8"
                + "    , Printer9, Printer10, Printer11, Printer12, Printer13, Printer14, Printer15, Printer16, Printer17, Printer18"
                + "    , Printer19, Printer20, Remote1, Remote2, Remote3, Remote4, Remote5, StockControl, ReplacementReports, Calories, Proteins"
                + "    , Fats, CarbonHydrates, Image, Video, ExtraDescription, RequiresQuantity, QuantityFromBalance, BarcodeType, ServiceTxAuto, GroupOnOrders "
                + "    , PurchasePrice, LocalPrinting, GroupOnKitchen, AskingPrice, NotMinConsumption, PreparationTime, SyncStamp, GroupOnAccount, KerbWeight, ShowComplements, Capacity, CapacityUnit, FollowItem "
                + "    , NetPrice1, NetPrice2, NetPrice3, NetPrice4, NetPrice5, PurchaseNetPrice, PictureId, ThumbId, Discontinued, Commission, SchedulerResource "
                + "    , NcmCode, NcmRegion, MaxQuantityFractionated, StockType, MinimumStockWarning, NegativeStockPermission, WarningMessage, CreationDate "
                + "    , MarginRef1, MarginRef2, MarginRef3, MarginRef4, MarginRef5 "
                + "    , IcmsCode, IcmsTax, PisInCode, PisInTax, PisOutCode, PisOutTax, CofinsInCode, CofinsInTax, CofinsOutCode, CofinsOutTax, IpiCode, IpiTax, Cfop"
                + "    , VisibleOnFamiX, VisibleOnAutoPLU, VisibleOnDelivery, VisibleOnFamiN "
                + "    , VisibleOnMobile, AlternativeTaxId "
                + ")"
                + "values("
                + "    @p_keyId, @p_groupId, @p_description, @p_shortName1, @p_shortName2, @p_shortName3, @p_shortName4, @p_shortName5"
                + "    , @p_barcode, @p_retailPrice1, @p_retailPrice2, @p_retailPrice3, @p_retailPrice4, @p_retailPrice5, @p_tax1"
                + "    , @p_tax2, @p_tax3, @p_tax4, @p_tax5, @p_itemType, @p_unitOfSale, @p_currentStock, @p_warningStock, @p_replacementItem"
                + "    , @p_productionWarehouse, @p_saleComission, @p_maxDiscount, @p_ordersPrintingOrder, @p_documentsPrintingOrder"
                + "    , @p_printer1, @p_printer2, @p_printer3, @p_printer4, @p_printer5, @p_printer6, @p_printer7, @p_printer8"
                + "    , @p_printer9, @p_printer10, @p_printer11, @p_printer12, @p_printer13, @p_printer14, @p_printer15, @p_printer16"
                + "    , @p_printer17, @p_printer18, @p_printer19, @p_printer20, @p_remote1, @p_remote2, @p_remote3, @p_remote4"
                + "    , @p_remote5, @p_stockControl, @p_replacementReports "
                + "    ,@p_calories, @p_proteins, @p_fats, @p_carbonHydrates"
                + "    , @p_image, @p_video, @p_extraDescription, @p_requiresQuantity, @p_quantityFromBalance, @p_barcodeType, @p_serviceTxAuto, @p_groupOnOrders "
                + "    , @p_purchasePrice, @p_localPrinting, @p_groupOnKitchen, @p_askingPrice, @p_notMinConsumption, @p_preparationTime, @p_SyncStamp, @p_groupOnAccount, @p_kerbWeight "
                + "    , @p_showComplements, @p_capacity, @p_capacityUnit, @p_followItem, @p_netPrice1, @p_netPrice2, @p_netPrice3, @p_netPrice4, @p_netPrice5, @p_purchaseNetPrice, @p_pictureId, @p_thumbid, @p_discontinued, @p_commission, @p_schedulerResource "
                + "    , @p_ncmCode, @p_ncmRegion, @p_maxQuantityFractionated, @p_stockType, @p_minStockWarning, @p_negativeStockPerm, @p_warningMessage, @p_creationDate "
                + "    , @p_marginRef1, @p_marginRef2, @p_marginRef3, @p_marginRef4, @p_marginRef5"
                + "    , @p_IcmsCode, @p_IcmsTax, @p_PisInCode, @p_PisInTax, @p_PisOutCode, @p_PisOutTax, @p_CofinsInCode, @p_CofinsInTax, @p_CofinsOutCode, @p_CofinsOutTax, @p_IpiCode, @p_IpiTax, @p_Cfop "
                + "    , @p_visibleOnFamiX, @p_visibleOnAutoPLU, @p_visibleOnDelivery, @p_visibleOnFamiN, @p_visibleOnMobile, @p_alternativeTaxId "
                + ");";

            // Holds the value returned by ExecuteCommand. It starts at 0 so that it is definitely
            // assigned for the compiler before the return at the end of the method.
            int insertedId = default(int);

            // Only the parameter construction and the command execution are inside the try block.
            // The sqlInsert text above is a concatenation of string literals, so building it
            // cannot fail at run time.
            try
            {
                parameters[0] = new SqliteParameter("@p_id", System.Data.DbType.Int32);
                parameters[0].Value = item.Id;

                // KeyId is bound as a string with Size 25. ReplacementItem at index 24 uses the
                // same length, while the other short text fields use 20.
                parameters[1] = new SqliteParameter("@p_keyId", DbType.String);
                parameters[1].Value = item.KeyId;
                parameters[1].Size = 25;

                // GroupId is bound as Int32. The DbType tells the provider how to treat the value,
                // and the property value is assigned unchanged.
                parameters[2] = new SqliteParameter("@p_groupId", DbType.Int32);
                parameters[2].Value = item.GroupId;

                // Description has the largest declared size in the statement, 200 characters. The
                // short names and the barcode that follow each declare 20.
                parameters[3] = new SqliteParameter("@p_description", DbType.String);
                parameters[3].Value = item.Description;
                parameters[3].Size = 200;


                // The five short names fill indexes 4 to 8 in order, so ShortNameN sits at index
                // N+3. For example, ShortName5 is at index 8.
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

                // Barcode is stored as a string, not a number, so leading zeros in the value are
                // passed as they are. BarcodeType at index 66 is bound separately as an Int32.
                parameters[9] = new SqliteParameter("@p_barcode", DbType.String);
                parameters[9].Value = item.Barcode;
                parameters[9].Size = 20;

                // RetailPrice1 to RetailPrice5 occupy indexes 10 to 14, so RetailPriceN is at
                // index N+9. Each is a Decimal with Size 12, the same size used below for stock
                // quantities, nutrition values, PurchasePrice and KerbWeight.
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

                // Tax1 to Tax5 are bound as Int32, not Decimal, at indexes 15 to 19, so TaxN is at
                // index N+14. The rates in the fiscal block further down, such as IcmsTax, are
                // Decimal instead.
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

                // ItemType and UnitOfSale are bound as Int32 values, like the other code-style
                // fields such as BarcodeType and StockType.
                parameters[20] = new SqliteParameter("@p_itemType", DbType.Int32);
                parameters[20].Value = item.ItemType;

                parameters[21] = new SqliteParameter("@p_unitOfSale", DbType.Int32);
                parameters[21].Value = item.UnitOfSale;

                // CurrentStock and WarningStock are written exactly as given. This insert does no
                // stock arithmetic and does not check one value against the other.
                parameters[22] = new SqliteParameter("@p_currentStock", DbType.Decimal);
                parameters[22].Value = item.CurrentStock;
                parameters[22].Size = 12;

                parameters[23] = new SqliteParameter("@p_warningStock", DbType.Decimal);
                parameters[23].Value = item.WarningStock;
                parameters[23].Size = 12;

                // ReplacementItem is bound as text of Size 25, the same as KeyId, rather than as
                // an integer id.
                parameters[24] = new SqliteParameter("@p_replacementItem", DbType.String);
                parameters[24].Value = item.ReplacementItem;
                parameters[24].Size = 25;

                parameters[25] = new SqliteParameter("@p_productionWarehouse", DbType.Int32);
                parameters[25].Value = item.ProductionWarehouse;

                // SaleComission and MaxDiscount declare Size 3 instead of the 12 used for prices.
                // SaleComission keeps its own spelling and column, separate from Commission at
                // index 91.
                parameters[26] = new SqliteParameter("@p_saleComission", DbType.Decimal);
                parameters[26].Value = item.SaleComission;
                parameters[26].Size = 3;

                parameters[27] = new SqliteParameter("@p_maxDiscount", DbType.Decimal);
                parameters[27].Value = item.MaxDiscount;
                parameters[27].Size = 3;

                // OrdersPrintingOrder and DocumentsPrintingOrder are plain Int32 values. Nothing
                // here checks them against other items.
                parameters[28] = new SqliteParameter("@p_ordersPrintingOrder", DbType.Int32);
                parameters[28].Value = item.OrdersPrintingOrder;

                parameters[29] = new SqliteParameter("@p_documentsPrintingOrder", DbType.Int32);
                parameters[29].Value = item.DocumentsPrintingOrder;

                // Printer1 to Printer20 are twenty Boolean flags at indexes 30 to 49, so PrinterN
                // is at index N+29; for example, Printer20 is at 49. Each flag maps to its own
                // Printer column in the statement.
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

                // Remote1 to Remote5 are Int32 values, not Boolean like the printer flags. They
                // sit at indexes 50 to 54, so RemoteN is at index N+49.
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

                // StockControl is the last parameter before the nutrition block. The related
                // ReplacementReports flag is placed later in the array, at index 63.
                parameters[55] = new SqliteParameter("@p_stockControl", DbType.Boolean);
                parameters[55].Value = item.StockControl;

                // The nutrition values Calories, Proteins, Fats and CarbonHydrates take indexes 56
                // to 59. Each is a Decimal with Size 12.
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

                // Image, Video and ExtraDescription are strings with no Size set, unlike the short
                // names and the barcode, which declare 20.
                parameters[60] = new SqliteParameter("@p_image", DbType.String);
                parameters[60].Value = item.Image;

                parameters[61] = new SqliteParameter("@p_video", DbType.String);
                parameters[61].Value = item.Video;

                parameters[62] = new SqliteParameter("@p_extraDescription", DbType.String);
                parameters[62].Value = item.ExtraDescription;

                // The ReplacementReports column is fed from the property
                // ReplacementReportsIncluded. Because the two names differ, a text search for one
                // will not find the other.
                parameters[63] = new SqliteParameter("@p_replacementReports", DbType.Boolean);
                parameters[63].Value = item.ReplacementReportsIncluded;

                parameters[64] = new SqliteParameter("@p_requiresQuantity", DbType.Boolean);
                parameters[64].Value = item.RequiresQuantity;

                parameters[65] = new SqliteParameter("@p_quantityFromBalance", DbType.Boolean);
                parameters[65].Value = item.QuantityFromBalance;

                // BarcodeType is an Int32 code stored beside the Barcode text from index 9.
                parameters[66] = new SqliteParameter("@p_barcodeType", DbType.Int32);
                parameters[66].Value = item.BarcodeType;

                parameters[67] = new SqliteParameter("@p_serviceTxAuto", DbType.Boolean);
                parameters[67].Value = item.ServiceTxAuto;

                parameters[68] = new SqliteParameter("@p_groupOnOrders", DbType.Boolean);
                parameters[68].Value = item.GroupOnOrders;

                // PurchasePrice has Size 12 like the retail prices, but PurchaseNetPrice at index
                // 87 sets no Size.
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

                // PreparationTime is bound as Decimal with no Size, so fractional values are
                // passed through.
                parameters[74] = new SqliteParameter("@p_preparationTime", DbType.Decimal);
                parameters[74].Value = item.PreparationTime;

                // SyncStamp is set from DateTime.Now, the local time when the insert runs, and
                // does not use any value on item. Two inserts of the same item therefore carry
                // different stamps.
                parameters[75] = new SqliteParameter("@p_syncStamp", DbType.DateTime);
                parameters[75].Value = DateTime.Now;

                parameters[76] = new SqliteParameter("@p_groupOnAccount", DbType.Boolean);
                parameters[76].Value = item.GroupOnAccount;

                // KerbWeight uses Size 12, like the other quantity and price decimals.
                parameters[77] = new SqliteParameter("@p_kerbWeight", DbType.Decimal);
                parameters[77].Value = item.KerbWeight;
                parameters[77].Size = 12;

                parameters[78] = new SqliteParameter("@p_showComplements", DbType.Boolean);
                parameters[78].Value = item.ShowComplements;

                // Capacity and CapacityUnit are both bound as Decimal, even though the second one
                // names a unit.
                parameters[79] = new SqliteParameter("@p_capacity", DbType.Decimal);
                parameters[79].Value = item.Capacity;

                parameters[80] = new SqliteParameter("@p_capacityUnit", DbType.Decimal);
                parameters[80].Value = item.CapacityUnit;

                parameters[81] = new SqliteParameter("@p_followItem", DbType.Boolean);
                parameters[81].Value = item.FollowItem;

                // NetPrice1 to NetPrice5 take indexes 82 to 86 and set no Size, unlike
                // RetailPrice1 to RetailPrice5, which set 12. NetPriceN is at index N+81.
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

                // PictureId is bound as a Guid, as is SchedulerResource at index 92.
                parameters[88] = new SqliteParameter("@p_pictureId", DbType.Guid);
                parameters[88].Value = item.PictureId;

                parameters[89] = new SqliteParameter("@p_thumbId", DbType.Guid);
                parameters[89].Value = item.ThumbId;

                // Discontinued is a Boolean flag stored with the new row. This insert does not
                // filter or skip discontinued items.
                parameters[90] = new SqliteParameter("@p_discontinued", DbType.Boolean);
                parameters[90].Value = item.Discontinued;

                parameters[91] = new SqliteParameter("@p_commission", DbType.Decimal);
                parameters[91].Value = item.Commission;

                parameters[92] = new SqliteParameter("@p_schedulerResource", DbType.Guid);
                parameters[92].Value = item.SchedulerResource;

                // NcmCode and NcmRegion are stored as Int32 values, so a code entered with leading
                // zeros keeps only its numeric value.
                parameters[93] = new SqliteParameter("@p_ncmCode", DbType.Int32);
                parameters[93].Value = item.NcmCode;

                parameters[94] = new SqliteParameter("@p_ncmRegion", DbType.Int32);
                parameters[94].Value = item.NcmRegion;

                // MaxQuantityFractionated and StockType are Int32, and neither is checked against
                // the stock fields above.
                parameters[95] = new SqliteParameter("@p_maxQuantityFractionated", DbType.Int32);
                parameters[95].Value = item.MaxQuantityFractionated;

                parameters[96] = new SqliteParameter("@p_stockType", DbType.Int32);
                parameters[96].Value = item.StockType;

                // MinimumStockWarning and NegativeStockPermission are bound as Int32 under the
                // shorter placeholder names @p_minStockWarning and @p_negativeStockPerm. Those
                // shorter names are the ones the SQL uses.
                parameters[97] = new SqliteParameter("@p_minStockWarning", DbType.Int32);
                parameters[97].Value = item.MinimumStockWarning;

                parameters[98] = new SqliteParameter("@p_negativeStockPerm", DbType.Int32);
                parameters[98].Value = item.NegativeStockPermission;

                // WarningMessage is a string with no declared Size.
                parameters[99] = new SqliteParameter("@p_warningMessage", DbType.String);
                parameters[99].Value = item.WarningMessage;

                // CreationDate comes from item, not from the clock, so the caller sets it. Only
                // SyncStamp is filled with the current time.
                parameters[100] = new SqliteParameter("@p_creationDate", DbType.DateTime);
                parameters[100].Value = item.CreationDate;

                // MarginRef1 to MarginRef5 take indexes 101 to 105, so MarginRefN is at index
                // N+100. All are Decimal with no Size.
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

                // The fiscal block alternates an Int32 code with a Decimal rate from index 106 to
                // 117: Icms, PisIn, PisOut, CofinsIn, CofinsOut and Ipi. Cfop follows alone at
                // index 118.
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

                // The visibility fields mix types. VisibleOnFamiX, VisibleOnAutoPLU,
                // VisibleOnDelivery and VisibleOnMobile are Int32, while VisibleOnFamiN at index
                // 122 is Boolean.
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

                // AlternativeTaxId fills the last slot, index 124, which is why the array length
                // is 125. Its placeholder also closes the values list.
                parameters[124] = new SqliteParameter("@p_alternativeTaxId", DbType.Int32);
                parameters[124].Value = item.AlternativeTaxId;

                // Passes the SQL text and the whole parameter array to ExecuteCommand. Its int
                // result becomes this method's return value.
                insertedId = ExecuteCommand(sqlInsert, parameters);
            }
            catch (Exception ex)
            {
                // The exception is logged first and then thrown again, so the caller still sees
                // the failure and no value is returned.
                Log.Write(ex);

                throw ex;
            }

            // This line is reached only when every parameter was built and ExecuteCommand returned
            // without throwing.
            return insertedId;
        }
    }
}
