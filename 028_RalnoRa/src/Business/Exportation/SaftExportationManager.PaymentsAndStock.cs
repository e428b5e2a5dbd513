/*
 * Builds the SAF-T Payments section from the loaded receipt headers and writes it through the
 * shared XmlWriter. It also exports a stock inventory file in XML or CSV form, and offers two
 * helpers: one asks a document provider which document groups exist in a date range, and one
 * validates the last exported file. Payments reads _paymentsDocumentsList and _saftVersion. It
 * advances the shared currentProgress counter once per receipt. ExportStock stores the resolved
 * file name in _fullPath, which the parameterless ValidateSAFT then passes on, so that call
 * validates whatever path was stored last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using RalnoRa.Data;
using RalnoRa.Entities;

using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using RalnoRa.Data.Document;
using RalnoRa.Entities.SAFT;

namespace RalnoRa.Business.Exportation
{
    public partial class SaftExportationManager
    {
        #region Payments
        /// <summary>
        /// Writes the Payments section on the XmlTextWriter variable.
        /// </summary>
        private void Payments()
        {
            try
            {
                // With no receipts loaded, nothing is written, not even an empty Payments element.
                if (_paymentsDocumentsList == null || _paymentsDocumentsList.Count == 0) return;

                XmlWriter.WriteStartElement("Payments");

                // Both totals are expressed in the base currency, because each receipt's sum is
                // divided by its CurrencyRate.
                decimal totalDebit = 0,
                        totalCredit = 0;

                // Deleted receipts are left out of the debit and credit totals, but they still
                // count in NumberOfEntries and are written below with status A.
                foreach (ReceiptHeaderBE a in _paymentsDocumentsList)
                {
                    if (!a.Deleted)
                    {
                        // Each body total is rounded to two places away from zero before summing,
                        // so 10.005 counts as 10.01. For example, a receipt with rate 2 and bodies
                        // of 100.00 (a plain type) and -20.00 (type containing NC) adds 50.00 to
                        // credit.
                        totalCredit += a.ReceiptBodyList.Where(x => !x.InvoiceTypeHolder.Contains("NC") && !x.InvoiceTypeHolder.Contains("RE")).Sum(s => System.Math.Round(s.TotalIncome, 2, MidpointRounding.AwayFromZero)) / a.CurrencyRate;
                        // In the same example, the -20.00 body adds |−20.00| / 2 = 10.00 to debit.
                        // Here the type is matched with Contains, while the line loop below
                        // compares it with ==.
                        totalDebit += a.ReceiptBodyList.Where(x => x.InvoiceTypeHolder.Contains("NC") || x.InvoiceTypeHolder.Contains("RE")).Sum(s => System.Math.Abs(System.Math.Round(s.TotalIncome, 2, MidpointRounding.AwayFromZero))) / a.CurrencyRate;
                    }
                }

                XmlWriter.WriteElementString("NumberOfEntries", _paymentsDocumentsList.Count.ToString());
                // The "0.00" format rounds to two decimals. The comma replacement keeps a dot
                // separator when the current culture uses a comma.
                XmlWriter.WriteElementString("TotalDebit", totalDebit.ToString("0.00").Replace(",", "."));
                XmlWriter.WriteElementString("TotalCredit", totalCredit.ToString("0.00").Replace(",", "."));

                // Only the region keys in this list get a country prefix. Any other non-PT key
                // falls back to the configured TaxCountryRegion.
                List<string> allowedRegions = new List<string>(); //com estes é preciso adicionar Pais 

                allowedRegions.Add("MA"); //Madeira
                allowedRegions.Add("AC"); //Acores

                // The query joins taxes to their groups and regions and resolves each region code.
                // KeyId "MA" becomes "PT-MA", "PT" stays "PT", and an empty key or any unlisted
                // key uses the configured default. The query is deferred, so it runs again on
                // every FirstOrDefault lookup per tax line.
                var invoiceTaxes = (from a in GlobalVars.GlobalListTaxes
                                    join b in GlobalVars.GlobalListTaxesGroups on a.Id equals b.TaxId
                                    join e in GlobalVars.GlobalListRegions on b.RegionId equals e.Id
                                    select new
                                    {
                                        Tax = a.Tax,
                                        TaxType = a.TaxType,
                                        TaxCode = a.TaxCode,
                                        Description = a.Description,
                                        Region = !string.IsNullOrEmpty(e.KeyId) ? (!e.KeyId.Equals("PT") ? (allowedRegions.Contains(e.KeyId) ? "PT-" + e.KeyId : GlobalVars.GlobalXConfigBE.TaxCountryRegion) : e.KeyId) : GlobalVars.GlobalXConfigBE.TaxCountryRegion
                                    }).Distinct();

                // paymentCount is incremented per receipt but not read anywhere in this method.
                int paymentCount = 0;
                foreach (ReceiptHeaderBE invoice in _paymentsDocumentsList)
                {
                    // The dictionary is created fresh for each receipt, so mechanism amounts never
                    // carry over between payments.
                    Dictionary<string, decimal> paymentMechanism = new Dictionary<string, decimal>();

                    paymentCount++;
                    XmlWriter.WriteStartElement("Payment");
                    // Example: short description "RG", series "A" and number 7 give "RG A/7".
                    XmlWriter.WriteElementString("PaymentRefNo", invoice.DocumentTypeShortDescriptionHolder + " " + invoice.SerieId + "/" + invoice.Number.ToString());

                    // The ATCUD element is emitted only for SAF-T 1.04, always with the literal
                    // value 0.
                    if (_saftVersion == SaftPTVersion.Version_1_04)
                    {
                        XmlWriter.WriteElementString("ATCUD", "0");
                    }

                    // Period is the unpadded month number, so March is written as 3.
                    XmlWriter.WriteElementString("Period", invoice.CreationDate.Month.ToString());
                    XmlWriter.WriteElementString("TransactionDate", invoice.CreationDate.ToString("yyyy-MM-dd"));
                    XmlWriter.WriteElementString("PaymentType", invoice.PaymentTypeHolder);

                    if (!string.IsNullOrEmpty(invoice.Obs))
                    {
                        // The trimmed observation is cut to at most 200 characters.
                        XmlWriter.WriteElementString("Description", invoice.Obs.Trim().Length >= 200 ? invoice.Obs.Trim().Substring(0, 200) : invoice.Obs.Trim());
                    }

                    XmlWriter.WriteStartElement("DocumentStatus");
                    if (invoice.Deleted)
                    {
                        XmlWriter.WriteElementString("PaymentStatus", "A");
                    }
                    else
                    {
                        XmlWriter.WriteElementString("PaymentStatus", "N");
                    }
                    // The status date reuses the receipt's creation date and time.
                    XmlWriter.WriteElementString("PaymentStatusDate", invoice.CreationDate.ToString("yyyy-MM-ddTHH:mm:ss"));

                    if (!string.IsNullOrEmpty(invoice.StatusReason))
                    {
                        // The status reason is cut to at most 50 characters and is not trimmed.
                        XmlWriter.WriteElementString("Reason", invoice.StatusReason.Length >= 50 ? invoice.StatusReason.Substring(0, 50) : invoice.StatusReason);
                    }

                    XmlWriter.WriteElementString("SourceID", invoice.CreationUserId.ToString());
                    // An empty SourcePaymentHolder defaults to "P".
                    XmlWriter.WriteElementString("SourcePayment", (!string.IsNullOrEmpty(invoice.SourcePaymentHolder)) ? invoice.SourcePaymentHolder : "P");
                    XmlWriter.WriteEndElement();



                    // Details sharing a mechanism code are merged into one entry, each converted
                    // to the base currency by its own CurrencyRate before adding.
                    foreach (ReceiptPaymentDetailBE receiptPaymentDetail in invoice.ReceiptPaymentDetailList)
                    {
                        if (!paymentMechanism.ContainsKey(receiptPaymentDetail.PaymentMechanism)) paymentMechanism.Add(receiptPaymentDetail.PaymentMechanism, 0);
                        paymentMechanism[receiptPaymentDetail.PaymentMechanism] += receiptPaymentDetail.NetAmount / receiptPaymentDetail.CurrencyRate;
                    }

                    //Se existir um PaymentMechanism com valor negativo, desconta-o no primeiro mecanismo com valor igual ou superior
                    var change = new KeyValuePair<string, decimal>();
                    // Only the first negative mechanism is handled. A default pair, with a null
                    // key and zero value, means none was negative. Example: CC 50.00 and NU -5.00
                    // leave a single CC entry of 45.00.
                    change = paymentMechanism.FirstOrDefault(x => x.Value < 0);
                    if (!change.Equals(new KeyValuePair<string, decimal>()))
                    {
                        // The negative entry is removed before the search, so it cannot match
                        // itself as the covering mechanism.
                        paymentMechanism.Remove(change.Key);

                        try
                        {
                            // This picks the first mechanism whose value covers the negative
                            // amount. If none does, payment.Key is null, the indexer throws and
                            // the catch swallows it, leaving the negative amount dropped from the
                            // output.
                            var payment = paymentMechanism.FirstOrDefault(x => x.Value >= -change.Value);
                            string paymentMechKey = payment.Key;
                            paymentMechanism[paymentMechKey] += change.Value;
                        }
                        catch (Exception)
                        { }
                    }

                    // remainingDiscount starts at the receipt discount and drops to zero once one
                    // mechanism has absorbed it.
                    decimal remainingDiscount = invoice.DiscountValue;
                    foreach (KeyValuePair<string, decimal> item in paymentMechanism)
                    {
                        XmlWriter.WriteStartElement("PaymentMethod");
                        XmlWriter.WriteElementString("PaymentMechanism", item.Key);
                        // The receipt discount is subtracted once, from the first mechanism that
                        // covers it; other mechanisms are written undiscounted. Example: 2.00 then
                        // 10.00 with a 3.00 discount write 2.00 and 7.00.
                        if (item.Value - remainingDiscount >= 0)
                        {
                            XmlWriter.WriteElementString("PaymentAmount", ((item.Value - remainingDiscount).ToString("0.00").Replace(",", ".")));
                            remainingDiscount = 0;
                        }
                        else
                            XmlWriter.WriteElementString("PaymentAmount", (item.Value).ToString("0.00").Replace(",", "."));
                        XmlWriter.WriteElementString("PaymentDate", invoice.CreationDate.ToString("yyyy-MM-dd"));
                        XmlWriter.WriteEndElement();
                    }

                    // This SourceID, unlike the one inside DocumentStatus, is trimmed and cut to
                    // 30 characters.
                    XmlWriter.WriteElementString("SourceID", (invoice.CreationUserId.ToString().Length < 30) ? invoice.CreationUserId.ToString().Trim().ToString() : invoice.CreationUserId.ToString().Trim().Substring(0, 30).ToString());

                    // SystemEntryDate comes from OsDate, not from CreationDate.
                    XmlWriter.WriteElementString("SystemEntryDate", invoice.OsDate.ToString("yyyy-MM-ddTHH:mm:ss"));

                    // The identifier is VAT, entity key and ".0", upper-cased; VAT "123" and key
                    // "c1" give "123.C1.0". It is cut to 30 characters.
                    string customerID = (invoice.EntityVat + "." + invoice.EntityKeyId + ".0").ToUpper();
                    XmlWriter.WriteElementString("CustomerID", customerID.Length >= 30 ? customerID.Substring(0, 30) : customerID);

                    // Iterar linhas
                    int lineNumber = 1;
                    // The absolute net amounts of RE bodies accumulate here. They are added into
                    // GrossTotal later, and these bodies produce no Line elements.
                    decimal notaReceitaTotalValue = 0;
                    foreach (ReceiptBodyBE receiptBody in invoice.ReceiptBodyList)
                    {
                        if (receiptBody.InvoiceTypeHolder == "RE")
                        {
                            notaReceitaTotalValue += System.Math.Abs(receiptBody.NetAmount);
                        }
                        else
                        {
                            bool haveTotalIsolatedThanTaxes = false;
                            // This is the rounded body total minus the sum of its rounded
                            // tax-detail totals. Example: 100.00 against 60.00 and 39.99 leaves
                            // 0.01.
                            decimal bodyRestAmount = System.Math.Round(receiptBody.TotalIncome, 2, MidpointRounding.AwayFromZero) - receiptBody.ReceiptTaxDetailList.Sum(s => System.Math.Round(s.TotalIncome, 2, MidpointRounding.AwayFromZero));
                            if (System.Math.Abs(bodyRestAmount) > 0)
                            {
                                // The flag is set only when there is a remainder and the rounded
                                // sum of the raw tax totals equals the rounded receipt total. In
                                // the example that means the receipt total is 99.99.
                                if (System.Math.Round(receiptBody.ReceiptTaxDetailList.Sum(l => l.TotalIncome), 2, MidpointRounding.AwayFromZero) == System.Math.Round(invoice.TotalIncome, 2, MidpointRounding.AwayFromZero))
                                {
                                    haveTotalIsolatedThanTaxes = true;
                                }
                            }

                            decimal bodyTotalIncome = 0;

                            // existem documentos sem detalhe de taxas
                            if (receiptBody.ReceiptTaxDetailList.Count == 0 && invoice.PaymentTypeHolder == "RG")
                            {
                                XmlWriter.WriteStartElement("Line");
                                XmlWriter.WriteElementString("LineNumber", lineNumber.ToString());

                                XmlWriter.WriteStartElement("SourceDocumentID");
                                XmlWriter.WriteElementString("OriginatingON", receiptBody.DocumentTypeShortDescriptionHolder + " " + receiptBody.SerieId + "/" + receiptBody.Number);
                                XmlWriter.WriteElementString("InvoiceDate", receiptBody.CreationDate.ToString("yyyy-MM-dd"));
                                XmlWriter.WriteEndElement();

                                bodyTotalIncome = 0;
                                // The remainder is applied once, to the first line written for
                                // this body, and only if the result is not negative. Clearing the
                                // flag stops later lines from receiving it.
                                if (haveTotalIsolatedThanTaxes == true && System.Math.Abs(System.Math.Round(receiptBody.TotalIncome, 2, MidpointRounding.AwayFromZero)) + bodyRestAmount >= 0)
                                {
                                    bodyTotalIncome = System.Math.Abs(System.Math.Round(receiptBody.TotalIncome, 2, MidpointRounding.AwayFromZero)) + bodyRestAmount;
                                    haveTotalIsolatedThanTaxes = false;
                                }
                                else
                                {
                                    bodyTotalIncome = System.Math.Abs(System.Math.Round(receiptBody.TotalIncome, 2, MidpointRounding.AwayFromZero));
                                }

                                if (receiptBody.InvoiceTypeHolder == "NC" || receiptBody.InvoiceTypeHolder == "RE")
                                {
                                    // Debit amounts are written as absolute values after dividing
                                    // by the body's own CurrencyRate, not the receipt's.
                                    XmlWriter.WriteElementString("DebitAmount", System.Math.Abs(bodyTotalIncome / receiptBody.CurrencyRate).ToString("0.00").Replace(",", "."));
                                }
                                else
                                {
                                    // Credit amounts are not passed through Abs, so a negative
                                    // body total is written with its sign.
                                    XmlWriter.WriteElementString("CreditAmount", (((bodyTotalIncome) / receiptBody.CurrencyRate)).ToString("0.00").Replace(",", "."));
                                }

                                XmlWriter.WriteEndElement();

                                lineNumber++;
                            }
                            else
                            {
                                // existem documentos com detalhe de taxas
                                foreach (ReceiptTaxDetailBE taxDetail in receiptBody.ReceiptTaxDetailList)
                                {
                                    XmlWriter.WriteStartElement("Line");
                                    XmlWriter.WriteElementString("LineNumber", lineNumber.ToString());

                                    XmlWriter.WriteStartElement("SourceDocumentID");
                                    XmlWriter.WriteElementString("OriginatingON", receiptBody.DocumentTypeShortDescriptionHolder + " " + receiptBody.SerieId + "/" + receiptBody.Number);
                                    XmlWriter.WriteElementString("InvoiceDate", receiptBody.CreationDate.ToString("yyyy-MM-dd"));
                                    XmlWriter.WriteEndElement();

                                    // valor sem taxa
                                    bodyTotalIncome = 0;
                                    // Continuing the example with the flag set, the 60.00 detail
                                    // is written as 60.01 and the 39.99 detail as 39.99.
                                    if (haveTotalIsolatedThanTaxes == true && System.Math.Abs(System.Math.Round(taxDetail.TotalIncome, 2, MidpointRounding.AwayFromZero)) + bodyRestAmount >= 0)
                                    {
                                        bodyTotalIncome = System.Math.Abs(System.Math.Round(taxDetail.TotalIncome, 2, MidpointRounding.AwayFromZero)) + bodyRestAmount;
                                        haveTotalIsolatedThanTaxes = false;
                                    }
                                    else
                                    {
                                        bodyTotalIncome = System.Math.Abs(System.Math.Round(taxDetail.TotalIncome, 2, MidpointRounding.AwayFromZero));
                                    }

                                    if (receiptBody.InvoiceTypeHolder == "NC" || receiptBody.InvoiceTypeHolder == "RE")
                                    {
                                        XmlWriter.WriteElementString("DebitAmount", System.Math.Abs(bodyTotalIncome / receiptBody.CurrencyRate).ToString("0.00").Replace(",", "."));
                                    }
                                    else
                                    {
                                        XmlWriter.WriteElementString("CreditAmount", (((bodyTotalIncome) / receiptBody.CurrencyRate)).ToString("0.00").Replace(",", "."));
                                    }

                                    // Tax elements are added only for receipts of type RC or RG.
                                    // Other payment types get lines with amounts only.
                                    if (invoice.PaymentTypeHolder == "RC" || invoice.PaymentTypeHolder == "RG")
                                    {
                                        XmlWriter.WriteStartElement("Tax");
                                        if (string.IsNullOrEmpty(taxDetail.TaxTypeHolder) || string.IsNullOrEmpty(taxDetail.TaxCodeHolder))
                                        {
                                            // A tax detail without a type or code aborts the whole
                                            // export, because the outer catch rethrows the
                                            // exception.
                                            throw new Exception("Verifique se existe ou se esta correctamente configurada a taxa com ID " + taxDetail.TaxId + "relativo á linha do documento com ID " + receiptBody.Id);
                                        }
                                        XmlWriter.WriteElementString("TaxType", taxDetail.TaxTypeHolder);
                                        // The region is matched on code, type and percentage
                                        // together. With no match, or an empty region, the
                                        // configured TaxCountryRegion is written.
                                        var taxRegion = invoiceTaxes.FirstOrDefault(x => x.TaxCode == taxDetail.TaxCodeHolder && x.TaxType == taxDetail.TaxTypeHolder && x.Tax == taxDetail.TaxValue);
                                        XmlWriter.WriteElementString("TaxCountryRegion",
                                                                        (taxRegion != null && !string.IsNullOrEmpty(taxRegion.Region) ?
                                                                        taxRegion.Region :
                                                                        GlobalVars.GlobalXConfigBE.TaxCountryRegion)
                                                                    );
                                        // A tax code of "NS" is written as "NA"; every other code
                                        // passes through unchanged.
                                        XmlWriter.WriteElementString("TaxCode", !taxDetail.TaxCodeHolder.Equals("NS") ? taxDetail.TaxCodeHolder : "NA");
                                        XmlWriter.WriteElementString("TaxPercentage", taxDetail.TaxValue.ToString("0.00").Replace(",", "."));
                                        XmlWriter.WriteEndElement();

                                        // An exemption reason is written only for zero-percent
                                        // taxes that have a reason text. The text is trimmed and
                                        // cut to 60 characters.
                                        if (taxDetail.TaxValue == 0 && !string.IsNullOrEmpty(taxDetail.TaxExemptionReasonHolder))
                                        {
                                            XmlWriter.WriteElementString("TaxExemptionReason", taxDetail.TaxExemptionReasonHolder.Trim().Length >= 60 ? taxDetail.TaxExemptionReasonHolder.Trim().Substring(0, 60) : taxDetail.TaxExemptionReasonHolder.Trim());
                                            if (_saftVersion == SaftPTVersion.Version_1_04 && !string.IsNullOrEmpty(taxDetail.TaxExemptionReasonKeyIdHolder))
                                            {
                                                // The exemption code is added only for version 1.04
                                                // and only when a key is present.
                                                XmlWriter.WriteElementString("TaxExemptionCode", taxDetail.TaxExemptionReasonKeyIdHolder);
                                            }
                                        }
                                    }

                                    XmlWriter.WriteEndElement();

                                    // lineNumber runs across all bodies of the receipt, so
                                    // numbering continues from one body to the next rather than
                                    // restarting.
                                    lineNumber++;
                                }
                            }
                        }
                    } // fim Iterar linhas

                    XmlWriter.WriteStartElement("DocumentTotals");

                    // For a receipt whose TotalIncome is zero or negative, TaxPayable is fixed at
                    // 0.00 and NetTotal comes from Total instead of TotalIncome.
                    if (invoice.TotalIncome <= 0)
                    {
                        XmlWriter.WriteElementString("TaxPayable", "0.00".Replace(",", "."));
                        XmlWriter.WriteElementString("NetTotal", ((invoice.Total / invoice.CurrencyRate)).ToString("0.00").Replace(",", "."));
                    }
                    else
                    {
                        XmlWriter.WriteElementString("TaxPayable", ((invoice.TotalTaxes / invoice.CurrencyRate)).ToString("0.00").Replace(",", "."));
                        XmlWriter.WriteElementString("NetTotal", ((invoice.TotalIncome / invoice.CurrencyRate)).ToString("0.00").Replace(",", "."));
                    }

                    // Withholding is summed over all bodies, including RE ones, and converted with
                    // the receipt's rate.
                    decimal invoiceTotalHoldingTaxes = invoice.ReceiptBodyList.Sum(x => ((x.TotalHoldingTaxes) / invoice.CurrencyRate));

                    // Example: Total 90.00, discount 10.00, RE sum 5.00 and rate 1 give a
                    // GrossTotal of 105.00.
                    XmlWriter.WriteElementString("GrossTotal", (((invoice.Total + invoice.DiscountValue + notaReceitaTotalValue) / invoice.CurrencyRate)).ToString("0.00").Replace(",", "."));

                    if (invoice.DiscountValue > 0)
                    {
                        XmlWriter.WriteStartElement("Settlement");
                        {
                            // The settlement amount uses three decimals, unlike the two-decimal
                            // amounts elsewhere in this section.
                            XmlWriter.WriteElementString("SettlementAmount", (((invoice.DiscountValue) / invoice.CurrencyRate)).ToString("0.000").Replace(",", "."));
                        }
                        XmlWriter.WriteEndElement();
                    }

                    XmlWriter.WriteEndElement();

                    // The Currency block is written only for non-EUR receipts. CurrencyAmount
                    // stays in the original currency because it is not divided by the rate, and
                    // the rate itself is written with three decimals.
                    if (invoice.OriginalCurrency.KeyId != "EUR")
                    {
                        XmlWriter.WriteStartElement("Currency");
                        {
                            XmlWriter.WriteElementString("CurrencyCode", invoice.OriginalCurrencyKeyId);
                            XmlWriter.WriteElementString("CurrencyAmount", ((invoice.Total + invoice.DiscountValue)).ToString("0.00").Replace(",", "."));
                            XmlWriter.WriteElementString("ExchangeRate", invoice.CurrencyRate.ToString("0.000").Replace(",", "."));
                        }
                        XmlWriter.WriteEndElement();
                    }

                    if (invoiceTotalHoldingTaxes > 0)
                    {
                        XmlWriter.WriteStartElement("WithholdingTax");
                        {
                            // SingleOrDefault throws if two entities share the key; that exception
                            // reaches the outer catch and ends the export.
                            Entity withholdingEntity = GlobalVars.GlobalListEntity.SingleOrDefault(c => c.KeyId == invoice.EntityKeyId);
                            if (withholdingEntity != null)
                            {
                                // Only holding types 1 and 2 map to a WithholdingTaxType. Any
                                // other value, or a missing entity, leaves just the amount in the
                                // block.
                                if (withholdingEntity.HoldingTaxType == 1)
                                {
                                    XmlWriter.WriteElementString("WithholdingTaxType", "IRS");
                                }
                                else if (withholdingEntity.HoldingTaxType == 2)
                                {
                                    XmlWriter.WriteElementString("WithholdingTaxType", "IRC");
                                }
                            }
                            XmlWriter.WriteElementString("WithholdingTaxAmount", invoiceTotalHoldingTaxes.ToString("0.00").Replace(",", "."));
                        }
                        XmlWriter.WriteEndElement();
                    }
                    XmlWriter.WriteEndElement();

                    // Report progress
                    progressStatus = "Exporting Invoices";
                    // currentProgress is shared with other export steps, so it advances by one per
                    // receipt on top of whatever those steps have already added.
                    currentProgress++;
                    _saftExportationProgress(currentProgress, progressStatus);
                }

                XmlWriter.WriteEndElement();
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        #endregion

        /// <summary>
        /// Exports the stock inventory into an XML or CSV file
        /// </summary>
        /// <param name="fullPath">String containing the full path to the stock file</param>
        /// <param name="endDate">Date of the stock count</param>
        /// <param name="fileVersion">XML or CSV</param>
        /// <returns>Returns true when the file is exported</returns>
        public bool ExportStock(string fullPath, DateTime endDate, ExportStockFileVersion fileVersion)
        {
            // All four guards throw SaftException before any file work starts, so no progress is
            // reported when export is refused.
            if (SolroMex.IsActiveProtectionExpired)
            {
                throw new SaftException(SolroMex.GetActiveProtectionRestrictionMessage());
            }

            if (GlobalVars.IsOffline)
            {
                throw new SaftException(Language.Translate(38595));
            }

            if (SolroMex.IsDemo)
            {
                throw new SaftException("Prezado Utilizador RENRELOR,\nA funcionalidade que deseja executar não está disponivel nas versões demonstrativas");
            }

            DocumentCounterProvider documentCounterProvider = new DocumentCounterProvider();
            if (!documentCounterProvider.CheckConsistency())
            {
                throw new SaftException("Prezado Utilizador,\nApenas é possível exportar o Inventário com a licença que gerou os documentos");
            }

            try
            {
                // Two progress steps are announced, which matches the two progress reports made
                // further down.
                if (_saftExportationTotalDocuments != null)
                {
                    progressStatus = "Loading Documents";
                    _saftExportationTotalDocuments(2, progressStatus);
                }

                string fileName = (string)fullPath.Clone();

                // The extension is appended only when ".xml" appears nowhere in the path, ignoring
                // case. "inventario" becomes "inventario.xml", while a path already containing
                // ".XML" is kept as given.
                if (fileVersion == ExportStockFileVersion.xml && !fullPath.Contains(".xml", StringComparison.InvariantCultureIgnoreCase))
                {
                    fileName = fullPath + ".xml";
                }

                // CSV gets the same check with ".csv".
                if (fileVersion == ExportStockFileVersion.csv && !fullPath.Contains(".csv", StringComparison.InvariantCultureIgnoreCase))
                {
                    fileName = fullPath + ".csv";
                }

                // Storing the resolved name here lets the parameterless ValidateSAFT act on this
                // file afterwards.
                _fullPath = fileName;

                if (_saftExportationProgress != null)
                {
                    progressStatus = "Calculating stock ...";
                    currentProgress++;
                    _saftExportationProgress(currentProgress, progressStatus);
                }

                StockFile stockFile = new StockFile();
                StockHeader stockHeader = new StockHeader();
                stockFile.StockHeader = stockHeader;

                stockFile.Stock = new List<Entities.SAFT.Stock>();
                // Stock is computed as of endDate; the fiscal year in the header is taken from the
                // same date.
                List<Entities.SAFT.Stock> stockList = Db.CurrentDatabase.GetAllItemsStock(endDate);

                stockHeader.FileVersion = "1_02";
                stockHeader.TaxRegistrationNumber = SolroMex.ClientVat.Trim();
                stockHeader.FiscalYear = endDate.Year;
                stockHeader.EndDate = endDate;
                // NoStock defaults to true and stays true when the query returns null.
                stockHeader.NoStock = true;

                if (stockList != null)
                {
                    // NoStock reflects the unfiltered list, so it is false whenever any item is
                    // returned, even if the quantity filter below keeps none.
                    stockHeader.NoStock = stockList.Count > 0 ? false : true;
                }


                if (stockList != null)
                {
                    foreach (Entities.SAFT.Stock stock in stockList)
                    {
                        // Only items with a positive closing quantity are written; items at zero
                        // or below are left out.
                        if (stock.ClosingStockQuantity > 0)
                        {
                            stockFile.Stock.Add(stock);
                        }
                    }
                }

                if (_saftExportationProgress != null)
                {
                    progressStatus = "Exporting ...";
                    currentProgress++;
                    _saftExportationProgress(currentProgress, progressStatus);
                }

                // Any file version other than CSV is written through Serialize.
                if (fileVersion == ExportStockFileVersion.csv)
                {
                    stockFile.ToCSV(fileName);
                }
                else
                {
                    stockFile.Serialize(fileName);
                }

                // The method either returns true or throws; it never returns false.
                return true;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// All four flags are filled by SaftDocumentProvider for the given range, with isGlobal
        /// passed through unchanged.
        /// </summary>
        public void HasFiscalDocumentsToExport(DateTime startDate, DateTime endDate, out bool hasGCDocuments, out bool hasRestDocuments, out bool hasPOSDocuments, out bool hasRetailDocuments, bool isGlobal)
        {
            SaftDocumentProvider saftDocProv = new SaftDocumentProvider();
            saftDocProv.HasFiscalDocumentsToExport(startDate, endDate, out hasGCDocuments, out hasRestDocuments, out hasPOSDocuments, out hasRetailDocuments,isGlobal);
        }

        /// <summary>
        /// Valida o último ficheiro exportado
        /// </summary>
        /// <returns></returns>
        public bool ValidateSAFT()
        {
            // Until something has set _fullPath, this validates whatever value the field currently
            // holds.
            return ValidateSAFT(_fullPath);
        }
    }
}
