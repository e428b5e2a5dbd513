/*
 * Writes one configuration row into the XConfig table of a SQLite database. The single method
 * builds a fixed INSERT statement with named placeholders and fills an array of 124
 * SqliteParameter objects, mostly from the matching properties of an XConfigBE entity. It hands
 * the statement and the array to ExecuteCommand and returns that call's integer result unchanged.
 * Each value reaches its placeholder through the parameter name, so the order of the array does
 * not have to follow the column order. Any exception raised while building the parameters or
 * running the command goes to Log.Write and is then thrown again to the caller.
 */
using System;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class SqliteDA
    {
        /// <summary>
        /// Nearly every column value is read from xconf at call time. The exceptions are
        /// OpenTablesOnce and InitializedCardsOnly, which are written as constants. If xconf itself
        /// is null, the first property read in slot 0 throws inside the try, so the exception is
        /// logged and rethrown and ExecuteCommand is never reached.
        /// </summary>
        public int XConfigInsert(XConfigBE xconf)
        {
            // The length 124 matches the slots filled below, indexes 0 to 123. To add a column,
            // grow this size, add the column and placeholder to stmt, and fill the new slot. If
            // any of these is skipped, the new slot stays null when the array is handed to
            // ExecuteCommand, or a placeholder has no parameter.
            Mono.Data.Sqlite.SqliteParameter[] p = new Mono.Data.Sqlite.SqliteParameter[124];
            // The column list and the values list must keep the same length and order, because
            // SQLite pairs a column with the value at the same position. Each @p_ name in the
            // values list is then filled by the parameter carrying that name. Id is among the
            // inserted columns, so the row key comes from the entity rather than being left for
            // the database to assign.
            string stmt = @"Insert into XConfig(
    Id, Session, SessionDate, OsDate, InvoiceCounter, SubTotalCounter, DefaultSerie, DefaultPaymentType, DefaultCurrency, SalePoint1
    , SalePoint2, SalePoint3, SalePoint4, SalePoint5, Printer1, Printer2, Printer3, Printer4, Printer5, Printer6, Printer7, Printer8
    , Printer9, Printer10, Printer11, Printer12, Printer13, Printer14, Printer15, Printer16, Printer17, Printer18
    , Printer19, Printer20, Language1, LanguageIcon1, Language2, LanguageIcon2, Language3, LanguageIcon3, Language4
    , LanguageIcon4, Language5, LanguageIcon5, SignatureHashPT, SignatureVersionPT, OrderCounter, UpdateScript, SignatureHashSubPT, Shift 
    , ClosedMondays, ClosedTuesdays, ClosedWednesdays, ClosedThursdays, ClosedFridays, ClosedSaturdays, ClosedSundays, CloseDayCashier, CloseDaySendEmail
    , SignatureHashManualPT, ManualInvoiceCounter, LastSessionClose 
    , AutoCloseSession, AutoCloseTime, FamiXAlphaSort, CustomerFields, BusinessDataGlobal, UserPasswordRequired, ChangeCustomerData, ServiceTxtTax, SalesManLine, CardPrefix
    , ItemPrefix, TransactionHistory, OpenTablesOnce, InitializedCardsOnly 
    , SerieCardsOnly, CustomerLineDiscount, FixOffer, MaxOfferQty, DeliveryTaxesGroupId, TaxCountryRegion, ResetOrderCounter, AskNumberPersons, HoldingTax, OrdersById, Version, ExclusiveBoards 
    , SyncStamp, UsernameAT, PasswordAT, UseTransportationWS, LockAfterSCONTA, CompanyID, UpdateLocation, UpdateUser, UpdatePass 
    , CloakIni, CloakEnd, CloakIsExtra, CancelRequestByBar, OnlineStock, SearchByGlassButton, ServiceTxTaxesId, CashVatRegime, DeliveryServiceTax, RegionId, UpdateNetwork 
    , Printer21, Printer22, Printer23, ServiceTaxAfterDiscount, UsingServiceTax, ServiceTaxType, ServiceTaxRule, ICDocumentTypeId, ICPriceLine, ICPaymentTypeId 
    , ManualMovementsCashier 
    , SecoundDefaultCurrency, PrintByFiles, OrderCounterDelivery, PrintFreePass, DatabaseIdentifier )values(
    @p_id, @p_session, @p_sessionDate, @p_osDate, @p_invoiceCounter, @p_subtotalCounter, @p_defaultSerie, @p_defaultPaymentType, @p_defaultCurrency, @p_salePoint1
    , @p_salePoint2, @p_salePoint3, @p_salePoint4, @p_salePoint5, @p_printer1, @p_printer2, @p_printer3, @p_printer4
    , @p_printer5, @p_printer6, @p_printer7, @p_printer8, @p_printer9, @p_printer10, @p_printer11, @p_printer12
    , @p_printer13, @p_printer14, @p_printer15, @p_printer16, @p_printer17, @p_printer18, @p_printer19, @p_printer20
    , @p_language1, @p_languageIcon1, @p_language2, @p_languageIcon2, @p_language3, @p_languageIcon3, @p_language4
    , @p_languageIcon4, @p_language5, @p_languageIcon5, @p_signatureHashPT, @p_signatureVersionPT, @p_orderCounter, @p_updateScript, @p_signatureHashSubPT, @p_shift 
    , @p_closedMondays, @p_closedTuesdays, @p_closedWednesdays, @p_closedThursdays, @p_closedFridays, @p_closedSaturdays, @p_closedSundays, @p_closeDayCashier, @p_closeDaySendEmail
    , @p_signatureHashManualPT, @p_manualInvoiceCounter, @p_lastSessionClose 
    , @p_autoCloseSession, @p_autoCloseTime, @p_famiXAlphaSort, @p_customerFields
    , @p_businessDataGlobal, @p_userPasswordRequired, @p_changeCustomerData, @p_serviceTxtTax, @p_salesManLine 
    , @p_cardPrefix, @p_itemPrefix, @p_transactionHistory, @p_openTablesOnce, @p_initializedCardsOnly 
    , @p_serieCardsOnly, @p_customerLineDiscount, @p_fixOffer, @p_maxOfferQty, @p_deliveryTaxesGroupId, @p_taxCountryRegion, @p_resetOrderCounter, @p_askNumberPersons, @p_holdingTax, @p_ordersById, @p_version, @p_exclusiveBoards 
    , @p_syncStamp, @p_usernameAT, @p_passwordAT, @p_useTransportationWS, @p_lockAfterSCONTA, @p_companyID, @p_updateLocation, @p_updateUser, @p_updatePass 
    , @p_cloakIni, @p_cloakEnd, @p_cloakIsExtra, @p_cancelRequestByBar, @p_onlineStock, @p_searchByGlassButton, @p_serviceTxTaxesId, @p_cashVatRegime, @p_deliveryServiceTax, @p_regionId, @p_updateNetwork 
    , @p_printer21, @p_printer22, @p_printer23, @p_serviceTaxAfterDiscount, @p_usingServiceTax, @p_serviceTaxType, @p_serviceTaxRule, @p_iCDocumentTypeId, @p_iCPriceLine, @p_iCPaymentTypeId 
    , @p_manualMovementsCashier 
    , @p_secoundDefaultCurrency, @p_printbyfiles, @p_OrderCounterDelivery, @p_PrintFreePass, @p_databaseIdentifier );";

			// The try covers every step that can fail: reading the entity properties, calling
			// ToString on the database identifier and running the command. The catch below
			// therefore sees all of them.
			try
			{

				// Slots are not filled in column order. For example, osDate is the fourth column
				// but is bound at slot 41, defaultCurrency goes in slot 42 and subtotalCounter in
				// slot 46. This works only because binding is by name, so renaming a placeholder
				// in stmt without renaming its parameter here breaks the match, while reordering
				// slots does not.
				p[0] = new Mono.Data.Sqlite.SqliteParameter("@p_id", System.Data.DbType.Int32);
				p[0].Value = xconf.Id;
				p[1] = new Mono.Data.Sqlite.SqliteParameter("@p_session", System.Data.DbType.Int32);
				p[1].Value = xconf.Session;
				// SessionDate and OsDate are bound as DbType.Date. LastSessionClose, AutoCloseTime
				// and SyncStamp are bound as DbType.DateTime.
				p[2] = new Mono.Data.Sqlite.SqliteParameter("@p_sessionDate", System.Data.DbType.Date);
				p[2].Value = xconf.SessionDate;
				p[3] = new Mono.Data.Sqlite.SqliteParameter("@p_invoiceCounter", System.Data.DbType.Int32);
				p[3].Value = xconf.InvoiceCounter;
				p[4] = new Mono.Data.Sqlite.SqliteParameter("@p_defaultSerie", System.Data.DbType.Int32);
				p[4].Value = xconf.DefaultSerie;
				p[5] = new Mono.Data.Sqlite.SqliteParameter("@p_defaultPaymentType", System.Data.DbType.Int32);
				p[5].Value = xconf.DefaultPaymentType;
				// The five sale point names each carry a Size of 20. The strings that follow use
				// smaller or larger sizes: 15 for printers, 5 for language codes and 255 for
				// language icons.
				p[6] = new Mono.Data.Sqlite.SqliteParameter("@p_salePoint1", System.Data.DbType.String);
				p[6].Value = xconf.SalePoint1;
				p[6].Size = 20;
				p[7] = new Mono.Data.Sqlite.SqliteParameter("@p_salePoint2", System.Data.DbType.String);
				p[7].Value = xconf.SalePoint2;
				p[7].Size = 20;
				p[8] = new Mono.Data.Sqlite.SqliteParameter("@p_salePoint3", System.Data.DbType.String);
				p[8].Value = xconf.SalePoint3;
				p[8].Size = 20;
				p[9] = new Mono.Data.Sqlite.SqliteParameter("@p_salePoint4", System.Data.DbType.String);
				p[9].Value = xconf.SalePoint4;
				p[9].Size = 20;
				p[10] = new Mono.Data.Sqlite.SqliteParameter("@p_salePoint5", System.Data.DbType.String);
				p[10].Value = xconf.SalePoint5;
				p[10].Size = 20;
				// Printer1 to Printer20 fill slots 11 to 30 in sequence, so PrinterN sits at index
				// N + 10; for example, Printer7 is slot 17. Printer21 to Printer23 are bound much
				// later, at slots 106 to 108, and in a different way.
				p[11] = new Mono.Data.Sqlite.SqliteParameter("@p_printer1", System.Data.DbType.String);
				p[11].Value = xconf.Printer1;
				p[11].Size = 15;
				p[12] = new Mono.Data.Sqlite.SqliteParameter("@p_printer2", System.Data.DbType.String);
				p[12].Value = xconf.Printer2;
				p[12].Size = 15;
				p[13] = new Mono.Data.Sqlite.SqliteParameter("@p_printer3", System.Data.DbType.String);
				p[13].Value = xconf.Printer3;
				p[13].Size = 15;
				p[14] = new Mono.Data.Sqlite.SqliteParameter("@p_printer4", System.Data.DbType.String);
				p[14].Value = xconf.Printer4;
				p[14].Size = 15;
				p[15] = new Mono.Data.Sqlite.SqliteParameter("@p_printer5", System.Data.DbType.String);
				p[15].Value = xconf.Printer5;
				p[15].Size = 15;
				p[16] = new Mono.Data.Sqlite.SqliteParameter("@p_printer6", System.Data.DbType.String);
				p[16].Value = xconf.Printer6;
				p[16].Size = 15;
				p[17] = new Mono.Data.Sqlite.SqliteParameter("@p_printer7", System.Data.DbType.String);
				p[17].Value = xconf.Printer7;
				p[17].Size = 15;
				p[18] = new Mono.Data.Sqlite.SqliteParameter("@p_printer8", System.Data.DbType.String);
				p[18].Value = xconf.Printer8;
				p[18].Size = 15;
				p[19] = new Mono.Data.Sqlite.SqliteParameter("@p_printer9", System.Data.DbType.String);
				p[19].Value = xconf.Printer9;
				p[19].Size = 15;
				p[20] = new Mono.Data.Sqlite.SqliteParameter("@p_printer10", System.Data.DbType.String);
				p[20].Value = xconf.Printer10;
				p[20].Size = 15;
				p[21] = new Mono.Data.Sqlite.SqliteParameter("@p_printer11", System.Data.DbType.String);
				p[21].Value = xconf.Printer11;
				p[21].Size = 15;
				p[22] = new Mono.Data.Sqlite.SqliteParameter("@p_printer12", System.Data.DbType.String);
				p[22].Value = xconf.Printer12;
				p[22].Size = 15;
				p[23] = new Mono.Data.Sqlite.SqliteParameter("@p_printer13", System.Data.DbType.String);
				p[23].Value = xconf.Printer13;
				p[23].Size = 15;
				p[24] = new Mono.Data.Sqlite.SqliteParameter("@p_printer14", System.Data.DbType.String);
				p[24].Value = xconf.Printer14;
				p[24].Size = 15;
				p[25] = new Mono.Data.Sqlite.SqliteParameter("@p_printer15", System.Data.DbType.String);
				p[25].Value = xconf.Printer15;
				p[25].Size = 15;
				p[26] = new Mono.Data.Sqlite.SqliteParameter("@p_printer16", System.Data.DbType.String);
				p[26].Value = xconf.Printer16;
				p[26].Size = 15;
				p[27] = new Mono.Data.Sqlite.SqliteParameter("@p_printer17", System.Data.DbType.String);
				p[27].Value = xconf.Printer17;
				p[27].Size = 15;
				p[28] = new Mono.Data.Sqlite.SqliteParameter("@p_printer18", System.Data.DbType.String);
				p[28].Value = xconf.Printer18;
				p[28].Size = 15;
				p[29] = new Mono.Data.Sqlite.SqliteParameter("@p_printer19", System.Data.DbType.String);
				p[29].Value = xconf.Printer19;
				p[29].Size = 15;
				p[30] = new Mono.Data.Sqlite.SqliteParameter("@p_printer20", System.Data.DbType.String);
				p[30].Value = xconf.Printer20;
				p[30].Size = 15;
				// Languages alternate code and icon slots. Language k, from 1 to 5, uses slot 29 +
				// 2k for its code and 30 + 2k for its icon. For k = 3 that gives slots 35 and 36,
				// and for k = 5 it gives slots 39 and 40.
				p[31] = new Mono.Data.Sqlite.SqliteParameter("@p_language1", System.Data.DbType.String);
				p[31].Value = xconf.Language1;
				p[31].Size = 5;
				p[32] = new Mono.Data.Sqlite.SqliteParameter("@p_languageIcon1", System.Data.DbType.String);
				p[32].Value = xconf.LanguageIcon1;
				p[32].Size = 255;
				p[33] = new Mono.Data.Sqlite.SqliteParameter("@p_language2", System.Data.DbType.String);
				p[33].Value = xconf.Language2;
				p[33].Size = 5;
				p[34] = new Mono.Data.Sqlite.SqliteParameter("@p_languageIcon2", System.Data.DbType.String);
				p[34].Value = xconf.LanguageIcon2;
				p[34].Size = 255;
				p[35] = new Mono.Data.Sqlite.SqliteParameter("@p_language3", System.Data.DbType.String);
				p[35].Value = xconf.Language3;
				p[35].Size = 5;
				p[36] = new Mono.Data.Sqlite.SqliteParameter("@p_languageIcon3", System.Data.DbType.String);
				p[36].Value = xconf.LanguageIcon3;
				p[36].Size = 255;
				p[37] = new Mono.Data.Sqlite.SqliteParameter("@p_language4", System.Data.DbType.String);
				p[37].Value = xconf.Language4;
				p[37].Size = 5;
				p[38] = new Mono.Data.Sqlite.SqliteParameter("@p_languageIcon4", System.Data.DbType.String);
				p[38].Value = xconf.LanguageIcon4;
				p[38].Size = 255;
				p[39] = new Mono.Data.Sqlite.SqliteParameter("@p_language5", System.Data.DbType.String);
				p[39].Value = xconf.Language5;
				p[39].Size = 5;
				p[40] = new Mono.Data.Sqlite.SqliteParameter("@p_languageIcon5", System.Data.DbType.String);
				p[40].Value = xconf.LanguageIcon5;
				p[40].Size = 255;
				p[41] = new Mono.Data.Sqlite.SqliteParameter("@p_osDate", System.Data.DbType.Date);
				p[41].Value = xconf.OsDate;
				p[42] = new Mono.Data.Sqlite.SqliteParameter("@p_defaultCurrency", System.Data.DbType.Int32);
				p[42].Value = xconf.DefaultCurrency;
				// The signature hash strings at slots 43, 48 and 59 are bound as String with no
				// Size set, unlike the sized sale point, printer and language strings above.
				p[43] = new Mono.Data.Sqlite.SqliteParameter("@p_signatureHashPT", System.Data.DbType.String);
				p[43].Value = xconf.SignatureHashPT;
				p[44] = new Mono.Data.Sqlite.SqliteParameter("@p_signatureVersionPT", System.Data.DbType.Int32);
				p[44].Value = xconf.SignatureVersionPT;
				p[45] = new Mono.Data.Sqlite.SqliteParameter("@p_orderCounter", System.Data.DbType.Int32);
				p[45].Value = xconf.OrderCounter;
				p[46] = new Mono.Data.Sqlite.SqliteParameter("@p_subtotalCounter", System.Data.DbType.Int32);
				p[46].Value = xconf.SubTotalCounter;
				p[47] = new Mono.Data.Sqlite.SqliteParameter("@p_updateScript", System.Data.DbType.Int32);
				p[47].Value = xconf.UpdateScript;
				p[48] = new Mono.Data.Sqlite.SqliteParameter("@p_signatureHashSubPT", System.Data.DbType.String);
				p[48].Value = xconf.SignatureHashSubPT;
				p[49] = new Mono.Data.Sqlite.SqliteParameter("@p_shift", System.Data.DbType.Int32);
				p[49].Value = xconf.Shift;
				// The seven weekday flags, Monday to Sunday, take slots 50 to 56 in order. Each is
				// bound as Boolean, followed by the two close-day flags in slots 57 and 58.
				p[50] = new Mono.Data.Sqlite.SqliteParameter("@p_closedMondays", System.Data.DbType.Boolean);
				p[50].Value = xconf.ClosedMondays;
				p[51] = new Mono.Data.Sqlite.SqliteParameter("@p_closedTuesdays", System.Data.DbType.Boolean);
				p[51].Value = xconf.ClosedTuesdays;
				p[52] = new Mono.Data.Sqlite.SqliteParameter("@p_closedWednesdays", System.Data.DbType.Boolean);
				p[52].Value = xconf.ClosedWednesdays;
				p[53] = new Mono.Data.Sqlite.SqliteParameter("@p_closedThursdays", System.Data.DbType.Boolean);
				p[53].Value = xconf.ClosedThursdays;
				p[54] = new Mono.Data.Sqlite.SqliteParameter("@p_closedFridays", System.Data.DbType.Boolean);
				p[54].Value = xconf.ClosedFridays;
				p[55] = new Mono.Data.Sqlite.SqliteParameter("@p_closedSaturdays", System.Data.DbType.Boolean);
				p[55].Value = xconf.ClosedSaturdays;
				p[56] = new Mono.Data.Sqlite.SqliteParameter("@p_closedSundays", System.Data.DbType.Boolean);
				p[56].Value = xconf.ClosedSundays;
				p[57] = new Mono.Data.Sqlite.SqliteParameter("@p_closeDayCashier", System.Data.DbType.Boolean);
				p[57].Value = xconf.CloseDayCashier;
				p[58] = new Mono.Data.Sqlite.SqliteParameter("@p_closeDaySendEmail", System.Data.DbType.Boolean);
				p[58].Value = xconf.CloseDaySendEmail;
				p[59] = new Mono.Data.Sqlite.SqliteParameter("@p_signatureHashManualPT", System.Data.DbType.String);
				p[59].Value = xconf.SignatureHashManualPT;
				p[60] = new Mono.Data.Sqlite.SqliteParameter("@p_manualInvoiceCounter", System.Data.DbType.Int32);
				p[60].Value = xconf.ManualInvoiceCounter;
				// LastSessionClose and AutoCloseTime are bound as DateTime, so both a date and a
				// time of day are passed, unlike the Date-typed SessionDate in slot 2.
				p[61] = new Mono.Data.Sqlite.SqliteParameter("@p_lastSessionClose", System.Data.DbType.DateTime);
				p[61].Value = xconf.LastSessionClose;
				p[62] = new Mono.Data.Sqlite.SqliteParameter("@p_autoCloseSession", System.Data.DbType.Boolean);
				p[62].Value = xconf.AutoCloseSession;
				p[63] = new Mono.Data.Sqlite.SqliteParameter("@p_autoCloseTime", System.Data.DbType.DateTime);
				p[63].Value = xconf.AutoCloseTime;
				p[64] = new Mono.Data.Sqlite.SqliteParameter("@p_famiXAlphaSort", System.Data.DbType.Boolean);
				// The placeholder is spelled @p_famiXAlphaSort, while the value is read from the
				// property FamixAlphaSort. Only the parameter name has to match the statement.
				p[64].Value = xconf.FamixAlphaSort;
				p[65] = new Mono.Data.Sqlite.SqliteParameter("@p_customerFields", System.Data.DbType.Boolean);
				p[65].Value = xconf.CustomerFields;
				p[66] = new Mono.Data.Sqlite.SqliteParameter("@p_businessDataGlobal", System.Data.DbType.String);
                // BusinessDataGlobal gets the largest Size in this method, 1000. Its Size is
                // assigned before its Value, while the other sized strings set the Value first.
                p[66].Size = 1000;
				p[66].Value = xconf.BusinessDataGlobal;
				p[67] = new Mono.Data.Sqlite.SqliteParameter("@p_userPasswordRequired", System.Data.DbType.Boolean);
				p[67].Value = xconf.UserPasswordRequired;
				p[68] = new Mono.Data.Sqlite.SqliteParameter("@p_changeCustomerData", System.Data.DbType.Boolean);
				p[68].Value = xconf.ChangeCustomerData;
				p[69] = new Mono.Data.Sqlite.SqliteParameter("@p_serviceTxtTax", System.Data.DbType.Decimal);
				p[69].Value = xconf.ServiceTxtTax;
				p[70] = new Mono.Data.Sqlite.SqliteParameter("@p_salesManLine", System.Data.DbType.Boolean);
				p[70].Value = xconf.SalesManLine;
				p[71] = new Mono.Data.Sqlite.SqliteParameter("@p_cardPrefix", System.Data.DbType.String);
                p[71].Value = xconf.CardPrefix;
                p[71].Size = 30;
				p[72] = new Mono.Data.Sqlite.SqliteParameter("@p_itemPrefix", System.Data.DbType.String);
				p[72].Value = xconf.ItemPrefix;
                p[72].Size = 30;
				p[73] = new Mono.Data.Sqlite.SqliteParameter("@p_transactionHistory", System.Data.DbType.Boolean);
				p[73].Value = xconf.TransactionHistory;
				p[74] = new Mono.Data.Sqlite.SqliteParameter("@p_openTablesOnce", System.Data.DbType.Boolean);
				// These two columns are not read from the entity. Every row inserted here stores
				// false for OpenTablesOnce and InitializedCardsOnly, whatever xconf holds, so
				// changing those properties on the entity has no effect on this insert.
				p[74].Value = false;
				p[75] = new Mono.Data.Sqlite.SqliteParameter("@p_initializedCardsOnly", System.Data.DbType.Boolean);
				p[75].Value = false;
				p[76] = new Mono.Data.Sqlite.SqliteParameter("@p_serieCardsOnly", System.Data.DbType.Boolean);
				p[76].Value = xconf.SerieCardsOnly;
				p[77] = new Mono.Data.Sqlite.SqliteParameter("@p_customerLineDiscount", System.Data.DbType.Boolean);
				p[77].Value = xconf.CustomerLineDiscount;
				// FixOffer joins ServiceTxtTax in slot 69 and Version in slot 86 as the values
				// bound as Decimal. MaxOfferQty, just after it, is an Int32.
				p[78] = new Mono.Data.Sqlite.SqliteParameter("@p_fixOffer", System.Data.DbType.Decimal);
				p[78].Value = xconf.FixOffer;
				p[79] = new Mono.Data.Sqlite.SqliteParameter("@p_maxOfferQty", System.Data.DbType.Int32);
				p[79].Value = xconf.MaxOfferQty;
				p[80] = new Mono.Data.Sqlite.SqliteParameter("@p_deliveryTaxesGroupId", System.Data.DbType.Int32);
				p[80].Value = xconf.DeliveryTaxesGroupId;
				p[81] = new Mono.Data.Sqlite.SqliteParameter("@p_taxCountryRegion", System.Data.DbType.String);
				p[81].Value = xconf.TaxCountryRegion;
				p[82] = new Mono.Data.Sqlite.SqliteParameter("@p_resetOrderCounter", System.Data.DbType.Boolean);
				p[82].Value = xconf.ResetOrderCounter;
				p[83] = new Mono.Data.Sqlite.SqliteParameter("@p_askNumberPersons", System.Data.DbType.Boolean);
				p[83].Value = xconf.AskNumberPersons;
				p[84] = new Mono.Data.Sqlite.SqliteParameter("@p_holdingTax", System.Data.DbType.Boolean);
				p[84].Value = xconf.HoldingTax;
				p[85] = new Mono.Data.Sqlite.SqliteParameter("@p_ordersById", System.Data.DbType.Boolean);
				p[85].Value = xconf.OrdersById;
				p[86] = new Mono.Data.Sqlite.SqliteParameter("@p_version", System.Data.DbType.Decimal);
				p[86].Value = xconf.Version;
				p[87] = new Mono.Data.Sqlite.SqliteParameter("@p_exclusiveBoards", System.Data.DbType.Boolean);
				p[87].Value = xconf.ExclusiveBoards;
				// SyncStamp is bound as DateTime, like LastSessionClose.
				p[88] = new Mono.Data.Sqlite.SqliteParameter("@p_syncStamp", System.Data.DbType.DateTime);
				p[88].Value = xconf.SyncStamp;
				p[89] = new Mono.Data.Sqlite.SqliteParameter("@p_usernameAT", System.Data.DbType.String);
				p[89].Value = xconf.UsernameAT;
				// UsernameAT and PasswordAT are bound as plain String parameters with no Size.
				// Whatever text the entity holds is passed as it is.
				p[90] = new Mono.Data.Sqlite.SqliteParameter("@p_passwordAT", System.Data.DbType.String);
				p[90].Value = xconf.PasswordAT;
				p[91] = new Mono.Data.Sqlite.SqliteParameter("@p_useTransportationWS", System.Data.DbType.Boolean);
				p[91].Value = xconf.UseTransportationWS;
				p[92] = new Mono.Data.Sqlite.SqliteParameter("@p_lockAfterSCONTA", System.Data.DbType.Boolean);
				p[92].Value = xconf.LockAfterSCONTA;
				p[93] = new Mono.Data.Sqlite.SqliteParameter("@p_companyID", System.Data.DbType.String);
				p[93].Value = xconf.CompanyID;
				p[94] = new Mono.Data.Sqlite.SqliteParameter("@p_updateLocation", System.Data.DbType.String);
				p[94].Value = xconf.UpdateLocation;
				p[95] = new Mono.Data.Sqlite.SqliteParameter("@p_updateUser", System.Data.DbType.String);
				p[95].Value = xconf.UpdateUser;
				// UpdateLocation, UpdateUser and UpdatePass, like CompanyID just above, are
				// unsized String parameters taken directly from the entity.
				p[96] = new Mono.Data.Sqlite.SqliteParameter("@p_updatePass", System.Data.DbType.String);
				p[96].Value = xconf.UpdatePass;
				// CloakIni and CloakEnd are a pair of Int32 values bound side by side, followed by
				// the CloakIsExtra flag.
				p[97] = new Mono.Data.Sqlite.SqliteParameter("@p_cloakIni", System.Data.DbType.Int32);
				p[97].Value = xconf.CloakIni;
				p[98] = new Mono.Data.Sqlite.SqliteParameter("@p_cloakEnd", System.Data.DbType.Int32);
				p[98].Value = xconf.CloakEnd;
				p[99] = new Mono.Data.Sqlite.SqliteParameter("@p_cloakIsExtra", System.Data.DbType.Boolean);
				p[99].Value = xconf.CloakIsExtra;
				p[100] = new Mono.Data.Sqlite.SqliteParameter("@p_cancelRequestByBar", System.Data.DbType.Boolean);
				p[100].Value = xconf.CancelRequestByBar;
				p[101] = new Mono.Data.Sqlite.SqliteParameter("@p_onlineStock", System.Data.DbType.Boolean);
				p[101].Value = xconf.OnlineStock;
				p[102] = new Mono.Data.Sqlite.SqliteParameter("@p_searchByGlassButton", System.Data.DbType.Boolean);
				p[102].Value = xconf.SearchByGlassButton;
				p[103] = new Mono.Data.Sqlite.SqliteParameter("@p_ServiceTxTaxesId", System.Data.DbType.Int32);
				p[103].Value = xconf.ServiceTxTaxesId;
				p[104] = new Mono.Data.Sqlite.SqliteParameter("@p_cashVatRegime", System.Data.DbType.Boolean);
				p[104].Value = xconf.CashVatRegime;
				p[105] = new Mono.Data.Sqlite.SqliteParameter("@p_deliveryServiceTax", System.Data.DbType.Boolean);
				p[105].Value = xconf.DeliveryServiceTax;
				// These three use the constructor that takes the value directly and pass no
				// DbType. Their type therefore comes from the value rather than being set to
				// String as for Printer1 to Printer20, and no Size of 15 is applied.
				p[106] = new Mono.Data.Sqlite.SqliteParameter("@p_printer21", xconf.Printer21);
				p[107] = new Mono.Data.Sqlite.SqliteParameter("@p_printer22", xconf.Printer22);
				p[108] = new Mono.Data.Sqlite.SqliteParameter("@p_printer23", xconf.Printer23);
				// RegionId is bound at slot 109, after the three printers, although its column
				// comes before them in stmt. The name match still pairs them correctly.
				p[109] = new Mono.Data.Sqlite.SqliteParameter("@p_regionId", System.Data.DbType.Int32);
				p[109].Value = xconf.RegionId;
				p[110] = new Mono.Data.Sqlite.SqliteParameter("@p_serviceTaxAfterDiscount", System.Data.DbType.Boolean);
				p[110].Value = xconf.ServiceTaxAfterDiscount;
				p[111] = new Mono.Data.Sqlite.SqliteParameter("@p_usingServiceTax", System.Data.DbType.Boolean);
				p[111].Value = xconf.UsingServiceTax;
				// ServiceTaxType is bound as Boolean, while ServiceTaxRule next to it is bound as
				// Int32.
				p[112] = new Mono.Data.Sqlite.SqliteParameter("@p_serviceTaxType", System.Data.DbType.Boolean);
				p[112].Value = xconf.ServiceTaxType;
				p[113] = new Mono.Data.Sqlite.SqliteParameter("@p_serviceTaxRule", System.Data.DbType.Int32);
				p[113].Value = xconf.ServiceTaxRule;
				// The three IC values are bound as Int32 under lower-case @p_ic names, while the
				// statement spells these placeholders with @p_iC.
				p[114] = new Mono.Data.Sqlite.SqliteParameter("@p_icDocumentTypeId", System.Data.DbType.Int32);
				p[114].Value = xconf.ICDocumentTypeId;
				p[115] = new Mono.Data.Sqlite.SqliteParameter("@p_icPriceLine", System.Data.DbType.Int32);
				p[115].Value = xconf.ICPriceLine;
				p[116] = new Mono.Data.Sqlite.SqliteParameter("@p_icPaymentTypeId", System.Data.DbType.Int32);
				p[116].Value = xconf.ICPaymentTypeId;
				// UpdateNetwork is bound at slot 117, although its column sits with the region and
				// tax settings in stmt. Binding by name keeps the pairing correct.
				p[117] = new Mono.Data.Sqlite.SqliteParameter("@p_updateNetwork", System.Data.DbType.String);
				p[117].Value = xconf.UpdateNetwork;
				p[118] = new Mono.Data.Sqlite.SqliteParameter("@p_manualMovementsCashier", System.Data.DbType.Boolean);
				p[118].Value = xconf.ManualMovementsCashier;
				// SecoundDefaultCurrency is an Int32, like DefaultCurrency in slot 42. The
				// property and placeholder names are used exactly as spelled.
				p[119] = new Mono.Data.Sqlite.SqliteParameter("@p_secoundDefaultCurrency", System.Data.DbType.Int32);
				p[119].Value = xconf.SecoundDefaultCurrency;
				p[120] = new Mono.Data.Sqlite.SqliteParameter("@p_printByFiles", System.Data.DbType.Boolean);
				p[120].Value = xconf.PrintByFiles;
				p[121] = new Mono.Data.Sqlite.SqliteParameter("@p_OrderCounterDelivery", System.Data.DbType.Int32);
				p[121].Value = xconf.OrderCounterDelivery;
				p[122] = new Mono.Data.Sqlite.SqliteParameter("@p_PrintFreePass", System.Data.DbType.Boolean);
				p[122].Value = xconf.PrintFreePass;
				p[123] = new Mono.Data.Sqlite.SqliteParameter("@p_databaseIdentifier", System.Data.DbType.String);
				// DatabaseIdentifier is the only value converted before binding, and its ToString
				// text is what gets stored. If the property is null, the call throws before
				// ExecuteCommand runs, so no row is inserted and the exception is logged and
				// rethrown.
				p[123].Value = xconf.DatabaseIdentifier.ToString();
				// The command runs only after all 124 slots are filled. The int that
				// ExecuteCommand returns is passed straight back to the caller without being
				// checked here.
				return this.ExecuteCommand(stmt, p);
			}
			catch (Exception x)
			{
				// The exception is written to the log first, so the failure is recorded even if
				// the caller later catches and ignores it.
				Log.Write(x);
				// Because the exception leaves the method, a caller never receives a return value
				// for a failed insert and must handle the error itself.
				throw x;
	   		}
        }
    }
    }
