/*
 * Loads the receipts created within a date range and rebuilds each one as a ReceiptHeaderBE
 * holding its body lines, its payment details and, for each body, its tax details. One SQL query
 * left-joins headers, bodies, payments and taxes, so each result row is one combination and the
 * same header, body or payment repeats across rows. The method walks the rows in query order and
 * starts a new receipt whenever the header guid changes. Per-receipt and per-body dictionaries,
 * together with the last-seen guids, make sure each body, payment and tax is added only once. The
 * query text is assembled from literals and two placeholders are then replaced, based on the
 * simplified flag and the certification number; any failure is logged with the row index and
 * rethrown.
 */
namespace RalnoRa.Data.Document
{
    using RalnoRa.Entities;
    using RalnoRa.Utils;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System;

    public partial class SaftDocumentProvider
    {

        /// <summary>
        /// Returns one ReceiptHeaderBE per matching receipt header, in the query's sort order, each
        /// filled with its ReceiptBodyList and ReceiptPaymentDetailList and, per body, its
        /// ReceiptTaxDetailList. StartDate and EndDate are both inclusive, and only their date part
        /// is used. When isSimplifiedSAFT is true, only series with CashRegime = 1 are read.
        /// certificationNumber is reduced to its digits and must match the series. An empty list
        /// comes back when the data table is null or has no rows.
        /// </summary>
        public List<ReceiptHeaderBE> GetAllPaymentsDocuments(DateTime StartDate, DateTime EndDate, bool isSimplifiedSAFT, string certificationNumber)
        {
            // Declared outside the try so the catch can log the index of the row whose mapping
            // failed; it stays 0 if the query itself throws.
            int currentPosition = 0;
            // Everything from building the query to mapping the rows sits inside the try, so any
            // exception, including a parse error on a single row, reaches the logging catch and
            // aborts the whole list.
            try
            {
                // Each header is joined to its bodies and payments, and each body to its taxes, so
                // the rows multiply: a header with two bodies (one with two taxes, one with one
                // tax) and two payments gives 3 × 2 = 6 rows. Columns are aliased with a table
                // prefix because the four tables share names such as Guid, CurrencyId and Total.
                // The CASE yields 'RC' when the series has CashRegime = 1 and 'RG' otherwise,
                // including when no series row joins; 'P' is a literal present on every row.
                var sQLComm = @" Select " +
                              @"	ReceiptsHeaders.Guid as ReceiptsHeadersGuid, " +
                              @"	ReceiptsHeaders.DocumentTypeId as ReceiptsHeadersDocumentTypeId, " +
                              @"	ReceiptsHeaders.SerieId as ReceiptsHeadersSerieId, " +
                              @"	ReceiptsHeaders.Number as ReceiptsHeadersNumber, " +
                              @"	ReceiptsHeaders.OsDate as ReceiptsHeadersOsDate, " +
                              @"	ReceiptsHeaders.CreationDate as ReceiptsHeadersCreationDate, " +
                              @"	ReceiptsHeaders.CreationUserId as ReceiptsHeadersCreationUserId, " +
                              @"	ReceiptsHeaders.EntityKeyId as ReceiptsHeadersEntityKeyId, " +
                              @"	ReceiptsHeaders.EntityDescription as ReceiptsHeadersEntityDescription, " +
                              @"	ReceiptsHeaders.EntityAddress as ReceiptsHeadersEntityAddress, " +
                              @"	ReceiptsHeaders.EntityPostalCode as ReceiptsHeadersEntityPostalCode, " +
                              @"	ReceiptsHeaders.EntityCity as ReceiptsHeadersEntityCity, " +
                              @"	ReceiptsHeaders.EntityState as ReceiptsHeadersEntityState, " +
                              @"	ReceiptsHeaders.EntityVat as ReceiptsHeadersEntityVat, " +
                              @"	ReceiptsHeaders.CurrencyId as ReceiptsHeadersCurrencyId, " +
                              @"	ReceiptsHeaders.CurrencyRate as ReceiptsHeadersCurrencyRate, " +
                              @"	ReceiptsHeaders.DiscountPercentage as ReceiptsHeadersDiscountPercentage, " +
                              @"	ReceiptsHeaders.DiscountValue as ReceiptsHeadersDiscountValue, " +
                              @"	ReceiptsHeaders.Total as ReceiptsHeadersTotal, " +
                              @"	ReceiptsHeaders.Obs as ReceiptsHeadersObs, " +
                              @"	ifnull(ReceiptsHeaders.Deleted, 0) as ReceiptsHeadersDeleted, " +
                              @"	ReceiptsHeaders.TotalIncome as ReceiptsHeadersTotalIncome, " +
                              @"	ReceiptsHeaders.TotalTaxes as ReceiptsHeadersTotalTaxes, " +
                              @"	ReceiptsHeaders.StatusReason as ReceiptsHeadersStatusReason, " +
                              @"	(Case " +
                              @"		When XConfigDocumentsSeries.CashRegime = 1 then 'RC' " +
                              @"		else 'RG' " +
                              @"	end) as ReceiptsHeadersPaymentType, " +
                              @"	XTH.KeyId as ReceiptHeaderTypeShortDescription, " +
                              @"	XTH.InvoiceType as ReceiptHeaderInvoiceType, " +
                              @"	'P' as ReceiptHeadersSourcePayment, " +
                              @"	ReceiptsBodys.Guid as ReceiptsBodysGuid, " +
                              @"	ReceiptsBodys.DocumentGuid as ReceiptsBodysDocumentGuid, " +
                              @"	ReceiptsBodys.DocumentTypeId as ReceiptsBodysDocumentTypeId, " +
                              @"	ReceiptsBodys.SerieId as ReceiptsBodysSerieId, " +
                              @"	ReceiptsBodys.Number as ReceiptsBodysNumber, " +
                              @"	ReceiptsBodys.DocumentTypeDescription as ReceiptsBodysDocumentTypeDescription, " +
                              @"	ReceiptsBodys.CreationDate as ReceiptsBodysCreationDate, " +
                              @"	ReceiptsBodys.CurrencyId as ReceiptsBodysCurrencyId, " +
                              @"	ReceiptsBodys.CurrencyRate as ReceiptsBodysCurrencyRate, " +
                              @"	ReceiptsBodys.DueDate as ReceiptsBodysDueDate, " +
                              @"	ReceiptsBodys.Total as ReceiptsBodysTotal, " +
                              @"	ReceiptsBodys.DueValue as ReceiptsBodysDueValue, " +
                              @"	ReceiptsBodys.NetAmount as ReceiptsBodysNetAmount, " +
                              @"	ReceiptsBodys.TotalIncome as ReceiptsBodysTotalIncome, " +
                              @"	ReceiptsBodys.TotalTaxes as ReceiptsBodysTotalTaxes, " +
                              @"	ReceiptsBodys.HoldingTaxValue as ReceiptsBodysHoldingTaxValue, " +
                              @"	ReceiptsBodys.TotalHoldingTaxes as ReceiptsBodysTotalHoldingTaxes, " +
                              @"	XTB.KeyId as ReceiptsBodysTypeShortDescription, " +
                              @"	XTB.InvoiceType as ReceiptsHeadersInvoiceType, " +
                              @"	ReceiptsPaymentDetails.Guid as ReceiptsPaymentDetailsGuid, " +
                              @"	ReceiptsPaymentDetails.DocumentGuid as ReceiptsPaymentDetailsDocumentGuid, " +
                              @"	ReceiptsPaymentDetails.PaymentTypeId as ReceiptsPaymentDetailsPaymentTypeId, " +
                              @"	ReceiptsPaymentDetails.CurrencyId as ReceiptsPaymentDetailsCurrencyId, " +
                              @"	ReceiptsPaymentDetails.CurrencyRate as ReceiptsPaymentDetailsCurrencyRate, " +
                              @"	ReceiptsPaymentDetails.NetAmount as ReceiptsPaymentDetailsNetAmount, " +
                              @"	XConfigPaymentTypes.PaymentMechanism as XConfigPaymentTypesPaymentMechanism, " +
                              @"	ReceiptsTaxDetails.Guid as ReceiptsTaxDetailsGuid, " +
                              @"	ReceiptsTaxDetails.BodyGuid as ReceiptsTaxDetailsBodyGuid, " +
                              @"	ReceiptsTaxDetails.TaxId as ReceiptsTaxDetailsTaxId, " +
                              @"	ReceiptsTaxDetails.TaxValue as ReceiptsTaxDetailsTaxValue, " +
                              @"	ReceiptsTaxDetails.CurrencyId as ReceiptsTaxDetailsCurrencyId, " +
                              @"	ReceiptsTaxDetails.CurrencyRate as ReceiptsTaxDetailsCurrencyRate, " +
                              @"	ReceiptsTaxDetails.TotalIncome as ReceiptsTaxDetailsTotalIncome, " +
                              @"	ReceiptsTaxDetails.TotalTaxes as ReceiptsTaxDetailsTotalTaxes, " +
                              @"	ReceiptsTaxDetails.Netamount as ReceiptsTaxDetailsNetAmount, " +
                              @"	ReceiptsTaxDetails.DueValue as ReceiptsTaxDetailsDueValue, " +
                              @"	ReceiptsTaxDetails.Total as ReceiptsTaxDetailsTotal, " +
                              @"	XConfigTaxes.TaxType as XConfigTaxesTaxType, " +
                              @"	XConfigTaxes.TaxCode as XConfigTaxesTaxCode, " +
                              @"	XConfigTaxes.DocumentDescription as XConfigTaxesDocumentDescription, " +
                              @"	XConfigTaxes.ExemptionKeyId as XConfigTaxesTaxExemptionKeyId " +
                              @"	from " +
                              @"	ReceiptsHeaders " +
                              @"		left join " +
                              @"	ReceiptsBodys ON ReceiptsHeaders.Guid = ReceiptsBodys.DocumentGuid " +
                              @"		left join " +
                              @"	ReceiptsPaymentDetails ON ReceiptsHeaders.Guid = ReceiptsPaymentDetails.DocumentGuid " +
                              @"		left join " +
                              @"	ReceiptsTaxDetails ON ReceiptsBodys.Guid = ReceiptsTaxDetails.BodyGuid " +
                              @"		left join " +
                              @"	XConfigDocumentsSeries ON ReceiptsHeaders.SerieId = XConfigDocumentsSeries.Id " +
                              @"		left join " +
                              @"	XConfigDocumentsTypes as XTH ON ReceiptsHeaders.DocumentTypeId = XTH.Id " +
                              @"		left join " +
                              @"	XConfigDocumentsTypes XTB ON ReceiptsBodys.DocumentTypeId = XTB.Id " +
                              @"		left join " +
                              @"	XConfigPaymentTypes ON ReceiptsPaymentDetails.PaymentTypeid = XConfigPaymentTypes.Id " +
                              @"		left join " +
                              @"	XConfigTaxes ON ReceiptsTaxDetails.TaxId = XConfigTaxes.Id " +
                              @"where " +
                              @"	Date(ReceiptsHeaders.CreationDate) >= Date('" + StartDate.ToString("yyyy-MM-dd") + "') " +
                              @"		and Date(ReceiptsHeaders.CreationDate) <= Date('" + EndDate.ToString("yyyy-MM-dd") + "')" +
                              @"        and xconfigdocumentsseries.sourcebilling <> " + "4" +
                              @"       and XTH.InvoiceType = 'RE'" +
                              @"			<<CASHREGIME>>" +
                              @"        <<CERTIFICATIONNUMBER>>" +
                              @"    order by ReceiptsHeaders.DocumentTypeId, ReceiptsHeaders.SerieId, ReceiptsHeaders.Number, ReceiptsBodys.Id; ";

                // Only digits survive, so the text spliced into the query is a bare number, or '' when
                // there are none. For
                // example, "12A-3" becomes "123", and null is treated as an empty string.
                var safeCertificationNumber = new string((certificationNumber ?? string.Empty).Where(char.IsDigit).ToArray());

                // The WHERE clause compares Date() of the creation stamp, so a receipt created
                // late on EndDate's day is still included. Its tests on the series' sourcebilling
                // and on the header type's InvoiceType = 'RE' drop any receipt whose series or
                // type row is missing, because a comparison with NULL is never true. When
                // isSimplifiedSAFT is true, this placeholder becomes the CashRegime = 1 filter;
                // otherwise it is removed.
                sQLComm = sQLComm.Replace("<<CASHREGIME>>", isSimplifiedSAFT ? "and XConfigDocumentsSeries.CashRegime = 1" : "");
                // The certification filter is always added. When digits remain, they are compared
                // as a bare number. When none remain, the quoted literal keeps the SQL valid
                // instead of ending at '=' with nothing after it.
                sQLComm = sQLComm.Replace("<<CERTIFICATIONNUMBER>>", " and xconfigdocumentsseries.CertificationNumber = " + (safeCertificationNumber.Length > 0 ? safeCertificationNumber : "''"));

                // The data table holds every joined row at once, and the rows are read by index so
                // the loop position can be logged.
                var DataReader = _currentDb.GetDataTable(sQLComm);
                // Receipts are added to this list as soon as they are first seen and are then
                // filled in place through currentReceipt, so each header is in the list before its
                // bodies and payments are appended.
                var listReceipts = new List<ReceiptHeaderBE>();

                // A null result skips the mapping and falls through to return the empty list.
                if (DataReader != null)
                {
                    // This state carries over from row to row: the receipt and the body being
                    // built, plus the guids of the last header, body, payment and tax seen. Rows
                    // for one header arrive together, so a header change on the next row means the
                    // previous receipt is complete.
                    ReceiptHeaderBE currentReceipt = null;
                    ReceiptBodyBE currentReceiptBody = null;
                    ReceiptPaymentDetailBE currentReceiptPayment;
                    ReceiptTaxDetailBE currentReceiptTaxes;
                    // These dictionaries serve only as key sets, and their values are never read.
                    // currentDocumentList and currentPaymentList hold the body and payment guids
                    // already added to the current receipt and are recreated for each receipt.
                    // currentTaxesList holds the tax guids added to the current body and is
                    // recreated for each body.
                    Dictionary<Guid, Guid> currentPaymentList = null;
                    Dictionary<Guid, Guid> currentTaxesList = null;
                    Dictionary<Guid, Guid> currentDocumentList = null;
                    // Starting at Guid.Empty means the first row with a non-empty header guid
                    // differs from the last-seen value and opens a new receipt.
                    var currentReceiptGuid = Guid.Empty;
                    var currentReceiptsBodyGuid = Guid.Empty;
                    var currentReceiptPaymentDetailsGuid = Guid.Empty;
                    var currentReceiptTaxDetailGuid = Guid.Empty;

                    // The loop uses the method-level currentPosition, so the catch reports the
                    // index of the row that was being mapped.
                    for (currentPosition = 0; currentPosition < DataReader.Rows.Count; currentPosition++)
                    {
                        // Each row carries header, body, payment and tax columns together, and the
                        // four sections below read the same row one after another.
                        var dataRow = DataReader.Rows[currentPosition];
                        // Documento
                        Guid currentReceiptHeadersGuid = Guid.Empty;

                        // Every row comes from ReceiptsHeaders, so its guid is expected to parse.
                        // A value that does not parse stops the whole import with an exception
                        // that the catch logs and rethrows.
                        if (!Guid.TryParse(dataRow["ReceiptsHeadersGuid"].ToString(), out currentReceiptHeadersGuid))
                        {
                            throw new Exception("Erro ao Importar Recibos");
                        }

                        // A new receipt starts whenever the header guid differs from the previous
                        // row's. This grouping relies on DocumentTypeId, SerieId and Number, the
                        // ORDER BY keys, identifying a single header, so that all of its rows are
                        // consecutive.
                        if (currentReceiptGuid != currentReceiptHeadersGuid)
                        {
                            currentReceipt = new ReceiptHeaderBE();
                            // Both sets restart with each receipt, so the duplicate checks for
                            // bodies and payments are limited to one header.
                            currentDocumentList = new Dictionary<Guid, Guid>();
                            currentPaymentList = new Dictionary<Guid, Guid>();
                            currentReceiptGuid = currentReceiptHeadersGuid;

                            if (!dataRow.IsNull("ReceiptsHeadersGuid"))
                            {
                                currentReceipt.Guid = new Guid(dataRow["ReceiptsHeadersGuid"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsHeadersDocumentTypeId"))
                            {
                                // Each column is copied only when it is not DBNull, so a NULL
                                // column leaves the property at its ReceiptHeaderBE default; this
                                // rule holds for every entity below.
                                currentReceipt.DocumentTypeId = Convert.ToInt32(dataRow["ReceiptsHeadersDocumentTypeId"]);
                            }
                            if (!dataRow.IsNull("ReceiptsHeadersSerieId"))
                            {
                                currentReceipt.SerieId = Convert.ToInt32(dataRow["ReceiptsHeadersSerieId"]);
                            }
                            if (!dataRow.IsNull("ReceiptsHeadersNumber"))
                            {
                                // Integers are read by converting the value to text and parsing it
                                // with Convert.ToInt32, which uses the current culture and throws
                                // on non-integer text, aborting the import.
                                currentReceipt.Number = Convert.ToInt32(dataRow["ReceiptsHeadersNumber"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsHeadersOsDate"))
                            {
                                // Dates are also converted to text and parsed back with
                                // Convert.ToDateTime, so the current culture decides how that text
                                // is read.
                                currentReceipt.OsDate = Convert.ToDateTime(dataRow["ReceiptsHeadersOsDate"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsHeadersCreationDate"))
                            {
                                currentReceipt.CreationDate = Convert.ToDateTime(dataRow["ReceiptsHeadersCreationDate"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsHeadersCreationUserId"))
                            {
                                currentReceipt.CreationUserId = Convert.ToInt32(dataRow["ReceiptsHeadersCreationUserId"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsHeadersEntityKeyId"))
                            {
                                currentReceipt.EntityKeyId = dataRow["ReceiptsHeadersEntityKeyId"].ToString();
                            }
                            if (!dataRow.IsNull("ReceiptsHeadersEntityDescription"))
                            {
                                currentReceipt.EntityDescription = dataRow["ReceiptsHeadersEntityDescription"].ToString();
                            }
                            if (!dataRow.IsNull("ReceiptsHeadersEntityAddress"))
                            {
                                currentReceipt.EntityAddress = dataRow["ReceiptsHeadersEntityAddress"].ToString();
                            }
                            if (!dataRow.IsNull("ReceiptsHeadersEntityPostalCode"))
                            {
                                currentReceipt.EntityPostalCode = dataRow["ReceiptsHeadersEntityPostalCode"].ToString();
                            }
                            if (!dataRow.IsNull("ReceiptsHeadersEntityCity"))
                            {
                                currentReceipt.EntityCity = dataRow["ReceiptsHeadersEntityCity"].ToString();
                            }
                            if (!dataRow.IsNull("ReceiptsHeadersEntityState"))
                            {
                                currentReceipt.EntityState = dataRow["ReceiptsHeadersEntityState"].ToString();
                            }
                            if (!dataRow.IsNull("ReceiptsHeadersEntityVat"))
                            {
                                currentReceipt.EntityVat = dataRow["ReceiptsHeadersEntityVat"].ToString();
                            }
                            if (!dataRow.IsNull("ReceiptsHeadersCurrencyId"))
                            {
                                currentReceipt.CurrencyId = Convert.ToInt32(dataRow["ReceiptsHeadersCurrencyId"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsHeadersCurrencyRate"))
                            {
                                currentReceipt.CurrencyRate = StringUtils.StringToDecimal(dataRow["ReceiptsHeadersCurrencyRate"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsHeadersDiscountPercentage"))
                            {
                                currentReceipt.DiscountPercentage = StringUtils.StringToDecimal(dataRow["ReceiptsHeadersDiscountPercentage"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsHeadersDiscountValue"))
                            {
                                currentReceipt.DiscountValue = StringUtils.StringToDecimal(dataRow["ReceiptsHeadersDiscountValue"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsHeadersTotal"))
                            {
                                currentReceipt.Total = StringUtils.StringToDecimal(dataRow["ReceiptsHeadersTotal"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsHeadersObs"))
                            {
                                currentReceipt.Obs = dataRow["ReceiptsHeadersObs"].ToString();
                            }
                            if (!dataRow.IsNull("ReceiptsHeadersDeleted"))
                            {
                                // The query wraps Deleted in ifnull(..., 0), so this column is not
                                // DBNull and Deleted is set for every header; turning the value
                                // into a bool is handed to DbUtil along with the database type.
                                currentReceipt.Deleted = DbUtil.GetBoolean(_currentDb.DbType, dataRow["ReceiptsHeadersDeleted"]);
                            }
                            if (!dataRow.IsNull("ReceiptsHeadersTotalIncome"))
                            {
                                currentReceipt.TotalIncome = StringUtils.StringToDecimal(dataRow["ReceiptsHeadersTotalIncome"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsHeadersTotalTaxes"))
                            {
                                currentReceipt.TotalTaxes = StringUtils.StringToDecimal(dataRow["ReceiptsHeadersTotalTaxes"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsHeadersStatusReason"))
                            {
                                currentReceipt.StatusReason = dataRow["ReceiptsHeadersStatusReason"].ToString();
                            }
                            if (!dataRow.IsNull("ReceiptsHeadersPaymentType"))
                            {
                                // This holds the 'RC' or 'RG' produced by the query's CASE on the
                                // series' CashRegime.
                                currentReceipt.PaymentTypeHolder = dataRow["ReceiptsHeadersPaymentType"].ToString();
                            }
                            if (!dataRow.IsNull("ReceiptHeaderTypeShortDescription"))
                            {
                                // KeyId and InvoiceType come from XTH, the document type joined on
                                // the header's DocumentTypeId; the WHERE clause has already
                                // limited InvoiceType to 'RE'.
                                currentReceipt.DocumentTypeShortDescriptionHolder = dataRow["ReceiptHeaderTypeShortDescription"].ToString();
                            }
                            if (!dataRow.IsNull("ReceiptHeaderInvoiceType"))
                            {
                                currentReceipt.InvoiceTypeHolder = dataRow["ReceiptHeaderInvoiceType"].ToString();
                            }
                            if (!dataRow.IsNull("ReceiptHeadersSourcePayment"))
                            {
                                // This is the 'P' literal from the SELECT, so every receipt
                                // returned by this method carries the same source marker.
                                currentReceipt.SourcePaymentHolder = dataRow["ReceiptHeadersSourcePayment"].ToString();
                            }

                            // The receipt is added before any body or payment is attached, and
                            // later rows keep appending to it through currentReceipt, which
                            // references this same object.
                            listReceipts.Add(currentReceipt);
                        }

                        // Linhas
                        Guid currentReceiptHeadersGuidFromBody = Guid.Empty;
                        Guid currentReceiptsBodysGuid = Guid.Empty;

                        // The body join is a left join, so a header with no bodies gives DBNull
                        // here. ToString turns that into empty text, which does not parse, so such
                        // a receipt makes the method throw rather than return a receipt without
                        // lines.
                        if (!Guid.TryParse(dataRow["ReceiptsBodysDocumentGuid"].ToString(), out currentReceiptHeadersGuidFromBody))
                        {
                            throw new Exception("Erro ao Importar Recibos - ReceiptsBodys");
                        }

                        // The body's own guid must parse on every row as well, otherwise the
                        // import stops with the same message.
                        if (!Guid.TryParse(dataRow["ReceiptsBodysGuid"].ToString(), out currentReceiptsBodysGuid))
                        {
                            throw new Exception("Erro ao Importar Recibos - ReceiptsBodys");
                        }

                        // A body is built only the first time its guid appears for this receipt.
                        // The last-seen check skips the consecutive repeats caused by the payment
                        // and tax fan-out, and currentDocumentList catches any later repeat. For
                        // example, rows (B1,P1,T1), (B1,P1,T2), (B2,P1,T3) create B1 on the first
                        // row, skip it on the second and create B2 on the third.
                        if (currentReceiptGuid == currentReceiptHeadersGuid && currentReceiptsBodyGuid != currentReceiptsBodysGuid && !currentDocumentList.ContainsKey(currentReceiptsBodysGuid))
                        {
                            currentReceiptBody = new ReceiptBodyBE();
                            // A fresh tax set for each body means tax duplicates are checked only
                            // within that body.
                            currentTaxesList = new Dictionary<Guid, Guid>();
                            // The guid is recorded before the fields are mapped, so the following
                            // rows of the same body are recognised as repeats.
                            currentReceiptsBodyGuid = currentReceiptsBodysGuid;
                            if (!dataRow.IsNull("ReceiptsBodysGuid"))
                            {
                                currentReceiptBody.Guid = new Guid(dataRow["ReceiptsBodysGuid"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsBodysDocumentGuid"))
                            {
                                currentReceiptBody.DocumentGuid = new Guid(dataRow["ReceiptsBodysDocumentGuid"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsBodysDocumentTypeId"))
                            {
                                currentReceiptBody.DocumentTypeId = Convert.ToInt32(dataRow["ReceiptsBodysDocumentTypeId"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsBodysSerieId"))
                            {
                                currentReceiptBody.SerieId = Convert.ToInt32(dataRow["ReceiptsBodysSerieId"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsBodysNumber"))
                            {
                                currentReceiptBody.Number = Convert.ToInt32(dataRow["ReceiptsBodysNumber"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsBodysDocumentTypeDescription"))
                            {
                                currentReceiptBody.DocumentTypeDescription = dataRow["ReceiptsBodysDocumentTypeDescription"].ToString();
                            }
                            if (!dataRow.IsNull("ReceiptsBodysCreationDate"))
                            {
                                currentReceiptBody.CreationDate = Convert.ToDateTime(dataRow["ReceiptsBodysCreationDate"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsBodysCurrencyId"))
                            {
                                currentReceiptBody.CurrencyId = Convert.ToInt32(dataRow["ReceiptsBodysCurrencyId"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsBodysCurrencyRate"))
                            {
                                currentReceiptBody.CurrencyRate = StringUtils.StringToDecimal(dataRow["ReceiptsBodysCurrencyRate"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsBodysDueDate"))
                            {
                                currentReceiptBody.DueDate = Convert.ToDateTime(dataRow["ReceiptsBodysDueDate"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsBodysTotal"))
                            {
                                currentReceiptBody.Total = StringUtils.StringToDecimal(dataRow["ReceiptsBodysTotal"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsBodysDueValue"))
                            {
                                currentReceiptBody.DueValue = StringUtils.StringToDecimal(dataRow["ReceiptsBodysDueValue"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsBodysNetAmount"))
                            {
                                currentReceiptBody.NetAmount = StringUtils.StringToDecimal(dataRow["ReceiptsBodysNetAmount"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsBodysTotalIncome"))
                            {
                                currentReceiptBody.TotalIncome = StringUtils.StringToDecimal(dataRow["ReceiptsBodysTotalIncome"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsBodysTotalTaxes"))
                            {
                                currentReceiptBody.TotalTaxes = StringUtils.StringToDecimal(dataRow["ReceiptsBodysTotalTaxes"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsBodysHoldingTaxValue"))
                            {
                                currentReceiptBody.HoldingTaxValue = StringUtils.StringToDecimal(dataRow["ReceiptsBodysHoldingTaxValue"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsBodysTotalHoldingTaxes"))
                            {
                                currentReceiptBody.TotalHoldingTaxes = StringUtils.StringToDecimal(dataRow["ReceiptsBodysTotalHoldingTaxes"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsBodysTypeShortDescription"))
                            {
                                // XTB is the document type joined on the body's own
                                // DocumentTypeId, separate from the header's XTH, so each body
                                // line carries its own type key.
                                currentReceiptBody.DocumentTypeShortDescriptionHolder = dataRow["ReceiptsBodysTypeShortDescription"].ToString();
                            }
                            // The column alias says ReceiptsHeadersInvoiceType, but the SELECT
                            // binds it to XTB.InvoiceType, which is the type of this body line's
                            // document, not the receipt's own type.
                            if (!dataRow.IsNull("ReceiptsHeadersInvoiceType"))
                            {
                                currentReceiptBody.InvoiceTypeHolder = dataRow["ReceiptsHeadersInvoiceType"].ToString();
                            }
                            // This marks the body as added for the current receipt before
                            // attaching it to currentReceipt; the stored header guid is never read
                            // back.
                            currentDocumentList.Add(currentReceiptsBodysGuid, currentReceiptHeadersGuid);

                            // Adiciona Detalhe
                            currentReceipt.ReceiptBodyList.Add(currentReceiptBody);
                        }

                        // Pagamentos
                        Guid currentReceiptsPaymentDetailsDocumentGuid = Guid.Empty;
                        Guid currentReceiptsPaymentDetailsGuid = Guid.Empty;

                        // Payments join to the header, so each payment repeats once per
                        // body-and-tax row. A row with no payment has DBNull guids that fail
                        // TryParse, and the section is skipped without error. A payment is added
                        // only when it belongs to the current header, differs from the last
                        // payment seen and is not yet in currentPaymentList, so in the example
                        // above P1 is added on the first row only.
                        if (Guid.TryParse(dataRow["ReceiptsPaymentDetailsDocumentGuid"].ToString(), out currentReceiptsPaymentDetailsDocumentGuid) &&
                            Guid.TryParse(dataRow["ReceiptsPaymentDetailsGuid"].ToString(), out currentReceiptsPaymentDetailsGuid) &&
                            currentReceiptsPaymentDetailsDocumentGuid == currentReceiptHeadersGuid && currentReceiptPaymentDetailsGuid != currentReceiptsPaymentDetailsGuid && !currentPaymentList.ContainsKey(currentReceiptsPaymentDetailsGuid))
                        {
                            // The last-seen payment guid is not reset between receipts; the
                            // per-receipt set is what ensures a single copy of each payment per
                            // receipt.
                            currentReceiptPaymentDetailsGuid = currentReceiptsPaymentDetailsGuid;
                            currentReceiptPayment = new ReceiptPaymentDetailBE();

                            if (!dataRow.IsNull("ReceiptsPaymentDetailsGuid"))
                            {
                                currentReceiptPayment.Guid = new Guid(dataRow["ReceiptsPaymentDetailsGuid"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsPaymentDetailsDocumentGuid"))
                            {
                                currentReceiptPayment.DocumentGuid = new Guid(dataRow["ReceiptsPaymentDetailsDocumentGuid"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsPaymentDetailsPaymentTypeId"))
                            {
                                currentReceiptPayment.PaymentTypeId = Convert.ToInt32(dataRow["ReceiptsPaymentDetailsPaymentTypeId"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsPaymentDetailsCurrencyId"))
                            {
                                currentReceiptPayment.CurrencyId = Convert.ToInt32(dataRow["ReceiptsPaymentDetailsCurrencyId"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsPaymentDetailsCurrencyRate"))
                            {
                                currentReceiptPayment.CurrencyRate = StringUtils.StringToDecimal(dataRow["ReceiptsPaymentDetailsCurrencyRate"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsPaymentDetailsNetAmount"))
                            {
                                currentReceiptPayment.NetAmount = StringUtils.StringToDecimal(dataRow["ReceiptsPaymentDetailsNetAmount"].ToString());
                            }
                            // PaymentMechanism comes from the payment type joined on
                            // PaymentTypeId; when no type matches, it stays unset.
                            if (!dataRow.IsNull("XConfigPaymentTypesPaymentMechanism"))
                            {
                                currentReceiptPayment.PaymentMechanism = dataRow["XConfigPaymentTypesPaymentMechanism"].ToString();
                            }
                            // The payment guid is recorded in the per-receipt set, and the payment
                            // is then appended to the receipt being built.
                            currentPaymentList.Add(currentReceiptsPaymentDetailsGuid, currentReceiptsPaymentDetailsDocumentGuid);

                            // Adiciona Pagamento
                            currentReceipt.ReceiptPaymentDetailList.Add(currentReceiptPayment);
                        }

                        // Impostos
                        Guid currentReceiptTaxDetailBodyGuid = Guid.Empty;
                        Guid currentReceiptsTaxDetailsGuid = Guid.Empty;
                        // A tax is attached only when its BodyGuid equals this row's body guid, it
                        // differs from the last tax seen, and it is not yet in the current body's
                        // set. Bodies without taxes give DBNull guids that fail to parse, so they
                        // add nothing. In the example above, T1, T2 and T3 are each added once, T3
                        // after the set was reset for B2.
                        if (Guid.TryParse(dataRow["ReceiptsTaxDetailsBodyGuid"].ToString(), out currentReceiptTaxDetailBodyGuid) &&
                            Guid.TryParse(dataRow["ReceiptsTaxDetailsGuid"].ToString(), out currentReceiptsTaxDetailsGuid) &&
                            currentReceiptTaxDetailBodyGuid == currentReceiptsBodysGuid && currentReceiptTaxDetailGuid != currentReceiptsTaxDetailsGuid && !currentTaxesList.ContainsKey(currentReceiptsTaxDetailsGuid))
                        {
                            currentReceiptTaxDetailGuid = currentReceiptsTaxDetailsGuid;
                            // The tax goes into currentReceiptBody, which is this row's body
                            // because the ORDER BY on ReceiptsBodys.Id keeps each body's rows
                            // together within a header.
                            currentReceiptTaxes = new ReceiptTaxDetailBE();

                            if (!dataRow.IsNull("ReceiptsTaxDetailsGuid"))
                            {
                                currentReceiptTaxes.Guid = new Guid(dataRow["ReceiptsTaxDetailsGuid"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsTaxDetailsBodyGuid"))
                            {
                                currentReceiptTaxes.BodyGuid = new Guid(dataRow["ReceiptsTaxDetailsBodyGuid"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsTaxDetailsTaxId"))
                            {
                                currentReceiptTaxes.TaxId = Convert.ToInt32(dataRow["ReceiptsTaxDetailsTaxId"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsTaxDetailsTaxValue"))
                            {
                                currentReceiptTaxes.TaxValue = StringUtils.StringToDecimal(dataRow["ReceiptsTaxDetailsTaxValue"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsTaxDetailsCurrencyId"))
                            {
                                currentReceiptTaxes.CurrencyId = Convert.ToInt32(dataRow["ReceiptsTaxDetailsCurrencyId"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsTaxDetailsCurrencyRate"))
                            {
                                currentReceiptTaxes.CurrencyRate = StringUtils.StringToDecimal(dataRow["ReceiptsTaxDetailsCurrencyRate"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsTaxDetailsTotalIncome"))
                            {
                                currentReceiptTaxes.TotalIncome = StringUtils.StringToDecimal(dataRow["ReceiptsTaxDetailsTotalIncome"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsTaxDetailsTotalTaxes"))
                            {
                                currentReceiptTaxes.TotalTaxes = StringUtils.StringToDecimal(dataRow["ReceiptsTaxDetailsTotalTaxes"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsTaxDetailsTotal"))
                            {
                                currentReceiptTaxes.Total = StringUtils.StringToDecimal(dataRow["ReceiptsTaxDetailsTotal"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsTaxDetailsNetAmount"))
                            {
                                currentReceiptTaxes.NetAmount = StringUtils.StringToDecimal(dataRow["ReceiptsTaxDetailsNetAmount"].ToString());
                            }
                            if (!dataRow.IsNull("ReceiptsTaxDetailsDueValue"))
                            {
                                currentReceiptTaxes.DueValue = StringUtils.StringToDecimal(dataRow["ReceiptsTaxDetailsDueValue"].ToString());
                            }
                            // Tax type, code, exemption text and exemption key come from the
                            // XConfigTaxes row joined on TaxId; when no row matches, they stay
                            // unset.
                            if (!dataRow.IsNull("XConfigTaxesTaxType"))
                            {
                                currentReceiptTaxes.TaxTypeHolder = dataRow["XConfigTaxesTaxType"].ToString();
                            }
                            if (!dataRow.IsNull("XConfigTaxesTaxCode"))
                            {
                                currentReceiptTaxes.TaxCodeHolder = dataRow["XConfigTaxesTaxCode"].ToString();
                            }
                            if (!dataRow.IsNull("XConfigTaxesDocumentDescription"))
                            {
                                // The exemption reason text is taken from the tax configuration's
                                // DocumentDescription column.
                                currentReceiptTaxes.TaxExemptionReasonHolder = dataRow["XConfigTaxesDocumentDescription"].ToString();
                            }
                            if (!dataRow.IsNull("XConfigTaxesTaxExemptionKeyId"))
                            {
                                currentReceiptTaxes.TaxExemptionReasonKeyIdHolder = dataRow["XConfigTaxesTaxExemptionKeyId"].ToString();
                            }
                            // The tax guid is recorded in the body's set, and the tax is appended
                            // to the body created on this row or an earlier row of the same body.
                            currentTaxesList.Add(currentReceiptsTaxDetailsGuid, currentReceiptTaxDetailBodyGuid);

                            // Adiciona Taxas
                            currentReceiptBody.ReceiptTaxDetailList.Add(currentReceiptTaxes);
                        }
                    }
                    // Once all rows are processed, the list holds the receipts in first-seen
                    // order, with their bodies, payments and taxes in the order of the rows that
                    // introduced them.
                    return listReceipts;
                }
                // This return is reached only when the data table is null, so the list is empty.
                return listReceipts;
            }
            catch (Exception ex)
            {
                // This logs the zero-based index of the failing row; a value of 0 can also mean
                // the failure happened before any row was read.
                Log.Write("CurrentPosition @ " + currentPosition.ToString());
                Log.Write(ex);
                // The exception is rethrown after logging, so callers still see the failure and
                // get no partial list.
                throw ex;
            }
        }
    }
}
