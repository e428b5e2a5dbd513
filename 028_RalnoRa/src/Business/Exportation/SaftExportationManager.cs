using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using Mono.Data.Sqlite;
using MySql.Data.MySqlClient;
using MySql.Data.Types;

using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;

using Npgsql;
using System.Web.Services.Protocols;
using System.Xml;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using RalnoRa.Utils;
using System.Xml.Serialization;
using RalnoRa.Data.Document;
using System.Security.Permissions;
using RalnoRa.License;
using System.Data.SqlClient;

namespace RalnoRa.Business.Exportation
{
    public partial class SaftExportationManager
    {
        protected XmlTextWriter XmlWriter;
        List<DocumentBodyBE> LineBEList;

        List<DocumentHeaderBE> _invoiceBEList;
        private SaftDocumentProvider _saftProvider;

        #region Invoices
        private void SalesInvoicesOld()
        {
            try
            {
                XmlWriter.WriteStartElement("SalesInvoices");

                Decimal totalCredit = 0;
                Decimal totalDebit = 0;

                // A null list means the loading step failed. An empty list means the period has no
                // documents. Both stop the export before any Invoice element is written, but after
                // SalesInvoices has been opened.
                if (_invoiceBEList == null)
                    throw new Exception("Erro ao importar documentos");

                if (_invoiceBEList.Count == 0)
                    throw new Exception("As datas seleccionadas nao contem documentos.");

                foreach (DocumentHeaderBE invoice in _invoiceBEList)
                {
                    // Every non-cancelled document that is not an "NC" goes to TotalCredit.
                    // Non-cancelled "NC" documents go to TotalDebit.
                    if (!invoice.Deleted && invoice.InvoiceType != "NC")
                    {
                        // Net after the header discount percentage, in document currency. The
                        // division by CurrencyRate applies to the whole net amount, as on the
                        // lines, so the order of operations matters here. Cancelled
                        // documents count in neither total, but they are still counted in
                        // NumberOfEntries.
                        totalCredit += (invoice.TotalIncome - invoice.TotalIncome * (invoice.DiscountValue / 100)) / invoice.CurrencyRate;
                    }
                    else if (!invoice.Deleted)
                    {
                        totalDebit += (invoice.TotalIncome - invoice.TotalIncome * (invoice.DiscountValue / 100)) / invoice.CurrencyRate;
                    }
                }

                XmlWriter.WriteElementString("NumberOfEntries", _invoiceBEList.Count.ToString()); //O número de documentos existentes no ficheiro, no mês e no ano seleccionado.
                // Twelve decimal places, with the comma replaced by a dot so the value does not
                // depend on the current culture's decimal separator.
                XmlWriter.WriteElementString("TotalDebit", totalDebit.ToString("0.000000000000").Replace(",", ".")); //El importe total de los documentos contabilizados con el signo negativo en el período seleccionado sin aplicar impuestos. Por exemplo: notas de credito.
                XmlWriter.WriteElementString("TotalCredit", totalCredit.ToString("0.000000000000").Replace(",", ".")); //El importe total de los documentos contabilizados con el signo positivo en el período seleccionado sin aplicar impuestos. Por exemplo: facturas.

                int i = 0;
                foreach (DocumentHeaderBE invoice in _invoiceBEList)
                {
                    i += 1;
                    // SingleOrDefault returns null when no type matches, and the next use of
                    // docType then throws. It also throws if two types share the same Id.
                    XConfigDocumentsTypesBE docType = GlobalVars.GlobalListXConfigDocumentsTypes.SingleOrDefault(inv => inv.Id == invoice.DocumentTypeId);

                    XmlWriter.WriteStartElement("Invoice"); //Elemento que agrupa dados dos Documentos de Facturação.

                    XmlWriter.WriteElementString("InvoiceNo", docType.KeyId + " " + invoice.SerieId + "/" + invoice.Number);
                    if (invoice.Deleted)
                    {
                        XmlWriter.WriteElementString("InvoiceStatus", "A");
                    }
                    else
                    {
                        XmlWriter.WriteElementString("InvoiceStatus", "N");
                    }

                    XmlWriter.WriteElementString("Hash", invoice.SignatureHashPT);

                    // DocReference is expected to hold at least two parts separated by ';'. The
                    // first two parts are written after the signature version, for example "1-FTM
                    // A/12".
                    if (!String.IsNullOrEmpty(invoice.DocReference))
                    {
                        string[] spliter = invoice.DocReference.Split(';');
                        XmlWriter.WriteElementString("HashControl", invoice.SignatureVersionPT + "-FTM " + spliter[0].ToString() + '/' + spliter[1].ToString());
                    }
                    else
                    {
                        XmlWriter.WriteElementString("HashControl", invoice.SignatureVersionPT.ToString());
                    }
                    XmlWriter.WriteElementString("Period", invoice.CreationDate.Month.ToString());
                    XmlWriter.WriteElementString("InvoiceDate", invoice.CreationDate.Date.ToString("yyyy-MM-dd")); //A data de emissão do documento de transporte certificado pelo programa
                    XmlWriter.WriteElementString("InvoiceType", docType.InvoiceType.ToString()); //Tipo de documentos
                    XmlWriter.WriteElementString("SelfBillingIndicator", "0");
                    XmlWriter.WriteElementString("SystemEntryDate", invoice.OsDate.ToString("yyyy-MM-ddTHH:mm:ss")); //Data e hora em que o documento foi registado pelo programa certificado
                    string costumerId = invoice.EntityVat + "." + invoice.EntityKeyId + "." + invoice.EntityAddressId;
                    // The ID is VAT, key and address id joined by dots, cut to its first 30
                    // characters.
                    XmlWriter.WriteElementString("CustomerID", costumerId.Length >= 30 ? costumerId.Substring(0, 30) : costumerId); //O NIF do cliente dono do documento.
                    LineBEList = new List<DocumentBodyBE>();
                    // The manual-reference branch only changes the source table for non-cancelled
                    // documents. Cancelled documents always read from DocBodysCanceled.
                    if (!String.IsNullOrEmpty(invoice.DocReference))
                    {
                        if (invoice.Deleted)
                        {
                            LineBEList = _saftProvider.GetAllHeaderDocumentBodyForSAFT(invoice.DocumentTypeId, invoice.SerieId, invoice.Number, "DocBodysCanceled");
                        }
                        else
                        {
                            LineBEList = _saftProvider.GetAllHeaderDocumentBodyForSAFT(invoice.DocumentTypeId, invoice.SerieId, invoice.Number, "DocBodysManual");
                        }
                    }
                    else if (invoice.Deleted)
                    {
                        LineBEList = _saftProvider.GetAllHeaderDocumentBodyForSAFT(invoice.DocumentTypeId, invoice.SerieId, invoice.Number, "DocBodysCanceled");
                    }
                    else
                    {
                        LineBEList = _saftProvider.GetAllHeaderDocumentBodyForSAFT(invoice.DocumentTypeId, invoice.SerieId, invoice.Number, "DocumentsBodys");
                    }
                    
                    // A null result stops the whole export and names the document type, number and
                    // series. An empty list is allowed and writes an invoice with no lines.
                    if (LineBEList == null)
                        throw new Exception("Erro ao importar as linhas do Tipo de Documento" + invoice.DocumentTypeId + " nº" + invoice.Number + ", Serie " + invoice.SerieId);

                    int sequenceNumber = 1;

                    String[] SubtotalReference = null; //Campo que guarda as linhas dos documentos de venda a que a presente venda tem referencia.

                    if (invoice.SubTotalReference != null)
                        SubtotalReference = invoice.SubTotalReference.Split(';');

                    bool hasTaxRounding = false;
                    // Difference between the header net total and the sum of per-line net totals,
                    // each rounded to 2 decimals away from zero. For example, a header net of
                    // 10.00 with three lines of 3.33 gives 0.01. The first eligible line absorbs
                    // it.
                    decimal rounding = Math.Round(invoice.TotalIncome - invoice.TotalIncome * (invoice.DiscountValue / 100), 2, MidpointRounding.AwayFromZero) - LineBEList.Sum(s => Math.Round(s.TotalIncome - s.TotalIncome * (s.DiscountValue / 100), 2, MidpointRounding.AwayFromZero));

                    if (Math.Abs(rounding) > 0)
                    {
                        hasTaxRounding = true; //Verifica se existe valores de diferenças de arredondamentos
                    }

                    foreach (DocumentBodyBE line in LineBEList)
                    {
                        XmlWriter.WriteStartElement("Line"); //Elemento que agrupa dados das linhas dos Documentos de Facturação.
                        XmlWriter.WriteElementString("LineNumber", sequenceNumber.ToString()); //Núm. da Linha

                        #region Orders
                        // Each line is checked against every reference in SubTotalReference. A
                        // reference is written under a line only when the referenced row for the
                        // same item has a non-zero Total equal to this line's Total at 2 decimals.
                        if (invoice.SubTotalReference != null)
                        {
                            foreach (string DocumentBodyReference in SubtotalReference)
                            {
                                if (DocumentBodyReference != "")
                                {
                                    // A single part means number only, using the invoice's series
                                    // and document type 2. Two parts mean series/number. Three
                                    // parts mean type/series/number. Parts that do not parse
                                    // become 0 through TryParse, but with three parts the type
                                    // goes through Convert.ToInt32, which throws on bad input.
                                    string[] reference = DocumentBodyReference.Split('/');
                                    string number = reference[0].ToString();
                                    int serie = invoice.SerieId;
                                    string serieId = serie.ToString();
                                    int subDocumentType = 2; //se referencia 2/1/31 = 2 DocTypeId ; 1 Série ; 31 Número
                                    if (reference.Length == 2) //se for só número e série 1/31
                                    {
                                        serieId = reference[0].ToString();
                                        number = reference[1].ToString();
                                    }
                                    else if (reference.Length == 3)
                                    {
                                        subDocumentType = Convert.ToInt32(reference[0].ToString());
                                        serieId = reference[1].ToString();
                                        number = reference[2].ToString();
                                    }
                                    int numberValue;
                                    int serieValue;
                                    int.TryParse(number, out numberValue);
                                    int.TryParse(serieId, out serieValue);
                                    // The number, series and type are embedded as integers. The
                                    // item key goes through SqlText, which doubles single quotes.
                                    DataRow docTypeVerif = Db.CurrentDatabase.GetDataRow("Select CreationDate, Total from DocumentsBodysSub where number = " + numberValue + " and SerieId = " + serieValue + " and DocumentTypeId = " + subDocumentType + " and ItemKeyId = '" + SqlText(line.ItemKeyId) + "';");
                                    // This throws if no configured document type has
                                    // subDocumentType as its Id. An empty KeyId falls back to
                                    // "SUB" below.
                                    var DocAux = GlobalVars.GlobalListXConfigDocumentsTypes.SingleOrDefault(d => d.Id == subDocumentType).KeyId;
                                    decimal TotalAuxDoc = 0;

                                    if (docTypeVerif != null && !String.IsNullOrEmpty(docTypeVerif["Total"].ToString()))
                                    {
                                        TotalAuxDoc = StringUtils.StringToDecimal(docTypeVerif["Total"].ToString());
                                    }
                                    if (TotalAuxDoc != 0 && line.Total.ToString("0.00") == TotalAuxDoc.ToString("0.00"))
                                    {
                                        XmlWriter.WriteStartElement("OrderReferences"); //Elemento que agrupa dados dos Documentos de Facturação. 
                                        XmlWriter.WriteElementString("OriginatingON", (!String.IsNullOrEmpty(DocAux) ? DocAux : "SUB") + " " + serieId + "/" + number); //Referencia da linha a que este documento tem referência.
                                        XmlWriter.WriteElementString("OrderDate", Convert.ToDateTime(docTypeVerif["CreationDate"].ToString()).ToString("yyyy-MM-dd"));		
                                        XmlWriter.WriteEndElement(); //Fecha o elemento OrderReferences
                                    }
                                }
                            }
                        }
                        #endregion
                        // The code is trimmed, upper-cased and cut to 30 characters. The length
                        // test uses the trimmed value before upper-casing.
                        XmlWriter.WriteElementString("ProductCode", line.ItemKeyId.ToString().Trim().Length >= 30 ? line.ItemKeyId.ToString().ToUpper().Trim().Substring(0, 30) : line.ItemKeyId.ToString().ToUpper().Trim()); //O código do produto (artigo) vendido na linha.
                        if (!String.IsNullOrEmpty(line.ItemDescription))
                        {
                            XmlWriter.WriteElementString("ProductDescription", line.ItemDescription.Trim().Length >= 200 ? line.ItemDescription.Trim().Substring(0, 200) : line.ItemDescription.Trim()); //A descrição do produto (artigo) vendido na linha.
                        }
                        else
                        {
                            XmlWriter.WriteElementString("ProductDescription", "Desconhecido");
                        }
                        XmlWriter.WriteElementString("Quantity", line.Quantity.ToString("0.000000").Replace(",", ".")); //A quantidade de produto vendida na linha.
                        
                        // A missing unit description becomes "UNI" in SQL. A missing item row
                        // becomes "UNI" below.
                        DataRow dataRowItemUnit = Db.CurrentDatabase.GetDataRow($"select ifnull(ITEMUNITS.Description, 'UNI') as item from items as ITEM LEFT JOIN XconfigItemsUnits as ITEMUNITS ON ITEM.UnitOfSale = ITEMUNITS.Id where KeyId = '{SqlText(line.ItemKeyId)}';");
                        string unitOfSaleId = string.Empty;
                        if (dataRowItemUnit != null)
                        {
                            unitOfSaleId = dataRowItemUnit[0].ToString();
                        }
                        else
                        {
                            unitOfSaleId = "UNI";
                        }
                        XmlWriter.WriteElementString("UnitOfMeasure", unitOfSaleId);
                        decimal priceWithoutDisc = 0;

                        // The rounding difference goes to the first line with a non-zero tax rate
                        // whose adjusted amount stays non-negative. Clearing the flag afterwards
                        // keeps it from being applied twice. Note that priceWithoutDisc is
                        // computed here but not written to the XML below.
                        if (hasTaxRounding && line.TaxValue != 0 && Math.Round(line.TotalIncome - line.TotalIncome * (line.DiscountValue / 100), 2, MidpointRounding.AwayFromZero) + rounding >= 0)
                        {
                            priceWithoutDisc = Math.Round(line.TotalIncome - line.TotalIncome * (line.DiscountValue / 100), 2, MidpointRounding.AwayFromZero) + rounding;
                            hasTaxRounding = false;
                        }
                        else
                        {
                            priceWithoutDisc = Math.Round(line.TotalIncome - line.TotalIncome * (line.DiscountValue / 100), 2, MidpointRounding.AwayFromZero);
                        }

                        // The price is the net amount after the discount, divided by quantity and
                        // by currency rate. A zero quantity is treated as 1, so the division
                        // cannot fail.
                        XmlWriter.WriteElementString("UnitPrice", ((line.TotalIncome - line.TotalIncome * (line.DiscountValue / 100)) / ((line.Quantity == 0) ? 1 : line.Quantity) / line.CurrencyRate).ToString("0.000000000000").Replace(",", ".")); //REQUIRED: O preço unitário do produto antes da aplicação do desconto e sem IVA.

                        // Both 1900-01-01 and DateTime.MinValue mean that no tax point date was
                        // set. In those cases the invoice creation date is used instead.
                        if (line.TaxPointDate.Date.Equals(new DateTime(1900, 01, 01)) || line.TaxPointDate.Date.Equals(new DateTime(1, 01, 01)))
                            XmlWriter.WriteElementString("TaxPointDate", invoice.CreationDate.Date.ToString("yyyy-MM-dd"));
                        else
                            XmlWriter.WriteElementString("TaxPointDate", line.TaxPointDate.Date.ToString("yyyy-MM-dd")); //REQUIRED: Data em que o imposto devido pela transmissão de bens ou pela prestação de serviços se torna exigível. Caso este campo não se encontre preenchido e seja necessário para IVA, assume a data do documento de origem.
                        if(!string.IsNullOrEmpty(line.ItemDescription))
                        {
                            XmlWriter.WriteElementString("Description", line.ItemDescription.Trim().Length >= 60 ? line.ItemDescription.Trim().Substring(0, 60) : line.ItemDescription.Trim());
                        }
                        else
                        {
                            XmlWriter.WriteElementString("Description", "Desconhecido");
                        }
                        // For "NC" documents the net line amount goes to DebitAmount. For every
                        // other type it goes to CreditAmount.
                        if (invoice.InvoiceType == "NC")
                        {
                            XmlWriter.WriteElementString("DebitAmount", ((line.TotalIncome - line.TotalIncome * (line.DiscountValue / 100)) / line.CurrencyRate).ToString("0.000000000000").Replace(",", ".")); //Valor do débito
                        }
                        else
                        {
                            XmlWriter.WriteElementString("CreditAmount", ((line.TotalIncome - line.TotalIncome * (line.DiscountValue / 100)) / line.CurrencyRate).ToString("0.000000000000").Replace(",", ".")); //Valor do crédito
                        }
                        #region Taxes
                        XmlWriter.WriteStartElement("Tax"); //Elemento que agrupa dados dos Documentos de Facturação.
                        XmlWriter.WriteElementString("TaxType", "IVA"); //O imposto aplicado na linha do documento.
                        XmlWriter.WriteElementString("TaxCountryRegion", GlobalVars.GlobalXConfigBE.TaxCountryRegion); //A mesma que pertence ao código do imposto aplicado.
                        try
                        {
                            // Any failure here, whether a missing tax or a null code, is reported
                            // with the tax id and the line id.
                            String TaxCode = GlobalVars.GlobalListTaxes.SingleOrDefault(t => t.Id == line.TaxId).TaxCode.ToUpper();
                            XmlWriter.WriteElementString("TaxCode", TaxCode); //O código do imposto aplicado na linha do documento.
                        }
                        catch (Exception)
                        {
                            throw new Exception("Verifique se existe ou se esta correctamente configurada a taxa com ID " + line.TaxId + " relativo á linha do documento com ID " + line.Id);
                        }

                        XmlWriter.WriteElementString("TaxPercentage", line.TaxValue.ToString("0.00").Replace(",", ".")); //A percentagem do imposto aplicada à linha do documento.
                        XmlWriter.WriteEndElement(); //Fecha o elemento Tax
                        #endregion
                        // An exemption reason is written only for zero-rate lines. When the tax
                        // description contains '-', only the text after the first '-' is used, cut
                        // to 60 characters.
                        if (line.TaxValue == 0)
                        {
                            // This throws when the tax id is unknown. Non-zero-rate lines never
                            // reach this lookup.
                            String DocDescription = GlobalVars.GlobalListTaxes.SingleOrDefault(tax => tax.Id == line.TaxId).DocumentDescription;
                            if (!string.IsNullOrEmpty(DocDescription))
                            {
                                if (DocDescription.Contains("-"))
                                {
                                    string[] text = DocDescription.Split('-');
                                    XmlWriter.WriteElementString("TaxExemptionReason", text[1].Trim().Length >= 60 ? text[1].Trim().Substring(0, 60) : text[1].Trim()); //O código ou a descrição da razão para a isenção do imposto na linha do documento.
                                }
                                else
                                {
                                    XmlWriter.WriteElementString("TaxExemptionReason", DocDescription.Trim().Length >= 60 ? DocDescription.Trim().Substring(0, 60) : DocDescription.Trim()); //O código ou a descrição da razão para a isenção do imposto na linha do documento.
                                }
                            }                            
                        }
                        
                        #region Discounts
                        if (line.TotalDiscounts != 0)
                        {
                            // The discount is taken as tax-inclusive and the tax is removed. For
                            // example, 12.30 at a rate of 23 gives 12.30 / 1.23 = 10.000.
                            XmlWriter.WriteElementString("SettlementAmount", (line.TotalDiscounts / (1 + ((line.TaxValue) / 100))).ToString("0.000").Replace(",", ".")); //O valor do desconto concedido.
                        }
                        #endregion
                        XmlWriter.WriteEndElement(); //Fecha o elemento Line
                        sequenceNumber++;
                    }
                    XmlWriter.WriteStartElement("DocumentTotals"); //Elemento que agrupa dados dos Documentos de Facturação.

                    // Tax is the gross total minus the discounted net total, with both rounded to
                    // 2 decimals first, so TaxPayable plus NetTotal matches GrossTotal.
                    XmlWriter.WriteElementString("TaxPayable", (Math.Round(invoice.Total, 2, MidpointRounding.AwayFromZero) - Math.Round(invoice.TotalIncome - invoice.TotalIncome * (invoice.DiscountValue / 100), 2, MidpointRounding.AwayFromZero)).ToString("0.00").Replace(",", ".")); //Valor do imposto, no caso de exigibilidade do IVA.
                    XmlWriter.WriteElementString("NetTotal", (invoice.TotalIncome - invoice.TotalIncome * (invoice.DiscountValue / 100)).ToString("0.00").Replace(",", ".")); //O valor total do documento, sem IVA.
                    XmlWriter.WriteElementString("GrossTotal", invoice.Total.ToString("0.00").Replace(",", ".")); //O valor total do documento, com IVA.
                    bool hasSettlement = false; //Só coloca os conteúdos do Settlement caso a condição seja verdadeira

                    // A due date counts only when it is later than the creation date and falls on
                    // a different calendar day. Later on the same day does not count.
                    if (invoice.DueDate > invoice.CreationDate) //Data de vencimento superior a criação do documento
                    {
                        if (invoice.DueDate.ToString("yyyy-MM-dd") != invoice.CreationDate.ToString("yyyy-MM-dd"))
                        {
                            hasSettlement = true;
                        }
                    }

                    // Payment types 1 to 4 and 6 always force Settlement, as do any values below
                    // 1. Type 5 gets Settlement only through the due date. Type 7 has a case in
                    // the switch, but it is reached only when the due date also triggers.
                    if (invoice.PaymentType < 7 && invoice.PaymentType != 5 /*Multibanco*/)
                    {
                        hasSettlement = true;
                    }

                    #region SettlementReference
                    if (hasSettlement == true)
                    {
                        XmlWriter.WriteStartElement("Settlement"); //Elemento que agrupa dados dos Documentos de Facturação.
                        if (invoice.DueDate > invoice.CreationDate) //Data de vencimento superior a criação do documento
                        {
                            if (invoice.DueDate.ToString("yyyy-MM-dd") != invoice.CreationDate.ToString("yyyy-MM-dd"))
                            {
                                XmlWriter.WriteElementString("SettlementDate", invoice.DueDate.ToString("yyyy-MM-dd")); //Data de vencimento da prestação de serviços ou da venda do produto.
                            }
                        }
                        // Types with no case, such as 0 or negative values, give a Settlement
                        // element without a PaymentMechanism.
                        switch (invoice.PaymentType)
                        {
                            //PT | PT_MAIOR_10k | PT_LOTES  | NU: Numerário
                            //PT | PT_MAIOR_10k | PT_LOTES  | CH: Cheque
                            //PT | PT_MAIOR_10k | PT_LOTES  | CC: Cartão do crédito
                            case 1:
                                XmlWriter.WriteElementString("PaymentMechanism", "NU"); //Tipo do pagamento efectuado.
                                break;
                            case 2:
                                XmlWriter.WriteElementString("PaymentMechanism", "CH"); //Tipo do pagamento efectuado.
                                break;
                            case 3:
                            case 4: //Cartão de crédito ou débito
                                XmlWriter.WriteElementString("PaymentMechanism", "CC"); //Tipo do pagamento efectuado.
                                break;
                            case 5: //Multibanco
                                XmlWriter.WriteElementString("PaymentMechanism", "MB"); //Tipo do pagamento efectuado.
                                break;
                            case 6:
                                XmlWriter.WriteElementString("PaymentMechanism", "TR"); //Tipo do pagamento efectuado.
                                break;
                            case 7:
                                XmlWriter.WriteElementString("PaymentMechanism", "TB"); //Tipo do pagamento efectuado.
                                break;
                        }

                        XmlWriter.WriteEndElement(); //Fecha o elemento Settlement
                    #endregion
                    }
                    XmlWriter.WriteEndElement(); //Fecha o elemento DocumentTotals
                    XmlWriter.WriteEndElement(); //Fecha o elemento Invoice
                }
                XmlWriter.WriteEndElement(); //Fecha o elemento SalesInvoices
            }
            catch (Exception ex)
            {
                // Rethrowing the caught exception replaces its original stack trace with this
                // method's.
                throw ex;
            }
        }
        #endregion

        private static string SqlText(object value)
        {
            // Single quotes are doubled so the value can sit inside a quoted SQL literal. Null
            // becomes an empty string.
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }
    }
}
