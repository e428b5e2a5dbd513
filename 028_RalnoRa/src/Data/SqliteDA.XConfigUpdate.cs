/*
 * Writes one configuration record back to the XConfig table in SQLite. It builds a single
 * parameterised UPDATE that sets each listed column from the matching property of an XConfigBE and
 * filters on that entity's Id. The method belongs to the partial SqliteDA class and passes the SQL
 * text, with a fixed array of 124 named parameters, to ExecuteCommand, whose return value becomes
 * its own. Values reach the statement only through those parameters and never by string
 * concatenation. Any exception, including one raised while reading the entity's properties, is
 * written with Utils.Log.Write and then rethrown to the caller.
 */
using System;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public partial class SqliteDA
    {
        /// <summary>
        /// Overwrites every configuration column of the row whose Id equals xconf.Id in one
        /// statement, with no partial or selective update. Each property, whether it was loaded,
        /// changed or left at a default, replaces the stored value, so the entity passed in should
        /// hold the full current configuration. When no row has that Id, the WHERE clause matches
        /// nothing and the result is whatever ExecuteCommand reports for that case.
        /// </summary>
        public int XConfigUpdate(XConfigBE xconf)
        {
            // The length is fixed at 124: one slot for the Id in the WHERE clause plus 123 for the
            // SET columns, and indexes 0 through 123 are each filled below. To add a column, add
            // its SET entry, grow this number and fill the new index. Writing to index 124 without
            // growing the array throws IndexOutOfRangeException inside the try, which is then
            // logged and rethrown.
            Mono.Data.Sqlite.SqliteParameter[] parameters = new Mono.Data.Sqlite.SqliteParameter[124];
            // The order of the SET list differs from the order of the parameter array. For
            // example, OsDate is the third column set but sits in slot 41, and SubtotalCounter is
            // fifth but sits in slot 46. Each value is therefore tied to its column by the
            // placeholder name, not by position, so renaming a placeholder here means renaming the
            // parameter that carries it below. The WHERE clause limits the update to rows whose Id
            // equals @p_id.
            string cmdQuery = @"Update XConfig 
   Set 
        Session = @p_session, SessionDate = @p_sessionDate, OsDate = @p_osDate, InvoiceCounter = @p_invoiceCounter, SubtotalCounter = @p_subtotalCounter, DefaultSerie = @p_defaultSerie
        , DefaultPaymentType = @p_defaultPaymentType, DefaultCurrency = @p_defaultCurrency, SalePoint1 = @p_salePoint1, SalePoint2 = @p_salePoint2, SalePoint3 = @p_salePoint3
        , SalePoint4 = @p_salePoint4, SalePoint5 = @p_salePoint5, Printer1 = @p_printer1, Printer2 = @p_printer2
        , Printer3 = @p_printer3, Printer4 = @p_printer4, Printer5 = @p_printer5, Printer6 = @p_printer6, Printer7 = @p_printer7
        , Printer8 = @p_printer8, Printer9 = @p_printer9, Printer10 = @p_printer10, Printer11 = @p_printer11, Printer12 = @p_printer12
        , Printer13 = @p_printer13, Printer14 = @p_printer14, Printer15 = @p_printer15, Printer16 = @p_printer16
        , Printer17 = @p_printer17, Printer18 = @p_printer18, Printer19 = @p_printer19, Printer20 = @p_printer20
        , Language1 = @p_language1, LanguageIcon1 = @p_languageIcon1, Language2 = @p_language2, LanguageIcon2 = @p_languageIcon2
        , Language3 = @p_language3, LanguageIcon3 = @p_languageIcon3, Language4 = @p_language4, LanguageIcon4 = @p_languageIcon4
        , Language5 = @p_language5, LanguageIcon5 = @p_languageIcon5, SignatureHashPT = @p_signatureHashPT, SignatureVersionPT = @p_signatureVersionPT, OrderCounter = @p_orderCounter 
        , UpdateScript = @p_updateScript, SignatureHashSubPT = @p_signatureHashSubPT, Shift = @p_shift 
        , ClosedMondays = @p_closedMondays, ClosedTuesdays = @p_closedTuesdays, ClosedWednesdays = @p_closedWednesdays, ClosedThursdays = @p_closedThursdays, ClosedFridays = @p_closedFridays 
        , ClosedSaturdays = @p_closedSaturdays, ClosedSundays = @p_closedSundays, CloseDayCashier = @p_closeDayCashier, CloseDaySendEmail = @p_closeDaySendEmail 
        , SignatureHashManualPT = @p_signatureHashManualPT, ManualInvoiceCounter = @p_manualInvoiceCounter, LastSessionClose = @p_lastSessionClose 
        , AutoCloseSession = @p_autoCloseSession, AutoCloseTime = @p_autoCloseTime , FamiXAlphaSort = @p_famiXAlphaSort, CustomerFields = @p_customerFields
        , BusinessDataGlobal = @p_businessDataGlobal, UserPasswordRequired = @p_userPasswordRequired, ChangeCustomerData = @p_changeCustomerData, ServiceTxtTax = @p_serviceTxtTax, SalesManLine = @p_salesManLine 
        , CardPrefix = @p_cardPrefix, ItemPrefix = @p_itemPrefix, TransactionHistory = @p_transactionHistory, OpenTablesOnce = @p_openTablesOnce 
        , InitializedCardsOnly = @p_initializedCardsOnly, SerieCardsOnly = @p_serieCardsOnly, CustomerLineDiscount = @p_customerLineDiscount, FixOffer = @p_fixOffer, MaxOfferQty = @p_maxOfferQty, DeliveryTaxesGroupId = @p_deliveryTaxesGroupId 
        , TaxCountryRegion = @p_taxCountryRegion, ResetOrderCounter = @p_resetOrderCounter 
        , AskNumberPersons = @p_askNumberPersons, HoldingTax = @p_holdingTax, OrdersById = @p_ordersById, Version = @p_version, ExclusiveBoards = @p_exclusiveBoards 
        , SyncStamp = @p_syncStamp
        , UsernameAT = @p_UsernameAT, PasswordAT = @p_passwordAT, UseTransportationWS = @p_useTransportationWS 
        , LockAfterSCONTA = @p_lockAfterSCONTA, CompanyID = @p_companyID, UpdateLocation = @p_updateLocation, UpdateUser = @p_updateUser, UpdatePass = @p_updatePass 
        , CloakIni = @p_cloakIni, CloakEnd = @p_cloakEnd, CloakIsExtra = @p_cloakIsExtra 
        , CancelRequestByBar = @p_cancelRequestByBar, OnlineStock = @p_onlineStock, SearchByGlassButton = @p_searchByGlassButton, ServiceTxTaxesId = @p_serviceTxTaxesId 
        , CashVatRegime = @p_cashVatRegime, DeliveryServiceTax = @p_deliveryServiceTax, RegionId = @p_regionId 
        , Printer21 = @p_printer21, Printer22 = @p_printer22, Printer23 = @p_printer23, ServiceTaxAfterDiscount = @p_serviceTaxAfterDiscount, UsingServiceTax = @p_usingServiceTax 
        , ServiceTaxType = @p_serviceTaxType, ServiceTaxRule = @p_serviceTaxRule, ICDocumentTypeId = @p_iCDocumentTypeId, ICPriceLine = @p_iCPriceLine, ICPaymentTypeId = @p_iCPaymentTypeId 
        , UpdateNetwork = @p_updateNetwork, ManualMovementsCashier = @p_manualMovementsCashier, SecoundDefaultCurrency = @p_secoundDefaultCurrency, PrintByFiles = @p_printByFiles, OrderCounterDelivery = @p_orderCounterDelivery 
        , PrintFreePass = @p_PrintFreePass, DatabaseIdentifier = @p_databaseIdentifier
    Where 
        Id = @p_id;";
            // The try covers parameter building as well as execution. A null xconf, first
            // dereferenced when slot 0 reads its Id, or a property getter that throws is logged
            // and rethrown in the same way as a database failure.
            try
            {
                // Slot 0 is the WHERE key: it selects the row and is not among the columns that
                // get changed.
                parameters[0] = new Mono.Data.Sqlite.SqliteParameter("@p_id", System.Data.DbType.Int32);
                parameters[0].Value = xconf.Id;
                parameters[1] = new Mono.Data.Sqlite.SqliteParameter("@p_session", System.Data.DbType.Int32);
                parameters[1].Value = xconf.Session;
                // SessionDate and OsDate are bound as DbType.Date, while LastSessionClose,
                // AutoCloseTime and SyncStamp are bound as DbType.DateTime. Keep each field's
                // DbType when editing, because the type is handed to the provider together with
                // the value.
                parameters[2] = new Mono.Data.Sqlite.SqliteParameter("@p_sessionDate", System.Data.DbType.Date);
                parameters[2].Value = xconf.SessionDate;
                parameters[3] = new Mono.Data.Sqlite.SqliteParameter("@p_invoiceCounter", System.Data.DbType.Int32);
                parameters[3].Value = xconf.InvoiceCounter;
                parameters[4] = new Mono.Data.Sqlite.SqliteParameter("@p_defaultSerie", System.Data.DbType.Int32);
                parameters[4].Value = xconf.DefaultSerie;
                parameters[5] = new Mono.Data.Sqlite.SqliteParameter("@p_defaultPaymentType", System.Data.DbType.Int32);
                parameters[5].Value = xconf.DefaultPaymentType;
                // Size is set on some string parameters: sale points use 20, printers 1 to 20 use
                // 15, language codes use 5, language icons use 255, BusinessDataGlobal uses 1000
                // and the two prefixes use 30. Other string parameters, such as SignatureHashPT,
                // TaxCountryRegion, CompanyID and the update credentials, set no Size.
                parameters[6] = new Mono.Data.Sqlite.SqliteParameter("@p_salePoint1", System.Data.DbType.String);
                parameters[6].Value = xconf.SalePoint1;
                parameters[6].Size = 20;
                parameters[7] = new Mono.Data.Sqlite.SqliteParameter("@p_salePoint2", System.Data.DbType.String);
                parameters[7].Value = xconf.SalePoint2;
                parameters[7].Size = 20;
                parameters[8] = new Mono.Data.Sqlite.SqliteParameter("@p_salePoint3", System.Data.DbType.String);
                parameters[8].Value = xconf.SalePoint3;
                parameters[8].Size = 20;
                parameters[9] = new Mono.Data.Sqlite.SqliteParameter("@p_salePoint4", System.Data.DbType.String);
                parameters[9].Value = xconf.SalePoint4;
                parameters[9].Size = 20;
                parameters[10] = new Mono.Data.Sqlite.SqliteParameter("@p_salePoint5", System.Data.DbType.String);
                parameters[10].Value = xconf.SalePoint5;
                parameters[10].Size = 20;
                // Printer1 to Printer20 fill slots 11 to 30 in order, so PrinterN sits at slot
                // N+10; for example, Printer7 is slot 17. Printer21 to Printer23 are bound
                // separately at slots 119 to 121.
                parameters[11] = new Mono.Data.Sqlite.SqliteParameter("@p_printer1", System.Data.DbType.String);
                parameters[11].Value = xconf.Printer1;
                parameters[11].Size = 15;
                parameters[12] = new Mono.Data.Sqlite.SqliteParameter("@p_printer2", System.Data.DbType.String);
                parameters[12].Value = xconf.Printer2;
                parameters[12].Size = 15;
                parameters[13] = new Mono.Data.Sqlite.SqliteParameter("@p_printer3", System.Data.DbType.String);
                parameters[13].Value = xconf.Printer3;
                parameters[13].Size = 15;
                parameters[14] = new Mono.Data.Sqlite.SqliteParameter("@p_printer4", System.Data.DbType.String);
                parameters[14].Value = xconf.Printer4;
                parameters[14].Size = 15;
                parameters[15] = new Mono.Data.Sqlite.SqliteParameter("@p_printer5", System.Data.DbType.String);
                parameters[15].Value = xconf.Printer5;
                parameters[15].Size = 15;
                parameters[16] = new Mono.Data.Sqlite.SqliteParameter("@p_printer6", System.Data.DbType.String);
                parameters[16].Value = xconf.Printer6;
                parameters[16].Size = 15;
                parameters[17] = new Mono.Data.Sqlite.SqliteParameter("@p_printer7", System.Data.DbType.String);
                parameters[17].Value = xconf.Printer7;
                parameters[17].Size = 15;
                parameters[18] = new Mono.Data.Sqlite.SqliteParameter("@p_printer8", System.Data.DbType.String);
                parameters[18].Value = xconf.Printer8;
                parameters[18].Size = 15;
                parameters[19] = new Mono.Data.Sqlite.SqliteParameter("@p_printer9", System.Data.DbType.String);
                parameters[19].Value = xconf.Printer9;
                parameters[19].Size = 15;
                parameters[20] = new Mono.Data.Sqlite.SqliteParameter("@p_printer10", System.Data.DbType.String);
                parameters[20].Value = xconf.Printer10;
                parameters[20].Size = 15;
                parameters[21] = new Mono.Data.Sqlite.SqliteParameter("@p_printer11", System.Data.DbType.String);
                parameters[21].Value = xconf.Printer11;
                parameters[21].Size = 15;
                parameters[22] = new Mono.Data.Sqlite.SqliteParameter("@p_printer12", System.Data.DbType.String);
                parameters[22].Value = xconf.Printer12;
                parameters[22].Size = 15;
                parameters[23] = new Mono.Data.Sqlite.SqliteParameter("@p_printer13", System.Data.DbType.String);
                parameters[23].Value = xconf.Printer13;
                parameters[23].Size = 15;
                parameters[24] = new Mono.Data.Sqlite.SqliteParameter("@p_printer14", System.Data.DbType.String);
                parameters[24].Value = xconf.Printer14;
                parameters[24].Size = 15;
                parameters[25] = new Mono.Data.Sqlite.SqliteParameter("@p_printer15", System.Data.DbType.String);
                parameters[25].Value = xconf.Printer15;
                parameters[25].Size = 15;
                parameters[26] = new Mono.Data.Sqlite.SqliteParameter("@p_printer16", System.Data.DbType.String);
                parameters[26].Value = xconf.Printer16;
                parameters[26].Size = 15;
                parameters[27] = new Mono.Data.Sqlite.SqliteParameter("@p_printer17", System.Data.DbType.String);
                parameters[27].Value = xconf.Printer17;
                parameters[27].Size = 15;
                parameters[28] = new Mono.Data.Sqlite.SqliteParameter("@p_printer18", System.Data.DbType.String);
                parameters[28].Value = xconf.Printer18;
                parameters[28].Size = 15;
                parameters[29] = new Mono.Data.Sqlite.SqliteParameter("@p_printer19", System.Data.DbType.String);
                parameters[29].Value = xconf.Printer19;
                parameters[29].Size = 15;
                parameters[30] = new Mono.Data.Sqlite.SqliteParameter("@p_printer20", System.Data.DbType.String);
                parameters[30].Value = xconf.Printer20;
                parameters[30].Size = 15;
                // Each language code is followed by its icon: LanguageN sits at slot 29+2N and
                // LanguageIconN at slot 30+2N. For example, Language3 is slot 35 and LanguageIcon3
                // is slot 36.
                parameters[31] = new Mono.Data.Sqlite.SqliteParameter("@p_language1", System.Data.DbType.String);
                parameters[31].Value = xconf.Language1;
                parameters[31].Size = 5;
                parameters[32] = new Mono.Data.Sqlite.SqliteParameter("@p_languageIcon1", System.Data.DbType.String);
                parameters[32].Value = xconf.LanguageIcon1;
                parameters[32].Size = 255;
                parameters[33] = new Mono.Data.Sqlite.SqliteParameter("@p_language2", System.Data.DbType.String);
                parameters[33].Value = xconf.Language2;
                parameters[33].Size = 5;
                parameters[34] = new Mono.Data.Sqlite.SqliteParameter("@p_languageIcon2", System.Data.DbType.String);
                parameters[34].Value = xconf.LanguageIcon2;
                parameters[34].Size = 255;
                parameters[35] = new Mono.Data.Sqlite.SqliteParameter("@p_language3", System.Data.DbType.String);
                parameters[35].Value = xconf.Language3;
                parameters[35].Size = 5;
                parameters[36] = new Mono.Data.Sqlite.SqliteParameter("@p_languageIcon3", System.Data.DbType.String);
                parameters[36].Value = xconf.LanguageIcon3;
                parameters[36].Size = 255;
                parameters[37] = new Mono.Data.Sqlite.SqliteParameter("@p_language4", System.Data.DbType.String);
                parameters[37].Value = xconf.Language4;
                parameters[37].Size = 5;
                parameters[38] = new Mono.Data.Sqlite.SqliteParameter("@p_languageIcon4", System.Data.DbType.String);
                parameters[38].Value = xconf.LanguageIcon4;
                parameters[38].Size = 255;
                parameters[39] = new Mono.Data.Sqlite.SqliteParameter("@p_language5", System.Data.DbType.String);
                parameters[39].Value = xconf.Language5;
                parameters[39].Size = 5;
                parameters[40] = new Mono.Data.Sqlite.SqliteParameter("@p_languageIcon5", System.Data.DbType.String);
                parameters[40].Value = xconf.LanguageIcon5;
                parameters[40].Size = 255;
                // OsDate and DefaultCurrency are bound after the language block even though they
                // appear early in the SET list. Slot order carries no meaning beyond needing a
                // unique index per parameter.
                parameters[41] = new Mono.Data.Sqlite.SqliteParameter("@p_osDate", System.Data.DbType.Date);
                parameters[41].Value = xconf.OsDate;
                parameters[42] = new Mono.Data.Sqlite.SqliteParameter("@p_defaultCurrency", System.Data.DbType.Int32);
                parameters[42].Value = xconf.DefaultCurrency;
                // The three signature hash values (SignatureHashPT here, SignatureHashSubPT and
                // SignatureHashManualPT further down) are bound as plain strings with no Size set.
                parameters[43] = new Mono.Data.Sqlite.SqliteParameter("@p_signatureHashPT", System.Data.DbType.String);
                parameters[43].Value = xconf.SignatureHashPT;
                parameters[44] = new Mono.Data.Sqlite.SqliteParameter("@p_signatureVersionPT", System.Data.DbType.Int32);
                parameters[44].Value = xconf.SignatureVersionPT;
                // OrderCounter, InvoiceCounter, SubtotalCounter, ManualInvoiceCounter and
                // OrderCounterDelivery are all written from the entity as Int32. This method
                // stores whatever counts the caller holds and does not increment or check them.
                parameters[45] = new Mono.Data.Sqlite.SqliteParameter("@p_orderCounter", System.Data.DbType.Int32);
                parameters[45].Value = xconf.OrderCounter;
                parameters[46] = new Mono.Data.Sqlite.SqliteParameter("@p_subtotalCounter", System.Data.DbType.Int32);
                parameters[46].Value = xconf.SubTotalCounter;
                parameters[47] = new Mono.Data.Sqlite.SqliteParameter("@p_updateScript", System.Data.DbType.Int32);
                parameters[47].Value = xconf.UpdateScript;
                parameters[48] = new Mono.Data.Sqlite.SqliteParameter("@p_signatureHashSubPT", System.Data.DbType.String);
                parameters[48].Value = xconf.SignatureHashSubPT;
                parameters[49] = new Mono.Data.Sqlite.SqliteParameter("@p_shift", System.Data.DbType.Int32);
                parameters[49].Value = xconf.Shift;
                // The seven closed-day flags, Monday through Sunday, occupy consecutive slots 50
                // to 56 and are each bound as Boolean.
                parameters[50] = new Mono.Data.Sqlite.SqliteParameter("@p_closedMondays", System.Data.DbType.Boolean);
                parameters[50].Value = xconf.ClosedMondays;
                parameters[51] = new Mono.Data.Sqlite.SqliteParameter("@p_closedTuesdays", System.Data.DbType.Boolean);
                parameters[51].Value = xconf.ClosedTuesdays;
                parameters[52] = new Mono.Data.Sqlite.SqliteParameter("@p_closedWednesdays", System.Data.DbType.Boolean);
                parameters[52].Value = xconf.ClosedWednesdays;
                parameters[53] = new Mono.Data.Sqlite.SqliteParameter("@p_closedThursdays", System.Data.DbType.Boolean);
                parameters[53].Value = xconf.ClosedThursdays;
                parameters[54] = new Mono.Data.Sqlite.SqliteParameter("@p_closedFridays", System.Data.DbType.Boolean);
                parameters[54].Value = xconf.ClosedFridays;
                parameters[55] = new Mono.Data.Sqlite.SqliteParameter("@p_closedSaturdays", System.Data.DbType.Boolean);
                parameters[55].Value = xconf.ClosedSaturdays;
                parameters[56] = new Mono.Data.Sqlite.SqliteParameter("@p_closedSundays", System.Data.DbType.Boolean);
                parameters[56].Value = xconf.ClosedSundays;
                parameters[57] = new Mono.Data.Sqlite.SqliteParameter("@p_closeDayCashier", System.Data.DbType.Boolean);
                parameters[57].Value = xconf.CloseDayCashier;
                parameters[58] = new Mono.Data.Sqlite.SqliteParameter("@p_closeDaySendEmail", System.Data.DbType.Boolean);
                parameters[58].Value = xconf.CloseDaySendEmail;
                parameters[59] = new Mono.Data.Sqlite.SqliteParameter("@p_signatureHashManualPT", System.Data.DbType.String);
                parameters[59].Value = xconf.SignatureHashManualPT;
                parameters[60] = new Mono.Data.Sqlite.SqliteParameter("@p_manualInvoiceCounter", System.Data.DbType.Int32);
                parameters[60].Value = xconf.ManualInvoiceCounter;
                // LastSessionClose and AutoCloseTime keep a time of day as well as a date, which
                // is why they use DateTime rather than the Date type used for SessionDate.
                parameters[61] = new Mono.Data.Sqlite.SqliteParameter("@p_lastSessionClose", System.Data.DbType.DateTime);
                parameters[61].Value = xconf.LastSessionClose;
                parameters[62] = new Mono.Data.Sqlite.SqliteParameter("@p_autoCloseSession", System.Data.DbType.Boolean);
                parameters[62].Value = xconf.AutoCloseSession;
                parameters[63] = new Mono.Data.Sqlite.SqliteParameter("@p_autoCloseTime", System.Data.DbType.DateTime);
                parameters[63].Value = xconf.AutoCloseTime;
                parameters[64] = new Mono.Data.Sqlite.SqliteParameter("@p_famiXAlphaSort", System.Data.DbType.Boolean);
                parameters[64].Value = xconf.FamixAlphaSort;
                parameters[65] = new Mono.Data.Sqlite.SqliteParameter("@p_customerFields", System.Data.DbType.Boolean);
                parameters[65].Value = xconf.CustomerFields;
                parameters[66] = new Mono.Data.Sqlite.SqliteParameter("@p_businessDataGlobal", System.Data.DbType.String);
                // Size is assigned before Value here, the reverse of the neighbouring parameters.
                // The two are separate property assignments, so the order does not change the
                // result.
                parameters[66].Size = 1000;
                parameters[66].Value = xconf.BusinessDataGlobal;
                parameters[67] = new Mono.Data.Sqlite.SqliteParameter("@p_userPasswordRequired", System.Data.DbType.Boolean);
                parameters[67].Value = xconf.UserPasswordRequired;
                parameters[68] = new Mono.Data.Sqlite.SqliteParameter("@p_changeCustomerData", System.Data.DbType.Boolean);
                parameters[68].Value = xconf.ChangeCustomerData;
                // ServiceTxtTax, FixOffer and Version are the values bound as DbType.Decimal; the
                // other numeric settings go through as Int32.
                parameters[69] = new Mono.Data.Sqlite.SqliteParameter("@p_serviceTxtTax", System.Data.DbType.Decimal);
                parameters[69].Value = xconf.ServiceTxtTax;
                parameters[70] = new Mono.Data.Sqlite.SqliteParameter("@p_salesManLine", System.Data.DbType.Boolean);
                parameters[70].Value = xconf.SalesManLine;
                parameters[71] = new Mono.Data.Sqlite.SqliteParameter("@p_cardPrefix", System.Data.DbType.String);
                parameters[71].Value = xconf.CardPrefix;
                parameters[71].Size = 30;
                parameters[72] = new Mono.Data.Sqlite.SqliteParameter("@p_itemPrefix", System.Data.DbType.String);
                parameters[72].Value = xconf.ItemPrefix;
                parameters[72].Size = 30;
                parameters[73] = new Mono.Data.Sqlite.SqliteParameter("@p_transactionHistory", System.Data.DbType.Boolean);
                parameters[73].Value = xconf.TransactionHistory;
                parameters[74] = new Mono.Data.Sqlite.SqliteParameter("@p_openTablesOnce", System.Data.DbType.Boolean);
                parameters[74].Value = false;
                parameters[75] = new Mono.Data.Sqlite.SqliteParameter("@p_initializedCardsOnly", System.Data.DbType.Boolean);
                parameters[75].Value = false;
                parameters[76] = new Mono.Data.Sqlite.SqliteParameter("@p_serieCardsOnly", System.Data.DbType.Boolean);
                parameters[76].Value = xconf.SerieCardsOnly;
                parameters[77] = new Mono.Data.Sqlite.SqliteParameter("@p_customerLineDiscount", System.Data.DbType.Boolean);
                parameters[77].Value = xconf.CustomerLineDiscount;
                parameters[78] = new Mono.Data.Sqlite.SqliteParameter("@p_fixOffer", System.Data.DbType.Decimal);
                parameters[78].Value = xconf.FixOffer;
                parameters[79] = new Mono.Data.Sqlite.SqliteParameter("@p_maxOfferQty", System.Data.DbType.Int32);
                parameters[79].Value = xconf.MaxOfferQty;
                // DeliveryTaxesGroupId, ServiceTxTaxesId and RegionId hold integer identifiers and
                // are written exactly as they are in the entity.
                parameters[80] = new Mono.Data.Sqlite.SqliteParameter("@p_deliveryTaxesGroupId", System.Data.DbType.Int32);
                parameters[80].Value = xconf.DeliveryTaxesGroupId;
                parameters[81] = new Mono.Data.Sqlite.SqliteParameter("@p_taxCountryRegion", System.Data.DbType.String);
                parameters[81].Value = xconf.TaxCountryRegion;
                parameters[82] = new Mono.Data.Sqlite.SqliteParameter("@p_resetOrderCounter", System.Data.DbType.Boolean);
                parameters[82].Value = xconf.ResetOrderCounter;
                parameters[83] = new Mono.Data.Sqlite.SqliteParameter("@p_askNumberPersons", System.Data.DbType.Boolean);
                parameters[83].Value = xconf.AskNumberPersons;
                parameters[84] = new Mono.Data.Sqlite.SqliteParameter("@p_holdingTax", System.Data.DbType.Boolean);
                parameters[84].Value = xconf.HoldingTax;
                parameters[85] = new Mono.Data.Sqlite.SqliteParameter("@p_ordersById", System.Data.DbType.Boolean);
                parameters[85].Value = xconf.OrdersById;
                parameters[86] = new Mono.Data.Sqlite.SqliteParameter("@p_Version", System.Data.DbType.Decimal);
                parameters[86].Value = xconf.Version;
                parameters[87] = new Mono.Data.Sqlite.SqliteParameter("@p_exclusiveBoards", System.Data.DbType.Boolean);
                parameters[87].Value = xconf.ExclusiveBoards;
                // SyncStamp is taken from the entity as it is, not from the current clock. Any new
                // timestamp must be set on xconf before this call if the stored stamp is meant to
                // change.
                parameters[88] = new Mono.Data.Sqlite.SqliteParameter("@p_syncStamp", System.Data.DbType.DateTime);
                parameters[88].Value = xconf.SyncStamp;
                parameters[89] = new Mono.Data.Sqlite.SqliteParameter("@p_usernameAT", System.Data.DbType.String);
                parameters[89].Value = xconf.UsernameAT;
                parameters[90] = new Mono.Data.Sqlite.SqliteParameter("@p_passwordAT", System.Data.DbType.String);
                parameters[90].Value = xconf.PasswordAT;
                parameters[91] = new Mono.Data.Sqlite.SqliteParameter("@p_useTransportationWS", System.Data.DbType.Boolean);
                parameters[91].Value = xconf.UseTransportationWS;
                parameters[92] = new Mono.Data.Sqlite.SqliteParameter("@p_lockAfterSCONTA", System.Data.DbType.Boolean);
                parameters[92].Value = xconf.LockAfterSCONTA;
                parameters[93] = new Mono.Data.Sqlite.SqliteParameter("@p_companyID", System.Data.DbType.String);
                parameters[93].Value = xconf.CompanyID;
                parameters[94] = new Mono.Data.Sqlite.SqliteParameter("@p_updateLocation", System.Data.DbType.String);
                parameters[94].Value = xconf.UpdateLocation;
                parameters[95] = new Mono.Data.Sqlite.SqliteParameter("@p_updateUser", System.Data.DbType.String);
                parameters[95].Value = xconf.UpdateUser;
                parameters[96] = new Mono.Data.Sqlite.SqliteParameter("@p_updatePass", System.Data.DbType.String);
                parameters[96].Value = xconf.UpdatePass;
                // CloakIni and CloakEnd are bound as Int32 and CloakIsExtra as Boolean; all three
                // come straight from the entity without any range check here.
                parameters[97] = new Mono.Data.Sqlite.SqliteParameter("@p_cloakIni", System.Data.DbType.Int32);
                parameters[97].Value = xconf.CloakIni;
                parameters[98] = new Mono.Data.Sqlite.SqliteParameter("@p_cloakEnd", System.Data.DbType.Int32);
                parameters[98].Value = xconf.CloakEnd;
                parameters[99] = new Mono.Data.Sqlite.SqliteParameter("@p_cloakIsExtra", System.Data.DbType.Boolean);
                parameters[99].Value = xconf.CloakIsExtra;
                parameters[100] = new Mono.Data.Sqlite.SqliteParameter("@p_cancelRequestByBar", System.Data.DbType.Boolean);
                parameters[100].Value = xconf.CancelRequestByBar;
                parameters[101] = new Mono.Data.Sqlite.SqliteParameter("@p_onlineStock", System.Data.DbType.Boolean);
                parameters[101].Value = xconf.OnlineStock;
                parameters[102] = new Mono.Data.Sqlite.SqliteParameter("@p_searchByGlassButton", System.Data.DbType.Boolean);
                parameters[102].Value = xconf.SearchByGlassButton;
                parameters[103] = new Mono.Data.Sqlite.SqliteParameter("@p_serviceTxTaxesId", System.Data.DbType.Int32);
                parameters[103].Value = xconf.ServiceTxTaxesId;
                parameters[104] = new Mono.Data.Sqlite.SqliteParameter("@p_cashVatRegime", System.Data.DbType.Boolean);
                parameters[104].Value = xconf.CashVatRegime;
                parameters[105] = new Mono.Data.Sqlite.SqliteParameter("@p_deliveryServiceTax", System.Data.DbType.Boolean);
                parameters[105].Value = xconf.DeliveryServiceTax;
                parameters[106] = new Mono.Data.Sqlite.SqliteParameter("@p_regionId", System.Data.DbType.Int32);
                parameters[106].Value = xconf.RegionId;
                parameters[107] = new Mono.Data.Sqlite.SqliteParameter("@p_serviceTaxAfterDiscount", System.Data.DbType.Boolean);
                parameters[107].Value = xconf.ServiceTaxAfterDiscount;
                parameters[108] = new Mono.Data.Sqlite.SqliteParameter("@p_usingServiceTax", System.Data.DbType.Boolean);
                parameters[108].Value = xconf.UsingServiceTax;
                parameters[109] = new Mono.Data.Sqlite.SqliteParameter("@p_serviceTaxType", System.Data.DbType.Boolean);
                parameters[109].Value = xconf.ServiceTaxType;
                parameters[110] = new Mono.Data.Sqlite.SqliteParameter("@p_serviceTaxRule", System.Data.DbType.Int32);
                parameters[110].Value = xconf.ServiceTaxRule;
                // The three IC settings, a document type id, a price line and a payment type id,
                // are each bound as Int32 in slots 111 to 113.
                parameters[111] = new Mono.Data.Sqlite.SqliteParameter("@p_icDocumentTypeId", System.Data.DbType.Int32);
                parameters[111].Value = xconf.ICDocumentTypeId;
                parameters[112] = new Mono.Data.Sqlite.SqliteParameter("@p_icPriceLine", System.Data.DbType.Int32);
                parameters[112].Value = xconf.ICPriceLine;
                parameters[113] = new Mono.Data.Sqlite.SqliteParameter("@p_icPaymentTypeId", System.Data.DbType.Int32);
                parameters[113].Value = xconf.ICPaymentTypeId;
                parameters[114] = new Mono.Data.Sqlite.SqliteParameter("@p_updateNetwork", System.Data.DbType.String);
                parameters[114].Value = xconf.UpdateNetwork;
                parameters[115] = new Mono.Data.Sqlite.SqliteParameter("@p_manualMovementsCashier", System.Data.DbType.Boolean);
                parameters[115].Value = xconf.ManualMovementsCashier;
                parameters[116] = new Mono.Data.Sqlite.SqliteParameter("@p_secoundDefaultCurrency", System.Data.DbType.Int32);
                parameters[116].Value = xconf.SecoundDefaultCurrency;
                parameters[117] = new Mono.Data.Sqlite.SqliteParameter("@p_printByFiles", System.Data.DbType.Boolean);
                parameters[117].Value = xconf.PrintByFiles;
                parameters[118] = new Mono.Data.Sqlite.SqliteParameter("@p_OrderCounterDelivery", System.Data.DbType.Int32);
                parameters[118].Value = xconf.OrderCounterDelivery;
                // Printer21 to Printer23 use the constructor that takes the value directly, so no
                // DbType or Size is set for them here. This differs from Printer1 to Printer20,
                // which are declared as DbType.String with Size 15.
                parameters[119] = new Mono.Data.Sqlite.SqliteParameter("@p_printer21", xconf.Printer21);
                parameters[120] = new Mono.Data.Sqlite.SqliteParameter("@p_printer22", xconf.Printer22);
                parameters[121] = new Mono.Data.Sqlite.SqliteParameter("@p_printer23", xconf.Printer23);
                parameters[122] = new Mono.Data.Sqlite.SqliteParameter("@p_PrintFreePass", System.Data.DbType.Boolean);
                parameters[122].Value = xconf.PrintFreePass;
                parameters[123] = new Mono.Data.Sqlite.SqliteParameter("@p_databaseIdentifier", System.Data.DbType.String);
                // ToString turns DatabaseIdentifier into text before binding, so the column
                // receives its string form. If the property held a null reference, this call would
                // throw, and the catch would log the exception and rethrow it.
                parameters[123].Value = xconf.DatabaseIdentifier.ToString();
                // ExecuteCommand runs only after all 124 slots are filled, so an error while
                // building any parameter stops the method before the database is touched. Its
                // return value is passed back to the caller unchanged.
                return ExecuteCommand(cmdQuery, parameters);
            }
            catch (Exception ex)
            {
                // The exception is logged before it is rethrown, so the failure is recorded even
                // if the caller catches it and carries on. The caller still receives an exception
                // and never a return value.
                Utils.Log.Write(ex);
                throw ex;
            }
        }
    }
}
