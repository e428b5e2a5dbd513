/*
 * Builds the ICMS group of one NF-e item and the amounts behind it. GetIcmsDetails looks up the
 * item's ICMS code through the fiscal taxes provider and chooses one builder by the entity's
 * numeric Code. The chosen builder fills a schema group class with XML-ready strings and also
 * writes the decimals it computed into the shared IcmsDetails. The static IcmsTaxCalculator does
 * all the arithmetic; each builder only decides which base feeds each calculation and which result
 * goes into which field. Amounts that a builder does not set stay at zero.
 */
using RalnoRa.Business.Brazil.NFe.Base.TaxCalculators;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.NFe.Base.Builders
{
    /// <summary>
    /// Its only state is the provider created in the constructor, which every call to
    /// GetIcmsDetails reuses.
    /// </summary>
    public class NFeIcmsDetailsBuilder
    {
        /// <summary>
        /// Result of GetIcmsDetails. The decimal properties hold the amounts a builder computed,
        /// and NFeInfNFeDetImpostoICMS holds the group that goes to the XML. Each builder sets only
        /// the amounts that apply to its code. The CST 60 and CSOSN 101/102 builders never receive
        /// this object, so for those codes every amount stays 0m.
        /// </summary>
        public class IcmsDetails
        {
            public decimal ICMS { get; set; }
            public decimal ICMSDeson { get; set; }
            public decimal VBC { get; set; }
            public decimal FCPST { get; set; }
            public decimal FCPSTRet { get; set; }
            public decimal ICMSST { get; set; }
            public decimal VBCST { get; set; }
            public decimal FCP { get; set; }

            /// <summary>
            /// Created with each instance so GetIcmsDetails can assign its Item directly. When no
            /// builder matches, the element still exists but its Item is null.
            /// </summary>
            public TNFeInfNFeDetImpostoICMS NFeInfNFeDetImpostoICMS { get; set; } = new TNFeInfNFeDetImpostoICMS();
        }

        /// <summary>
        /// Turns the item's IcmsCode into the entity whose Code selects the builder in
        /// GetIcmsDetails.
        /// </summary>
        private readonly Data.Providers.FiscalTaxesBrazilProvider _fiscalTaxesBrazilProvider;

        /// <summary>
        /// The provider is built once here, over the context the caller passes in.
        /// </summary>
        public NFeIcmsDetailsBuilder(Data.DbUniversal dbContext)
        {
            _fiscalTaxesBrazilProvider = new Data.Providers.FiscalTaxesBrazilProvider(dbContext);
        }

        /// <summary>
        /// Computes the tax base once and resolves the ICMS code, then dispatches on the code. The
        /// selected builder returns the group object, which is stored in Item. It also fills
        /// amounts into the same IcmsDetails as a side effect, so the returned instance carries
        /// both results.
        /// </summary>
        public IcmsDetails GetIcmsDetails(ItemTaxCalculationData taxData)
        {
            // Computed before the lookup and passed to every branch. Builders that need a reduced
            // base or a substitution base derive it from this value.
            decimal taxBase = taxData.GetTaxBase();
            FiscalTaxesBrazilBE fiscalTaxesBrazilEntity = _fiscalTaxesBrazilProvider.Get(taxData.Item.TaxesBrazil.IcmsCode);

            IcmsDetails icmsDetails = new IcmsDetails();

            // A missing entity maps to -1, which no case matches. An unknown IcmsCode therefore
            // reaches default and produces a null Item with all amounts at zero, instead of
            // failing here.
            int icmsRealCode = fiscalTaxesBrazilEntity?.Code ?? -1;
            TNFeInfNFeDetImpostoICMS NFeInfNFeDetImpostoICMS = icmsDetails.NFeInfNFeDetImpostoICMS;
            // Codes below 100 select CST groups and codes from 101 to 900 select CSOSN groups.
            // Where one group class serves several codes, the code itself is passed on so the
            // builder can set the CST or CSOSN value from it.
            switch (icmsRealCode)
            {
                // Normal regimen
                case 0:
                    NFeInfNFeDetImpostoICMS.Item = BuildIcmsCst00Details(taxData, icmsDetails, taxBase);
                    break;
                case 10:
                    NFeInfNFeDetImpostoICMS.Item = BuildIcmsCst10Details(taxData, icmsDetails, taxBase);
                    break;
                case 20:
                    NFeInfNFeDetImpostoICMS.Item = BuildIcmsCst20Details(taxData, icmsDetails, taxBase);
                    break;
                case 30:
                    NFeInfNFeDetImpostoICMS.Item = BuildIcmsCst30Details(taxData, icmsDetails, taxBase);
                    break;
                case 40:
                case 41:
                case 50:
                    // Codes 40, 41 and 50 share one group type. For example, code 50 is passed on
                    // as 50 and converted into the CST value inside the builder, so no value is
                    // hard-coded for the group.
                    NFeInfNFeDetImpostoICMS.Item = BuildIcmsCst40Details(taxData, icmsDetails, taxBase, icmsRealCode);
                    break;
                case 51:
                    NFeInfNFeDetImpostoICMS.Item = BuildIcmsCst51Details(taxData, icmsDetails, taxBase);
                    break;
                case 60:
                    // This builder takes no IcmsDetails, so code 60 adds only the XML group and
                    // leaves every amount in the result at zero.
                    NFeInfNFeDetImpostoICMS.Item = BuildIcmsCst60Details(taxData, taxBase);
                    break;
                case 70:
                    NFeInfNFeDetImpostoICMS.Item = BuildIcmsCst70Details(taxData, icmsDetails, taxBase);
                    break;
                case 90:
                    NFeInfNFeDetImpostoICMS.Item = BuildIcmsCst90Details(taxData, icmsDetails, taxBase);
                    break;
                // Simplified regimen
                case 101: // ICMSSN101
                    // The SN credit is written only to the XML. The result amounts stay at zero.
                    NFeInfNFeDetImpostoICMS.Item = BuildIcmsCst101Details(taxData, taxBase);
                    break;
                case 102: // ICMSSN102
                case 103: // ICMSSN103
                case 300: // ICMSSN300
                case 400: // ICMSSN400
                    // Codes 102, 103, 300 and 400 all use the ICMSSN102 group, which sets only
                    // orig and CSOSN. Neither the tax base nor IcmsDetails is needed.
                    NFeInfNFeDetImpostoICMS.Item = BuildIcmsCst102Details(taxData, icmsRealCode);
                    break;
                case 201: // ICMSSN201
                    NFeInfNFeDetImpostoICMS.Item = BuildIcmsCst201Details(taxData, icmsDetails, taxBase);
                    break;
                case 202: // ICMSSN202
                case 203: // ICMSSN203
                    // Codes 202 and 203 share the ICMSSN202 group, and the CSOSN value is taken
                    // from the code passed on.
                    NFeInfNFeDetImpostoICMS.Item = BuildIcmsCst202Details(taxData, icmsDetails, taxBase, icmsRealCode);
                    break;
                case 500: // ICMSSN500
                    NFeInfNFeDetImpostoICMS.Item = BuildIcmsCst500Details(taxData, icmsDetails, taxBase);
                    break;
                case 900: // ICMSSN900
                    NFeInfNFeDetImpostoICMS.Item = BuildIcmsCst900Details(taxData, icmsDetails, taxBase);
                    break;
                default:
                    // Set to null so that codes without a builder, including the -1 of a missing
                    // entity, produce no group.
                    NFeInfNFeDetImpostoICMS.Item = null;
                    break;
            }

            return icmsDetails;
        }

        /// <summary>
        /// Own ICMS on the full base: vBC is taxBase and vICMS is CalculateIcmsTax on taxBase.
        /// Here, as in every builder, orig is the enum's zero value when NcmRegion is 0 and
        /// Torig.Item1 for any other region.
        /// </summary>
        public object BuildIcmsCst00Details(ItemTaxCalculationData taxData, IcmsDetails icmsDetails, decimal taxBase)
        {
            decimal ICMSTax = IcmsTaxCalculator.CalculateIcmsTax(taxData, taxBase);

            TNFeInfNFeDetImpostoICMSICMS00 Cst00Details = new TNFeInfNFeDetImpostoICMSICMS00
            {
                orig = taxData.Item.NcmRegion == 0 ? 0 : Torig.Item1,
                CST = TNFeInfNFeDetImpostoICMSICMS00CST.Item00,
                modBC = TNFeInfNFeDetImpostoICMSICMS00ModBC.Item0,
                vBC = taxBase.ToXmlDecimal(),
                pICMS = taxData.Item.IcmsTax.ToXmlPercentage(),
                vICMS = ICMSTax.ToXmlDecimal(),
            };

            // A rate of zero or below skips FCP entirely, so pFCP and vFCP are left out rather
            // than written as zero, and icmsDetails.FCP stays 0.
            if (taxData.Item.TaxesBrazil.FcpTax > 0)
            {
                Cst00Details.pFCP = taxData.Item.TaxesBrazil.FcpTax.ToXmlPercentage();

                decimal FCPTax = IcmsTaxCalculator.CalculateFCPTax(taxData, taxBase);
                Cst00Details.vFCP = FCPTax.ToXmlDecimal();

                icmsDetails.FCP = FCPTax;
            }

            // VBC records the base that vICMS was actually computed on. The FCP total is set only
            // inside the branch above.
            icmsDetails.ICMS = ICMSTax;
            icmsDetails.VBC = taxBase;

            return Cst00Details;
        }

        /// <summary>
        /// Own ICMS and substitution, both derived from the full base. The substitution base is
        /// computed first because both the substitution tax and the substitution FCP use it.
        /// </summary>
        private object BuildIcmsCst10Details(ItemTaxCalculationData taxData, IcmsDetails icmsDetails, decimal taxBase)
        {
            decimal ICMSSTTaxBase = IcmsTaxCalculator.CalculateIcmsSubstitutionTaxBase(taxData, taxBase);
            decimal ICMSSTTax = IcmsTaxCalculator.CalculateIcmsSubstitutionTax(taxData, ICMSSTTaxBase);
            // The deduction call receives the full taxBase together with the substitution tax
            // computed just above, so it must run after that line.
            decimal ICMSSTTaxWithDeduction = IcmsTaxCalculator.CalculateIcmsSubstitutionTaxWithDeduction(taxData, taxBase, ICMSSTTax);

            decimal ICMSTax = IcmsTaxCalculator.CalculateIcmsTax(taxData, taxBase);

            TNFeInfNFeDetImpostoICMSICMS10 Cst10Details = new TNFeInfNFeDetImpostoICMSICMS10
            {
                orig = taxData.Item.NcmRegion == 0 ? 0 : Torig.Item1,
                CST = TNFeInfNFeDetImpostoICMSICMS10CST.Item10,
                modBC = TNFeInfNFeDetImpostoICMSICMS10ModBC.Item0,
                vBC = taxBase.ToXmlDecimal(),
                pICMS = taxData.Item.IcmsTax.ToXmlPercentage(),
                vICMS = ICMSTax.ToXmlDecimal(),
                modBCST = TNFeInfNFeDetImpostoICMSICMS10ModBCST.Item4,
                pMVAST = taxData.Item.TaxesBrazil.MVASTTax.ToXmlPercentage(),
                pRedBCST = taxData.Item.TaxesBrazil.RedBCSTTax.ToXmlPercentage(),
                vBCST = ICMSSTTaxBase.ToXmlDecimal(),
                pICMSST = taxData.Item.TaxesBrazil.ICMSSTTax.ToXmlDecimal(),
                vICMSST = ICMSSTTax.ToXmlDecimal(),
                vICMSSTDeson = ICMSSTTaxWithDeduction.ToXmlDecimal(),
                motDesICMSST = TNFeInfNFeDetImpostoICMSICMS10MotDesICMSST.Item9
            };

            // vBCFCP reuses the full base, so here the FCP base equals vBC.
            if (taxData.Item.TaxesBrazil.FcpTax > 0)
            {
                Cst10Details.vBCFCP = taxBase.ToXmlDecimal();
                Cst10Details.pFCP = taxData.Item.TaxesBrazil.FcpTax.ToXmlPercentage();

                decimal FCPTax = IcmsTaxCalculator.CalculateFCPTax(taxData, taxBase);
                Cst10Details.vFCP = FCPTax.ToXmlDecimal();

                icmsDetails.FCP = FCPTax;
            }

            // Substitution FCP depends on its own rate, FcpSTTax, and is computed on the
            // substitution base, separately from the FcpTax branch. An item can get either, both
            // or neither.
            if (taxData.Item.TaxesBrazil.FcpSTTax > 0)
            {
                Cst10Details.vBCFCPST = ICMSSTTaxBase.ToXmlDecimal();
                Cst10Details.pFCPST = taxData.Item.TaxesBrazil.FcpSTTax.ToXmlPercentage();

                decimal FCPSTTax = IcmsTaxCalculator.CalculateIcmsSubstitutionFcpTax(taxData, ICMSSTTaxBase);
                Cst10Details.vFCPST = FCPSTTax.ToXmlDecimal();

                icmsDetails.FCPST = FCPSTTax;
            }

            // These four totals are set whether or not the FCP branches ran. The vICMSSTDeson
            // amount has no matching property in IcmsDetails.
            icmsDetails.ICMSST = ICMSSTTax;
            icmsDetails.ICMS = ICMSTax;
            icmsDetails.VBC = taxBase;
            icmsDetails.VBCST = ICMSSTTaxBase;

            return Cst10Details;
        }

        /// <summary>
        /// Reduced-base case: the base is reduced first and ICMS is computed on the reduced base.
        /// The deduction call gets the full base together with that tax.
        /// </summary>
        private object BuildIcmsCst20Details(ItemTaxCalculationData taxData, IcmsDetails icmsDetails, decimal taxBase)
        {
            // vBC, vBCFCP, the FCP amount and the VBC total all use this reduced value. A change
            // to how the base is reduced therefore reaches every one of them.
            decimal ICMSReducedTaxBase = IcmsTaxCalculator.CalculateIcmsReducedTaxBase(taxData, taxBase);
            decimal ICMSTax = IcmsTaxCalculator.CalculateIcmsTax(taxData, ICMSReducedTaxBase);
            decimal ICMSTaxWithDeduction = IcmsTaxCalculator.CalculateIcmsTaxWithDeduction(taxData, taxBase, ICMSTax);

            TNFeInfNFeDetImpostoICMSICMS20 Cst20Details = new TNFeInfNFeDetImpostoICMSICMS20
            {
                orig = taxData.Item.NcmRegion == 0 ? 0 : Torig.Item1,
                CST = TNFeInfNFeDetImpostoICMSICMS20CST.Item20,
                modBC = TNFeInfNFeDetImpostoICMSICMS20ModBC.Item0,
                vBC = ICMSReducedTaxBase.ToXmlDecimal(),
                pICMS = taxData.Item.IcmsTax.ToXmlPercentage(),
                vICMS = ICMSTax.ToXmlDecimal(),
                pRedBC = taxData.Item.TaxesBrazil.RedBCTax.ToXmlPercentage(),
                vICMSDeson = ICMSTaxWithDeduction.ToXmlDecimal(),
                motDesICMS = TNFeInfNFeDetImpostoICMSICMS20MotDesICMS.Item9
            };

            if (taxData.Item.TaxesBrazil.FcpTax > 0)
            {
                Cst20Details.vBCFCP = ICMSReducedTaxBase.ToXmlDecimal();
                Cst20Details.pFCP = taxData.Item.TaxesBrazil.FcpTax.ToXmlPercentage();

                decimal FCPTax = IcmsTaxCalculator.CalculateFCPTax(taxData, ICMSReducedTaxBase);
                Cst20Details.vFCP = FCPTax.ToXmlDecimal();

                icmsDetails.FCP = FCPTax;
            }

            // The ICMSDeson total is the same value written to vICMSDeson.
            icmsDetails.ICMSDeson = ICMSTaxWithDeduction;
            icmsDetails.ICMS = ICMSTax;
            icmsDetails.VBC = ICMSReducedTaxBase;

            return Cst20Details;
        }

        /// <summary>
        /// Substitution group with no own-operation fields. ICMS on the full base is reported only
        /// as vICMSDeson and the ICMSDeson total, so the ICMS and VBC totals stay zero for code 30.
        /// </summary>
        private object BuildIcmsCst30Details(ItemTaxCalculationData taxData, IcmsDetails icmsDetails, decimal taxBase)
        {
            decimal ICMSSTTaxBase = IcmsTaxCalculator.CalculateIcmsSubstitutionTaxBase(taxData, taxBase);
            decimal ICMSSTTax = IcmsTaxCalculator.CalculateIcmsSubstitutionTax(taxData, ICMSSTTaxBase);
            decimal ICMSTax = IcmsTaxCalculator.CalculateIcmsTax(taxData, taxBase);

            TNFeInfNFeDetImpostoICMSICMS30 Cst30Details = new TNFeInfNFeDetImpostoICMSICMS30
            {
                orig = taxData.Item.NcmRegion == 0 ? 0 : Torig.Item1,
                CST = TNFeInfNFeDetImpostoICMSICMS30CST.Item30,
                modBCST = TNFeInfNFeDetImpostoICMSICMS30ModBCST.Item4,
                pMVAST = taxData.Item.TaxesBrazil.MVASTTax.ToXmlPercentage(),
                pRedBCST = taxData.Item.TaxesBrazil.RedBCSTTax.ToXmlPercentage(),
                vBCST = ICMSSTTaxBase.ToXmlDecimal(),
                pICMSST = taxData.Item.TaxesBrazil.ICMSSTTax.ToXmlPercentage(),
                vICMSST = ICMSSTTax.ToXmlDecimal(),
                vICMSDeson = ICMSTax.ToXmlDecimal(),
                motDesICMS = TNFeInfNFeDetImpostoICMSICMS30MotDesICMS.Item9
            };

            // Same rule as the CST 10 builder: substitution FCP is computed on the substitution
            // base, and only when FcpSTTax is positive.
            if (taxData.Item.TaxesBrazil.FcpSTTax > 0)
            {
                Cst30Details.vBCFCPST = ICMSSTTaxBase.ToXmlDecimal();
                Cst30Details.pFCPST = taxData.Item.TaxesBrazil.FcpSTTax.ToXmlPercentage();

                decimal FCPSTTax = IcmsTaxCalculator.CalculateIcmsSubstitutionFcpTax(taxData, ICMSSTTaxBase);
                Cst30Details.vFCPST = FCPSTTax.ToXmlDecimal();

                icmsDetails.FCPST = FCPSTTax;
            }

            icmsDetails.ICMSDeson = ICMSTax;
            icmsDetails.ICMSST = ICMSSTTax;
            icmsDetails.VBCST = ICMSSTTaxBase;

            return Cst30Details;
        }

        /// <summary>
        /// Group for codes 40, 41 and 50. It sets only orig, CST and a relieved amount, which is
        /// ICMS on the full base. Only ICMSDeson is filled in the totals.
        /// </summary>
        private object BuildIcmsCst40Details(ItemTaxCalculationData taxData, IcmsDetails icmsDetails, decimal taxBase, int icmsRealCode)
        {
            decimal ICMSTax = IcmsTaxCalculator.CalculateIcmsTax(taxData, taxBase);

            TNFeInfNFeDetImpostoICMSICMS40 Cst40Details = new TNFeInfNFeDetImpostoICMSICMS40();
            Cst40Details.orig = taxData.Item.NcmRegion == 0 ? 0 : Torig.Item1;
            Cst40Details.CST = EnumHelper.FromXmlValue<TNFeInfNFeDetImpostoICMSICMS40CST>((object)icmsRealCode);
            Cst40Details.vICMSDeson = ICMSTax.ToXmlDecimal();
            Cst40Details.motDesICMS = TNFeInfNFeDetImpostoICMSICMS40MotDesICMS.Item9;
            // Under the XmlSerializer Specified convention, setting this to true makes motDesICMS
            // appear in the output.
            Cst40Details.motDesICMSSpecified = true;

            icmsDetails.ICMSDeson = ICMSTax;

            return Cst40Details;
        }

        /// <summary>
        /// Deferral case built on the reduced base. ICMS on that base is the operation amount
        /// written to vICMSOp. The deferred part comes from DifTax on the same base, and the two
        /// are combined into the vICMS amount.
        /// </summary>
        private object BuildIcmsCst51Details(ItemTaxCalculationData taxData, IcmsDetails icmsDetails, decimal taxBase)
        {
            decimal ICMSReducedTaxBase = IcmsTaxCalculator.CalculateIcmsReducedTaxBase(taxData, taxBase);
            decimal ICMSTax = IcmsTaxCalculator.CalculateIcmsTax(taxData, ICMSReducedTaxBase);
            decimal ICMSDeferralTax = IcmsTaxCalculator.CalculateIcmsDeferralTax(taxData, ICMSReducedTaxBase);
            // This combined amount, not the operation amount, becomes the ICMS total, so vICMS and
            // the total always agree.
            decimal ICMSDeferralAmount = IcmsTaxCalculator.CalculateIcmsDeferralAmount(ICMSDeferralTax, ICMSTax);

            TNFeInfNFeDetImpostoICMSICMS51 Cst51Details = new TNFeInfNFeDetImpostoICMSICMS51
            {
                orig = taxData.Item.NcmRegion == 0 ? 0 : Torig.Item1,
                CST = TNFeInfNFeDetImpostoICMSICMS51CST.Item51,
                modBC = TNFeInfNFeDetImpostoICMSICMS51ModBC.Item0,
                pRedBC = taxData.Item.TaxesBrazil.RedBCTax.ToXmlPercentage(),
                vBC = ICMSReducedTaxBase.ToXmlDecimal(),
                pICMS = taxData.Item.IcmsTax.ToXmlPercentage(),
                vICMSOp = ICMSTax.ToXmlDecimal(),
                pDif = taxData.Item.TaxesBrazil.DifTax.ToXmlPercentage(),
                vICMSDif = ICMSDeferralTax.ToXmlDecimal(),
                vICMS = ICMSDeferralAmount.ToXmlDecimal()
            };

            // FCP here is computed on the reduced base, so vBCFCP matches vBC.
            if (taxData.Item.TaxesBrazil.FcpTax > 0)
            {
                Cst51Details.vBCFCP = ICMSReducedTaxBase.ToXmlDecimal();
                Cst51Details.pFCP = taxData.Item.TaxesBrazil.FcpTax.ToXmlPercentage();

                decimal FCPTax = IcmsTaxCalculator.CalculateFCPTax(taxData, ICMSReducedTaxBase);
                Cst51Details.vFCP = FCPTax.ToXmlDecimal();

                icmsDetails.FCP = FCPTax;
            }

            // VBC holds the reduced base and ICMS holds the combined amount. The deferred amount
            // is not stored in the totals.
            icmsDetails.VBC = ICMSReducedTaxBase;
            icmsDetails.ICMS = ICMSDeferralAmount;

            return Cst51Details;
        }

        /// <summary>
        /// Retained-substitution group built directly on taxBase. vBCSTRet is the full base and
        /// vICMSSTRet is the substitution tax on it, and no separate substitution base is derived.
        /// </summary>
        private object BuildIcmsCst60Details(ItemTaxCalculationData taxData, decimal taxBase)
        {
            TNFeInfNFeDetImpostoICMSICMS60 Cst60Details = new TNFeInfNFeDetImpostoICMSICMS60
            {
                orig = taxData.Item.NcmRegion == 0 ? 0 : Torig.Item1,
                CST = TNFeInfNFeDetImpostoICMSICMS60CST.Item60,
                pST = taxData.Item.TaxesBrazil.STTax.ToXmlPercentage(),
                vBCSTRet = taxBase.ToXmlDecimal(),
                vICMSSTRet = IcmsTaxCalculator.CalculateIcmsSubstitutionTax(taxData, taxBase).ToXmlDecimal()
            };

            // The effective fields are filled only when TaxesBrazil.IcmsTax is positive. With a
            // zero rate, the group carries only the retained amounts.
            if (taxData.Item.TaxesBrazil.IcmsTax > 0)
            {
                decimal ICMSReducedTaxBase = IcmsTaxCalculator.CalculateIcmsReducedTaxBase(taxData, taxBase);

                Cst60Details.pRedBCEfet = taxData.Item.TaxesBrazil.RedBCTax.ToXmlPercentage();
                Cst60Details.vBCEfet = ICMSReducedTaxBase.ToXmlPercentage();
                Cst60Details.pICMSEfet = taxData.Item.TaxesBrazil.IcmsTax.ToXmlPercentage();
                Cst60Details.vICMSEfet = IcmsTaxCalculator.CalculateIcmsTax(taxData, ICMSReducedTaxBase).ToXmlDecimal();
            }

            return Cst60Details;
        }

        /// <summary>
        /// Both bases are used here. The substitution base and tax come from the full taxBase,
        /// while own ICMS is computed on the reduced base.
        /// </summary>
        private object BuildIcmsCst70Details(ItemTaxCalculationData taxData, IcmsDetails icmsDetails, decimal taxBase)
        {
            decimal ICMSSTTaxBase = IcmsTaxCalculator.CalculateIcmsSubstitutionTaxBase(taxData, taxBase);
            decimal ICMSSTTax = IcmsTaxCalculator.CalculateIcmsSubstitutionTax(taxData, ICMSSTTaxBase);
            // The substitution deduction gets the substitution base and tax. The own deduction
            // below gets the full base and the reduced-base tax.
            decimal ICMSSTTaxWithDeduction = IcmsTaxCalculator.CalculateIcmsSubstitutionTaxWithDeduction(taxData, ICMSSTTaxBase, ICMSSTTax);

            decimal ICMSReducedTaxBase = IcmsTaxCalculator.CalculateIcmsReducedTaxBase(taxData, taxBase);
            decimal ICMSTax = IcmsTaxCalculator.CalculateIcmsTax(taxData, ICMSReducedTaxBase);
            decimal ICMSTaxWithDeduction = IcmsTaxCalculator.CalculateIcmsTaxWithDeduction(taxData, taxBase, ICMSTax);

            TNFeInfNFeDetImpostoICMSICMS70 Cst70Details = new TNFeInfNFeDetImpostoICMSICMS70
            {
                CST = TNFeInfNFeDetImpostoICMSICMS70CST.Item70,
                modBC = TNFeInfNFeDetImpostoICMSICMS70ModBC.Item0,
                modBCST = TNFeInfNFeDetImpostoICMSICMS70ModBCST.Item4,
                orig = taxData.Item.NcmRegion == 0 ? 0 : Torig.Item1,
                vBC = ICMSReducedTaxBase.ToXmlDecimal(),
                pICMS = taxData.Item.IcmsTax.ToXmlPercentage(),
                vICMS = ICMSTax.ToXmlDecimal(),
                vBCST = ICMSSTTaxBase.ToXmlDecimal(),
                pICMSST = taxData.Item.TaxesBrazil.ICMSSTTax.ToXmlPercentage(),
                vICMSST = ICMSSTTax.ToXmlDecimal(),
                pRedBC = taxData.Item.TaxesBrazil.RedBCTax.ToXmlPercentage(),
                pRedBCST = taxData.Item.TaxesBrazil.RedBCSTTax.ToXmlPercentage(),
                vICMSDeson = ICMSTaxWithDeduction.ToXmlDecimal(),
                motDesICMS = TNFeInfNFeDetImpostoICMSICMS70MotDesICMS.Item9,
                vICMSSTDeson = ICMSSTTaxWithDeduction.ToXmlDecimal(),
                motDesICMSST = TNFeInfNFeDetImpostoICMSICMS70MotDesICMSST.Item9
            };

            // FCP uses the reduced base, matching vBC. Substitution FCP below uses the
            // substitution base.
            if (taxData.Item.TaxesBrazil.FcpTax > 0)
            {
                Cst70Details.vBCFCP = ICMSReducedTaxBase.ToXmlDecimal();
                Cst70Details.pFCP = taxData.Item.TaxesBrazil.FcpTax.ToXmlPercentage();

                decimal FCPTax = IcmsTaxCalculator.CalculateFCPTax(taxData, ICMSReducedTaxBase);
                Cst70Details.vFCP = FCPTax.ToXmlDecimal();

                icmsDetails.FCP = FCPTax;
            }

            if (taxData.Item.TaxesBrazil.FcpSTTax > 0)
            {
                Cst70Details.vBCFCPST = ICMSSTTaxBase.ToXmlDecimal();
                Cst70Details.pFCPST = taxData.Item.TaxesBrazil.FcpSTTax.ToXmlPercentage();

                decimal FCPSTTax = IcmsTaxCalculator.CalculateIcmsSubstitutionFcpTax(taxData, ICMSSTTaxBase);
                Cst70Details.vFCPST = FCPSTTax.ToXmlDecimal();

                icmsDetails.FCPST = FCPSTTax;
            }

            // Five totals are set. VBC is the reduced base and VBCST is the substitution base.
            icmsDetails.ICMSST = ICMSSTTax;
            icmsDetails.VBCST = ICMSSTTaxBase;
            icmsDetails.ICMSDeson = ICMSTaxWithDeduction;
            icmsDetails.ICMS = ICMSTax;
            icmsDetails.VBC = ICMSReducedTaxBase;

            return Cst70Details;
        }

        /// <summary>
        /// Own ICMS, FCP and substitution are all computed on the full taxBase, and every field is
        /// written without any rate check. Unlike the CST 00, 10 and 20 builders, this one fills
        /// the FCP fields and the FCP total even when FcpTax is zero.
        /// </summary>
        private object BuildIcmsCst90Details(ItemTaxCalculationData taxData, IcmsDetails icmsDetails, decimal taxBase)
        {
            decimal ICMSSTTaxBase = IcmsTaxCalculator.CalculateIcmsSubstitutionTaxBase(taxData, taxBase);
            decimal ICMSSTTax = IcmsTaxCalculator.CalculateIcmsSubstitutionTax(taxData, ICMSSTTaxBase);
            decimal ICMSSTTaxWithDeduction = IcmsTaxCalculator.CalculateIcmsSubstitutionTaxWithDeduction(taxData, ICMSSTTaxBase, ICMSSTTax);

            decimal ICMSTax = IcmsTaxCalculator.CalculateIcmsTax(taxData, taxBase);

            decimal FCPTax = IcmsTaxCalculator.CalculateFCPTax(taxData, taxBase);

            TNFeInfNFeDetImpostoICMSICMS90 Cst90Details = new TNFeInfNFeDetImpostoICMSICMS90();
            Cst90Details.orig = taxData.Item.NcmRegion == 0 ? 0 : Torig.Item1;
            Cst90Details.CST = TNFeInfNFeDetImpostoICMSICMS90CST.Item90;
            Cst90Details.modBC = TNFeInfNFeDetImpostoICMSICMS90ModBC.Item0;
            Cst90Details.vBC = taxBase.ToXmlDecimal();
            Cst90Details.vBCFCP = taxBase.ToXmlDecimal();
            Cst90Details.pICMS = taxData.Item.IcmsTax.ToXmlPercentage();
            Cst90Details.vICMS = ICMSTax.ToXmlDecimal();
            Cst90Details.pFCP = taxData.Item.TaxesBrazil.FcpTax.ToXmlPercentage();
            Cst90Details.vFCP = FCPTax.ToXmlDecimal();
            Cst90Details.vBCST = ICMSSTTaxBase.ToXmlDecimal();
            Cst90Details.pICMSST = taxData.Item.TaxesBrazil.ICMSSTTax.ToXmlPercentage();
            Cst90Details.vICMSST = ICMSSTTax.ToXmlDecimal();
            // False keeps motDesICMS out of the XML. motDesICMSST below is still written together
            // with vICMSSTDeson.
            Cst90Details.motDesICMSSpecified = false;
            Cst90Details.pMVAST = taxData.Item.TaxesBrazil.MVASTTax.ToXmlPercentage();
            Cst90Details.pRedBCST = taxData.Item.TaxesBrazil.RedBCSTTax.ToXmlPercentage();
            Cst90Details.vICMSSTDeson = ICMSSTTaxWithDeduction.ToXmlDecimal();
            Cst90Details.motDesICMSST = TNFeInfNFeDetImpostoICMSICMS90MotDesICMSST.Item9;

            // The ICMSDeson total is not set here. The substitution deduction, like in the CST 10
            // and 70 builders, has no matching property in IcmsDetails.
            icmsDetails.ICMS = ICMSTax;
            icmsDetails.ICMSST = ICMSSTTax;
            icmsDetails.VBCST = ICMSSTTaxBase;
            icmsDetails.VBC = taxBase;
            icmsDetails.FCP = FCPTax;

            return Cst90Details;
        }

        /// <summary>
        /// Carries only the SN credit: pCredSN is the item's credit rate and vCredICMSSN is the
        /// calculator's credit on the full base. Nothing is written to IcmsDetails.
        /// </summary>
        private object BuildIcmsCst101Details(ItemTaxCalculationData taxData, decimal taxBase)
        {
            TNFeInfNFeDetImpostoICMSICMSSN101 Cst101Details = new TNFeInfNFeDetImpostoICMSICMSSN101
            {
                orig = taxData.Item.NcmRegion == 0 ? 0 : Torig.Item1,
                CSOSN = TNFeInfNFeDetImpostoICMSICMSSN101CSOSN.Item101,
                pCredSN = taxData.Item.TaxesBrazil.CredSNTax.ToXmlPercentage(),
                vCredICMSSN = IcmsTaxCalculator.CalculateSimplifiedNationalIcmsCreditTax(taxData, taxBase).ToXmlDecimal()
            };

            return Cst101Details;
        }

        /// <summary>
        /// Serves four CSOSN codes. origSpecified forces orig into the XML, and the CSOSN value is
        /// converted from the code passed in; for example, 300 arrives as 300.
        /// </summary>
        private object BuildIcmsCst102Details(ItemTaxCalculationData taxData, int icmsRealCode)
        {
            TNFeInfNFeDetImpostoICMSICMSSN102 Cst102Details = new TNFeInfNFeDetImpostoICMSICMSSN102
            {
                orig = taxData.Item.NcmRegion == 0 ? 0 : Torig.Item1,
                origSpecified = true,
                CSOSN = EnumHelper.FromXmlValue<TNFeInfNFeDetImpostoICMSICMSSN102CSOSN>((object)icmsRealCode)
            };

            return Cst102Details;
        }

        /// <summary>
        /// Substitution base and tax are derived from the full base, plus the SN credit on the full
        /// base. The totals get only the substitution amounts, and FCPST only when FcpSTTax is
        /// positive.
        /// </summary>
        private object BuildIcmsCst201Details(ItemTaxCalculationData taxData, IcmsDetails icmsDetails, decimal taxBase)
        {
            decimal ICMSSTTaxBase = IcmsTaxCalculator.CalculateIcmsSubstitutionTaxBase(taxData, taxBase);
            decimal ICMSSTTax = IcmsTaxCalculator.CalculateIcmsSubstitutionTax(taxData, ICMSSTTaxBase);

            TNFeInfNFeDetImpostoICMSICMSSN201 Cst201Details = new TNFeInfNFeDetImpostoICMSICMSSN201
            {
                orig = taxData.Item.NcmRegion == 0 ? 0 : Torig.Item1,
                CSOSN = TNFeInfNFeDetImpostoICMSICMSSN201CSOSN.Item201,
                modBCST = TNFeInfNFeDetImpostoICMSICMSSN201ModBCST.Item4,
                pMVAST = taxData.Item.TaxesBrazil.MVASTTax.ToXmlPercentage(),
                pRedBCST = taxData.Item.TaxesBrazil.RedBCSTTax.ToXmlPercentage(),
                vBCST = ICMSSTTaxBase.ToXmlDecimal(),
                pICMSST = taxData.Item.TaxesBrazil.ICMSSTTax.ToXmlPercentage(),
                vICMSST = ICMSSTTax.ToXmlDecimal(),
                pCredSN = taxData.Item.TaxesBrazil.CredSNTax.ToXmlPercentage(),
                vCredICMSSN = IcmsTaxCalculator.CalculateSimplifiedNationalIcmsCreditTax(taxData, taxBase).ToXmlDecimal()
            };

            if (taxData.Item.TaxesBrazil.FcpSTTax > 0)
            {
                Cst201Details.vBCFCPST = ICMSSTTaxBase.ToXmlDecimal();
                Cst201Details.pFCPST = taxData.Item.TaxesBrazil.FcpSTTax.ToXmlPercentage();

                decimal FCPSTTax = IcmsTaxCalculator.CalculateIcmsSubstitutionFcpTax(taxData, ICMSSTTaxBase);
                Cst201Details.vFCPST = FCPSTTax.ToXmlDecimal();

                icmsDetails.FCPST = FCPSTTax;
            }

            icmsDetails.ICMSST = ICMSSTTax;
            icmsDetails.VBCST = ICMSSTTaxBase;

            return Cst201Details;
        }

        /// <summary>
        /// Same substitution fields as the CSOSN 201 builder but without the credit. CSOSN comes
        /// from the code passed in, so codes 202 and 203 share this body.
        /// </summary>
        private object BuildIcmsCst202Details(ItemTaxCalculationData taxData, IcmsDetails icmsDetails, decimal taxBase, int icmsRealCode)
        {
            decimal ICMSSTTaxBase = IcmsTaxCalculator.CalculateIcmsSubstitutionTaxBase(taxData, taxBase);
            decimal ICMSSTTax = IcmsTaxCalculator.CalculateIcmsSubstitutionTax(taxData, ICMSSTTaxBase);

            TNFeInfNFeDetImpostoICMSICMSSN202 Cst202Details = new TNFeInfNFeDetImpostoICMSICMSSN202
            {
                orig = taxData.Item.NcmRegion == 0 ? 0 : Torig.Item1,
                CSOSN = EnumHelper.FromXmlValue<TNFeInfNFeDetImpostoICMSICMSSN202CSOSN>((object)icmsRealCode),
                modBCST = TNFeInfNFeDetImpostoICMSICMSSN202ModBCST.Item4,
                pMVAST = taxData.Item.TaxesBrazil.MVASTTax.ToXmlPercentage(),
                pRedBCST = taxData.Item.TaxesBrazil.RedBCSTTax.ToXmlPercentage(),
                vBCST = ICMSSTTaxBase.ToXmlDecimal(),
                pICMSST = taxData.Item.TaxesBrazil.ICMSSTTax.ToXmlPercentage(),
                vICMSST = ICMSSTTax.ToXmlDecimal()
            };

            if (taxData.Item.TaxesBrazil.FcpSTTax > 0)
            {
                Cst202Details.vBCFCPST = ICMSSTTaxBase.ToXmlDecimal();
                Cst202Details.pFCPST = taxData.Item.TaxesBrazil.FcpSTTax.ToXmlPercentage();

                decimal FCPSTTax = IcmsTaxCalculator.CalculateIcmsSubstitutionFcpTax(taxData, ICMSSTTaxBase);
                Cst202Details.vFCPST = FCPSTTax.ToXmlDecimal();

                icmsDetails.FCPST = FCPSTTax;
            }

            icmsDetails.ICMSST = ICMSSTTax;
            icmsDetails.VBCST = ICMSSTTaxBase;

            return Cst202Details;
        }

        /// <summary>
        /// Retained-substitution group like the CST 60 builder, built on taxBase. It also adds
        /// retained FCP when FcpSTTax is positive, and it is the only builder that sets FCPSTRet.
        /// </summary>
        private object BuildIcmsCst500Details(ItemTaxCalculationData taxData, IcmsDetails icmsDetails, decimal taxBase)
        {
            TNFeInfNFeDetImpostoICMSICMSSN500 Cst500Details = new TNFeInfNFeDetImpostoICMSICMSSN500
            {
                orig = taxData.Item.NcmRegion == 0 ? 0 : Torig.Item1,
                CSOSN = TNFeInfNFeDetImpostoICMSICMSSN500CSOSN.Item500,
                vBCSTRet = taxBase.ToXmlDecimal(),
                pST = taxData.Item.TaxesBrazil.STTax.ToXmlPercentage(),
                vICMSSTRet = IcmsTaxCalculator.CalculateIcmsSubstitutionTax(taxData, taxBase).ToXmlDecimal()
            };

            // The effective fields are written only for a positive TaxesBrazil.IcmsTax, and they
            // are computed on the reduced base.
            if (taxData.Item.TaxesBrazil.IcmsTax > 0)
            {
                decimal ICMSReducedTaxBase = IcmsTaxCalculator.CalculateIcmsReducedTaxBase(taxData, taxBase);

                Cst500Details.pRedBCEfet = taxData.Item.TaxesBrazil.RedBCTax.ToXmlPercentage();
                Cst500Details.vBCEfet = ICMSReducedTaxBase.ToXmlPercentage();
                Cst500Details.pICMSEfet = taxData.Item.TaxesBrazil.IcmsTax.ToXmlPercentage();
                Cst500Details.vICMSEfet = IcmsTaxCalculator.CalculateIcmsTax(taxData, ICMSReducedTaxBase).ToXmlDecimal();
            }

            if (taxData.Item.TaxesBrazil.FcpSTTax > 0)
            {
                Cst500Details.pFCPSTRet = taxData.Item.TaxesBrazil.FcpSTTax.ToXmlPercentage();
                Cst500Details.vBCFCPSTRet = taxBase.ToXmlDecimal();
                Cst500Details.vFCPSTRet = IcmsTaxCalculator.CalculateIcmsSubstitutionFcpTax(taxData, taxBase).ToXmlDecimal();

                // Parsed back from the string already written to vFCPSTRet, so the total equals
                // the amount the XML carries rather than the calculator's raw decimal.
                icmsDetails.FCPSTRet = StringUtils.StringToDecimal(Cst500Details.vFCPSTRet);
            }

            return Cst500Details;
        }

        /// <summary>
        /// Own ICMS on the reduced base only: vBC and the VBC total are the reduced base, and vICMS
        /// is the tax on it. No substitution amounts are computed.
        /// </summary>
        private object BuildIcmsCst900Details(ItemTaxCalculationData taxData, IcmsDetails icmsDetails, decimal taxBase)
        {
            decimal ICMSReducedTaxBase = IcmsTaxCalculator.CalculateIcmsReducedTaxBase(taxData, taxBase);
            decimal ICMSTax = IcmsTaxCalculator.CalculateIcmsTax(taxData, ICMSReducedTaxBase);

            TNFeInfNFeDetImpostoICMSICMSSN900 Cst900Details = new TNFeInfNFeDetImpostoICMSICMSSN900();
            Cst900Details.orig = taxData.Item.NcmRegion == 0 ? 0 : Torig.Item1;
            Cst900Details.origSpecified = true;
            Cst900Details.CSOSN = TNFeInfNFeDetImpostoICMSICMSSN900CSOSN.Item900;
            Cst900Details.modBC = TNFeInfNFeDetImpostoICMSICMSSN900ModBC.Item0;
            Cst900Details.vBC = ICMSReducedTaxBase.ToXmlDecimal();
            Cst900Details.pRedBC = taxData.Item.TaxesBrazil.RedBCTax.ToXmlPercentage();
            Cst900Details.pICMS = taxData.Item.IcmsTax.ToXmlPercentage();
            Cst900Details.vICMS = ICMSTax.ToXmlDecimal();
            // False leaves modBCST out of the XML. origSpecified above forces orig in.
            Cst900Details.modBCSTSpecified = false;

            icmsDetails.ICMS = ICMSTax;
            icmsDetails.VBC = ICMSReducedTaxBase;

            return Cst900Details;
        }
    }
}
