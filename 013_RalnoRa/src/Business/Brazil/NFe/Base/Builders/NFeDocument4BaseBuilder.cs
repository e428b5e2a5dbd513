/*
 * Builds the parts of an NF-e version 4 document from a sales document and the global Brazil
 * fiscal config: the issuer, receiver, item details, totals, transport, payments, access key and
 * additional info. GetDetails hands item building to NFeDetailsBuilder, then sums the item values
 * and taxes into private running totals. GetTotal reads those totals, so it gives zeros unless
 * GetDetails has already run. The single NFeIbsCbsDetailsBuilder made in the constructor is shared
 * with the details builder, which lets GetTotal read the IBS/CBS results gathered while the items
 * were built. GetAccessKey reads fields already set on Document.Info, so the description and
 * issuer must be filled first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.NFCe.Elements.v4;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using RalnoRa.Entities.Brazil.NFe.Messages.v4.Base;
using RalnoRa.Utils;
using Detail = RalnoRa.Entities.Brazil.NFCe.Elements.v4.Detail;

namespace RalnoRa.Business.Brazil.NFe.Base.Builders
{
    public class NFeDocument4BaseBuilder
    {
        protected NFeDocument4Base Document { get; }
        protected SalesDocument SalesDoc { get; }
        protected BrazilFiscalConfigBE BrazilFiscalConfig { get; }

        /// <summary>
        /// Running tax and value totals for the whole document. SumTaxDetails and GetDetails fill
        /// them, and GetTotal formats them; each starts at zero for a new builder.
        /// </summary>
        private decimal _totalICMS = 0;
        private decimal _totalICMSDeson = 0;
        private decimal _totalVBC = 0;
        private decimal _totalFCPST = 0;
        private decimal _totalFCPSTRet = 0;
        /// <summary>
        /// Sum of the vItem of every detail that has one. GetTotal adds the IBS/CBS totals and
        /// vNFTot only when this is above zero.
        /// </summary>
        private decimal? _totalNf = 0;
        private decimal _totalICMSST = 0;
        private decimal _totalVBCST = 0;
        private decimal _totalPIS = 0;
        private decimal _totalCOFINS = 0;

        private decimal _totalFCP = 0;
        private decimal _totalProd = 0;

        private decimal _totalAdditionalValues = 0;
        private decimal _totalDiscount = 0;

        private readonly NFeIbsCbsDetailsBuilder _ibsCbsDetailsBuilder;
        private readonly ItemTaxesBrazilProvider _itemTaxesBrazilProvider;
       private readonly NFeDetailsBuilder _nfeDetailsBuilder;
       private readonly  NFePaymentsBuilder _nfePaymentsBuilder;

        /// <summary>
        /// The same IBS/CBS builder instance goes to NFeDetailsBuilder and stays in this class, so
        /// per-item results collected during detail building are the ones totalled later.
        /// </summary>
        public NFeDocument4BaseBuilder(DbUniversal dbContext,NFeDocument4Base document, SalesDocument salesDoc)
        {
            Document = document;
            SalesDoc = salesDoc;
            BrazilFiscalConfig = GlobalVars.GlobalBrazilFiscalConfig;
            _itemTaxesBrazilProvider = new ItemTaxesBrazilProvider(dbContext);
            _ibsCbsDetailsBuilder = new NFeIbsCbsDetailsBuilder();
            _nfeDetailsBuilder = new NFeDetailsBuilder(dbContext,document, salesDoc, _ibsCbsDetailsBuilder);
            _nfePaymentsBuilder = new NFePaymentsBuilder(dbContext, salesDoc);
        }
        
        public Issuer GetIssuer()
        {
            #region [iDEntities]
            // En-dashes become plain hyphens in names and street. The IE and phone lose dots,
            // slashes and hyphens. A CPF/CNPJ of exactly 11 characters is tagged as CPF, and any
            // other length as CNPJ.
            Issuer issuer = new Issuer()
            {
                Item = BrazilFiscalConfig.CPFOrCNPJ,
                xNome = SolroMex.ClientFiscalName.Replace("–", "-").Trim(),
                xFant = SolroMex.ClientComercialName.Replace("–", "-").Trim(),
                IE = BrazilFiscalConfig.IE.Trim().Replace(".", "").Replace("/", "").Replace("-", ""),
                IEST = null,
                CRT = EnumHelper.FromXmlValue<TNFeInfNFeEmitCRT>(BrazilFiscalConfig.CodigoRegimeTributario),
                ItemElementName = BrazilFiscalConfig.CPFOrCNPJ.Length == 11 ? ItemChoiceType2.CPF : ItemChoiceType2.CNPJ,
                Address = new TEnderEmi()
                {
                    xLgr = BrazilFiscalConfig.XLgr.Replace("–", "-").Replace("\n", " ").Trim(),
                    nro = StringUtils.GetAlphaNumeric(BrazilFiscalConfig.Nro.Trim()),
                    xCpl = string.IsNullOrEmpty(BrazilFiscalConfig.XCpl) ? null : BrazilFiscalConfig.XCpl.Trim(),
                    xBairro = BrazilFiscalConfig.XBairro.Trim(),
                    cMun = BrazilFiscalConfig.MunicipalCode.ToString(),
                    xMun = StringUtils.GetClearString(BrazilFiscalConfig.XMun.Trim()),
                    CEP = StringUtils.GetDigitsFromString(BrazilFiscalConfig.CEP),
                    UF = BrazilFiscalConfigBE.GetUfEmi(BrazilFiscalConfig.UFCode),
                    cPais = TEnderEmiCPais.Item1058,
                    xPais = TEnderEmiXPais.Brasil,
                    fone = string.IsNullOrEmpty(BrazilFiscalConfig.Fone) ? null : BrazilFiscalConfig.Fone.Trim().Replace(".", "").Replace("/", "").Replace("-", ""),
                }
            };
            #endregion
            return issuer;
        }

        public virtual Receiver? GetReceiver()
        {
            // No receiver block is produced when the VAT is empty, or when it is the fixed value
            // 999999990 together with entity KeyId "0".
            if (SalesDoc.Entity.Vat == "" || (SalesDoc.Entity.Vat.Equals("999999990") && SalesDoc.Entity.KeyId.Equals("0")))
                return null;

            string knumcif = StringUtils.GetAlphaNumeric(SalesDoc.Entity.Vat.Trim());
            // In the environment TAmb.Item2 the receiver name is replaced with the fixed
            // homologation text instead of the customer name.
            string knomecli = (Document.AmbientType == TAmb.Item2) ? ("NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL") : StringUtils.GetClearString(SalesDoc.Entity.Name.Trim(), false);
            // ContactEmail is used first and Email1 only when it is null. A non-null value still
            // goes through FallbackIfEmptyOrWhitespace with a null fallback.
            string email = SalesDoc.Entity.ContactEmail ?? SalesDoc.Entity.Email1;
            Receiver receiver = new()
            {
                ItemElementName = (knumcif.Length == 11) ? ItemChoiceType3.CPF : ItemChoiceType3.CNPJ,
                Item = knumcif,
                xNome = knomecli,
                Email = email != null ? StringUtils.FallbackIfEmptyOrWhitespace(email, null) : null
            };

            return receiver;
        }

        public List<Detail> GetDetails()
        {
            var detailsWithBuilt = _nfeDetailsBuilder.GetDetails();

            // vProd is the sum of the source sales-line totals, not of values read back from the
            // built XML details.
            _totalProd = detailsWithBuilt.Sum(d => d.SourceDetail.Total);

            if (detailsWithBuilt.Any(d => d.DetailResult.vItem.HasValue))
            {
                _totalNf = detailsWithBuilt.Where(d => d.DetailResult.vItem.HasValue)
                    .Sum(d => d.DetailResult.vItem);
            }

            // Each call adds the ICMS and COFINS amounts to the running totals again, while PIS is
            // assigned fresh. Calling GetDetails twice therefore changes the totals GetTotal
            // reports.
            SumTaxDetails(detailsWithBuilt.Select(d => d.TaxDetails).ToList());

            // vOutro and vDesc are read back from each built product as fiscal decimals, so the
            // totals match what was written per item.
            _totalAdditionalValues = detailsWithBuilt.Sum(d => FiscalFormatHelper.ToFiscalDecimal(d.DetailResult.Product.vOutro));
            _totalDiscount = detailsWithBuilt.Sum(d => FiscalFormatHelper.ToFiscalDecimal(d.DetailResult.Product.vDesc));

            return detailsWithBuilt.Select(d => d.DetailResult).ToList();
        }

        public TNFeInfNFeTotal GetTotal()
        {
            // Amounts are formatted with "0.00", which rounds to two places, and any comma from
            // the current culture is replaced with a dot. Interstate, freight, insurance, import
            // and IPI fields are always "0.00".
            TNFeInfNFeTotal total = new TNFeInfNFeTotal
            {
                ICMSTot = new TNFeInfNFeTotalICMSTot
                {
                    vBC = _totalVBC == 0 ? "0.00" : _totalVBC.ToString("0.00").Replace(",", "."),
                    vICMS = _totalICMS == 0 ? "0.00" : _totalICMS.ToString("0.00").Replace(",", "."),
                    vICMSDeson = (_totalICMSDeson == 0) ? "0.00" : _totalICMSDeson.ToString("0.00").Replace(",", "."),
                    vFCPUFDest = "0.00",
                    vICMSUFDest = "0.00",
                    vICMSUFRemet = "0.00",
                    vFCP = ((_totalFCP == 0) ? "0.00" : _totalFCP.ToString("0.00").Replace(",", ".")),
                    vBCST = (_totalVBCST == 0) ? "0.00" : _totalVBCST.ToString("0.00").Replace(",", "."),
                    vST = ((_totalICMSST == 0) ? "0.00" : _totalICMSST.ToString("0.00").Replace(",", ".")),
                    vFCPST = ((_totalFCPST == 0) ? "0.00" : _totalFCPST.ToString("0.00").Replace(",", ".")),
                    vFCPSTRet = ((_totalFCPSTRet == 0) ? "0.00" : _totalFCPSTRet.ToString("0.00").Replace(",", ".")),
                    vProd = ((_totalProd == 0) ? "0.00" : _totalProd.ToString("0.00").Replace(",", ".")),
                    //Valor total do único frete ou despesa acessória, por qualquer causa, incidentes sobre o total da venda*
                    vFrete = "0.00",
                    vSeg = "0.00",
                    vDesc = FiscalFormatHelper.ToXmlDecimal(_totalDiscount),
                    vII = "0.00",
                    vIPI = "0.00",
                    vIPIDevol = "0.00",
                    vPIS = ((_totalPIS == 0) ? "0.00" : _totalPIS.ToString("0.00").Replace(",", ".")),
                    vCOFINS = ((_totalCOFINS == 0) ? "0.00" : _totalCOFINS.ToString("0.00").Replace(",", ".")),
                    vOutro = FiscalFormatHelper.ToXmlDecimal(_totalAdditionalValues)
                }
            };

            // Invoice total = products + other charges - discount + ICMS ST + FCP ST. For example,
            // 100 + 5 - 10 + 8 + 2 gives vNF "105.00".
            var vNFTotal = _totalProd + _totalAdditionalValues - _totalDiscount + _totalICMSST + _totalFCPST ;
            total.ICMSTot.vNF = FiscalFormatHelper.ToXmlDecimal(vNFTotal);

            // IBSCBSTot and vNFTot are added only when at least one detail carried a positive
            // vItem total.
            if (_totalNf > 0)
            {
                total.IBSCBSTot = _ibsCbsDetailsBuilder.GetIbsCbsTotal();
                total.vNFTot = FiscalFormatHelper.FormatDecimal(_totalNf,2);
            }
            
            return total;
        }

        public TNFeInfNFeTransp GetTransportation()
        {
            // The freight mode starts as Item9 and stays that way when the sale has no
            // shipment-cost line.
            TNFeInfNFeTransp transp = new TNFeInfNFeTransp {
                modFrete = TNFeInfNFeTranspModFrete.Item9,
            };

            SalesDocumentDetail det = null;
            // Only the first 990 sales lines are scanned.
            for (int i = 0; i < SalesDoc.Details.Count && i < 990; i++)
            {
                det = SalesDoc.Details[i];
                if (det.Item.ItemType == (int)ItemType.ShipmentCosts)
                {
                    // A second shipment line is rejected only if an earlier one already changed
                    // modFrete. When every earlier line had ShippingMod -1, a later line simply
                    // overwrites retTransp.
                    if (transp.modFrete != TNFeInfNFeTranspModFrete.Item9)
                        throw new Exception("Só pode ter uma modalidade de frete por venda. Por favor valide.");
                    // Item taxes are loaded from the provider when not already attached. If the
                    // provider also gives null, they are derived from the item itself, so
                    // TaxesBrazil is set before it is read below.
                    if (det.Item.TaxesBrazil == null)
                        det.Item.TaxesBrazil = _itemTaxesBrazilProvider.Get(det.ItemKeyId);
                    if (det.Item.TaxesBrazil == null)
                        det.Item.TaxesBrazil = ItemTaxesBrazil.FromItem(det.Item);
                    if (det.Item.TaxesBrazil.ShippingMod != -1)
                        transp.modFrete = EnumHelper.FromXmlValue<TNFeInfNFeTranspModFrete>(det.Item.TaxesBrazil.ShippingMod);
                    transp.retTransp = new TNFeInfNFeTranspRetTransp();

                    transp.retTransp.cMunFG = BrazilFiscalConfig.MunicipalCode.ToString();
                    transp.retTransp.CFOP = det.Item.TaxesBrazil.Cfop.ToString();
                    transp.retTransp.vServ = det.Total.ToString("0.00").Replace(",", ".");
                    transp.retTransp.vBCRet = det.Total.ToString("0.00").Replace(",", ".");
                    transp.retTransp.pICMSRet = det.Item.TaxesBrazil.IcmsTax.ToString("0.00").Replace(",", ".");
                    // Retained ICMS = line total × rate / 100, rounded half away from zero. For
                    // example, a total of 100.00 at 12 gives 12.00, and 10.005 would round to
                    // 10.01.
                    transp.retTransp.vICMSRet = Math.Round(det.Total * (det.Item.TaxesBrazil.IcmsTax / 100m), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");
                }
            }
            return transp;
        }

        public List<Payment> GetPayments()
        { 
            return _nfePaymentsBuilder.GetPayments();
        }

        public string GetAccessKey()
        {
            // The key is the concatenation of UF code, emission yyMM, issuer CPF/CNPJ padded to
            // 14, model, series padded to 3, number padded to 9, issue type and numeric code
            // padded to 8. "Item" is stripped from the enum names to leave their digits.
            var chave = this.Document.Info.Description.UFCode.ToString().Replace("Item", "");
            chave += this.Document.Info.Description.EmissionDate.ToString("yyMM");
            chave += this.Document.Info.Issuer.Item.PadLeft(14, '0');
            chave += this.Document.Info.Description.DocumentModel.ToString().Replace("Item", "");
            chave += this.Document.Info.Description.Serie.Trim().PadLeft(3, '0');
            chave += this.Document.Info.Description.NFNumber.Trim().PadLeft(9, '0');
            chave += this.Document.Info.Description.IssueType.ToString().Replace("Item", "");
            chave += this.Document.Info.Description.NFCode.Trim().PadLeft(8, '0');

            // The check digit is computed over the digits only, before the "NFe" prefix is added.
            chave = "NFe" + chave + this.GenerateNFeVerificationCode(chave);

            return chave;
        }

        public TNFeInfNFeInfAdic GetAdditionalInfo()
        {
            // An empty or null observation yields no infAdic block at all.
            if (!string.IsNullOrEmpty(SalesDoc.Observation))
            {
                return new TNFeInfNFeInfAdic
                {
                    infCpl = StringUtils.GetClearString(SalesDoc.Observation)
                };
            }
            return null;
        }
        
        private void SumTaxDetails(List<NFeTaxDetailsBuilder.TaxDetails> taxDetails)
        {
            var allIcms = taxDetails.Select(t => t.IcmsDetails);
            _totalICMS += allIcms.Sum(i => i.ICMS);
            _totalICMSDeson += allIcms.Sum(i => i.ICMSDeson);
            _totalVBC += allIcms.Sum(i => i.VBC);
            _totalFCPST += allIcms.Sum(i => i.FCPST);
            _totalFCPSTRet += allIcms.Sum(i => i.FCPSTRet);
            _totalICMSST += allIcms.Sum(i => i.ICMSST);
            _totalVBCST += allIcms.Sum(i => i.VBCST);
            _totalFCP += allIcms.Sum(i => i.FCP);
            _totalCOFINS += taxDetails.Sum(t => t.TotalCofins);
            _totalPIS = taxDetails.Sum(t => t.TotalPis);
        }

        /// <summary>
        /// Modulo-11 check digit. Weights 2 to 9 repeat from the rightmost digit leftwards, and a
        /// remainder of 0 or 1 gives 0, otherwise 11 minus the remainder. For example, "123" gives
        /// 3×2 + 2×3 + 1×4 = 16, 16 % 11 = 5, digit 6.
        /// </summary>
        private string GenerateNFeVerificationCode(string chave)
        {
            int soma = 0;
            int resto = -1;
            int digitoVerificador = -1;
            int multiplicador = 2;

            for (int i = chave.Length - 1; i != -1; i--)
            { 
                // Any non-digit character in the key makes Convert.ToInt32 throw a
                // FormatException.
                int outroNumero = Convert.ToInt32(chave[i].ToString());
                soma += outroNumero * multiplicador;
                if (multiplicador < 9) 
                    multiplicador++;
                else 
                    multiplicador = 2;

            }
          
            resto = soma % 11;

            if (resto == 0 || resto == 1) 
                digitoVerificador = 0;
            else 
                digitoVerificador = 11 - resto;

            return digitoVerificador.ToString();
        }
    }
}
