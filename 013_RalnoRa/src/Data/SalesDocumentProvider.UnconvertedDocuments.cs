/*
 * Reads sales document headers and lines from the database and turns them into typed
 * ItemTransactionDocument objects. GetHeaderFromDataRow maps one DataRow to a DocumentHeaderBE.
 * GetInventoryCountHeaders uses it to fetch count documents that no other document references as
 * an origin, and GetOpenInventoryCounts builds a T from each of those headers through
 * BuildFromOldEntities. The other methods turn a DocumentSelectionCriteria into a where clause for
 * GetUnconvertedDocumentHeaders or GetUnconvertedLines, and GetUnconvertedDocument combines a
 * header, its lines and its first related-document entry. Errors are written with Log.Write; most
 * methods then return null or default, while GetInventoryCountHeaders rethrows.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System.Linq;
using System.Data;
using RalnoRa.Data.Providers;

namespace RalnoRa.Data
{
    public partial class SalesDocumentProvider
    {
        /// <summary>
        /// Copies each non-null column of a header row into a new DocumentHeaderBE; a null column
        /// leaves the property at its default, except HasTaxIncludedPrices and TaxRegionId, which
        /// get explicit fallbacks further down. The row must contain every column named here,
        /// because DataRow.IsNull throws for a column the table lacks. Integer and date values are
        /// converted from their ToString text, so they parse with the current culture's formats,
        /// and decimals go through StringToDecimal.
        /// </summary>
        internal DocumentHeaderBE GetHeaderFromDataRow(System.Data.DataRow dr)
        {
            DocumentHeaderBE Header = new DocumentHeaderBE();
            if (!dr.IsNull("Id")) Header.Id = Convert.ToInt32(dr["Id"].ToString());
            if (!dr.IsNull("Terminal")) Header.Terminal = Convert.ToInt32(dr["Terminal"].ToString());
            if (!dr.IsNull("Session")) Header.Session = Convert.ToInt32(dr["Session"].ToString());
            if (!dr.IsNull("Shift")) Header.Shift = Convert.ToInt32(dr["Shift"].ToString());
            if (!dr.IsNull("SaleZoneAreaObjectId")) Header.SaleZoneAreaObjectId = Convert.ToInt32(dr["SaleZoneAreaObjectId"].ToString());
            if (!dr.IsNull("SerieId")) Header.SerieId = Convert.ToInt32(dr["SerieId"].ToString());
            if (!dr.IsNull("Number")) Header.Number = Convert.ToInt32(dr["Number"].ToString());
            if (!dr.IsNull("OsDate")) Header.OsDate = Convert.ToDateTime(dr["OsDate"].ToString());
            if (!dr.IsNull("CreationDate")) Header.CreationDate = Convert.ToDateTime(dr["CreationDate"].ToString());
            if (!dr.IsNull("CreationUserId")) Header.CreationUserId = Convert.ToInt32(dr["CreationUserId"].ToString());
            if (!dr.IsNull("CloseUserId")) Header.CloseUserId = Convert.ToInt32(dr["CloseUserId"].ToString());
            if (!dr.IsNull("CloseDate")) Header.CloseDate = Convert.ToDateTime(dr["CloseDate"].ToString());
            if (!dr.IsNull("EntityKeyId")) Header.EntityKeyId = dr["EntityKeyId"].ToString();
            if (!dr.IsNull("EntityDescription")) Header.EntityDescription = dr["EntityDescription"].ToString();
            if (!dr.IsNull("EntityAddress")) Header.EntityAddress = dr["EntityAddress"].ToString();
            if (!dr.IsNull("EntityPostalCode")) Header.EntityPostalCode = dr["EntityPostalCode"].ToString();
            if (!dr.IsNull("EntityCity")) Header.EntityCity = dr["EntityCity"].ToString();
            if (!dr.IsNull("EntityState")) Header.EntityState = dr["EntityState"].ToString();
            if (!dr.IsNull("EntityVat")) Header.EntityVat = dr["EntityVat"].ToString();
            if (!dr.IsNull("CurrencyId")) Header.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString());
            if (!dr.IsNull("CurrencyRate")) Header.CurrencyRate = (dr["CurrencyRate"].ToString()).StringToDecimal();
            if (!dr.IsNull("Discount")) Header.Discount = dr["Discount"].ToString();
            if (!dr.IsNull("DiscountValue")) Header.DiscountValue = (dr["DiscountValue"].ToString()).StringToDecimal();
            if (!dr.IsNull("RoundValue")) Header.RoundValue = (dr["RoundValue"].ToString()).StringToDecimal();
            if (!dr.IsNull("TotalIncome")) Header.TotalIncome = (dr["TotalIncome"].ToString()).StringToDecimal();
            if (!dr.IsNull("TotalTaxes")) Header.TotalTaxes = (dr["TotalTaxes"].ToString()).StringToDecimal();
            if (!dr.IsNull("TotalDiscounts")) Header.TotalDiscounts = (dr["TotalDiscounts"].ToString()).StringToDecimal();
            if (!dr.IsNull("Total")) Header.Total = (dr["Total"].ToString()).StringToDecimal();
            if (!dr.IsNull("PaymentType")) Header.PaymentType = Convert.ToInt32(dr["PaymentType"].ToString());
            // Boolean columns are read with DbUtil.GetBoolean, which is given the current
            // database's DbType, rather than by converting the column's text.
            if (!dr.IsNull("DocumentCopy")) Header.DocumentCopy = DbUtil.GetBoolean(_currentDb.DbType, dr["DocumentCopy"]);
            if (!dr.IsNull("Deleted")) Header.Deleted = DbUtil.GetBoolean(_currentDb.DbType, dr["Deleted"]);
            if (!dr.IsNull("TotalCustomers")) Header.TotalCustomers = Convert.ToInt32(dr["TotalCustomers"].ToString());
            if (!dr.IsNull("SignatureHashPT")) Header.SignatureHashPT = dr["SignatureHashPT"].ToString();
            if (!dr.IsNull("SignatureVersionPT")) Header.SignatureVersionPT = Convert.ToInt32(dr["SignatureVersionPT"].ToString());
            if (!dr.IsNull("SignatureStampPT")) Header.SignatureStampPT = dr["SignatureStampPT"].ToString();
            if (!dr.IsNull("NumDocCX")) Header.NumDocCX = Convert.ToInt32(dr["NumDocCX"].ToString());
            if (!dr.IsNull("SubTotalReference")) Header.SubTotalReference = dr["SubTotalReference"].ToString();
            if (!dr.IsNull("DocReference")) Header.DocReference = dr["DocReference"].ToString();
            if (!dr.IsNull("DocumentTypeId")) Header.DocumentTypeId = Convert.ToInt32(dr["DocumentTypeId"].ToString());
            if (!dr.IsNull("Obs")) Header.Obs = dr["Obs"].ToString();
            if (!dr.IsNull("IdShop")) Header.IdShop = Convert.ToInt32(dr["IdShop"].ToString());
            if (!dr.IsNull("DueDate")) Header.DueDate = Convert.ToDateTime(dr["DueDate"].ToString());
            if (!dr.IsNull("NumberPersons")) Header.NumberPersons = Convert.ToInt32(dr["NumberPersons"].ToString());
            if (!dr.IsNull("HoldingTaxValue")) Header.HoldingTaxValue = (dr["HoldingTaxValue"].ToString()).StringToDecimal();
            if (!dr.IsNull("TotalHoldingTaxes")) Header.TotalHoldingTaxes = (dr["TotalHoldingTaxes"].ToString()).StringToDecimal();
            if (!dr.IsNull("DueValue")) Header.DueValue = (dr["DueValue"].ToString()).StringToDecimal();
            if (!dr.IsNull("ATDocCodeId")) Header.ATDocCodeId = dr["ATDocCodeId"].ToString();
            if (!dr.IsNull("StatusReason")) Header.StatusReason = dr["StatusReason"].ToString();
            if (!dr.IsNull("EmissionReason")) Header.EmissionReason = dr["EmissionReason"].ToString();

            // NumberCopies is parsed with TryParse, unlike the other integer columns, so
            // unparseable text yields 0 instead of throwing; TryParse also sets the out value to 0
            // when it fails.
            int NumberCopies = 0;
            if (!dr.IsNull("NumberCopies"))
            {
                Int32.TryParse(dr["NumberCopies"].ToString(), out NumberCopies);
            }
            Header.NumberCopies = NumberCopies;
            if (!dr.IsNull("PaymentDivisionDiscount")) Header.PaymentDivisionDiscount = (dr["PaymentDivisionDiscount"].ToString()).StringToDecimal();
            if (!dr.IsNull("TotalServiceTax")) Header.TotalServiceTax = (dr["TotalServiceTax"].ToString()).StringToDecimal();
            // The Guid is parsed only when its text is non-empty; non-empty text that is not a
            // valid Guid still makes the Guid constructor throw a FormatException.
            if (!dr.IsNull("Guid") && !string.IsNullOrEmpty(dr["Guid"].ToString())) Header.Guid = new Guid(dr["Guid"].ToString());
            // A null HasTaxIncludedPrices column is stored as false.
            if (!dr.IsNull("HasTaxIncludedPrices")) Header.HasTaxIncludedPrices = DbUtil.GetBoolean(_currentDb.DbType, dr["HasTaxIncludedPrices"]); else Header.HasTaxIncludedPrices = false;
            if (!dr.IsNull("DiscountPercent1")) Header.DiscountPercent1 = (dr["DiscountPercent1"].ToString()).StringToDecimal();
            if (!dr.IsNull("DiscountPercent2")) Header.DiscountPercent2 = (dr["DiscountPercent2"].ToString()).StringToDecimal();
            if (!dr.IsNull("DiscountPercent3")) Header.DiscountPercent3 = (dr["DiscountPercent3"].ToString()).StringToDecimal();
            if (!dr.IsNull("LineDiscountAmount")) Header.LineDiscountAmount = (dr["LineDiscountAmount"].ToString()).StringToDecimal();
            if (!dr.IsNull("PaidAmount")) Header.PaidAmount = (dr["PaidAmount"].ToString()).StringToDecimal();
            if (!dr.IsNull("AdvancementAmount")) Header.AdvancementAmount = (dr["AdvancementAmount"].ToString()).StringToDecimal();
            if (!dr.IsNull("TotalNetAmount")) Header.TotalNetAmount = (dr["TotalNetAmount"].ToString()).StringToDecimal();
            if (!dr.IsNull("TotalTaxAmount")) Header.TotalTaxAmount = (dr["TotalTaxAmount"].ToString()).StringToDecimal();
            if (!dr.IsNull("EntityAddressId")) Header.EntityAddressId = Convert.ToInt32(dr["EntityAddressId"].ToString());
            if (!dr.IsNull("EntityCountry")) Header.EntityCountry = dr["EntityCountry"].ToString();
            if (!dr.IsNull("ExtraDocReference")) Header.ExtraDocReference = dr["ExtraDocReference"].ToString();
            if (!dr.IsNull("CashierFlow")) Header.CashierFlow = Convert.ToInt32(dr["CashierFlow"].ToString());
            if (!dr.IsNull("DocumentKeyId")) Header.DocumentKeyId = dr["DocumentKeyId"].ToString();
            if (!dr.IsNull("InvoiceType")) Header.InvoiceType = dr["InvoiceType"].ToString();
            // A null TaxRegionId column falls back to region 1 rather than to 0.
            if (!dr.IsNull("TaxRegionId")) Header.TaxRegionId = Convert.ToInt32(dr["TaxRegionId"].ToString()); else Header.TaxRegionId = 1;
            if (!dr.IsNull("CheckingAccountFlow")) Header.CheckingAccountFlow = Convert.ToInt32(dr["CheckingAccountFlow"].ToString());
            // The ATCUD column is stored in DocumentSeriesId, not in a property named after the
            // column.
            if (!dr.IsNull("ATCUD")) Header.DocumentSeriesId = dr["ATCUD"].ToString();
            return Header;
        }

        /// <summary>
        /// Selects headers whose document type has StockFlow equal to StockFlow.count and whose
        /// Guid appears as OriginDocumentGuid in no DocumentsReferences row. The left join followed
        /// by "is null" keeps only headers with no matching reference. Results are ordered by
        /// OsDate, newest first.
        /// </summary>
        public List<DocumentHeaderBE> GetInventoryCountHeaders()
        {
            string theQuery = "select \r\n" +
                            "                                DH.*\r\n" +
                            "                            from\r\n" +
                            "                                DocumentsHeaders as DH\r\n" +
                            "                                    left join\r\n" +
                            "                                DocumentsReferences as DR ON DH.guid = DR.OriginDocumentGuid\r\n" +
                            "                                    left join\r\n" +
                            "                                xconfigdocumentstypes ON DH.DocumentTypeId = xconfigdocumentstypes.id\r\n" +
                            "                            where\r\n" +
                            "                                DR.OriginDocumentGuid is null and xconfigdocumentstypes.StockFlow = " + ((int)StockFlow.count).ToString() + " Order By dh.OsDate Desc;";
            List<DocumentHeaderBE> theList = new List<DocumentHeaderBE>();
            try
            {
                System.Data.DataTable dt = _currentDb.GetDataTable(theQuery);
                // If GetDataTable returns null, the method returns an empty list.
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DocumentHeaderBE Header = GetHeaderFromDataRow(dt.Rows[i]);
                        theList.Add(Header);
                    }
                }
                return theList;
            }
            catch (Exception ex)
            {
                // The exception is logged and then rethrown, so callers see the original failure.
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Builds one T for each count header returned by GetInventoryCountHeaders. An exception
        /// from the header query or from building any single document is logged and makes the whole
        /// method return null, and any documents already built are discarded. Callers must
        /// therefore check for null as well as for an empty list.
        /// </summary>
        public List<T> GetOpenInventoryCounts<T>() where T : ItemTransactionDocument, new()
        {
            List<T> inventoryCountDocs = new List<T>();

            try
            {
                List<DocumentHeaderBE> openCountHeaders = GetInventoryCountHeaders();
                foreach (DocumentHeaderBE countHeader in openCountHeaders)
                {
                    T inventoryCountDoc = new T();
                    try
                    {
                        // Passes null for the lines and false for both flags, whereas
                        // GetUnconvertedDocument passes the loaded lines and true.
                        inventoryCountDoc = this.BuildFromOldEntities<T>(countHeader, null, false, false);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                        return null;
                    }
                    inventoryCountDocs.Add(inventoryCountDoc);
                }
                return inventoryCountDocs;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Always passes true as the second argument to GetUnconvertedDocumentHeaders. On an
        /// exception it logs and returns null.
        /// </summary>
        public List<DocumentHeaderBE> GetUnconvertedHeaders(DocumentSelectionCriteria criteria)
        {
            try
            {
                var headerProvider = new Providers.DocumentHeaderProvider(_currentDb);
                return this.GetUnconvertedDocumentHeaders(criteria.ToWhereClause(), true);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Builds one T per matching header without loading lines, in the order the headers are
        /// returned. There is no exception handling here, so any failure propagates to the caller.
        /// </summary>
        public List<T> GetUnconvertedDocuments<T>(DocumentSelectionCriteria criteria, bool ExcludePaid) where T : ItemTransactionDocument, new()
        {
            var headerProvider = new Providers.DocumentHeaderProvider(_currentDb);
            List<DocumentHeaderBE> headers = this.GetUnconvertedDocumentHeaders(criteria.ToWhereClause(), ExcludePaid);
            var docs = new List<T>();
            for (int x = 0; x < headers.Count; x++)
            {
                var doc = this.BuildFromOldEntities<T>(headers[x], null, false, false);
                docs.Add(doc);
            }
            return docs;
        }

        /// <summary>
        /// Loads the lines for one header and builds a T from the header and those lines. On any
        /// exception it logs and returns default(T), which is null for a reference type.
        /// </summary>
        public T GetUnconvertedDocument<T>(DocumentHeaderBE header, DocumentSelectionCriteria criteria) where T : ItemTransactionDocument, new()
        {
            T doc = new T(); T result = default(T);
            try
            {
                // When the header has a non-zero Id, the criteria's type, series and number range
                // are overwritten with the header's own values, so the where clause selects only
                // this document's lines. For example, a header with Number 42 sets both
                // InitialNumber and FinalNumber to 42. The caller's criteria object is changed in
                // place.
                if (header.Id != 0)
                {
                    criteria.TypeId = header.DocumentTypeId;
                    criteria.SeriesId = header.SerieId;
                    criteria.InitialNumber = header.Number;
                    criteria.FinalNumber = header.Number;
                }
                var headerProvider = new Providers.DocumentHeaderProvider(_currentDb);
                List<DocumentBodyBE> lines = this.GetUnconvertedLines(criteria.ToWhereClause());
                doc = this.BuildFromOldEntities<T>(header, lines, true, false);

                // Relations are looked up by number, series and type. Only the first relation
                // found is copied into OriginReference, and when there is none OriginReference is
                // left as BuildFromOldEntities set it.
                List<DocumentsRelationsBE> relation = new DocumentsRelationsProvider(_currentDb).GetAllForDocument(header.Number, header.SerieId, header.DocumentTypeId);
                if (relation.Count > 0)
                {
                    doc.OriginReference.Type = relation[0].RelatedDocumentTypeId;
                    doc.OriginReference.Series = relation[0].RelatedSerieId;
                    doc.OriginReference.Number = relation[0].RelatedNumber;
                }

                result=doc;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                result = default(T);
            }
            return result;
        }

        /// <summary>
        /// An empty Guid returns null at once, without querying the database.
        /// </summary>
        public T GetUnconvertedDocument<T>(Guid guid) where T : ItemTransactionDocument, new()
        {
            Guid theGuid = Guid.Empty;
            if (theGuid.Equals(guid))
            {
                return null;
            }

            T result = default(T);
            try
            {
                string whereClause = " where Guid='";
                theGuid = guid;
                // Puts the Guid's text inside quotes in the where clause and passes true as the
                // second argument, as GetUnconvertedHeaders does.
                List<DocumentHeaderBE> headers = this.GetUnconvertedDocumentHeaders(whereClause + theGuid.ToString() + "' ", true);
                // The document is built only when exactly one header matches; zero or several
                // matches leave the result null.
                if (headers != null && headers.Count == 1)
                {
                    // A fresh DocumentSelectionCriteria is passed in, and the overload fills its
                    // type, series and number from the header when the header's Id is non-zero.
                    result = GetUnconvertedDocument<T>(headers[0], new DocumentSelectionCriteria());
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the method returns null.
                Log.Write(ex);
            }
            return result;
        }

        /// <summary>
        /// Returns the lines matching the criteria's where clause. There is no exception handling
        /// here, so failures propagate to the caller.
        /// </summary>
        public List<DocumentBodyBE> GetUnconvertedDetails(DocumentSelectionCriteria criteria)
        {
            var headerProvider = new Providers.DocumentHeaderProvider(_currentDb);
            return this.GetUnconvertedLines(criteria.ToWhereClause());
        }
    }
}
