/*
 * Builds the SAT coupon request object (envCFe) from a document header, its lines, its payment
 * entries and the SAT configuration. There are two entry points that run the same steps in the
 * same order. First the identification and emitter blocks, then the customer block from
 * GetEntityData, then the product lines, an optional service-charge line, the subtotal adjustment
 * and finally the payments. SimpleFill writes a reduced set of fields. Fill also writes batch,
 * environment, serial, date and address fields and the per-line totals. Line taxes come from the
 * ICMS, PIS and COFINS overloads, which turn the item's stored positions into codes through
 * database lookups. Items are read from GlobalVars.GlobalListItemBE and payment types from
 * GlobalVars.GlobalListPaymentType, so both lists must be loaded first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Utils;
using Signature = RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4.SignatureType;

namespace RalnoRa.Entities.Brazil.SAT.XMLModels
{
    /// <summary>
    /// Holds no state of its own. Every builder creates fresh objects and reads only its arguments,
    /// GlobalVars and the fiscal tax table.
    /// </summary>
    public static class SatXmlHelper
    {

        /// <summary>
        /// The receiver is never read: a new envCFe is built and returned, so callers must keep the
        /// return value rather than expect the instance they called on to change.
        /// </summary>
        public static envCFe SimpleFill(this envCFe xml, DocumentHeaderBE docHeader, List<DocumentBodyBE> listDocBodys, SatConfigBE satConfig, int sessionNumber)
        {
            xml = new envCFe();

            // The batch always holds exactly one coupon, and every later step writes through
            // LoteCFe[0].
            xml.LoteCFe = new CFe[] { new CFe()};

            // numeroCaixa is the terminal id padded to three digits, so TerminalId 7 becomes
            // "007".
            xml.LoteCFe[0].infCFe = new InfCFe()
            {
                versaoDadosEnt = "0.08",
                ide = new envCFeCFeInfCFeIde()
                {
                    CNPJ = satConfig.CompanyCnpj,
                    signAC = satConfig.CompanyName,
                    numeroCaixa = satConfig.TerminalId.ToString("000")
                },
                emit = new envCFeCFeInfCFeEmit()
                {
                    CNPJ = satConfig.ClientCnpj,
                    IE = satConfig.ClientIe,
                    indRatISSQN = "N"
                }
            };
            // The customer block is created even when no customer data follows, so the coupon
            // always carries a dest element, possibly empty.
            xml.LoteCFe[0].infCFe.dest = new envCFeCFeInfCFeDest();

            string ClienteCnpj = string.Empty;
            string ClienteCpf = string.Empty;
            // GetEntityData fills at most one of the two strings, so a coupon never gets both CNPJ
            // and CPF.
            GetEntityData(docHeader, ref ClienteCnpj, ref ClienteCpf);

            // The customer name is written only alongside a document number; a name with no CNPJ
            // or CPF is dropped.
            if (!string.IsNullOrWhiteSpace(docHeader.EntityDescription) && (!string.IsNullOrWhiteSpace(ClienteCpf) || !string.IsNullOrWhiteSpace(ClienteCnpj)))
                xml.LoteCFe[0].infCFe.dest.xNome = docHeader.EntityDescription;
            if (!string.IsNullOrWhiteSpace(ClienteCnpj))
                xml.LoteCFe[0].infCFe.dest.CNPJ = ClienteCnpj;
            if (!string.IsNullOrWhiteSpace(ClienteCpf))
                xml.LoteCFe[0].infCFe.dest.CPF = ClienteCpf;

            // FillSimple leaves a null slot for every line whose RetailPrice is zero or less, so
            // this array can hold nulls in those positions.
            xml.LoteCFe[0].infCFe.det = FillSimple(new envCFeCFeInfCFeDet[listDocBodys.Count], listDocBodys, satConfig);

            // The service charge becomes a product line only when the configuration asks for it.
            // In that case the total block (see Fill for the total) carries only the discount.
            if (satConfig.UseItemForService)
            {
                envCFeCFeInfCFeDet serviceDet = GenerateItemServiceDet(docHeader, listDocBodys);
                if (serviceDet != null)
                {
                    // Arrays have a fixed size, so the lines are copied into an array one longer
                    // and the service line goes in the last slot: with 3 product lines it lands at
                    // index 3.
                    envCFeCFeInfCFeDet[] tempDet = xml.LoteCFe[0].infCFe.det;
                    int detSize = tempDet.Length;
                    xml.LoteCFe[0].infCFe.det = new envCFeCFeInfCFeDet[detSize + 1];
                    for (int i = 0; i < detSize; i++)
                        xml.LoteCFe[0].infCFe.det[i] = tempDet[i];

                    xml.LoteCFe[0].infCFe.det[detSize] = serviceDet;
                }
            }

            // Must run with the same satConfig as the service-line check above, because both read
            // UseItemForService to decide where the service charge is counted.
            xml.LoteCFe[0].infCFe.total = Fill(new envCFeCFeInfCFeTotal(), docHeader, satConfig);

            // Unlike the Fill overload used by the full builder, FillSimple sets no change amount
            // (vTroco).
            xml.LoteCFe[0].infCFe.pgto = FillSimple(new envCFeCFeInfCFePgto(), docHeader.InvoicePaymentDetailsList);

            return xml;
        }

        /// <summary>
        /// Full builder. The receiver is replaced by a new envCFe, as in SimpleFill. The steps and
        /// their order mirror SimpleFill, plus extra batch and emitter fields.
        /// </summary>
        public static envCFe Fill(this envCFe xml, DocumentHeaderBE docHeader, List<DocumentBodyBE> listDocBodys, SatConfigBE satConfig, int sessionNumber)
        {
            try
            {
                xml = new envCFe();
                xml.versao = "0.08";
                // The environment flag is "2" while a debugger is attached and "1" otherwise. The
                // ide block repeats the same test, so both fields agree for a given run.
                xml.tpAmb = System.Diagnostics.Debugger.IsAttached ? "2" : "1";
                xml.idLote = "0";
                xml.cUF = "00";

                xml.LoteCFe = new CFe[] { new CFe() };

                xml.LoteCFe[0].infCFe = new InfCFe()
                {
                    versao = "0.08",
                    versaoDadosEnt = "0.08",
                    versaoSB = "010100",
                    Id = "CFe45678901234567891234567980123456789012345678"
                };
                // cNF pads the session number to six digits (42 becomes "000042"). A serial of any
                // length other than 9 is parsed as an int and zero-padded, so "12345" becomes
                // "000012345". A non-numeric serial makes Convert.ToInt32 throw a FormatException,
                // and one beyond int range throws an OverflowException.
                xml.LoteCFe[0].infCFe.ide = new envCFeCFeInfCFeIde()
                    {
                        cUF = "35",
                        cNF = sessionNumber.ToString("000000"),
                        mod = "59", // 59 - SAT
                        nserieSAT = (satConfig.NumSerie.Length != 9) ? Convert.ToInt32(satConfig.NumSerie).ToString("D9") : satConfig.NumSerie,
                        nCFe = docHeader.Number.ToString("000000"),
                        dEmi = DateTime.Now.ToString("yyyyMMdd"),
                        hEmi = DateTime.Now.ToString("HHmmss"),
                        cDV = "3",
                        tpAmb = System.Diagnostics.Debugger.IsAttached ? "2" : "1",
                        CNPJ = satConfig.CompanyCnpj,
                        signAC = satConfig.CompanyName,
                        assinaturaQRCODE = "X8xRJbFdPZQaZVY7I3yyIZV51RZ2BkAqmkEsHsbpK6E4HggxJtfsVxXkDBjoG3Of0937uS+6k7P81UkvaMotTA+Bj5Eo8S6edtsyKVjqQn5rzUM/88/1+CFOv3JJFYbZ3J32udd1lVHDBftQXwHGsw/E6dk/LrxXVVY7rNwVJEO7m1q71lygjJb2RND6WXOx5JAQwjG9Xtv+ED1dwY4SNQvftEAzn7wHC+Eq08J1jdPEnfPXuROT7BB813bpzWnM/TrGPoxrPagYZpVSRVjT4d1VhfZQPUOXVYzfg1L5JVT+gYjdq8aVQsaGByzb8ZsLe69Q3wGt5Ke2unqmCMw4YA==",
                        numeroCaixa = satConfig.TerminalId.ToString("000")
                    };
                // Each name and address text is cut to its first 60 characters. These static
                // values must be non-null, since Length is read before the check.
                xml.LoteCFe[0].infCFe.emit = new envCFeCFeInfCFeEmit()
                    {
                        CNPJ = satConfig.ClientCnpj,
                        xNome = (SolroMex.ClientFiscalName.Length > 60) ? SolroMex.ClientFiscalName.Substring(0, 60) : SolroMex.ClientFiscalName,
                        xFant = (SolroMex.ClientComercialName.Length > 60) ? SolroMex.ClientComercialName.Substring(0, 60) : SolroMex.ClientComercialName,
                        enderEmit = new envCFeCFeInfCFeEmitEnderEmit()
                        {
                            xLgr = (SolroMex.ClientAddress.Length > 60) ? SolroMex.ClientAddress.Substring(0, 60) : SolroMex.ClientAddress,
                            xBairro = (SolroMex.ClientCity.Length > 60) ? SolroMex.ClientCity.Substring(0, 60) : SolroMex.ClientCity,
                            xMun = (SolroMex.ClientState.Length > 60) ? SolroMex.ClientState.Substring(0, 60) : SolroMex.ClientState,
                            CEP = "00000000"
                        },
                        IE = satConfig.ClientIe,
                        indRatISSQN = "N"
                    };

                // Customer data follows the same rules as in SimpleFill: at most one of CNPJ or
                // CPF, and the name only when one of them is present.
                xml.LoteCFe[0].infCFe.dest = new envCFeCFeInfCFeDest();

                string ClienteCnpj = string.Empty;
                string ClienteCpf = string.Empty;
                GetEntityData(docHeader, ref ClienteCnpj, ref ClienteCpf);

                if (!string.IsNullOrWhiteSpace(docHeader.EntityDescription) && (!string.IsNullOrWhiteSpace(ClienteCpf) || !string.IsNullOrWhiteSpace(ClienteCnpj)))
                    xml.LoteCFe[0].infCFe.dest.xNome = docHeader.EntityDescription;
                if (!string.IsNullOrWhiteSpace(ClienteCnpj))
                    xml.LoteCFe[0].infCFe.dest.CNPJ = ClienteCnpj;
                if (!string.IsNullOrWhiteSpace(ClienteCpf))
                    xml.LoteCFe[0].infCFe.dest.CPF = ClienteCpf;

                // This line builder emits every body line, zero-priced ones included, numbered 1
                // to n. It also writes vProd and vItem, which FillSimple does not.
                xml.LoteCFe[0].infCFe.det = Fill(new envCFeCFeInfCFeDet[listDocBodys.Count], listDocBodys);

                if (satConfig.UseItemForService)
                {
                    // The service line is numbered Count + 1, so it follows the product lines
                    // directly, because this builder leaves no gaps.
                    envCFeCFeInfCFeDet serviceDet = GenerateItemServiceDet(docHeader, listDocBodys);
                    if (serviceDet != null)
                    {
                        envCFeCFeInfCFeDet[] tempDet = xml.LoteCFe[0].infCFe.det;
                        int detSize = tempDet.Length;
                        xml.LoteCFe[0].infCFe.det = new envCFeCFeInfCFeDet[detSize + 1];
                        for (int i = 0; i < detSize; i++)
                            xml.LoteCFe[0].infCFe.det[i] = tempDet[i];

                        xml.LoteCFe[0].infCFe.det[detSize] = serviceDet;
                    }
                }

                xml.LoteCFe[0].infCFe.total = Fill(new envCFeCFeInfCFeTotal(), docHeader, satConfig);

                // This payment builder also writes vTroco, the change amount.
                xml.LoteCFe[0].infCFe.pgto = Fill(new envCFeCFeInfCFePgto(), docHeader.InvoicePaymentDetailsList);

                xml.nSeg = "0";
                xml.dhEnvio = "20190101000000";
                // Same padding rule as nserieSAT in the ide block, so both serial fields carry the
                // same nine-character value.
                xml.nserieSAT = (satConfig.NumSerie.Length != 9) ? Convert.ToInt32(satConfig.NumSerie).ToString("D9") : satConfig.NumSerie;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return xml;
        }

        /// <summary>
        /// Gera item de serviço para o CFe. A quantidade do item foi definida como 1.
        /// </summary>
        /// <param name="docHeader">Informações da fatura</param>
        /// <param name="listDocBodys">Lista de itens</param>
        /// <returns>Item com taxa de serviço</returns>
        private static envCFeCFeInfCFeDet GenerateItemServiceDet(DocumentHeaderBE docHeader, List<DocumentBodyBE> listDocBodys)
        {
            // Looks up a configured item record by the fixed key to supply the fiscal codes for
            // the service-charge line.
            ItemBE item = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId == "9003");
            envCFeCFeInfCFeDet det = null;

            // With no configured item, fixed codes are used: ICMS group 40, plus PIS and COFINS
            // "Outr" with CST 99 and zero rates.
            if (item == null || item == null)
            {
                // Quantity is fixed at 1, so the unit value equals the whole charge. The charge is
                // written with two decimals and any comma turned into a dot, so 12.5 becomes
                // "12.50" in any culture. Both branches assign det, so a normal return is never
                // null.
                det = new envCFeCFeInfCFeDet()
                {
                    nItem = (listDocBodys.Count + 1).ToString(),
                    prod = new envCFeCFeInfCFeDetProd()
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
                    imposto = new envCFeCFeInfCFeDetImposto()
                    {
                        vItem12741 = "1.00",
                        ICMS = new envCFeCFeInfCFeDetImpostoICMS()
                        {
                            ICMS40 = new envCFeCFeInfCFeDetImpostoICMSICMS40()
                            {
                                Orig = "0",
                                CST = "40"
                            }
                        },
                        PIS = new envCFeCFeInfCFeDetImpostoPIS()
                        {
                            PISOutr = new envCFeCFeInfCFeDetImpostoPISPISOutr()
                            {
                                CST = "99",
                                vBC = docHeader.TotalServiceTax.ToString("0.00").Replace(",", "."),
                                pPIS = "0.0000",
                            }
                        },
                        COFINS = new envCFeCFeInfCFeDetImpostoCOFINS()
                        {
                            COFINSOutr = new envCFeCFeInfCFeDetImpostoCOFINSCOFINSOutr()
                            {
                                CST = "99",
                                qBCProd = "0.0000",
                                vAliqProd = "0.0000",
                            }
                        }
                    }
                };
            }
            else
            {
                det = new envCFeCFeInfCFeDet()
                    {
                        nItem = (listDocBodys.Count + 1).ToString(),
                        prod = new envCFeCFeInfCFeDetProd()
                        {
                            cProd = item.KeyId,
                            xProd = "TAXA DE SERVICO",
                            NCM = GetNcmCode(item.NcmCode),
                            CFOP = item.Cfop.ToString(),
                            uCom = "UND",
                            qCom = "1.0000",
                            vUnCom = docHeader.TotalServiceTax.ToString("0.00").Replace(",", "."),
                            indRegra = "A"
                        },
                        imposto = new envCFeCFeInfCFeDetImposto()
                        {
                            vItem12741 = "1.00",
                            ICMS = new envCFeCFeInfCFeDetImpostoICMS().Fill(item),
                            PIS = new envCFeCFeInfCFeDetImpostoPIS().Fill(item, new DocumentBodyBE() { Quantity = 1, TotalAmount = docHeader.TotalServiceTax, RetailPrice = docHeader.TotalServiceTax }),
                            COFINS = new envCFeCFeInfCFeDetImpostoCOFINS().Fill(item, new DocumentBodyBE() { Quantity = 1, TotalAmount = docHeader.TotalServiceTax, RetailPrice = docHeader.TotalServiceTax })
                        }
                    };
            }

            return det;
        }

        /// <summary>
        /// Reduced line builder. The passed array is replaced by one sized to the list. Lines
        /// priced at zero or less keep their slot as null and do not consume a number. For prices
        /// 5, 0, 3 the result is [nItem 1, null, nItem 2].
        /// </summary>
        private static envCFeCFeInfCFeDet[] FillSimple(this envCFeCFeInfCFeDet[] xml, List<DocumentBodyBE> listDocBodys, SatConfigBE satConfig)
        {
            try
            {
                int item = 1;
                xml = new envCFeCFeInfCFeDet[listDocBodys.Count];
                for (int j = 0; j < listDocBodys.Count; j++)
                {
                    DocumentBodyBE body = listDocBodys[j];
                    if (body.RetailPrice <= 0)
                        continue;
                    // SingleOrDefault throws an InvalidOperationException if two items share the
                    // key. If no item matches, itemBody is null and reading NcmCode below throws,
                    // so every line's item must exist in the global list.
                    ItemBE itemBody = (from l in GlobalVars.GlobalListItemBE
                                       where l.KeyId == body.ItemKeyId
                                       select l).SingleOrDefault();
                    // The description goes through StringUtils.GetClearString here, unlike the
                    // full builder. Quantity gets four decimals and unit price two, with commas
                    // turned into dots.
                    xml[j] = new envCFeCFeInfCFeDet()
                    {
                        nItem = item.ToString(),
                        prod = new envCFeCFeInfCFeDetProd()
                        {
                            cProd = body.ItemKeyId,
                            xProd = StringUtils.GetClearString(body.ItemDescription, true),
                            NCM = GetNcmCode(itemBody.NcmCode),
                            CFOP = itemBody.Cfop.ToString(),
                            uCom = "UND",
                            qCom = body.Quantity.ToString("0.0000").Replace(",", "."),
                            vUnCom = body.RetailPrice.ToString("0.00").Replace(",", "."),
                            indRegra = "A"
                        },
                        imposto = new envCFeCFeInfCFeDetImposto()
                        {
                            vItem12741 = "1.00",
                            ICMS = new envCFeCFeInfCFeDetImpostoICMS().Fill(itemBody),
                            PIS = new envCFeCFeInfCFeDetImpostoPIS().Fill(itemBody, body),
                            COFINS = new envCFeCFeInfCFeDetImpostoCOFINS().Fill(itemBody, body)
                        }
                    };

                    // vDesc is written only when Discount is non-empty and not "0". The value
                    // written comes from TotalDiscounts.
                    if (!string.IsNullOrEmpty(body.Discount) && body.Discount != "0")
                    {
                        decimal discount = Convert.ToDecimal(body.Discount);
                        xml[j].prod.vDesc = body.TotalDiscounts.ToString("0.00").Replace(",",".");
                    }

                    // The counter advances only for lines actually written, which keeps the nItem
                    // values consecutive despite skipped slots.
                    item++;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return xml;
        }

        private static envCFeCFeInfCFeDet[] Fill(this envCFeCFeInfCFeDet[] xml, List<DocumentBodyBE> listDocBodys)
        {
            try {
                int item = 1;
                xml = new envCFeCFeInfCFeDet[listDocBodys.Count];
                for (int j = 0; j < listDocBodys.Count; j++)
                {
                    DocumentBodyBE body = listDocBodys[j];
                    // Same lookup rule as FillSimple: exactly one matching item is expected, and
                    // none or several fails.
                    ItemBE itemBody = (from l in GlobalVars.GlobalListItemBE
                                       where l.KeyId == body.ItemKeyId
                                       select l).SingleOrDefault();
                    // vProd comes from the line's TotalAmount, while vUnCom and vItem both come
                    // from RetailPrice.
                    xml[j] = new envCFeCFeInfCFeDet()
                    {
                        nItem = item.ToString(),
                        prod = new envCFeCFeInfCFeDetProd()
                        {
                            cProd = body.ItemKeyId,
                            xProd = body.ItemDescription,
                            NCM = GetNcmCode(itemBody.NcmCode),
                            CFOP = itemBody.Cfop.ToString(),
                            uCom = "UND",
                            qCom = body.Quantity.ToString("0.0000").Replace(",", "."),
                            vUnCom = body.RetailPrice.ToString("0.00").Replace(",", "."),
                            vProd = body.TotalAmount.ToString("0.00").Replace(",", "."),
                            indRegra = "A",
                            vItem = body.RetailPrice.ToString("0.00").Replace(",", ".")
                        },
                        imposto = new envCFeCFeInfCFeDetImposto()
                        {
                            vItem12741 = "1.00",
                            ICMS = new envCFeCFeInfCFeDetImpostoICMS().Fill(itemBody),
                            PIS = new envCFeCFeInfCFeDetImpostoPIS().Fill(itemBody, body),
                            COFINS = new envCFeCFeInfCFeDetImpostoCOFINS().Fill(itemBody, body)
                        }
                    };
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return xml;
        }

        /// <summary>
        /// Maps the item's 1-based ICMS position to a code and builds exactly one ICMS group. The
        /// unset marker -1 is rejected before any database lookup.
        /// </summary>
        private static envCFeCFeInfCFeDetImpostoICMS Fill(this envCFeCFeInfCFeDetImpostoICMS xml, ItemBE item)
        {
            if (item.IcmsCode == -1)
                throw new Exception("O artigo '" + item.Description + "' não possui o ICMS preenchido.");

            xml = new envCFeCFeInfCFeDetImpostoICMS();

            // GetIcmsValue returns -1 for a position outside the table, and that value falls to
            // the default case and throws.
            int icmsValue = SatXmlHelper.GetIcmsValue(item.IcmsCode);
            // Codes fall into four shapes: 0, 20 and 90 with a rate; 40, 41 and 60 without; 102,
            // 300, 400 and 500 as CSOSN without a rate; and 900 as CSOSN with a rate. Origin is
            // always "0".
            switch (icmsValue)
            {
                case 0:
                case 20:
                case 90:
                    // Code 0 is written as "00" and the others as they are (20 becomes "20"). The
                    // rate has two decimals, so 18 becomes "18.00".
                    xml.ICMS00 = new envCFeCFeInfCFeDetImpostoICMSICMS00()
                    {
                        Orig = "0",
                        CST = (icmsValue == 0) ? "00" : icmsValue.ToString(),
                        pICMS = item.IcmsTax.ToString("0.00").Replace(",", ".")
                    };
                    break;
                case 40:
                case 41:
                case 60:
                    // Two-digit formatting gives 40 as "40". All three codes in this group already
                    // have two digits.
                    xml.ICMS40 = new envCFeCFeInfCFeDetImpostoICMSICMS40()
                    {
                        Orig = "0",
                        CST = icmsValue.ToString("00")
                    };
                    break;
                case 102:
                case 300:
                case 400:
                case 500:
                    // Three-digit formatting gives 102 as "102". This group carries no rate.
                    xml.ICMSSN102 = new envCFeCFeInfCFeDetImpostoICMSICMSSN102()
                    {
                        Orig = "0",
                        CSOSN = icmsValue.ToString("000")
                    };
                    break;
                case 900:
                    xml.ICMSSN900 = new envCFeCFeInfCFeDetImpostoICMSICMSSN900()
                    {
                        Orig = "0",
                        CSOSN = icmsValue.ToString("000"),
                        pICMS = item.IcmsTax.ToString("0.00").Replace(",", ".")
                    };
                    break;
                default:
                    throw new Exception("O artigo '" + item.Description + "' não possui o ICMS válido.");
            }

            return xml;
        }

        /// <summary>
        /// Maps the item's 1-based PIS position to a code, then builds one PIS group.
        /// vitemQuantidade holds the line's TotalAmount, and vitemPrecoUnitario is the per-unit
        /// tax: RetailPrice 10 at 1.65 gives 0.165, written "0.1650". Codes not listed in the
        /// switch return an object with no group set.
        /// </summary>
        private static envCFeCFeInfCFeDetImpostoPIS Fill(this envCFeCFeInfCFeDetImpostoPIS xml, ItemBE item, DocumentBodyBE body)
        {
            int pisValue = SatXmlHelper.GetPisValue(item.PisOutCode);
            string vitemQuantidade = body.TotalAmount.ToString("0.00").Replace(",", ".");
            string vitemPrecoUnitario = (body.RetailPrice * item.PisOutTax / 100).ToString("0.0000").Replace(",", ".");
            xml = new envCFeCFeInfCFeDetImpostoPIS();

            switch (pisValue)
            {
                // GetPisValue returns 0 for a position outside the table, so an unset or
                // out-of-range PisOutCode ends here.
                case 0:
                    throw new Exception("O artigo '" + item.Description + "' não possui o PIS preenchido.");
                case 1:
                case 2:
                case 5:
                    // Single-digit codes get a leading zero (1 becomes "01"). The rate is passed
                    // as a fraction by FormatTaxes, so 1.65 becomes "0.0165".
                    xml.PISAliq = new envCFeCFeInfCFeDetImpostoPISPISAliq()
                    {
                        CST = "0" + pisValue.ToString(),
                        vBC = vitemQuantidade,
                        pPIS = FormatTaxes(item.PisOutTax)
                    };
                    break;
                case 3:
                    // Quantity-based group: quantity with four decimals and the per-unit tax
                    // computed above.
                    xml.PISQtde = new envCFeCFeInfCFeDetImpostoPISPISQtde()
                    {
                        CST = "0" + pisValue.ToString(),
                        qBCProd = body.Quantity.ToString("0.0000").Replace(",", "."),
                        vAliqProd = vitemPrecoUnitario
                    };
                    break;
                case 4:
                case 6:
                case 7:
                case 8:
                case 9:
                    xml.PISNT = new envCFeCFeInfCFeDetImpostoPISPISNT()
                    {
                        CST = "0" + pisValue.ToString()
                    };
                    break;
                case 49:
                    // Codes 49 and 99 already have two digits, so no zero is prefixed.
                    xml.PISSN = new envCFeCFeInfCFeDetImpostoPISPISSN()
                    {
                        CST = pisValue.ToString()
                    };
                    break;
                case 99:
                    xml.PISOutr = new envCFeCFeInfCFeDetImpostoPISPISOutr()
                    {
                        CST = pisValue.ToString(),
                        qBCProd = body.Quantity.ToString("0.0000").Replace(",", "."),
                        vAliqProd = vitemPrecoUnitario
                    };
                    break;
            }

            return xml;
        }

        /// <summary>
        /// Same mapping as the PIS overload, applied to COFINS fields. Here the receiver is not
        /// replaced, so the group is set on the instance passed in, which callers create fresh.
        /// RetailPrice 10 at 7.6 gives a per-unit value of "0.7600".
        /// </summary>
        private static envCFeCFeInfCFeDetImpostoCOFINS Fill(this envCFeCFeInfCFeDetImpostoCOFINS xml, ItemBE item, DocumentBodyBE body)
        {
            int cofinsValue = SatXmlHelper.GetCofinsValue(item.CofinsOutCode);
            string vitemQuantidade = body.TotalAmount.ToString("0.00").Replace(",", ".");
            string vitemPrecoUnitario = (body.RetailPrice * item.CofinsOutTax / 100).ToString("0.0000").Replace(",", ".");
            switch (cofinsValue)
            {
                // GetCofinsValue returns 0 for a position outside the table, so a missing COFINS
                // setup throws here.
                case 0:
                    throw new Exception("O artigo '" + item.Description + "' não possui o COFINS preenchido.");
                case 1:
                case 2:
                case 5:
                    // The rate goes through FormatTaxes, so 7.6 is written "0.0760", and the base
                    // is the line's TotalAmount.
                    xml.COFINSAliq = new envCFeCFeInfCFeDetImpostoCOFINSCOFINSAliq()
                    {
                        CST = "0" + cofinsValue.ToString(),
                        vBC = vitemQuantidade,
                        pCOFINS = FormatTaxes(item.CofinsOutTax)
                    };
                    break;
                case 3:
                    xml.COFINSQtde = new envCFeCFeInfCFeDetImpostoCOFINSCOFINSQtde()
                    {
                        CST = "0" + cofinsValue.ToString(),
                        qBCProd = body.Quantity.ToString("0.0000").Replace(",", "."),
                        vAliqProd = vitemPrecoUnitario
                    };
                    break;
                case 4:
                case 6:
                case 7:
                case 8:
                case 9:
                    xml.COFINSNT = new envCFeCFeInfCFeDetImpostoCOFINSCOFINSNT()
                    {
                        CST = "0" + cofinsValue.ToString()

                    };
                    break;
                case 49:
                    xml.COFINSSN = new envCFeCFeInfCFeDetImpostoCOFINSCOFINSSN()
                    {
                        CST = cofinsValue.ToString()
                    };
                    break;
                case 99:
                    xml.COFINSOutr = new envCFeCFeInfCFeDetImpostoCOFINSCOFINSOutr()
                    {
                        CST = cofinsValue.ToString(),
                        qBCProd = body.Quantity.ToString("0.0000").Replace(",", "."),
                        vAliqProd = vitemPrecoUnitario
                    };
                    break;
            }

            return xml;
        }

        /// <summary>
        /// Only the subtotal discount or surcharge block is filled. With UseItemForService set, the
        /// block carries only the document discount.
        /// </summary>
        private static envCFeCFeInfCFeTotal Fill(this envCFeCFeInfCFeTotal xml, DocumentHeaderBE docHeader, SatConfigBE satConfig)
        {
            // DescAcrEntr is always created, so the adjustment element exists even when neither
            // value is set.
            xml = new envCFeCFeInfCFeTotal()
            {
                DescAcrEntr = new envCFeCFeInfCFeTotalDescAcrEntr()                
            };

            // When the service charge is sent as its own line, the subtotal adjustment holds only
            // the discount so the charge is not counted twice.
            if (satConfig.UseItemForService)
            {
                // With no document discount the adjustment block stays empty.
                if (docHeader.TotalDiscounts > 0)
                    xml.DescAcrEntr.vDescSubtot = docHeader.TotalDiscounts.ToString("0.00").Replace(",", ".");
            }
            else
            {
                // The service charge and the discounts are netted into one value. Service 5 with
                // discount 8 gives -3, written as vDescSubtot "3.00". Service 5 with discount 2
                // gives vAcresSubtot "3.00". When both are zero, vAcresSubtot "0.00" is written.
                decimal discountService = docHeader.TotalServiceTax - docHeader.TotalDiscounts;
                if (discountService < 0)
                {
                    discountService = discountService * decimal.MinusOne;
                    xml.DescAcrEntr.vDescSubtot = discountService.ToString("0.00").Replace(",", ".");
                }
                else
                {
                    xml.DescAcrEntr.vAcresSubtot = discountService.ToString("0.00").Replace(",", ".");
                }
            }

            return xml;
        }

        /// <summary>
        /// The receiver is ignored and a new payment block is returned. Only entries that are not
        /// change and have a positive total become payment lines, in list order.
        /// </summary>
        private static envCFeCFeInfCFePgto Fill(this envCFeCFeInfCFePgto xml, List<InvoicePaymentDetailsBE> invoicePayments)
        {
            #region Pagamentos
            envCFeCFeInfCFePgto MPs = new envCFeCFeInfCFePgto();

            InvoicePaymentDetailsBE Payment;

            // Find returns the first entry flagged as change; any later change entries are not
            // used.
            InvoicePaymentDetailsBE change = invoicePayments.Find(l => l.IsChange);
            List<envCFeCFeInfCFePgtoMP> listPayments = new List<envCFeCFeInfCFePgtoMP>();

            string sTotalPayment = string.Empty;

            foreach (InvoicePaymentDetailsBE pag in (invoicePayments.FindAll(l => !l.IsChange && l.Total > 0)))
            {
                Payment = pag;
                // A payment whose mechanism is "NU" absorbs the change when change exists. Paying
                // 50 with 7 change writes vMP "57.00", and vTroco below is "7.00".
                if (change != null && Payment.PaymentMechanism == "NU")
                {
                    sTotalPayment = (Payment.Total + change.Total).ToString("0.00").Replace(",", ".");
                    listPayments.Add(new envCFeCFeInfCFePgtoMP()
                    {
                        cMP = CreatePayment(Payment.PaymentTypeId),
                        vMP = sTotalPayment
                    });
                }
                else
                {
                    listPayments.Add(new envCFeCFeInfCFePgtoMP()
                    {
                        cMP = CreatePayment(Payment.PaymentTypeId),
                        vMP = Payment.Total.ToString("0.00").Replace(",", ".")
                    });
                }
            }
            MPs.MP = listPayments.ToArray();
            // Without a change entry the change amount is written as "0.00".
            MPs.vTroco = change != null ? change.Total.ToString("0.00").Replace(",", ".") : "0.00";
            #endregion

            return MPs;
        }

        /// <summary>
        /// Same payment lines as Fill, with the same change handling, but the returned block has no
        /// vTroco set.
        /// </summary>
        private static envCFeCFeInfCFePgto FillSimple(this envCFeCFeInfCFePgto xml, List<InvoicePaymentDetailsBE> invoicePayments)
        {
            #region Pagamentos
            envCFeCFeInfCFePgto MPs = new envCFeCFeInfCFePgto();

            InvoicePaymentDetailsBE Payment;

            InvoicePaymentDetailsBE change = invoicePayments.Find(l => l.IsChange);
            List<envCFeCFeInfCFePgtoMP> listPayments = new List<envCFeCFeInfCFePgtoMP>();

            string sTotalPayment = string.Empty;

            foreach (InvoicePaymentDetailsBE pag in (invoicePayments.FindAll(l => !l.IsChange && l.Total > 0)))
            {
                Payment = pag;
                if (change != null && Payment.PaymentMechanism == "NU")
                {
                    sTotalPayment = (Payment.Total + change.Total).ToString("0.00").Replace(",", ".");
                    listPayments.Add(new envCFeCFeInfCFePgtoMP()
                    {
                        cMP = CreatePayment(Payment.PaymentTypeId),
                        vMP = sTotalPayment
                    });
                }
                else
                {
                    listPayments.Add(new envCFeCFeInfCFePgtoMP()
                    {
                        cMP = CreatePayment(Payment.PaymentTypeId),
                        vMP = Payment.Total.ToString("0.00").Replace(",", ".")
                    });
                }
            }
            MPs.MP = listPayments.ToArray();
            #endregion

            return MPs;
        }


        /// <summary>
        /// Rebuilds a SignatureType from the element's OuterXml through XmlSerializer and returns
        /// it; the receiver is replaced. XML that does not match the type makes Deserialize throw
        /// an InvalidOperationException.
        /// </summary>
        public static Signature Fill(this Signature signature, System.Xml.XmlElement xml)
        {
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(Signature));
            using (System.IO.StringReader reader = new System.IO.StringReader(xml.OuterXml))
            {
                signature = (Signature)serializer.Deserialize(reader);
            }
            return signature;
        }


        private static void GetEntityData(DocumentHeaderBE docHeader, ref string ClienteCnpj, ref string ClienteCpf)
        {
            // An empty VAT, or one equal to the literal checked here, leaves both outputs
            // untouched, so the coupon gets no customer document.
            if (!string.IsNullOrEmpty(docHeader.EntityVat) && !docHeader.EntityVat.Equals("999999990"))
            {
                // Length is counted once punctuation is removed. More than 11 characters is
                // taken as a CNPJ, with dots, dashes and slashes stripped. Anything shorter is
                // taken as a CPF, with dots and dashes stripped.
                string cnpj = docHeader.EntityVat.Replace(".", "").Replace("-", "").Replace("/", "");
                // After stripping, "12.345.678/0001-90" becomes 14 characters and is taken as a
                // CNPJ. "123.456.789-09" becomes "12345678909", 11 characters, and goes to the CPF
                // branch.
                if (cnpj.Length > 11)
                {
                    ClienteCnpj = cnpj;
                }
                else
                {
                    string entityAux = docHeader.EntityVat.Replace(".", "");
                    entityAux = entityAux.Replace("-", "");
                    ClienteCpf = entityAux;
                }
            }
        }

        /// <summary>
        /// Turns a percentage into a fraction with four decimals by default, so 7.6 becomes
        /// "0.0760". The comma replacement keeps a dot decimal separator under comma cultures.
        /// </summary>
        private static string FormatTaxes(decimal pisOutTax, string stringFormat = "0.0000")
        {
            return (pisOutTax / 100).ToString(stringFormat).Replace(",", ".");
        }

        /// <summary>
        /// pisOutCode is a 1-based position into the output PIS rows, so position 1 reads
        /// listData[0]. Zero, negative or too-large positions return 0, which the PIS builder
        /// rejects. Each call runs a new SelectList query.
        /// </summary>
        private static int GetPisValue(int pisOutCode)
        {
            List<FiscalTaxesBrazilBE> listData = RalnoRa.Business.Brazil.FiscalTaxesBrazilBO.GetInstance().SelectList(" WHERE Type = 'PIS' AND (InOrOut = 'S' OR InOrOut = 'A') ");
            if (listData.Count > 0 && listData.Count > (pisOutCode - 1) && (pisOutCode - 1) >= 0)
                return listData[pisOutCode - 1].Code;
            else
                return 0;
        }

        /// <summary>
        /// Same position rule as GetPisValue, applied to COFINS rows: 0 is returned for any
        /// position outside the list.
        /// </summary>
        public static int GetCofinsValue(int position)
        {
            List<FiscalTaxesBrazilBE> listData = RalnoRa.Business.Brazil.FiscalTaxesBrazilBO.GetInstance().SelectList(" WHERE Type = 'COFINS' AND (InOrOut = 'S' OR InOrOut = 'A') ");
            if (listData.Count > 0 && listData.Count > (position - 1) && (position - 1) >= 0)
                return listData[position - 1].Code;
            else
                return 0;
        }

        /// <summary>
        /// Maps the payment type's mechanism to a coupon payment code: NU "01", CH "02", CC "03",
        /// CD "04", and anything else "99". If no type in the global list has this id, Find returns
        /// null and reading PaymentMechanism throws.
        /// </summary>
        private static string CreatePayment(int paymentTypeId)
        {
            string id = GlobalVars.GlobalListPaymentType.Find(l => l.Id == paymentTypeId).PaymentMechanism;

            if (id == "NU")
                return "01";
            else if (id == "CH")
                return "02";
            else if (id == "CC")
                return "03";
            else if (id == "CD")
                return "04";
            else
                return "99";
        }

        /// <summary>
        /// The position counts across ICMS and CSOSN rows in one list. Unlike the PIS and COFINS
        /// lookups, a position out of range returns -1, which the ICMS builder's default case
        /// rejects.
        /// </summary>
        private static int GetIcmsValue(int position)
        {
            List<FiscalTaxesBrazilBE> taxesList = RalnoRa.Business.Brazil.FiscalTaxesBrazilBO.GetInstance().SelectList(" WHERE Type = 'ICMS' OR Type = 'CSOSN' ");
            if (taxesList.Count > 0 && taxesList.Count > (position - 1) && (position - 1) >= 0)
                return taxesList[position - 1].Code;
            else
                return -1;
        }

        /// <summary>
        /// A zero code is replaced by a fixed default. A seven-digit code gets one leading zero, so
        /// 1234567 becomes "01234567". Any other length is written unchanged.
        /// </summary>
        private static string GetNcmCode(int code)
        {
            if (code == 0)
                return "47061000";
            else if (code.ToString().Length == 7)
                return "0" + code.ToString();
            else
                return code.ToString();
        }
    }
}
