/*
 * Checks a MySQL server's settings and the configured login against fixed rules, and writes
 * document header rows into a table chosen by the caller. The three check methods read version
 * numbers and server variables from _mysqlConfigurationDictionary, so that dictionary must be
 * filled before they are called. Each check reports a problem by throwing a specific exception,
 * and wraps any other failure in UnableToCheckMySQLServerConfigurationException.
 * DocumentHeaderInsert first stores the header's payment details, then inserts the header through
 * ExecuteCommand, and calls DeleteInvoiceDetailsHeadersList if any step fails.
 */
using System;
using RalnoRa.Utils;
using MySql.Data.MySqlClient;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Exceptions;

namespace RalnoRa.Data
{
	public partial class MySqlDA
	{
		/// <summary>
		/// Runs blocking checks in a fixed order, so the first failing rule decides which exception
		/// is thrown. For example, version 5.1 with have_innodb "NO" raises the InnoDB exception,
		/// not the version one. Version 5.4 with InnoDB and lower_case_table_names "1" reaches the
		/// version rule and fails, and 5.5 passes all four rules.
		/// </summary>
		public void MySqlConfigurationCriticalCheck()
		{
			try
			{
				// The InnoDB rule applies only to major version 5 with minor 5 or lower. Newer
				// servers are not checked for have_innodb; the value is compared
				// case-insensitively by upper-casing it.
				if (Convert.ToInt32(_mysqlConfigurationDictionary["version_major"]) == 5 && Convert.ToInt32(_mysqlConfigurationDictionary["version_minor"]) <= 5 &&
					_mysqlConfigurationDictionary["have_innodb"].ToUpper() != "YES")
				{
					throw new MySqlServerInnoDbException();
				}

				// This rule runs before the version rules, so a 4.x server whose
				// lower_case_table_names is not exactly the string "1" gets this exception rather
				// than the version one.
				if (_mysqlConfigurationDictionary["lower_case_table_names"] != "1")
				{
					throw new MySqlServerLowerCaseTableNamesException();
				}

				// Major versions below 5 are rejected outright, whatever their minor number.
				if (Convert.ToInt32(_mysqlConfigurationDictionary["version_major"]) < 5)
				{
					throw new MySqlServerInvalidVersionException();
				}

				// Within major 5, minor versions 0 to 4 are rejected, leaving 5.5 as the lowest
				// accepted version.
				if (Convert.ToInt32(_mysqlConfigurationDictionary["version_major"]) == 5 && Convert.ToInt32(_mysqlConfigurationDictionary["version_minor"]) < 5)
				{
					throw new MySqlServerInvalidVersionException();
				}
			}
			catch (MySqlServerInnoDbException)
			{
				throw;
			}
			catch (MySqlServerLowerCaseTableNamesException)
			{
				throw;
			}
			catch (MySqlServerInvalidVersionException)
			{
				throw;
			}
			catch (Exception exception)
			{
				Log.Write(exception);
				throw new UnableToCheckMySQLServerConfigurationException();
			}
		}

		/// <summary>
		/// Flags versions that pass the critical check but are not preferred. Worked cases: 5.5 and
		/// 5.6 pass; 5.7 fails the first rule; 8.0 fails the second rule because its major version
		/// is neither 5 nor 10; 10.2 fails the third rule; 10.1 passes.
		/// </summary>
		public void MySqlConfigurationWarningCheck()
		{
			try
			{
				if (Convert.ToInt32(_mysqlConfigurationDictionary["version_major"]) == 5 && Convert.ToInt32(_mysqlConfigurationDictionary["version_minor"]) > 6)
				{
					throw new MySqlServerNotRecommendedVersion();
				}

				// Any major version other than 5 or 10 is flagged, which covers every newer
				// release line.
				if (Convert.ToInt32(_mysqlConfigurationDictionary["version_major"]) != 5 &&
					Convert.ToInt32(_mysqlConfigurationDictionary["version_major"]) != 10)
				{
					throw new MySqlServerNotRecommendedVersion();
				}

				// For major 10 only minor 1 is accepted.
				if (Convert.ToInt32(_mysqlConfigurationDictionary["version_major"]) == 10 && Convert.ToInt32(_mysqlConfigurationDictionary["version_minor"]) != 1)
				{
					throw new MySqlServerNotRecommendedVersion();
				}
			}
			catch (MySqlServerNotRecommendedVersion)
			{
				throw;
			}
			catch (Exception)
			{
				throw new UnableToCheckMySQLServerConfigurationException();
			}
		}

		/// <summary>
		/// Throws MySqlServerUserWarningException when the configured user name and password both
		/// equal a fixed pair of values. Any other combination, including an empty or null user
		/// name, passes.
		/// </summary>
		public void MySqlConfigurationUserCheck()
		{
			try
			{
				if (!string.IsNullOrEmpty(_userName) && _userName == "root" && _password == "xd")
				{
					throw new MySqlServerUserWarningException();
				}
			}
			catch (MySqlServerUserWarningException)
			{
				throw;
			}
			catch (Exception)
			{
				throw new UnableToCheckMySQLServerConfigurationException();
			}
		}

		/// <summary>
		/// Inserts one document header into dataTable and returns whatever ExecuteCommand returns
		/// for that statement. dataTable is concatenated into the SQL text as the target table
		/// name, because table names cannot be bound as parameters.
		/// </summary>
		public int DocumentHeaderInsert(DocumentHeaderBE documentHeader, string dataTable)
		{
			// The array size must equal the number of assignments below. If a column is added, the
			// array must grow too, otherwise the extra assignment throws IndexOutOfRangeException.
			MySqlParameter[] parameters = new MySqlParameter[80];

			// The values list uses named placeholders. Each one is matched to a MySqlParameter by
			// name, not by position, which is why the array below can follow a different order
			// from the column list.
			string sql = "Insert into " + dataTable + @"
					(
					Terminal, Session, Shift, SaleZoneAreaObjectId, SerieId, Number, TotalCustomers, OsDate, CreationDate, CreationUserId
					, CloseUserId, CloseDate, EntityKeyId, EntityDescription, EntityAddress, EntityPostalCode, EntityCity
					, EntityState, EntityVat, CurrencyId, CurrencyRate, Discount, DiscountValue, RoundValue, TotalIncome, TotalTaxes
					, TotalDiscounts, Total, PaymentType, DocumentCopy, Deleted, SignatureHashPT, SignatureVersionPT, SignatureStampPT, NumDocCX, SubTotalReference, DocReference 
					, DocumentTypeId, IdShop, DueDate, LoadPlaceDate, UnloadPlaceDate, LoadPlaceDescription, UnloadPlaceDescription, CarrierDescription, Obs, NumberPersons 
					, HoldingTaxValue, TotalHoldingTaxes, DueValue, ATDocCodeId, StatusReason, EmissionReason, NumberCopies, PaymentModeId, PaymentDivisionDiscount, TotalServiceTax
					, Guid, HasTaxIncludedPrices, DiscountPercent1, DiscountPercent2, DiscountPercent3, LineDiscountAmount, PaidAmount, AdvancementAmount, TotalNetamount, TotalTaxAmount, EntityAddressId, EntityCountry 
					, ExtraDocReference, CashierFlow, InvoiceType, DocumentKeyId, TaxRegionId, CheckingAccountFlow, PublicRelationsId, Points, ClientVat, CheckSum
					)
					values
					(
					@p_terminal, @p_session, @p_shift, @p_saleZoneAreaObjectId, @p_serieId, @p_number, @p_totalCustomers, @p_osDate
					, @p_creationDate, @p_creationUserId, @p_closeUserId, @p_closeDate, @p_entityKeyId, @p_entityDescription
					, @p_entityAddress, @p_entityPostalCode, @p_entityCity, @p_entityState, @p_entityVat, @p_currencyId, @p_currencyRate
					, @p_discount, @p_discountValue, @p_roundValue, @p_totalIncome, @p_totalTaxes, @p_totalDiscounts, @p_total
					, @p_paymentType, @p_documentCopy, @p_deleted, @p_signatureHashPT, @p_signatureVersionPT,@p_signatureStampPT, @p_numDocCX, @p_subTotalReference, @p_docReference
					, @p_documentTypeId, @p_IdShop, @p_dueDate, @p_loadPlaceDate, @p_unloadPlaceDate, @p_loadPlaceDescription, @p_unloadPlaceDescription, @p_carrierDescription, @p_obs, @p_numberPersons  
					, @p_holdingTaxValue , @p_totalHoldingTaxes, @p_dueValue, @p_atDocCodeId, @p_statusReason, @p_emissionReason, @p_numberCopies, @p_paymentModeId, @p_paymentDivisionDiscount, @p_totalServiceTax  
					, @p_guid, @p_hasTaxIncludedPrices, @p_discountPercent1, @p_discountPercent2, @p_discountPercent3, @p_lineDiscountAmount, @p_paidAmount, @p_advancementAmount, @p_totalNetamount, @p_totalTaxAmount, @p_entityAddressId, @p_entityCountry 
					, @p_extraDocReference, @p_cashierFlow, @p_invoiceType, @p_documentKeyId, @p_taxRegionId, @p_checkingAccountFlow, @p_publicRelationsId, @p_points, @p_clientVat, @p_checkSum
					);";

			try
			{
				// Assignment order is independent of column order. Only each parameter's name ties
				// it to a placeholder in the statement.
				parameters[0] = new MySqlParameter("@p_Id", documentHeader.Id);
				parameters[1] = new MySqlParameter("@p_Terminal", documentHeader.Terminal);
				parameters[2] = new MySqlParameter("@p_NumDocCx", documentHeader.NumDocCX);
				parameters[3] = new MySqlParameter("@p_Session", documentHeader.Session);
				parameters[4] = new MySqlParameter("@p_Shift", documentHeader.Shift);
				parameters[5] = new MySqlParameter("@p_SaleZoneAreaObjectId", documentHeader.SaleZoneAreaObjectId);
				parameters[6] = new MySqlParameter("@p_SerieId", documentHeader.SerieId);
				parameters[7] = new MySqlParameter("@p_Number", documentHeader.Number);
				parameters[8] = new MySqlParameter("@p_SignatureHashPT", documentHeader.SignatureHashPT);
				parameters[9] = new MySqlParameter("@p_SignatureVersionPT", documentHeader.SignatureVersionPT);
				parameters[10] = new MySqlParameter("@p_SignatureStampPT", documentHeader.SignatureStampPT);
				parameters[11] = new MySqlParameter("@p_TotalCustomers", documentHeader.TotalCustomers);
				parameters[12] = new MySqlParameter("@p_OsDate", documentHeader.OsDate);
				parameters[13] = new MySqlParameter("@p_CreationDate", documentHeader.CreationDate);
				parameters[14] = new MySqlParameter("@p_CreationUserId", documentHeader.CreationUserId);
				parameters[15] = new MySqlParameter("@p_CloseUserId", documentHeader.CloseUserId);
				parameters[16] = new MySqlParameter("@p_CloseDate", documentHeader.CloseDate);
				parameters[17] = new MySqlParameter("@p_EntityKeyId", documentHeader.EntityKeyId);
				parameters[18] = new MySqlParameter("@p_EntityDescription", documentHeader.EntityDescription);
				parameters[19] = new MySqlParameter("@p_EntityAddress", documentHeader.EntityAddress);
				parameters[20] = new MySqlParameter("@p_EntityPostalCode", documentHeader.EntityPostalCode);
				parameters[21] = new MySqlParameter("@p_EntityCity", documentHeader.EntityCity);
				parameters[22] = new MySqlParameter("@p_EntityState", documentHeader.EntityState);
				parameters[23] = new MySqlParameter("@p_EntityVat", documentHeader.EntityVat);
				parameters[24] = new MySqlParameter("@p_CurrencyId", documentHeader.CurrencyId);
				parameters[25] = new MySqlParameter("@p_CurrencyRate", documentHeader.CurrencyRate);
				parameters[26] = new MySqlParameter("@p_Discount", documentHeader.Discount);
				parameters[27] = new MySqlParameter("@p_DiscountValue", documentHeader.DiscountValue);
				parameters[28] = new MySqlParameter("@p_RoundValue", documentHeader.RoundValue);
				parameters[29] = new MySqlParameter("@p_TotalIncome", documentHeader.TotalIncome);
				parameters[30] = new MySqlParameter("@p_TotalTaxes", documentHeader.TotalTaxes);
				parameters[31] = new MySqlParameter("@p_TotalDiscounts", documentHeader.TotalDiscounts);
				parameters[32] = new MySqlParameter("@p_Total", documentHeader.Total);
				parameters[33] = new MySqlParameter("@p_PaymentType", documentHeader.PaymentType);
				parameters[34] = new MySqlParameter("@p_DocumentCopy", documentHeader.DocumentCopy);
				parameters[35] = new MySqlParameter("@p_Deleted", documentHeader.Deleted);
				parameters[36] = new MySqlParameter("@p_SubTotalReference", documentHeader.SubTotalReference);
				parameters[37] = new MySqlParameter("@p_DocReference", documentHeader.DocReference);
				parameters[38] = new MySqlParameter("@p_DocumentTypeId", documentHeader.DocumentTypeId);
				parameters[39] = new MySqlParameter("@p_Obs", documentHeader.Obs);
				parameters[40] = new MySqlParameter("@p_IdShop", documentHeader.IdShop);
				parameters[41] = new MySqlParameter("@p_DueDate", documentHeader.DueDate);
				parameters[42] = new MySqlParameter("@p_LoadPlaceDate", documentHeader.LoadPlaceDate);
				parameters[43] = new MySqlParameter("@p_UnloadPlaceDate", documentHeader.UnloadPlaceDate);
				parameters[44] = new MySqlParameter("@p_LoadPlaceDescription", documentHeader.LoadPlaceDescription);
				parameters[45] = new MySqlParameter("@p_UnloadPlaceDescription", documentHeader.UnloadPlaceDescription);
				parameters[46] = new MySqlParameter("@p_CarrierDescription", documentHeader.CarrierDescription);
				parameters[47] = new MySqlParameter("@p_NumberPersons", documentHeader.NumberPersons);
				parameters[48] = new MySqlParameter("@p_holdingTaxValue", documentHeader.HoldingTaxValue);
				parameters[49] = new MySqlParameter("@p_totalHoldingTaxes", documentHeader.TotalHoldingTaxes);
				parameters[50] = new MySqlParameter("@p_dueValue", documentHeader.DueValue);
				parameters[51] = new MySqlParameter("@p_atDocCodeId", documentHeader.ATDocCodeId);
				parameters[52] = new MySqlParameter("@p_statusReason", documentHeader.StatusReason);
				parameters[53] = new MySqlParameter("@p_emissionReason", documentHeader.EmissionReason);
				parameters[54] = new MySqlParameter("@p_numberCopies", documentHeader.NumberCopies);
				parameters[55] = new MySqlParameter("@p_paymentModeId", documentHeader.PaymentModeId);
				parameters[56] = new MySqlParameter("@p_paymentDivisionDiscount", documentHeader.PaymentDivisionDiscount);
				parameters[57] = new MySqlParameter("@p_totalServiceTax", documentHeader.TotalServiceTax);
				parameters[58] = new MySqlParameter("@p_guid", documentHeader.Guid);
				parameters[59] = new MySqlParameter("@p_hasTaxIncludedPrices", documentHeader.HasTaxIncludedPrices);
				parameters[60] = new MySqlParameter("@p_discountPercent1", documentHeader.DiscountPercent1);
				parameters[61] = new MySqlParameter("@p_discountPercent2", documentHeader.DiscountPercent2);
				parameters[62] = new MySqlParameter("@p_discountPercent3", documentHeader.DiscountPercent3);
				parameters[63] = new MySqlParameter("@p_lineDiscountAmount", documentHeader.LineDiscountAmount);
				parameters[64] = new MySqlParameter("@p_paidAmount", documentHeader.PaidAmount);
				parameters[65] = new MySqlParameter("@p_advancementAmount", documentHeader.AdvancementAmount);
				parameters[66] = new MySqlParameter("@p_totalNetAmount", documentHeader.TotalNetAmount);
				parameters[67] = new MySqlParameter("@p_totalTaxAmount", documentHeader.TotalTaxAmount);
				parameters[68] = new MySqlParameter("@p_entityAddressId", documentHeader.EntityAddressId);
				parameters[69] = new MySqlParameter("@p_entityCountry", documentHeader.EntityCountry);
				parameters[70] = new MySqlParameter("@p_extraDocReference", documentHeader.ExtraDocReference);
				parameters[71] = new MySqlParameter("@p_cashierFlow", documentHeader.CashierFlow);
				parameters[72] = new MySqlParameter("@p_invoiceType", documentHeader.InvoiceType);
				parameters[73] = new MySqlParameter("@p_documentKeyId", documentHeader.DocumentKeyId);
				parameters[74] = new MySqlParameter("@p_taxRegionId", documentHeader.TaxRegionId);
				parameters[75] = new MySqlParameter("@p_checkingAccountFlow", documentHeader.CheckingAccountFlow);
				parameters[76] = new MySqlParameter("@p_publicRelationsId", documentHeader.PublicRelationsId);
				parameters[77] = new MySqlParameter("@p_points", documentHeader.Points);
				parameters[78] = new MySqlParameter("@p_clientVat", documentHeader.ClientVat);
				parameters[79] = new MySqlParameter("@p_checkSum", documentHeader.CheckSum);

				// Headers written to DocHeadersCanceled skip the payment detail insert. The table
				// name is compared ignoring case, so "docheaderscanceled" also skips it.
				if (!dataTable.Equals("DocHeadersCanceled", StringComparison.InvariantCultureIgnoreCase))
				{
					// Payment details are written before the header row. A failure here skips the
					// header insert and goes straight to the catch block.
					InsertInvoicePaymentDetailsHeadersList(documentHeader.InvoicePaymentDetailsList);
				}

				return ExecuteCommand(sql, parameters);
			}
			catch (Exception ex)
			{
				DeleteInvoiceDetailsHeadersList(documentHeader);
				Log.Write(ex);
				throw ex;
			}
		}
	}
}
