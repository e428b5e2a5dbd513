/*
 * Reads the working-document headers for a creation-date range and returns them as
 * DocumentHeaderBE objects. One SQL statement unions three tables: live headers, which get status
 * 'F' or 'N' from their references and relations; DocumentsHeadersSub rows, always 'F'; and
 * DocHeadersCanceled rows, always 'A' and flagged Deleted. Placeholders in the SQL are filled from
 * the certification number, the simplified flag and the SAF-T version, and the query runs on
 * _currentDb. Each row is then copied field by field into a header, with version-specific type
 * codes and a letter code for the billing source. Any failure is logged and yields null instead of
 * a list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Document
{
    public partial class SaftDocumentProvider
    {
        #region Metodos Publicos

        /// <summary>
        /// Returns an empty list when the query gives no table and null when anything throws, so
        /// callers must tell "no documents" apart from "export failed". The date range covers whole
        /// days at both ends because only the date part of CreationDate is compared.
        /// certificationNumber is parsed as a number, and saftVersion affects both which invoice
        /// types are selected and how some codes are renamed.
        /// </summary>
        public List<DocumentHeaderBE> GetAllWorkingDocuments(DateTime StartDate, DateTime EndDate, bool isSimplifiedSAFT, string certificationNumber, SaftPTVersion saftVersion)
        {
            // Declared outside the try so the catch block can log the last header that was being
            // built when a row failed.
            DocumentHeaderBE lasth = null;

            try
            {
                // Each of the three SELECTs has the same column list in the same order, which
                // UNION ALL needs; a column added to one branch must be added to all three. Money
                // columns are rounded to six decimals. Load and unload dates fall back to
                // CreationDate when null. In the live branch, InvoiceStatus is 'F' when an FT, FS
                // or FR document references the header, or when the header appears as a related
                // document in DocumentsRelations; otherwise it is 'N'. The outer ORDER BY sorts
                // the SerieId as text but Number as a signed integer.
                string lsql =
                         " Select " +
                         "   * " +
                         " from " +
                         "	(SELECT " +
                         "		DB.Id, " +
                         "		Terminal, " +
                         "		Session, " +
                         "		Shift, " +
                         "		SaleZoneAreaObjectId, " +
                         "		DB.SerieId, " +
                         "		Cast(DB.Number as signed) + 0 as Number, " +
                         "		TotalCustomers, " +
                         "		OsDate, " +
                         "		CreationDate, " +
                         "		CreationUserId, " +
                         "		CloseUserId, " +
                         "		CloseDate, " +
                         "		EntityKeyId, " +
                         "		EntityDescription, " +
                         "		EntityAddress, " +
                         "		EntityPostalCode, " +
                         "		EntityCity, " +
                         "		EntityState, " +
                         "		EntityVat, " +
                         "       EntityAddressId, " +
                         "       EntityCountry, " +
                         "		CurrencyId, " +
                         "		CurrencyRate, " +
                         "		Discount, " +
                         "		round((DiscountValue + 0.000000), 6) as DiscountValue, " +
                         "		round((RoundValue + 0.000000), 6) as RoundValue, " +
                         "		round((TotalIncome + 0.000000), 6) as TotalIncome, " +
                         "		round((TotalTaxes + 0.000000), 6) as TotalTaxes, " +
                         "		round((TotalDiscounts + 0.000000), 6) as TotalDiscounts, " +
                         "		round((Total + 0.000000), 6) as Total, " +
                         "		PaymentType, " +
                         "		DocumentCopy, 0 as Deleted, " +
                         "		SignatureHashPT, " +
                         "		SignatureVersionPT, " +
                         "		SignatureStampPT, " +
                         "		NumDocCX, " +
                         "		SubTotalReference, " +
                         "		DocReference, " +
                         "		DB.DocumentTypeId, " +
                         "		InvoiceType, " +
                         "		DueDate, " +
                         "		ifnull(LoadPlaceDate, Creationdate) as LoadPlaceDate, " +
                         "		ifnull(UnLoadPlaceDate, Creationdate) as UnLoadPlaceDate, " +
                         "		LoadPlaceDescription, " +
                         "		UnLoadPlaceDescription, " +
                         "		CarrierDescription, " +
                         "		DocumentKeyId as KeyId, " +
                         "		NumberPersons, " +
                         "		HoldingTaxValue, " +
                         "		TotalHoldingTaxes, " +
                         "		DueValue, " +
                         "		ifnull(ATDocCodeId, '') as ATDocCodeId, " +
                         "		ifnull(StatusReason, '') as StatusReason, " +
                         "		ifnull(EmissionReason, '') as EmissionReason, " +
                         "		xconfigdocumentsseries.SourceBilling as SourceBilling, " +
                         "		xconfigdocumentsseries.EACCode as EACCode, " +
                         "		ifnull(NumberCopies,0) as NumberCopies, " +
                         "		xconfigdocumentsseries.CashRegime as CashRegime, Case " +
                         "      when  " +
                         "           ref.HasReference is null " +
                         "      then " +
                         "     (CASE " +
                         "          when DR.RelatedNumber is null then 'N' " +
                         "          ELSE 'F' " +
                         "          END) " +
                         "     else 'F' " +
                         "     END as InvoiceStatus, " +
                         "      LineDiscountAmount, " +
                         "      PaidAmount, " +
                         "      AdvancementAmount, " +
                         "      TotalNetAmount, " +
                         "      TotalTaxAmount, " +
                         "      HasTaxIncludedPrices " +
                         "	FROM  DocumentsHeaders as DB " +
                         "	left join xconfigdocumentsseries on DB.SerieId = xconfigdocumentsseries.Id " +
                         "	left join (select distinct RelatedDocumentTypeId, RelatedSerieId, RelatedNumber from DocumentsRelations) as DR ON " +
                         "			DB.DocumentTypeId = DR.RelatedDocumentTypeId " +
                         "			and DB.SerieId = DR.RelatedSerieId " +
                         "			and DB.Number = DR.RelatedNumber " +
                         " left join  " +
                         "(Select OriginDocumentGuid, Count(DestinationDocumentGuid) as HasReference from documentsreferences " +
                         " left join documentsheaders on documentsreferences.DestinationDocumentGuid = documentsheaders.Guid " +
                         " where documentsheaders.Invoicetype = 'FT' or documentsheaders.Invoicetype = 'FS' or documentsheaders.Invoicetype = 'FR' " +
                         " group by OriginDocumentGuid ) as ref on  ref.OriginDocumentGuid = DB.Guid " +
                         "	WHERE " +
                         "		(date(DB.CreationDate) >= '" + StartDate.ToString("yyyy-MM-dd") + "') " +
                         "			and (date(DB.CreationDate) <= '" + EndDate.ToString("yyyy-MM-dd") + "') "+
                         " and xconfigdocumentsseries.sourcebilling <> " + 4 + " " +
                         "           <<CERTIFICATIONNUMBER>> " +
                         "			<<INVOICETYPE>> " +
                         "			UNION ALL SELECT  " +
                         "			DHS.Id, " +
                         "			Terminal, " +
                         "			Session, " +
                         "			Shift, " +
                         "			SaleZoneAreaObjectId, " +
                         "			DHS.SerieId, " +
                         "			Cast(DHS.Number as signed) + 0 as Number, " +
                         "			TotalCustomers, " +
                         "			OsDate, " +
                         "			CreationDate, " +
                         "			CreationUserId, " +
                         "			CloseUserId, " +
                         "			CloseDate, " +
                         "			EntityKeyId, " +
                         "			EntityDescription, " +
                         "			EntityAddress, " +
                         "			EntityPostalCode, " +
                         "			EntityCity, " +
                         "			EntityState, " +
                         "			EntityVat, " +
                         "       EntityAddressId, " +
                         "       EntityCountry, " +
                         "			CurrencyId, " +
                         "			CurrencyRate, " +
                         "			Discount, " +
                         "			round((DiscountValue + 0.000000), 6) as DiscountValue, " +
                         "			round((RoundValue + 0.000000), 6) as RoundValue, " +
                         "			round((TotalIncome + 0.000000), 6) as TotalIncome, " +
                         "			round((TotalTaxes + 0.000000), 6) as TotalTaxes, " +
                         "			round((TotalDiscounts + 0.000000), 6) as TotalDiscounts, " +
                         "			round((Total + 0.000000), 6) as Total, " +
                         "			PaymentType, " +
                         "			DocumentCopy, 0 as Deleted, " +
                         "			SignatureHashPT, " +
                         "			SignatureVersionPT, " +
                         "			SignatureStampPT, " +
                         "			NumDocCX, " +
                         "			SubTotalReference, " +
                         "			DocReference,  " +
                         "			DHS.DocumentTypeId, " +
                         "			InvoiceType, " +
                         "			DueDate, " +
                         "			ifnull(LoadPlaceDate, Creationdate) as LoadPlaceDate, " +
                         "			ifnull(UnLoadPlaceDate, Creationdate) as UnLoadPlaceDate, " +
                         "			LoadPlaceDescription, " +
                         "			UnLoadPlaceDescription, " +
                         "			CarrierDescription, " +
                         "			DocumentKeyId as KeyId, " +
                         "			NumberPersons, " +
                         "			HoldingTaxValue, " +
                         "			TotalHoldingTaxes, " +
                         "			DueValue, " +
                         "			ifnull(ATDocCodeId, '') as ATDocCodeId, " +
                         "			ifnull(StatusReason, '') as StatusReason, " +
                         "			ifnull(EmissionReason, '') as EmissionReason, " +
                         "			xconfigdocumentsseries.SourceBilling as SourceBilling, " +
                         "			xconfigdocumentsseries.EACCode as EACCode,  " +
                         "			ifnull(NumberCopies,0) as NumberCopies, " +
                         "			xconfigdocumentsseries.CashRegime as CashRegime, " +
                         "      'F' as InvoiceStatus, " +
                         "      LineDiscountAmount, " +
                         "      PaidAmount, " +
                         "      AdvancementAmount, " +
                         "      TotalNetAmount, " +
                         "      TotalTaxAmount, " +
                         "      HasTaxIncludedPrices " +
                         "	FROM  DocumentsHeadersSub as DHS " +
                         "	left join xconfigdocumentsseries on DHS.SerieId = xconfigdocumentsseries.Id " +
                         "	WHERE " +
                         "		(date(DHS.CreationDate) >= '" + StartDate.ToString("yyyy-MM-dd") + "') " +
                         "			and (date(DHS.CreationDate) <= '" + EndDate.ToString("yyyy-MM-dd") + "') " +
                         " and xconfigdocumentsseries.sourcebilling <> " + 4 + " " +
                         "            <<CERTIFICATIONNUMBER>> "+
                         "			<<INVOICETYPE>> " +
                         "			UNION ALL SELECT  " +
                         "			DBC.Id, " +
                         "			Terminal, " +
                         "			Session, " +
                         "			Shift, " +
                         "			SaleZoneAreaObjectId, " +
                         "			DBC.SerieId, " +
                         "			Cast(DBC.Number as signed) + 0 as Number, " +
                         "			TotalCustomers, " +
                         "			OsDate, " +
                         "			CreationDate, " +
                         "			CreationUserId, " +
                         "			CloseUserId, " +
                         "			CloseDate, " +
                         "			EntityKeyId, " +
                         "			EntityDescription, " +
                         "			EntityAddress, " +
                         "			EntityPostalCode, " +
                         "			EntityCity, " +
                         "			EntityState, " +
                         "			EntityVat, " +
                         "       EntityAddressId, " +
                         "       EntityCountry, " +
                         "			CurrencyId, " +
                         "			CurrencyRate, " +
                         "			Discount, " +
                         "			round((DiscountValue + 0.000000), 6) as DiscountValue, " +
                         "			round((RoundValue + 0.000000), 6) as RoundValue, " +
                         "			round((TotalIncome + 0.000000), 6) as TotalIncome, " +
                         "			round((TotalTaxes + 0.000000), 6) as TotalTaxes, " +
                         "			round((TotalDiscounts + 0.000000), 6) as TotalDiscounts, " +
                         "			round((Total + 0.000000), 6) as Total, " +
                         "			PaymentType, " +
                         "			DocumentCopy, 1 as Deleted, " +
                         "			SignatureHashPT, " +
                         "			SignatureVersionPT, " +
                         "			SignatureStampPT, " +
                         "			NumDocCX, " +
                         "			SubTotalReference, " +
                         "			DocReference,  " +
                         "			DBC.DocumentTypeId, " +
                         "			InvoiceType, " +
                         "			DueDate, " +
                         "			ifnull(LoadPlaceDate, Creationdate) as LoadPlaceDate, " +
                         "			ifnull(UnLoadPlaceDate, Creationdate) as UnLoadPlaceDate, " +
                         "			LoadPlaceDescription, " +
                         "			UnLoadPlaceDescription, " +
                         "			CarrierDescription, " +
                         "			DocumentKeyId as KeyId, " +
                         "			NumberPersons, " +
                         "			HoldingTaxValue, " +
                         "			TotalHoldingTaxes, " +
                         "			DueValue, " +
                         "			ifnull(ATDocCodeId, '') as ATDocCodeId, " +
                         "			ifnull(StatusReason, '') as StatusReason, " +
                         "			ifnull(EmissionReason, '') as EmissionReason, " +
                         "			xconfigdocumentsseries.SourceBilling as SourceBilling, " +
                         "			xconfigdocumentsseries.EACCode as EACCode, " +
                         "			ifnull(NumberCopies,0) as NumberCopies, " +
                         "			xconfigdocumentsseries.CashRegime as CashRegime, " +
                         "			'A' as InvoiceStatus, " +
                         "      LineDiscountAmount, " +
                         "      PaidAmount, " +
                         "      AdvancementAmount, " +
                         "      TotalNetAmount, " +
                         "      TotalTaxAmount, " +
                         "      HasTaxIncludedPrices " +
                         "	from  DocHeadersCanceled as DBC " +
                         "	left join xconfigdocumentsseries on DBC.SerieId = xconfigdocumentsseries.Id " +
                         "	WHERE " +
                         "		(date(DBC.CreationDate) >= '" + StartDate.ToString("yyyy-MM-dd") + "') " +
                         "			and (date(DBC.CreationDate) <= '" + EndDate.ToString("yyyy-MM-dd") + "') "+
                         " and xconfigdocumentsseries.sourcebilling <> " + 4 + " " +
                         "            <<CERTIFICATIONNUMBER>> "+
                         "			<<INVOICETYPE>>" +
                         "			) as Mov " +
                         "	ORDER BY DocumentTypeId , Cast(SerieId as char) , Cast(Number as signed); ";

                // If certificationNumber is null or not an integer, TryParse leaves 0, and the
                // filter then matches only series whose CertificationNumber is 0. No error is
                // raised.
                long lcertificationNumber;
                long.TryParse(certificationNumber, out lcertificationNumber);
                // string.Replace changes every occurrence, so the same certification filter
                // reaches all three union branches at once; a placeholder left unreplaced would
                // remain in the SQL text.
                lsql = lsql.Replace("<<CERTIFICATIONNUMBER>>", " and xconfigdocumentsseries.CertificationNumber = " + lcertificationNumber);

                // The three branches are exclusive and the simplified flag wins over the version.
                // With isSimplifiedSAFT true, only 'DC' rows are returned, even for version 1.04.
                if (isSimplifiedSAFT)
                {
                    // Like the certification filter, this text is inserted into each of the three
                    // WHERE clauses.
                    lsql = lsql.Replace("<<INVOICETYPE>>", " and invoicetype = 'DC'");
                }
                else if (saftVersion == SaftPTVersion.Version_1_04)
                {
                    // Version 1.04 also selects 'ORC' and 'FPF'; these stored codes are renamed
                    // when the rows are mapped below.
                    lsql = lsql.Replace("<<INVOICETYPE>>", " and (invoicetype = 'DC' or invoicetype = 'FC' or invoicetype = 'NE' or invoicetype = 'ORC' or invoicetype = 'FPF')");
                }
                else
                {
                    // Any other version selects only 'DC' and 'FC' documents.
                    lsql = lsql.Replace("<<INVOICETYPE>>", " and (invoicetype = 'DC' or invoicetype = 'FC')");
                }

                // The full SQL is sent as a single statement. The dates are written as yyyy-MM-dd
                // literals and the certification number as an integer.
                var lret = _currentDb.GetDataTable(lsql);
                // Created before the null check so that both return paths give back a list. When
                // no table comes back, that list is empty.
                List<DocumentHeaderBE> lresults = new List<DocumentHeaderBE>();
                
                if (lret != null)
                {
                    // Rows arrive already sorted by type, series text and number. The list keeps
                    // that order because rows are appended one by one.
                    for (int li = 0; li < lret.Rows.Count; li++)
                    {
                        DataRow dr = lret.Rows[li];
                        // Assigned before any field is filled. If a conversion below throws, the
                        // catch logs this partly filled header, and fields not yet set keep their
                        // defaults.
                        lasth = new DocumentHeaderBE();
                        
                        // Id is read without a null check; a null Id makes Convert throw, and the
                        // whole call then returns null.
                        lasth.Id = Convert.ToInt32(dr["Id"]);
                        // Integer columns are converted through their string form. A value such as
                        // "3.0" would throw a FormatException rather than be truncated.
                        if (!dr.IsNull("Terminal")) lasth.Terminal = Convert.ToInt32(dr["Terminal"].ToString());
                        if (!dr.IsNull("Session")) lasth.Session = Convert.ToInt32(dr["Session"].ToString());
                        if (!dr.IsNull("Shift")) lasth.Shift = Convert.ToInt32(dr["Shift"].ToString());
                        if (!dr.IsNull("SaleZoneAreaObjectId")) lasth.SaleZoneAreaObjectId = Convert.ToInt32(dr["SaleZoneAreaObjectId"].ToString());
                        if (!dr.IsNull("SerieId")) lasth.SerieId = Convert.ToInt32(dr["SerieId"].ToString());
                        // Number was already cast to signed in SQL, so its text here holds a plain
                        // integer.
                        if (!dr.IsNull("Number")) lasth.Number = Convert.ToInt32(dr["Number"].ToString());
                        // Dates are parsed from ToString() output, which uses the current culture,
                        // so both conversions depend on the same culture settings.
                        if (!dr.IsNull("OsDate")) lasth.OsDate = Convert.ToDateTime(dr["OsDate"].ToString());
                        if (!dr.IsNull("CreationDate")) lasth.CreationDate = Convert.ToDateTime(dr["CreationDate"].ToString());
                        if (!dr.IsNull("CreationUserId")) lasth.CreationUserId = Convert.ToInt32(dr["CreationUserId"].ToString());
                        if (!dr.IsNull("CloseUserId")) lasth.CloseUserId = Convert.ToInt32(dr["CloseUserId"].ToString());
                        if (!dr.IsNull("CloseDate")) lasth.CloseDate = Convert.ToDateTime(dr["CloseDate"].ToString());
                        if (!dr.IsNull("EntityKeyId")) lasth.EntityKeyId = dr["EntityKeyId"].ToString();
                        if (!dr.IsNull("EntityDescription")) lasth.EntityDescription = dr["EntityDescription"].ToString();
                        if (!dr.IsNull("EntityAddress")) lasth.EntityAddress = dr["EntityAddress"].ToString();
                        if (!dr.IsNull("EntityPostalCode")) lasth.EntityPostalCode = dr["EntityPostalCode"].ToString();
                        if (!dr.IsNull("EntityCity")) lasth.EntityCity = dr["EntityCity"].ToString();
                        if (!dr.IsNull("EntityState")) lasth.EntityState = dr["EntityState"].ToString();
                        if (!dr.IsNull("EntityVat")) lasth.EntityVat = dr["EntityVat"].ToString();
                        if (!dr.IsNull("EntityAddressId")) lasth.EntityAddressId = Convert.ToInt32(dr["EntityAddressId"].ToString());
                        if (!dr.IsNull("EntityCountry")) lasth.EntityCountry = dr["EntityCountry"].ToString();
                        if (!dr.IsNull("CurrencyId")) lasth.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString());
                        // Money and rate columns go through StringUtils.StringToDecimal, while the
                        // four totals below use StringUtils.TryGetDecimal.
                        if (!dr.IsNull("CurrencyRate")) lasth.CurrencyRate = StringUtils.StringToDecimal(dr["CurrencyRate"].ToString());
                        if (!dr.IsNull("Discount")) lasth.Discount = dr["Discount"].ToString();
                        if (!dr.IsNull("DiscountValue")) lasth.DiscountValue = StringUtils.StringToDecimal(dr["DiscountValue"].ToString());
                        if (!dr.IsNull("RoundValue")) lasth.RoundValue = StringUtils.StringToDecimal(dr["RoundValue"].ToString());
                        // Shared scratch value for the four TryGetDecimal calls. Each call writes
                        // it as an out argument before it is stored.
                        decimal ldec;
                        if (!dr.IsNull("TotalIncome"))
                        {
                            // The success result of TryGetDecimal is not checked, so whatever it
                            // leaves in ldec is assigned to the total.
                            StringUtils.TryGetDecimal(dr["TotalIncome"].ToString(), out ldec);
                            lasth.TotalIncome = ldec;
                        }
                        if (!dr.IsNull("TotalTaxes"))
                        {
                            StringUtils.TryGetDecimal(dr["TotalTaxes"].ToString(), out ldec);
                            lasth.TotalTaxes = ldec;
                        }
                        if (!dr.IsNull("TotalDiscounts"))
                        {
                            StringUtils.TryGetDecimal(dr["TotalDiscounts"].ToString(), out ldec);
                            lasth.TotalDiscounts = ldec;
                        }
                        if (!dr.IsNull("Total"))
                        {
                            StringUtils.TryGetDecimal(dr["Total"].ToString(), out ldec);
                            lasth.Total = ldec;
                        }
                        if (!dr.IsNull("PaymentType")) lasth.PaymentType = Convert.ToInt32(dr["PaymentType"].ToString());
                        // These boolean fields are converted from the raw value, not from its
                        // string form.
                        if (!dr.IsNull("DocumentCopy")) lasth.DocumentCopy = Convert.ToBoolean(dr["DocumentCopy"]);
                        // Deleted comes from the constant added in SQL: 0 for the live and
                        // DocumentsHeadersSub branches and 1 for the canceled branch. A header is
                        // therefore Deleted exactly when it came from DocHeadersCanceled.
                        if (!dr.IsNull("Deleted")) lasth.Deleted = Convert.ToBoolean(dr["Deleted"]);
                        if (!dr.IsNull("TotalCustomers")) lasth.TotalCustomers = Convert.ToInt32(dr["TotalCustomers"].ToString());
                        if (!dr.IsNull("SignatureHashPT")) lasth.SignatureHashPT = dr["SignatureHashPT"].ToString();
                        if (!dr.IsNull("SignatureVersionPT")) lasth.SignatureVersionPT = Convert.ToInt32(dr["SignatureVersionPT"].ToString());
                        if (!dr.IsNull("SignatureStampPT")) lasth.SignatureStampPT = dr["SignatureStampPT"].ToString();
                        if (!dr.IsNull("NumDocCX")) lasth.NumDocCX = Convert.ToInt32(dr["NumDocCX"].ToString());
                        if (!dr.IsNull("SubTotalReference")) lasth.SubTotalReference = dr["SubTotalReference"].ToString();
                        if (!dr.IsNull("DocReference")) lasth.DocReference = dr["DocReference"].ToString();
                        if (!dr.IsNull("DocumentTypeId")) lasth.DocumentTypeId = Convert.ToInt32(dr["DocumentTypeId"].ToString());
                        if (!dr.IsNull("DueDate")) lasth.DueDate = Convert.ToDateTime(dr["DueDate"].ToString());
                        if (!dr.IsNull("LoadPlaceDate")) lasth.LoadPlaceDate = Convert.ToDateTime(dr["LoadPlaceDate"].ToString());
                        if (!dr.IsNull("LoadPlaceDescription")) lasth.LoadPlaceDescription = dr["LoadPlaceDescription"].ToString();
                        if (!dr.IsNull("UnloadPlaceDate")) lasth.UnloadPlaceDate = Convert.ToDateTime(dr["UnloadPlaceDate"].ToString());
                        if (!dr.IsNull("UnloadPlaceDescription")) lasth.UnloadPlaceDescription = dr["UnloadPlaceDescription"].ToString();
                        if (!dr.IsNull("CarrierDescription")) lasth.CarrierDescription = dr["CarrierDescription"].ToString();

                        // A row with a null InvoiceType leaves InvoiceType unset and skips the
                        // version renaming.
                        if (!dr.IsNull("InvoiceType"))
                        {
                            lasth.InvoiceType = dr["InvoiceType"].ToString();

                            // Caso a versao seja 1.04, faz a conversao dos tipos de documento novos
                            if (saftVersion == SaftPTVersion.Version_1_04)
                            {
                                // The renaming is applied only when saftVersion is 1.04, and only
                                // to the three codes listed. Any other code, such as 'FC' or 'NE',
                                // is kept as stored.
                                switch (lasth.InvoiceType)
                                {
                                    // Stored 'ORC' is reported as 'OR'.
                                    case "ORC":
                                        lasth.InvoiceType = "OR";
                                        break;

                                    // Stored 'FPF' is reported as 'PF'.
                                    case "FPF":
                                        lasth.InvoiceType = "PF";
                                        break;

                                    // 'DC' is renamed only for documents created on or after the
                                    // cutoff below; earlier ones stay 'DC'. CreationDate must
                                    // already be filled, and it is, above. If CreationDate was
                                    // null, it holds its default value, which is earlier than the
                                    // cutoff, so the code stays 'DC'.
                                    case "DC":
                                        // The cutoff is built by adding years, months and days to
                                        // year 1. Subtracting one from each part turns the written
                                        // year, month and day into that exact calendar date at
                                        // midnight, and the comparison includes that moment.
                                        if (lasth.CreationDate >= 
                                            new DateTime(1, 1, 1).AddYears(2017-1).AddMonths(7-1).AddDays(1-1))
                                        {
                                            lasth.InvoiceType = "CM";
                                        }
                                        break;
                                }                                
                            }                           
                        }

                        if (!dr.IsNull("NumberPersons")) lasth.NumberPersons = Convert.ToInt32(dr["NumberPersons"].ToString());
                        if (!dr.IsNull("HoldingTaxValue")) lasth.HoldingTaxValue = StringUtils.StringToDecimal(dr["HoldingTaxValue"].ToString());
                        if (!dr.IsNull("TotalHoldingTaxes")) lasth.TotalHoldingTaxes = StringUtils.StringToDecimal(dr["TotalHoldingTaxes"].ToString());
                        if (!dr.IsNull("DueValue")) lasth.DueValue = StringUtils.StringToDecimal(dr["DueValue"].ToString());
                        if (!dr.IsNull("ATDocCodeId")) lasth.ATDocCodeId = dr["ATDocCodeId"].ToString();
                        if (!dr.IsNull("StatusReason")) lasth.StatusReason = dr["StatusReason"].ToString();
                        if (!dr.IsNull("EmissionReason")) lasth.EmissionReason = dr["EmissionReason"].ToString();
                        if (!dr.IsNull("KeyId")) lasth.DocumentKeyId = dr["KeyId"].ToString();

                        // Maps the series' numeric SourceBilling to a letter. For example, 2 or 3
                        // give "M", 1 gives "I", and 0 or any other value gives "P". Rows whose
                        // series has no SourceBilling also get "P". The SQL has already left out
                        // series whose value is 4, so that value does not reach here.
                        if (!dr.IsNull("SourceBilling"))
                        {
                            int lSourceBill = Convert.ToInt32(dr["SourceBilling"].ToString());
                            if (lSourceBill == 2 || lSourceBill == 3) lasth.SourceBilling = "M";
                            else if (lSourceBill == 1) lasth.SourceBilling = "I";
                            else lasth.SourceBilling = "P";
                        }
                        else
                        {
                            // A null SourceBilling can only come from a series row that joined
                            // without a value. The WHERE clause compares sourcebilling with 4, and
                            // a NULL fails that test, so left-joined rows with no series at all
                            // are filtered out.
                            lasth.SourceBilling = "P";
                        }
                        
                        if (!dr.IsNull("EACCode")) lasth.EACCode = dr["EACCode"].ToString();
                        // NumberCopies is 0 when the column is null or its text is not an integer,
                        // because TryParse sets its out value to 0 on failure. The SQL already
                        // turns a null into 0 with ifnull.
                        int lnum = 0;
                        if (!dr.IsNull("NumberCopies")) Int32.TryParse(dr["NumberCopies"].ToString(), out lnum);
                        lasth.NumberCopies = lnum;

                        // CashRegime follows the same rule and defaults to 0 when it is null or
                        // not parseable.
                        int lcashreg = 0;
                        if (!dr.IsNull("CashRegime")) Int32.TryParse(dr["CashRegime"].ToString(), out lcashreg);
                        lasth.CashRegime = lcashreg;

                        // The value is always 'N', 'F' or 'A', as set in the SQL, so the null
                        // check only guards the column read.
                        if (!dr.IsNull("InvoiceStatus"))
                        {
                            lasth.InvoiceStatus = dr["InvoiceStatus"].ToString();
                        }

                        if (!dr.IsNull("LineDiscountAmount"))
                        {
                            lasth.LineDiscountAmount = StringUtils.StringToDecimal(dr["LineDiscountAmount"].ToString());
                        }

                        if (!dr.IsNull("PaidAmount"))
                        {
                            lasth.PaidAmount = StringUtils.StringToDecimal(dr["PaidAmount"].ToString());
                        }

                        if (!dr.IsNull("AdvancementAmount"))
                        {
                            lasth.AdvancementAmount = StringUtils.StringToDecimal(dr["AdvancementAmount"].ToString());
                        }

                        if (!dr.IsNull("TotalNetAmount"))
                        {
                            lasth.TotalNetAmount = StringUtils.StringToDecimal(dr["TotalNetAmount"].ToString());
                        }

                        if (!dr.IsNull("TotalTaxAmount"))
                        {
                            lasth.TotalTaxAmount = StringUtils.StringToDecimal(dr["TotalTaxAmount"].ToString());
                        }

                        // DbUtil.GetBoolean is given the raw value, unlike the string conversions
                        // used for the other columns.
                        if (!dr.IsNull("HasTaxIncludedPrices"))
                        {
                            lasth.HasTaxIncludedPrices = DbUtil.GetBoolean(dr["HasTaxIncludedPrices"]);
                        }

                        // Each header is added only after all of its fields are set. A row that
                        // throws midway is never added, and the partial list is dropped because
                        // the catch returns null.
                        lresults.Add(lasth);
                    }

                    // Returns the list even when the query matched no rows; in that case it is
                    // empty.
                    return lresults;
                }
                else
                {
                    // Reached when GetDataTable returns null. This gives the same empty list, so
                    // callers cannot tell it apart from a query that matched nothing.
                    return lresults;
                }
            }
            catch (Exception ex)
            {
                // lasth is null only when the failure happened before the first row was mapped,
                // for example while building or running the SQL.
                if (lasth != null)
                {
                    // Logs the type, series and number of the header being filled, such as
                    // "LASTHEADER: 3 12/45". If the failure came before those fields were set, the
                    // logged values are their defaults.
                    Log.Write("LASTHEADER: " + lasth.DocumentTypeId + " " + lasth.SerieId + "/" + lasth.Number);
                }
                Log.Write(ex);
                // Returning null drops every row mapped so far, so the caller receives either all
                // headers or none.
                return null;
            }
        }

        #endregion
    }
}
