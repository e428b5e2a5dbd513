/*
 * Builds the sale document object sent to SAT from a document header and its body lines.
 * GenerateSalesXml creates the identification block and then fills customer, item lines, totals
 * and payments on it, each through a private builder. Item lines pull item data, tax records and
 * payment types from GlobalVars and providers, and the loaded Brazil tax record is cached on the
 * shared item objects. Derived classes supply the version string and the per-line product block. A
 * service charge is either netted into the subtotal surcharge or appended as an extra item line,
 * depending on UseItemForService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data.Providers;
using RalnoRa.Utils;

#pragma warning disable IDE1006 // Naming Styles

namespace RalnoRa.Entities.Brazil.SAT.XMLModels
{

    /// <summary>
    /// Generates the xml that will be sent to SAT
    /// </summary>
    public abstract class SatXmlGeneratorBase : ISatXmlGenerator
    {
        /// <summary>
        /// Source of the CNPJ, composite key and terminal id, and of the UseItemForService switch
        /// that decides how service charges are emitted.
        /// </summary>
        private readonly SatConfigBE _satConfig;

        protected SatXmlGeneratorBase(SatConfigBE satConfig)
        {
            _satConfig = satConfig;
        }
        /// <summary>
        /// Written to versaoDadosEnt of the identification block.
        /// </summary>
        protected abstract string VersionXml { get; }
        /// <summary>
        /// Builds the product block for one body line; GetDet calls it once for each kept line.
        /// </summary>
        protected abstract envCFeCFeInfCFeDetProd GetDetProd(DocumentBodyBE body, ItemBE item);
        /// <summary>
        /// infCFe must be created first because every later step assigns onto it; the result wraps
        /// the single CFe in a one-element LoteCFe.
        /// </summary>
        public envCFe GenerateSalesXml(DocumentHeaderBE docHeader,
            List<DocumentBodyBE> listDocBodys)
        {
            var cFe = new CFe();
            cFe.infCFe = GetInfCfe();

            cFe.infCFe.dest = GetDest(docHeader);

            cFe.infCFe.det = GetDet(listDocBodys, docHeader);

            // TOTAL  (Soma dos Itens do Cupom Fiscal)
            cFe.infCFe.total = GetTotal(docHeader);

            // FORMA DE PAGAMENTO
            cFe.infCFe.pgto = GetPgto(docHeader.InvoicePaymentDetailsList);

            return new envCFe { LoteCFe = new[] { cFe } };
        }

        /// <summary>
        /// numeroCaixa is the terminal id zero-padded to three digits, so 7 becomes "007"; the
        /// issuer CNPJ is the trimmed SolroMex.ClientVat with its punctuation stripped.
        /// </summary>
        private InfCFe GetInfCfe()
        {
            var infCFe = new InfCFe
            {
                versaoDadosEnt = VersionXml,
                ide = new envCFeCFeInfCFeIde
                {
                    CNPJ = _satConfig.CompanyCnpj,
                    signAC = _satConfig.CompositeKey,
                    numeroCaixa = _satConfig.TerminalId.ToString("000")
                },
                emit = new envCFeCFeInfCFeEmit
                {
                    CNPJ = CleanCNPJ(SolroMex.ClientVat.Trim()),
                    IE = GlobalVars.GlobalBrazilFiscalConfig.IE,
                indRatISSQN = "N"
                }
            };

            // Runs last, so any overrides it makes replace the configured values.
            SetHomologationSatValues(infCFe);
            return infCFe;
        }

        private void SetHomologationSatValues(InfCFe infCFe)
        {
            // With a debugger attached, the identification CNPJ and the issuer IE and CNPJ are
            // replaced by fixed literals; otherwise nothing changes.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                infCFe.ide.CNPJ = CleanCNPJ("16.716.114/0001-72");
                infCFe.emit.IE = "149626224113";
                infCFe.emit.CNPJ = CleanCNPJ("08.723.218/0001-86");
            }
        }

        /// <summary>
        /// Returns an empty dest block when no customer VAT is present; the name is written only
        /// alongside a CPF or CNPJ, never on its own.
        /// </summary>
        private envCFeCFeInfCFeDest GetDest(DocumentHeaderBE docHeader)
        {
            var invoiceEntity = new envCFeCFeInfCFeDest();
            string clienteCnpj = string.Empty;
            string clienteCpf = string.Empty;

            // At most one of the two strings gets filled, so at most one of CNPJ and CPF is set
            // below.
            GetEntityData(docHeader, ref clienteCnpj, ref clienteCpf);

            if (!string.IsNullOrWhiteSpace(docHeader.EntityDescription))
            {
                if (!string.IsNullOrWhiteSpace(clienteCpf) || !string.IsNullOrWhiteSpace(clienteCnpj))
                {
                    invoiceEntity.xNome = docHeader.EntityDescription;
                }
            }

            if (!string.IsNullOrWhiteSpace(clienteCnpj))
            {
                invoiceEntity.CNPJ = clienteCnpj;
            }

            if (!string.IsNullOrWhiteSpace(clienteCpf))
            {
                invoiceEntity.CPF = clienteCpf;
            }

            return invoiceEntity;
        }

        /// <summary>
        /// The array has one slot per body line, but lines with a zero or negative price are
        /// skipped and leave their slot null, while nItem counts only kept lines so numbering has
        /// no gaps. Example: prices 5, 0, 8 give slots [item 1, null, item 2].
        /// </summary>
        private envCFeCFeInfCFeDet[] GetDet(List<DocumentBodyBE> listDocBodys, DocumentHeaderBE docHeader)
        {
            var invoiceItems = new envCFeCFeInfCFeDet[listDocBodys.Count];
            int itemCount = 1;
            for (int i = 0; i < listDocBodys.Count; i++)
            {
                DocumentBodyBE body = listDocBodys[i];
                if (body.RetailPrice <= 0)
                {
                    continue;
                }

                // An unknown item key aborts the whole document rather than skipping the line.
                if (!GlobalVars.GlobalDictionaryItems.TryGetValue(body.ItemKeyId, out var item))
                {
                    throw new ArgumentNullException($"Artigo não encontrado no dicionário de artigos, KeyId: {body.ItemKeyId}");
                }
                // Loads the Brazil tax record once and caches it on the shared item; if the
                // provider returns null, one built from the item itself is used.
                item.TaxesBrazil = item.TaxesBrazil ?? new ItemTaxesBrazilProvider().Get(item.KeyId);
                item.TaxesBrazil = item.TaxesBrazil ?? ItemTaxesBrazil.FromItem(item);

                invoiceItems[i] = new envCFeCFeInfCFeDet
                {
                    nItem = itemCount.ToString(),
                    prod = GetDetProd(body, item),
                    imposto = new envCFeCFeInfCFeDetImposto
                    {
                        vItem12741 = "1.00",
                        // ICMS (Código Tributação do ICMS)
                        ICMS = GetICMS(item),

                        // PIS (Código Tributação do PIS)
                        PIS = GetPIS(item, body),

                        // COFINS (Código Tributação do COFINS)
                        COFINS = GetCOFINS(item, body)
                    }
                };

                // The discount flag is a string; the line's total discount is written only when it
                // is non-empty and not "0", formatted with a dot separator.
                if (!string.IsNullOrEmpty(body.Discount) && body.Discount != "0")
                {
                    invoiceItems[i].prod.vDesc = body.TotalDiscounts.ToString("0.00").Replace(",", ".");
                }

                itemCount++;
            }
            // Runs after the loop so the service line, if one is added, is numbered after the last
            // kept item.
            AddItemService(ref invoiceItems, docHeader);
            return invoiceItems;
        }
        /// <summary>
        /// An IcmsCode of -1 means unset and throws. The tax record is also loaded here because the
        /// service item from GetItemServiceDet never passes through GetDet. The resolved code picks
        /// exactly one ICMS group, and codes outside the listed cases throw.
        /// </summary>
        private envCFeCFeInfCFeDetImpostoICMS GetICMS(ItemBE item)
        {
            if (item.IcmsCode == -1)
            {
                throw new ArgumentException($"O artigo '{item.Description}' não possui o ICMS preenchido.");
            }

            item.TaxesBrazil = item.TaxesBrazil ?? new ItemTaxesBrazilProvider().Get(item.KeyId);
            item.TaxesBrazil = item.TaxesBrazil ?? ItemTaxesBrazil.FromItem(item);
            var finalObj = new envCFeCFeInfCFeDetImpostoICMS();
            // Maps the stored id to its fiscal code through FiscalTaxesBrazilProvider.
            var icms = GetFiscalTaxesBrazil(item.TaxesBrazil.IcmsCode);
            switch (icms)
            {
                case (int)FiscalTaxesBrazil.CST00:
                case (int)FiscalTaxesBrazil.CST20:
                case (int)FiscalTaxesBrazil.CST90:
                    // The rate is reduced by the base-reduction percentage: IcmsTax 18 with
                    // RedBCTax 50 gives 18 × 0.5 = 9, written "9.00". Only CST00 is written as the
                    // literal "00"; the other two use the code's plain ToString.
                    finalObj.ICMS00 = new envCFeCFeInfCFeDetImpostoICMSICMS00
                    {
                        Orig = "0",
                        CST = icms == (int)FiscalTaxesBrazil.CST00 ? "00" : icms.ToString(),
                        pICMS = (item.IcmsTax * (1 - item.TaxesBrazil.RedBCTax / 100)).ToString("0.00").Replace(",", ".")
                    };
                    break;
                case (int)FiscalTaxesBrazil.CST40:
                case (int)FiscalTaxesBrazil.CST41:
                case (int)FiscalTaxesBrazil.CST60:
                    // CST is the code formatted to two digits.
                    finalObj.ICMS40 = new envCFeCFeInfCFeDetImpostoICMSICMS40
                    {
                        Orig = "0",
                        CST = icms.ToString("00")
                    };
                    break;
                case (int)FiscalTaxesBrazil.CSN102:
                case (int)FiscalTaxesBrazil.CSN300:
                case (int)FiscalTaxesBrazil.CSN400:
                case (int)FiscalTaxesBrazil.CSN500:
                    // CSOSN is the code formatted to three digits.
                    finalObj.ICMSSN102 = new envCFeCFeInfCFeDetImpostoICMSICMSSN102
                    {
                        Orig = "0",
                        CSOSN = icms.ToString("000")
                    };
                    break;
                case (int)FiscalTaxesBrazil.CSN900:
                    // Unlike the CST00 group, the rate here is IcmsTax with no base reduction.
                    finalObj.ICMSSN900 = new envCFeCFeInfCFeDetImpostoICMSICMSSN900
                    {
                        Orig = "0",
                        CSOSN = icms.ToString("000"),
                        pICMS = item.IcmsTax.ToString("0.00").Replace(",", ".")
                    };
                    break;
                default:
                    throw new ArgumentException($"O artigo '{item.Description}' não possui o ICMS válido.");
            }
            return finalObj;
        }
        /// <summary>
        /// Reads item.TaxesBrazil without loading it, so it must already be set; in both callers
        /// GetDet's loading or the preceding GetICMS call in the same initializer does that, since
        /// object initializers assign in order. A code of 0, meaning no record was found, throws;
        /// codes outside the listed cases return a PIS object with no group set.
        /// </summary>
        private envCFeCFeInfCFeDetImpostoPIS GetPIS(ItemBE item, DocumentBodyBE body)
        {
            var pisOutCode = GetFiscalTaxesBrazil(item.TaxesBrazil.PisOutCode);
            // vBC is the line total with two decimals; vAliqProd is price times rate over 100 with
            // four, e.g. 10.00 × 1.65 / 100 = 0.165, written "0.1650".
            var vBC = body.TotalAmount.ToString("0.00").Replace(",", ".");
            var vAliqProd = (body.RetailPrice * item.PisOutTax / 100).ToString("0.0000").Replace(",", ".");
            var finalObj = new envCFeCFeInfCFeDetImpostoPIS();
            switch (pisOutCode)
            {
                case 0:
                    throw new ArgumentException($"O artigo '{item.Description}' não possui o PIS preenchido.");
                case (int)FiscalTaxesBrazil.CST01:
                case (int)FiscalTaxesBrazil.CST02:
                case (int)FiscalTaxesBrazil.CST05:
                    // The CST is the code with a leading zero, so 1 becomes "01"; FormatTaxes
                    // turns a 1.65 percent rate into "0.0165".
                    finalObj.PISAliq = new envCFeCFeInfCFeDetImpostoPISPISAliq
                    {
                        CST = $"0{pisOutCode}",
                        vBC = vBC,
                        pPIS = FormatTaxes(item.PisOutTax)
                    };
                    break;
                case (int)FiscalTaxesBrazil.CST03:
                    // Quantity-based group: the quantity with four decimals and the per-unit
                    // amount computed above.
                    finalObj.PISQtde = new envCFeCFeInfCFeDetImpostoPISPISQtde
                    {
                        CST = $"0{pisOutCode}",
                        qBCProd = body.Quantity.ToString("0.0000").Replace(",", "."),
                        vAliqProd = vAliqProd
                    };
                    break;
                case (int)FiscalTaxesBrazil.CST04:
                case (int)FiscalTaxesBrazil.CST06:
                case (int)FiscalTaxesBrazil.CST07:
                case (int)FiscalTaxesBrazil.CST08:
                case (int)FiscalTaxesBrazil.CST09:
                    finalObj.PISNT = new envCFeCFeInfCFeDetImpostoPISPISNT { CST = $"0{pisOutCode}" };
                    break;
                // CST49 and CST99 are written without the leading zero.
                case (int)FiscalTaxesBrazil.CST49:
                    finalObj.PISSN = new envCFeCFeInfCFeDetImpostoPISPISSN { CST = $"{pisOutCode}" };
                    break;
                case (int)FiscalTaxesBrazil.CST99:
                    finalObj.PISOutr = new envCFeCFeInfCFeDetImpostoPISPISOutr
                    {
                        CST = $"{pisOutCode}",
                        qBCProd = body.Quantity.ToString("0.0000").Replace(",", "."),
                        vAliqProd = vAliqProd
                    };
                    break;
                default:
                    break;
            }

            return finalObj;
        }
        /// <summary>
        /// Mirrors GetPIS using the COFINS code and rate, with the same need for TaxesBrazil to be
        /// loaded beforehand and the same handling of code 0 and unlisted codes.
        /// </summary>
        private envCFeCFeInfCFeDetImpostoCOFINS GetCOFINS(ItemBE item, DocumentBodyBE body)
        {
            var cofinsOutCode = GetFiscalTaxesBrazil(item.TaxesBrazil.CofinsOutCode);
            var vBC = body.TotalAmount.ToString("0.00").Replace(",", ".");
            var vAliqProd = (body.RetailPrice * item.CofinsOutTax / 100).ToString("0.0000").Replace(",", ".");
            var finalObj = new envCFeCFeInfCFeDetImpostoCOFINS();
            switch (cofinsOutCode)
            {
                case 0:
                    throw new ArgumentException($"O artigo '{item.Description}' não possui o COFINS preenchido.");
                case (int)FiscalTaxesBrazil.CST01:
                case (int)FiscalTaxesBrazil.CST02:
                case (int)FiscalTaxesBrazil.CST05:
                    finalObj.COFINSAliq = new envCFeCFeInfCFeDetImpostoCOFINSCOFINSAliq
                    {
                        CST = $"0{cofinsOutCode}",
                        vBC = vBC,
                        pCOFINS = FormatTaxes(item.CofinsOutTax)
                    };
                    break;
                case (int)FiscalTaxesBrazil.CST03:
                    finalObj.COFINSQtde = new envCFeCFeInfCFeDetImpostoCOFINSCOFINSQtde
                    {
                        CST = $"0{cofinsOutCode}",
                        qBCProd = body.Quantity.ToString("0.0000").Replace(",", "."),
                        vAliqProd = vAliqProd
                    };
                    break;
                case (int)FiscalTaxesBrazil.CST04:
                case (int)FiscalTaxesBrazil.CST06:
                case (int)FiscalTaxesBrazil.CST07:
                case (int)FiscalTaxesBrazil.CST08:
                case (int)FiscalTaxesBrazil.CST09:
                    finalObj.COFINSNT = new envCFeCFeInfCFeDetImpostoCOFINSCOFINSNT { CST = $"0{cofinsOutCode}" };
                    break;
                case (int)FiscalTaxesBrazil.CST49:
                    finalObj.COFINSSN = new envCFeCFeInfCFeDetImpostoCOFINSCOFINSSN { CST = $"{cofinsOutCode}" };
                    break;
                case (int)FiscalTaxesBrazil.CST99:
                    finalObj.COFINSOutr = new envCFeCFeInfCFeDetImpostoCOFINSCOFINSOutr
                    {
                        CST = $"{cofinsOutCode}",
                        qBCProd = body.Quantity.ToString("0.0000").Replace(",", "."),
                        vAliqProd = vAliqProd
                    };
                    break;
                default:
                    break;
            }

            return finalObj;
        }
        /// <summary>
        /// Adds a service line only when the config puts service on its own item, service tax is
        /// enabled globally and the header has a positive service total. Its position is the count
        /// of non-null lines plus one, so with slots [item 1, null, item 2] it becomes item 3. The
        /// array is replaced by a copy one slot longer with the service line last, which is why it
        /// is passed by ref.
        /// </summary>
        private void AddItemService(ref envCFeCFeInfCFeDet[] dets, DocumentHeaderBE docHeader)
        {
            if (_satConfig.UseItemForService && GlobalVars.GlobalCalculateServiceTax && docHeader.TotalServiceTax > 0)
            {
                int itemCount = dets.Count(x => x != null) + 1;
                var itemServiceDet = GetItemServiceDet(itemCount, docHeader);
                if (itemServiceDet != null)
                {
                    var actual = dets;
                    int currSize = actual.Length;
                    dets = new envCFeCFeInfCFeDet[currSize + 1];

                    for (int i = 0; i < currSize; i++)
                    {
                        dets[i] = actual[i];
                    }

                    dets[currSize] = itemServiceDet;
                }
            }
        }
        /// <summary>
        /// Looks for the item with KeyId "9003" in GlobalListItemBE. Without it, the line is built
        /// from fixed literal codes with zero-rate PIS and COFINS; with it, that item's key, NCM
        /// and CFOP are used and the taxes come from the same builders as sold lines, fed a
        /// one-unit body priced at the service total. Either way the quantity is 1 and the unit
        /// price is the service total, so 12.5 becomes "12.50".
        /// </summary>
        private envCFeCFeInfCFeDet GetItemServiceDet(int position, DocumentHeaderBE docHeader)
        {
            var itemService = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId == "9003");
            envCFeCFeInfCFeDet item;
            if (itemService == null)
            {
                item = new envCFeCFeInfCFeDet
                {
                    nItem = position.ToString(),
                    prod = new envCFeCFeInfCFeDetProd
                    {
                        cProd = "9999",
                        xProd = "TAXA DE SERVICO",
                        NCM = "99",
                        CFOP = "5949",
                        uCom = "UND",
                        qCom = "1.0000",
                        vUnCom = docHeader.TotalServiceTax.ToString("0.00").Replace(",", "."),
                        indRegra = "A"
                    },
                    imposto = new envCFeCFeInfCFeDetImposto
                    {
                        vItem12741 = "1.00",
                        ICMS = new envCFeCFeInfCFeDetImpostoICMS { ICMS40 = new envCFeCFeInfCFeDetImpostoICMSICMS40 { Orig = "0", CST = "40" } },
                        PIS = new envCFeCFeInfCFeDetImpostoPIS
                        {
                            PISOutr = new envCFeCFeInfCFeDetImpostoPISPISOutr
                            {
                                CST = "99",
                                vBC = docHeader.TotalServiceTax.ToString("0.00").Replace(",", "."),
                                pPIS = "0.0000"
                            }
                        },
                        COFINS = new envCFeCFeInfCFeDetImpostoCOFINS
                        {
                            COFINSOutr = new envCFeCFeInfCFeDetImpostoCOFINSCOFINSOutr
                            {
                                CST = "99",
                                qBCProd = "0.0000",
                                vAliqProd = "0.0000"
                            }
                        }
                    }
                };
            }
            else
            {
                item = new envCFeCFeInfCFeDet
                {
                    nItem = position.ToString(),
                    prod = new envCFeCFeInfCFeDetProd
                    {
                        cProd = itemService.KeyId,
                        xProd = "TAXA DE SERVICO",
                        NCM = GetNcmCode(itemService.NcmCode),
                        CFOP = itemService.Cfop.ToString(),
                        uCom = "UND",
                        qCom = "1.0000",
                        vUnCom = docHeader.TotalServiceTax.ToString("0.00").Replace(",", "."),
                        indRegra = "A"
                    },
                    imposto = new envCFeCFeInfCFeDetImposto
                    {
                        vItem12741 = "1.00",
                        ICMS = GetICMS(itemService),

                        // PIS (Código Tributação do PIS)
                        PIS = GetPIS(itemService, new DocumentBodyBE { Quantity = 1, TotalAmount = docHeader.TotalServiceTax, RetailPrice = docHeader.TotalServiceTax }),

                        // COFINS (Código Tributação do COFINS)
                        COFINS = GetCOFINS(itemService, new DocumentBodyBE { Quantity = 1, TotalAmount = docHeader.TotalServiceTax, RetailPrice = docHeader.TotalServiceTax })
                    }
                };
            }
            return item;
        }

        

        /// <summary>
        /// Without a separate service item, service total and discounts are netted into one
        /// subtotal adjustment: service 5 and discounts 8 give -3, written as vDescSubtot "3.00",
        /// and a zero or positive result goes to vAcresSubtot, so "0.00" is written when both are
        /// zero. With a service item, only a positive discount is written and the service charge is
        /// left to AddItemService.
        /// </summary>
        private envCFeCFeInfCFeTotal GetTotal(DocumentHeaderBE docHeader)
        {
            // TOTAL  (Soma dos Itens do Cupom Fiscal)
            var total = new envCFeCFeInfCFeTotal();

            if (!_satConfig.UseItemForService)
            {
                total.DescAcrEntr = new envCFeCFeInfCFeTotalDescAcrEntr();
                var sub = docHeader.TotalServiceTax - docHeader.TotalDiscounts;
                if (sub < 0)
                {
                    sub *= -1;
                    total.DescAcrEntr.vDescSubtot = sub.ToString("0.00").Replace(",", ".");
                }
                else
                {
                    total.DescAcrEntr.vAcresSubtot = sub.ToString("0.00").Replace(",", ".");
                }
            }
            else if (docHeader.TotalDiscounts > 0)
            {
                total.DescAcrEntr = new envCFeCFeInfCFeTotalDescAcrEntr();
                var sub = docHeader.TotalDiscounts;
                total.DescAcrEntr.vDescSubtot = sub.ToString("0.00").Replace(",", ".");
            }

            return total;
        }
        /// <summary>
        /// Change lines and payments with a zero or negative total produce no entry. The change
        /// total is added to every payment whose own PaymentMechanism is "NU": 50 plus a change
        /// line of 10 gives "60.00". cMP is derived separately, from the payment type looked up by
        /// id.
        /// </summary>
        private envCFeCFeInfCFePgto GetPgto(List<InvoicePaymentDetailsBE> invoicePayments)
        {
            // PAGAMENTO
            var pagamento = new envCFeCFeInfCFePgto();
            // Find returns the first change line or null; with none, every payment keeps its own
            // total.
            var changePayment = invoicePayments.Find(l => l.IsChange);
            var paymentList = new List<envCFeCFeInfCFePgtoMP>();
            foreach (var invoicePayment in invoicePayments.FindAll(l => !l.IsChange && l.Total > 0))
            {
                if (changePayment != null && invoicePayment.PaymentMechanism == "NU")
                {
                    var amount = (invoicePayment.Total + changePayment.Total).ToString("0.00").Replace(",", ".");
                    paymentList.Add(new envCFeCFeInfCFePgtoMP { cMP = CreatePayment(invoicePayment.PaymentTypeId), vMP = amount });
                }
                else
                {
                    paymentList.Add(new envCFeCFeInfCFePgtoMP { cMP = CreatePayment(invoicePayment.PaymentTypeId), vMP = invoicePayment.Total.ToString("0.00").Replace(",", ".") });
                }
            }
            pagamento.MP = paymentList.ToArray();
            return pagamento;
        }

        /// <summary>
        /// Strips dots, dashes and slashes, so an 18-character formatted value becomes 14 digits.
        /// </summary>
        private string CleanCNPJ(string original)
        {
            return original.Replace(".", "").Replace("-", "").Replace("/", "");
        }
        /// <summary>
        /// A VAT longer than 11 characters once punctuation is removed is treated as a CNPJ, and anything else as a CPF;
        /// "999999990" counts as no customer.
        /// </summary>
        private void GetEntityData(DocumentHeaderBE docHeader, ref string ClienteCnpj, ref string ClienteCpf)
        {
            if (!string.IsNullOrEmpty(docHeader.EntityVat) && !docHeader.EntityVat.Equals("999999990"))
            {
                var cnpj = CleanCNPJ(docHeader.EntityVat);
                // Length after cleaning decides: 14 digits go to CNPJ, 11 to CPF.
                if (cnpj.Length > 11)
                {
                    ClienteCnpj = cnpj;
                }
                else
                {
                    // This path strips only dots and dashes, not slashes, so it can differ from
                    // the string CleanCNPJ produced.
                    var limpo = docHeader.EntityVat.Replace(".", "");
                    limpo = limpo.Replace("-", "");
                    ClienteCpf = limpo;
                }
            }
        }
        /// <summary>
        /// Turns a percentage into a fraction with four decimals: 1.65 becomes "0.0165".
        /// </summary>
        private string FormatTaxes(decimal pisOutTax, string stringFormat = "0.0000")
        {
            return (pisOutTax / 100).ToString(stringFormat).Replace(",", ".");
        }
        /// <summary>
        /// Creates a new provider per call; a missing record yields 0, which GetPIS and GetCOFINS
        /// treat as unfilled.
        /// </summary>
        private int GetFiscalTaxesBrazil(int id)
        {
            var fiscalTaxesBrazil = new FiscalTaxesBrazilProvider().Get(id);
            if (fiscalTaxesBrazil == null)
            {
                return 0;
            }

            return fiscalTaxesBrazil.Code;
        }
        /// <summary>
        /// Maps the payment type's mechanism to a two-digit code, with "99" for any other
        /// mechanism.
        /// </summary>
        private string CreatePayment(int paymentTypeId)
        {
            var paymentType = GlobalVars.GlobalListPaymentType.Find(l => l.Id == paymentTypeId);
            var paymentMechanism = paymentType.PaymentMechanism;

            if (paymentMechanism == "NU") return "01";
            if (paymentMechanism == "CH") return "02";
            if (paymentMechanism == "CC") return "03";
            if (paymentMechanism == "CD") return "04";

            return "99";
        }

        /// <summary>
        /// A zero NCM falls back to a fixed default; other codes are left-padded with zeros to
        /// eight digits, so 1234567 becomes "01234567".
        /// </summary>
        protected string GetNcmCode(int code)
        {
            if (code == 0)
            {
                return "47061000";
            }

            return code.ToString().PadLeft(8, '0');
        }
    }
}
