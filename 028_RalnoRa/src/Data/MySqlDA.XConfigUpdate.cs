/*
 * Writes and removes the XConfig row identified by an entity's Id, as part of the MySqlDA
 * data-access class. XConfigUpdate copies the entity's properties into a fixed array of named
 * MySqlParameter objects and pairs them with one parameterised UPDATE statement. XConfigDelete
 * does the same with a one-parameter DELETE. Both pass their SQL and parameters to ExecuteCommand,
 * log any exception through Utils.Log.Write, rethrow it, and otherwise return the integer that
 * ExecuteCommand yields. No state is kept between calls, because each call builds its own SQL text
 * and parameter array.
 */
using System;
using System.Configuration.Assemblies;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using MySql.Data.MySqlClient;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
	public partial class MySqlDA
	{
		#region XConfig

		/// <summary>
		/// Overwrites every column named in the SET list of the XConfig row whose Id equals
		/// xconf.Id, all in one statement. A caller that fills only some properties of an XConfigBE
		/// therefore writes the rest back as whatever the object holds, such as type defaults. If
		/// xconf is null, the first property read throws a NullReferenceException, which the catch
		/// logs and rethrows.
		/// </summary>
		public int XConfigUpdate (XConfigBE xconf) 
		{
			// Sized for exactly the values bound below, indices 0 through 123. To add a column,
			// grow this length and fill the new slot. Assigning parameters[124] without growing
			// the array throws IndexOutOfRangeException.
			MySqlParameter[] parameters = new MySqlParameter[124];
			
			// Values reach the statement only through @p_ placeholders, never through string
			// concatenation. Each SET target pairs with a parameter created by name below. The
			// order of the array does not follow the column order in this text, because named
			// placeholders are matched by name rather than by position. Whitespace and line breaks
			// inside the verbatim string do not affect the SQL.
			string sql = @"Update XConfig                                                   Set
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
                        , AutoCloseSession = @p_autoCloseSession, AutoCloseTime = @p_autoCloseTime 
                        , FamiXAlphaSort = @p_famiXAlphaSort, CustomerFields = @p_customerFields
                        , BusinessDataGlobal = @p_businessDataGlobal, UserPasswordRequired = @p_userPasswordRequired, ChangeCustomerData = @p_changeCustomerData, ServiceTxtTax = @p_serviceTxtTax, SalesManLine = @p_salesManLine 
                        , CardPrefix = @p_cardPrefix, ItemPrefix = @p_itemPrefix, TransactionHistory = @p_transactionHistory, OpenTablesOnce = @p_openTablesOnce 
                        , InitializedCardsOnly = @p_initializedCardsOnly, SerieCardsOnly = @p_serieCardsOnly, CustomerLineDiscount = @p_customerLineDiscount, FixOffer = @p_fixOffer, MaxOfferQty = @p_maxOfferQty, DeliveryTaxesGroupId = @p_deliveryTaxesGroupId 
                        , TaxCountryRegion = @p_taxCountryRegion, BusinessModel = @p_businessModel, ResetOrderCounter = @p_resetOrderCounter 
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
                        , PrintFreePass = @p_PrintFreePass 
				    Where 
                        Id = @p_id;";
            
			// Declared outside the try so the value assigned on success can be returned after the
			// block. Definite assignment holds because the catch always ends in a throw.
			int result;
			try {
				// The UPDATE does not change Id; it only selects the row in the WHERE clause. An
				// Id with no matching row leaves the table unchanged.
				parameters[0] = new MySqlParameter("@p_id", xconf.Id);
				parameters[1] = new MySqlParameter("@p_session", xconf.Session);
				parameters[2] = new MySqlParameter("@p_sessionDate", xconf.SessionDate);
				// The counters bound here and below (InvoiceCounter, OrderCounter,
				// SubTotalCounter, ManualInvoiceCounter, OrderCounterDelivery) are not incremented
				// by this method. Each stored value becomes exactly the value the entity carries.
				parameters[3] = new MySqlParameter("@p_invoiceCounter", xconf.InvoiceCounter);
				parameters[4] = new MySqlParameter("@p_defaultSerie", xconf.DefaultSerie);
				parameters[5] = new MySqlParameter("@p_defaultPaymentType", xconf.DefaultPaymentType);
				parameters[6] = new MySqlParameter("@p_salePoint1", xconf.SalePoint1);
				parameters[7] = new MySqlParameter("@p_salePoint2", xconf.SalePoint2);
				parameters[8] = new MySqlParameter("@p_salePoint3", xconf.SalePoint3);
				parameters[9] = new MySqlParameter("@p_salePoint4", xconf.SalePoint4);
				parameters[10] = new MySqlParameter("@p_salePoint5", xconf.SalePoint5);
				parameters[11] = new MySqlParameter("@p_printer1", xconf.Printer1);
				parameters[12] = new MySqlParameter("@p_printer2", xconf.Printer2);
				parameters[13] = new MySqlParameter("@p_printer3", xconf.Printer3);
				parameters[14] = new MySqlParameter("@p_printer4", xconf.Printer4);
				parameters[15] = new MySqlParameter("@p_printer5", xconf.Printer5);
				parameters[16] = new MySqlParameter("@p_printer6", xconf.Printer6);
				parameters[17] = new MySqlParameter("@p_printer7", xconf.Printer7);
				parameters[18] = new MySqlParameter("@p_printer8", xconf.Printer8);
				parameters[19] = new MySqlParameter("@p_printer9", xconf.Printer9);
				parameters[20] = new MySqlParameter("@p_printer10", xconf.Printer10);
				parameters[21] = new MySqlParameter("@p_printer11", xconf.Printer11);
				parameters[22] = new MySqlParameter("@p_printer12", xconf.Printer12);
				parameters[23] = new MySqlParameter("@p_printer13", xconf.Printer13);
				parameters[24] = new MySqlParameter("@p_printer14", xconf.Printer14);
				parameters[25] = new MySqlParameter("@p_printer15", xconf.Printer15);
				parameters[26] = new MySqlParameter("@p_printer16", xconf.Printer16);
				parameters[27] = new MySqlParameter("@p_printer17", xconf.Printer17);
				parameters[28] = new MySqlParameter("@p_printer18", xconf.Printer18);
				parameters[29] = new MySqlParameter("@p_printer19", xconf.Printer19);
				parameters[30] = new MySqlParameter("@p_printer20", xconf.Printer20);
				parameters[31] = new MySqlParameter("@p_language1", xconf.Language1);
				parameters[32] = new MySqlParameter("@p_languageIcon1", xconf.LanguageIcon1);
				parameters[33] = new MySqlParameter("@p_language2", xconf.Language2);
				parameters[34] = new MySqlParameter("@p_languageIcon2", xconf.LanguageIcon2);
				parameters[35] = new MySqlParameter("@p_language3", xconf.Language3);
				parameters[36] = new MySqlParameter("@p_languageIcon3", xconf.LanguageIcon3);
				parameters[37] = new MySqlParameter("@p_language4", xconf.Language4);
				parameters[38] = new MySqlParameter("@p_languageIcon4", xconf.LanguageIcon4);
				parameters[39] = new MySqlParameter("@p_language5", xconf.Language5);
				parameters[40] = new MySqlParameter("@p_languageIcon5", xconf.LanguageIcon5);
				parameters[41] = new MySqlParameter("@p_osDate", xconf.OsDate);
				parameters[42] = new MySqlParameter("@p_defaultCurrency", xconf.DefaultCurrency);
				parameters[43] = new MySqlParameter("@p_signatureHashPT", xconf.SignatureHashPT);
				parameters[44] = new MySqlParameter("@p_signatureVersionPT", xconf.SignatureVersionPT);
				parameters[45] = new MySqlParameter("@p_orderCounter", xconf.OrderCounter);
				// The entity property is spelled SubTotalCounter while the column and placeholder
				// use subtotalCounter, so the link between them exists only in this line.
				parameters[46] = new MySqlParameter("@p_subtotalCounter", xconf.SubTotalCounter);
				parameters[47] = new MySqlParameter("@p_updateScript", xconf.UpdateScript);
				parameters[48] = new MySqlParameter("@p_signatureHashSubPT", xconf.SignatureHashSubPT);
				parameters[49] = new MySqlParameter("@p_shift", xconf.Shift);
				parameters[50] = new MySqlParameter("@p_closedMondays", xconf.ClosedMondays);
				parameters[51] = new MySqlParameter("@p_closedTuesdays", xconf.ClosedTuesdays);
				parameters[52] = new MySqlParameter("@p_closedWednesdays", xconf.ClosedWednesdays);
				parameters[53] = new MySqlParameter("@p_closedThursdays", xconf.ClosedThursdays);
				parameters[54] = new MySqlParameter("@p_closedFridays", xconf.ClosedFridays);
				parameters[55] = new MySqlParameter("@p_closedSaturdays", xconf.ClosedSaturdays);
				parameters[56] = new MySqlParameter("@p_closedSundays", xconf.ClosedSundays);
				parameters[57] = new MySqlParameter("@p_closeDayCashier", xconf.CloseDayCashier);
				parameters[58] = new MySqlParameter("@p_closeDaySendEmail", xconf.CloseDaySendEmail);
				parameters[59] = new MySqlParameter("@p_signatureHashManualPT", xconf.SignatureHashManualPT);
				parameters[60] = new MySqlParameter("@p_manualInvoiceCounter", xconf.ManualInvoiceCounter);
				parameters[61] = new MySqlParameter("@p_lastSessionClose", xconf.LastSessionClose);
				parameters[62] = new MySqlParameter("@p_autoCloseSession", xconf.AutoCloseSession);
				parameters[63] = new MySqlParameter("@p_autoCloseTime", xconf.AutoCloseTime);
				// The property is FamixAlphaSort while the SQL uses FamiXAlphaSort; this line is
				// the only place the two are tied together.
				parameters[64] = new MySqlParameter("@p_famiXAlphaSort", xconf.FamixAlphaSort);
				parameters[65] = new MySqlParameter("@p_customerFields", xconf.CustomerFields);
				parameters[66] = new MySqlParameter("@p_businessDataGlobal", xconf.BusinessDataGlobal);
				parameters[67] = new MySqlParameter("@p_userPasswordRequired", xconf.UserPasswordRequired);
				parameters[68] = new MySqlParameter("@p_changeCustomerData", xconf.ChangeCustomerData);
				parameters[69] = new MySqlParameter("@p_serviceTxtTax", xconf.ServiceTxtTax);
				parameters[70] = new MySqlParameter("@p_salesManLine", xconf.SalesManLine);
				parameters[71] = new MySqlParameter("@p_cardPrefix", xconf.CardPrefix);
				parameters[72] = new MySqlParameter("@p_itemPrefix", xconf.ItemPrefix);
				parameters[73] = new MySqlParameter("@p_transactionHistory", xconf.TransactionHistory);
				// OpenTablesOnce and InitializedCardsOnly are bound to the constant false, not to
				// entity properties. Every update therefore stores false in both columns, whatever
				// the entity holds.
				parameters[74] = new MySqlParameter("@p_openTablesOnce", false);
				parameters[75] = new MySqlParameter("@p_initializedCardsOnly", false);
				parameters[76] = new MySqlParameter("@p_serieCardsOnly", xconf.SerieCardsOnly);
				parameters[77] = new MySqlParameter("@p_customerLineDiscount", xconf.CustomerLineDiscount);
				parameters[78] = new MySqlParameter("@p_fixOffer", xconf.FixOffer);
				parameters[79] = new MySqlParameter("@p_maxOfferQty", xconf.MaxOfferQty);
				parameters[80] = new MySqlParameter("@p_deliveryTaxesGroupId", xconf.DeliveryTaxesGroupId);
				parameters[81] = new MySqlParameter("@p_taxCountryRegion", xconf.TaxCountryRegion);
				// The BusinessModel column is filled from the property named BizModel, not from a
				// property matching the column name.
				parameters[82] = new MySqlParameter("@p_businessModel", xconf.BizModel);
				parameters[83] = new MySqlParameter("@p_resetOrderCounter", xconf.ResetOrderCounter);
				parameters[84] = new MySqlParameter("@p_askNumberPersons", xconf.AskNumberPersons);
				parameters[85] = new MySqlParameter("@p_holdingTax", xconf.HoldingTax);
				parameters[86] = new MySqlParameter("@p_ordersById", xconf.OrdersById);
				parameters[87] = new MySqlParameter("@p_version", xconf.Version);
				parameters[88] = new MySqlParameter("@p_exclusiveBoards", xconf.ExclusiveBoards);
				// SyncStamp comes from the local clock via DateTime.Now at the moment the
				// parameters are built, not from the entity. Every successful update refreshes it,
				// even when no other value changed.
				parameters[89] = new MySqlParameter("@p_syncStamp", System.DateTime.Now);
				parameters[90] = new MySqlParameter("@p_usernameAT", xconf.UsernameAT);
				// PasswordAT, and UpdatePass further down, are bound exactly as the entity
				// supplies them, so the columns store the caller's values unchanged.
				parameters[91] = new MySqlParameter("@p_passwordAT", xconf.PasswordAT);
				parameters[92] = new MySqlParameter("@p_useTransportationWS", xconf.UseTransportationWS);
				parameters[93] = new MySqlParameter("@p_lockAfterSCONTA", xconf.LockAfterSCONTA);
				parameters[94] = new MySqlParameter("@p_companyID", xconf.CompanyID);
				parameters[95] = new MySqlParameter("@p_updateLocation", xconf.UpdateLocation);
				parameters[96] = new MySqlParameter("@p_updateUser", xconf.UpdateUser);
				parameters[97] = new MySqlParameter("@p_updatePass", xconf.UpdatePass);
				parameters[98] = new MySqlParameter("@p_cloakIni", xconf.CloakIni);
				parameters[99] = new MySqlParameter("@p_cloakEnd", xconf.CloakEnd);
				parameters[100] = new MySqlParameter("@p_cloakIsExtra", xconf.CloakIsExtra);
				parameters[101] = new MySqlParameter("@p_cancelRequestByBar", xconf.CancelRequestByBar);
				parameters[102] = new MySqlParameter("@p_onlineStock", xconf.OnlineStock);
				parameters[103] = new MySqlParameter("@p_searchByGlassButton", xconf.SearchByGlassButton);
				parameters[104] = new MySqlParameter("@p_serviceTxTaxesId", xconf.ServiceTxTaxesId);
				parameters[105] = new MySqlParameter("@p_cashVatRegime",xconf.CashVatRegime);
				parameters[106] = new MySqlParameter("@p_deliveryServiceTax",xconf.DeliveryServiceTax);
				parameters[107] = new MySqlParameter("@p_regionId",xconf.RegionId);
				parameters[108] = new MySqlParameter("@p_updateNetwork", xconf.UpdateNetwork);
				// Printer21 to Printer23 sit near the end of the array although the SET list
				// places them in the middle of the statement. Because placeholders are matched by
				// name, their position in the array has no effect.
				parameters[109] = new MySqlParameter("@p_printer21", xconf.Printer21);
				parameters[110] = new MySqlParameter("@p_printer22", xconf.Printer22);
				parameters[111] = new MySqlParameter("@p_printer23", xconf.Printer23);
				parameters[112] = new MySqlParameter("@p_serviceTaxAfterDiscount", xconf.ServiceTaxAfterDiscount);
				parameters[113] = new MySqlParameter("@p_usingServiceTax", xconf.UsingServiceTax);
				parameters[114] = new MySqlParameter("@p_serviceTaxType", xconf.ServiceTaxType);
				parameters[115] = new MySqlParameter("@p_serviceTaxRule", xconf.ServiceTaxRule);
				parameters[116] = new MySqlParameter("@p_iCDocumentTypeId", xconf.ICDocumentTypeId);
				parameters[117] = new MySqlParameter("@p_iCPriceLine", xconf.ICPriceLine);
				parameters[118] = new MySqlParameter("@p_iCPaymentTypeId", xconf.ICPaymentTypeId);
				parameters[119] = new MySqlParameter("@p_manualMovementsCashier", xconf.ManualMovementsCashier);
				parameters[120] = new MySqlParameter("@p_secoundDefaultCurrency", xconf.SecoundDefaultCurrency);
				parameters[121] = new MySqlParameter("@p_printbyfiles", xconf.PrintByFiles);
				parameters[122] = new MySqlParameter("@p_OrderCounterDelivery", xconf.OrderCounterDelivery);
				// PrintFreePass fills the last slot, index 123, so a new parameter goes at index
				// 124 after the array has been enlarged.
				parameters[123] = new MySqlParameter("@p_PrintFreePass", xconf.PrintFreePass);

				// Runs the statement with every bound value in one call and keeps its integer
				// result to return after the try block.
				result = ExecuteCommand(sql, parameters);
			} catch (Exception e) {
				// Any failure reaches this handler, whether it is a null xconf, a bad array index
				// or an error raised while executing. Each one is written to the log before being
				// thrown again, so callers still receive the exception and no result is returned.
				Utils.Log.Write(e);
				throw e;
			}
			// Reached only when ExecuteCommand completed without throwing.
			return result;
		}

		/// <summary>
		/// Removes the XConfig row whose Id equals xconf.Id. No other property of the entity is
		/// read, so an XConfigBE carrying only its Id is enough. A null xconf throws inside the
		/// try, and the exception is logged and rethrown.
		/// </summary>
		public int XConfigDelete (XConfigBE xconf) 
		{
			// One slot for the single @p_id placeholder in the DELETE.
			MySqlParameter[] parameters = new MySqlParameter[1];
			
			// Only the Id restricts the DELETE. Every row sharing that Id is removed, and an Id
			// with no match removes nothing.
			string sql = @"Delete from XConfig                                                  Where
                        Id = @p_id;";
			
			// Declared before the try for the same reason as in XConfigUpdate: the catch always
			// rethrows, so the value is only read after a successful execution.
			int result;
			try {
				parameters[0] = new MySqlParameter("@p_id", xconf.Id);

				// Executes the DELETE and keeps the integer that ExecuteCommand returns.
				result = ExecuteCommand(sql, parameters);
			} catch (Exception e) {
				// Uses the same log-then-rethrow handling as XConfigUpdate, so a failed delete is
				// both recorded and propagated to the caller.
				Utils.Log.Write(e);
				throw e;
			}
			// Returns the integer from ExecuteCommand as is; the method adds no interpretation of
			// its own.
			return result;
		}

		#endregion
	}
}
