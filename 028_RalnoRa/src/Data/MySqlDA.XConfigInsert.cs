/*
 * Writes one configuration record from an XConfigBE entity into the XConfig table with a single
 * parameterized INSERT. The method copies the entity's properties into a fixed array of named
 * MySqlParameter objects, builds the matching column and value lists, and hands both to the
 * class's ExecuteCommand helper. Whatever that helper returns becomes the method's return value.
 * Any exception raised along the way, whether from reading the entity or from the database call,
 * is logged through Log.Write and then thrown again, so callers still see the failure.
 */
using System;
using MySql.Data.MySqlClient;
using MySql.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
	public partial class MySqlDA 
	{
		/// <summary>
		/// Inserts exactly one row per call and does no check for an existing Id. Whether a
		/// duplicate key is rejected depends on the XConfig table itself, and any such database
		/// error reaches the caller through the catch block below. If xconf is null, the first
		/// property read at ps[0] throws before any SQL runs, and that exception takes the same
		/// log-and-rethrow path.
		/// </summary>
		public Int32 XConfigInsert(XConfigBE xconf)
		{
			// Left unassigned on purpose. The try block either assigns it from ExecuteCommand or
			// exits by exception, and the catch always rethrows, so the return statement is only
			// reached after assignment.
			int result;
			try
			{
				#region Parameters

				// The size must equal the number of parameters filled in below, and every index
				// from 0 to 123 is set. Adding a column means enlarging this array and filling the
				// new slot. A slot left unfilled would stay null inside the array passed to
				// ExecuteCommand.
				MySqlParameter[] ps = new MySqlParameter[124];
				
				// Array positions follow the entity's property grouping, not the column order in
				// the SQL text. The statement refers to each value by its @p_ name, so each
				// placeholder only needs a parameter with exactly that name somewhere in the
				// array.
				ps[0] = new MySqlParameter("@p_id", xconf.Id);
				ps[1] = new MySqlParameter("@p_session", xconf.Session);
				ps[2] = new MySqlParameter("@p_sessionDate", xconf.SessionDate);
				ps[3] = new MySqlParameter("@p_invoiceCounter", xconf.InvoiceCounter);
				ps[4] = new MySqlParameter("@p_defaultSerie", xconf.DefaultSerie);
				ps[5] = new MySqlParameter("@p_defaultPaymentType", xconf.DefaultPaymentType);
				ps[6] = new MySqlParameter("@p_salePoint1", xconf.SalePoint1);
				ps[7] = new MySqlParameter("@p_salePoint2", xconf.SalePoint2);
				ps[8] = new MySqlParameter("@p_salePoint3", xconf.SalePoint3);
				ps[9] = new MySqlParameter("@p_salePoint4", xconf.SalePoint4);
				ps[10] = new MySqlParameter("@p_salePoint5", xconf.SalePoint5);
				ps[11] = new MySqlParameter("@p_printer1", xconf.Printer1);
				ps[12] = new MySqlParameter("@p_printer2", xconf.Printer2);
				ps[13] = new MySqlParameter("@p_printer3", xconf.Printer3);
				ps[14] = new MySqlParameter("@p_printer4", xconf.Printer4);
				ps[15] = new MySqlParameter("@p_printer5", xconf.Printer5);
				ps[16] = new MySqlParameter("@p_printer6", xconf.Printer6);
				ps[17] = new MySqlParameter("@p_printer7", xconf.Printer7);
				ps[18] = new MySqlParameter("@p_printer8", xconf.Printer8);
				ps[19] = new MySqlParameter("@p_printer9", xconf.Printer9);
				ps[20] = new MySqlParameter("@p_printer10", xconf.Printer10);
				ps[21] = new MySqlParameter("@p_printer11", xconf.Printer11);
				ps[22] = new MySqlParameter("@p_printer12", xconf.Printer12);
				ps[23] = new MySqlParameter("@p_printer13", xconf.Printer13);
				ps[24] = new MySqlParameter("@p_printer14", xconf.Printer14);
				ps[25] = new MySqlParameter("@p_printer15", xconf.Printer15);
				ps[26] = new MySqlParameter("@p_printer16", xconf.Printer16);
				ps[27] = new MySqlParameter("@p_printer17", xconf.Printer17);
				ps[28] = new MySqlParameter("@p_printer18", xconf.Printer18);
				ps[29] = new MySqlParameter("@p_printer19", xconf.Printer19);
				ps[30] = new MySqlParameter("@p_printer20", xconf.Printer20);
				ps[31] = new MySqlParameter("@p_language1", xconf.Language1);
				ps[32] = new MySqlParameter("@p_languageIcon1", xconf.LanguageIcon1);
				ps[33] = new MySqlParameter("@p_language2", xconf.Language2);
				ps[34] = new MySqlParameter("@p_languageIcon2", xconf.LanguageIcon2);
				ps[35] = new MySqlParameter("@p_language3", xconf.Language3);
				ps[36] = new MySqlParameter("@p_languageIcon3", xconf.LanguageIcon3);
				ps[37] = new MySqlParameter("@p_language4", xconf.Language4);
				ps[38] = new MySqlParameter("@p_languageIcon4", xconf.LanguageIcon4);
				ps[39] = new MySqlParameter("@p_language5", xconf.Language5);
				ps[40] = new MySqlParameter("@p_languageIcon5", xconf.LanguageIcon5);
				// Example of position not mattering: OsDate sits at ps[41], yet it is the fourth
				// column and @p_osDate is the fourth value in the statement. What pairs it with
				// the right column is the matching slot in the SQL lists, not the array index.
				ps[41] = new MySqlParameter("@p_osDate", xconf.OsDate);
				ps[42] = new MySqlParameter("@p_defaultCurrency", xconf.DefaultCurrency);
				ps[43] = new MySqlParameter("@p_signatureHashPT", xconf.SignatureHashPT);
				ps[44] = new MySqlParameter("@p_signatureVersionPT", xconf.SignatureVersionPT);
				ps[45] = new MySqlParameter("@p_orderCounter", xconf.OrderCounter);
				ps[46] = new MySqlParameter("@p_subtotalCounter", xconf.SubTotalCounter);
				ps[47] = new MySqlParameter("@p_updateScript", xconf.UpdateScript);
				ps[48] = new MySqlParameter("@p_signatureHashSubPT", xconf.SignatureHashSubPT);
				ps[49] = new MySqlParameter("@p_shift", xconf.Shift);
				ps[50] = new MySqlParameter("@p_closedMondays", xconf.ClosedMondays);
				ps[51] = new MySqlParameter("@p_closedTuesdays", xconf.ClosedTuesdays);
				ps[52] = new MySqlParameter("@p_closedWednesdays", xconf.ClosedWednesdays);
				ps[53] = new MySqlParameter("@p_closedThursdays", xconf.ClosedThursdays);
				ps[54] = new MySqlParameter("@p_closedFridays", xconf.ClosedFridays);
				ps[55] = new MySqlParameter("@p_closedSaturdays", xconf.ClosedSaturdays);
				ps[56] = new MySqlParameter("@p_closedSundays", xconf.ClosedSundays);
				ps[57] = new MySqlParameter("@p_closeDayCashier", xconf.CloseDayCashier);
				ps[58] = new MySqlParameter("@p_closeDaySendEmail", xconf.CloseDaySendEmail);
				ps[59] = new MySqlParameter("@p_signatureHashManualPT", xconf.SignatureHashManualPT);
				ps[60] = new MySqlParameter("@p_manualInvoiceCounter", xconf.ManualInvoiceCounter);
				ps[61] = new MySqlParameter("@p_lastSessionClose", xconf.LastSessionClose);
				ps[62] = new MySqlParameter("@p_autoCloseSession", xconf.AutoCloseSession);
				ps[63] = new MySqlParameter("@p_autoCloseTime", xconf.AutoCloseTime);
				ps[64] = new MySqlParameter("@p_famiXAlphaSort", xconf.FamixAlphaSort);
				ps[65] = new MySqlParameter("@p_customerFields", xconf.CustomerFields);
				ps[66] = new MySqlParameter("@p_businessDataGlobal", xconf.BusinessDataGlobal);
				ps[67] = new MySqlParameter("@p_userPasswordRequired", xconf.UserPasswordRequired);
				ps[68] = new MySqlParameter("@p_changeCustomerData", xconf.ChangeCustomerData);
				ps[69] = new MySqlParameter("@p_serviceTxtTax", xconf.ServiceTxtTax);
				ps[70] = new MySqlParameter("@p_salesManLine", xconf.SalesManLine);
				ps[71] = new MySqlParameter("@p_cardPrefix", xconf.CardPrefix);
				ps[72] = new MySqlParameter("@p_itemPrefix", xconf.ItemPrefix);
				ps[73] = new MySqlParameter("@p_transactionHistory", xconf.TransactionHistory);
				// OpenTablesOnce and the next parameter, InitializedCardsOnly, are always written
				// as false. Nothing on the entity affects them, so whatever the caller sets for
				// those settings is not stored by this insert.
				ps[74] = new MySqlParameter("@p_openTablesOnce", false);
				ps[75] = new MySqlParameter("@p_initializedCardsOnly", false);
				ps[76] = new MySqlParameter("@p_serieCardsOnly", xconf.SerieCardsOnly);
				ps[77] = new MySqlParameter("@p_customerLineDiscount", xconf.CustomerLineDiscount);
				ps[78] = new MySqlParameter("@p_fixOffer", xconf.FixOffer);
				ps[79] = new MySqlParameter("@p_maxOfferQty", xconf.MaxOfferQty);
				ps[80] = new MySqlParameter("@p_deliveryTaxesGroupId", xconf.DeliveryTaxesGroupId);
				ps[81] = new MySqlParameter("@p_taxCountryRegion", xconf.TaxCountryRegion);
				ps[82] = new MySqlParameter("@p_businessModel", xconf.BizModel);
				ps[83] = new MySqlParameter("@p_resetOrderCounter", xconf.ResetOrderCounter);
				ps[84] = new MySqlParameter("@p_askNumberPersons", xconf.AskNumberPersons);
				ps[85] = new MySqlParameter("@p_holdingTax", xconf.HoldingTax);
				ps[86] = new MySqlParameter("@p_ordersById", xconf.OrdersById);
				ps[87] = new MySqlParameter("@p_version", xconf.Version);
				ps[88] = new MySqlParameter("@p_exclusiveBoards", xconf.ExclusiveBoards);
				// SyncStamp is not taken from the entity. It is the local machine time at the
				// moment the parameters are built, so every inserted row is stamped with its
				// insert time regardless of what the caller holds.
				ps[89] = new MySqlParameter("@p_syncStamp", DateTime.Now);
				ps[90] = new MySqlParameter("@p_usernameAT", xconf.UsernameAT);
				ps[91] = new MySqlParameter("@p_passwordAT", xconf.PasswordAT);
				ps[92] = new MySqlParameter("@p_useTransportationWS", xconf.UseTransportationWS);
				ps[93] = new MySqlParameter("@p_lockAfterSCONTA", xconf.LockAfterSCONTA);
				ps[94] = new MySqlParameter("@p_companyID", xconf.CompanyID);
				ps[95] = new MySqlParameter("@p_updateLocation", xconf.UpdateLocation);
				ps[96] = new MySqlParameter("@p_updateUser", xconf.UpdateUser);
				ps[97] = new MySqlParameter("@p_updatePass", xconf.UpdatePass);
				ps[98] = new MySqlParameter("@p_cloakIni", xconf.CloakIni);
				ps[99] = new MySqlParameter("@p_cloakEnd", xconf.CloakEnd);
				ps[100] = new MySqlParameter("@p_cloakIsExtra", xconf.CloakIsExtra);
				ps[101] = new MySqlParameter("@p_cancelRequestByBar", xconf.CancelRequestByBar);
				ps[102] = new MySqlParameter("@p_onlineStock", xconf.OnlineStock);
				ps[103] = new MySqlParameter("@p_searchByGlassButton", xconf.SearchByGlassButton);
				ps[104] = new MySqlParameter("@p_serviceTxTaxesId", xconf.ServiceTxTaxesId);
				ps[105] = new MySqlParameter("@p_cashVatRegime", xconf.CashVatRegime);
				ps[106] = new MySqlParameter("@p_deliveryServiceTax", xconf.DeliveryServiceTax);
				ps[107] = new MySqlParameter("@p_regionId", xconf.RegionId);
				// Printer21 to Printer23 are bound here, well apart from Printer1 to Printer20,
				// and they appear in their own later group in the SQL lists too. When adding
				// printers, both the array and both SQL lists have to be extended.
				ps[108] = new MySqlParameter("@p_printer21", xconf.Printer21);
				ps[109] = new MySqlParameter("@p_printer22", xconf.Printer22);
				ps[110] = new MySqlParameter("@p_printer23", xconf.Printer23);
				ps[111] = new MySqlParameter("@p_serviceTaxAfterDiscount", xconf.ServiceTaxAfterDiscount);
				ps[112] = new MySqlParameter("@p_usingServiceTax", xconf.UsingServiceTax);
				ps[113] = new MySqlParameter("@p_serviceTaxType", xconf.ServiceTaxType);
				ps[114] = new MySqlParameter("@p_serviceTaxRule", xconf.ServiceTaxRule);
				ps[115] = new MySqlParameter("@p_iCDocumentTypeId", xconf.ICDocumentTypeId);
				ps[116] = new MySqlParameter("@p_iCPriceLine", xconf.ICPriceLine);
				ps[117] = new MySqlParameter("@p_iCPaymentTypeId", xconf.ICPaymentTypeId);
				// UpdateNetwork is bound at ps[118], but in the SQL it closes the CloakIni line,
				// before Printer21, in both the column list and the value list. Its column and its
				// placeholder occupy the same position in the two lists, which is what keeps the
				// pairing correct.
				ps[118] = new MySqlParameter("@p_updateNetwork", xconf.UpdateNetwork);
				ps[119] = new MySqlParameter("@p_manualMovementsCashier", xconf.ManualMovementsCashier);
				ps[120] = new MySqlParameter("@p_secoundDefaultCurrency", xconf.SecoundDefaultCurrency);
				ps[121] = new MySqlParameter("@p_printbyfiles", xconf.PrintByFiles);
				ps[122] = new MySqlParameter("@p_OrderCounterDelivery", xconf.OrderCounterDelivery);
				ps[123] = new MySqlParameter("@p_PrintFreePass", xconf.PrintFreePass);

				#endregion
				// The column list and the value list must have the same length and the same order,
				// because the INSERT pairs them by position. For example, the fifth column,
				// InvoiceCounter, takes the fifth value, @p_invoiceCounter. Shifting one list
				// without the other would write values into the wrong columns, or make the
				// statement fail if the counts differ. Only parameter values are sent separately;
				// no entity data is concatenated into this text.
				string sql = @"Insert into XConfig(
                Id, Session, SessionDate, OsDate, InvoiceCounter, SubTotalCounter, DefaultSerie, DefaultPaymentType, DefaultCurrency, SalePoint1, SalePoint2, SalePoint3
                , SalePoint4, SalePoint5, Printer1, Printer2, Printer3, Printer4, Printer5, Printer6, Printer7, Printer8
                , Printer9, Printer10, Printer11, Printer12, Printer13, Printer14, Printer15, Printer16, Printer17, Printer18
                , Printer19, Printer20, Language1, LanguageIcon1, Language2, LanguageIcon2, Language3, LanguageIcon3, Language4
                , LanguageIcon4, Language5, LanguageIcon5, SignatureHashPT, SignatureVersionPT, OrderCounter, UpdateScript, SignatureHashSubPT, Shift 
                , ClosedMondays, ClosedTuesdays, ClosedWednesdays, ClosedThursdays, ClosedFridays, ClosedSaturdays, ClosedSundays, CloseDayCashier, CloseDaySendEmail
                , SignatureHashManualPT, ManualInvoiceCounter, LastSessionClose 
                , AutoCloseSession, AutoCloseTime, FamiXAlphaSort, CustomerFields, BusinessDataGlobal, UserPasswordRequired, ChangeCustomerData, ServiceTxtTax, SalesManLine 
                , CardPrefix, ItemPrefix, TransactionHistory, OpenTablesOnce, InitializedCardsOnly 
                , SerieCardsOnly, CustomerLineDiscount, FixOffer, MaxOfferQty, DeliveryTaxesGroupId, TaxCountryRegion, BusinessModel, ResetOrderCounter, AskNumberPersons, HoldingTax, OrdersById, Version, ExclusiveBoards 
                , SyncStamp,UsernameAT, PasswordAT, UseTransportationWS, LockAfterSCONTA, CompanyID, UpdateLocation, UpdateUser, UpdatePass 
                , CloakIni, CloakEnd, CloakIsExtra, CancelRequestByBar, OnlineStock, SearchByGlassButton, ServiceTxTaxesId, CashVatRegime, DeliveryServiceTax, RegionId, UpdateNetwork 
                , Printer21, Printer22, Printer23, ServiceTaxAfterDiscount, UsingServiceTax, ServiceTaxType, ServiceTaxRule, ICDocumentTypeId, ICPriceLine, ICPaymentTypeId 
                , ManualMovementsCashier 
                , SecoundDefaultCurrency, PrintByFiles, OrderCounterDelivery, PrintFreePass )
values(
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
    , @p_cardPrefix, @p_itemPrefix, @p_transactionHistory, @p_openTablesOnce, @p_initializedCardsOnly, @p_serieCardsOnly, @p_customerLineDiscount
    , @p_fixOffer, @p_maxOfferQty, @p_deliveryTaxesGroupId, @p_taxCountryRegion, @p_businessModel, @p_resetOrderCounter, @p_askNumberPersons, @p_holdingTax, @p_ordersById, @p_version, @p_exclusiveBoards 
    , @p_syncStamp, @p_usernameAT, @p_passwordAT, @p_useTransportationWS, @p_lockAfterSCONTA, @p_companyID, @p_updateLocation, @p_updateUser, @p_updatePass 
    , @p_cloakIni, @p_cloakEnd, @p_cloakIsExtra, @p_cancelRequestByBar, @p_onlineStock, @p_searchByGlassButton, @p_serviceTxTaxesId, @p_cashVatRegime, @p_deliveryServiceTax, @p_regionId, @p_updateNetwork 
    , @p_printer21, @p_printer22, @p_printer23, @p_serviceTaxAfterDiscount, @p_usingServiceTax, @p_serviceTaxType, @p_serviceTaxRule, @p_iCDocumentTypeId, @p_iCPriceLine, @p_iCPaymentTypeId 
    , @p_manualMovementsCashier 
    , @p_secoundDefaultCurrency, @p_printbyfiles, @p_OrderCounterDelivery, @p_PrintFreePass );";
				// Runs the statement with the parameter array. The returned integer is passed back
				// to the caller unchanged; its meaning is defined by ExecuteCommand.
				result = ExecuteCommand(sql, ps);
			}
			catch (Exception ex)
			{
				// Logging happens before the rethrow, so a failed insert is recorded even if the
				// caller swallows the exception. No partial result is returned, and nothing is
				// retried here.
				Log.Write(ex);
				throw ex;
			}
			// Reached only when ExecuteCommand returned normally; its value is returned as is.
			return result;
		}

	}
}
