/*
 * Collects the movement-of-goods document headers for a date range from MySQL and turns each
 * result row into a DocumentHeaderBE. One query joins three header tables with UNION ALL:
 * DocumentsHeaders, DocHeadersManual and DocHeadersCanceled. Each branch has the same filters:
 * creation date, series certification number, series SourceBilling other than SourceBilling.Z, and
 * a fixed set of invoice types. Rows from DocHeadersCanceled come back with Anulado and Deleted
 * set to 1 and status 'A'. The other two branches get 'N' or 'F' from the relation tables. The
 * method uses the shared _currentDb connection from the rest of the partial class, and it logs any
 * failure and returns null.
 */
using System;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using System.Data;
using System.Security.Cryptography;
using RalnoRa.Data;
using RalnoRa.Utils;
using RalnoRa.Entities;
using Npgsql;

namespace RalnoRa.Data.Document
{
    public partial class SaftDocumentProvider
    {

        /// <summary>
        /// StartDate and EndDate are inclusive and only their date part counts. Each is formatted
        /// as yyyy-MM-dd and compared with date(CreationDate), so a header created late on the
        /// EndDate day is still returned. The time of day in either argument has no effect.
        /// certificationNumber must match the series CertificationNumber exactly. The result is
        /// ordered by DocumentTypeId, then SerieId as text, then Number as a signed integer, so
        /// series 10 sorts before series 2, while number 10 sorts after number 9.
        /// </summary>
        private List<DocumentHeaderBE> GetMovementOfGoodsMySQL(DateTime StartDate, DateTime EndDate, string certificationNumber)
        {
            // The try covers both the query and the mapping of every row. One value that fails to
            // convert discards all rows read so far, and the caller gets null rather than a
            // partial list. Callers must treat null as a failure and an empty list as no matching
            // documents.
            try
            {
                // UNION ALL pairs columns by position, so all three SELECT lists must keep the
                // same columns in the same order; adding a field means adding it to each branch.
                // Amounts are rounded to six decimals. LoadPlaceDate and UnLoadPlaceDate fall back
                // to CreationDate, and text codes fall back to ''. The DISTINCT on
                // DocumentsRelations and the GROUP BY on documentsreferences keep each header to
                // one row. In the first branch, InvoiceStatus is 'F' if an FT, FS or FR document
                // references the header or a relation names it, and 'N' otherwise. The manual
                // branch checks only relations.
                string strSQLGetDocumentHeader = @" Select   
					*
				from 
					(SELECT 
						0 as Anulado,
			
							DB.Id,
							Terminal,
							Session,
							Shift,
							SaleZoneAreaObjectId,
							DB.SerieId,
							CAST(DB.Number as Signed) + 0 as Number,
							TotalCustomers,
							OsDate,
							CreationDate,
							CreationUserId,
							CloseUserId,
							CloseDate,
							EntityKeyId,
							EntityDescription,
							EntityAddress,
							EntityPostalCode,
							EntityCity,
							EntityState,
							EntityVat,
		                    EntityAddressId,
		                    EntityCountry,
							CurrencyId,
							CurrencyRate,
							Discount,
							round((DiscountValue + 0.000000), 6) as DiscountValue,
							round((RoundValue + 0.000000), 6) as RoundValue,
							round((TotalIncome + 0.000000), 6) as TotalIncome,
							round((TotalTaxes + 0.000000), 6) as TotalTaxes,
							round((TotalDiscounts + 0.000000), 6) as TotalDiscounts,
							round((Total + 0.000000), 6) as Total,
							PaymentType,
							DocumentCopy,
							0 as Deleted,
							SignatureHashPT,
							SignatureVersionPT,
							SignatureStampPT,
							NumDocCX,
							SubTotalReference,
							DocReference,
							DB.DocumentTypeId,
							InvoiceType,
							DueDate,
							ifnull(LoadPlaceDate, Creationdate) as LoadPlaceDate,
							ifnull(UnLoadPlaceDate, Creationdate) as UnLoadPlaceDate,
							LoadPlaceDescription,
							UnLoadPlaceDescription,
							CarrierDescription,
							DocumentKeyId as KeyId,
							NumberPersons,
							HoldingTaxValue,
							TotalHoldingTaxes,
							DueValue,
							ifnull(ATDocCodeId, '') as ATDocCodeId,
							ifnull(StatusReason, '') as StatusReason,
							ifnull(EmissionReason, '') as EmissionReason,
							xconfigdocumentsseries.SourceBilling as SourceBilling,
							xconfigdocumentsseries.EACCode as EACCode,
							ifnull(NumberCopies,0) as NumberCopies,
							xconfigdocumentsseries.CashRegime as CashRegime,
			Case 
					when 
							ref.HasReference is null 
					then 
							(CASE 
								when DR.RelatedNumber is null then 'N'
								ELSE 'F'
								END) 
					else 'F'
					END as InvoiceStatus,
		            LineDiscountAmount,
		            PaidAmount,
		            AdvancementAmount,
		            TotalNetAmount,
		            TotalTaxAmount,
		            HasTaxIncludedPrices
		
					FROM  DocumentsHeaders as DB
					left join xconfigdocumentsseries on DB.SerieId = xconfigdocumentsseries.Id
					left join (select distinct RelatedDocumentTypeId, RelatedSerieId, RelatedNumber from DocumentsRelations) as DR ON DB.DocumentTypeId = DR.RelatedDocumentTypeId
							and DB.SerieId = DR.RelatedSerieId
							and DB.Number = DR.RelatedNumber
		            left join  (Select OriginDocumentGuid, Count(DestinationDocumentGuid) as HasReference from documentsreferences
                left join documentsheaders on documentsreferences.DestinationDocumentGuid = documentsheaders.Guid
                where documentsheaders.Invoicetype = 'FT' or documentsheaders.Invoicetype = 'FS' or documentsheaders.Invoicetype = 'FR'
                group by OriginDocumentGuid ) as ref on  ref.OriginDocumentGuid = DB.Guid
					WHERE
						(date(DB.CreationDate) >= '" + StartDate.ToString("yyyy-MM-dd") + @"')
							and (date(DB.CreationDate) <= '" + EndDate.ToString("yyyy-MM-dd") + @"')
		            and xconfigdocumentsseries.sourcebilling <> " + (int)SourceBilling.Z + @"
		           <<CERTIFICATIONNUMBER>>
							and (invoiceType = 'GR' or invoicetype = 'GT'
							or invoicetype = 'GA'
							or invoicetype = 'GC'
							or invoicetype = 'GD'
							or invoicetype = 'GAF' or invoicetype = 'GDF' or invoicetype = 'NGT')
							UNION ALL SELECT 
						0 as Anulado,
			
							DBM.Id,
							Terminal,
							Session,
							Shift,
							SaleZoneAreaObjectId,
							DBM.SerieId,
							CAST(DBM.Number as Signed) + 0 as Number,
							TotalCustomers,
							OsDate,
							CreationDate,
							CreationUserId,
							CloseUserId,
							CloseDate,
							EntityKeyId,
							EntityDescription,
							EntityAddress,
							EntityPostalCode,
							EntityCity,
							EntityState,
							EntityVat,
		                    EntityAddressId,
		                    EntityCountry,
							CurrencyId,
							CurrencyRate,
							Discount,
							round((DiscountValue + 0.000000), 6) as DiscountValue,
							round((RoundValue + 0.000000), 6) as RoundValue,
							round((TotalIncome + 0.000000), 6) as TotalIncome,
							round((TotalTaxes + 0.000000), 6) as TotalTaxes,
							round((TotalDiscounts + 0.000000), 6) as TotalDiscounts,
							round((Total + 0.000000), 6) as Total,
							PaymentType,
							DocumentCopy,
							0 as Deleted,
							SignatureHashPT,
							SignatureVersionPT,
							SignatureStampPT,
							NumDocCX,
							SubTotalReference,
							DocReference,
							DBM.DocumentTypeId,
							InvoiceType,
							DueDate,
							ifnull(LoadPlaceDate, Creationdate) as LoadPlaceDate,
							ifnull(UnLoadPlaceDate, Creationdate) as UnLoadPlaceDate,
							LoadPlaceDescription,
							UnLoadPlaceDescription,
							CarrierDescription,
							DocumentKeyId as KeyId,
							NumberPersons,
							HoldingTaxValue,
							TotalHoldingTaxes,
							DueValue,
							ifnull(ATDocCodeId, '') as ATDocCodeId,
							ifnull(StatusReason, '') as StatusReason,
							ifnull(EmissionReason, '') as EmissionReason,
							xconfigdocumentsseries.SourceBilling as SourceBilling,
							xconfigdocumentsseries.EACCode as EACCode,
							ifnull(NumberCopies,0) as NumberCopies,
							xconfigdocumentsseries.CashRegime as CashRegime,
		    CASE 
								when DR.RelatedNumber is null then 'N'
								ELSE 'F'
								END as InvoiceStatus,
		            LineDiscountAmount,
		            PaidAmount,
		            AdvancementAmount,
		            TotalNetAmount,
		            TotalTaxAmount,
		            HasTaxIncludedPrices
					FROM  DocHeadersManual as DBM
					left join xconfigdocumentsseries on DBM.SerieId = xconfigdocumentsseries.Id
					left join (select distinct RelatedDocumentTypeId, RelatedSerieId, RelatedNumber from DocumentsRelations) as DR ON DBM.DocumentTypeId = DR.RelatedDocumentTypeId
							and DBM.SerieId = DR.RelatedSerieId
							and DBM.Number = DR.RelatedNumber
					WHERE
						(date(DBM.CreationDate) >= '" + StartDate.ToString("yyyy-MM-dd") + @"')
							and (date(DBM.CreationDate) <= '" + EndDate.ToString("yyyy-MM-dd") + @"')
		            and xconfigdocumentsseries.sourcebilling <> " + (int)SourceBilling.Z + @"
		           <<CERTIFICATIONNUMBER>>
							and (invoiceType = 'GR' or invoicetype = 'GT'
							or invoicetype = 'GA'
							or invoicetype = 'GC'
							or invoicetype = 'GD'
							or invoicetype = 'GAF' or invoicetype = 'GDF' or invoicetype = 'NGT')
							UNION ALL SELECT 
						1 as Anulado,
			
							DB2.Id,
							Terminal,
							Session,
							Shift,
							SaleZoneAreaObjectId,
							DB2.SerieId,
							CAST(DB2.Number as Signed) + 0 as Number,
							TotalCustomers,
							OsDate,
							CreationDate,
							CreationUserId,
							CloseUserId,
							CloseDate,
							EntityKeyId,
							EntityDescription,
							EntityAddress,
							EntityPostalCode,
							EntityCity,
							EntityState,
							EntityVat,
		                    EntityAddressId,
		                    EntityCountry,
							CurrencyId,
							CurrencyRate,
							Discount,
							round((DiscountValue + 0.000000), 6) as DiscountValue,
							round((RoundValue + 0.000000), 6) as RoundValue,
							round((TotalIncome + 0.000000), 6) as TotalIncome,
							round((TotalTaxes + 0.000000), 6) as TotalTaxes,
							round((TotalDiscounts + 0.000000), 6) as TotalDiscounts,
							round((Total + 0.000000), 6) as Total,
							PaymentType,
							DocumentCopy,
							1 as Deleted,
							SignatureHashPT,
							SignatureVersionPT,
							SignatureStampPT,
							NumDocCX,
							SubTotalReference,
							DocReference,
							DB2.DocumentTypeId,
							InvoiceType,
							DueDate,
							ifnull(LoadPlaceDate, Creationdate) as LoadPlaceDate,
							ifnull(UnLoadPlaceDate, Creationdate) as UnLoadPlaceDate,
							LoadPlaceDescription,
							UnLoadPlaceDescription,
							CarrierDescription,
							DocumentKeyId as KeyId,
							NumberPersons,
							HoldingTaxValue,
							TotalHoldingTaxes,
							DueValue,
							ifnull(ATDocCodeId, '') as ATDocCodeId,
							ifnull(StatusReason, '') as StatusReason,
							ifnull(EmissionReason, '') as EmissionReason,
							xconfigdocumentsseries.SourceBilling as SourceBilling,
							xconfigdocumentsseries.EACCode as EACCode,
							ifnull(NumberCopies,0) as NumberCopies,
							xconfigdocumentsseries.CashRegime as CashRegime,
							'A' as InvoiceStatus,
		            LineDiscountAmount,
		            PaidAmount,
		            AdvancementAmount,
		            TotalNetAmount,
		            TotalTaxAmount,
		            HasTaxIncludedPrices
					from  DocHeadersCanceled as DB2
					left join xconfigdocumentsseries on DB2.SerieId = xconfigdocumentsseries.Id
					WHERE
						(date(DB2.CreationDate) >= '" + StartDate.ToString("yyyy-MM-dd") + @"')
							and (date(DB2.CreationDate) <= '" + EndDate.ToString("yyyy-MM-dd") + @"')
		            and xconfigdocumentsseries.sourcebilling <> " + (int)SourceBilling.Z + @"
		           <<CERTIFICATIONNUMBER>>
							and (invoiceType = 'GR' or invoicetype = 'GT'
							or invoicetype = 'GA'
							or invoicetype = 'GC'
							or invoicetype = 'GD'
							or invoicetype = 'GAF' or invoicetype = 'GDF' or invoicetype = 'NGT')
							) as Mov
					ORDER BY DocumentTypeId , Cast(SerieId as char) , Cast(Number as signed); ";

                // The placeholder appears once in each of the three branches, and Replace
                // substitutes every occurrence, so all branches filter on the same certification
                // number. The value goes through MySqlHelper.EscapeString before it is wrapped in
                // single quotes, so a quote inside it stays part of the compared text. The
                // replacement starts with " and", because the placeholder sits between two other
                // AND conditions.
                strSQLGetDocumentHeader = strSQLGetDocumentHeader.Replace("<<CERTIFICATIONNUMBER>>", " and xconfigdocumentsseries.CertificationNumber = '" + MySqlHelper.EscapeString(certificationNumber) + "'");

                // If the returned table is null, the method returns an empty list below rather
                // than null.
                DataTable dataTable = _currentDb.GetDataTable(strSQLGetDocumentHeader);
                List<DocumentHeaderBE> documentHeaderColection = new List<DocumentHeaderBE>();
                // When there is no table, documentHeaderColection stays empty and is returned as
                // is.
                if (dataTable != null)
                {
                    DocumentHeaderBE documentHeaderBE;

                    // Rows are read in the query's ORDER BY order, and the list keeps that order
                    // for the caller.
                    for (int iRow = 0; iRow < dataTable.Rows.Count; iRow++)
                    {
                        // A new object is made for every row. Fields whose column is NULL are
                        // skipped, so they keep whatever value a new DocumentHeaderBE starts with
                        // rather than a value from an earlier row.
                        documentHeaderBE = new DocumentHeaderBE();

                        var row = dataTable.Rows[iRow];

                        // Id is read without a null check, because each branch selects it straight
                        // from its header table's Id column.
                        documentHeaderBE.Id = Convert.ToInt32(row["Id"]);
                        if (!row.IsNull("Terminal"))
                        {
                            // Integer fields are converted through their string form. Text that is
                            // not a whole number throws FormatException, which the outer catch
                            // turns into a null result for the whole call.
                            documentHeaderBE.Terminal = Convert.ToInt32(row["Terminal"].ToString());
                        }
                        if (!row.IsNull("Session"))
                        {
                            documentHeaderBE.Session = Convert.ToInt32(row["Session"].ToString());
                        }
                        if (!row.IsNull("Shift"))
                        {
                            documentHeaderBE.Shift = Convert.ToInt32(row["Shift"].ToString());
                        }
                        if (!row.IsNull("SaleZoneAreaObjectId"))
                        {
                            documentHeaderBE.SaleZoneAreaObjectId = Convert.ToInt32(row["SaleZoneAreaObjectId"].ToString());
                        }
                        if (!row.IsNull("SerieId"))
                        {
                            documentHeaderBE.SerieId = Convert.ToInt32(row["SerieId"].ToString());
                        }
                        if (!row.IsNull("Number"))
                        {
                            // The SQL casts Number to signed so that it sorts numerically. A value
                            // outside the Int32 range makes Convert.ToInt32 throw
                            // OverflowException, and the whole result is lost.
                            documentHeaderBE.Number = Convert.ToInt32(row["Number"].ToString());
                        }
                        if (!row.IsNull("OsDate"))
                        {
                            // Dates are turned into text with ToString and parsed back with
                            // Convert.ToDateTime. Both steps use the current culture, so they
                            // agree as long as that culture does not change between them.
                            documentHeaderBE.OsDate = Convert.ToDateTime(row["OsDate"].ToString());
                        }
                        if (!row.IsNull("CreationDate"))
                        {
                            documentHeaderBE.CreationDate = Convert.ToDateTime(row["CreationDate"].ToString());
                        }
                        if (!row.IsNull("CreationUserId"))
                        {
                            documentHeaderBE.CreationUserId = Convert.ToInt32(row["CreationUserId"].ToString());
                        }
                        if (!row.IsNull("CloseUserId"))
                        {
                            documentHeaderBE.CloseUserId = Convert.ToInt32(row["CloseUserId"].ToString());
                        }
                        if (!row.IsNull("CloseDate"))
                        {
                            documentHeaderBE.CloseDate = Convert.ToDateTime(row["CloseDate"].ToString());
                        }
                        if (!row.IsNull("EntityKeyId"))
                        {
                            documentHeaderBE.EntityKeyId = row["EntityKeyId"].ToString();
                        }
                        if (!row.IsNull("EntityDescription"))
                        {
                            documentHeaderBE.EntityDescription = row["EntityDescription"].ToString();
                        }
                        if (!row.IsNull("EntityAddress"))
                        {
                            documentHeaderBE.EntityAddress = row["EntityAddress"].ToString();
                        }
                        if (!row.IsNull("EntityPostalCode"))
                        {
                            documentHeaderBE.EntityPostalCode = row["EntityPostalCode"].ToString();
                        }
                        if (!row.IsNull("EntityCity"))
                        {
                            documentHeaderBE.EntityCity = row["EntityCity"].ToString();
                        }
                        if (!row.IsNull("EntityState"))
                        {
                            documentHeaderBE.EntityState = row["EntityState"].ToString();
                        }

                        if (!row.IsNull("EntityVat"))
                        {
                            documentHeaderBE.EntityVat = row["EntityVat"].ToString();
                        }

                        if (!row.IsNull("EntityAddressId"))
                        {
                            documentHeaderBE.EntityAddressId = Convert.ToInt32(row["EntityAddressId"].ToString());
                        }

                        if (!row.IsNull("EntityCountry"))
                        {
                            documentHeaderBE.EntityCountry = row["EntityCountry"].ToString();
                        }
                        if (!row.IsNull("CurrencyId"))
                        {
                            documentHeaderBE.CurrencyId = Convert.ToInt32(row["CurrencyId"].ToString());
                        }
                        if (!row.IsNull("CurrencyRate"))
                        {
                            // Unlike the whole-number fields, decimal amounts are parsed through
                            // StringUtils.StringToDecimal.
                            documentHeaderBE.CurrencyRate = StringUtils.StringToDecimal(row["CurrencyRate"].ToString());
                        }
                        if (!row.IsNull("Discount"))
                        {
                            documentHeaderBE.Discount = row["Discount"].ToString();
                        }
                        if (!row.IsNull("DiscountValue"))
                        {
                            documentHeaderBE.DiscountValue = StringUtils.StringToDecimal(row["DiscountValue"].ToString());
                        }
                        if (!row.IsNull("RoundValue"))
                        {
                            documentHeaderBE.RoundValue = StringUtils.StringToDecimal(row["RoundValue"].ToString());
                        }
                        // The SQL already rounds these four totals to six decimals. Unlike the
                        // fields around them, they are parsed with StringUtils.TryGetDecimal.
                        if (!row.IsNull("TotalIncome"))
                        {
                            decimal totalIncome;
                            // The boolean result is not read, so TotalIncome gets whatever value
                            // the call leaves in the out variable.
                            StringUtils.TryGetDecimal(row["TotalIncome"].ToString(), out totalIncome);
                            documentHeaderBE.TotalIncome = totalIncome;
                        }
                        if (!row.IsNull("TotalTaxes"))
                        {
                            decimal totalTaxes;
                            // Same pattern as TotalIncome: the assigned value is whatever
                            // TryGetDecimal wrote to totalTaxes.
                            StringUtils.TryGetDecimal(row["TotalTaxes"].ToString(), out totalTaxes);
                            documentHeaderBE.TotalTaxes = totalTaxes;
                        }
                        if (!row.IsNull("TotalDiscounts"))
                        {
                            decimal totalDiscounts;
                            // Same pattern again: the out value is assigned whether or not parsing
                            // succeeded.
                            StringUtils.TryGetDecimal(row["TotalDiscounts"].ToString(), out totalDiscounts);
                            documentHeaderBE.TotalDiscounts = totalDiscounts;
                        }
                        if (!row.IsNull("Total"))
                        {
                            decimal total;
                            // Total follows the same TryGetDecimal pattern as the three totals
                            // above it.
                            StringUtils.TryGetDecimal(row["Total"].ToString(), out total);
                            documentHeaderBE.Total = total;
                        }
                        if (!row.IsNull("PaymentType"))
                        {
                            documentHeaderBE.PaymentType = Convert.ToInt32(row["PaymentType"].ToString());
                        }
                        if (!row.IsNull("DocumentCopy"))
                        {
                            // Unlike the other fields, DocumentCopy is passed as the raw object,
                            // not its string form. For a numeric column, Convert.ToBoolean returns
                            // true for any non-zero value.
                            documentHeaderBE.DocumentCopy = Convert.ToBoolean(row["DocumentCopy"]);
                        }
                        if (!row.IsNull("Deleted"))
                        {
                            // Deleted is a literal in the SQL: 0 in the DocumentsHeaders and
                            // DocHeadersManual branches and 1 in the DocHeadersCanceled branch. So
                            // this flag shows which table the row came from.
                            documentHeaderBE.Deleted = Convert.ToBoolean(row["Deleted"]);
                        }
                        if (!row.IsNull("TotalCustomers"))
                        {
                            documentHeaderBE.TotalCustomers = Convert.ToInt32(row["TotalCustomers"].ToString());
                        }
                        if (!row.IsNull("SignatureHashPT"))
                        {
                            documentHeaderBE.SignatureHashPT = row["SignatureHashPT"].ToString();
                        }
                        if (!row.IsNull("SignatureVersionPT"))
                        {
                            documentHeaderBE.SignatureVersionPT = Convert.ToInt32(row["SignatureVersionPT"].ToString());
                        }
                        if (!row.IsNull("SignatureStampPT"))
                        {
                            documentHeaderBE.SignatureStampPT = row["SignatureStampPT"].ToString();
                        }
                        if (!row.IsNull("NumDocCX"))
                        {
                            documentHeaderBE.NumDocCX = Convert.ToInt32(row["NumDocCX"].ToString());
                        }
                        if (!row.IsNull("SubTotalReference"))
                        {
                            documentHeaderBE.SubTotalReference = row["SubTotalReference"].ToString();
                        }
                        if (!row.IsNull("DocReference"))
                        {
                            documentHeaderBE.DocReference = row["DocReference"].ToString();
                        }
                        if (!row.IsNull("DocumentTypeId"))
                        {
                            documentHeaderBE.DocumentTypeId = Convert.ToInt32(row["DocumentTypeId"].ToString());
                        }
                        if (!row.IsNull("DueDate"))
                        {
                            documentHeaderBE.DueDate = Convert.ToDateTime(row["DueDate"].ToString());
                        }
                        if (!row.IsNull("LoadPlaceDate"))
                        {
                            // The SQL already replaces a missing LoadPlaceDate with CreationDate,
                            // so this field is null only when CreationDate is null as well.
                            documentHeaderBE.LoadPlaceDate = Convert.ToDateTime(row["LoadPlaceDate"].ToString());
                        }
                        if (!row.IsNull("LoadPlaceDescription"))
                        {
                            documentHeaderBE.LoadPlaceDescription = row["LoadPlaceDescription"].ToString();
                        }
                        // The SQL alias is spelled UnLoadPlaceDate. Lookup by column name in a
                        // DataRow falls back to a case-insensitive match, so "UnloadPlaceDate"
                        // still finds it.
                        if (!row.IsNull("UnloadPlaceDate"))
                        {
                            documentHeaderBE.UnloadPlaceDate = Convert.ToDateTime(row["UnloadPlaceDate"].ToString());
                        }
                        if (!row.IsNull("UnloadPlaceDescription"))
                        {
                            // The same case-insensitive lookup applies to the
                            // UnLoadPlaceDescription column.
                            documentHeaderBE.UnloadPlaceDescription = row["UnloadPlaceDescription"].ToString();
                        }
                        if (!row.IsNull("CarrierDescription"))
                        {
                            documentHeaderBE.CarrierDescription = row["CarrierDescription"].ToString();
                        }
                        if (!row.IsNull("InvoiceType"))
                        {
                            documentHeaderBE.InvoiceType = row["InvoiceType"].ToString();
                        }
                        if (!row.IsNull("NumberPersons"))
                        {
                            documentHeaderBE.NumberPersons = Convert.ToInt32(row["NumberPersons"].ToString());
                        }
                        if (!row.IsNull("HoldingTaxValue"))
                        {
                            documentHeaderBE.HoldingTaxValue = StringUtils.StringToDecimal(row["HoldingTaxValue"].ToString());
                        }
                        if (!row.IsNull("TotalHoldingTaxes"))
                        {
                            documentHeaderBE.TotalHoldingTaxes = StringUtils.StringToDecimal(row["TotalHoldingTaxes"].ToString());
                        }
                        if (!row.IsNull("DueValue"))
                        {
                            documentHeaderBE.DueValue = StringUtils.StringToDecimal(row["DueValue"].ToString());
                        }
                        // The SQL turns a missing ATDocCodeId into '', so this check always passes
                        // and the property holds '' when there is no code. StatusReason and
                        // EmissionReason below are handled the same way.
                        if (!row.IsNull("ATDocCodeId"))
                        {
                            documentHeaderBE.ATDocCodeId = row["ATDocCodeId"].ToString();
                        }
                        if (!row.IsNull("StatusReason"))
                        {
                            documentHeaderBE.StatusReason = row["StatusReason"].ToString();
                        }
                        if (!row.IsNull("EmissionReason"))
                        {
                            documentHeaderBE.EmissionReason = row["EmissionReason"].ToString();
                        }
                        // KeyId is the SQL alias of the DocumentKeyId column, and it is stored
                        // back in DocumentKeyId.
                        if (!row.IsNull("KeyId"))
                        {
                            documentHeaderBE.DocumentKeyId = row["KeyId"].ToString();
                        }
                        if (!row.IsNull("SourceBilling"))
                        {
                            // The numeric series setting becomes a one-letter code.
                            // SourceBilling.M and SourceBilling.D both give "M", and
                            // SourceBilling.I gives "I". Any other value gives "P", and so does a
                            // NULL column in the else below. For example, a series whose
                            // SourceBilling equals (int)SourceBilling.D is reported as "M".
                            int sourceb = Convert.ToInt32(row["SourceBilling"].ToString());
                            if (sourceb == (int)SourceBilling.M || sourceb == (int)SourceBilling.D) documentHeaderBE.SourceBilling = "M";
                            else if (sourceb == (int)SourceBilling.I) documentHeaderBE.SourceBilling = "I";
                            else documentHeaderBE.SourceBilling = "P";
                        }
                        else documentHeaderBE.SourceBilling = documentHeaderBE.SourceBilling = "P";
                        // EACCode comes from the series row, not the header, so headers in the
                        // same series share it.
                        if (!row.IsNull("EACCode"))
                        {
                            documentHeaderBE.EACCode = row["EACCode"].ToString();
                        }

                        // The SQL already returns 0 for a missing NumberCopies. int.TryParse also
                        // sets the value to 0 when the text is not an integer, so NumberCopies is
                        // always set, with 0 as the fallback.
                        int nNumberCopies = 0;
                        if (!row.IsNull("NumberCopies"))
                        {
                            int.TryParse(row["NumberCopies"].ToString(), out nNumberCopies);
                        }

                        documentHeaderBE.NumberCopies = nNumberCopies;

                        // CashRegime also comes from the series. It defaults to 0 when the column
                        // is NULL or its text does not parse as an integer.
                        int cashRegime = 0;
                        if (!row.IsNull("CashRegime"))
                        {
                            int.TryParse(row["CashRegime"].ToString(), out cashRegime);
                        }

                        documentHeaderBE.CashRegime = cashRegime;

                        // InvoiceStatus is always produced by the SQL: 'A' for cancelled headers,
                        // and 'F' or 'N' for the other two branches, as described in the query.
                        if (!row.IsNull("InvoiceStatus"))
                        {
                            documentHeaderBE.InvoiceStatus = row["InvoiceStatus"].ToString();
                        }
                        if (!row.IsNull("LineDiscountAmount"))
                        {
                            documentHeaderBE.LineDiscountAmount = StringUtils.StringToDecimal(row["LineDiscountAmount"].ToString());
                        }
                        if (!row.IsNull("PaidAmount"))
                        {
                            documentHeaderBE.PaidAmount = StringUtils.StringToDecimal(row["PaidAmount"].ToString());
                        }
                        if (!row.IsNull("AdvancementAmount"))
                        {
                            documentHeaderBE.AdvancementAmount = StringUtils.StringToDecimal(row["AdvancementAmount"].ToString());
                        }
                        if (!row.IsNull("TotalNetAmount"))
                        {
                            documentHeaderBE.TotalNetAmount = StringUtils.StringToDecimal(row["TotalNetAmount"].ToString());
                        }
                        if (!row.IsNull("TotalTaxAmount"))
                        {
                            documentHeaderBE.TotalTaxAmount = StringUtils.StringToDecimal(row["TotalTaxAmount"].ToString());
                        }
                        if (!row.IsNull("HasTaxIncludedPrices"))
                        {
                            // This flag goes through DbUtil.GetBoolean rather than
                            // Convert.ToBoolean, which the DocumentCopy and Deleted flags use.
                            documentHeaderBE.HasTaxIncludedPrices = DbUtil.GetBoolean(row["HasTaxIncludedPrices"]);
                        }

                        // Each header is added only after all its fields are set, so the list
                        // never holds a half-mapped entry.
                        documentHeaderColection.Add(documentHeaderBE);
                    }
                }

                return documentHeaderColection;

            }
            catch (Exception ex)
            {
                // The exception is logged and then swallowed. Callers see only null, whether the
                // query or the conversion of a row failed.
                Log.Write(ex);
                return null;
            }
        }
    }
}
