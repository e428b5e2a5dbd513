/*
 * Collects goods-movement document headers from a SQLite store for a date range and a series
 * certification number, and returns them as DocumentHeaderBE objects. One query unions three
 * header tables (regular, manual and canceled), tags each row with an InvoiceStatus and with
 * Anulado and Deleted flags, and sorts the combined set. After the certification placeholder is
 * filled in, the text goes to _currentDb. Each returned row is then copied field by field into a
 * new header, and a NULL column leaves its property at the default. A failure anywhere is logged
 * and yields null, while a null table yields an empty list.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Npgsql;


namespace RalnoRa.Data.Document
{
    public partial class SaftDocumentProvider
    {
		/// <summary>
		/// Returns rows from DocumentsHeaders, DocHeadersManual and DocHeadersCanceled that pass
		/// four filters: the CreationDate day lies between StartDate and EndDate inclusive; the
		/// series SourceBilling differs from SourceBilling.Z; the series CertificationNumber equals
		/// the parsed certificationNumber; and InvoiceType is one of GR, GT, GA, GC, GD, GRF, GTF,
		/// GAF, GCF, GDF or NGT. The series is left joined but tested in WHERE, so a header with no
		/// xconfigdocumentsseries row has a NULL sourcebilling, fails the comparison and is
		/// dropped. Dates are formatted yyyy-MM-dd to match the text that SQLite's date() returns,
		/// so string comparison orders them correctly.
		/// </summary>
		private List<DocumentHeaderBE> GetMovementOfGoodsSQLite(DateTime StartDate, DateTime EndDate, string certificationNumber)
		{
			// Building the query, running it and converting the rows all happen inside this block.
			// Any exception, such as a Convert call meeting unparsable text, is therefore logged
			// and ends the method with null instead of reaching the caller.
			try
			{
				// The three SELECTs joined by UNION ALL must list the same columns in the same
				// order, because UNION ALL pairs columns by position, not by name. A column added
				// to one branch must be added at the same place in the other two. Wrapping them in
				// the derived table Mov lets one ORDER BY sort the combined set. The regular and
				// manual branches set Anulado and Deleted to 0, and the canceled branch sets both
				// to 1. DR selects distinct relation keys, so a document related several times
				// still joins a single row and is not listed twice.
				string getDocsQuery = @" Select " +
                       @"	* " +
                       @" from " +
                       @"	(SELECT " +
                       @"		0 as Anulado, " +
                       @"			DB.Id, " +
                       @"			Terminal, " +
                       @"			Session, " +
                       @"			Shift, " +
                       @"			SaleZoneAreaObjectId, " +
                       @"			DB.SerieId, " +
                       @"			Number, " +
                       @"			TotalCustomers, " +
                       @"			OsDate, " +
                       @"			CreationDate, " +
                       @"			CreationUserId, " +
                       @"			CloseUserId, " +
                       @"			CloseDate, " +
                       @"			EntityKeyId, " +
                       @"			EntityDescription, " +
                       @"			EntityAddress, " +
                       @"			EntityPostalCode, " +
                       @"			EntityCity, " +
                       @"			EntityState, " +
                       @"			EntityVat, " +
                       @"            EntityAddressId, " +
                       @"            EntityCountry, " +
                       @"			CurrencyId, " +
                       @"			CurrencyRate, " +
                       @"			Discount, " +
                       @"			round((DiscountValue + 0.000000), 6) as DiscountValue, " +
                       @"			round((RoundValue + 0.000000), 6) as RoundValue, " +
                       @"			round((TotalIncome + 0.000000), 6) as TotalIncome, " +
                       @"			round((TotalTaxes + 0.000000), 6) as TotalTaxes, " +
                       @"			round((TotalDiscounts + 0.000000), 6) as TotalDiscounts, " +
                       @"			round((Total + 0.000000), 6) as Total, " +
                       @"			PaymentType, " +
                       @"			DocumentCopy, " +
                       @"			0 as Deleted, " +
                       @"			SignatureHashPT, " +
                       @"			SignatureVersionPT, " +
                       @"			SignatureStampPT, " +
                       @"			NumDocCX, " +
                       @"			SubTotalReference, " +
                       @"			DocReference, " +
                       @"			DB.DocumentTypeId, " +
                       @"			InvoiceType, " +
                       @"			DueDate, " +
                       @"			ifnull(LoadPlaceDate, Creationdate) as LoadPlaceDate, " +
                       @"			ifnull(UnLoadPlaceDate, Creationdate) as UnLoadPlaceDate, " +
                       @"			LoadPlaceDescription, " +
                       @"			UnLoadPlaceDescription, " +
                       @"			CarrierDescription, " +
                       @"        DocumentKeyId as KeyId, " +
                       @"			NumberPersons, " +
                       @"			HoldingTaxValue, " +
                       @"			TotalHoldingTaxes, " +
                       @"			DueValue, " +
                       @"			ifnull(ATDocCodeId, '') as ATDocCodeId, " +
                       @"			ifnull(StatusReason, '') as StatusReason, " +
                       @"			ifnull(EmissionReason, '') as EmissionReason, " +
                       @"			xconfigdocumentsseries.SourceBilling as SourceBilling, " +
                       @"			xconfigdocumentsseries.EACCode as EACCode, " +
                       @"			ifnull(NumberCopies,0) as NumberCopies, " +
                       @"			xconfigdocumentsseries.CashRegime as CashRegime, " +
                       @"Case" +
                       @"      when" +
                       @"           ref.HasReference is null" +
                       @"      then" +
                       @"      (CASE" +
                       @"           when DR.RelatedNumber is null then 'N'" +
                       @"           ELSE 'F'" +
                       @"           END)" +
                       @"      else 'F'" +
                       @"      END as InvoiceStatus," +
                       @"       LineDiscountAmount, " +
                       @"       PaidAmount, " +
                       @"       AdvancementAmount, " +
                       @"       TotalNetAmount, " +
                       @"       TotalTaxAmount, " +
                       @"       HasTaxIncludedPrices" +
                       @"	FROM " +
                       @"	DocumentsHeaders as DB " +
                       @"	left join xconfigdocumentsseries on DB.SerieId = xconfigdocumentsseries.Id " +
                       @"	left join (select distinct RelatedDocumentTypeId, RelatedSerieId, RelatedNumber from DocumentsRelations) as DR ON DB.DocumentTypeId = DR.RelatedDocumentTypeId " +
                       @"			and DB.SerieId = DR.RelatedSerieId " +
                       @"			and DB.Number = DR.RelatedNumber " +
             @"  left join " +
             @"  (Select OriginDocumentGuid, Count(DestinationDocumentGuid) as HasReference from documentsreferences " +
             @"  left join documentsheaders on documentsreferences.DestinationDocumentGuid = documentsheaders.Guid " +
             @"  where documentsheaders.Invoicetype = 'FT' or documentsheaders.Invoicetype = 'FS' or documentsheaders.Invoicetype = 'FR' " +
             @"  group by OriginDocumentGuid) as ref on  ref.OriginDocumentGuid = DB.Guid " +
                       @"	WHERE " +
                       @"		(date(DB.CreationDate) >= '" + StartDate.ToString("yyyy-MM-dd") + "') " +
                       @"			and (date(DB.CreationDate) <= '" + EndDate.ToString("yyyy-MM-dd") + @"') " +
                      @"       and xconfigdocumentsseries.sourcebilling <> " + (int)SourceBilling.Z + @"
                      <<CERTIFICATIONNUMBER>> " +
                       @"			and (invoiceType = 'GR' or invoicetype = 'GT' " +
                       @"			or invoicetype = 'GA' " +
                       @"			or invoicetype = 'GC' " +
                       @"			or invoicetype = 'GD' " +
                       @"			or invoiceType = 'GRF' or invoicetype = 'GTF' " +
                       @"			or invoicetype = 'GAF' " +
                       @"			or invoicetype = 'GCF' " +
                       @"			or invoicetype = 'GDF' or invoicetype = 'NGT') " +
                       @"			UNION ALL SELECT " +
                       @"		0 as Anulado, " +
                       @"			DBM.Id, " +
                       @"			Terminal, " +
                       @"			Session, " +
                       @"			Shift, " +
                       @"			SaleZoneAreaObjectId, " +
                       @"			DBM.SerieId, " +
                       @"			Number, " +
                       @"			TotalCustomers, " +
                       @"			OsDate, " +
                       @"			CreationDate, " +
                       @"			CreationUserId, " +
                       @"			CloseUserId, " +
                       @"			CloseDate, " +
                       @"			EntityKeyId, " +
                       @"			EntityDescription, " +
                       @"			EntityAddress, " +
                       @"			EntityPostalCode, " +
                       @"			EntityCity, " +
                       @"			EntityState, " +
                       @"			EntityVat, " +
                       @"            EntityAddressId, " +
                       @"            EntityCountry, " +
                       @"			CurrencyId, " +
                       @"			CurrencyRate, " +
                       @"			Discount, " +
                       @"			round((DiscountValue + 0.000000), 6) as DiscountValue, " +
                       @"			round((RoundValue + 0.000000), 6) as RoundValue, " +
                       @"			round((TotalIncome + 0.000000), 6) as TotalIncome, " +
                       @"			round((TotalTaxes + 0.000000), 6) as TotalTaxes, " +
                       @"			round((TotalDiscounts + 0.000000), 6) as TotalDiscounts, " +
                       @"			round((Total + 0.000000), 6) as Total, " +
                       @"			PaymentType, " +
                       @"			DocumentCopy, " +
                       @"			0 as Deleted, " +
                       @"			SignatureHashPT, " +
                       @"			SignatureVersionPT, " +
                       @"			SignatureStampPT, " +
                       @"			NumDocCX, " +
                       @"			SubTotalReference, " +
                       @"			DocReference, " +
                       @"			DBM.DocumentTypeId, " +
                       @"			InvoiceType, " +
                       @"			DueDate, " +
                       @"			ifnull(LoadPlaceDate, Creationdate) as LoadPlaceDate, " +
                       @"			ifnull(UnLoadPlaceDate, Creationdate) as UnLoadPlaceDate, " +
                       @"			LoadPlaceDescription, " +
                       @"			UnLoadPlaceDescription, " +
                       @"			CarrierDescription, " +
                       @"        DocumentKeyId as KeyId, " +
                       @"			NumberPersons, " +
                       @"			HoldingTaxValue, " +
                       @"			TotalHoldingTaxes, " +
                       @"			DueValue, " +
                       @"			ifnull(ATDocCodeId, '') as ATDocCodeId, " +
                       @"			ifnull(StatusReason, '') as StatusReason, " +
                       @"			ifnull(EmissionReason, '') as EmissionReason, " +
                       @"			xconfigdocumentsseries.SourceBilling as SourceBilling, " +
                       @"			xconfigdocumentsseries.EACCode as EACCode, " +
                       @"			ifnull(NumberCopies,0) as NumberCopies, " +
                       @"			xconfigdocumentsseries.CashRegime as CashRegime, " +
                       @"     CASE" +
                       @"           when DR.RelatedNumber is null then 'N'" +
                       @"           ELSE 'F'" +
                       @"      END as InvoiceStatus," +
                       @"       LineDiscountAmount, " +
                       @"       PaidAmount, " +
                       @"       AdvancementAmount, " +
                       @"       TotalNetAmount, " +
                       @"       TotalTaxAmount, " +
                       @"       HasTaxIncludedPrices" +
                       @"	FROM " +
                       @"	DocHeadersManual as DBM " +
                       @"	left join xconfigdocumentsseries on DBM.SerieId = xconfigdocumentsseries.Id " +
                       @"	left join (select distinct RelatedDocumentTypeId, RelatedSerieId, RelatedNumber from DocumentsRelations) as DR ON DBM.DocumentTypeId = DR.RelatedDocumentTypeId " +
                       @"			and DBM.SerieId = DR.RelatedSerieId " +
                       @"			and DBM.Number = DR.RelatedNumber " +
                       @"	WHERE " +
                       @"		(date(DBM.CreationDate) >= '" + StartDate.ToString("yyyy-MM-dd") + "') " +
                       @"			and (date(DBM.CreationDate) <= '" + EndDate.ToString("yyyy-MM-dd") + @"') " +
                  @"       and xconfigdocumentsseries.sourcebilling <> " + (int)SourceBilling.Z + @"
             <<CERTIFICATIONNUMBER>> " +
                       @"			and (invoiceType = 'GR' or invoicetype = 'GT' " +
                       @"			or invoicetype = 'GA' " +
                       @"			or invoicetype = 'GC' " +
                       @"			or invoicetype = 'GD' " +
                       @"			or invoiceType = 'GRF' or invoicetype = 'GTF' " +
                       @"			or invoicetype = 'GAF' " +
                       @"			or invoicetype = 'GCF' " +
                       @"			or invoicetype = 'GDF' or invoicetype = 'NGT') " +
                       @"			UNION ALL SELECT " +
                       @"		1 as Anulado, " +
                       @"			DB2.Id, " +
                       @"			Terminal, " +
                       @"			Session, " +
                       @"			Shift, " +
                       @"			SaleZoneAreaObjectId, " +
                       @"			DB2.SerieId, " +
                       @"			Number, " +
                       @"			TotalCustomers, " +
                       @"			OsDate, " +
                       @"			CreationDate, " +
                       @"			CreationUserId, " +
                       @"			CloseUserId, " +
                       @"			CloseDate, " +
                       @"			EntityKeyId, " +
                       @"			EntityDescription, " +
                       @"			EntityAddress, " +
                       @"			EntityPostalCode, " +
                       @"			EntityCity, " +
                       @"			EntityState, " +
                       @"			EntityVat, " +
                       @"            EntityAddressId, " +
                       @"            EntityCountry, " +
                       @"			CurrencyId, " +
                       @"			CurrencyRate, " +
                       @"			Discount, " +
                       @"			round((DiscountValue + 0.000000), 6) as DiscountValue, " +
                       @"			round((RoundValue + 0.000000), 6) as RoundValue, " +
                       @"			round((TotalIncome + 0.000000), 6) as TotalIncome, " +
                       @"			round((TotalTaxes + 0.000000), 6) as TotalTaxes, " +
                       @"			round((TotalDiscounts + 0.000000), 6) as TotalDiscounts, " +
                       @"			round((Total + 0.000000), 6) as Total, " +
                       @"			PaymentType, " +
                       @"			DocumentCopy, " +
                       @"			1 as Deleted, " +
                       @"			SignatureHashPT, " +
                       @"			SignatureVersionPT, " +
                       @"			SignatureStampPT, " +
                       @"			NumDocCX, " +
                       @"			SubTotalReference, " +
                       @"			DocReference, " +
                       @"			DB2.DocumentTypeId, " +
                       @"			InvoiceType, " +
                       @"			DueDate, " +
                       @"			ifnull(LoadPlaceDate, Creationdate) as LoadPlaceDate, " +
                       @"			ifnull(UnLoadPlaceDate, Creationdate) as UnLoadPlaceDate, " +
                       @"			LoadPlaceDescription, " +
                       @"			UnLoadPlaceDescription, " +
                       @"			CarrierDescription, " +
                       @"        DocumentKeyId as KeyId, " +
                       @"			NumberPersons, " +
                       @"			HoldingTaxValue, " +
                       @"			TotalHoldingTaxes, " +
                       @"			DueValue, " +
                       @"			ifnull(ATDocCodeId, '') as ATDocCodeId, " +
                       @"			ifnull(StatusReason, '') as StatusReason, " +
                       @"			ifnull(EmissionReason, '') as EmissionReason, " +
                       @"			xconfigdocumentsseries.SourceBilling as SourceBilling, " +
                       @"			xconfigdocumentsseries.EACCode as EACCode, " +
                       @"			ifnull(NumberCopies,0) as NumberCopies, " +
                       @"			xconfigdocumentsseries.CashRegime as CashRegime, " +
                       @"			'A' as InvoiceStatus," +
                       @"       LineDiscountAmount, " +
                       @"       PaidAmount, " +
                       @"       AdvancementAmount, " +
                       @"       TotalNetAmount, " +
                       @"       TotalTaxAmount, " +
                       @"       HasTaxIncludedPrices" +
                       @"	from " +
                       @"	DocHeadersCanceled as DB2 " +
                       @"	left join xconfigdocumentsseries on DB2.SerieId = xconfigdocumentsseries.Id " +
                       @"	WHERE " +
                       @"		(date(DB2.CreationDate) >= '" + StartDate.ToString("yyyy-MM-dd") + "') " +
                       @"			and (date(DB2.CreationDate) <= '" + EndDate.ToString("yyyy-MM-dd") + @"') " +
                    @"       and xconfigdocumentsseries.sourcebilling <> " + (int)SourceBilling.Z + @"
             <<CERTIFICATIONNUMBER>> " +
                       @"			and (invoiceType = 'GR' or invoicetype = 'GT' " +
                       @"			or invoicetype = 'GA' " +
                       @"			or invoicetype = 'GC' " +
                       @"			or invoicetype = 'GD' " +
                       @"			or invoiceType = 'GRF' or invoicetype = 'GTF' or invoicetype = 'GCF' or invoicetype = 'GAF' or invoicetype = 'GDF' or invoicetype = 'NGT') " +
                       @"			) as Mov " +
                       @"	ORDER BY DocumentTypeId , Cast(SerieId as char) , Cast(Number as Integer); ";
				// long.TryParse writes 0 to its out argument on failure, so "00123" becomes 123
				// while null, empty or "abc" becomes 0. Its return value is not looked at, so the
				// series filter then compares CertificationNumber with 0.
				long certNumber;
				long.TryParse(certificationNumber, out certNumber);
				// Replace substitutes every occurrence, one per UNION branch, so all three tables
				// get the same series filter. The inserted text starts with "and", which joins it
				// to the sourcebilling test before it and the invoice-type test after it. For
				// certNumber 123 the clause reads "and xconfigdocumentsseries.CertificationNumber
				// = 123".
				getDocsQuery = getDocsQuery.Replace("<<CERTIFICATIONNUMBER>>", " and xconfigdocumentsseries.CertificationNumber = " + certNumber);

				// Rows come back sorted by DocumentTypeId, then by SerieId compared as text, then
				// by Number compared as an integer. So within a type, series 10 sorts before
				// series 9, while number 9 sorts before number 10.
				DataTable dt = _currentDb.GetDataTable(getDocsQuery);
				// A null table is returned below as an empty list, not null, so callers see null
				// only when an exception was logged.
				if (dt != null)
				{
					// The list is sized to the row count up front, since exactly one header is
					// added per row.
					List<DocumentHeaderBE> headers = new List<DocumentHeaderBE>(dt.Rows.Count);
					DocumentHeaderBE docHeader;
					// auxDec is shared by the four TryGetDecimal calls. Each call must assign its
					// out argument before the value is read, so nothing carries over from one
					// column or row to the next.
					decimal auxDec;
					// Each row becomes a fresh DocumentHeaderBE. Any NULL column is skipped, so
					// the matching property keeps whatever value the DocumentHeaderBE constructor
					// gives it.
					for (int i = 0; i < dt.Rows.Count; i++)
					{
						docHeader = new DocumentHeaderBE();
						DataRow row = dt.Rows[i];

						// Id is the one column converted without a null check. Every branch
						// selects its table's Id, and a DBNull here would throw and end in the
						// catch block.
						docHeader.Id = Convert.ToInt32(row["Id"]);
						// Integer columns are turned into text and then parsed by Convert.ToInt32,
						// so the stored value must be whole-number text. A value such as 3.5
						// throws a FormatException, which reaches the catch block.
						if (!row.IsNull("Terminal")) docHeader.Terminal = Convert.ToInt32(row["Terminal"].ToString());
						if (!row.IsNull("Session")) docHeader.Session = Convert.ToInt32(row["Session"].ToString());
						if (!row.IsNull("Shift")) docHeader.Shift = Convert.ToInt32(row["Shift"].ToString());
						if (!row.IsNull("SaleZoneAreaObjectId")) docHeader.SaleZoneAreaObjectId = Convert.ToInt32(row["SaleZoneAreaObjectId"].ToString());
						if (!row.IsNull("SerieId")) docHeader.SerieId = Convert.ToInt32(row["SerieId"].ToString());
						if (!row.IsNull("Number")) docHeader.Number = Convert.ToInt32(row["Number"].ToString());
						// Date columns are likewise read as text and parsed with
						// Convert.ToDateTime, which uses the current culture. The stored text must
						// therefore be in a form that culture accepts.
						if (!row.IsNull("OsDate")) docHeader.OsDate = Convert.ToDateTime(row["OsDate"].ToString());
						if (!row.IsNull("CreationDate")) docHeader.CreationDate = Convert.ToDateTime(row["CreationDate"].ToString());
						if (!row.IsNull("CreationUserId")) docHeader.CreationUserId = Convert.ToInt32(row["CreationUserId"].ToString());
						if (!row.IsNull("CloseUserId")) docHeader.CloseUserId = Convert.ToInt32(row["CloseUserId"].ToString());
						if (!row.IsNull("CloseDate")) docHeader.CloseDate = Convert.ToDateTime(row["CloseDate"].ToString());
						if (!row.IsNull("EntityKeyId")) docHeader.EntityKeyId = row["EntityKeyId"].ToString();
						if (!row.IsNull("EntityDescription")) docHeader.EntityDescription = row["EntityDescription"].ToString();
						if (!row.IsNull("EntityAddress")) docHeader.EntityAddress = row["EntityAddress"].ToString();
						if (!row.IsNull("EntityPostalCode")) docHeader.EntityPostalCode = row["EntityPostalCode"].ToString();
						if (!row.IsNull("EntityCity")) docHeader.EntityCity = row["EntityCity"].ToString();
						if (!row.IsNull("EntityState")) docHeader.EntityState = row["EntityState"].ToString();
						if (!row.IsNull("EntityVat")) docHeader.EntityVat = row["EntityVat"].ToString();
						if (!row.IsNull("EntityAddressId")) docHeader.EntityAddressId = Convert.ToInt32(row["EntityAddressId"].ToString());
						if (!row.IsNull("EntityCountry")) docHeader.EntityCountry = row["EntityCountry"].ToString();
						if (!row.IsNull("CurrencyId")) docHeader.CurrencyId = Convert.ToInt32(row["CurrencyId"].ToString());
						// CurrencyRate and the other columns mapped with StringToDecimal are
						// parsed from their text form by the StringUtils helper rather than cast
						// directly.
						if (!row.IsNull("CurrencyRate")) docHeader.CurrencyRate = StringUtils.StringToDecimal(row["CurrencyRate"].ToString());
						if (!row.IsNull("Discount")) docHeader.Discount = row["Discount"].ToString();
						// DiscountValue and RoundValue arrive already rounded by the query. It
						// adds 0.000000 to force a real, then rounds to six places, so a stored
						// 0.1234567 comes back as 0.123457 and an integer 12 as 12.0.
						if (!row.IsNull("DiscountValue")) docHeader.DiscountValue = StringUtils.StringToDecimal(row["DiscountValue"].ToString());
						if (!row.IsNull("RoundValue")) docHeader.RoundValue = StringUtils.StringToDecimal(row["RoundValue"].ToString());
						// The four totals use TryGetDecimal, and its out value is assigned to the
						// property whatever the call returns. For text it cannot read, the
						// property takes whatever that helper leaves in auxDec.
						if (!row.IsNull("TotalIncome")) { StringUtils.TryGetDecimal(row["TotalIncome"].ToString(), out auxDec); docHeader.TotalIncome = auxDec; }
						if (!row.IsNull("TotalTaxes")) { StringUtils.TryGetDecimal(row["TotalTaxes"].ToString(), out auxDec); docHeader.TotalTaxes = auxDec; }
						if (!row.IsNull("TotalDiscounts")) { StringUtils.TryGetDecimal(row["TotalDiscounts"].ToString(), out auxDec); docHeader.TotalDiscounts = auxDec; }
						if (!row.IsNull("Total")) { StringUtils.TryGetDecimal(row["Total"].ToString(), out auxDec); docHeader.Total = auxDec; }
						if (!row.IsNull("PaymentType")) docHeader.PaymentType = Convert.ToInt32(row["PaymentType"].ToString());
						// DocumentCopy is converted from the raw value rather than its text, so an
						// integer 0 or 1 maps to false or true.
						if (!row.IsNull("DocumentCopy")) docHeader.DocumentCopy = Convert.ToBoolean(row["DocumentCopy"]);
						// Deleted is never NULL here: the query sets it to 0 for regular and
						// manual headers and to 1 for canceled ones, so canceled documents come
						// back with Deleted true.
						if (!row.IsNull("Deleted")) docHeader.Deleted = Convert.ToBoolean(row["Deleted"]);
						if (!row.IsNull("TotalCustomers")) docHeader.TotalCustomers = Convert.ToInt32(row["TotalCustomers"].ToString());
						if (!row.IsNull("SignatureHashPT")) docHeader.SignatureHashPT = row["SignatureHashPT"].ToString();
						if (!row.IsNull("SignatureVersionPT")) docHeader.SignatureVersionPT = Convert.ToInt32(row["SignatureVersionPT"].ToString());
						if (!row.IsNull("SignatureStampPT")) docHeader.SignatureStampPT = row["SignatureStampPT"].ToString();
						if (!row.IsNull("NumDocCX")) docHeader.NumDocCX = Convert.ToInt32(row["NumDocCX"].ToString());
						if (!row.IsNull("SubTotalReference")) docHeader.SubTotalReference = row["SubTotalReference"].ToString();
						if (!row.IsNull("DocReference")) docHeader.DocReference = row["DocReference"].ToString();
						if (!row.IsNull("DocumentTypeId")) docHeader.DocumentTypeId = Convert.ToInt32(row["DocumentTypeId"].ToString());
						if (!row.IsNull("DueDate")) docHeader.DueDate = Convert.ToDateTime(row["DueDate"].ToString());
						// LoadPlaceDate and UnloadPlaceDate are NULL only when CreationDate is
						// also NULL, because the query falls back to CreationDate when a place
						// date is missing.
						if (!row.IsNull("LoadPlaceDate")) docHeader.LoadPlaceDate = Convert.ToDateTime(row["LoadPlaceDate"].ToString());
						if (!row.IsNull("LoadPlaceDescription")) docHeader.LoadPlaceDescription = row["LoadPlaceDescription"].ToString();
						// The column is looked up as UnloadPlaceDate, while the query aliases it
						// UnLoadPlaceDate. DataTable lookup by name falls back to a
						// case-insensitive match when there is no exact one, so the value is still
						// found.
						if (!row.IsNull("UnloadPlaceDate")) docHeader.UnloadPlaceDate = Convert.ToDateTime(row["UnloadPlaceDate"].ToString());
						if (!row.IsNull("UnloadPlaceDescription")) docHeader.UnloadPlaceDescription = row["UnloadPlaceDescription"].ToString();
						if (!row.IsNull("CarrierDescription")) docHeader.CarrierDescription = row["CarrierDescription"].ToString();
						if (!row.IsNull("InvoiceType")) docHeader.InvoiceType = row["InvoiceType"].ToString();
						if (!row.IsNull("NumberPersons")) docHeader.NumberPersons = Convert.ToInt32(row["NumberPersons"].ToString());
						if (!row.IsNull("HoldingTaxValue")) docHeader.HoldingTaxValue = StringUtils.StringToDecimal(row["HoldingTaxValue"].ToString());
						if (!row.IsNull("TotalHoldingTaxes")) docHeader.TotalHoldingTaxes = StringUtils.StringToDecimal(row["TotalHoldingTaxes"].ToString());
						if (!row.IsNull("DueValue")) docHeader.DueValue = StringUtils.StringToDecimal(row["DueValue"].ToString());
						// ATDocCodeId, StatusReason and EmissionReason are never NULL because the
						// query replaces NULL with an empty string. These properties therefore end
						// up as "" rather than keeping their default.
						if (!row.IsNull("ATDocCodeId")) docHeader.ATDocCodeId = row["ATDocCodeId"].ToString();
						if (!row.IsNull("StatusReason")) docHeader.StatusReason = row["StatusReason"].ToString();
						if (!row.IsNull("EmissionReason")) docHeader.EmissionReason = row["EmissionReason"].ToString();
						// The query renames DocumentKeyId to KeyId, so the column is read under
						// that alias and stored back into DocumentKeyId.
						if (!row.IsNull("KeyId")) docHeader.DocumentKeyId = row["KeyId"].ToString();
						// The numeric SourceBilling of the series is reduced to a one-letter code.
						// SourceBilling.M or SourceBilling.D gives "M", SourceBilling.I gives "I",
						// and any other value gives "P". A NULL series value also gives "P", so
						// the property is always set on this path.
						if (!row.IsNull("SourceBilling"))
						{
							int sourceBilling = Convert.ToInt32(row["SourceBilling"].ToString());
							if (sourceBilling == (int)SourceBilling.M || sourceBilling == (int)SourceBilling.D) docHeader.SourceBilling = "M";
							else if (sourceBilling == (int)SourceBilling.I) docHeader.SourceBilling = "I";
							else docHeader.SourceBilling = "P";
						}
						else docHeader.SourceBilling = docHeader.SourceBilling = "P";

						if (!row.IsNull("EACCode")) docHeader.EACCode = row["EACCode"].ToString();
						// numberCopies starts at 0, and int.TryParse also writes 0 on failure, so
						// a NULL or non-numeric value gives NumberCopies 0. The query already
						// turns NULL into 0.
						int numberCopies = 0;
						if (!row.IsNull("NumberCopies")) int.TryParse(row["NumberCopies"].ToString(), out numberCopies);
						docHeader.NumberCopies = numberCopies;
						// CashRegime follows the same pattern, but the query does no NULL
						// substitution for it. A series without a CashRegime value therefore gives
						// 0 here.
						int cashRegime = 0;
						if (!row.IsNull("CashRegime")) int.TryParse(row["CashRegime"].ToString(), out cashRegime);
						docHeader.CashRegime = cashRegime;
						// InvoiceStatus comes from the query. Canceled rows are always 'A'. A
						// manual row is 'F' when DocumentsRelations lists it as a related
						// document, and 'N' otherwise. A regular row is also 'F' when the ref
						// subquery finds its Guid as the origin of a reference to an FT, FS or FR
						// header. For example, a regular GT with no relation row but one such
						// reference gets 'F'.
						if (!row.IsNull("InvoiceStatus")) docHeader.InvoiceStatus = row["InvoiceStatus"].ToString();
						if (!row.IsNull("LineDiscountAmount")) docHeader.LineDiscountAmount = StringUtils.StringToDecimal(row["LineDiscountAmount"].ToString());
						if (!row.IsNull("PaidAmount")) docHeader.PaidAmount = StringUtils.StringToDecimal(row["PaidAmount"].ToString());
						if (!row.IsNull("AdvancementAmount")) docHeader.AdvancementAmount = StringUtils.StringToDecimal(row["AdvancementAmount"].ToString());
						if (!row.IsNull("TotalNetAmount")) docHeader.TotalNetAmount = StringUtils.StringToDecimal(row["TotalNetAmount"].ToString());
						if (!row.IsNull("TotalTaxAmount")) docHeader.TotalTaxAmount = StringUtils.StringToDecimal(row["TotalTaxAmount"].ToString());
						// HasTaxIncludedPrices passes the raw value to DbUtil.GetBoolean instead
						// of using Convert.ToBoolean.
						if (!row.IsNull("HasTaxIncludedPrices")) docHeader.HasTaxIncludedPrices = DbUtil.GetBoolean(row["HasTaxIncludedPrices"]);

						headers.Add(docHeader);

					}
					// The list keeps the query's row order: document type, then series as text,
					// then number.
					return headers;
				}
				else
				{
					return new List<DocumentHeaderBE>();
				}
			}
			catch (Exception e)
			{
				// The exception is logged and not rethrown. Null is the only sign of failure,
				// distinct from the empty list returned when the table is null.
				Log.Write(e);
				return null;
			}
		}
    }
}
