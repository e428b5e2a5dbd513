/*
 * Business logic for document headers. Each instance works on one DbUniversal chosen when it is
 * built, and GetInstance caches one bound to Db.CurrentDatabase. Insert, update, delete and select
 * go through Db.WriteStatus or Db.ReadOrNull. Lookups and updates run SQL over the header tables:
 * current, canceled, sub and manual. ValidateDocumentSerieId checks a counter's series before a
 * document takes its number. CalculateHeader first gets per-tax groups from CalculateGroupedTaxes,
 * then uses each group's rounding differences to adjust line amounts, and finally rebuilds the
 * header totals by summing the lines.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;
using System.Data;

using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.Business
{
    /// <summary>
    /// Document Header Business Class
    /// </summary>
    public class DocumentHeaderBO
    {
        #region Private Members
        /// <summary>
        /// Cached instance; GetInstance replaces it when the current database changes.
        /// </summary>
        private static DocumentHeaderBO _instance;
        /// <summary>
        /// Static, so one value is shared by every instance of the class rather than held per
        /// object; only DocumentBody reads and writes it.
        /// </summary>
        private static DocumentHeaderBE _documentHeader;
        /// <summary>
        /// Taken from Db.CurrentDatabase at construction; the constructor that takes a context
        /// overwrites it.
        /// </summary>
        private readonly DbUniversal _currentDb = Db.CurrentDatabase;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public DocumentHeaderBO()
        {
        }

        /// <summary>
        /// Works on the given database context (null: the current database).
        /// </summary>
        public DocumentHeaderBO(DbUniversal dbContext)
        {
            // A null context falls back to the current database, so _currentDb is set whichever
            // constructor runs.
            _currentDb = dbContext ?? Db.CurrentDatabase;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Get an instance of a Document Header
        /// </summary>
        public static DocumentHeaderBO GetInstance()
        {
            // The cached object is rebuilt whenever Db.CurrentDatabase is no longer the database
            // it was built with, so callers of GetInstance follow a database switch.
            if (_instance == null || _instance._currentDb != Db.CurrentDatabase)
            {
                _instance = new DocumentHeaderBO();
            }
            return _instance;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the document body.
        /// </summary>
        /// <value>The document body.</value>
        public DocumentHeaderBE DocumentBody
        {
            // Reads and writes the static field, so a value set through one instance is seen
            // through all of them.
            get { return _documentHeader; }
            set { _documentHeader = value; }
        }
        #endregion

        #region Business Rules Management

        /// <summary>
        /// Insert Header in Database
        /// </summary>
        /// <param name="documentHeader">Document Header Object</param>
        /// <returns>Returns Error Code (0 if all is fine)</returns>
        public int DbInsert(DocumentHeaderBE documentHeader, string dataTable)
        {
	        // The returned status comes from Db.WriteStatus, which wraps the database call;
	        // dataTable names the table that receives the row.
	        return Db.WriteStatus(() => _currentDb.DocumentHeaderInsert(documentHeader, dataTable));
        }

        /// <summary>
        /// Update Header in Database
        /// </summary>
        /// <param name="documentHeader">Document Header Object</param>
        /// <returns>Returns Error Code (0 if all is fine)</returns>
        public int DbUpdate(DocumentHeaderBE documentHeader, string dataTable)
        {
            return Db.WriteStatus(() => _currentDb.DocumentHeaderUpdate(documentHeader, dataTable));
        }

        /// <summary>
        /// Same Db.WriteStatus wrapping as the other writes; the database method receives both the
        /// header and the table name.
        /// </summary>
        public int DbUpdateNumberCopies(DocumentHeaderBE documentHeader, string dataTable)
        {
            return Db.WriteStatus(() => _currentDb.DocumentHeaderUpdateNumberCopies(documentHeader, dataTable));
        }

        /// <summary>
        /// Delete Header from Database
        /// </summary>
        /// <param name="documentHeader">Document Header Object</param>
        /// <returns>Returns Error Code (0 if all is fine)</returns>
        public int DbDelete(DocumentHeaderBE documentHeader, string dataTable)
        {
            return Db.WriteStatus(() => _currentDb.DocumentHeaderDelete(documentHeader, dataTable));
        }
        

        /// <summary>
        /// Select Header from Database
        /// </summary>
        /// <param name="documentHeaderId">Document Header Id</param>
        /// <returns>Document Header Object</returns>
        public DocumentHeaderBE DbSelect(int documentHeaderId, string dataTable)
        {
            // Keyed by the numeric id; the guid overload below does the same lookup by guid.
            return Db.ReadOrNull(() => _currentDb.DocumentHeaderSelect(documentHeaderId, dataTable));
        }

        /// <summary>
        /// Select Header from Database
        /// </summary>
        /// <param name="documentHeaderGuid">Document Header Id</param>
        /// <returns>Document Header Object</returns>
        public DocumentHeaderBE DbSelect(Guid documentHeaderGuid, string dataTable)
        {
            return Db.ReadOrNull(() => _currentDb.DocumentHeaderSelect(documentHeaderGuid, dataTable));
        }
        

        /// <summary>
        /// Get all DocumentHeader
        /// </summary>
        /// <returns>List of DocumentHeader</returns>
        public List<DocumentHeaderBE> GetAllDocumentHeader(string dataTable)
        {
            // No Db.ReadOrNull wrapper here, so anything the database call throws is not caught in
            // this method.
            return _currentDb.GetAllDocumentHeader(dataTable);
        }

        public List<DocumentHeaderBE> GetAllHeaders(DateTime initialDate,DateTime finalDate,bool filterDate)
        {
            // The dates and the filterDate flag are passed on unchanged; this method does not
            // check them.
            return _currentDb.GetAllHeaders(initialDate, finalDate, filterDate);
        }

        /// <summary>
        /// Get the highest Document Header Id in the Database (0 if there is none).
        /// </summary>
        public int GetLastDocumentHeaderId()
        {
            // Ids come back in ascending order, so the last row holds the highest. For example,
            // ids 3, 7 and 12 give 12. Only DocumentsHeaders is read, not the canceled or manual
            // tables.
            DataTable dataTable = _currentDb.GetDataTable("select id from DocumentsHeaders order by id;");
            if (dataTable != null)
            {
                if (dataTable.Rows.Count > 0)
                {
                    return Convert.ToInt32(dataTable.Rows[dataTable.Rows.Count - 1]["Id"].ToString());
                }
                // An empty table and a null result both give 0.
                return 0;
            }
            return 0;
        }
        /// <summary>
        /// Failures are logged and give null rather than an empty list, so callers must check for
        /// null.
        /// </summary>
        public List<DocumentHeaderBE> GetDayDocumentHeader(string tableName, XConfigBE xconf)
        {
            try
            {
                return _currentDb.GetDayDocumentHeader(tableName, xconf);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Pages of five headers for one customer, newest CloseDate first. startingAt is a row
        /// offset, so 10 returns rows 11 to 15. Each Id found is then reloaded as a full header
        /// with its own query.
        /// </summary>
        public List<DocumentHeaderBE> GetAllDocumentHeaderByCustomer(string customerId, int startingAt)
        {
            try
            {
                // Single quotes in the customer key are doubled so the key stays inside the SQL
                // string literal.
                DataTable dataTable = _currentDb.GetDataTable("SELECT * FROM DocumentsHeaders WHERE EntityKeyId='" + customerId.ToString().Replace("'", "''") +
                                                     "'ORDER BY CloseDate DESC LIMIT 5 OFFSET " + startingAt);
                List<DocumentHeaderBE> list = new List<DocumentHeaderBE>();
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    DocumentHeaderBE documentHeaderBE = new DocumentHeaderBE();
                    // Each row's Id is converted to int and reloaded from DocumentsHeaders through
                    // Db.ReadOrNull. That makes one extra query per row, and the results keep the
                    // CloseDate order.
                    documentHeaderBE = Db.ReadOrNull(() => _currentDb.DocumentHeaderSelect(Convert.ToInt32(dataTable.Rows[i]["Id"].ToString()), "DocumentsHeaders"));
                    list.Add(documentHeaderBE);
                }
                return list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// The null literal cannot convert to int, so this call resolves to the overload that takes
        /// a table name. That overload reads DocumentsHeaders with no page limit.
        /// </summary>
        public List<DocumentHeaderBE> GetAllDocumentHeaderByCustomer(string customerId)
        {
            return GetAllDocumentHeaderByCustomer(customerId, null);
        }

        public List<DocumentHeaderBE> GetAllDocumentHeaderByCustomer(string customerId, string dataTable)
        {
            try
            {
                // A null table name selects DocumentsHeaders. Any other value is put into the SQL
                // as given, and the same table is used to reload each row.
                string t = "DocumentsHeaders";
                if (dataTable != null)
                {
                    t = dataTable;
                }
                // Unlike the paged overload, there is no LIMIT here, so every header of the
                // customer is returned.
                DataTable table = _currentDb.GetDataTable("SELECT * FROM " + t + " WHERE EntityKeyId='" + customerId.ToString().Replace("'", "''") + "' ORDER BY CloseDate DESC;");
                List<DocumentHeaderBE> list = new List<DocumentHeaderBE>();
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DocumentHeaderBE documentHeaderBE = new DocumentHeaderBE();
                    documentHeaderBE = Db.ReadOrNull(() => _currentDb.DocumentHeaderSelect(Convert.ToInt32(table.Rows[i]["Id"].ToString()), t));
                    list.Add(documentHeaderBE);
                }
                return list;
            }
            catch (Exception ex)
            {
                // Any failure, including one while reloading a single row, gives null for the
                // whole list.
                Log.Write(ex);
                return null;
            }
        }

        public List<DocumentHeaderBE> GetAllDayDocumentHeader(string tableName)
        {
            // Board number 0 is what this overload passes when no board is given.
            return GetAllDayDocumentHeader(tableName, 0);
        }

        public List<DocumentHeaderBE> GetAllDayDocumentHeader(string tableName, int boardNumber)
        {
           return _currentDb.GetAllDayDocumentHeader(tableName, boardNumber);
        }

        public DocumentHeaderBE DbSelect(int invoiceNumber, int serieId, int docTypeId, string tabelName)
        {
            // Looks the header up by number, series and type in the named table. There is no
            // wrapper, so exceptions reach the caller.
            return _currentDb.DocumentHeaderSelect(invoiceNumber, serieId, docTypeId, tabelName);
        }

        /// <summary>
        /// Counts the headers of one document type across the four header tables and returns the
        /// sum. No row gives -1. For example, 5 current, 2 canceled, 0 sub and 1 manual give 8.
        /// </summary>
        public int CountDocumentTypes(int documentTypeId)
        {
            string query = @"
				select
				    sum(Contagem) as Contagem
				    from 
				    (
				        select
				            ifnull(count(DocumentTypeId),0) as Contagem
				            from DocumentsHeaders
							where DocumentTypeId = <<TYPE>>
				        union all
				        select
				            ifnull(count(DocumentTypeId),0) as Contagem
				            from DocHeadersCanceled
							where DocumentTypeId = <<TYPE>>
				        union all
				        select
				            ifnull(count(DocumentTypeId),0) as Contagem
				            from DocumentsHeadersSub
							where DocumentTypeId = <<TYPE>>
				        union all
				        select
				            ifnull(count(DocumentTypeId),0) as Contagem
				            from DocHeadersManual
							where DocumentTypeId = <<TYPE>>
				    ) as TableX; ";
            // Replace changes all four <<TYPE>> placeholders at once, with the integer's text.
            query = query.Replace("<<TYPE>>", documentTypeId.ToString());
            DataRow dr = _currentDb.GetDataRow(query);
            if (dr != null)
            {
                // The sum is the only column of the single row the query returns.
                return Convert.ToInt32(dr[0].ToString());
            }
            return -1;
        }
        public List<InvoicePaymentDetailsBE> SelectInvoicePaymentDetailsHeaderList(int invoiceNumber, int invoiceSerieId, int invoiceDocumentTypeId)
        {
            return _currentDb.SelectInvoicePaymentDetailsHeaderList(invoiceNumber, invoiceSerieId, invoiceDocumentTypeId);
        }

        /// <summary>
        /// Returns up to limit headers of one type and series, gathered from all four header tables
        /// and ordered by number descending, each with the document type's KeyId. Only the fields
        /// the query selects are filled in.
        /// </summary>
        public List<DocumentHeaderBE> GetHeadersForCheckCertificationProgram(int documentTypeId, int serieId, int limit)
        {
            string query = @"
				select
	                dh.DocumentTypeId,
	                dh.SerieId,
	                dh.Number,
	                dh.CreationDate,
	                dh.OsDate,
	                dh.Total,
	                dh.SignatureHashPT,
	                dh.SignatureStampPT,
	                dt.KeyId as ShortDescription
	                from 
		                (
		                select
			                DocumentTypeId,
			                SerieId,
			                Number,
			                CreationDate,
			                OsDate,
			                Total,
			                SignatureHashPT,
			                SignatureStampPT
			                from documentsheaders
		                union all
		                select
			                DocumentTypeId,
			                SerieId,
			                Number,
			                CreationDate,
			                OsDate,
			                Total,
			                SignatureHashPT,
			                SignatureStampPT
			                from docheaderscanceled
						union all
			                select
				                DocumentTypeId,
				                SerieId,
				                Number,
				                CreationDate,
				                OsDate,
				                Total,
				                SignatureHashPT,
				                SignatureStampPT
				                from docheadersmanual
						union all
		                select
			                DocumentTypeId,
			                SerieId,
			                Number,
			                CreationDate,
			                OsDate,
			                Total,
			                SignatureHashPT,
			                SignatureStampPT
			                from DocumentsHeadersSub
		                ) as dh
	                left join XConfigDocumentsTypes dt on
		                dh.DocumentTypeId = dt.Id
	                where
		                documenttypeid = <<TYPE>> and
		                serieid = <<SERIE>>
	                order by documenttypeid, serieid, number desc
	                limit <<LIMIT>>;";
            // Every value put into the query is an int, turned into text by ToString.
            query = query.Replace("<<TYPE>>", documentTypeId.ToString());
            query = query.Replace("<<SERIE>>", serieId.ToString());
            query = query.Replace("<<LIMIT>>", limit.ToString());
            DataTable dt = _currentDb.GetDataTable(query);
            if (dt != null && dt.Rows.Count > 0)
            {
                // The list is created with room for every row, because each row becomes one
                // header.
                List<DocumentHeaderBE> list = new List<DocumentHeaderBE>(dt.Rows.Count);
                DocumentHeaderBE documentHeader = null;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    documentHeader = new DocumentHeaderBE();
                    documentHeader.DocumentTypeId = Convert.ToInt32(dt.Rows[i]["DocumentTypeId"].ToString());
                    documentHeader.SerieId = Convert.ToInt32(dt.Rows[i]["SerieId"].ToString());
                    documentHeader.Number = Convert.ToInt32(dt.Rows[i]["Number"].ToString());
                    documentHeader.CreationDate = Convert.ToDateTime(dt.Rows[i]["CreationDate"].ToString());
                    documentHeader.OsDate = Convert.ToDateTime(dt.Rows[i]["OsDate"].ToString());
                    // Total is parsed with StringUtils.StringToDecimal; the ids and dates are
                    // parsed with Convert.
                    documentHeader.Total = StringUtils.StringToDecimal(dt.Rows[i]["Total"].ToString());
                    documentHeader.SignatureHashPT = dt.Rows[i]["SignatureHashPT"].ToString();
                    documentHeader.SignatureStampPT = dt.Rows[i]["SignatureStampPT"].ToString();
                    // ShortDescription is the alias the query gives to
                    // XConfigDocumentsTypes.KeyId. The left join leaves it empty when the type has
                    // no config row.
                    documentHeader.DocumentKeyId = dt.Rows[i]["ShortDescription"].ToString();
                    list.Add(documentHeader);
                }
                return list;
            }
            // A null result or no rows gives an empty list, never null.
            return new List<DocumentHeaderBE>();
        }
        /// <summary>
        /// Checks, before a certified document takes its number, that the counter's series is
        /// communicated to the tax authority as active with its validation code (ATCUD), for the
        /// document types and series that need it (as SalesDocumentManager does for the documents it
        /// saves). A first counter that never got its code is dropped, and the document is refused
        /// with a DocumentValidationException. The type and series are looked up by the header's ids
        /// when not given.
        /// </summary>
        public void ValidateDocumentSerieId(XConfigDocumentsCountersBE counter, DocumentHeaderBE header,
            XConfigDocumentsTypesBE documentType = null, XConfigDocumentsSeriesBE documentSerie = null)
        {
            // If a global list is null, the null-conditional leaves the value null. A null type
            // then makes the next check return early.
            documentType = documentType ?? GlobalVars.GlobalListXConfigDocumentsTypes?.Find(t => t.Id == header.DocumentTypeId);
            documentSerie = documentSerie ?? GlobalVars.GlobalListXConfigDocumentsSeries?.Find(s => s.Id == header.SerieId);

            // No check is made when validation is not needed, when the type is unknown or not an
            // ATCUD type, or when the series is billed from source Z. A series that is not found
            // does not skip the check.
            if (!Utils.Utils.NeedATCUDValidation() || documentType == null || !documentType.IsATCUDDocument()
                || (documentSerie != null && documentSerie.SourceBilling == (int)SourceBilling.Z))
            {
                return;
            }

            // Documents dated before Constant.ATCUD_DATE pass even with an inactive series. From
            // that date, both an active state and a non-empty series id are required.
            if ((counter.ATSeriesState != SeriesCommunicationState.Active || string.IsNullOrEmpty(counter.DocumentSeriesId))
                && header.CreationDate >= Constant.ATCUD_DATE)
            {
                // Only a counter still at 1 and with no series id is deleted. A counter that has
                // moved past 1 is kept, and the document is refused either way.
                if (counter.Counter == 1 && string.IsNullOrEmpty(counter.DocumentSeriesId))
                {
                    new DocumentCounterProvider(_currentDb).Delete(counter);
                }

                throw new DocumentValidationException("Para criar documentos, a série que está a usar tem de estar comunicada à AT, como ativa e código de validação atribuido.");
            }
        }

        /// <summary>
        /// Groups the lines' taxes, rounds the lines to them and rebuilds the header's totals from the
        /// lines. calculateHeader is true when lines (a payment fee) were added to a header already
        /// calculated; the totals are rebuilt from all the lines either way.
        /// </summary>
        public List<TaxValue> CalculateHeader(DocumentHeaderBE header, List<DocumentBodyBE> bodyList, bool calculateHeader = false)
        {
            // Each returned group carries NetRoundValue and TotalRoundValue: the sums of its
            // lines' stored amounts minus the group's rounded amounts. The loops below take these
            // differences off the lines.
            List<TaxValue> taxValuesInHeader = CalculateGroupedTaxes(
                header.HasTaxIncludedPrices,
                header.DiscountValue,
                header.OriginalCurrency,
                bodyList);
            // The header totals are reset because the final loop rebuilds them by adding up every
            // line.
            header.LineDiscountAmount = 0;
            header.TotalDiscounts = 0;
            header.TotalNetAmount = 0;
            header.Total = 0;
            header.TotalTaxAmount = 0;
            foreach (TaxValue taxValue in taxValuesInHeader)
            {
                // Mods rondas totais e liquidos
                bool hasMadeChanges = false;
                // First pass: look for one line of this tax that can absorb the whole difference
                // while its net stays positive and no greater than its total.
                foreach (DocumentBodyBE doc in bodyList)
                {

                    // Item keys 9017, 9011 and 9012 are left out here, as they are in
                    // CalculateGroupedTaxes.
                    if (!(doc.ItemKeyId == "9017" || doc.ItemKeyId == "9011" || doc.ItemKeyId == "9012"))
                    {
                        if (Math.Abs(taxValue.NetRoundValue) > 0 || Math.Abs(taxValue.TotalRoundValue) > 0)
                        {
                            // verificar se consegue acertar na linha
                            if (doc.TaxId == taxValue.Id && doc.TotalNetAmount - taxValue.NetRoundValue > 0 && doc.TotalAmount - taxValue.TotalRoundValue > 0 &&
                                doc.TotalNetAmount - taxValue.NetRoundValue <= doc.TotalAmount - taxValue.TotalRoundValue)
                            {
                                // The line's previous header discount is taken out of
                                // TotalDiscounts before being recomputed. For example, a line with
                                // total 10.01 and net 8.14, and round values 0.01 and 0.01, ends
                                // with total 10.00, net 8.13 and tax 1.87.
                                doc.TotalDiscounts -= doc.HeaderDiscountAmount;
                                doc.TotalAmount = doc.TotalAmount - taxValue.TotalRoundValue;
                                doc.TotalNetAmount = doc.TotalNetAmount - taxValue.NetRoundValue;
                                doc.TotalTaxAmount = doc.TotalAmount - doc.TotalNetAmount;
                                // Whatever the line's Total exceeds its adjusted amount by is
                                // recorded as header discount, and it is added back to
                                // TotalDiscounts only when positive.
                                doc.HeaderDiscountAmount = doc.Total - doc.TotalAmount;

                                if (doc.HeaderDiscountAmount > 0)
                                {
                                    doc.TotalDiscounts += doc.HeaderDiscountAmount;
                                }
                                hasMadeChanges = true;
                                // Only one line per tax group is changed in this pass.
                                break;
                            }
                        }
                    }

                }

                // mexer em mais do que uma linha
                if (!hasMadeChanges)
                {
                    // One unit of the last decimal place of the global current currency, not of
                    // the header's currency. Two places give 0.01.
                    decimal decimalPlaces = (decimal)Math.Pow(10, -1 * GlobalVars.GlobalActualCurrency.DecimalPlaces);
                    // The step carries the sign of the difference, so subtracting it moves the
                    // line toward the rounded group amount.
                    decimal netRoundValue = taxValue.NetRoundValue > 0 ? decimalPlaces : -1 * decimalPlaces;
                    decimal totalRoundValue = taxValue.TotalRoundValue > 0 ? decimalPlaces : -1 * decimalPlaces;
                    decimal localNetRoundValue = taxValue.NetRoundValue;
                    decimal localTotalRoundValue = taxValue.TotalRoundValue;
                    
                    bool taxValueOk = false;
                    // The group is also passed through here when it had no difference at all; in
                    // that case the loop below does not run.
                    if (Math.Abs(taxValue.NetRoundValue) > 0 || Math.Abs(localTotalRoundValue) > 0)
                    {
                        taxValueOk = true;
                    }
                    
                    // Each pass gives at most one step to each line of the tax, preferring the net
                    // step over the total step. For example, a net difference of 0.03 over two
                    // lines takes two passes: A, then B, then A again.
                    while (taxValueOk)
                    {
                        taxValueOk = false;
                        foreach (DocumentBodyBE doc in bodyList)
                        {
                            // The net step is taken only while the net stays positive and no
                            // greater than the line total.
                            if(Math.Abs(localNetRoundValue) > 0 && doc.TaxId == taxValue.Id && doc.TotalNetAmount - netRoundValue > 0 && doc.TotalNetAmount - netRoundValue <= doc.TotalAmount)
                            {
                                doc.TotalNetAmount -= netRoundValue;
                                doc.TotalTaxAmount = doc.TotalAmount - doc.TotalNetAmount;
                                localNetRoundValue -= netRoundValue;
                                taxValueOk = true;
                            }
                            else if(Math.Abs(localTotalRoundValue) > 0 && doc.TaxId == taxValue.Id &&  doc.TotalAmount - totalRoundValue > 0 && doc.TotalNetAmount <= doc.TotalAmount - totalRoundValue)
                            {
                                // A total step moves the line total and the tax amount, then
                                // recomputes the header discount the same way the single-line pass
                                // does.
                                doc.TotalAmount -= totalRoundValue;
                                doc.TotalTaxAmount = doc.TotalAmount - doc.TotalNetAmount;

                                localTotalRoundValue -= totalRoundValue;
                                doc.TotalDiscounts -= doc.HeaderDiscountAmount;
                                doc.HeaderDiscountAmount = doc.Total - doc.TotalAmount;

                                if (doc.HeaderDiscountAmount > 0)
                                {
                                    doc.TotalDiscounts += doc.HeaderDiscountAmount;
                                }
                                taxValueOk = true;
                            }
                            // The pass stops as soon as both remaining differences reach zero.
                            if(Math.Abs(localNetRoundValue) <= 0 && Math.Abs(localTotalRoundValue) <= 0)
                            {
                                taxValueOk = false;
                                break;
                            }
                        }
                    }
                }
            }
            // All lines are summed, including the lines left out above. LineDiscountAmount keeps
            // only the discount that does not come from the header.
            foreach (DocumentBodyBE doc in bodyList)
            {
                header.LineDiscountAmount += doc.TotalDiscounts - doc.HeaderDiscountAmount;
                header.TotalDiscounts += doc.TotalDiscounts;
                header.TotalNetAmount += doc.TotalNetAmount;
                header.Total += doc.TotalAmount;
                header.TotalTaxAmount += doc.TotalTaxAmount;
            }

            // The groups are returned with their round values as calculated; the line changes
            // above do not update them.
            return taxValuesInHeader;
        }

        /// <summary>
        /// The fiscal QR code text of the document (null where the document type prints none),
        /// from its lines' taxes.
        /// </summary>
        public string QRCode(DocumentHeaderBE document, List<DocumentBodyBE> bodyList)
        {
            // The taxes are recalculated from the lines with the document's own tax-included flag,
            // discount and currency before the generator runs.
            return QrCodeGenerator.Generate(document, bodyList,
                CalculateGroupedTaxes(document.HasTaxIncludedPrices, document.DiscountValue, document.OriginalCurrency, bodyList));
        }

        /// <summary>
        /// The fiscal QR code text of the receipt, from the taxes of the documents it settles.
        /// </summary>
        public string QRCode(ReceiptHeaderBE receipt)
        {
            // Tax details from all receipt lines are grouped by TaxId. NetAmount becomes the
            // incidence and TotalTaxes the tax amount. A null body list counts as empty, and
            // bodies without details are skipped.
            var taxes = new List<TaxValue>();
            foreach (var taxDetails in (receipt.ReceiptBodyList ?? new List<ReceiptBodyBE>())
                .Where(b => b.ReceiptTaxDetailList != null).SelectMany(b => b.ReceiptTaxDetailList).GroupBy(t => t.TaxId))
            {
                XConfigTaxesBE tax = GlobalVars.GlobalListTaxes?.FirstOrDefault(t => t.Id == taxDetails.Key);
                // Tax ids missing from GlobalListTaxes are dropped, as they are when that list is
                // null.
                if (tax == null)
                    continue;
                taxes.Add(new TaxValue(tax)
                {
                    TaxIncidenceAmount = taxDetails.Sum(t => t.NetAmount),
                    TaxAmount = taxDetails.Sum(t => t.TotalTaxes)
                });
            }
            return QrCodeGenerator.Generate(receipt, taxes);
        }

        /// <summary>
        /// Groups the lines by TaxId, applies the header discount percentage to each line, rounds
        /// each group to the currency's decimal places, and forces the rounded groups to add up to
        /// the rounded grand total.
        /// </summary>
        public List<TaxValue> CalculateGroupedTaxes(bool hasTaxIncludedPrices,
            decimal headerDiscountPercentage,
            DocumentCurrencyBE currency,
            List<DocumentBodyBE> bodyList)
        {
            List<TaxValue> taxValues = new List<TaxValue>();
            Dictionary<int, TaxValue> dicTaxValue = new Dictionary<int, TaxValue>();
            decimal grandTotalAmountWithoutRounding = 0;
            decimal grandTaxTotalAmountWithoutRounding = 0;
            foreach (DocumentBodyBE doc in bodyList)
            {
                // The comment below says these are commercial discount lines added when the
                // invoice is finished; they count toward neither the groups nor the grand total.
                if (doc.ItemKeyId == "9017" || doc.ItemKeyId == "9011" || doc.ItemKeyId == "9012")
                {
                    // ignora linhas de descontos comerciais inseridas ao terminar a fatura
                }
                else
                {
                    // The grand total gathers each line's Total before the discount; the discount
                    // is applied once to the sum further down.
                    grandTotalAmountWithoutRounding += doc.Total;
                    decimal totalAmount, taxIncidenceAmount;
                    if (hasTaxIncludedPrices)
                    {
                        // Tax-included prices: take the discount off the total, then remove the
                        // tax. For example, 12.30 with a 10% discount gives 11.07, and at 23% the
                        // incidence is 9.00.
                        totalAmount = doc.Total - doc.Total * (headerDiscountPercentage / 100M);
                        taxIncidenceAmount = totalAmount / (1.0M + (doc.TaxValue + doc.SecondTaxValue) / 100.0M);
                    }
                    else
                    {
                        // Tax-excluded prices: take the discount off the income, then add the tax.
                        // For example, 10.00 with 10% off gives 9.00, and at 23% the total is
                        // 11.07.
                        taxIncidenceAmount = doc.TotalIncome - doc.TotalIncome * (headerDiscountPercentage / 100M);
                        totalAmount = taxIncidenceAmount * (1.0M + (doc.TaxValue + doc.SecondTaxValue) / 100.0M);
                    }
                    if (!dicTaxValue.ContainsKey(doc.TaxId))
                    {
                        TaxValue taxValue = new TaxValue();
                        taxValue.Id = doc.TaxId;
                        // The group rate is the sum of both line rates, taken from the first line
                        // of the group.
                        taxValue.Tax = doc.TaxValue + doc.SecondTaxValue;
                        taxValue.TaxTotalAmount = totalAmount;
                        taxValue.TaxIncidenceAmount = taxIncidenceAmount;
                        taxValue.TaxAmount = totalAmount - taxIncidenceAmount;

                        // The round values start as the sums of the lines' stored amounts; the
                        // rounded group amounts are subtracted from them later.
                        taxValue.TotalRoundValue = doc.TotalAmount;         // mods rondas totais e liquidos
                        taxValue.NetRoundValue = doc.TotalNetAmount;        // mods rondas totais e liquidos

                        dicTaxValue.Add(doc.TaxId, taxValue);
                    }
                    else
                    {
                        dicTaxValue[doc.TaxId].TaxTotalAmount += totalAmount;
                        dicTaxValue[doc.TaxId].TaxIncidenceAmount += taxIncidenceAmount;
                        dicTaxValue[doc.TaxId].TaxAmount += totalAmount - taxIncidenceAmount;

                        dicTaxValue[doc.TaxId].TotalRoundValue += doc.TotalAmount;      // Mods rondas totais e liquidos
                        dicTaxValue[doc.TaxId].NetRoundValue += doc.TotalNetAmount;     // Mods rondas totais e liquidos

                    }
                }
            }
            foreach (KeyValuePair<int, TaxValue> pair in dicTaxValue)
            {
                // The rounded values go into a clone, while pair.Value keeps the unrounded sums
                // that the following lines read.
                TaxValue taxValue = pair.Value.Clone();
                decimal tax = taxValue.Tax + taxValue.SecondaryTax;
                if (hasTaxIncludedPrices)
                {
                    // With tax included, the total is rounded first and the incidence is derived
                    // from it. For example, 11.074 becomes 11.07, and 11.07 divided by 1.23 gives
                    // 9.00.
                    taxValue.TaxTotalAmount = Math.Round(pair.Value.TaxTotalAmount, currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                    taxValue.TaxIncidenceAmount = Math.Round(taxValue.TaxTotalAmount / (1.0M + tax / 100.00M), currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                }
                else
                {
                    // With tax excluded, the incidence is rounded first and the total is derived
                    // from it.
                    taxValue.TaxIncidenceAmount = Math.Round(pair.Value.TaxIncidenceAmount, currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                    taxValue.TaxTotalAmount = Math.Round(taxValue.TaxIncidenceAmount * (1.0M + tax / 100.00M), currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                }
                // The tax amount is taken as a difference, so incidence plus tax always equals the
                // group total exactly.
                taxValue.TaxAmount = taxValue.TaxTotalAmount - taxValue.TaxIncidenceAmount;
                // For example, lines storing 11.08 against a rounded group total of 11.07 give
                // 0.01, which CalculateHeader then takes off the lines.
                taxValue.TotalRoundValue = taxValue.TotalRoundValue - taxValue.TaxTotalAmount;
                taxValue.NetRoundValue = taxValue.NetRoundValue - taxValue.TaxIncidenceAmount;
                grandTaxTotalAmountWithoutRounding += taxValue.TaxTotalAmount;
                taxValues.Add(taxValue);
            }
            // The discounted grand total is rounded once, so it may differ from the sum of the
            // separately rounded groups.
            grandTotalAmountWithoutRounding = Math.Round(grandTotalAmountWithoutRounding - grandTotalAmountWithoutRounding * (headerDiscountPercentage / 100M), currency.DecimalPlaces, MidpointRounding.AwayFromZero);
            // For example, groups rounded to 5.01 and 6.07 add up to 11.08 against a grand total
            // of 11.07, so the first group in taxValues drops to 6.06.
            if (grandTotalAmountWithoutRounding != grandTaxTotalAmountWithoutRounding && taxValues.Count > 0)
            {
                if (hasTaxIncludedPrices)
                {
                    // These are the rounded values before the shift, so the first group's round
                    // values become just the amount of this adjustment.
                    decimal totalRoundValue = taxValues[0].TaxTotalAmount;      // Mods rondas totais e liquidos
                    decimal netRoundValue = taxValues[0].TaxIncidenceAmount;    // Mods rondas totais e liquidos
                    taxValues[0].TaxTotalAmount -= grandTaxTotalAmountWithoutRounding - grandTotalAmountWithoutRounding;
                    taxValues[0].TaxIncidenceAmount = Math.Round(taxValues[0].TaxTotalAmount / (1.0M + taxValues[0].Tax / 100M), currency.DecimalPlaces, MidpointRounding.AwayFromZero);
                    taxValues[0].TaxAmount = taxValues[0].TaxTotalAmount - taxValues[0].TaxIncidenceAmount;
                    taxValues[0].TotalRoundValue = totalRoundValue - taxValues[0].TaxTotalAmount;           // Mods rondas totais e liquidos
                    taxValues[0].NetRoundValue = netRoundValue - taxValues[0].TaxIncidenceAmount;           // Mods rondas totais e liquidos
                }
                else
                {
                    // With tax-excluded prices, a mismatch between the rounded groups and the
                    // grand total is not adjusted; NotSupportedException is thrown instead.
                    throw new NotSupportedException();
                }
            }
            return taxValues;
        }


        public bool AdjustMatchDocumentBody(DocumentHeaderBE header, List<TaxValue> taxValueList, string tableName)
        {
            return _currentDb.AdjustMatchDocumentBody(header, taxValueList, tableName);
        }

        /// <summary>
        /// Finds which table holds the document, writes ATDocCodeID there, and returns true when
        /// the lookup returned a row. It returns false when there is no row or on a logged
        /// exception.
        /// </summary>
        public bool UpdateATDocCodeID(int number, int serieId, int documentTypeId, string ATDocCodeID)
        {
            try
            {
                // Each branch of the union tags its table: p for documentsheaders, a for
                // docheaderscanceled and m for docheadersmanual. The switch below updates the
                // tagged table.
                string query = @"SELECT 
										    source.sourcebilling as sourcebilling
										FROM
										    (SELECT 
										        'p' AS sourcebilling
										    FROM
										        documentsheaders
										    WHERE
										        number = " + number + " AND serieid = " + serieId + @"
										            AND documenttypeid = " + documentTypeId + @" UNION ALL SELECT 
										        'a' AS sourcebilling
										    FROM
										        docheaderscanceled
										    WHERE
										        number = " + number + " AND serieid = " + serieId + @"
										            AND documenttypeid = " + documentTypeId + @" UNION ALL SELECT 
										        'm' AS sourcebilling
										    FROM
										        docheadersmanual
										    WHERE
										        number = " + number + " AND serieid = " + serieId + @"
										            AND documenttypeid = " + documentTypeId + @") AS source";
                DataRow dr = _currentDb.GetDataRow(query);
                if (dr != null)
                {
                    if (!dr.IsNull("sourcebilling"))
                    {
                        // Single quotes in the code are doubled so the value stays one SQL string
                        // literal.
                        string atDocCodeValue = "'" + ATDocCodeID.Replace("'", "''") + "'";
                        switch (dr["sourcebilling"].ToString())
                        {
                            case "p":
                                _currentDb.ExecuteCommand("update documentsheaders set ATDocCodeID = " + atDocCodeValue + @" WHERE number = " + number + " AND serieid = " + serieId + " AND documenttypeid = " + documentTypeId + ";");
                                break;
                            case "a":
                                _currentDb.ExecuteCommand("update docheaderscanceled set ATDocCodeID = " + atDocCodeValue + @" WHERE number = " + number + " AND serieid = " + serieId + " AND documenttypeid = " + documentTypeId + ";");
                                break;
                            case "m":
                                _currentDb.ExecuteCommand("update docheadersmanual set ATDocCodeID = " + atDocCodeValue + @" WHERE number = " + number + " AND serieid = " + serieId + " AND documenttypeid = " + documentTypeId + ";");
                                break;
                        }
                    }
                    // True whenever a row came back, even if its tag matched none of the three
                    // cases.
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// The number, series and type of the sale document with this guid; they stay as given when
        /// there is none.
        /// </summary>
        public void GetDocumentFieldsFromHeader(Guid headerGuid, ref int invoice, ref int serie, ref int doctype)
        {
            try
            {
                // The guid is passed as a parameter, and only DocumentsHeaders is searched.
                System.Data.DataRow dr = _currentDb.GetDataRow("SELECT Number, SerieId, DocumentTypeId FROM DocumentsHeaders WHERE Guid = @p_guid;",
                    new IDbDataParameter[] { _currentDb.CreateParameter("@p_guid", headerGuid.ToString()) });
                if (dr != null)
                {
                    // Because these are ref parameters, each assignment reaches the caller's
                    // variable at once. A conversion failure on a later field is logged and leaves
                    // the earlier fields already changed.
                    invoice = Convert.ToInt32(dr["Number"]);
                    serie = Convert.ToInt32(dr["SerieId"]);
                    doctype = Convert.ToInt32(dr["DocumentTypeId"]);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Changes the payment type and the value left to pay of a stored sale document.
        /// </summary>
        public bool UpdatePaymentType(int paymentType, decimal dueValue, int documentTypeId, int serieId, int number)
        {
            // True when ExecuteCommand reports more than zero rows changed for that type, series
            // and number.
            return _currentDb.ExecuteCommand("UPDATE DocumentsHeaders SET PaymentType = @p_paymentType, DueValue = @p_dueValue WHERE DocumentTypeId = @p_documentTypeId AND SerieId = @p_serieId AND Number = @p_number;",
                new IDbDataParameter[]
                {
                    _currentDb.CreateParameter("@p_paymentType", paymentType),
                    _currentDb.CreateParameter("@p_dueValue", dueValue),
                    _currentDb.CreateParameter("@p_documentTypeId", documentTypeId),
                    _currentDb.CreateParameter("@p_serieId", serieId),
                    _currentDb.CreateParameter("@p_number", number)
                }) > 0;
        }

        public void GetDocumentFieldsFromHeader(int boardNumber, DateTime currentDate, ref int invoice, ref int serie, ref int doctype)
        {
            try
            {
                // Matches by board and by calendar day: the date is sent as yyyy-MM-dd and
                // compared with the day part of CreationDate.
                string query = "SELECT Number, SerieId, DocumentTypeId from documentsheaders where SaleZoneAreaObjectId = " + boardNumber + " AND DATE(CreationDate) = DATE('" + currentDate.ToString("yyyy-MM-dd") + "');";
                System.Data.DataRow dr = _currentDb.GetDataRow(query);
                if (dr != null)
                {
                    // Null columns leave the matching ref value as the caller gave it.
                    if (!dr.IsNull("Number"))
                    {
                        invoice = Convert.ToInt32(dr["Number"].ToString());
                    }
                    if (!dr.IsNull("SerieId"))
                    {
                        serie = Convert.ToInt32(dr["SerieId"].ToString());
                    }
                    if (!dr.IsNull("DocumentTypeId"))
                    {
                        doctype = Convert.ToInt32(dr["DocumentTypeId"].ToString());
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Replaces a document's payment details: old rows are deleted, the header's payment type
        /// is set from the first new detail, and each detail is inserted with the document's keys.
        /// Every failure is logged and rethrown.
        /// </summary>
        public void UpdateInvoicePaymentDetails(DocumentHeaderBE document, string datatable, List<InvoicePaymentDetailsBE> paymentDetailsList)
        {
            try
            {
                // The delete runs first so the inserts below replace the old rows rather than add
                // to them.
                _currentDb.ExecuteCommand(string.Format(@"
                    delete from invoicepaymentdetails 
                    where
                        documenttypeid = {0} and
                        serieid = {1} and
                        invoicenumber = {2};", document.DocumentTypeId, document.SerieId, document.Number));

                // An empty list makes paymentDetailsList[0] throw here, after the delete has
                // already run.
                _currentDb.ExecuteCommand(string.Format(@"
                    update {0} set paymentType = {1} 
                    where
                        documenttypeid = {2} and
                        serieid = {3} and
                        number = {4};", datatable, paymentDetailsList[0].PaymentTypeId.ToString(), document.DocumentTypeId.ToString(), document.SerieId.ToString(), document.Number.ToString()));

                foreach (var item in paymentDetailsList)
                {
                    // Each detail is stamped with the document's type, series and number so the
                    // inserted rows point to it.
                    item.DocumentTypeId = document.DocumentTypeId;
                    item.SerieId = document.SerieId;
                    item.InvoiceNumber = document.Number;
                    _currentDb.InvoicePaymentDetailsInsert(item);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }
        #endregion
    }
}
