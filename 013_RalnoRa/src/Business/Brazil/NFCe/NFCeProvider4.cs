/*
 * Builds the parts of an NFC-e (document model 65) electronic invoice from one sales document: the
 * identification block, issuer, optional receiver, item lines with ICMS, PIS and COFINS groups,
 * totals, transport, payments, change, access key and QR-code URL. Each public Get method returns
 * one part, and several methods read earlier parts back from the NFCeDocument4, so those parts
 * must already be stored there: GetIssuer reads Description, GetAccessKey reads Description and
 * Issuer, and the QR-code builders read Info.Id, Total and, offline, the signature. GetDetails
 * adds tax and product amounts to instance fields that GetTotal later formats, so it must run
 * first, and its sums are never reset. Decimals are written with a dot separator whatever the
 * current culture.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ComponentModel;
using System.Collections.Concurrent;

using RalnoRa;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.NFCe;
using RalnoRa.Entities.Brazil.NFCe.Elements.v4;
using RalnoRa.Entities.Brazil.NFCe.Messages;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using RalnoRa.PosDevices.Brazil.Tef;

using static RalnoRa.PosDevices.Brazil.Tef.TefUtils;
using static RalnoRa.Utils.Constant;
using static RalnoRa.Utils.FunctionValidation;
using static RalnoRa.Utils.GlobalVars;
using static RalnoRa.Utils.StringUtils;
using TAmb = RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4.TAmb;
using TCodUfIbge = RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4.TCodUfIBGE;
using TNFeInfNFeIdeTpEmis = RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4.TNFeInfNFeIdeTpEmis;
using RalnoRa.Data;
using RalnoRa.Data.Providers;

using Newtonsoft.Json;
using System.IO;

namespace RalnoRa.Business.Brazil.NFCe
{
    /// <summary>
    /// Works on one sale and one target document per instance; the running totals held below tie
    /// GetTotal to the GetDetails call made earlier on the same instance.
    /// </summary>
    public class NFCeProvider4
    {
        /// <summary>
        /// O documento de venda deve estar preenchido com os valores dos impostos (campos do item de venda).
        /// <para>Ver <code>SalesFiscalIntegration</code> para cálculo do valor dos tributos.</para>
        /// </summary>
        private NFCeDocument4 document;
        /// <summary>
        /// Source sale. It is changed in place: GetDetails may append a service-tax line to
        /// Details, and both GetDetails and GetTransportation store the tax settings they look up
        /// on each line's item.
        /// </summary>
        private SalesDocument salesDoc;

        /// <summary>
        /// Global fiscal and NFC-e settings read once by the constructor; if a global is later
        /// reassigned to a new object, this instance keeps using the old one.
        /// </summary>
        private BrazilFiscalConfigBE fiscalConfig;
        private NFCeConfigBE config;
        /// <summary>
        /// Running sums that GetDetails fills (the ICMS ones through SumIcmsDetailsTotals) and
        /// GetTotal formats. They start at zero and nothing resets them, so a second GetDetails
        /// call on the same instance adds each line again.
        /// </summary>
        private decimal _totalICMS;
        private decimal _totalICMSDeson;
        private decimal _totalVBC;
        private decimal _totalFCPST;
        private decimal _totalFCPSTRet;
        private decimal _totalICMSST;
        private decimal _totalVBCST;
        private decimal _totalPIS;
        private decimal _totalCOFINS;
        private decimal _totalFCP;
        private decimal _totalProd;

        /// <summary>
        /// True when the invoice is issued in offline contingency. It selects issue type Item9 in
        /// GetDescription, and both QR-code builders check that issue type to choose a longer,
        /// signed or hashed payload.
        /// </summary>
        private bool triggeredByOffline;
        /// <summary>
        /// Builds the ICMS group for each line and receives the PIS/COFINS base by ref, so it can
        /// change that base.
        /// </summary>
        private readonly NFeIcmsDetailsProvider _icmsDetailsProvider;
        private readonly DbUniversal _currentDb;


        /// <summary>
        /// The same dbContext is passed to every provider created here and inside GetDetails and
        /// GetTransportation.
        /// </summary>
        public NFCeProvider4(DbUniversal dbContext, NFCeDocument4 document, SalesDocument salesDoc, bool triggeredByOffline)
        {
            _currentDb = dbContext;
            _icmsDetailsProvider = new NFeIcmsDetailsProvider(_currentDb);

            this.document = document;

            fiscalConfig = GlobalBrazilFiscalConfig;
            config = GlobalNfceConfig;
            this.salesDoc = salesDoc;

            this.triggeredByOffline = triggeredByOffline;
        }


        /// <summary>
        /// Builds the identification block from the sale and the stored configs. Only the issue
        /// type and the contingency fields depend on triggeredByOffline; every other field is fixed
        /// or copied.
        /// </summary>
        public Description GetDescription()
        {
            Description description = new Description();

            if (salesDoc.Series >= 1000 && salesDoc.Series < 1)
                throw new FormatException();
            description.UFCode = (TCodUfIbge) fiscalConfig.UFCode;
            // The numeric code is the sale type, series and number joined, right-padded with '0'
            // to 8 characters and cut to 8. For example, a join of "A125" gives "A1250000", and a
            // 10-character join keeps its first 8. GenerateNFeVerificationCode later converts each
            // character to a digit, so every character must be a digit.
            description.NFCode = (salesDoc.Type + salesDoc.Series.ToString() + salesDoc.Number.ToString()).PadRight(8, '0').Substring(0, 8);
            description.OperationNature = "venda";
            description.NFePurpose = TFinNFe.Item1;
            description.DocumentModel = TMod.Item65;
            // Series and number are stored as plain text here; GetAccessKey pads them to 3 and 9
            // digits.
            description.Serie = salesDoc.Series.ToString();
            description.NFNumber = salesDoc.Number.ToString();
            description.EmissionDate = salesDoc.OsDate;
            description.NFType = TNFeInfNFeIdeTpNF.Item1;
            description.DestId = TNFeInfNFeIdeIdDest.Item1;
            description.MunicipalCode = fiscalConfig.MunicipalCode.ToString();
            // Print type Item4, purpose Item1, model Item65, operation type Item1, destination
            // Item1 and presence Item1 are fixed for every document built here.
            description.PrintingType = TNFeInfNFeIdeTpImp.Item4;
            // The integer from config is cast straight to TAmb, so it must match a member. The
            // value 2 also triggers the homologation texts in GetReceiver (as Item2) and in
            // GetDetails (as 2).
            description.AmbientType = (TAmb) config.AmbientType;
            description.SoftwareVersion = Constant.ApplicationVersion;
            description.PresenceIndicator = TNFeInfNFeIdeIndPres.Item1;

            //*************************Contigência off-line (Emissão em Contingência)**************************
            if (triggeredByOffline)
            {
                // Item9 marks offline contingency. The justification text and the contingency
                // date, taken from the sale date, are filled only in this branch.
                description.IssueType = TNFeInfNFeIdeTpEmis.Item9;
                description.ContJust = "Emitente ficou offline.";
                description.ContDate = salesDoc.OsDate;
            }
            else
            {
                description.IssueType = TNFeInfNFeIdeTpEmis.Item1;
            }
            //****************************************************************************************************
            return description;
        }

        /// <summary>
        /// Must run after Description has been stored in document.Info, because cMun is copied from
        /// there and not from fiscalConfig.
        /// </summary>
        public Issuer GetIssuer()
        {
            Issuer issuer = new Issuer();

            // The configured tax id is sent as it is. Its length alone chooses between CPF and
            // CNPJ below.
            issuer.Item = fiscalConfig.CPFOrCNPJ;
            // Typographic en dashes are replaced with plain hyphens and outer spaces are trimmed.
            // The street also loses line breaks.
            issuer.xNome = SolroMex.ClientFiscalName.Replace("–", "-").Trim();
            issuer.xFant = SolroMex.ClientComercialName.Replace("–", "-").Trim();
            issuer.Address = new TEnderEmi();

            issuer.Address.xLgr = fiscalConfig.XLgr.Replace("–", "-").Replace("\n", " ").Trim();
            issuer.Address.nro = fiscalConfig.Nro.Trim();
            // Optional complement and phone become null when empty, so the element is left out
            // instead of being sent blank.
            issuer.Address.xCpl = string.IsNullOrEmpty(fiscalConfig.XCpl) ? null : fiscalConfig.XCpl.Trim();
            issuer.Address.xBairro = fiscalConfig.XBairro.Trim();
            issuer.Address.cMun = document.Info.Description.MunicipalCode;
            // The municipality name goes through GetClearString after trimming; other address
            // fields are only trimmed.
            issuer.Address.xMun = StringUtils.GetClearString(fiscalConfig.XMun.Trim());
            issuer.Address.UF = BrazilFiscalConfigBE.GetUfEmi(fiscalConfig.UFCode);

            issuer.Address.CEP = fiscalConfig.CEP.Trim();
            issuer.Address.cPais = TEnderEmiCPais.Item1058;
            issuer.Address.xPais = TEnderEmiXPais.Brasil;
            issuer.Address.fone = string.IsNullOrEmpty(fiscalConfig.Fone) ? null : fiscalConfig.Fone.Trim();

            issuer.IE = fiscalConfig.IE.Trim();
            // No substitute-taxpayer IE is ever sent.
            issuer.IEST = null;
            issuer.CRT = fiscalConfig.CodigoRegimeTributario;

            // An 11-character id is taken as a CPF and any other length as a CNPJ. Nothing is
            // stripped here, so a CPF stored with punctuation would be labelled CNPJ.
            if (issuer.Item.Length == 11)
            {
                issuer.ItemElementName = ItemChoiceType2.CPF;
            }
            else
            {
                issuer.ItemElementName = ItemChoiceType2.CNPJ;
            }
            return issuer;
        }

        /// <summary>
        /// Returns null, which means no receiver block, when Vat is empty, or when Vat is 999999990
        /// and the entity KeyId is "0" together. Every other Vat produces a receiver.
        /// </summary>
        public Receiver GetReceiver()
        {
            if (salesDoc.Entity.Vat=="" || salesDoc.Entity.Vat.Equals("999999990") && salesDoc.Entity.KeyId.Equals("0"))
            {
                return null;
            }

            Receiver receiver = new Receiver();
            // Dots, slashes and dashes are removed. For example, 123.456.789-09 becomes
            // 12345678909, which has 11 characters and is sent as a CPF; 12.345.678/0001-90
            // becomes 14 characters and is sent as a CNPJ.
            var cleanVat = salesDoc.Entity.Vat.Trim().Replace(".", "").Replace("/", "").Replace("-", "");
            receiver.ItemElementName = cleanVat.Length == 11 ? ItemChoiceType3.CPF : ItemChoiceType3.CNPJ;
            receiver.Item = cleanVat;
            // In ambient Item2 the name is always replaced by the fixed homologation text,
            // whatever the entity name is.
            if (document.AmbientType == TAmb.Item2)
            {
                receiver.xNome = "NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL";
            }
            else
            {
                // An empty name becomes null so the element is omitted; otherwise the name is
                // trimmed and passed through GetClearString.
                receiver.xNome = string.IsNullOrEmpty(salesDoc.Entity.Name)
                    ? null
                    : salesDoc.Entity.Name.Trim().GetClearString();
            }

            // indIEDest is fixed at Item9 for every receiver, and no IE value is set. The email is
            // added only when present.
            receiver.indIEDest = TNFeInfNFeDestIndIEDest.Item9;
            if (!string.IsNullOrEmpty(salesDoc.Entity.ContactEmail))
            {
                receiver.Email = salesDoc.Entity.ContactEmail;
            }

            return receiver;
        }

        /// <summary>
        /// Ensures the sale has a line for item 9003 that carries TotalServiceTax. If such a line
        /// already exists, nothing happens. Otherwise the item must exist in GlobalListItemBE, or
        /// the build stops with an exception.
        /// </summary>
        public void CreateServiceTaxDetail()
        {
            var serviceTaxDetail = salesDoc.Details.FirstOrDefault(x => x.ItemKeyId == "9003");
            if (serviceTaxDetail != null)
            {
                return;
            }

            var serviceTaxItem = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId == "9003");
            if (serviceTaxItem != null)
            {
                var manager = new SalesDocumentDetailManager(null, false, _currentDb);
                // The new line is modelled on Details[0], so the sale must already have at least
                // one line. It is appended at the end, so GetDetails numbers it last.
                salesDoc.Details.Add(manager.CreateItemDetailBasedOnItem(salesDoc.Details[0], serviceTaxItem, salesDoc.TotalServiceTax));
            }
            else
            {
                throw new Exception("Deverá configurar as informações fiscais para o artigo de taxa de serviço (9003)");
            }
        }

        /// <summary>
        /// Turns every sale line except shipment costs into an invoice item with product data,
        /// ICMS, COFINS and PIS. The tax amounts are also added to the running totals. Any line
        /// without tax settings, or with an ICMS, COFINS or PIS code of 0, aborts the whole build
        /// with an exception naming the item.
        /// </summary>
        public List<Detail> GetDetails()
        {
            List<Detail> details = new List<Detail>();
            Detail det = null;
            SalesDocumentDetail item = null;

            // A positive service tax becomes an ordinary line before the loop, so it is validated,
            // taxed and numbered like any other item.
            if (salesDoc.TotalServiceTax > 0)
            {
                CreateServiceTaxDetail();
            }

            var itemTaxesBrazilProvider = new ItemTaxesBrazilProvider(_currentDb);
            var fiscalTaxesProvider = new FiscalTaxesBrazilProvider(_currentDb);

            // At most 990 lines are read; lines after that are not included.
            for (int i = 0; i < salesDoc.Details.Count && i < 990; i++)
            {
                det = new Detail();
                item = salesDoc.Details[i];

                // Shipment-cost lines are skipped here and described by GetTransportation. Because
                // nItem is built from i + 1, a skipped line leaves a gap in the numbering;
                // shipping at index 1 gives items 1, 3, 4.
                if (item.Item.ItemType != (int)ItemType.ShipmentCosts)
                {
                    // Tax settings are looked for in order: the value already on the item, then
                    // the database, then values derived from the item itself. The result is stored
                    // on the item, so later calls reuse it.
                    if (item.Item.TaxesBrazil == null)
                    {
                        item.Item.TaxesBrazil = itemTaxesBrazilProvider.Get(item.ItemKeyId);
                    }

                    if (item.Item.TaxesBrazil == null)
                    {
                        item.Item.TaxesBrazil = ItemTaxesBrazil.FromItem(item.Item);
                    }

                    if (item.Item.TaxesBrazil == null)
                    {
                        throw new Exception($"O artigo {item.ItemKeyId} não está devidamente configurado. Por favor verifique!");
                    }

                    // A code of 0 means the tax is not configured. The first missing code throws,
                    // and no further lines are processed.
                    if (item.Item.TaxesBrazil.IcmsCode == 0)
                    {
                        throw new Exception($"O artigo {item.ItemKeyId} não tem o ICMS configurado. Por favor verifique!");
                    }

                    if (item.Item.TaxesBrazil.CofinsOutCode == 0)
                    {
                        throw new Exception($"O artigo {item.ItemKeyId} não tem o COFINS configurado. Por favor verifique!");
                    }

                    if (item.Item.TaxesBrazil.PisOutCode == 0)
                    {
                        throw new Exception($"O artigo {item.ItemKeyId} não tem o PIS configurado. Por favor verifique!");
                    }

                    det.nItem = (i + 1).ToString();
                    det.Product = new TNFeInfNFeDetProd();
                    det.Product.cProd = item.ItemKeyId.Trim();
                    det.Product.cEAN = "SEM GTIN";

                    // In homologation (AmbientType 2), only the first line gets the fixed
                    // no-fiscal-value text as its description.
                    if (config.AmbientType == 2 && i == 0)
                    {
                        det.Product.xProd = "NOTA FISCAL EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL";
                    }
                    else
                    {
                        det.Product.xProd = item.Item.Description.Trim().Replace("\n", "");
                    }

                    // NCM is always 8 characters: 0 becomes 00000000, and 2202100 becomes
                    // 02202100.
                    if (item.Item.NcmCode == 0)
                    {
                        det.Product.NCM = "00000000";
                    }
                    else
                    {
                        det.Product.NCM = item.Item.NcmCode.ToString().PadLeft(8, '0');
                    }

                    // CFOP comes from the item, while GetTransportation takes it from TaxesBrazil
                    // instead.
                    det.Product.CFOP = item.Item.Cfop.ToString();
                    // The unit text is cut to at most 6 characters, so UNIDADE becomes UNIDAD. A
                    // missing unit becomes uni.
                    det.Product.uCom = item.Item.ItemUnit != null ? item.Item.ItemUnit.Description.Substring(0, item.Item.ItemUnit.Description.Length <= 6 ? item.Item.ItemUnit.Description.Length : 6) : "uni";

                    if (item.Item.TaxesBrazil.CestCode > 0)
                    {
                        // CEST is left-padded to 7 digits, so 1234 becomes 0001234. It is omitted
                        // when the code is 0 or below.
                        det.Product.CEST = item.Item.TaxesBrazil.CestCode.ToString().PadLeft(7, '0');
                    }

                    // A benefit code of "0" is treated the same as an empty one, and cBenef is
                    // left out.
                    if (!string.IsNullOrEmpty(item.Item.TaxesBrazil.BenefCode) && item.Item.TaxesBrazil.BenefCode != "0")
                    {
                        det.Product.cBenef = item.Item.TaxesBrazil.BenefCode;
                    }

                    // Quantity is written with 2 to 4 decimals, so 2.5 gives 2.50 and 1.23456
                    // gives 1.2346. Commas from the current culture are turned into dots.
                    det.Product.qCom = item.Quantity.ToString("0.00##").Replace(',', '.');
                    // The unit value is Total / Quantity with 2 to 10 decimals. For example, 10.00
                    // for 3 units gives 3.3333333333. A zero quantity throws
                    // DivideByZeroException.
                    det.Product.vUnCom = (item.Total / item.Quantity).ToString("0.00########").Replace(',', '.');

                    det.Product.vProd = item.Total.ToString("0.00").Replace(',', '.');
                    // The taxable unit, quantity and unit value copy the commercial ones, so both
                    // sets are always equal.
                    det.Product.cEANTrib = det.Product.cEAN;
                    det.Product.uTrib = det.Product.uCom;
                    det.Product.qTrib = det.Product.qCom;
                    det.Product.vUnTrib = det.Product.vUnCom;
                    det.Product.indTot = TNFeInfNFeDetProdIndTot.Item1;
                    // The item's HeaderDiscountAmount is sent as vDesc only when it is non-zero;
                    // otherwise the element is omitted.
                    det.Product.vDesc = item.HeaderDiscountAmount == 0 ? null : item.HeaderDiscountAmount.ToString("0.00").Replace(',', '.'); //Valor do Desconto

                    // Sums line totals before any discount; GetTotal sends this sum as vProd.
                    _totalProd += item.Total;

                    det.Tax = new TNFeInfNFeDetImposto();
                    det.Tax.Items = new object[1];

                    // calculoST starts as the line's TotalAmount and is passed by ref, so the ICMS
                    // provider may change it. Whatever it holds after the call is the base for
                    // every PIS and COFINS value on this line.
                    decimal calculoST = item.TotalAmount;
                    var icmsDetails = _icmsDetailsProvider.GetICMSDetails(item, ref calculoST);

                    // The ICMS group is always the single entry of Tax.Items. Its amounts are
                    // added to the running totals right after.
                    det.Tax.Items[0] = icmsDetails.NFeInfNFeDetImpostoICMS;
                    SumIcmsDetailsTotals(icmsDetails);

                    // The configured code is resolved to a CST number. An unknown code gives null,
                    // and a null CST, or one not listed below, leaves COFINS unset for this line.
                    var cofinsOut = fiscalTaxesProvider.Get(item.Item.TaxesBrazil.CofinsOutCode);
                    var CofinsOutCST = cofinsOut != null ? cofinsOut.Code : (int?)null;

                    switch (CofinsOutCST)
                    {
                        // CST 1 and 2 send base, rate and value, where value = round(base * rate /
                        // 100, 2, away from zero). For example, base 100.00 at 7.60 gives 7.60,
                        // and base 45.55 at 7.60 gives 3.4618, sent as 3.46.
                        case 1:
                            {
                                det.Tax.COFINS = new TNFeInfNFeDetImpostoCOFINS();
                                var aliq = new TNFeInfNFeDetImpostoCOFINSCOFINSAliq();
                                aliq.CST = TNFeInfNFeDetImpostoCOFINSCOFINSAliqCST.Item01;
                                aliq.vBC = calculoST.ToString("0.00").Replace(',', '.');
                                aliq.pCOFINS = item.Item.CofinsOutTax.ToString("0.00").Replace(',', '.');
                                aliq.vCOFINS = (Math.Round((calculoST * (item.Item.CofinsOutTax / 100)), 2, MidpointRounding.AwayFromZero)).ToString("0.00").Replace(',', '.');
                                _totalCOFINS += (Math.Round((calculoST * (item.Item.CofinsOutTax / 100)), 2, MidpointRounding.AwayFromZero));
                                det.Tax.COFINS.Item = aliq;
                            }
                            break;
                        case 2:
                            {
                                det.Tax.COFINS = new TNFeInfNFeDetImpostoCOFINS();
                                var aliq = new TNFeInfNFeDetImpostoCOFINSCOFINSAliq();
                                aliq.CST = TNFeInfNFeDetImpostoCOFINSCOFINSAliqCST.Item02;
                                aliq.vBC = calculoST.ToString("0.00").Replace(',', '.');
                                aliq.pCOFINS = item.Item.CofinsOutTax.ToString("0.00").Replace(',', '.');
                                aliq.vCOFINS = (Math.Round((calculoST * (item.Item.CofinsOutTax / 100)), 2, MidpointRounding.AwayFromZero)).ToString("0.00").Replace(',', '.');
                                _totalCOFINS += (Math.Round((calculoST * (item.Item.CofinsOutTax / 100)), 2, MidpointRounding.AwayFromZero));
                                det.Tax.COFINS.Item = aliq;
                            }
                            break;
                        // CST 3 sends the quantity as qBCProd and the rate as vAliqProd. The
                        // COFINS value is still base * rate / 100 from calculoST, as in CST 1.
                        case 3:
                            {
                                det.Tax.COFINS = new TNFeInfNFeDetImpostoCOFINS();
                                var qtde = new TNFeInfNFeDetImpostoCOFINSCOFINSQtde();
                                qtde.CST = TNFeInfNFeDetImpostoCOFINSCOFINSQtdeCST.Item03;
                                qtde.qBCProd = item.Quantity.ToString("0.00").Replace(',', '.');
                                qtde.vAliqProd = item.Item.CofinsOutTax.ToString("0.00").Replace(',', '.');
                                qtde.vCOFINS = (Math.Round((calculoST * (item.Item.CofinsOutTax / 100)), 2, MidpointRounding.AwayFromZero)).ToString("0.00").Replace(',', '.');
                                _totalCOFINS += (Math.Round((calculoST * (item.Item.CofinsOutTax / 100)), 2, MidpointRounding.AwayFromZero));
                                det.Tax.COFINS.Item = qtde;
                            }
                            break;
                        // CST 4 to 9 carry only the CST, and nothing is added to _totalCOFINS.
                        case 4:
                            {
                                det.Tax.COFINS = new TNFeInfNFeDetImpostoCOFINS();
                                var qtde = new TNFeInfNFeDetImpostoCOFINSCOFINSNT();
                                qtde.CST = TNFeInfNFeDetImpostoCOFINSCOFINSNTCST.Item04;
                                det.Tax.COFINS.Item = qtde;
                            }
                            break;
                        case 5:
                            {
                                det.Tax.COFINS = new TNFeInfNFeDetImpostoCOFINS();
                                var qtde = new TNFeInfNFeDetImpostoCOFINSCOFINSNT();
                                qtde.CST = TNFeInfNFeDetImpostoCOFINSCOFINSNTCST.Item05;
                                det.Tax.COFINS.Item = qtde;
                            }
                            break;
                        case 6:
                            {
                                det.Tax.COFINS = new TNFeInfNFeDetImpostoCOFINS();
                                var qtde = new TNFeInfNFeDetImpostoCOFINSCOFINSNT();
                                qtde.CST = TNFeInfNFeDetImpostoCOFINSCOFINSNTCST.Item06;
                                det.Tax.COFINS.Item = qtde;
                            }
                            break;
                        case 7:
                            {
                                det.Tax.COFINS = new TNFeInfNFeDetImpostoCOFINS();
                                var qtde = new TNFeInfNFeDetImpostoCOFINSCOFINSNT();
                                qtde.CST = TNFeInfNFeDetImpostoCOFINSCOFINSNTCST.Item07;
                                det.Tax.COFINS.Item = qtde;
                            }
                            break;
                        case 8:
                            {
                                det.Tax.COFINS = new TNFeInfNFeDetImpostoCOFINS();
                                var qtde = new TNFeInfNFeDetImpostoCOFINSCOFINSNT();
                                qtde.CST = TNFeInfNFeDetImpostoCOFINSCOFINSNTCST.Item08;
                                det.Tax.COFINS.Item = qtde;
                            }
                            break;
                        case 9:
                            {
                                det.Tax.COFINS = new TNFeInfNFeDetImpostoCOFINS();
                                var qtde = new TNFeInfNFeDetImpostoCOFINSCOFINSNT();
                                qtde.CST = TNFeInfNFeDetImpostoCOFINSCOFINSNTCST.Item09;
                                det.Tax.COFINS.Item = qtde;
                            }
                            break;
                        // The remaining listed CSTs share the "other" group. The inner switch only
                        // maps the number to the enum member of the same number, and the amounts
                        // are filled as for CST 1.
                        case 49:
                        case 50:
                        case 51:
                        case 52:
                        case 53:
                        case 54:
                        case 55:
                        case 56:
                        case 60:
                        case 61:
                        case 98:
                        case 99:
                        case 62:
                        case 63:
                        case 64:
                        case 65:
                        case 66:
                        case 67:
                        case 70:
                        case 71:
                        case 72:
                        case 73:
                        case 74:
                        case 75:
                            {
                                var temp = new TNFeInfNFeDetImpostoCOFINSCOFINSOutr();

                                switch (CofinsOutCST)
                                {
                                    case 49:
                                        temp.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item49;
                                        break;
                                    case 50:
                                        temp.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item50;
                                        break;
                                    case 51:
                                        temp.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item51;
                                        break;
                                    case 52:
                                        temp.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item52;
                                        break;
                                    case 53:
                                        temp.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item53;
                                        break;
                                    case 54:
                                        temp.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item54;
                                        break;
                                    case 55:
                                        temp.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item55;
                                        break;
                                    case 56:
                                        temp.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item56;
                                        break;
                                    case 60:
                                        temp.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item60;
                                        break;
                                    case 61:
                                        temp.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item61;
                                        break;
                                    case 62:
                                        temp.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item62;
                                        break;
                                    case 63:
                                        temp.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item63;
                                        break;
                                    case 64:
                                        temp.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item64;
                                        break;
                                    case 65:
                                        temp.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item65;
                                        break;
                                    case 66:
                                        temp.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item66;
                                        break;
                                    case 67:
                                        temp.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item67;
                                        break;
                                    case 70:
                                        temp.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item70;
                                        break;
                                    case 71:
                                        temp.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item71;
                                        break;
                                    case 72:
                                        temp.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item72;
                                        break;
                                    case 73:
                                        temp.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item73;
                                        break;
                                    case 74:
                                        temp.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item74;
                                        break;
                                    case 75:
                                        temp.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item75;
                                        break;
                                    case 98:
                                        temp.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item98;
                                        break;
                                    case 99:
                                        temp.CST = TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST.Item99;
                                        break;
                                }

                                // ItemsElementName and Items are parallel arrays: position 0 is
                                // vBC and position 1 is the rate, so their orders must match.
                                temp.ItemsElementName = new ItemsChoiceType3[2];
                                temp.ItemsElementName[0] = ItemsChoiceType3.vBC;
                                temp.ItemsElementName[1] = ItemsChoiceType3.pCOFINS;
                                temp.Items = new string[2];
                                temp.Items[0] = calculoST.ToString("0.00").Replace(',', '.');
                                temp.Items[1] = item.Item.CofinsOutTax.ToString("0.00").Replace(',', '.');
                                temp.vCOFINS = (Math.Round((calculoST * (item.Item.CofinsOutTax / 100)), 2, MidpointRounding.AwayFromZero)).ToString("0.00").Replace(',', '.');
                                _totalCOFINS += (Math.Round((calculoST * (item.Item.CofinsOutTax / 100)), 2, MidpointRounding.AwayFromZero));

                                // COFINS is created only after temp is complete, so the line
                                // carries a COFINS group only when a listed CST was matched.
                                det.Tax.COFINS = new TNFeInfNFeDetImpostoCOFINS();
                                det.Tax.COFINS.Item = temp;
                            }
                            break;
                    }

                    // PIS uses the same CST groups and rounding as COFINS, with PisOutTax as the
                    // rate. For example, base 100.00 at 1.65 gives 1.65, and base 10.10 at 1.65
                    // gives 0.16665, rounded away from zero to 0.17.
                    var pisOut = fiscalTaxesProvider.Get(item.Item.TaxesBrazil.PisOutCode);
                    var PisOutCST = pisOut != null ? pisOut.Code : (int?)null;

                    // A null CST leaves PIS unset. The switch has no default, so an unlisted CST
                    // also leaves it unset.
                    if (PisOutCST != null)
                    {
                        switch (PisOutCST)
                        {
                            case 1:
                                {
                                    var temp = new TNFeInfNFeDetImpostoPISPISAliq();
                                    temp.CST = TNFeInfNFeDetImpostoPISPISAliqCST.Item01;
                                    temp.vBC = calculoST.ToString("0.00").Replace(',', '.');
                                    temp.pPIS = item.Item.PisOutTax.ToString("0.00").Replace(',', '.');
                                    temp.vPIS = (Math.Round((calculoST * (item.Item.PisOutTax / 100)), 2, MidpointRounding.AwayFromZero)).ToString("0.00").Replace(',', '.');
                                    _totalPIS += (Math.Round((calculoST * (item.Item.PisOutTax / 100)), 2, MidpointRounding.AwayFromZero));

                                    det.Tax.PIS = new TNFeInfNFeDetImpostoPIS();
                                    det.Tax.PIS.Item = temp;
                                }
                                break;
                            case 2:
                                {
                                    var temp = new TNFeInfNFeDetImpostoPISPISAliq();
                                    temp.CST = TNFeInfNFeDetImpostoPISPISAliqCST.Item02;
                                    temp.vBC = calculoST.ToString("0.00").Replace(',', '.');
                                    temp.pPIS = item.Item.PisOutTax.ToString("0.00").Replace(',', '.');
                                    temp.vPIS = (Math.Round((calculoST * (item.Item.PisOutTax / 100)), 2, MidpointRounding.AwayFromZero)).ToString("0.00").Replace(',', '.');
                                    _totalPIS += (Math.Round((calculoST * (item.Item.PisOutTax / 100)), 2, MidpointRounding.AwayFromZero));

                                    det.Tax.PIS = new TNFeInfNFeDetImpostoPIS();
                                    det.Tax.PIS.Item = temp;
                                }
                                break;
                            case 3:
                                {
                                    // As with COFINS CST 3, vPIS comes from the value base times
                                    // the rate, not from quantity times rate.
                                    var temp = new TNFeInfNFeDetImpostoPISPISQtde();
                                    temp.CST = TNFeInfNFeDetImpostoPISPISQtdeCST.Item03;
                                    temp.qBCProd = item.Quantity.ToString("0.00").Replace(',', '.');
                                    temp.vAliqProd = item.Item.PisOutTax.ToString("0.00").Replace(',', '.');
                                    temp.vPIS = (Math.Round((calculoST * (item.Item.PisOutTax / 100)), 2, MidpointRounding.AwayFromZero)).ToString("0.00").Replace(',', '.');
                                    _totalPIS += (Math.Round((calculoST * (item.Item.PisOutTax / 100)), 2, MidpointRounding.AwayFromZero));

                                    det.Tax.PIS = new TNFeInfNFeDetImpostoPIS();
                                    det.Tax.PIS.Item = temp;
                                }
                                break;
                            // Non-taxed CSTs 4 to 9 add nothing to _totalPIS.
                            case 4:
                                {
                                    var temp = new TNFeInfNFeDetImpostoPISPISNT();
                                    temp.CST = TNFeInfNFeDetImpostoPISPISNTCST.Item04;

                                    det.Tax.PIS = new TNFeInfNFeDetImpostoPIS();
                                    det.Tax.PIS.Item = temp;
                                }
                                break;
                            case 5:
                                {
                                    var temp = new TNFeInfNFeDetImpostoPISPISNT();
                                    temp.CST = TNFeInfNFeDetImpostoPISPISNTCST.Item05;

                                    det.Tax.PIS = new TNFeInfNFeDetImpostoPIS();
                                    det.Tax.PIS.Item = temp;
                                }
                                break;
                            case 6:
                                {
                                    var temp = new TNFeInfNFeDetImpostoPISPISNT();
                                    temp.CST = TNFeInfNFeDetImpostoPISPISNTCST.Item06;

                                    det.Tax.PIS = new TNFeInfNFeDetImpostoPIS();
                                    det.Tax.PIS.Item = temp;
                                }
                                break;
                            case 7:
                                {
                                    var temp = new TNFeInfNFeDetImpostoPISPISNT();
                                    temp.CST = TNFeInfNFeDetImpostoPISPISNTCST.Item07;

                                    det.Tax.PIS = new TNFeInfNFeDetImpostoPIS();
                                    det.Tax.PIS.Item = temp;
                                }
                                break;
                            case 8:
                                {
                                    var temp = new TNFeInfNFeDetImpostoPISPISNT();
                                    temp.CST = TNFeInfNFeDetImpostoPISPISNTCST.Item08;

                                    det.Tax.PIS = new TNFeInfNFeDetImpostoPIS();
                                    det.Tax.PIS.Item = temp;
                                }
                                break;
                            case 9:
                                {
                                    var temp = new TNFeInfNFeDetImpostoPISPISNT();
                                    temp.CST = TNFeInfNFeDetImpostoPISPISNTCST.Item09;

                                    det.Tax.PIS = new TNFeInfNFeDetImpostoPIS();
                                    det.Tax.PIS.Item = temp;
                                }
                                break;
                            case 49:
                            case 50:
                            case 51:
                            case 52:
                            case 53:
                            case 54:
                            case 55:
                            case 56:
                            case 60:
                            case 61:
                            case 98:
                            case 99:
                            case 62:
                            case 63:
                            case 64:
                            case 65:
                            case 66:
                            case 67:
                            case 70:
                            case 71:
                            case 72:
                            case 73:
                            case 74:
                            case 75:
                                {
                                    var temp = new TNFeInfNFeDetImpostoPISPISOutr();

                                    switch (PisOutCST)
                                    {
                                        case 49:
                                            temp.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item49;
                                            break;
                                        case 50:
                                            temp.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item50;
                                            break;
                                        case 51:
                                            temp.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item51;
                                            break;
                                        case 52:
                                            temp.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item52;
                                            break;
                                        case 53:
                                            temp.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item53;
                                            break;
                                        case 54:
                                            temp.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item54;
                                            break;
                                        case 55:
                                            temp.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item55;
                                            break;
                                        case 56:
                                            temp.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item56;
                                            break;
                                        case 60:
                                            temp.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item60;
                                            break;
                                        case 61:
                                            temp.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item61;
                                            break;
                                        case 62:
                                            temp.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item62;
                                            break;
                                        case 63:
                                            temp.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item63;
                                            break;
                                        case 64:
                                            temp.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item64;
                                            break;
                                        case 65:
                                            temp.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item65;
                                            break;
                                        case 66:
                                            temp.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item66;
                                            break;
                                        case 67:
                                            temp.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item67;
                                            break;
                                        case 70:
                                            temp.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item70;
                                            break;
                                        case 71:
                                            temp.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item71;
                                            break;
                                        case 72:
                                            temp.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item72;
                                            break;
                                        case 73:
                                            temp.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item73;
                                            break;
                                        case 74:
                                            temp.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item74;
                                            break;
                                        case 75:
                                            temp.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item75;
                                            break;
                                        case 98:
                                            temp.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item98;
                                            break;
                                        case 99:
                                            temp.CST = TNFeInfNFeDetImpostoPISPISOutrCST.Item99;
                                            break;
                                    }

                                    // Parallel arrays again: position 0 is vBC and position 1 is
                                    // pPIS.
                                    temp.ItemsElementName = new ItemsChoiceType1[2];
                                    temp.ItemsElementName[0] = ItemsChoiceType1.vBC;
                                    temp.ItemsElementName[1] = ItemsChoiceType1.pPIS;
                                    temp.Items = new string[2];
                                    temp.Items[0] = calculoST.ToString("0.00").Replace(',', '.');
                                    temp.Items[1] = item.Item.PisOutTax.ToString("0.00").Replace(',', '.');
                                    temp.vPIS = (Math.Round((calculoST * (item.Item.PisOutTax / 100)), 2, MidpointRounding.AwayFromZero)).ToString("0.00").Replace(',', '.');
                                    _totalPIS += (Math.Round((calculoST * (item.Item.PisOutTax / 100)), 2, MidpointRounding.AwayFromZero));

                                    det.Tax.PIS = new TNFeInfNFeDetImpostoPIS();
                                    det.Tax.PIS.Item = temp;
                                }
                                break;
                        }
                    }
                    // The list keeps the order of the sale lines, minus the shipment-cost lines.
                    details.Add(det);
                }
            }

            return details;
        }

        /// <summary>
        /// Adds one line's ICMS amounts to the running totals. PIS, COFINS and product totals are
        /// added directly inside GetDetails.
        /// </summary>
        private void SumIcmsDetailsTotals(NFeIcmsDetailsProvider.IcmsDetails icmsDetails)
        {
            _totalICMS += icmsDetails.ICMS;
            _totalICMSDeson += icmsDetails.ICMSDeson;
            _totalVBC += icmsDetails.VBC;
            _totalFCPST += icmsDetails.FCPST;
            _totalFCPSTRet += icmsDetails.FCPSTRet;
            _totalICMSST += icmsDetails.ICMSST;
            _totalVBCST += icmsDetails.VBCST;
            _totalFCP += icmsDetails.FCP;
        }

        /// <summary>
        /// Formats the sums gathered by GetDetails, so calling it before GetDetails gives 0.00 for
        /// every computed field. Interstate, freight, insurance, import, IPI and other charges are
        /// fixed at 0.00.
        /// </summary>
        public TNFeInfNFeTotal GetTotal()
        {
            TNFeInfNFeTotal total = new TNFeInfNFeTotal();
            total.ICMSTot = new TNFeInfNFeTotalICMSTot();

            // Each zero check yields the same "0.00" that formatting would give; vCOFINS is simply
            // formatted without the check.
            total.ICMSTot.vBC = _totalVBC == 0 ? "0.00" : _totalVBC.ToString("0.00").Replace(',', '.');
            total.ICMSTot.vICMS = _totalICMS == 0 ? "0.00" : _totalICMS.ToString("0.00").Replace(',', '.');
            total.ICMSTot.vICMSDeson = _totalICMSDeson == 0 ? "0.00" : _totalICMSDeson.ToString("0.00").Replace(',', '.');
            total.ICMSTot.vFCPUFDest = "0.00";
            total.ICMSTot.vICMSUFDest = "0.00";
            total.ICMSTot.vICMSUFRemet = "0.00";
            total.ICMSTot.vFCP = _totalFCP == 0 ? "0.00" : _totalFCP.ToString("0.00").Replace(',', '.');
            total.ICMSTot.vBCST = _totalVBCST == 0 ? "0.00" : _totalVBCST.ToString("0.00").Replace(',', '.');
            total.ICMSTot.vST = _totalICMSST == 0 ? "0.00" : _totalICMSST.ToString("0.00").Replace(',', '.');
            total.ICMSTot.vFCPST = _totalFCPST == 0 ? "0.00" : _totalFCPST.ToString("0.00").Replace(',', '.');
            total.ICMSTot.vFCPSTRet = _totalFCPSTRet == 0 ? "0.00" : _totalFCPSTRet.ToString("0.00").Replace(',', '.');
            total.ICMSTot.vProd = _totalProd == 0 ? "0.00" : _totalProd.ToString("0.00").Replace(',', '.');
            total.ICMSTot.vFrete = "0.00";
            total.ICMSTot.vSeg = "0.00";
            // Unlike the item lines, which use each item's discount, this field uses the
            // document's HeaderDiscountAmount.
            total.ICMSTot.vDesc = salesDoc.HeaderDiscountAmount == 0 ? "0.00" : salesDoc.HeaderDiscountAmount.ToString("0.00").Replace(',', '.'); //Valor do Desconto
            total.ICMSTot.vII = "0.00";
            total.ICMSTot.vIPI = "0.00";
            total.ICMSTot.vIPIDevol = "0.00";
            total.ICMSTot.vPIS = _totalPIS == 0 ? "0.00" : _totalPIS.ToString("0.00").Replace(',', '.');
            total.ICMSTot.vCOFINS = _totalCOFINS.ToString("0.00").Replace(',', '.');
            // vNF is then computed as vProd + vFrete - vDesc + vOutro from the strings just built,
            // with dots turned back into commas for StringToDecimal. For example, vProd 100.00 and
            // vDesc 5.00 give 95.00. Taxes are not added.
            total.ICMSTot.vOutro = "0.00";

            //Cálculo do total como na SPED
            total.ICMSTot.vNF = (
                                    StringUtils.StringToDecimal(total.ICMSTot.vProd.Replace(".", ",")) +
                                    StringUtils.StringToDecimal(total.ICMSTot.vFrete.Replace(".", ",")) -
                                    StringUtils.StringToDecimal(total.ICMSTot.vDesc.Replace(".", ",")) +
                                    StringUtils.StringToDecimal(total.ICMSTot.vOutro.Replace(".", ","))
                                ).ToString("0.00").Replace(',', '.');

            return total;
        }

        /// <summary>
        /// Returns the change as a positive amount. A payment line flagged IsChange wins. Otherwise
        /// the result is the absolute difference between the sum of all payment lines and
        /// PaidAmount; for example, lines of 50.00 and 20.00 against 65.00 paid give 5.00.
        /// </summary>
        public string GetChangeValue()
        {
            InvoicePaymentDetailsBE payDetail = salesDoc.PaymentDetails.FirstOrDefault(x => x.IsChange); //Troco

            if (payDetail != null)
            {
                // Math.Abs makes the result the same whether the change line holds a negative or a
                // positive total.
                return Math.Abs(payDetail.Total).ToString("0.00").Replace(',', '.');
            }

            decimal totalPayments = 0;
            foreach (InvoicePaymentDetailsBE item in salesDoc.PaymentDetails)
            {
                totalPayments += item.Total;
            }

            return Math.Abs(totalPayments - salesDoc.PaidAmount).ToString("0.00").Replace(',', '.');
        }

        /// <summary>
        /// Starts with freight mode Item9 and fills the retained-ICMS transport block from a
        /// shipment-cost line, if the sale has one.
        /// </summary>
        public TNFeInfNFeTransp GetTransportation()
        {
            TNFeInfNFeTransp transp = new TNFeInfNFeTransp();
            transp.modFrete = TNFeInfNFeTranspModFrete.Item9;
            var itemTaxesBrazilProvider = new ItemTaxesBrazilProvider(_currentDb);

            SalesDocumentDetail item = null;

            // encontrar um item do tipo serviço
            for (int i = 0; i < salesDoc.Details.Count && i < 990; i++)
            {
                item = salesDoc.Details[i];

                if ((item.Item.ItemType == (int)ItemType.ShipmentCosts))
                {
                    // Throws when a shipment-cost line is found after an earlier one has already
                    // set a mode other than Item9. A line whose ShippingMod is -1 leaves the mode
                    // at Item9 and does not trigger this check for later lines.
                    if (transp.modFrete != TNFeInfNFeTranspModFrete.Item9)
                    {
                        throw new Exception("Só pode ter uma modalidade de frete por venda. Por favor valide.");
                    }

                    if (item.Item.TaxesBrazil == null)
                    {
                        item.Item.TaxesBrazil = itemTaxesBrazilProvider.Get(item.ItemKeyId);
                    }

                    if (item.Item.TaxesBrazil == null)
                    {
                        item.Item.TaxesBrazil = ItemTaxesBrazil.FromItem(item.Item);
                    }

                    // A ShippingMod of -1 keeps Item9; any other value is cast straight to the
                    // freight-mode enum.
                    if (item.Item.TaxesBrazil.ShippingMod != -1)
                    {
                        transp.modFrete = (TNFeInfNFeTranspModFrete)item.Item.TaxesBrazil.ShippingMod;
                    }

                    transp.retTransp = new TNFeInfNFeTranspRetTransp();
                    transp.retTransp.cMunFG = fiscalConfig.MunicipalCode.ToString();
                    transp.retTransp.CFOP = item.Item.TaxesBrazil.Cfop.ToString();
                    transp.retTransp.vServ = item.Total.ToString("0.00").Replace(',', '.');
                    transp.retTransp.vBCRet = item.Total.ToString("0.00").Replace(',', '.');
                    transp.retTransp.pICMSRet = item.Item.TaxesBrazil.IcmsTax.ToString("0.00").Replace(',', '.');
                    // Retained ICMS = round(total * IcmsTax / 100, 2, away from zero). For
                    // example, 20.00 at 12 gives 2.40; the service value and the base are both the
                    // line total.
                    transp.retTransp.vICMSRet = Math.Round((item.Total * (item.Item.TaxesBrazil.IcmsTax / 100)), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(',', '.');
                }
            }

            return transp;
        }

        /// <summary>
        /// Builds the payment list from the sale's payment lines. The type comes from the
        /// configured payment type when it has a Brazilian code, and otherwise from the line's
        /// mechanism code.
        /// </summary>
        public List<Payment> GetPayments()
        {
            List<Payment> payments = new List<Payment>();

            // A sale with nothing paid still gets exactly one entry: 0.00 with the document's own
            // payment type. The payment lines are ignored in that case.
            if (salesDoc.PaidAmount == 0)
            {
                Payment payment = new Payment();
                payment.vPag = salesDoc.PaidAmount.ToString("0.00").Replace(',', '.');
                payment.tPag = (TNFeInfNFePagDetPagTPag)salesDoc.PaymentType.BrPaymentTypeId;

                payments.Add(payment);

                return payments;
            }

            foreach (InvoicePaymentDetailsBE payDetail in salesDoc.PaymentDetails)
            {
                // Zero or negative lines and change lines are skipped; GetChangeValue reports the
                // change separately.
                if (payDetail.Total <= 0 || payDetail.IsChange)
                {
                    continue;
                }

                Payment payment = new Payment();

                // Amounts that round to zero at two decimals, such as 0.004, are written as 0.00.
                payment.vPag = Math.Round(payDetail.Total, 2) == 0
                    ? "0.00"
                    : payDetail.Total.ToString("0.00").Replace(',', '.');

                payments.Add(payment);

                // SingleOrDefault throws if two payment types share the Id. A missing type, or a
                // BrPaymentTypeId of 0, falls back to the mechanism codes below.
                PaymentTypeBE paymentType = GlobalVars.GlobalListPaymentType.SingleOrDefault(x => x.Id == payDetail.PaymentTypeId);
                if (paymentType != null && paymentType.BrPaymentTypeId != 0)
                {
                    payment.tPag = (TNFeInfNFePagDetPagTPag)paymentType.BrPaymentTypeId;

                    // A non-zero card-brand provider adds a card block: indPag Item0, integration
                    // Item1 when any TEF is active and Item2 otherwise, and the brand converted by
                    // FiscalFormatHelper.
                    if (paymentType.BrPaymentTypeProviderId != 0)
                    {
                        payment.indPag = TNFeInfNFePagDetPagIndPag.Item0;
                        payment.indPagSpecified = true;

                        payment.card = new TNFeInfNFePagDetPagCard();
                        payment.card.tpIntegra = TefUtils.AnyTefActive
                            ? TNFeInfNFePagDetPagCardTpIntegra.Item1
                            : TNFeInfNFePagDetPagCardTpIntegra.Item2;
                        payment.card.tBand = FiscalFormatHelper.ToXmlCardBrand(paymentType.BrPaymentTypeProviderId);
                        payment.card.tBandSpecified = true;
                    }

                    // Type Item99 carries a free-text description, taken from the payment type.
                    if (payment.tPag == TNFeInfNFePagDetPagTPag.Item99)
                    {
                        payment.xPag = paymentType.BrPaymentTypeDescription;
                        payment.xPagSpecified = true;
                    }
                }
                else
                {
                    // Fallback mapping from the two-letter mechanism code. Unknown codes become
                    // Item99 without a description.
                    switch (payDetail.PaymentMechanism)
                    {
                        case "NU":
                            payment.tPag = TNFeInfNFePagDetPagTPag.Item01;
                            break;
                        case "CH":
                            payment.tPag =TNFeInfNFePagDetPagTPag.Item02;
                            break;
                        // CC and CD/MB differ in indPag (Item1 versus Item0). Both add a card
                        // block whose tpIntegra follows TEF activity, but neither sets a brand.
                        case "CC":
                            payment.tPag = TNFeInfNFePagDetPagTPag.Item03;
                            payment.indPag = TNFeInfNFePagDetPagIndPag.Item1;
                            payment.indPagSpecified = true;
                            payment.card = new TNFeInfNFePagDetPagCard();
                            if (TefUtils.AnyTefActive)
                            {
                                payment.card.tpIntegra = TNFeInfNFePagDetPagCardTpIntegra.Item1;
                            }
                            else
                            {
                                payment.card.tpIntegra = TNFeInfNFePagDetPagCardTpIntegra.Item2;
                            }
                            break;
                        case "CD":
                        case "MB":
                            payment.tPag = TNFeInfNFePagDetPagTPag.Item04;
                            payment.indPag = TNFeInfNFePagDetPagIndPag.Item0;
                            payment.indPagSpecified = true;
                            payment.card = new TNFeInfNFePagDetPagCard();
                            if (TefUtils.AnyTefActive)
                            { 
                                payment.card.tpIntegra = TNFeInfNFePagDetPagCardTpIntegra.Item1;
                            }
                            else
                            {
                                payment.card.tpIntegra = TNFeInfNFePagDetPagCardTpIntegra.Item2;
                            }
                            break;
                        case "CO":
                            payment.tPag = TNFeInfNFePagDetPagTPag.Item05;
                            break;
                        default:
                            payment.tPag = TNFeInfNFePagDetPagTPag.Item99;
                            break;
                    }
                }
            }

            return payments;
        }

        /// <summary>
        /// Must run after Description and Issuer are stored in document.Info. The enum names are
        /// stripped of "Item" to leave their digits. The key is 2 digits of UF, 4 of yyMM, 14 of
        /// tax id, 2 of model, 3 of series, 9 of number, 1 of issue type and 8 of code, 43 digits
        /// in all; for example, series 1 becomes 001.
        /// </summary>
        public string GetAccessKey()
        {
            var NF = document.Info.Description.UFCode.ToString().Replace("Item", "") +
                     salesDoc.OsDate.ToString("yyMM") +
                     ToSize(14, document.Info.Issuer.Item) +
                     document.Info.Description.DocumentModel.ToString().Replace("Item", "") +
                     ToSize(3, document.Info.Description.Serie) +
                     ToSize(9, document.Info.Description.NFNumber) +
                     document.Info.Description.IssueType.ToString().Replace("Item", "") +
                     ToSize(8, document.Info.Description.NFCode);

            // The check digit is appended and "NFe" prefixed, which gives 47 characters. The
            // QR-code builders remove the prefix again from Info.Id.
            return ("NFe" + NF) + GenerateNFeVerificationCode(NF);
        }

        /// <summary>
        /// The URL is looked up by ambient and UF; a missing entry throws instead of returning
        /// null.
        /// </summary>
        public string GetQRCodeBaseURL()
        {
            var amb = document.Info.Description.AmbientType;
            var uf = document.Info.Description.UFCode;

            return NfceServicesUrl.GetServiceUrl(NfceService.QrCode, amb, uf) ?? throw new ArgumentException("Não foi possivel recuperar a url base do QRCode");
        }

        /// <summary>
        /// Same lookup as the QR-code base, for the consultation portal.
        /// </summary>
        public string GetSearchPortalURL()
        {
            var amb = document.Info.Description.AmbientType;
            var uf = document.Info.Description.UFCode;

            return NfceServicesUrl.GetServiceUrl(NfceService.PortalConsulta, amb, uf) ?? throw new ArgumentException("Não foi possivel recuperar a url do portal de consulta NFC-e");
        }

        /// <summary>
        /// Recupera URL de acesso a versão do QRCode.<para/>
        /// Utiliza a versão definida no campo QRCodeVersion da tabela BRNFCeConfig ou no xml de configuração.<para/>
        /// Considerando que não existe matriz dos estados: <para/>
        /// - A versão 2.0 é o cálculo da URL utilizando o hash interno.<para/>
        /// - A versão 3.0 é o cálculo da URL utilizando o hash do certificado digital.
        /// </summary>
        /// <returns>URL que aponta para a consulta do QRCode</returns>
        public string GetQRCodeURL()
        {
            // Any configured version other than 3.00 uses the version 2 scheme.
            if (config.QRCodeVersion != NFCeQRCodeVersion.Version3_00)
            {
                return GetQRCodeURLVersion2();
            }
            return GetQRCodeURLVersion3();
        }

        /// <summary>
        /// Needs Info.Id to be set. In the offline branch, it also needs Total and the signature
        /// digest.
        /// </summary>
        private string GetQRCodeURLVersion2()
        {
            if (document.Info.Description.IssueType != TNFeInfNFeIdeTpEmis.Item9)
            {
                // The online payload is key|2|ambient|token without leading zeros, so token 000001
                // becomes 1. The hash is the upper-case SHA-1 hex of this payload followed by the
                // CSC; the CSC itself never appears in the URL.
                var v1 = document.Info.Id.Replace("NFe", "") + "|2|" + document.Info.Description.AmbientType.ToString().Replace("Item", "") + "|" + config.CIdToken.TrimStart('0');
                var hash = GetHexSha1FromString(v1 + config.CSC).ToUpper();
                var v2 = GetQRCodeBaseURL() + "?p=" + v1 + "|" + hash;

                return v2;
            }
            else
            {
                //O hash da mensagem não é calculado com o valor do ICMS nos casos onde é emitido em contingência OFFLINE
                var v1 = document.Info.Id.Replace("NFe", "") +
                "|2|" + document.Info.Description.AmbientType.ToString().Replace("Item", "") +
                "|" + document.Info.Description.EmissionDate.Day.ToString().PadLeft(2, '0') +
                "|" + document.Info.Total.ICMSTot.vNF.Replace(',', '.') +
                "|" + GetStringHex(Convert.ToBase64String(document.Signature.SignedInfo.Reference.DigestValue)) +
                "|" + config.CIdToken.TrimStart('0');
                // The offline payload adds the two-digit emission day, vNF and the hex of the
                // base64 signature digest, so it can only be built after totals are set and the
                // document is signed. It is hashed with the CSC the same way.
                var hash = GetHexSha1FromString(v1 + config.CSC).ToUpper();
                var v2 = GetQRCodeBaseURL() + "?p=" + v1 + "|" + hash;

                return v2;
            }
        }

        private string GetQRCodeURLVersion3()
        {
            // Same punctuation stripping as GetReceiver; this value is only used in the offline
            // payload.
            var cleanVat = salesDoc.Entity.Vat.Trim().Replace(".", "").Replace("/", "").Replace("-", "");
            var tpAmbiente = document.Info.Description.AmbientType.ToString().Replace("Item", "");
            var Chave_de_Acesso = document.Info.Id.Replace("NFe", "");
            var CampoDia = document.Info.Description.EmissionDate.Day.ToString().PadLeft(2, '0');
            var ValorNF = document.Info.Total.ICMSTot.vNF.Replace(',', '.');
            var destinationType = GetDestinationType();
            // GetDestinationType checks the raw Vat, while the value placed in the payload is the
            // cleaned one. When the type is empty, the id field is empty too.
            var destinationClean = !string.IsNullOrEmpty(destinationType) ? cleanVat : string.Empty;
            // Online the payload is just key|3|ambient, so ambient 2 gives <key>|3|2. Offline it
            // adds day, vNF, destination type and id, leaving empty fields when there is no valid
            // id.
            var baseUnencodedQrData = document.Info.Description.IssueType != TNFeInfNFeIdeTpEmis.Item9 ?
                $"{Chave_de_Acesso}|3|{tpAmbiente}" :
                $"{Chave_de_Acesso}|3|{tpAmbiente}|{CampoDia}|{ValorNF}|{destinationType}|{destinationClean}";

            if (document.Info.Description.IssueType == TNFeInfNFeIdeTpEmis.Item9)
            { //Em contingência OFFLINE a mensagem é assinada com o certificado digital
                // Offline, the payload is followed by a base64 RSA-SHA1 signature made with the
                // configured certificate. Online, the URL carries the payload alone, without a
                // hash.
                var v2 = GetQRCodeBaseURL() + "?p=" + baseUnencodedQrData + "|" + GetSignRSAHash(baseUnencodedQrData);

                return v2;
            }
            else
            {
                var v1 = GetQRCodeBaseURL() + "?p=" +
                                         baseUnencodedQrData;
                return v1;
            }
        }

        /// <summary>
        /// Returns 1 for a valid CNPJ, 2 for a valid CPF and an empty string otherwise. CNPJ is
        /// tested first.
        /// </summary>
        private string GetDestinationType()
        {
            var vat = salesDoc.Entity.Vat;

            if (ValidateCNPJ(vat))
            {
                return "1";
            }

            if (ValidateCPF(vat))
            {
                return "2";
            }

            return string.Empty;
        }

        /// <summary>
        /// Método para transformar o texto no tamanho desejável
        /// </summary>
        /// <param name="size">tamanho do texto</param>
        /// <param name="text">texto para formatar</param>
        /// <returns></returns>
        public static string ToSize(int size, string text)
        {
            // Trims, then left-pads with zeros: ToSize(3, "1") gives 001. Longer text is not
            // truncated, so the key would grow past 43 digits.
            return text.Trim().PadLeft(size, '0');
        }

        public static string GetStringHex(string s)
        {
            string hex = "";
            // Writes each character's code as lowercase hex of at least two digits, so "A=" gives
            // 413d.
            foreach (int c in s)
                hex += String.Format("{0:x2}", Convert.ToUInt32(c.ToString()));
            return hex;
        }

        public static string GetHexSha1FromString(string s)
        {
            // Hashes the UTF-8 bytes of s with SHA-1 and returns 40 lowercase hex characters;
            // callers upper-case the result.
            byte[] stringBytes = Encoding.UTF8.GetBytes(s);
            return GetByteArrayHex(SHA1.Create().ComputeHash(stringBytes));
        }

        public static string GetByteArrayHex(byte[] bytes)
        {
            var sb = new StringBuilder();
            // Two lowercase hex digits per byte, so bytes 0x0F and 0xA0 give 0fa0.
            foreach (var t in bytes)
            {
                string hex = t.ToString("x2");
                sb.Append(hex);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Método que computa o dígito verificador da NFe.
        /// A partir da chave de acesso de 43 dígitos, faz o cálculo do módulo 11.
        /// </summary>
        /// <param name="chave">Chave de acesso do sistema sem o dígito verificador</param>
        /// <returns>Dígito verificador</returns>
        public static string GenerateNFeVerificationCode(string chave)
        {
            // Modulo-11 check digit. For example, with key 123, weights 2, 3, 4 from the right
            // give 6 + 6 + 4 = 16; 16 % 11 = 5, so the digit is 11 - 5 = 6.
            int soma = 0;
            int resto = -1;
            int digito = -1;
            int mult = 2;
            //Processo de verificação
            for (int i = chave.Length - 1; i != -1; i--)
            {
                // Every character must be a decimal digit, or Convert.ToInt32 throws
                // FormatException.
                int a = Convert.ToInt32(chave[i].ToString());
                soma += a * mult;
                // Weights cycle 2, 3, …, 9 and then restart at 2, counting from the rightmost
                // digit.
                if (mult < 9) mult++;
                else mult = 2;
            }
            resto = soma % 11;
            // Remainders 0 and 1 both give digit 0, so the result is always a single digit from 0
            // to 9.
            if (resto == 0 || resto == 1)
                digito = 0;
            else
                digito = 11 - resto;

            return digito.ToString();
        }

        /// <summary>
        /// Recupera a assinaturaDigital da NFC-e RSA SHA1
        /// </summary>
        /// <param name="s">texto para ser criptografado</param>
        /// <returns></returns>
        private string GetSignRSAHash(string s)
        {
            // The configured certificate must carry an RSA private key. The UTF-8 bytes are hashed
            // with SHA-1 and the hash is signed with PKCS#1 v1.5 padding.
            var cert = config.Certificate;

            byte[] bytesToSign = Encoding.UTF8.GetBytes(s);
            byte[] hash = SHA1.Create().ComputeHash(bytesToSign);
            // GetRSAPrivateKey returns null for a certificate without an RSA private key. The
            // returned key object is disposed once signing is done.
            using (var rsa = cert.GetRSAPrivateKey())
            {
                return Convert.ToBase64String(rsa.SignHash(hash, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
            }
        }

        /// <summary>
        /// True when the tuple's first element equals the customer entity's municipal code.
        /// </summary>
        private bool con(Tuple<int, string> x)
        {
            return x.Item1 == salesDoc.Entity.MunicipalCode;
        }
    }
}
