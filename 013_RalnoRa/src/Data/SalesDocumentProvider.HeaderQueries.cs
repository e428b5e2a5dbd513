/*
 * Reads sales document headers and lines through the partial class's shared _currentDb connection
 * and turns them into header entities, lightweight customer document lists, CRM line details or
 * full transaction documents. Suspended headers are mapped column by column from one joined query.
 * The other readers get header lists from DocumentHeaderProvider and then read each header's lines
 * from the DocumentsBodys table with GetAllDocumentBodyOf, joining both through
 * BuildFromOldEntities. Most readers log an exception and return null, so callers must tell a null
 * result (failure) from an empty list (no rows); GetForCustomerKeyIdSimple instead returns
 * whatever it built before the failure.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class SalesDocumentProvider
    {
        #region INTERNALS

        /// <summary>
        /// Obtem todos os documentos que estão pendentes
        /// </summary>
        /// <returns></returns>
        internal List<DocumentHeaderBE> GetAllSuspendedHeaders(string whereCondition)
        {
            // Builds one header per row of SuspendedDocumentsHeaders, left-joined to the document
            // type and series configuration tables. whereCondition is pasted verbatim after the
            // joins and inside the inner select, so it must be empty or a complete WHERE clause,
            // qualifying any column name that both joined tables share. Any exception, from the
            // query or from converting a single row, is logged and turns the whole result into
            // null. An empty list means the query ran and matched nothing.
            try
            {
                // Column list for the inner select. Several nullable columns are wrapped in ifnull
                // so the reader gets a default instead of NULL: zero for the holding tax, due
                // value, copies and payment mode, an empty string for the text codes, 1 for
                // TaxRegionId, and CreationDate for the load and unload dates. Some columns are
                // renamed with Holder aliases, and the mapping loop below must read them under
                // those alias names.
                string headerFields = @"   SuspendedDocumentsHeaders.Id as Id,    SuspendedDocumentsHeaders.Terminal as Terminal,    SuspendedDocumentsHeaders.Session as Session,    SuspendedDocumentsHeaders.Shift as Shift, 	SuspendedDocumentsHeaders.SaleZoneAreaObjectId as SaleZoneAreaObjectId, 	SuspendedDocumentsHeaders.SerieId as SerieId, 	SuspendedDocumentsHeaders.Number as Number,    SuspendedDocumentsHeaders.TotalCustomers as TotalCustomers, 	SuspendedDocumentsHeaders.OsDate as OsDate, 	SuspendedDocumentsHeaders.CreationDate as CreationDate,    SuspendedDocumentsHeaders.CreationUserId as CreationUserId, 	SuspendedDocumentsHeaders.CloseUserId as CloseUserId, 	SuspendedDocumentsHeaders.CloseDate as CloseDate, 	SuspendedDocumentsHeaders.EntityKeyId as EntityKeyId, 	SuspendedDocumentsHeaders.EntityDescription as EntityDescription, 	SuspendedDocumentsHeaders.EntityAddress as EntityAddress, 	SuspendedDocumentsHeaders.EntityPostalCode as EntityPostalCode,    SuspendedDocumentsHeaders.EntityCity as EntityCity, 	SuspendedDocumentsHeaders.EntityState as EntityState, 	SuspendedDocumentsHeaders.EntityVat as EntityVat, 	SuspendedDocumentsHeaders.CurrencyId as CurrencyId, 	SuspendedDocumentsHeaders.CurrencyRate as CurrencyRate,    SuspendedDocumentsHeaders.Discount as Discount, 	SuspendedDocumentsHeaders.DiscountValue as DiscountValue, 	SuspendedDocumentsHeaders.RoundValue as RoundValue,    SuspendedDocumentsHeaders.TotalIncome as TotalIncome, 	SuspendedDocumentsHeaders.TotalTaxes as TotalTaxes, 	SuspendedDocumentsHeaders.TotalDiscounts as TotalDiscounts,    SuspendedDocumentsHeaders.Total as Total, 	SuspendedDocumentsHeaders.PaymentType as PaymentType, 	SuspendedDocumentsHeaders.DocumentCopy as DocumentCopy, 	SuspendedDocumentsHeaders.Deleted as Deleted,    SuspendedDocumentsHeaders.SignatureHashPT as SignatureHashPT,    SuspendedDocumentsHeaders.SignatureVersionPT as SignatureVersionPT, 	SuspendedDocumentsHeaders.SignatureStampPT as SignatureStampPT, 	SuspendedDocumentsHeaders.NumDocCX as NumDocCX, 	SuspendedDocumentsHeaders.SubTotalReference as SubTotalReference, 	SuspendedDocumentsHeaders.DocReference as DocReference, 	SuspendedDocumentsHeaders.ExtraDocReference as ExtraDocReference, 	SuspendedDocumentsHeaders.DocumentTypeId as DocumentTypeId, 	SuspendedDocumentsHeaders.IdShop as IdShop,    SuspendedDocumentsHeaders.DueDate as DueDate, 	ifnull(LoadPlaceDate, Creationdate) as LoadPlaceDate, 	ifnull(UnLoadPlaceDate, Creationdate) as UnLoadPlaceDate, 	LoadPlaceDescription, 	UnLoadPlaceDescription, 	CarrierDescription, 	XConfigDocumentsTypes.Description as DocumentDescription,    SuspendedDocumentsHeaders.InvoiceType as InvoiceTypeHolder,	XConfigDocumentsTypes.KeyId as DocumentShortDescription,    XConfigDocumentsSeries.Description as SerieDescription,    SuspendedDocumentsHeaders.NumberPersons,    ifnull(SuspendedDocumentsHeaders.HoldingTaxValue,0) as HoldingTaxValue,    ifnull(SuspendedDocumentsHeaders.TotalHoldingTaxes,0) as TotalHoldingTaxes,    ifnull(SuspendedDocumentsHeaders.DueValue,0) as DueValue,    ifnull(SuspendedDocumentsHeaders.ATDocCodeId,'') as ATDocCodeId,    ifnull(SuspendedDocumentsHeaders.StatusReason,'') as StatusReason,   ifnull(SuspendedDocumentsHeaders.EmissionReason,'') as EmissionReason,   SuspendedDocumentsHeaders.DocumentKeyId as DocumentTypeShortDescriptionHolder,    XConfigDocumentsTypes.Description as DocumentTypeDescriptionHolder,    ifnull(SuspendedDocumentsHeaders.NumberCopies,0) as NumberCopies,    ifnull(SuspendedDocumentsHeaders.PaymentModeId, 0) as PaymentModeId,    SuspendedDocumentsHeaders.PaymentDivisionDiscount as PaymentDivisionDiscount,    SuspendedDocumentsHeaders.TotalServiceTax as TotalServiceTax,    SuspendedDocumentsHeaders.Guid as Guid,    SuspendedDocumentsHeaders.HasTaxIncludedPrices as HasTaxIncludedPrices,    SuspendedDocumentsHeaders.DiscountPercent1 as DiscountPercent1,    SuspendedDocumentsHeaders.DiscountPercent2 as DiscountPercent2,    SuspendedDocumentsHeaders.DiscountPercent3 as DiscountPercent3,    SuspendedDocumentsHeaders.LineDiscountAmount as LineDiscountAmount,    SuspendedDocumentsHeaders.PaidAmount as PaidAmount,    SuspendedDocumentsHeaders.AdvancementAmount as AdvancementAmount,    SuspendedDocumentsHeaders.TotalNetamount as TotalNetamount,    SuspendedDocumentsHeaders.TotalTaxAmount as TotalTaxAmount,    SuspendedDocumentsHeaders.EntityCountry as EntityCountry,    SuspendedDocumentsHeaders.CashierFlow as CashierFlow,    SuspendedDocumentsHeaders.Obs,    ifnull(SuspendedDocumentsHeaders.EntityAddressId,0) as EntityAddressId,    ifnull(SuspendedDocumentsHeaders.TaxRegionId,1) as TaxRegionId,    SuspendedDocumentsHeaders.ATCUD ";

                // The joined select is wrapped as DocHeaders and sorted on its SerieId and Id
                // columns, so rows come grouped by series ascending and, within a series, newest
                // Id first. Because the joins are left joins, headers whose type or series row is
                // missing still appear, with the joined descriptions as NULL.
                string query = " SELECT * FROM   (  SELECT   		<<HEADERFIELDS>>   		FROM SuspendedDocumentsHeaders   	left join XConfigDocumentsTypes on  		SuspendedDocumentsHeaders.DocumentTypeId = XConfigDocumentsTypes.Id  	left join XConfigDocumentsSeries on  		SuspendedDocumentsHeaders.SerieId = XConfigDocumentsSeries.Id  		" + whereCondition + "  ) as DocHeaders  ORDER BY SerieId, Id DESC ";

                // Swaps the placeholder for the column list; the template contains it exactly
                // once.
                query = query.Replace("<<HEADERFIELDS>>", headerFields);

                // A null table skips the loop and returns the empty list, so only an exception
                // produces null.
                DataTable dt = _currentDb.GetDataTable(query);
                List<DocumentHeaderBE> headerList = new List<DocumentHeaderBE>();

                if (dt != null)
                {

                    // Each nullable column is tested with IsNull before conversion. A NULL
                    // therefore leaves the property at whatever value DocumentHeaderBE gives it on
                    // construction, rather than throwing.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DocumentHeaderBE h = new DocumentHeaderBE();
                        DataRow row = dt.Rows[i];

                        // Id is converted without a null check, because every other field depends
                        // on it. A NULL here throws InvalidCastException, and the catch makes the
                        // whole method return null.
                        h.Id = Convert.ToInt32(row["Id"]);

                        if (!row.IsNull("Terminal"))
                        {
                            // Integer columns are read through their string form. A text value
                            // that is not a whole number throws FormatException and aborts the
                            // whole list, not just this row.
                            h.Terminal = Convert.ToInt32(row["Terminal"].ToString());
                        }

                        if (!row.IsNull("Session"))
                        {
                            h.Session = Convert.ToInt32(row["Session"].ToString());
                        }

                        if (!row.IsNull("Shift"))
                        {
                            h.Shift = Convert.ToInt32(row["Shift"].ToString());
                        }

                        if (!row.IsNull("SaleZoneAreaObjectId"))
                        {
                            h.SaleZoneAreaObjectId = Convert.ToInt32(row["SaleZoneAreaObjectId"].ToString());
                        }

                        if (!row.IsNull("SerieId"))
                        {
                            h.SerieId = Convert.ToInt32(row["SerieId"].ToString());
                        }

                        if (!row.IsNull("Number"))
                        {
                            h.Number = Convert.ToInt32(row["Number"].ToString());
                        }

                        if (!row.IsNull("OsDate"))
                        {
                            // Dates are turned into text and parsed back with Convert.ToDateTime,
                            // which uses the current culture's date format.
                            h.OsDate = Convert.ToDateTime(row["OsDate"].ToString());
                        }

                        if (!row.IsNull("CreationDate"))
                        {
                            h.CreationDate = Convert.ToDateTime(row["CreationDate"].ToString());
                        }

                        if (!row.IsNull("CreationUserId"))
                        {
                            h.CreationUserId = Convert.ToInt32(row["CreationUserId"].ToString());
                        }

                        if (!row.IsNull("CloseUserId"))
                        {
                            h.CloseUserId = Convert.ToInt32(row["CloseUserId"].ToString());
                        }

                        if (!row.IsNull("CloseDate"))
                        {
                            h.CloseDate = Convert.ToDateTime(row["CloseDate"].ToString());
                        }

                        if (!row.IsNull("EntityKeyId"))
                        {
                            h.EntityKeyId = row["EntityKeyId"].ToString();
                        }

                        if (!row.IsNull("EntityDescription"))
                        {
                            h.EntityDescription = row["EntityDescription"].ToString();
                        }

                        if (!row.IsNull("EntityAddress"))
                        {
                            h.EntityAddress = row["EntityAddress"].ToString();
                        }

                        if (!row.IsNull("EntityPostalCode"))
                        {
                            h.EntityPostalCode = row["EntityPostalCode"].ToString();
                        }

                        if (!row.IsNull("EntityCity"))
                        {
                            h.EntityCity = row["EntityCity"].ToString();
                        }

                        if (!row.IsNull("EntityState"))
                        {
                            h.EntityState = row["EntityState"].ToString();
                        }

                        if (!row.IsNull("EntityVat"))
                        {
                            h.EntityVat = row["EntityVat"].ToString();
                        }

                        if (!row.IsNull("CurrencyId"))
                        {
                            h.CurrencyId = Convert.ToInt32(row["CurrencyId"].ToString());
                        }

                        if (!row.IsNull("CurrencyRate"))
                        {
                            // Decimal columns are parsed from their text form by
                            // StringUtils.StringToDecimal rather than converted directly.
                            h.CurrencyRate = StringUtils.StringToDecimal(row["CurrencyRate"].ToString());
                        }

                        if (!row.IsNull("Discount"))
                        {
                            // Discount is kept as raw text, unlike DiscountValue, which is parsed
                            // into a decimal.
                            h.Discount = row["Discount"].ToString();
                        }

                        if (!row.IsNull("DiscountValue"))
                        {
                            h.DiscountValue = StringUtils.StringToDecimal(row["DiscountValue"].ToString());
                        }

                        if (!row.IsNull("RoundValue"))
                        {
                            h.RoundValue = StringUtils.StringToDecimal(row["RoundValue"].ToString());
                        }

                        if (!row.IsNull("TotalIncome"))
                        {
                            // TotalIncome, TotalTaxes and TotalDiscounts are stored as absolute
                            // values. A header saved with negative totals therefore comes back
                            // positive, and its sign is not kept on these properties.
                            h.TotalIncome = System.Math.Abs(StringUtils.StringToDecimal(row["TotalIncome"].ToString()));
                        }

                        if (!row.IsNull("TotalTaxes"))
                        {
                            h.TotalTaxes = System.Math.Abs(StringUtils.StringToDecimal(row["TotalTaxes"].ToString()));
                        }

                        if (!row.IsNull("TotalDiscounts"))
                        {
                            h.TotalDiscounts = System.Math.Abs(StringUtils.StringToDecimal(row["TotalDiscounts"].ToString()));
                        }

                        if (!row.IsNull("Total"))
                        {
                            // Total is made positive and rounded to two places. decimal.Round uses
                            // banker's rounding, so a stored -12.345 becomes 12.345 and then
                            // 12.34, while 12.355 becomes 12.36.
                            h.Total = decimal.Round(Math.Abs(StringUtils.StringToDecimal(row["Total"].ToString())), 2);
                        }

                        if (!row.IsNull("PaymentType"))
                        {
                            h.PaymentType = Convert.ToInt32(row["PaymentType"].ToString());
                        }

                        if (!row.IsNull("DocumentCopy"))
                        {
                            // The raw value is handed to DbUtil.GetBoolean together with the
                            // connection's DbType instead of being converted directly.
                            h.DocumentCopy = DbUtil.GetBoolean(_currentDb.DbType, row["DocumentCopy"]);
                        }

                        if (!row.IsNull("Deleted"))
                        {
                            h.Deleted = DbUtil.GetBoolean(_currentDb.DbType, row["Deleted"]);
                        }

                        if (!row.IsNull("TotalCustomers"))
                        {
                            h.TotalCustomers = Convert.ToInt32(row["TotalCustomers"].ToString());
                        }

                        if (!row.IsNull("SignatureHashPT"))
                        {
                            h.SignatureHashPT = row["SignatureHashPT"].ToString();
                        }

                        if (!row.IsNull("SignatureVersionPT"))
                        {
                            h.SignatureVersionPT = Convert.ToInt32(row["SignatureVersionPT"].ToString());
                        }

                        if (!row.IsNull("SignatureStampPT"))
                        {
                            h.SignatureStampPT = row["SignatureStampPT"].ToString();
                        }

                        if (!row.IsNull("NumDocCX"))
                        {
                            h.NumDocCX = Convert.ToInt32(row["NumDocCX"].ToString());
                        }

                        if (!row.IsNull("SubTotalReference"))
                        {
                            h.SubTotalReference = row["SubTotalReference"].ToString();
                        }

                        if (!row.IsNull("DocReference"))
                        {
                            h.DocReference = row["DocReference"].ToString();
                        }

                        if (!row.IsNull("DocumentTypeId"))
                        {
                            h.DocumentTypeId = Convert.ToInt32(row["DocumentTypeId"].ToString());
                        }

                        if (!row.IsNull("DocumentDescription"))
                        {
                            // DocumentDescription and DocumentTypeDescriptionHolder are both
                            // aliases of XConfigDocumentsTypes.Description, so the later
                            // assignment from the Holder alias writes the same value again.
                            h.DocumentTypeDescriptionHolder = row["DocumentDescription"].ToString();
                        }

                        if (!row.IsNull("DocumentShortDescription"))
                        {
                            // DocumentKeyId is first set from the type's KeyId. The header's own
                            // DocumentKeyId column, aliased DocumentTypeShortDescriptionHolder, is
                            // assigned to the same property further down and overrides this value
                            // whenever it is not NULL.
                            h.DocumentKeyId = row["DocumentShortDescription"].ToString();
                        }

                        if (!row.IsNull("IdShop"))
                        {
                            h.IdShop = Convert.ToInt32(row["IdShop"].ToString());
                        }

                        if (!row.IsNull("DueDate"))
                        {
                            // DueDate is converted from the raw value, not from its string form
                            // like the other dates.
                            h.DueDate = Convert.ToDateTime(row["DueDate"]);
                        }

                        if (!row.IsNull("LoadPlaceDate"))
                        {
                            // Because of ifnull, both place dates fall back to CreationDate and
                            // are NULL only when CreationDate is too. The select aliases the
                            // second one UnLoadPlaceDate; reading it as UnloadPlaceDate works
                            // because DataTable column lookup falls back to a case-insensitive
                            // match.
                            h.LoadPlaceDate = Convert.ToDateTime(row["LoadPlaceDate"].ToString());
                        }

                        if (!row.IsNull("UnloadPlaceDate"))
                        {
                            h.UnloadPlaceDate = Convert.ToDateTime(row["UnloadPlaceDate"].ToString());
                        }

                        if (!row.IsNull("LoadPlaceDescription"))
                        {
                            h.LoadPlaceDescription = row["LoadPlaceDescription"].ToString();
                        }

                        if (!row.IsNull("UnloadPlaceDescription"))
                        {
                            h.UnloadPlaceDescription = row["UnloadPlaceDescription"].ToString();
                        }

                        if (!row.IsNull("CarrierDescription"))
                        {
                            h.CarrierDescription = row["CarrierDescription"].ToString();
                        }

                        if (!row.IsNull("NumberPersons"))
                        {
                            h.NumberPersons = Convert.ToInt32(row["NumberPersons"].ToString());
                        }

                        if (!row.IsNull("HoldingTaxValue"))
                        {
                            // HoldingTaxValue, TotalHoldingTaxes and DueValue arrive as 0 through
                            // ifnull, so the IsNull test normally passes and zero is parsed.
                            h.HoldingTaxValue = StringUtils.StringToDecimal(row["HoldingTaxValue"].ToString());
                        }

                        if (!row.IsNull("TotalHoldingTaxes"))
                        {
                            h.TotalHoldingTaxes = StringUtils.StringToDecimal(row["TotalHoldingTaxes"].ToString());
                        }

                        if (!row.IsNull("DueValue"))
                        {
                            h.DueValue = StringUtils.StringToDecimal(row["DueValue"].ToString());
                        }

                        if (!row.IsNull("ATDocCodeId"))
                        {
                            // ATDocCodeId, StatusReason and EmissionReason arrive as empty strings
                            // instead of NULL, so these properties end up holding an empty string
                            // rather than their constructed value.
                            h.ATDocCodeId = row["ATDocCodeId"].ToString();
                        }

                        if (!row.IsNull("StatusReason"))
                        {
                            h.StatusReason = row["StatusReason"].ToString();
                        }

                        if (!row.IsNull("EmissionReason"))
                        {
                            h.EmissionReason = row["EmissionReason"].ToString();
                        }

                        if (!row.IsNull("DocumentTypeShortDescriptionHolder"))
                        {
                            h.DocumentKeyId = row["DocumentTypeShortDescriptionHolder"].ToString();
                        }

                        if (!row.IsNull("InvoiceTypeHolder"))
                        {
                            // The select renames InvoiceType to InvoiceTypeHolder, so the value is
                            // read under that alias.
                            h.InvoiceType = row["InvoiceTypeHolder"].ToString();
                        }

                        if (!row.IsNull("DocumentTypeDescriptionHolder"))
                        {
                            h.DocumentTypeDescriptionHolder = row["DocumentTypeDescriptionHolder"].ToString();
                        }

                        // NumberCopies defaults to 0 when the value is NULL or does not parse as a
                        // whole number. TryParse writes 0 to its out variable on failure, so a
                        // stored 2.5 also yields 0.
                        int numberCopies = 0;
                        if (!row.IsNull("NumberCopies"))
                        {
                            int.TryParse(row["NumberCopies"].ToString(), out numberCopies);
                        }
                        h.NumberCopies = numberCopies;

                        int paymentModeId;
                        // No IsNull test is done here. A DBNull gives an empty string through
                        // ToString, TryParse rejects it and leaves 0, which is the same value that
                        // ifnull already supplies in the query.
                        int.TryParse(row["PaymentModeId"].ToString(), out paymentModeId);
                        h.PaymentModeId = paymentModeId;

                        if (!row.IsNull("PaymentDivisionDiscount"))
                        {
                            h.PaymentDivisionDiscount = StringUtils.StringToDecimal(row["PaymentDivisionDiscount"].ToString());
                        }

                        if (!row.IsNull("TotalServiceTax"))
                        {
                            h.TotalServiceTax = StringUtils.StringToDecimal(row["TotalServiceTax"].ToString());
                        }

                        if (!row.IsNull("Guid") && !String.IsNullOrEmpty(row["Guid"].ToString()))
                        {
                            // A Guid is built only from a non-empty value. A non-empty string that
                            // is not in a Guid format makes the constructor throw, and the method
                            // returns null.
                            h.Guid = new Guid(row["Guid"].ToString());
                        }

                        //se o atributo Faturação em valores com IVA incluído não for nulo, então faz a conversão para detrminar se está activo ou não
                        if (!row.IsNull("HasTaxIncludedPrices"))
                        {
                            h.HasTaxIncludedPrices = DbUtil.GetBoolean(_currentDb.DbType, row["HasTaxIncludedPrices"]);
                        }
                        else //caso contrário é desativado
                        {
                            h.HasTaxIncludedPrices = false;
                        }

                        if (!row.IsNull("DiscountPercent1"))
                        {
                            h.DiscountPercent1 = StringUtils.StringToDecimal(row["DiscountPercent1"].ToString());
                        }

                        if (!row.IsNull("DiscountPercent2"))
                        {
                            h.DiscountPercent2 = StringUtils.StringToDecimal(row["DiscountPercent2"].ToString());
                        }

                        if (!row.IsNull("DiscountPercent3"))
                        {
                            h.DiscountPercent3 = StringUtils.StringToDecimal(row["DiscountPercent3"].ToString());
                        }

                        if (!row.IsNull("LineDiscountAmount"))
                        {
                            h.LineDiscountAmount = StringUtils.StringToDecimal(row["LineDiscountAmount"].ToString());
                        }

                        if (!row.IsNull("PaidAmount"))
                        {
                            h.PaidAmount = StringUtils.StringToDecimal(row["PaidAmount"].ToString());
                        }

                        if (!row.IsNull("AdvancementAmount"))
                        {
                            h.AdvancementAmount = StringUtils.StringToDecimal(row["AdvancementAmount"].ToString());
                        }

                        if (!row.IsNull("TotalNetAmount"))
                        {
                            // The select aliases this column TotalNetamount. The lookup by
                            // TotalNetAmount differs only in case and resolves through the same
                            // case-insensitive match.
                            h.TotalNetAmount = StringUtils.StringToDecimal(row["TotalNetAmount"].ToString());
                        }

                        if (!row.IsNull("TotalTaxAmount"))
                        {
                            h.TotalTaxAmount = StringUtils.StringToDecimal(row["TotalTaxAmount"].ToString());
                        }

                        if (!row.IsNull("EntityAddressId"))
                        {
                            h.EntityAddressId = Convert.ToInt32(row["EntityAddressId"].ToString());
                        }

                        if (!row.IsNull("EntityCountry"))
                        {
                            h.EntityCountry = row["EntityCountry"].ToString();
                        }

                        if (!row.IsNull("ExtraDocReference"))
                        {
                            h.ExtraDocReference = row["ExtraDocReference"].ToString();
                        }

                        if (!row.IsNull("CashierFlow"))
                        {
                            h.CashierFlow = Convert.ToInt32(row["CashierFlow"].ToString());
                        }

                        if (!row.IsNull("TaxRegionId"))
                        {
                            // TaxRegionId defaults to 1 twice: in the query through ifnull and
                            // again here.
                            h.TaxRegionId = Convert.ToInt32(row["TaxRegionId"].ToString());
                        }
                        else
                        {
                            h.TaxRegionId = 1;
                        }

                        if (!row.IsNull("obs"))
                        {
                            // The select exposes this column as Obs, and the lookup by obs relies
                            // on the case-insensitive match.
                            h.Obs = row["obs"].ToString();
                        }

                        if (!row.IsNull("ATCUD"))
                        {
                            // The ATCUD column is stored in DocumentSeriesId.
                            h.DocumentSeriesId = row["ATCUD"].ToString();
                        }

                        // Whatever Number was read from the row is discarded; after this line
                        // Number always equals Id.
                        h.Number = h.Id; //preencher o campo Number para manter compatibilidade com processos de vendas

                        headerList.Add(h);
                    }

                    return headerList;
                }

                return headerList;
            }
            catch (Exception ex)
            {
                // A failure on any row throws away the rows already mapped.
                Log.Write(ex);
                return null;
            }
        }

        #endregion INTERNALS

        #region

        /// <summary>
        /// Método que devolve uma lista de documentos
        /// </summary>
        /// <param name="initialDate">Data incial</param>
        /// <param name="finalDate">Data final</param>
        /// <returns></returns>
        public List<T> GetBetween<T>(DateTime initialDate, DateTime finalDate) where T : ItemTransactionDocument, new()
        {
            // Builds full documents for the headers that DocumentHeaderProvider.GetAllHeaders
            // returns for the two dates. Each header's lines are read from DocumentsBodys by type,
            // series and number and joined with the header through BuildFromOldEntities. A failure
            // at any step, for any header, logs the exception and returns null instead of a
            // partial list. With no headers the result is an empty list.
            List<T> docsList = new List<T>();
            List<DocumentHeaderBE> headers = new List<DocumentHeaderBE>();
            DocumentHeaderProvider headersProvider = new DocumentHeaderProvider(_currentDb);

            try
            {
                // If the headers cannot be read, the method returns null before any document is
                // built.
                headers = headersProvider.GetAllHeaders(initialDate, finalDate);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
            foreach (DocumentHeaderBE h in headers)
            {
                List<DocumentBodyBE> bodys = new List<DocumentBodyBE>();

                try
                {
                    // Lines are matched on the header's document type, series and number. This is
                    // one body query per header, so N headers cost N extra reads.
                    bodys = GetAllDocumentBodyOf(h.DocumentTypeId, h.SerieId, h.Number, "DocumentsBodys");
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    return null;
                }

                T doc = new T();
                try
                {
                    // The instance created by new T() is replaced by the builder's result.
                    doc = BuildFromOldEntities<T>(h, bodys, true, false);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    return null;
                }

                docsList.Add(doc);
            }

            return docsList;
        }


        /// <summary>
        /// Obtem uma lista de cabeçalhos de documentos
        /// </summary>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public List<DocumentHeaderBE> GetAllDocumentHeaderByCustomer(string customerId)
        {
            // Reads from the default DocumentsHeaders table.
            return GetAllDocumentHeaderByCustomer(customerId, null);
        }

        /// <summary>
        /// Returns the headers whose EntityKeyId equals customerId, newest CreationDate first, from
        /// DocumentsHeaders or from the table named by dataTable. The customer id is bound as a
        /// parameter, but the table name is concatenated into the SQL text, so dataTable must be a
        /// valid table name. Only each row's Id is used; the full header is then reloaded from the
        /// same table through DocumentHeaderProvider.Get, one query per row.
        /// </summary>
        public List<DocumentHeaderBE> GetAllDocumentHeaderByCustomer(string customerId, string dataTable)
        {
            try
            {
                string tableName = "DocumentsHeaders";

                if (dataTable != null)
                {
                    tableName = dataTable;
                }

                DbParameter customerParameter = _currentDb.CreateParameter("@p_customerId", customerId);
                DbParameter[] customerParameters = { customerParameter };

                DataTable dt = _currentDb.GetDataTable("SELECT * FROM " + tableName + " WHERE EntityKeyId=@p_customerId ORDER BY CreationDate DESC;", customerParameters);
                List<DocumentHeaderBE> headerList = new List<DocumentHeaderBE>();
                DocumentHeaderProvider headersProvider = new DocumentHeaderProvider(_currentDb);

                // If GetDataTable returned null, dt.Rows throws here, and the catch turns that
                // into a null result.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Headers are added in the query's order, newest first, because each one is
                    // loaded by its Id from the same table.
                    DocumentHeaderBE h = headersProvider.Get(Convert.ToInt32(dt.Rows[i]["Id"].ToString()), tableName);
                    headerList.Add(h);
                }

                return headerList;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }


        #endregion

        /// <summary>
        /// Builds lightweight documents for one customer, holding header fields, totals and
        /// document type flags but no lines. A document matches when its type's DocumentType is 0
        /// or 1 and either its EntityKeyId or the InvoiceEntity of its extra data equals
        /// entityKeyid; both tests use the same bound parameter. Unlike the other readers, an
        /// exception is logged and the documents built so far are returned, so a failure on a later
        /// row yields a shorter list rather than null.
        /// </summary>
        public List<T> GetForCustomerKeyIdSimple<T>(string entityKeyid) where T : ItemTransactionDocument, new()
        {
            List<T> customerdocumentsList = new List<T>();
            DbParameter p1 = _currentDb.CreateParameter("@p_entityKeyId", entityKeyid);
            DbParameter[] parameters = { p1 };

            // Total is signed by CashierFlow. A header with Total 50 and CashierFlow 1 yields 50,
            // with CashierFlow 2 yields -50, and with any other flow yields 0. The inner join
            // drops headers whose type row is missing; the left join keeps headers that have no
            // extra data.
            string query = @"SELECT 
                            dh.DocumentKeyId AS DocTypeKey,
                            DocType.Instances AS DocTypeInstances,
                            DocType.SendEmail AS DocTypeSendEmail,
                            DocType.KeepPDF AS DocTypeKeepPDF,
                            dh.Number,
                            dh.SerieId,
                            dh.DocumentTypeId,
                            dh.CreationDate,
                            dh.CreationUserId,
                            dh.DiscountPercent1,
                            dh.DiscountPercent2,
                            dh.DiscountPercent3,
                            dh.TotalDiscounts,
                            (CASE
                                WHEN dh.CashierFlow = 1 THEN dh.Total
                                WHEN dh.CashierFlow = 2 THEN -dh.Total
                                ELSE 0.000000
                            END) AS Total,
                            dh.Obs,
                            dh.Guid
                        FROM
                            DocumentsHeaders as dh
                            INNER JOIN XConfigDocumentsTypes AS DocType ON DocType.Id = dh.DocumentTypeId
                            LEFT JOIN documentsHeadersExtraData AS ExtraData ON dh.Guid = ExtraData.Guid
                        WHERE
                             (docType.DocumentType=0 or docType.DocumentType=1) and (dh.EntityKeyId = @p_entityKeyId or ExtraData.InvoiceEntity = @p_entityKeyId)
                        ORDER BY CreationDate DESC;";

            try
            {
                DataTable dt = _currentDb.GetDataTable(query, parameters);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    T customerdocument = new T();
                    // Each row gets a new TypeEntity filled with only the four type fields the
                    // query returns.
                    customerdocument.TypeEntity = new XConfigDocumentsTypesBE();
                    customerdocument.TypeEntity.KeyId = dt.Rows[i]["DocTypeKey"].ToString();
                    // These conversions have no null checks. A NULL in Instances, Number, SerieId,
                    // DocumentTypeId, CreationDate or CreationUserId becomes an empty string,
                    // which throws FormatException and ends the list at this row.
                    customerdocument.TypeEntity.Instances = Convert.ToInt32(dt.Rows[i]["DocTypeInstances"].ToString());
                    customerdocument.TypeEntity.SendEmail = DbUtil.GetBoolean(_currentDb.DbType, dt.Rows[i]["DocTypeSendEmail"]);
                    customerdocument.TypeEntity.KeepPDF = DbUtil.GetBoolean(_currentDb.DbType, dt.Rows[i]["DocTypeKeepPDF"]);
                    customerdocument.Number = Convert.ToInt32(dt.Rows[i]["Number"].ToString());
                    customerdocument.Series = Convert.ToInt32(dt.Rows[i]["SerieId"].ToString());
                    customerdocument.Type = Convert.ToInt32(dt.Rows[i]["DocumentTypeId"].ToString());
                    customerdocument.CreateDate = Convert.ToDateTime(dt.Rows[i]["CreationDate"].ToString());
                    customerdocument.SalesManId = Convert.ToInt32(dt.Rows[i]["CreationUserId"].ToString());
                    // An empty or NULL Guid throws FormatException here, so the list stops before
                    // this row.
                    customerdocument.Guid = new Guid(dt.Rows[i]["Guid"].ToString());
                    CommonStructures.DiscountPercentage headerDiscountPercentage = new CommonStructures.DiscountPercentage();
                    // The three header discount percentages are gathered into one
                    // DiscountPercentage, and TotalDiscounts becomes the header discount amount.
                    headerDiscountPercentage.Percentage1 = StringUtils.StringToDecimal(dt.Rows[i]["DiscountPercent1"].ToString());
                    headerDiscountPercentage.Percentage2 = StringUtils.StringToDecimal(dt.Rows[i]["DiscountPercent2"].ToString());
                    headerDiscountPercentage.Percentage3 = StringUtils.StringToDecimal(dt.Rows[i]["DiscountPercent3"].ToString());
                    customerdocument.HeaderDiscountPercentage = headerDiscountPercentage;
                    customerdocument.HeaderDiscountAmount = StringUtils.StringToDecimal(dt.Rows[i]["TotalDiscounts"].ToString());
                    // TotalAmount receives the signed total computed in the query, not the stored
                    // Total.
                    customerdocument.TotalAmount = StringUtils.StringToDecimal(dt.Rows[i]["Total"].ToString());
                    // A NULL Obs becomes an empty string, because DBNull.ToString() returns one.
                    customerdocument.Observation = dt.Rows[i]["Obs"].ToString();
                    customerdocumentsList.Add(customerdocument);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return customerdocumentsList;
        }

        /// <summary>
        /// Turns the lines of one stored document into CRM detail rows that hold the item
        /// description, prices, quantity, total and discount. The lines are read from
        /// DocumentsBodys by type, series and number. Only that read is guarded: a failure there
        /// yields null, while a document with no lines gives an empty collection.
        /// </summary>
        public ObservableCollection<SalesDocumentDetail> GetSimpleCrmDetailsForDoc(int documentType, int documentSeries, int documentNumber)
        {
            ObservableCollection<SalesDocumentDetail> list = new ObservableCollection<SalesDocumentDetail>();
            List<DocumentBodyBE> bodys = new List<DocumentBodyBE>();

            try
            {
                bodys = GetAllDocumentBodyOf(documentType, documentSeries, documentNumber, "DocumentsBodys");
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }

            foreach (DocumentBodyBE b in bodys)
            {
                SalesDocumentDetail detail = new SalesDocumentDetail();

                CommonStructures.DiscountPercentage discountPercentage = new CommonStructures.DiscountPercentage();
                discountPercentage.Percentage1 = b.DiscountPercent1;
                discountPercentage.Percentage2 = b.DiscountPercent2;
                discountPercentage.Percentage3 = b.DiscountPercent3;

                // An overall discount is taken from the Discount text only when that text is set
                // to something other than "0" and all three cascaded percentages are zero. For
                // example, Discount "10" with all three at 0 gives TotalPercentage 10, while
                // Discount "5" with DiscountPercent1 at 5 leaves TotalPercentage unset. A text
                // such as "0.00" is not equal to "0", so it passes the first test.
                if (!String.IsNullOrEmpty(b.Discount) && !b.Discount.Equals("0"))
                {
                    if (b.DiscountPercent1 == 0 && b.DiscountPercent2 == 0 && b.DiscountPercent3 == 0)
                    {
                        decimal parsedValue;
                        // TotalPercentage takes whatever value TryGetDecimal leaves in
                        // parsedValue, because its return value is not tested.
                        StringUtils.TryGetDecimal(b.Discount, out parsedValue);
                        discountPercentage.TotalPercentage = parsedValue;
                    }
                }

                detail.DiscountPercent = discountPercentage;

                // Item is a new ItemBE that carries only the description; a null ItemDescription
                // leaves Description as ItemBE sets it.
                detail.Item = new ItemBE();
                if (b.ItemDescription != null)
                {
                    detail.Item.Description = b.ItemDescription;
                }


                // The line's NetPrice becomes the net price and its RetailPrice becomes the
                // tax-included price.
                CommonStructures.Price price = new CommonStructures.Price();
                price.NetPrice = b.NetPrice;
                price.TaxIncludedPrice = b.RetailPrice;
                detail.Price = price;

                detail.Quantity = b.Quantity;
                detail.TotalAmount = b.TotalAmount;
                detail.ItemKeyId = b.ItemKeyId;

                list.Add(detail);
            }

            return list;
        }

        /// <summary>
        /// Builds documents for the headers that match criteria, passing a null
        /// LimitSelectionCriteria to GetAllHeaders. The LoadFullData flag decides whether lines are
        /// read, and the same flag is passed on to BuildFromOldEntities. A failure while reading
        /// the headers also returns null; with no matching headers the result is an empty list.
        /// </summary>
        public List<T> GetForTypeAndSeries<T>(DocumentSelectionCriteria criteria, bool LoadFullData = false) where T : ItemTransactionDocument, new()
        {
            List<T> docsList = new List<T>();
            DocumentHeaderProvider headersProvider = new DocumentHeaderProvider(_currentDb);
            List<DocumentHeaderBE> headers = new List<DocumentHeaderBE>();
            LimitSelectionCriteria limitCriteria = null;

            try
            {
                headers = headersProvider.GetAllHeaders(criteria, limitCriteria);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }

            foreach (DocumentHeaderBE h in headers)
            {
                T doc = new T();
                try
                {
                    // Bodies are read only when LoadFullData is set; otherwise the documents built
                    // here carry header data only. The first failure discards the list and returns null.
                    List<DocumentBodyBE> bodys = null;
                    if (LoadFullData)
                    {
                        bodys = GetAllDocumentBodyOf(h.DocumentTypeId, h.SerieId, h.Number, "DocumentsBodys");
                    }
                    doc = BuildFromOldEntities<T>(h, bodys, LoadFullData, false);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    return null;
                }

                docsList.Add(doc);
            }

            return docsList;
        }
    }
}
