/*
 * Builds SQL text for reading document headers from a SQLite database and turns the rows into
 * DocumentHeaderBE entities. GetHeaderConditions converts a DocumentSelectionCriteria object into
 * a WHERE clause string. GetAllHeaders builds its own optional date filter and reads two header
 * tables, DocumentsHeaders and DocHeadersManual, combined with UNION ALL. Each half is left-joined
 * to the document type and series configuration tables, and every result row is mapped field by
 * field onto a new entity. The two methods share no state, and GetAllHeaders does not call
 * GetHeaderConditions. The InvoiceTypeHolder name that GetHeaderConditions filters on is the alias
 * that GetAllHeaders' column lists give to XConfigDocumentsTypes.InvoiceType. Both methods put
 * values into the SQL by string concatenation rather than parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace RalnoRa.Data
{

    public partial class SqliteDA
    {
        #region GetHeaderConditions (Partial Document Query)

        /// <summary>
        /// Builds the WHERE clause for a partial document query from the selection criteria. Each
        /// criterion that is set adds one condition, and the conditions are joined with AND. If no
        /// criterion is set, it returns null rather than an empty string, so callers must check for
        /// null before appending. Numeric values are written into the SQL text as they format.
        /// Entity keys and invoice types are quoted and escaped.
        /// </summary>
        internal String GetHeaderConditions(RalnoRa.Entities.DocumentSelectionCriteria criteria)
        {
            // The order of the if-blocks below sets the order of the conditions in the final
            // clause. For example, TypeId 3 and SeriesId 2 with nothing else set give " WHERE
            // DocumentTypeId=3 AND SerieId=2".
            List<String> conditionList = new List<string>();
            if (criteria.TypeId != null)
            {

                // string.Format writes the value's text form straight into the SQL without quotes,
                // so that text has to read as a numeric literal for the statement to parse.
                conditionList.Add(string.Format("DocumentTypeId={0}", criteria.TypeId));

            }

            if (criteria.SeriesId != null)
            {

                conditionList.Add(string.Format("SerieId={0}", criteria.SeriesId));

            }

            // Each range has three cases. Both bounds give an inclusive BETWEEN, and a single
            // bound gives an open-ended comparison. InitialNumber 10 with FinalNumber 20 yields
            // "Number BETWEEN 10 AND 20", and FinalNumber 20 alone yields "Number <= 20". If the
            // initial bound is greater than the final one, BETWEEN matches no row.
            if ((criteria.InitialNumber != null) && (criteria.FinalNumber != null))
            {

                conditionList.Add(string.Format("Number BETWEEN {0} AND {1}", criteria.InitialNumber, criteria.FinalNumber));

            }
            else if (criteria.InitialNumber != null)
            {

                conditionList.Add(string.Format("Number >= {0}", criteria.InitialNumber));

            }
            else if (criteria.FinalNumber != null)
            {

                conditionList.Add(string.Format("Number <= {0}", criteria.FinalNumber));

            }

            if ((criteria.InitialEntity != null) && (criteria.FinalEntity != null))
            {

                // Doubling each single quote keeps a quote inside the key from ending the SQL
                // literal. A key AB'1 is written as 'AB''1'. Both bounds are inclusive, and the
                // values go in as quoted text literals, unlike the numeric criteria.
                conditionList.Add(string.Format("EntityKeyId BETWEEN '{0}' AND '{1}'", criteria.InitialEntity.Replace("'", "''"), criteria.FinalEntity.Replace("'", "''")));

            }
            else if (criteria.InitialEntity != null)
            {

                conditionList.Add(string.Format("EntityKeyId >= '{0}'", criteria.InitialEntity.Replace("'", "''")));

            }
            else if (criteria.FinalEntity != null)
            {

                conditionList.Add(string.Format("EntityKeyId <= '{0}'", criteria.FinalEntity.Replace("'", "''")));

            }

            // Salesman bounds filter the CreationUserId column. They follow the same three-way
            // pattern as Number and are written unquoted.
            if ((criteria.InitialSalesman != null) && (criteria.FinalSalesman != null))
            {

                conditionList.Add(string.Format("CreationUserId BETWEEN {0} AND {1}", criteria.InitialSalesman, criteria.FinalSalesman));

            }

            else if (criteria.InitialSalesman != null)
            {

                conditionList.Add(string.Format("CreationUserId >= {0}", criteria.InitialSalesman));

            }
            else if (criteria.FinalSalesman != null)
            {

                conditionList.Add(string.Format("CreationUserId <= {0}", criteria.FinalSalesman));

            }

            // date() cuts CreationDate down to its day, so the bounds cover whole days. A row
            // created in the evening of the final day still matches. Comparing the full timestamp
            // text against the bare 'yyyy-MM-dd' bound would exclude it, because the longer text
            // sorts after the bound. Any time of day in InitialDate or FinalDate is dropped by the
            // format string.
            if (criteria.InitialDate != null && criteria.FinalDate != null)
            {
                // .Value is read only inside a branch where both nullable dates were checked for
                // null.
                DateTime tempIniDate = criteria.InitialDate.Value;
                DateTime tempEndDate = criteria.FinalDate.Value;
                conditionList.Add(string.Format("date(CreationDate) BETWEEN '{0}' AND '{1}'", tempIniDate.ToString("yyyy-MM-dd"), tempEndDate.ToString("yyyy-MM-dd")));


            }
            else if (criteria.InitialDate != null)
            {
                DateTime tempIniDate = criteria.InitialDate.Value;
                conditionList.Add(string.Format("date(CreationDate) >= '{0}'", tempIniDate.ToString("yyyy-MM-dd")));

            }
            else if (criteria.FinalDate != null)
            {
                DateTime tempEndDate = criteria.FinalDate.Value;
                conditionList.Add(string.Format("date(CreationDate) <= '{0}'", tempEndDate.ToString("yyyy-MM-dd")));

            }
            // add invoice types condition, if exists
            if (criteria.InvoiceTypes != null && criteria.InvoiceTypes.Count > 0)
            {
                // Quotes are escaped entry by entry on the array. Null entries are left as null,
                // and String.Join writes them as empty text, which shows up as '' in the IN list.
                var aux = criteria.InvoiceTypes.ToArray();
                for (int k = 0; k < aux.Length; k++)
                {
                    if (aux[k] != null)
                    {
                        aux[k] = aux[k].Replace("'", "''");
                    }
                }
                // InvoiceTypes FT and FS produce " InvoiceTypeHolder IN ('FT','FS') ". The leading
                // and trailing spaces have no effect once the condition is joined with AND.
                conditionList.Add(string.Format(" InvoiceTypeHolder IN ('{0}') ", String.Join("','", aux)));
            }

            if (conditionList != null && conditionList.Count > 0)
            {
                // The leading space lets a caller append the result directly after its FROM or
                // JOIN text. All conditions are combined with AND, so a row has to satisfy every
                // criterion that is set.
                string theString = " WHERE " + String.Join(" AND ", conditionList.ToArray());

                return theString;

            }
            else
            {

                // Concatenating a null string with + in C# adds nothing, so a caller that only
                // concatenates gets an unfiltered query. Any caller that dereferences the result
                // has to check for null first.
                return null;

            }
        }

        #endregion

        /// <summary>
        /// Reads every header from both DocumentsHeaders and DocHeadersManual, optionally limited
        /// to an inclusive range of creation days. Rows are ordered by SerieId ascending and then
        /// Id descending. initialDate and finalDate are ignored when filterDate is false. A null
        /// table from the database yields an empty list, and any exception during the query or
        /// mapping is logged and yields null.
        /// </summary>
        public List<RalnoRa.Entities.DocumentHeaderBE> GetAllHeaders(DateTime initialDate, DateTime finalDate, bool filterDate)
        {

            try
            {

                // When the date filter is off, condi stays empty, so both halves of the union
                // select every row of their table.
                string condi = "";
                if (filterDate)
                {
                    // strftime rewrites CreationDate as yyyy-MM-dd text, and that layout sorts in
                    // date order. The text BETWEEN therefore works as an inclusive day range. The
                    // same condition string is placed into both halves of the union.
                    condi = "WHERE strftime('%Y-%m-%d',CreationDate) BETWEEN '" + initialDate.ToString("yyyy-MM-dd") + "' AND '" + finalDate.ToString("yyyy-MM-dd") + "'";
                }

                // This list must keep the same number and order of columns as
                // commonLoadPlaceFields. UNION ALL pairs columns by position, and the combined
                // result takes its column names from the first SELECT. Adding + 0.000000 makes
                // SQLite return a floating-point value even for an integer-stored amount. The
                // ifnull calls give fallbacks: LoadPlaceDate and UnLoadPlaceDate fall back to
                // CreationDate, the reason texts to '', NumberCopies and EntityAddressId to 0, and
                // TaxRegionId to 1.
                string commonHeaderFields = @"   DocumentsHeaders.Id as Id,  
  DocumentsHeaders.Terminal as Terminal,  
	DocumentsHeaders.Session as Session,  
	DocumentsHeaders.Shift as Shift, 
	DocumentsHeaders.SaleZoneAreaObjectId as SaleZoneAreaObjectId, 
	DocumentsHeaders.SerieId as SerieId, 
	DocumentsHeaders.Number as Number,  
  DocumentsHeaders.TotalCustomers as TotalCustomers, 
	DocumentsHeaders.OsDate as OsDate, 
	DocumentsHeaders.CreationDate as CreationDate,  
  DocumentsHeaders.CreationUserId as CreationUserId, 
	DocumentsHeaders.CloseUserId as CloseUserId, 
	DocumentsHeaders.CloseDate as CloseDate, 
	DocumentsHeaders.EntityKeyId as EntityKeyId, 
	DocumentsHeaders.EntityDescription as EntityDescription, 
	DocumentsHeaders.EntityAddress as EntityAddress, 
	DocumentsHeaders.EntityPostalCode as EntityPostalCode,  
  DocumentsHeaders.EntityCity as EntityCity, 
	DocumentsHeaders.EntityState as EntityState, 
	DocumentsHeaders.EntityVat as EntityVat, 
	DocumentsHeaders.CurrencyId as CurrencyId, 
	DocumentsHeaders.CurrencyRate + 0.000000 as CurrencyRate,  
  DocumentsHeaders.Discount as Discount, 
	DocumentsHeaders.DiscountValue + 0.000000 as DiscountValue, 
	DocumentsHeaders.RoundValue as RoundValue,  
  DocumentsHeaders.TotalIncome + 0.000000 as TotalIncome, 
	DocumentsHeaders.TotalTaxes + 0.000000 as TotalTaxes, 
	DocumentsHeaders.TotalDiscounts + 0.000000 as TotalDiscounts,  
  DocumentsHeaders.Total + 0.000000 as Total, 
	DocumentsHeaders.PaymentType as PaymentType, 
	DocumentsHeaders.DocumentCopy as DocumentCopy, 
	DocumentsHeaders.Deleted as Deleted,  
  DocumentsHeaders.SignatureHashPT as SignatureHashPT,  
  DocumentsHeaders.SignatureVersionPT as SignatureVersionPT, 
	DocumentsHeaders.SignatureStampPT as SignatureStampPT, 
	DocumentsHeaders.NumDocCX as NumDocCX, 
	DocumentsHeaders.SubTotalReference as SubTotalReference, 
	DocumentsHeaders.DocReference as DocReference, 
	DocumentsHeaders.DocumentTypeId as DocumentTypeId, 
	DocumentsHeaders.IdShop as IdShop,  
  DocumentsHeaders.DueDate as DueDate, 
	ifnull(LoadPlaceDate, Creationdate) as LoadPlaceDate, 
	ifnull(UnLoadPlaceDate, Creationdate) as UnLoadPlaceDate, 
	LoadPlaceDescription, 
	UnLoadPlaceDescription, 
	CarrierDescription, 
	XConfigDocumentsTypes.Description as DocumentDescription, 
	XConfigDocumentsTypes.KeyId as DocumentShortDescription,  
  XConfigDocumentsSeries.Description as SerieDescription,  
  DocumentsHeaders.NumberPersons,  
  DocumentsHeaders.HoldingTaxValue + 0.000000 as HoldingTaxValue,  
  DocumentsHeaders.DueValue + 0.000000 as DueValue,  
  DocumentsHeaders.TotalHoldingTaxes + 0.000000 as TotalHoldingTaxes,  
  ifnull(DocumentsHeaders.ATDocCodeId,'') as ATDocCodeId,  
  ifnull(DocumentsHeaders.StatusReason,'') as StatusReason,  
  ifnull(DocumentsHeaders.EmissionReason,'') as EmissionReason,  
  ifnull(DocumentsHeaders.NumberCopies,0) as NumberCopies,  
  XConfigDocumentsTypes.KeyId as DocumentTypeShortDescriptionHolder,  
  XConfigDocumentsTypes.InvoiceType as InvoiceTypeHolder,  
  XConfigDocumentsTypes.Description as DocumentTypeDescriptionHolder,  
  DocumentsHeaders.PaymentModeId as PaymentModeId,  
  DocumentsHeaders.PaymentDivisionDiscount + 0.000000 as PaymentDivisionDiscount,  
  DocumentsHeaders.TotalServiceTax + 0.000000 as TotalServiceTax,  
  DocumentsHeaders.Guid as Guid,  
  DocumentsHeaders.HasTaxIncludedPrices as HasTaxIncludedPrices,  
  DocumentsHeaders.DiscountPercent1 + 0.000000 as DiscountPercent1,  
  DocumentsHeaders.DiscountPercent2 + 0.000000 as DiscountPercent2,  
  DocumentsHeaders.DiscountPercent3 + 0.000000 as DiscountPercent3,  
  DocumentsHeaders.LineDiscountAmount as LineDiscountAmount,  
  DocumentsHeaders.PaidAmount + 0.000000 as PaidAmount,  
  DocumentsHeaders.AdvancementAmount + 0.000000 as AdvancementAmount,  
  DocumentsHeaders.TotalNetamount + 0.000000 as TotalNetamount,  
  DocumentsHeaders.TotalTaxAmount + 0.000000 as TotalTaxAmount,  
  ifnull(DocumentsHeaders.EntityAddressId,0) as EntityAddressId,  
  DocumentsHeaders.InvoiceType as InvoiceType,  
  DocumentsHeaders.DocumentKeyId as DocumentKeyId,  
  DocumentsHeaders.CashierFlow as CashierFlow,  
  DocumentsHeaders.ExtraDocReference as ExtraDocReference,  
  DocumentsHeaders.EntityCountry as EntityCountry,  
  DocumentsHeaders.CashierFlow as CashierFlow,  
  ifnull(DocumentsHeaders.EntityAddressId,0) as EntityAddressId,  
  ifnull(DocumentsHeaders.TaxRegionId,1) as TaxRegionId,  
  DocumentsHeaders.CheckingAccountFlow as CheckingAccountFlow,  
  DocumentsHeaders.PublicRelationsId as PublicRelationsId,  
  DocumentsHeaders.Points as Points,  
  DocumentsHeaders.ClientVat as ClientVat,  
  DocumentsHeaders.CheckSum as CheckSum ";
                // This list is the DocHeadersManual counterpart of commonHeaderFields, column for
                // column. Unqualified columns such as LoadPlaceDescription and CarrierDescription
                // resolve to whichever joined table has a column of that name.
                string commonLoadPlaceFields = @"   DocHeadersManual.Id as Id,  
  DocHeadersManual.Terminal as Terminal,  
	DocHeadersManual.Session as Session,  
	DocHeadersManual.Shift as Shift, 
	DocHeadersManual.SaleZoneAreaObjectId as SaleZoneAreaObjectId, 
	DocHeadersManual.SerieId as SerieId, 
	DocHeadersManual.Number as Number,  
  DocHeadersManual.TotalCustomers as TotalCustomers, 
	DocHeadersManual.OsDate as OsDate, 
	DocHeadersManual.CreationDate as CreationDate,  
  DocHeadersManual.CreationUserId as CreationUserId, 
	DocHeadersManual.CloseUserId as CloseUserId, 
	DocHeadersManual.CloseDate as CloseDate, 
	DocHeadersManual.EntityKeyId as EntityKeyId, 
	DocHeadersManual.EntityDescription as EntityDescription, 
	DocHeadersManual.EntityAddress as EntityAddress, 
	DocHeadersManual.EntityPostalCode as EntityPostalCode,  
  DocHeadersManual.EntityCity as EntityCity, 
	DocHeadersManual.EntityState as EntityState, 
	DocHeadersManual.EntityVat as EntityVat, 
	DocHeadersManual.CurrencyId as CurrencyId, 
	DocHeadersManual.CurrencyRate + 0.000000 as CurrencyRate,  
  DocHeadersManual.Discount as Discount, 
	DocHeadersManual.DiscountValue + 0.000000 as DiscountValue, 
	DocHeadersManual.RoundValue as RoundValue,  
  DocHeadersManual.TotalIncome + 0.000000 as TotalIncome, 
	DocHeadersManual.TotalTaxes + 0.000000 as TotalTaxes, 
	DocHeadersManual.TotalDiscounts + 0.000000 as TotalDiscounts,  
  DocHeadersManual.Total + 0.000000 as Total, 
	DocHeadersManual.PaymentType as PaymentType, 
	DocHeadersManual.DocumentCopy as DocumentCopy, 
	DocHeadersManual.Deleted as Deleted,  
  DocHeadersManual.SignatureHashPT as SignatureHashPT,  
  DocHeadersManual.SignatureVersionPT as SignatureVersionPT, 
	DocHeadersManual.SignatureStampPT as SignatureStampPT, 
	DocHeadersManual.NumDocCX as NumDocCX, 
	DocHeadersManual.SubTotalReference as SubTotalReference, 
	DocHeadersManual.DocReference as DocReference, 
	DocHeadersManual.DocumentTypeId as DocumentTypeId, 
	DocHeadersManual.IdShop as IdShop,  
  DocHeadersManual.DueDate as DueDate, 
	ifnull(LoadPlaceDate, Creationdate) as LoadPlaceDate, 
	ifnull(UnLoadPlaceDate, Creationdate) as UnLoadPlaceDate, 
	LoadPlaceDescription, 
	UnLoadPlaceDescription, 
	CarrierDescription, 
	XConfigDocumentsTypes.Description as DocumentDescription, 
	XConfigDocumentsTypes.KeyId as DocumentShortDescription,  
  XConfigDocumentsSeries.Description as SerieDescription,  
  DocHeadersManual.NumberPersons,  
  DocHeadersManual.HoldingTaxValue + 0.000000 as HoldingTaxValue,  
  DocHeadersManual.DueValue + 0.000000 as DueValue,  
  DocHeadersManual.TotalHoldingTaxes + 0.000000 as TotalHoldingTaxes,  
  ifnull(DocHeadersManual.ATDocCodeId,'') as ATDocCodeId,  
  ifnull(DocHeadersManual.StatusReason,'') as StatusReason,  
  ifnull(DocHeadersManual.EmissionReason,'') as EmissionReason,  
  ifnull(DocHeadersManual.NumberCopies,0) as NumberCopies,  
  XConfigDocumentsTypes.KeyId as DocumentTypeShortDescriptionHolder,  
  XConfigDocumentsTypes.InvoiceType as InvoiceTypeHolder, 
  XConfigDocumentsTypes.Description as DocumentTypeDescriptionHolder,  
  DocHeadersManual.PaymentModeId as PaymentModeId,  
  DocHeadersManual.PaymentDivisionDiscount + 0.000000 as PaymentDivisionDiscount,  
  DocHeadersManual.TotalServiceTax + 0.000000 as TotalServiceTax,  
  DocHeadersManual.Guid as Guid,  
  DocHeadersManual.HasTaxIncludedPrices as HasTaxIncludedPrices,  
  DocHeadersManual.DiscountPercent1 as DiscountPercent1,  
  DocHeadersManual.DiscountPercent2 as DiscountPercent2,  
  DocHeadersManual.DiscountPercent3 as DiscountPercent3,  
  DocHeadersManual.LineDiscountAmount + 0.000000 as LineDiscountAmount,  
  DocHeadersManual.PaidAmount + 0.000000 as PaidAmount,  
  DocHeadersManual.AdvancementAmount + 0.000000 as AdvancementAmount,  
  DocHeadersManual.TotalNetamount + 0.000000 as TotalNetamount,  
  DocHeadersManual.TotalTaxAmount + 0.000000 as TotalTaxAmount,  
  ifnull(DocHeadersManual.EntityAddressId,0) as EntityAddressId,  
  DocHeadersManual.InvoiceType as InvoiceType,  
  DocHeadersManual.DocumentKeyId as DocumentKeyId,  
  DocHeadersManual.CashierFlow as CashierFlow,  
  DocHeadersManual.ExtraDocReference as ExtraDocReference,  
  DocHeadersManual.EntityCountry as EntityCountry,  
  DocHeadersManual.CashierFlow as CashierFlow,  
  ifnull(DocHeadersManual.EntityAddressId,0) as EntityAddressId,  
  ifnull(DocHeadersManual.TaxRegionId,1) as TaxRegionId,  
  DocHeadersManual.CheckingAccountFlow as CheckingAccountFlow,  
  DocHeadersManual.PublicRelationsId as PublicRelationsId,  
  DocHeadersManual.Points as Points,  
  DocHeadersManual.ClientVat as ClientVat,  
  DocHeadersManual.CheckSum as CheckSum ";
                // The outer SELECT wraps the union as the derived table DHM so that ORDER BY sorts
                // the combined rows of both tables. condi is concatenated into each half here,
                // while the field lists go in through placeholders afterwards. The left joins keep
                // header rows whose type or series has no configuration row; the joined
                // description columns are then null.
                string compoundQuery = @"SELECT * FROM (" +
                    "   SELECT  " +
                    @"		<<HEADERFIELDS>>  
		FROM DocumentsHeaders  
	left join XConfigDocumentsTypes on  
		DocumentsHeaders.DocumentTypeId = XConfigDocumentsTypes.Id  
	left join XConfigDocumentsSeries on  
		DocumentsHeaders.SerieId = XConfigDocumentsSeries.Id  
		" + condi +
                   @"  UNION all  
	SELECT  
		<<HEADERMANUALFIELDS>>  
		FROM DocHeadersManual  
	left join XConfigDocumentsTypes on  
		DocHeadersManual.DocumentTypeId = XConfigDocumentsTypes.Id  
	left join XConfigDocumentsSeries on  
		DocHeadersManual.SerieId = XConfigDocumentsSeries.Id  
		" + condi + "  ) as DHM  ORDER BY SerieId, Id DESC;";
                // The placeholders are replaced only after the query string is complete. Each one
                // appears once, so each Replace fills exactly one SELECT list.
                compoundQuery = compoundQuery.Replace("<<HEADERFIELDS>>", commonHeaderFields);
                compoundQuery = compoundQuery.Replace("<<HEADERMANUALFIELDS>>", commonLoadPlaceFields);
                // The result may be null, which the check below turns into an empty list rather
                // than an error.
                DataTable table = Db.CurrentDatabase.GetDataTable(compoundQuery);

                List<RalnoRa.Entities.DocumentHeaderBE> list = new List<RalnoRa.Entities.DocumentHeaderBE>();

                if (table != null)
                {
                    // Fill Document Headers
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        var row = table.Rows[i];

                        RalnoRa.Entities.DocumentHeaderBE entity = new RalnoRa.Entities.DocumentHeaderBE();

                        // Id is converted with no null check. A null Id makes Convert.ToInt32
                        // throw, and the catch then logs it and returns null for the whole call,
                        // not just this row.
                        entity.Id = Convert.ToInt32(row["Id"]);

                        #region Common process
                        if (!row.IsNull("Terminal"))
                        {
                            // Most integer columns are read through ToString and then parsed, so
                            // the stored value is handled as text whatever its storage type. Text
                            // that is not an integer throws FormatException, which ends the whole
                            // call through the catch.
                            entity.Terminal = Convert.ToInt32(row["Terminal"].ToString());
                        }

                        if (!row.IsNull("Session"))
                        {
                            entity.Session = Convert.ToInt32(row["Session"].ToString());
                        }

                        if (!row.IsNull("Shift"))
                        {
                            entity.Shift = Convert.ToInt32(row["Shift"].ToString());
                        }

                        if (!row.IsNull("SaleZoneAreaObjectId"))
                        {
                            entity.SaleZoneAreaObjectId = Convert.ToInt32(row["SaleZoneAreaObjectId"].ToString());
                        }

                        if (!row.IsNull("SerieId"))
                        {
                            entity.SerieId = Convert.ToInt32(row["SerieId"].ToString());
                        }

                        if (!row.IsNull("Number"))
                        {
                            entity.Number = Convert.ToInt32(row["Number"].ToString());
                        }

                        if (!row.IsNull("OsDate"))
                        {
                            // Convert.ToDateTime on a string parses it with the current culture. A
                            // stored date text the culture cannot read throws and ends the call.
                            entity.OsDate = Convert.ToDateTime(row["OsDate"].ToString());
                        }

                        if (!row.IsNull("CreationDate"))
                        {
                            entity.CreationDate = Convert.ToDateTime(row["CreationDate"].ToString());
                        }

                        if (!row.IsNull("CreationUserId"))
                        {
                            entity.CreationUserId = Convert.ToInt32(row["CreationUserId"].ToString());
                        }

                        if (!row.IsNull("CloseUserId"))
                        {
                            entity.CloseUserId = Convert.ToInt32(row["CloseUserId"].ToString());
                        }

                        if (!row.IsNull("CloseDate"))
                        {
                            entity.CloseDate = Convert.ToDateTime(row["CloseDate"].ToString());
                        }

                        if (!row.IsNull("EntityKeyId"))
                        {
                            entity.EntityKeyId = row["EntityKeyId"].ToString();
                        }

                        if (!row.IsNull("EntityDescription"))
                        {
                            entity.EntityDescription = row["EntityDescription"].ToString();
                        }

                        if (!row.IsNull("EntityAddress"))
                        {
                            entity.EntityAddress = row["EntityAddress"].ToString();
                        }

                        if (!row.IsNull("EntityPostalCode"))
                        {
                            entity.EntityPostalCode = row["EntityPostalCode"].ToString();
                        }

                        if (!row.IsNull("EntityCity"))
                        {
                            entity.EntityCity = row["EntityCity"].ToString();
                        }

                        if (!row.IsNull("EntityState"))
                        {
                            entity.EntityState = row["EntityState"].ToString();
                        }

                        if (!row.IsNull("EntityVat"))
                        {
                            entity.EntityVat = row["EntityVat"].ToString();
                        }

                        if (!row.IsNull("CurrencyId"))
                        {
                            entity.CurrencyId = Convert.ToInt32(row["CurrencyId"].ToString());
                        }

                        if (!row.IsNull("CurrencyRate"))
                        {
                            // Amount columns arrive as reals because of the + 0.000000 in the SQL.
                            // Their text is turned into a decimal by StringToDecimal.
                            entity.CurrencyRate = Utils.StringUtils.StringToDecimal(row["CurrencyRate"].ToString());
                        }

                        if (!row.IsNull("Discount"))
                        {
                            entity.Discount = row["Discount"].ToString();
                        }

                        if (!row.IsNull("DiscountValue"))
                        {
                            entity.DiscountValue = Utils.StringUtils.StringToDecimal(row["DiscountValue"].ToString());
                        }

                        if (!row.IsNull("RoundValue"))
                        {
                            entity.RoundValue = Utils.StringUtils.StringToDecimal(row["RoundValue"].ToString());
                        }

                        if (!row.IsNull("TotalIncome"))
                        {
                            var ti = Utils.StringUtils.StringToDecimal(row["TotalIncome"].ToString());
                            // Math.Abs drops the stored sign, so a header stored with TotalIncome
                            // -50 reports 50. TotalTaxes, TotalDiscounts and Total are treated the
                            // same way.
                            entity.TotalIncome = Math.Abs(ti);
                        }

                        if (!row.IsNull("TotalTaxes"))
                        {
                            var tt = Utils.StringUtils.StringToDecimal(row["TotalTaxes"].ToString());
                            entity.TotalTaxes = Math.Abs(tt);
                        }

                        if (!row.IsNull("TotalDiscounts"))
                        {

                            var tdds = Utils.StringUtils.StringToDecimal(row["TotalDiscounts"].ToString());
                            entity.TotalDiscounts = Math.Abs(tdds);
                        }

                        if (!row.IsNull("Total"))
                        {
                            var td = Utils.StringUtils.StringToDecimal(row["Total"].ToString());
                            // Total is also rounded to two places with Decimal.Round, which rounds
                            // midpoints to even. A parsed value of -12.345 becomes 12.345 and then
                            // 12.34, while 12.355 becomes 12.36.
                            entity.Total = Decimal.Round(Math.Abs(td), 2);
                        }

                        if (!row.IsNull("PaymentType"))
                        {
                            entity.PaymentType = Convert.ToInt32(row["PaymentType"].ToString());
                        }

                        if (!row.IsNull("DocumentCopy"))
                        {
                            // Boolean columns go through DbUtil.GetBoolean with the raw cell
                            // object, not its text.
                            entity.DocumentCopy = DbUtil.GetBoolean(row["DocumentCopy"]);
                        }

                        if (!row.IsNull("Deleted"))
                        {
                            entity.Deleted = DbUtil.GetBoolean(row["Deleted"]);
                        }

                        if (!row.IsNull("TotalCustomers"))
                        {
                            entity.TotalCustomers = Convert.ToInt32(row["TotalCustomers"].ToString());
                        }

                        if (!row.IsNull("SignatureHashPT"))
                        {
                            entity.SignatureHashPT = row["SignatureHashPT"].ToString();
                        }

                        if (!row.IsNull("SignatureVersionPT"))
                        {
                            entity.SignatureVersionPT = Convert.ToInt32(row["SignatureVersionPT"].ToString());
                        }

                        if (!row.IsNull("SignatureStampPT"))
                        {
                            entity.SignatureStampPT = row["SignatureStampPT"].ToString();
                        }

                        if (!row.IsNull("NumDocCX"))
                        {
                            entity.NumDocCX = Convert.ToInt32(row["NumDocCX"].ToString());
                        }

                        if (!row.IsNull("SubTotalReference"))
                        {
                            entity.SubTotalReference = row["SubTotalReference"].ToString();
                        }

                        if (!row.IsNull("DocReference"))
                        {
                            entity.DocReference = row["DocReference"].ToString();
                        }

                        if (!row.IsNull("DocumentTypeId"))
                        {
                            entity.DocumentTypeId = Convert.ToInt32(row["DocumentTypeId"].ToString());
                        }

                        if (!row.IsNull("DocumentDescription"))
                        {
                            // This is only the first assignment. The DocumentTypeDescriptionHolder
                            // block further down assigns again from the same
                            // XConfigDocumentsTypes.Description column whenever that column is
                            // non-null.
                            entity.DocumentTypeDescriptionHolder = row["DocumentDescription"].ToString();
                        }

                        if (!row.IsNull("DocumentShortDescription"))
                        {
                            // DocumentKeyId can be assigned three times: here, again from
                            // DocumentTypeShortDescriptionHolder (the same KeyId column), and last
                            // from the header's own DocumentKeyId. The last non-null value wins,
                            // so the header's stored key takes precedence over the type
                            // configuration. Reordering these blocks changes which value survives.
                            entity.DocumentKeyId = row["DocumentShortDescription"].ToString();
                        }

                        if (!row.IsNull("IdShop"))
                        {
                            entity.IdShop = Convert.ToInt32(row["IdShop"].ToString());
                        }

                        if (!row.IsNull("DueDate"))
                        {
                            // Unlike the other dates, the raw cell object is passed straight to
                            // Convert.ToDateTime, with no text conversion.
                            entity.DueDate = Convert.ToDateTime(row["DueDate"]);
                        }

                        if (!row.IsNull("LoadPlaceDate"))
                        {
                            // Because the SQL falls back to CreationDate, this is null only when
                            // both the load date and CreationDate are null.
                            entity.LoadPlaceDate = Convert.ToDateTime(row["LoadPlaceDate"].ToString());
                        }

                        if (!row.IsNull("UnloadPlaceDate"))
                        {
                            // The name's casing differs from the UnLoadPlaceDate alias. DataRow
                            // lookup by column name falls back to a case-insensitive match, which
                            // also lets TotalNetAmount find the TotalNetamount alias.
                            entity.UnloadPlaceDate = Convert.ToDateTime(row["UnloadPlaceDate"].ToString());
                        }

                        if (!row.IsNull("LoadPlaceDescription"))
                        {
                            entity.LoadPlaceDescription = row["LoadPlaceDescription"].ToString();
                        }

                        if (!row.IsNull("UnloadPlaceDescription"))
                        {
                            entity.UnloadPlaceDescription = row["UnloadPlaceDescription"].ToString();
                        }

                        if (!row.IsNull("CarrierDescription"))
                        {
                            entity.CarrierDescription = row["CarrierDescription"].ToString();
                        }

                        if (!row.IsNull("NumberPersons"))
                        {
                            entity.NumberPersons = Convert.ToInt32(row["NumberPersons"].ToString());
                        }

                        if (!row.IsNull("HoldingTaxValue"))
                        {
                            entity.HoldingTaxValue = Utils.StringUtils.StringToDecimal(row["HoldingTaxValue"].ToString());
                        }

                        if (!row.IsNull("TotalHoldingTaxes"))
                        {
                            entity.TotalHoldingTaxes = Utils.StringUtils.StringToDecimal(row["TotalHoldingTaxes"].ToString());
                        }

                        if (!row.IsNull("DueValue"))
                        {
                            entity.DueValue = Utils.StringUtils.StringToDecimal(row["DueValue"].ToString());
                        }

                        if (!row.IsNull("ATDocCodeId"))
                        {
                            entity.ATDocCodeId = row["ATDocCodeId"].ToString();
                        }

                        if (!row.IsNull("StatusReason"))
                        {
                            entity.StatusReason = row["StatusReason"].ToString();
                        }

                        if (!row.IsNull("EmissionReason"))
                        {
                            entity.EmissionReason = row["EmissionReason"].ToString();
                        }

                        if (!row.IsNull("DocumentTypeShortDescriptionHolder"))
                        {
                            entity.DocumentKeyId = row["DocumentTypeShortDescriptionHolder"].ToString();
                        }

                        if (!row.IsNull("InvoiceTypeHolder"))
                        {
                            // InvoiceType is first taken from the document type configuration. The
                            // block reading the header's own InvoiceType column, further down,
                            // replaces it whenever that column is non-null.
                            entity.InvoiceType = row["InvoiceTypeHolder"].ToString();
                        }

                        if (!row.IsNull("DocumentTypeDescriptionHolder"))
                        {
                            entity.DocumentTypeDescriptionHolder = row["DocumentTypeDescriptionHolder"].ToString();
                        }

                        int tempNumberCopies = 0;
                        if (!row.IsNull("NumberCopies"))
                        {
                            // TryParse sets the value to 0 when the text does not parse, and the
                            // SQL already turns a null into 0. NumberCopies therefore ends up 0
                            // rather than throwing.
                            Int32.TryParse(row["NumberCopies"].ToString(), out tempNumberCopies);
                        }
                        entity.NumberCopies = tempNumberCopies;

                        int tempPaymentModeId;
                        // There is no null check here. A null cell is DBNull, whose text is empty,
                        // so TryParse fails and PaymentModeId is set to 0.
                        Int32.TryParse(row["PaymentModeId"].ToString(), out tempPaymentModeId);
                        entity.PaymentModeId = tempPaymentModeId;

                        if (!row.IsNull("PaymentDivisionDiscount"))
                        {
                            entity.PaymentDivisionDiscount = Utils.StringUtils.StringToDecimal(row["PaymentDivisionDiscount"].ToString());
                        }

                        if (!row.IsNull("TotalServiceTax"))
                        {
                            entity.TotalServiceTax = Utils.StringUtils.StringToDecimal(row["TotalServiceTax"].ToString());
                        }

                        // Null and empty text are skipped, leaving the entity's Guid unset. Text
                        // that is not a valid Guid makes the constructor throw, and the catch ends
                        // the call.
                        if (!row.IsNull("Guid") && !string.IsNullOrEmpty(row["Guid"].ToString()))
                        {
                            entity.Guid = new Guid(row["Guid"].ToString());
                        }

                        if (!row.IsNull("HasTaxIncludedPrices"))
                        {
                            entity.HasTaxIncludedPrices = DbUtil.GetBoolean(row["HasTaxIncludedPrices"]);
                        }

                        if (!row.IsNull("DiscountPercent1"))
                        {
                            entity.DiscountPercent1 = Utils.StringUtils.StringToDecimal(row["DiscountPercent1"].ToString());
                        }

                        if (!row.IsNull("DiscountPercent2"))
                        {
                            entity.DiscountPercent2 = Utils.StringUtils.StringToDecimal(row["DiscountPercent2"].ToString());
                        }

                        if (!row.IsNull("DiscountPercent3"))
                        {
                            entity.DiscountPercent3 = Utils.StringUtils.StringToDecimal(row["DiscountPercent3"].ToString());
                        }

                        if (!row.IsNull("LineDiscountAmount"))
                        {
                            entity.LineDiscountAmount = Utils.StringUtils.StringToDecimal(row["LineDiscountAmount"].ToString());
                        }

                        if (!row.IsNull("PaidAmount"))
                        {
                            entity.PaidAmount = Utils.StringUtils.StringToDecimal(row["PaidAmount"].ToString());
                        }

                        if (!row.IsNull("AdvancementAmount"))
                        {
                            entity.AdvancementAmount = Utils.StringUtils.StringToDecimal(row["AdvancementAmount"].ToString());
                        }

                        if (!row.IsNull("TotalNetAmount"))
                        {
                            entity.TotalNetAmount = Utils.StringUtils.StringToDecimal(row["TotalNetAmount"].ToString());
                        }

                        if (!row.IsNull("TotalTaxAmount"))
                        {
                            entity.TotalTaxAmount = Utils.StringUtils.StringToDecimal(row["TotalTaxAmount"].ToString());
                        }

                        if (!row.IsNull("EntityAddressId"))
                        {
                            entity.EntityAddressId = Convert.ToInt32(row["EntityAddressId"].ToString());
                        }

                        if (!row.IsNull("EntityCountry"))
                        {
                            entity.EntityCountry = row["EntityCountry"].ToString();
                        }

                        if (!row.IsNull("ExtraDocReference"))
                        {
                            entity.ExtraDocReference = row["ExtraDocReference"].ToString();
                        }

                        if (!row.IsNull("CashierFlow"))
                        {
                            // CashierFlow is aliased twice in both SQL field lists. This reads
                            // whichever column the data table resolves the name to.
                            entity.CashierFlow = Convert.ToInt32(row["CashierFlow"].ToString());
                        }

                        if (!row.IsNull("DocumentKeyId"))
                        {
                            entity.DocumentKeyId = row["DocumentKeyId"].ToString();
                        }

                        if (!row.IsNull("InvoiceType"))
                        {
                            entity.InvoiceType = row["InvoiceType"].ToString();
                        }

                        // The SQL ifnull already supplies 1 for a null TaxRegionId, and the else
                        // branch applies the same default here.
                        if (!row.IsNull("TaxRegionId"))
                        {
                            entity.TaxRegionId = Convert.ToInt32(row["TaxRegionId"].ToString());
                        }
                        else
                        {
                            entity.TaxRegionId = 1;
                        }

                        if (!row.IsNull("CheckingAccountFlow"))
                        {
                            entity.CheckingAccountFlow = Convert.ToInt32(row["CheckingAccountFlow"].ToString());
                        }

                        if (!row.IsNull("PublicRelationsId"))
                        {
                            entity.PublicRelationsId = Convert.ToInt32(row["PublicRelationsId"].ToString());
                        }

                        if (!row.IsNull("Points"))
                        {
                            entity.Points = Utils.StringUtils.StringToDecimal(row["Points"].ToString());
                        }

                        if (!row.IsNull("ClientVat"))
                        {
                            entity.ClientVat = row["ClientVat"].ToString();
                        }

                        if (!row.IsNull("CheckSum"))
                        {
                            entity.CheckSum = row["CheckSum"].ToString();
                        }

                        #endregion

                        // Rows are added in query order, so the list keeps the SerieId ascending,
                        // Id descending sort.
                        list.Add(entity);

                    }

                    // Returns the filled list. It is empty when the query returned a table with no
                    // rows.
                    return list;

                }
                else
                {

                    // A null table from GetDataTable also gives an empty list, so callers cannot
                    // tell it apart from a query that matched nothing.
                    return list;

                }
            }
            catch (Exception ex)
            {
                // Any failure, whether in the query or in mapping a single row, is logged here.
                // Returning null lets callers tell a failure apart from an empty result, and no
                // partial list is returned.
                Utils.Log.Write(ex);
                return null;

            }
        }
    }
}
