/*
 * Builds the tax section (imposto) of one NFe item. ICMS comes from NFeIcmsDetailsBuilder, PIS and
 * COFINS are chosen by CST codes from FiscalTaxesBrazilProvider, and IBS/CBS comes from an
 * injected builder. GetDetailTax resets two running totals, then builds COFINS and PIS before
 * IBS/CBS, because the IBS/CBS base reads those totals from the instance fields. For credit or
 * debit notes only the IBSCBS element is kept, with empty ICMS details and zero PIS/COFINS totals.
 * TaxDetails carries the schema element and the amounts the caller needs for document totals.
 */
using System;

using RalnoRa.Business.Brazil.NFe.Base.Enum;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Business.Brazil.NFe.Base.Builders
{
    public class NFeTaxDetailsBuilder
    {
        private readonly FiscalTaxesBrazilProvider _fiscalTaxesBrazilProvider;
        private readonly NFeIcmsDetailsBuilder _icmsDetailsBuilder;
        private readonly NFeIbsCbsDetailsBuilder _ibsCbsDetailsBuilder;
        
        /// <summary>
        /// Per-call accumulators. They hold the values of the current GetDetailTax call only and
        /// are read by GetIbsCbsTax.
        /// </summary>
        private decimal _totalCofins = 0;
        private decimal _totalPis = 0;
        
        public NFeTaxDetailsBuilder(DbUniversal dbContext, NFeIbsCbsDetailsBuilder ibsCbsDetailsBuilder)
        {
            _fiscalTaxesBrazilProvider = new FiscalTaxesBrazilProvider(dbContext);
            _icmsDetailsBuilder = new NFeIcmsDetailsBuilder(dbContext);
            _ibsCbsDetailsBuilder = ibsCbsDetailsBuilder;
        }
        
        public TaxDetails GetDetailTax(ItemTaxCalculationData taxData)
        {
            // The builder is reused across items. Without this reset, one item's PIS/COFINS would
            // leak into the next item's totals and IBS/CBS base.
            _totalPis = 0;
            _totalCofins = 0;
            
            TNFeInfNFeDetImposto nFeInfNFeDetImposto = new TNFeInfNFeDetImposto();
            NFeIcmsDetailsBuilder.IcmsDetails icmsDetails = _icmsDetailsBuilder.GetIcmsDetails(taxData);

            // COFINS and PIS must run before GetIbsCbsTax, because they fill _totalCofins and
            // _totalPis, which feed the IBS/CBS base.
            TNFeInfNFeDetImpostoCOFINS cofins = GetCofinsTax(taxData, icmsDetails);
            TNFeInfNFeDetImpostoPIS pis = GetPisTax(taxData, icmsDetails);

            nFeInfNFeDetImposto.IBSCBS = GetIbsCbsTax(taxData, icmsDetails);

            // For a credit or debit note, PIS and COFINS are still computed and influence the
            // IBS/CBS base, but their elements and totals are dropped from the result.
            if (IsCreditOrDebitNote())
            {
                return new TaxDetails
                {
                    IcmsDetails = new NFeIcmsDetailsBuilder.IcmsDetails(),
                    NFeInfNFeDetImposto = nFeInfNFeDetImposto
                };
            }
            
            // The schema's ICMS choice is an object array, so the item's single ICMS element goes
            // in as its only entry.
            nFeInfNFeDetImposto.Items = new object[] { icmsDetails.NFeInfNFeDetImpostoICMS };
            nFeInfNFeDetImposto.COFINS = cofins;
            nFeInfNFeDetImposto.PIS = pis;

            return new TaxDetails
            {
                IcmsDetails = icmsDetails,
                NFeInfNFeDetImposto = nFeInfNFeDetImposto,
                TotalCofins = _totalCofins,
                TotalPis = _totalPis
            };
        }
        
        private bool IsCreditOrDebitNote()
        {
            // The note type is read from DFeIssueData rather than from the item data, so the same
            // answer applies to every item built while it is set.
            return DFeIssueData.CreditNoteType.HasValue || DFeIssueData.DebitNoteType.HasValue;
        }
        
        private TNFeInfNFeDetImpostoCOFINS GetCofinsTax(ItemTaxCalculationData taxData, NFeIcmsDetailsBuilder.IcmsDetails icmsDetails)
        {
            // A code with no matching CST record gives no COFINS element, and the COFINS total
            // stays 0 for the item.
            FiscalTaxesBrazilBE cofinsCST = _fiscalTaxesBrazilProvider.Get(taxData.Item.TaxesBrazil.CofinsOutCode);

            if (cofinsCST == null)
            {
                return null;
            }

            int cst = cofinsCST.Code;

            decimal baseCalculo = taxData.GetCofinsTaxBase(icmsDetails.ICMS);
            // Rounded to 2 places with midpoints away from zero. For example, a base of 100.00 at
            // 7.6 gives 7.60, and a base of 33.33 at 3 gives 0.9999, which rounds to 1.00.
            decimal cofinsTax = Math.Round((baseCalculo * ((taxData.Item.CofinsOutTax) / 100)), 2, MidpointRounding.AwayFromZero);

            TNFeInfNFeDetImpostoCOFINS cofins = new TNFeInfNFeDetImpostoCOFINS();

            switch (cst)
            {
                // CST 1 and 2 differ only in the CST value written. Both carry the base, the rate
                // and the value, and add to the COFINS total.
                case 1:
                    TNFeInfNFeDetImpostoCOFINSCOFINSAliq aliq1 = new()
                    {
                        CST = TNFeInfNFeDetImpostoCOFINSCOFINSAliqCST.Item01,
                        vBC = FiscalFormatHelper.ToXmlDecimal(baseCalculo),
                        pCOFINS = FiscalFormatHelper.ToXmlDecimal(taxData.Item.CofinsOutTax),
                        vCOFINS = FiscalFormatHelper.ToXmlDecimal(cofinsTax)
                    };
                    _totalCofins += cofinsTax;
                    cofins.Item = aliq1;
                
                    break;
                
                case 2:
                    TNFeInfNFeDetImpostoCOFINSCOFINSAliq aliq2 = new()
                    {
                        CST = TNFeInfNFeDetImpostoCOFINSCOFINSAliqCST.Item02,
                        vBC = FiscalFormatHelper.ToXmlDecimal(baseCalculo),
                        pCOFINS = FiscalFormatHelper.ToXmlDecimal(taxData.Item.CofinsOutTax),
                        vCOFINS = FiscalFormatHelper.ToXmlDecimal(cofinsTax)
                    };
                    _totalCofins += cofinsTax;
                    cofins.Item = aliq2;
                
                    break;
                
                // The quantity form writes the item quantity as qBCProd and the configured rate as
                // vAliqProd. vCOFINS is the cofinsTax already computed from the base.
                case 3:
                    TNFeInfNFeDetImpostoCOFINSCOFINSQtde qtde = new()
                    {
                        CST = TNFeInfNFeDetImpostoCOFINSCOFINSQtdeCST.Item03,
                        qBCProd = FiscalFormatHelper.ToXmlDecimal(taxData.Quantity),
                        vAliqProd = FiscalFormatHelper.ToXmlDecimal(taxData.Item.CofinsOutTax),
                        vCOFINS = FiscalFormatHelper.ToXmlDecimal(cofinsTax)
                    };
                    _totalCofins += cofinsTax;
                    cofins.Item = qtde;
                    
                    break;
                
                default:
                    // CST 4 to 9 produce a not-taxed element with no values, and nothing is added
                    // to the total.
                    if (cst is >= 4 and <= 9)
                    {
                        TNFeInfNFeDetImpostoCOFINSCOFINSNT nt = new()
                        {
                            CST = EnumHelper.FromXmlValue<TNFeInfNFeDetImpostoCOFINSCOFINSNTCST>(cst)
                        };
                        cofins.Item = nt;
                    }

                    // A CST outside every listed range, for example 57, returns a COFINS object
                    // whose Item was never set.
                    if (cst is >= 49 and <= 56 or >= 60 and <= 67 or >= 70 and <= 75 or >= 98 and <= 99)
                    {
                        TNFeInfNFeDetImpostoCOFINSCOFINSOutr outr = new()
                        {
                            CST = EnumHelper.FromXmlValue<TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST>(cst),
                            ItemsElementName = new ItemsChoiceType3[2]
                        };

                        // ItemsElementName and Items are parallel arrays. Index 0 names vBC and
                        // index 1 names pCOFINS, so the values must sit in the same positions.
                        outr.ItemsElementName[0] = ItemsChoiceType3.vBC;
                        outr.ItemsElementName[1] = ItemsChoiceType3.pCOFINS;
                        outr.Items = new string[2];
                        outr.Items[0] = FiscalFormatHelper.ToXmlDecimal(baseCalculo);
                        outr.Items[1] = FiscalFormatHelper.ToXmlDecimal(taxData.Item.CofinsOutTax);
                        outr.vCOFINS = FiscalFormatHelper.ToXmlDecimal(cofinsTax);
                        _totalCofins += cofinsTax;
                        cofins.Item = outr;
                    }
                    break;
            }

            return cofins;
        }
        
        private TNFeInfNFeDetImpostoPIS GetPisTax(ItemTaxCalculationData taxData, NFeIcmsDetailsBuilder.IcmsDetails icmsDetails)
        {
            // Same as the COFINS path, but it reads PisOutCode and PisOutTax and accumulates into
            // _totalPis.
            FiscalTaxesBrazilBE pisCST = _fiscalTaxesBrazilProvider.Get(taxData.Item.TaxesBrazil.PisOutCode);

            if (pisCST == null)
            {
                return null;
            }

            int cst = pisCST.Code;

            decimal baseCalculo = taxData.GetPisTaxBase(icmsDetails.ICMS);
            // Same rounding as COFINS. For example, a base of 100.00 at 1.65 gives 1.65.
            decimal pisTax = Math.Round((baseCalculo * ((taxData.Item.PisOutTax) / 100)), 2, MidpointRounding.AwayFromZero);

            TNFeInfNFeDetImpostoPIS pis = new TNFeInfNFeDetImpostoPIS();
            
            switch (cst)
            {
                case 1:
                    TNFeInfNFeDetImpostoPISPISAliq aliq1 = new()
                    {
                        CST = TNFeInfNFeDetImpostoPISPISAliqCST.Item01,
                        vBC = FiscalFormatHelper.ToXmlDecimal(baseCalculo),
                        pPIS = FiscalFormatHelper.ToXmlDecimal(taxData.Item.PisOutTax),
                        vPIS = FiscalFormatHelper.ToXmlDecimal(pisTax)
                    };
                    _totalPis += pisTax;
                    pis.Item = aliq1;
                
                    break;
                
                case 2:
                    TNFeInfNFeDetImpostoPISPISAliq aliq2 = new()
                    {
                        CST = TNFeInfNFeDetImpostoPISPISAliqCST.Item02,
                        vBC = FiscalFormatHelper.ToXmlDecimal(baseCalculo),
                        pPIS = FiscalFormatHelper.ToXmlDecimal(taxData.Item.PisOutTax),
                        vPIS = FiscalFormatHelper.ToXmlDecimal(pisTax)
                    };
                    _totalPis += pisTax;
                    pis.Item = aliq2;
                
                    break;
                
                // Quantity form: qBCProd is the item quantity and vAliqProd the rate, while vPIS
                // is the pisTax computed from the base above.
                case 3:
                    TNFeInfNFeDetImpostoPISPISQtde qtde = new()
                    {
                        CST = TNFeInfNFeDetImpostoPISPISQtdeCST.Item03,
                        qBCProd = FiscalFormatHelper.ToXmlDecimal(taxData.Quantity),
                        vAliqProd = FiscalFormatHelper.ToXmlDecimal(taxData.Item.PisOutTax),
                        vPIS = FiscalFormatHelper.ToXmlDecimal(pisTax)
                    };
                    _totalPis += pisTax;
                    pis.Item = qtde;
                    
                    break;
                
                default:
                    // CST 4 to 9 yield a not-taxed PIS element. Other codes outside the listed
                    // ranges leave Item unset.
                    if (cst is >= 4 and <= 9)
                    {
                        TNFeInfNFeDetImpostoPISPISNT nt = new()
                        {
                            CST = EnumHelper.FromXmlValue<TNFeInfNFeDetImpostoPISPISNTCST>(cst)
                        };
                        pis.Item = nt;
                    }

                    if (cst is >= 49 and <= 56 or >= 60 and <= 67 or >= 70 and <= 75 or >= 98 and <= 99)
                    {
                        TNFeInfNFeDetImpostoPISPISOutr outro = new()
                        {
                            CST = EnumHelper.FromXmlValue<TNFeInfNFeDetImpostoPISPISOutrCST>(cst),
                            ItemsElementName = new ItemsChoiceType1[2]
                        };

                        // The element names and values must stay index-aligned: vBC at 0 and pPIS
                        // at 1.
                        outro.ItemsElementName[0] = ItemsChoiceType1.vBC;
                        outro.ItemsElementName[1] = ItemsChoiceType1.pPIS;
                        outro.Items = new string[2];
                        outro.Items[0] = FiscalFormatHelper.ToXmlDecimal(baseCalculo);
                        outro.Items[1] = FiscalFormatHelper.ToXmlDecimal(taxData.Item.PisOutTax);
                        outro.vPIS = FiscalFormatHelper.ToXmlDecimal(pisTax);
                        _totalPis += pisTax;
                        pis.Item = outro;
                    }
                    
                    break;
            }

            return pis;
        }
        
        private TTribNFe GetIbsCbsTax(ItemTaxCalculationData taxData, NFeIcmsDetailsBuilder.IcmsDetails icmsDetails)
        {
            // A negative code means no IBS/CBS configuration, so no IBSCBS element is written. A
            // code of 0 still goes through.
            if (taxData.Item.TaxesBrazil.IbsCbsCstCode < 0) //O -1 Seria o Default
            {
                return null;
            }
            
            // The PIS and COFINS values are the running totals just filled for this item. They are
            // 0 when their CST was missing, not-taxed or unhandled.
            IbsCbsCalculationData ibsCbsCalculationData = new IbsCbsCalculationData
            {
                ProductValue = taxData.Total,
                DiscountValue = taxData.Discount,
                AdditionalValue = taxData.AdditionalValue,
                PISTaxValue = _totalPis,
                COFINSTaxValue = _totalCofins,
                ICMSTaxValue = icmsDetails.ICMS,
                FCPValue = icmsDetails.FCP
            };

            return _ibsCbsDetailsBuilder.GetIbsCbsDetails(
                taxData.Item.TaxesBrazil,
                ibsCbsCalculationData.GetBaseCalculation()
            );
        }

        /// <summary>
        /// For credit and debit notes, TotalCofins and TotalPis stay 0 and IcmsDetails is an empty
        /// instance.
        /// </summary>
        public class TaxDetails
        {
            public NFeIcmsDetailsBuilder.IcmsDetails IcmsDetails { get; set; }
            public TNFeInfNFeDetImposto NFeInfNFeDetImposto { get; set; }
            public decimal TotalCofins { get; set; }
            public decimal TotalPis { get; set; }
        }
    }
}
