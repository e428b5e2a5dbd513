/*
 * Writes the WorkingDocuments section of a SAF-T XML export from data already loaded into the
 * manager: document headers, their body lines, document relations, item serial numbers, the series
 * dictionary and the global tax, tax-group and region tables. Each header becomes one WorkDocument
 * element with status, hash data, lines, tax details and totals, and amounts are divided by the
 * document's CurrencyRate. The shared XmlWriter must already be open at the point where this
 * section belongs. LineBEList and _documentRelationLocalList are overwritten for every document,
 * and currentProgress advances once per document through the progress callback.
 */
using System;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Data;
using System.Security.Cryptography;
using System.Collections.Generic;
using RalnoRa.Utils;
using System.Xml;
using RalnoRa.Entities;
using System.Data.SqlClient;
using static RalnoRa.Entities.CommonStructures;
using System.Xml.Serialization;

using System.Web;

namespace RalnoRa.Business.Exportation
{
	public partial class SaftExportationManager
    {
        #region Partial WorkingDocuments
        private void WorkingDocuments()
        {
            try
            {
                // With no working documents the method returns without writing even an empty
                // WorkingDocuments element.
                if (_workingDocumentsList.Count == 0)
                {
                    return;
                }
                this.XmlWriter.WriteStartElement("WorkingDocuments");
                // TotalDebit is never added to, so it is always written as zero, and only
                // TotalCredit accumulates.
                decimal TotalCredit = 0;
                decimal TotalDebit = 0;

                if (_workingDocumentsList == null)
                {
                    throw new Exception("Erro ao importar documentos.");
                }
                foreach (var invoice in _workingDocumentsList)
                {
                    if (!invoice.Deleted)
                    {
                        // Deleted documents are left out of the credit total, and each net amount
                        // is converted and rounded before it is added; for example 100.005 at rate
                        // 1 becomes 100.01 with AwayFromZero.
                        TotalCredit += Math.Round(invoice.TotalNetAmount / invoice.CurrencyRate, 2, MidpointRounding.AwayFromZero);
                    }
                }
                // NumberOfEntries counts every document, deleted ones included, unlike
                // TotalCredit.
                this.XmlWriter.WriteElementString("NumberOfEntries", this._workingDocumentsList.Count.ToString());
                // Replacing commas with dots keeps a dot decimal separator under cultures that
                // format decimals with a comma.
                this.XmlWriter.WriteElementString("TotalDebit", TotalDebit.ToString("0.000000").Replace(",", "."));
                this.XmlWriter.WriteElementString("TotalCredit", TotalCredit.ToString("0.000000").Replace(",", "."));

                List<string> allowedRegions = new List<string>() { "MA", "AC" };

                // Joins each tax to its groups and their regions to get one region string per tax.
                // A KeyId of "PT" stays "PT", "MA" or "AC" becomes "PT-MA" or "PT-AC", and an
                // empty or any other KeyId falls back to the configured TaxCountryRegion. The
                // query is deferred, so it runs again at each per-line lookup below.
                var taxesDistinct = GlobalVars.GlobalListTaxes
                    .Join(GlobalVars.GlobalListTaxesGroups, taxEntry => taxEntry.Id, taxGroup => taxGroup.TaxId, (taxEntry, taxGroup) => new { taxEntry, taxGroup })
                    .Join(GlobalVars.GlobalListRegions, a => a.taxGroup.RegionId, taxRegion => taxRegion.Id, (a, taxRegion) => new { a.taxEntry, taxRegion })
                    .Select(a => new
                    {
                        Tax = a.taxEntry.Tax,
                        TaxType = a.taxEntry.TaxType,
                        TaxCode = a.taxEntry.TaxCode,
                        Description = a.taxEntry.Description,
                        Region = !string.IsNullOrEmpty(a.taxRegion.KeyId)
                                    ? (!a.taxRegion.KeyId.Equals("PT") ? (allowedRegions.Contains(a.taxRegion.KeyId) ? "PT-" + a.taxRegion.KeyId : GlobalVars.GlobalXConfigBE.TaxCountryRegion) : a.taxRegion.KeyId)
                                    : GlobalVars.GlobalXConfigBE.TaxCountryRegion
                    }).Distinct();
                var invoiceBEs = this._workingDocumentsList;
                int linha = 0;
                foreach (DocumentHeaderBE invoice in invoiceBEs)
                {
                    linha += 1;
                    this.XmlWriter.WriteStartElement("WorkDocument");
                    var param = this._saftVersion;
                    // Builds the number from key, series and number, so key "FT", series "A" and
                    // number 12 give "FT A/12".
                    this.XmlWriter.WriteElementString("DocumentNumber", invoice.DocumentKeyId + " " + invoice.SerieId + "/" + invoice.Number);
                    if (param == SaftPTVersion.Version_1_04)
                    {
                        // Version 1.04 gets a fixed ATCUD value of "0".
                        this.XmlWriter.WriteElementString("ATCUD", "0");
                    }
                    this.XmlWriter.WriteStartElement("DocumentStatus");

                    if (param == SaftPTVersion.Version_1_03 || param == SaftPTVersion.Version_1_04)
                    {
                        // Looks for invoices whose SubTotalReference holds this document's
                        // "TypeId/Serie/Number;" token; type 3, series "A" and number 7 would be
                        // searched as "3/A/7;".
                        bool predicate(DocumentHeaderBE x) => !String.IsNullOrEmpty(x.SubTotalReference) && x.SubTotalReference.Contains(invoice.DocumentTypeId + "/" + invoice.SerieId + "/" + invoice.Number + ";");

                        // For versions 1.03 and 1.04, a "DC" document referenced this way is
                        // written as "F" even if it is also deleted, because this check comes
                        // before the Deleted check.
                        if (invoice.InvoiceType.Equals("DC") &&
                            _invoiceBEList.Exists(predicate))
                        {
                            this.XmlWriter.WriteElementString("WorkStatus", "F");
                        }
                        else if (invoice.Deleted)
                        {
                            this.XmlWriter.WriteElementString("WorkStatus", "A");
                        }
                        else
                        {
                            this.XmlWriter.WriteElementString("WorkStatus", "N");
                        }
                    }
                    else
                    {
                        // Older versions only distinguish deleted "A" from normal "N".
                        this.XmlWriter.WriteElementString("WorkStatus", invoice.Deleted ? "A" : "N");
                    }

                    this.XmlWriter.WriteElementString("WorkStatusDate", invoice.CloseDate.ToString("yyyy-MM-ddTHH:mm:ss"));
                    if (!String.IsNullOrEmpty(invoice.StatusReason))
                        this.XmlWriter.WriteElementString("Reason", (invoice.StatusReason.Length >= 50) ? invoice.StatusReason.Substring(0, 50) : invoice.StatusReason);
                    // This SourceID inside DocumentStatus is the closing user, while the later one
                    // at document level is the creating user.
                    this.XmlWriter.WriteElementString("SourceID", invoice.CloseUserId.ToString());
                    if (param == SaftPTVersion.Version_1_03 || param == SaftPTVersion.Version_1_04)
                    {
                        this.XmlWriter.WriteElementString("SourceBilling", invoice.SourceBilling.ToString());
                    }
                    // Closes DocumentStatus.
                    this.XmlWriter.WriteEndElement();
                    this.XmlWriter.WriteElementString("Hash", invoice.SignatureHashPT);
                    if (invoice.SourceBilling.Equals("I"))
                    {
                        // For source "I" the value is the series certification number and the
                        // signature version joined by a dot; it indexes the series dictionary
                        // directly, so the document's series must be present in it.
                        this.XmlWriter.WriteElementString("HashControl", this._documentSeriesDictionary[invoice.SerieId].CertificationNumber + "." + invoice.SignatureVersionPT.ToString());
                    }
                    else if (!string.IsNullOrEmpty(invoice.DocReference) && invoice.SourceBilling.Equals("M"))
                    {
                        // For source "M" with a reference, the reference string is loaded into the
                        // key struct so its Expression can be appended after the signature version
                        // and a dash.
                        ExternalDocumentPrimaryKey extDocKey = default(ExternalDocumentPrimaryKey);
                        extDocKey.ConcatenatedString = invoice.DocReference;
                        this.XmlWriter.WriteElementString("HashControl", invoice.SignatureVersionPT + "-" + extDocKey.Expression);
                    }
                    else
                    {
                        this.XmlWriter.WriteElementString("HashControl", invoice.SignatureVersionPT.ToString());
                    }
                    // Period is the creation month as a number from 1 to 12.
                    this.XmlWriter.WriteElementString("Period", invoice.CreationDate.Month.ToString());
                    this.XmlWriter.WriteElementString("WorkDate", invoice.CreationDate.Date.ToString("yyyy-MM-dd"));
                    this.XmlWriter.WriteElementString("WorkType", invoice.InvoiceType);
                    // The creating user id is trimmed and cut to 30 characters.
                    string sourceId = invoice.CreationUserId.ToString().Length < 30 ? invoice.CreationUserId.ToString().Trim().ToString() : invoice.CreationUserId.ToString().Trim().Substring(0, 30).ToString();
                    this.XmlWriter.WriteElementString("SourceID", sourceId);
                    int tmpData;
                    // EACCode is written only when it parses as an integer; any other value is
                    // left out.
                    if (!string.IsNullOrEmpty(invoice.EACCode) && int.TryParse(invoice.EACCode, out tmpData))
                    {
                        this.XmlWriter.WriteElementString("EACCode", invoice.EACCode);
                    }
                    this.XmlWriter.WriteElementString("SystemEntryDate", invoice.OsDate.ToString("yyyy-MM-ddTHH:mm:ss"));
                    // CustomerID joins VAT, entity key and address id with dots, uppercases them
                    // and keeps at most 30 characters.
                    string customerId = (invoice.EntityVat + "." + invoice.EntityKeyId + "." + invoice.EntityAddressId).ToUpper();
                    this.XmlWriter.WriteElementString("CustomerID", (customerId.Length >= 30) ? customerId.Substring(0, 30) : customerId);
                    
                    bool isInvoiceLine(DocumentBodyBE l) => l.Number == invoice.Number && l.DocumentTypeId == invoice.DocumentTypeId && l.SerieId == invoice.SerieId;
                    // Lines and relations belong to this document when document type, series and
                    // number all match.
                    this.LineBEList = _workingDocumentsBodysList.Where(isInvoiceLine).ToList();

                    bool isInvoiceRelation(DocumentsRelationsBE r) => r.DocumentTypeId == invoice.DocumentTypeId && r.SerieId == invoice.SerieId && r.Number == invoice.Number;
                    this._documentRelationLocalList = this._documentRelationList.Where(isInvoiceRelation).ToList();
                    int num = 1;
                    foreach (DocumentBodyBE line in this.LineBEList)
                    {
                        this.XmlWriter.WriteStartElement("Line");
                        this.XmlWriter.WriteElementString("LineNumber", num.ToString());
                        // A line's own order reference wins; otherwise every relation of the
                        // document is written under each line that lacks one.
                        if (!String.IsNullOrEmpty(line.OriginatingON))
                        {
                            this.XmlWriter.WriteStartElement("OrderReferences");
                            this.XmlWriter.WriteElementString("OriginatingON", line.OriginatingON);
                            this.XmlWriter.WriteElementString("OrderDate", line.OrderDate.ToString("yyyy-MM-dd"));
                            this.XmlWriter.WriteEndElement();
                        }
                        else if (_documentRelationLocalList != null)
                        {
                            foreach (DocumentsRelationsBE relation in this._documentRelationLocalList)
                            {
                                this.XmlWriter.WriteStartElement("OrderReferences");
                                this.XmlWriter.WriteElementString("OriginatingON", relation.RelatedKeyId.ToString() + " " + relation.RelatedSerieId.ToString() + "/" + relation.RelatedNumber.ToString());
                                this.XmlWriter.WriteElementString("OrderDate", relation.RelatedCreationDate.ToString("yyyy-MM-dd"));
                                this.XmlWriter.WriteEndElement();
                            }
                        }

                        // ProductCode is the trimmed, uppercased item key, cut to 30 characters.
                        this.XmlWriter.WriteElementString("ProductCode", line.ItemKeyId.ToString().Trim().Length >= 30 ? line.ItemKeyId.ToString().ToUpper().Trim().Substring(0, 30) : line.ItemKeyId.ToString().ToUpper().Trim());
                        if (!string.IsNullOrEmpty(line.ItemDescription))
                        {
                            // ProductDescription keeps up to 200 characters and the later
                            // Description up to 60, and both use a placeholder when the item has
                            // no description.
                            this.XmlWriter.WriteElementString("ProductDescription", line.ItemDescription.Trim().Length >= 200 ? line.ItemDescription.Trim().Substring(0, 200) : line.ItemDescription.Trim());

                        }
                        else
                        {
                            this.XmlWriter.WriteElementString("ProductDescription", "Desconhecido");
                        }
                        // Quantity is written as an absolute value, while CreditAmount below keeps
                        // the sign of the net amount.
                        this.XmlWriter.WriteElementString("Quantity", Math.Abs(line.Quantity).ToString("0.000000").Replace(",", "."));
                        this.XmlWriter.WriteElementString("UnitOfMeasure", line.UnitOfMeasure);

                        // Unit price is net amount over absolute quantity, converted by the line
                        // rate; 50 over quantity -4 at rate 1 gives 12.500000, and a zero quantity
                        // divides by 1.
                        this.XmlWriter.WriteElementString("UnitPrice", (line.TotalNetAmount / (line.Quantity != 0 ? Math.Abs(line.Quantity) : 1) / line.CurrencyRate).ToString("0.000000").Replace(",", "."));


                        // Both 1900-01-01 and DateTime.MinValue count as an unset date, and the
                        // document creation date is used in their place.
                        if (!line.TaxPointDate.Date.Equals(new DateTime(1900, 1, 1)) && line.TaxPointDate.Date != new DateTime(1, 1, 1))
                        {
                            this.XmlWriter.WriteElementString("TaxPointDate", line.TaxPointDate.Date.ToString("yyyy-MM-dd"));
                        }
                        else
                        {
                            this.XmlWriter.WriteElementString("TaxPointDate", invoice.CreationDate.Date.ToString("yyyy-MM-dd"));
                        }

                        if (!String.IsNullOrEmpty(line.ItemDescription))
                        {
                            this.XmlWriter.WriteElementString("Description", line.ItemDescription.Trim().Length >= 60 ? line.ItemDescription.Trim().Substring(0, 60) : line.ItemDescription.Trim());
                        }
                        else
                        {
                            this.XmlWriter.WriteElementString("Description", "Deconhecido");
                        }

                        // Serial numbers are exported only for version 1.04 and only for lines
                        // whose Guid has an entry; the list is also stored on the line.
                        if (this._saftVersion == SaftPTVersion.Version_1_04 && _itemSerialnumbersDictionary.ContainsKey(line.Guid))
                        {
                            line.ListItemSerialNumber = _itemSerialnumbersDictionary[line.Guid];
                            this.XmlWriter.WriteStartElement("ProductSerialNumber");

                            foreach (ItemSerialNumber b in line.ListItemSerialNumber)
                            {
                                // Each serial record yields up to three SerialNumber elements, and
                                // an empty first identifier is replaced by a placeholder instead
                                // of being skipped.
                                this.XmlWriter.WriteElementString("SerialNumber", string.IsNullOrEmpty(b.Identifier1) ? "Desconhecido" : b.Identifier1);
                                if (!string.IsNullOrEmpty(b.Identifier2))
                                    this.XmlWriter.WriteElementString("SerialNumber", b.Identifier2);
                                if (!string.IsNullOrEmpty(b.Identifier3))
                                    this.XmlWriter.WriteElementString("SerialNumber", b.Identifier3);
                            }

                            this.XmlWriter.WriteEndElement();
                        }

                        this.XmlWriter.WriteElementString("CreditAmount", (line.TotalNetAmount / line.CurrencyRate).ToString("0.000000").Replace(",", "."));
                            XmlWriter.WriteStartElement("Tax");
                            // A line without a tax type or tax code stops the whole export with an
                            // exception that names the tax id and the line id.
                            if (String.IsNullOrEmpty(line.TaxType) || String.IsNullOrEmpty(line.TaxCode))
                            {
                                throw new System.Exception("Verifique se existe ou se esta correctamente configurada a taxa com ID " + line.TaxId + " relativo á linha do documento com ID " + line.Id);
                            }

                            this.XmlWriter.WriteElementString("TaxType", line.TaxType);
                            String regionFormatted = String.Empty;

                            // The region is taken from the first joined tax matching code, type
                            // and rate; with no match the configured region is written.
                            var tax = taxesDistinct.FirstOrDefault(x => x.TaxCode == line.TaxCode && x.TaxType == line.TaxType && x.Tax == line.TaxValue);
                            if (tax != null)
                            {
                                regionFormatted = tax.Region;
                            }
                            this.XmlWriter.WriteElementString("TaxCountryRegion", String.IsNullOrEmpty(regionFormatted) ? GlobalVars.GlobalXConfigBE.TaxCountryRegion : regionFormatted);
                            this.XmlWriter.WriteElementString("TaxCode", line.TaxCode);
                            this.XmlWriter.WriteElementString("TaxPercentage", line.TaxValue.ToString("0.00").Replace(",", "."));
                        XmlWriter.WriteEndElement();

                        // Zero-rate lines need the tax's document description as the exemption
                        // reason, cut to 60 characters, and version 1.04 also needs an exemption
                        // code; either one missing throws and ends the export.
                        if (line.TaxValue == 0)
                        {
                            bool isLineTax(XConfigTaxesBE taxConfig)
                                => taxConfig.Id == line.TaxId;

                            // SingleOrDefault throws if more than one global tax has the line's
                            // TaxId.
                            XConfigTaxesBE taxBE = GlobalVars.GlobalListTaxes.SingleOrDefault(isLineTax);
                            string taxDesc = taxBE.DocumentDescription;
                            if (!String.IsNullOrEmpty(taxDesc))
                            {
                                this.XmlWriter.WriteElementString("TaxExemptionReason", taxDesc.Trim().Length >= 60 ? taxDesc.Trim().Substring(0, 60) : taxDesc.Trim());

                                if (this._saftVersion == SaftPTVersion.Version_1_04)
                                {
                                    if (!String.IsNullOrEmpty(taxBE.ExemptionKeyId))
                                    {
                                        this.XmlWriter.WriteElementString("TaxExemptionCode", taxBE.ExemptionKeyId);
                                    }
                                    else
                                    {
                                        throw new System.Exception("Para a taxa "+ taxBE.Description +" é obrigatório o código do motivo de isenção.");
                                    }
                                }
                            }
                            else
                            {
                                throw new System.Exception("Para a taxa " + taxBE.Description + " é obrigatório o motivo de isenção.");
                            }
                        }

                        if (line.TotalDiscounts > 0)
                        {
                            // With tax-included prices the discount is first stripped of tax; a
                            // discount of 12.30 at 23% and rate 1 gives 12.30 / 1.23 = 10.000.
                            if (!invoice.HasTaxIncludedPrices)
                            {
                                this.XmlWriter.WriteElementString("SettlementAmount", (line.TotalDiscounts / invoice.CurrencyRate).ToString("0.000").Replace(",", "."));
                            }
                            else
                            {
                                this.XmlWriter.WriteElementString("SettlementAmount", (line.TotalDiscounts / (1 + line.TaxValue / 100) / invoice.CurrencyRate).ToString("0.000").Replace(",", "."));
                            }
                        }
                        // Closes the Line element.
                        this.XmlWriter.WriteEndElement();

                        num++;
                    }

                    this.XmlWriter.WriteStartElement("DocumentTotals");
                    // Document totals are converted by the document rate and rounded to two
                    // decimals with AwayFromZero.
                    this.XmlWriter.WriteElementString("TaxPayable", Math.Round(invoice.TotalTaxAmount / invoice.CurrencyRate, 2 , MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", "."));
                    this.XmlWriter.WriteElementString("NetTotal", Math.Round(invoice.TotalNetAmount / invoice.CurrencyRate, 2 , MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", "."));
                    this.XmlWriter.WriteElementString("GrossTotal", Math.Round(invoice.Total / invoice.CurrencyRate, 2 , MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", "."));

                    // A non-EUR document also reports its unconverted Total in the original
                    // currency and its rate to three decimals.
                    if (invoice.OriginalCurrency.KeyId != "EUR")
                    {
                        this.XmlWriter.WriteStartElement("Currency");
                        this.XmlWriter.WriteElementString("CurrencyCode", invoice.OriginalCurrencyKeyId);
                        this.XmlWriter.WriteElementString("CurrencyAmount", invoice.Total.ToString("0.00").Replace(",", "."));
                        this.XmlWriter.WriteElementString("ExchangeRate", invoice.CurrencyRate.ToString("0.000").Replace(",", "."));
                        this.XmlWriter.WriteEndElement();
                    }

                    // The first call closes DocumentTotals and the second closes WorkDocument.
                    this.XmlWriter.WriteEndElement();
                    this.XmlWriter.WriteEndElement();

                    // Cálculo de Progresso
                    progressStatus = "Exporting WorkingDocuments";
                    // currentProgress is shared state, so this count adds to whatever earlier
                    // sections already reported.
                    currentProgress++;
                    _saftExportationProgress(currentProgress, progressStatus);
                }
                // Closes the WorkingDocuments element opened before the loop.
                this.XmlWriter.WriteEndElement();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
