/*
 * Builds the ICMS tax block for one line of a sales document in an electronic invoice and returns
 * it with the computed amounts. GetICMSDetails looks up the item's tax situation code through
 * FiscalTaxesBrazilProvider, using the database held by the instance. One switch branch then fills
 * the matching schema class with rates and amounts as dot-decimal strings. Every amount is rounded
 * to two places away from zero, and the tax totals in IcmsDetails are parsed back from those
 * strings so they agree with what is written. The base passed by reference is lowered in some
 * branches, so the caller must read it back after the call.
 */
using System;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Business.Brazil.NFCe
{
    public class NFeIcmsDetailsProvider
    {
        #region private properties

        /// <summary>
        /// Database context handed to FiscalTaxesBrazilProvider on every GetICMSDetails call; it is
        /// set once by the constructor and not changed afterwards.
        /// </summary>
        private DbUniversal _currentDb;

        #endregion private properties

        /// <summary>
        /// The parameterless form chains to the other constructor with Db.CurrentDatabase, so
        /// lookups use whatever database that property returns when the object is built.
        /// </summary>
        public NFeIcmsDetailsProvider() : this (Db.CurrentDatabase) { }
        public NFeIcmsDetailsProvider(DbUniversal dbContext) {
            _currentDb = dbContext;
        }

        /// <summary>
        /// Maps the item's ICMS code to one CST or CSOSN schema object and computes its values from
        /// itemVBC and the item's tax rates. itemVBC is passed by reference: codes 20, 30 and 70
        /// subtract the exempted amount from it, so after the call it holds the reduced base, while
        /// other codes leave it as passed. A code with no branch returns IcmsDetails with zero
        /// totals and never assigns the wrapper's Item.
        /// </summary>
        public IcmsDetails GetICMSDetails(SalesDocumentDetail docDetail, ref decimal itemVBC)
        {
            IcmsDetails icmsDetails = new IcmsDetails();
            // A missing tax record gives null, which becomes -1 below, and no case matches -1, so
            // the method returns an empty result.
            var icmsState = new Data.Providers.FiscalTaxesBrazilProvider(this._currentDb).Get(docDetail.Item.TaxesBrazil.IcmsCode);
            int cstCode = (icmsState != null) ? icmsState.Code : -1;
            // Only whether NcmRegion is zero matters here: zero gives origin Item0 and any other
            // value gives Item1, in every branch.
            int itemNcm = docDetail.Item.NcmRegion;

            switch (cstCode)
            {
                // Full ICMS on the whole base, with vICMS = base × IcmsTax / 100; for example, a
                // base of 100.00 at 18% gives vICMS 18.00.
                case 0:
                    TNFeInfNFeDetImpostoICMSICMS00 itemICMS00 = new TNFeInfNFeDetImpostoICMSICMS00();
                    itemICMS00.orig = (itemNcm == 0) ? Torig.Item0 : Torig.Item1;
                    itemICMS00.CST = TNFeInfNFeDetImpostoICMSICMS00CST.Item00;
                    itemICMS00.modBC = TNFeInfNFeDetImpostoICMSICMS00ModBC.Item0;
                    // Amounts use "0.00" and rates use "0.00##", which gives two to four decimals:
                    // 18 becomes "18.00" and 12.345 stays "12.345". Replacing the comma makes the
                    // text dot-decimal even when the current culture writes a comma.
                    itemICMS00.vBC = itemVBC.ToString("0.00").Replace(",", ".");
                    itemICMS00.pICMS = docDetail.Item.IcmsTax.ToString("0.00##").Replace(",", ".");
                    // AwayFromZero settles a midpoint upward for positive values: a base of 10.50
                    // at 5% is 0.525, which becomes 0.53 instead of the 0.52 that banker's
                    // rounding would give.
                    itemICMS00.vICMS = Math.Round((itemVBC) * (docDetail.Item.IcmsTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");
                    // FCP fields are written only for a nonzero rate; otherwise they stay
                    // unassigned on the schema object.
                    if (docDetail.Item.TaxesBrazil.FcpTax != 0)
                    {
                        itemICMS00.pFCP = docDetail.Item.TaxesBrazil.FcpTax.ToString("0.00##").Replace(",", ".");
                        itemICMS00.vFCP = Math.Round((itemVBC) * (docDetail.Item.TaxesBrazil.FcpTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");
                    }
                    // The totals are read back from the formatted strings rather than recomputed,
                    // so they equal the rounded values that go into the document.
                    icmsDetails.FCP = Utils.StringUtils.StringToDecimal(itemICMS00.vFCP);
                    icmsDetails.ICMS = Utils.StringUtils.StringToDecimal(itemICMS00.vICMS);
                    icmsDetails.VBC = itemVBC;
                    icmsDetails.NFeInfNFeDetImpostoICMS.Item = itemICMS00;

                    break;

                // Own ICMS computed as in code 0, plus tax substitution with base mode Item4 and
                // an ST base built from the own base with a markup and a reduction.
                case 10:
                    TNFeInfNFeDetImpostoICMSICMS10 itemICMS10 = new TNFeInfNFeDetImpostoICMSICMS10();

                    itemICMS10.orig = (itemNcm == 0) ? Torig.Item0 : Torig.Item1;
                    itemICMS10.CST = TNFeInfNFeDetImpostoICMSICMS10CST.Item10;

                    itemICMS10.modBC = TNFeInfNFeDetImpostoICMSICMS10ModBC.Item0;
                    itemICMS10.vBC = itemVBC.ToString("0.00").Replace(",", ".");
                    itemICMS10.pICMS = docDetail.Item.IcmsTax.ToString("0.00##").Replace(",", ".");
                    itemICMS10.vICMS = Math.Round((itemVBC) * (docDetail.Item.IcmsTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");

                    itemICMS10.modBCST = TNFeInfNFeDetImpostoICMSICMS10ModBCST.Item4;

                    if (docDetail.Item.TaxesBrazil.FcpTax != 0)
                    {

                        itemICMS10.vBCFCP = itemVBC.ToString("0.00").Replace(",", ".");
                        itemICMS10.pFCP = docDetail.Item.TaxesBrazil.FcpTax.ToString("0.00##").Replace(",", ".");
                        itemICMS10.vFCP = Math.Round((itemVBC) * (docDetail.Item.TaxesBrazil.FcpTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");
                    }

                    // ST base = base × (1 + MVASTTax/100) × (1 − RedBCSTTax/100), rounded once at
                    // the end. For example, 100.00 with MVA 40 and reduction 10 gives 100 × 1.4 ×
                    // 0.9 = 126.00, and at ICMSSTTax 18 vICMSST is 22.68.
                    decimal vBCST10 = Math.Round((itemVBC) * (1 + (docDetail.Item.TaxesBrazil.MVASTTax / 100)) * (1 - (docDetail.Item.TaxesBrazil.RedBCSTTax / 100)), 2, MidpointRounding.AwayFromZero);

                    itemICMS10.pMVAST = docDetail.Item.TaxesBrazil.MVASTTax.ToString("0.00##").Replace(",", ".");
                    itemICMS10.pRedBCST = docDetail.Item.TaxesBrazil.RedBCSTTax.ToString("0.00##").Replace(",", ".");
                    itemICMS10.vBCST = vBCST10.ToString("0.00").Replace(",", ".");
                    itemICMS10.pICMSST = docDetail.Item.TaxesBrazil.ICMSSTTax.ToString("0.00").Replace(",", ".");
                    itemICMS10.vICMSST = Math.Round((vBCST10) * (docDetail.Item.TaxesBrazil.ICMSSTTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");
                    // FCP on ST is taken from the ST base, not the own base, and is written only
                    // when FcpSTTax is nonzero.
                    if (docDetail.Item.TaxesBrazil.FcpSTTax != 0)
                    {
                        itemICMS10.vBCFCPST = vBCST10.ToString("0.00").Replace(",", ".");

                        itemICMS10.pFCPST = docDetail.Item.TaxesBrazil.FcpSTTax.ToString("0.00##").Replace(",", "."); ;
                        itemICMS10.vFCPST = Math.Round((vBCST10) * (docDetail.Item.TaxesBrazil.FcpSTTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");
                    }

                    icmsDetails.FCP = Utils.StringUtils.StringToDecimal(itemICMS10.vFCP);
                    icmsDetails.FCPST = Utils.StringUtils.StringToDecimal(itemICMS10.vFCPST);
                    icmsDetails.ICMSST = Utils.StringUtils.StringToDecimal(itemICMS10.vICMSST);
                    icmsDetails.ICMS = Utils.StringUtils.StringToDecimal(itemICMS10.vICMS);
                    icmsDetails.VBC = itemVBC;
                    icmsDetails.VBCST = vBCST10;
                    icmsDetails.NFeInfNFeDetImpostoICMS.Item = itemICMS10;

                    break;

                // Reduced base: the reduction amount is reported as vICMSDeson and taken off the
                // base before ICMS is computed.
                case 20:
                    TNFeInfNFeDetImpostoICMSICMS20 itemICMS20 = new TNFeInfNFeDetImpostoICMSICMS20();

                    itemICMS20.orig = (itemNcm == 0) ? Torig.Item0 : Torig.Item1;

                    // Example: a base of 100.00 with RedBCTax 20 gives vICMSDeson 20.00.
                    itemICMS20.vICMSDeson = Math.Round((itemVBC) * (docDetail.Item.TaxesBrazil.RedBCTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");
                    // The rounded string is parsed back before subtracting, so vBC plus vICMSDeson
                    // equals the original base to the cent. In the example the base becomes 80.00,
                    // vICMS at 18% is 14.40, and because itemVBC is by reference the caller also
                    // sees 80.00.
                    itemVBC = itemVBC - Utils.StringUtils.StringToDecimal(itemICMS20.vICMSDeson);

                    itemICMS20.CST = TNFeInfNFeDetImpostoICMSICMS20CST.Item20;
                    itemICMS20.modBC = TNFeInfNFeDetImpostoICMSICMS20ModBC.Item0;
                    itemICMS20.vBC = itemVBC.ToString("0.00").Replace(",", ".");

                    itemICMS20.pICMS = docDetail.Item.IcmsTax.ToString("0.00##").Replace(",", ".");

                    itemICMS20.vICMS = Math.Round((itemVBC) * (docDetail.Item.IcmsTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");

                    // FCP here is computed on the reduced base.
                    if (docDetail.Item.TaxesBrazil.FcpTax != 0)
                    {
                        itemICMS20.vBCFCP = itemVBC.ToString("0.00").Replace(",", ".");
                        itemICMS20.pFCP = docDetail.Item.TaxesBrazil.FcpTax.ToString("0.00##").Replace(",", ".");
                        itemICMS20.vFCP = Math.Round((itemVBC) * (docDetail.Item.TaxesBrazil.FcpTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");
                    }
                    itemICMS20.pRedBC = docDetail.Item.TaxesBrazil.RedBCTax.ToString("0.00##").Replace(",", ".");

                    icmsDetails.FCP = Utils.StringUtils.StringToDecimal(itemICMS20.vFCP);
                    icmsDetails.ICMSDeson = Utils.StringUtils.StringToDecimal(itemICMS20.vICMSDeson);
                    icmsDetails.ICMS = Utils.StringUtils.StringToDecimal(itemICMS20.vICMS);
                    icmsDetails.VBC = itemVBC;
                    icmsDetails.NFeInfNFeDetImpostoICMS.Item = itemICMS20;

                    break;

                // ST without own ICMS: the exempted amount comes from RedBCSTTax, and that same
                // rate reduces the ST base a second time below.
                case 30:

                    TNFeInfNFeDetImpostoICMSICMS30 itemICMS30 = new TNFeInfNFeDetImpostoICMSICMS30();

                    itemICMS30.orig = (itemNcm == 0) ? Torig.Item0 : Torig.Item1;
                    itemICMS30.vICMSDeson = Math.Round((itemVBC) * (docDetail.Item.TaxesBrazil.RedBCSTTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");
                    // Example: a base of 100.00 with RedBCSTTax 10 gives vICMSDeson 10.00 and a
                    // base of 90.00; with MVA 40 the ST base is 90 × 1.4 × 0.9 = 113.40.
                    itemVBC = itemVBC - Utils.StringUtils.StringToDecimal(itemICMS30.vICMSDeson);

                    decimal vBCST30 = Math.Round((itemVBC) * (1 + (docDetail.Item.TaxesBrazil.MVASTTax / 100)) * (1 - (docDetail.Item.TaxesBrazil.RedBCSTTax / 100)), 2, MidpointRounding.AwayFromZero);

                    itemICMS30.CST = TNFeInfNFeDetImpostoICMSICMS30CST.Item30;

                    itemICMS30.modBCST = TNFeInfNFeDetImpostoICMSICMS30ModBCST.Item4;

                    itemICMS30.pMVAST = docDetail.Item.TaxesBrazil.MVASTTax.ToString("0.00##").Replace(",", ".");

                    itemICMS30.pRedBCST = docDetail.Item.TaxesBrazil.RedBCSTTax.ToString("0.00##").Replace(",", ".");
                    itemICMS30.vBCST = vBCST30.ToString("0.00").Replace(",", ".");

                    itemICMS30.pICMSST = docDetail.Item.TaxesBrazil.ICMSSTTax.ToString("0.00##").Replace(",", ".");

                    itemICMS30.vICMSST = Math.Round(vBCST30 * (docDetail.Item.TaxesBrazil.ICMSSTTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");

                    if (docDetail.Item.TaxesBrazil.FcpSTTax != 0)
                    {
                        itemICMS30.vBCFCPST = vBCST30.ToString("0.00").Replace(",", ".");
                        itemICMS30.pFCPST = docDetail.Item.TaxesBrazil.FcpSTTax.ToString("0.00##").Replace(",", "."); ;

                        itemICMS30.vFCPST = Math.Round((vBCST30) * (docDetail.Item.TaxesBrazil.FcpSTTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");
                    }

                    itemICMS30.pRedBCST = docDetail.Item.TaxesBrazil.RedBCSTTax.ToString("0.00##").Replace(",", ".");
                    // The exemption reason is fixed to Item9 for every item with this code.
                    itemICMS30.motDesICMS = TNFeInfNFeDetImpostoICMSICMS30MotDesICMS.Item9;

                    // Only the ST, FCP ST and exempted totals are filled; ICMS, FCP and VBC in the
                    // result stay zero for this code, even though itemVBC has already been lowered
                    // for the caller.
                    icmsDetails.FCPST = Utils.StringUtils.StringToDecimal(itemICMS30.vFCPST);
                    icmsDetails.ICMSDeson = Utils.StringUtils.StringToDecimal(itemICMS30.vICMSDeson);
                    icmsDetails.ICMSST = Utils.StringUtils.StringToDecimal(itemICMS30.vICMSST);
                    icmsDetails.VBCST = vBCST30;
                    icmsDetails.NFeInfNFeDetImpostoICMS.Item = itemICMS30;

                    break;

                // Codes 40, 41 and 50 share the ICMS40 class and differ only in the CST value.
                case 40:
                    TNFeInfNFeDetImpostoICMSICMS40 itemICMS40 = new TNFeInfNFeDetImpostoICMSICMS40();

                    itemICMS40.orig = (itemNcm == 0) ? Torig.Item0 : Torig.Item1;
                    itemICMS40.CST = TNFeInfNFeDetImpostoICMSICMS40CST.Item40;
                    // Clearing motDesICMSSpecified marks the reason as absent. No amounts are
                    // computed, so every total in the result stays zero.
                    itemICMS40.motDesICMSSpecified = false;

                    icmsDetails.NFeInfNFeDetImpostoICMS.Item = itemICMS40;

                    break;

                case 41:
                    TNFeInfNFeDetImpostoICMSICMS40 itemICMS41 = new TNFeInfNFeDetImpostoICMSICMS40();

                    itemICMS41.orig = (itemNcm == 0) ? Torig.Item0 : Torig.Item1;
                    itemICMS41.CST = TNFeInfNFeDetImpostoICMSICMS40CST.Item41;
                    itemICMS41.motDesICMSSpecified = false;

                    icmsDetails.NFeInfNFeDetImpostoICMS.Item = itemICMS41;

                    break;

                case 50:
                    TNFeInfNFeDetImpostoICMSICMS40 itemICMS50 = new TNFeInfNFeDetImpostoICMSICMS40();

                    itemICMS50.orig = (itemNcm == 0) ? Torig.Item0 : Torig.Item1;
                    itemICMS50.CST = TNFeInfNFeDetImpostoICMSICMS40CST.Item50;
                    itemICMS50.motDesICMSSpecified = false;

                    icmsDetails.NFeInfNFeDetImpostoICMS.Item = itemICMS50;

                    break;

                // Only origin, CST and base mode are set for this code, and no values or totals
                // are computed.
                case 51:
                    TNFeInfNFeDetImpostoICMSICMS51 itemICMS51 = new TNFeInfNFeDetImpostoICMSICMS51();

                    itemICMS51.orig = (itemNcm == 0) ? Torig.Item0 : Torig.Item1;
                    itemICMS51.CST = TNFeInfNFeDetImpostoICMSICMS51CST.Item51;
                    itemICMS51.modBC = TNFeInfNFeDetImpostoICMSICMS51ModBC.Item0;

                    icmsDetails.NFeInfNFeDetImpostoICMS.Item = itemICMS51;

                    break;

                // ST already charged at an earlier stage: the retained ST base is the item base
                // and vICMSSTRet = base × ICMSSTTax / 100. None of these amounts are copied into
                // the returned totals.
                case 60:
                    TNFeInfNFeDetImpostoICMSICMS60 itemICMS60 = new TNFeInfNFeDetImpostoICMSICMS60();

                    itemICMS60.orig = (itemNcm == 0) ? Torig.Item0 : Torig.Item1;

                    itemICMS60.CST = TNFeInfNFeDetImpostoICMSICMS60CST.Item60;

                    itemICMS60.pST = docDetail.Item.TaxesBrazil.STTax.ToString("0.00##").Replace(",", ".");

                    itemICMS60.vBCSTRet = itemVBC.ToString("0.00").Replace(",", ".");

                    itemICMS60.vICMSSTRet = Math.Round((itemVBC) * (docDetail.Item.TaxesBrazil.ICMSSTTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");

                    // The effective-value fields depend on TaxesBrazil.IcmsTax, not on the
                    // Item.IcmsTax used by the other branches. For example, a base of 100.00 with
                    // RedBCTax 20 and IcmsTax 18 gives vBCEfet 80.00 and vICMSEfet 14.40.
                    if (docDetail.Item.TaxesBrazil.IcmsTax != 0)
                    {
                        decimal itemChING = Math.Round((itemVBC) * (1 - (docDetail.Item.TaxesBrazil.RedBCTax / 100)), 2, MidpointRounding.AwayFromZero);
                        // These fields are formatted with the invariant culture instead of the
                        // comma replace, which produces the same dot-decimal text.
                        itemICMS60.pRedBCEfet = docDetail.Item.TaxesBrazil.RedBCTax.ToString("0.00##", System.Globalization.CultureInfo.InvariantCulture);
                        itemICMS60.vBCEfet = itemChING.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
                        itemICMS60.pICMSEfet = docDetail.Item.TaxesBrazil.IcmsTax.ToString("0.00##", System.Globalization.CultureInfo.InvariantCulture);

                        itemICMS60.vICMSEfet = Math.Round((itemChING) * (docDetail.Item.TaxesBrazil.IcmsTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);



                    }

                    icmsDetails.NFeInfNFeDetImpostoICMS.Item = itemICMS60;

                    break;

                // Reduced own base plus ST: vICMSDeson comes from RedBCTax, and the ST base is
                // built from the already reduced base.
                case 70:
                    TNFeInfNFeDetImpostoICMSICMS70 itemICMS70 = new TNFeInfNFeDetImpostoICMSICMS70();

                    itemICMS70.vICMSDeson = Math.Round((itemVBC) * (docDetail.Item.TaxesBrazil.RedBCTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");

                    // Example: a base of 100.00 with RedBCTax 20 becomes 80.00; with MVA 40 and
                    // RedBCSTTax 10 the ST base is then 80 × 1.4 × 0.9 = 100.80.
                    itemVBC = itemVBC - Utils.StringUtils.StringToDecimal(itemICMS70.vICMSDeson);

                    decimal vBCST70 = Math.Round((itemVBC) * (1 + (docDetail.Item.TaxesBrazil.MVASTTax / 100)) * (1 - (docDetail.Item.TaxesBrazil.RedBCSTTax / 100)), 2, MidpointRounding.AwayFromZero);

                    itemICMS70.CST = TNFeInfNFeDetImpostoICMSICMS70CST.Item70;
                    itemICMS70.modBC = TNFeInfNFeDetImpostoICMSICMS70ModBC.Item0;
                    // Unlike codes 10 and 30, the ST base mode here is Item0.
                    itemICMS70.modBCST = TNFeInfNFeDetImpostoICMSICMS70ModBCST.Item0;
                    itemICMS70.orig = (itemNcm == 0) ? Torig.Item0 : Torig.Item1;

                    if (docDetail.Item.TaxesBrazil.FcpTax != 0)
                    {
                        itemICMS70.vBCFCP = itemVBC.ToString("0.00").Replace(",", ".");
                        itemICMS70.pFCP = docDetail.Item.TaxesBrazil.FcpTax.ToString("0.00##").Replace(",", ".");
                        itemICMS70.vFCP = Math.Round((itemVBC) * (docDetail.Item.TaxesBrazil.FcpTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");
                    }

                    // FCP on ST uses the ST base and is written only when FcpSTTax is nonzero.
                    if (docDetail.Item.TaxesBrazil.FcpSTTax != 0)
                    {
                        itemICMS70.vBCFCPST = vBCST70.ToString("0.00").Replace(",", ".");
                        itemICMS70.pFCPST = docDetail.Item.TaxesBrazil.FcpSTTax.ToString("0.00##").Replace(",", ".");
                        itemICMS70.vFCPST = Math.Round((vBCST70) * (docDetail.Item.TaxesBrazil.FcpSTTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");
                    }

                    itemICMS70.vBC = itemVBC.ToString("0.00").Replace(",", ".");
                    itemICMS70.pICMS = docDetail.Item.IcmsTax.ToString("0.00##").Replace(",", ".");
                    itemICMS70.vICMS = Math.Round((itemVBC) * (docDetail.Item.IcmsTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");
                    itemICMS70.vBCST = vBCST70.ToString("0.00").Replace(",", ".");
                    itemICMS70.pICMSST = docDetail.Item.TaxesBrazil.ICMSSTTax.ToString("0.00##").Replace(",", ".");
                    itemICMS70.vICMSST = Math.Round((vBCST70) * (docDetail.Item.TaxesBrazil.ICMSSTTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");
                    itemICMS70.pRedBC = docDetail.Item.TaxesBrazil.RedBCTax.ToString("0.00##").Replace(",", ".");
                    itemICMS70.pRedBCST = docDetail.Item.TaxesBrazil.RedBCSTTax.ToString("0.00##").Replace(",", ".");

                    // This branch fills every total except FCPSTRet.
                    icmsDetails.FCP = Utils.StringUtils.StringToDecimal(itemICMS70.vFCP);
                    icmsDetails.FCPST = Utils.StringUtils.StringToDecimal(itemICMS70.vFCPST);
                    icmsDetails.ICMSST = Utils.StringUtils.StringToDecimal(itemICMS70.vICMSST);
                    icmsDetails.VBCST = vBCST70;
                    icmsDetails.ICMSDeson = Utils.StringUtils.StringToDecimal(itemICMS70.vICMSDeson);
                    icmsDetails.ICMS = Utils.StringUtils.StringToDecimal(itemICMS70.vICMS);
                    icmsDetails.VBC = itemVBC;
                    icmsDetails.NFeInfNFeDetImpostoICMS.Item = itemICMS70;

                    break;

                // Own ICMS, FCP and ST are all computed on the unreduced base, and itemVBC is left
                // as passed. FCP is written even when FcpTax is zero, which gives "0.00".
                case 90:
                    TNFeInfNFeDetImpostoICMSICMS90 itemICMS90 = new TNFeInfNFeDetImpostoICMSICMS90();

                    itemICMS90.orig = (itemNcm == 0) ? Torig.Item0 : Torig.Item1;


                    itemICMS90.CST = TNFeInfNFeDetImpostoICMSICMS90CST.Item90;
                    itemICMS90.modBC = TNFeInfNFeDetImpostoICMSICMS90ModBC.Item0;
                    itemICMS90.vBC = itemVBC.ToString("0.00").Replace(",", ".");
                    itemICMS90.vBCFCP = itemVBC.ToString("0.00").Replace(",", ".");
                    itemICMS90.pICMS = docDetail.Item.IcmsTax.ToString("0.00##").Replace(",", ".");
                    itemICMS90.vICMS = Math.Round((itemVBC) * (docDetail.Item.IcmsTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");
                    itemICMS90.pFCP = docDetail.Item.TaxesBrazil.FcpTax.ToString("0.00##").Replace(",", ".");
                    itemICMS90.vFCP = Math.Round((itemVBC) * (docDetail.Item.TaxesBrazil.FcpTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");

                    // Same ST base formula as code 10, applied to the unreduced base.
                    decimal vBCST90 = Math.Round((itemVBC) * (1 + (docDetail.Item.TaxesBrazil.MVASTTax / 100)) * (1 - (docDetail.Item.TaxesBrazil.RedBCSTTax / 100)), 2, MidpointRounding.AwayFromZero);


                    itemICMS90.vBCST = vBCST90.ToString("0.00").Replace(",", ".");
                    itemICMS90.pICMSST = docDetail.Item.TaxesBrazil.ICMSSTTax.ToString("0.00##").Replace(",", ".");
                    itemICMS90.vICMSST = Math.Round((vBCST90) * (docDetail.Item.TaxesBrazil.ICMSSTTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");
                    itemICMS90.motDesICMSSpecified = false;
                    itemICMS90.pMVAST = docDetail.Item.TaxesBrazil.MVASTTax.ToString("0.00##").Replace(",", ".");
                    itemICMS90.pRedBCST = docDetail.Item.TaxesBrazil.RedBCSTTax.ToString("0.00##").Replace(",", ".");
                    itemICMS90.vBCST = vBCST90.ToString("0.00").Replace(",", ".");

                    // FCPST, ICMSDeson and FCPSTRet stay zero for this code.
                    icmsDetails.ICMS = Utils.StringUtils.StringToDecimal(itemICMS90.vICMS);
                    icmsDetails.ICMSST = Utils.StringUtils.StringToDecimal(itemICMS90.vICMSST);
                    icmsDetails.VBCST = vBCST90;
                    icmsDetails.VBC = itemVBC;
                    icmsDetails.FCP = Utils.StringUtils.StringToDecimal(itemICMS90.vFCP);
                    icmsDetails.NFeInfNFeDetImpostoICMS.Item = itemICMS90;
                    break;

                // vCredICMSSN = base × CredSNTax / 100; for example, 100.00 at 1.25 gives 1.25.
                // This credit is not copied into the returned totals.
                case 101:
                    TNFeInfNFeDetImpostoICMSICMSSN101 itemICMS101 = new TNFeInfNFeDetImpostoICMSICMSSN101();

                    itemICMS101.orig = (itemNcm == 0) ? Torig.Item0 : Torig.Item1;

                    itemICMS101.CSOSN = TNFeInfNFeDetImpostoICMSICMSSN101CSOSN.Item101;

                    itemICMS101.pCredSN = docDetail.Item.TaxesBrazil.CredSNTax.ToString("0.00##").Replace(",", ".");

                    itemICMS101.vCredICMSSN = Math.Round((itemVBC) * (docDetail.Item.TaxesBrazil.CredSNTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");

                    icmsDetails.NFeInfNFeDetImpostoICMS.Item = itemICMS101;

                    break;

                // These four codes share the ICMSSN102 class. The inner switch sets the matching
                // CSOSN, and its default branch is reached only by 102. No totals are filled.
                case 102:
                case 103: case 300: case 400:
                    TNFeInfNFeDetImpostoICMSICMSSN102 itemICMS102 = new TNFeInfNFeDetImpostoICMSICMSSN102();

                    itemICMS102.orig = (itemNcm == 0) ? Torig.Item0 : Torig.Item1;
                
                    switch (cstCode)
                    {
                        case 103:
                            itemICMS102.CSOSN = TNFeInfNFeDetImpostoICMSICMSSN102CSOSN.Item103;
                            break;
                        case 300   :
                            itemICMS102.CSOSN = TNFeInfNFeDetImpostoICMSICMSSN102CSOSN.Item300;
                            break;
                        case 400:
                            itemICMS102.CSOSN = TNFeInfNFeDetImpostoICMSICMSSN102CSOSN.Item400;
                            break;
                        default:
                            itemICMS102.CSOSN = TNFeInfNFeDetImpostoICMSICMSSN102CSOSN.Item102;
                            break;

                    }
                    icmsDetails.NFeInfNFeDetImpostoICMS.Item = itemICMS102;

                    break;

                // Same retained-ST and effective-value logic as code 60, with retained FCP ST
                // added.
                case 500:
                    TNFeInfNFeDetImpostoICMSICMSSN500 itemICMS500 = new TNFeInfNFeDetImpostoICMSICMSSN500();

                    itemICMS500.orig = (itemNcm == 0) ? Torig.Item0 : Torig.Item1;

                    itemICMS500.CSOSN = TNFeInfNFeDetImpostoICMSICMSSN500CSOSN.Item500;

                    itemICMS500.vBCSTRet = itemVBC.ToString("0.00").Replace(",", ".");

                    itemICMS500.pST = docDetail.Item.TaxesBrazil.STTax.ToString("0.00##").Replace(",", ".");

                    itemICMS500.vICMSSTRet = Math.Round((itemVBC) * (docDetail.Item.TaxesBrazil.ICMSSTTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");

                    if (docDetail.Item.TaxesBrazil.IcmsTax != 0)
                    {
                        decimal itemChING = Math.Round((itemVBC) * (1 - (docDetail.Item.TaxesBrazil.RedBCTax / 100)), 2, MidpointRounding.AwayFromZero);
                        itemICMS500.pRedBCEfet = docDetail.Item.TaxesBrazil.RedBCTax.ToString("0.00##", System.Globalization.CultureInfo.InvariantCulture);
                        itemICMS500.vBCEfet = itemChING.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
                        itemICMS500.pICMSEfet = docDetail.Item.TaxesBrazil.IcmsTax.ToString("0.00##", System.Globalization.CultureInfo.InvariantCulture);

                        itemICMS500.vICMSEfet = Math.Round((itemChING) * (docDetail.Item.TaxesBrazil.IcmsTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);


                    }
                    // FCPSTRet is the only total this code fills, and only when FcpSTTax is
                    // nonzero; like vBCSTRet, it uses the unreduced base.
                    if (docDetail.Item.TaxesBrazil.FcpSTTax != 0)
                    {
                        itemICMS500.pFCPSTRet = docDetail.Item.TaxesBrazil.FcpSTTax.ToString("0.00##").Replace(",", ".");
                        itemICMS500.vBCFCPSTRet = itemVBC.ToString("0.00").Replace(",", ".");
                        itemICMS500.vFCPSTRet = Math.Round((itemVBC) * (docDetail.Item.TaxesBrazil.FcpSTTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");
                        icmsDetails.FCPSTRet = Utils.StringUtils.StringToDecimal(itemICMS500.vFCPSTRet);
                    }
                    icmsDetails.NFeInfNFeDetImpostoICMS.Item = itemICMS500;

                    break;

                // Own ICMS on a reduced base with no exempted amount; unlike codes 20 and 70,
                // itemVBC itself is left as passed.
                case 900:     
                    TNFeInfNFeDetImpostoICMSICMSSN900 itemICMS900 = new TNFeInfNFeDetImpostoICMSICMSSN900();

                    itemICMS900.orig = (itemNcm == 0) ? Torig.Item0 : Torig.Item1;

                    itemICMS900.CSOSN = TNFeInfNFeDetImpostoICMSICMSSN900CSOSN.Item900;

                    // Setting modBCSpecified to true makes modBC part of the output; modBCST is
                    // marked absent further down.
                    itemICMS900.modBCSpecified = true;
                    itemICMS900.modBC = TNFeInfNFeDetImpostoICMSICMSSN900ModBC.Item0;
                    // Example: a base of 100.00 with RedBCTax 20 gives vBC 80.00 and, at 18%,
                    // vICMS 14.40; VBC in the result holds this reduced value.
                    decimal vBC900 = Math.Round((itemVBC) * (1 - (docDetail.Item.TaxesBrazil.RedBCTax / 100)), 2, MidpointRounding.AwayFromZero);
                    itemICMS900.vBC = vBC900.ToString("0.00").Replace(",", ".");
                    // pRedBC is written, and vBC and vICMS here use the base reduced by it.
                    itemICMS900.pRedBC = docDetail.Item.TaxesBrazil.RedBCTax.ToString("0.00##").Replace(",", ".");
                    itemICMS900.pICMS = docDetail.Item.IcmsTax.ToString("0.00##").Replace(",", ".");
                    itemICMS900.vICMS = Math.Round((vBC900) * (docDetail.Item.IcmsTax / 100), 2, MidpointRounding.AwayFromZero).ToString("0.00").Replace(",", ".");

                    itemICMS900.modBCSTSpecified = false;

                    icmsDetails.ICMS = Utils.StringUtils.StringToDecimal(itemICMS900.vICMS);
                    icmsDetails.VBC = vBC900;

                    icmsDetails.NFeInfNFeDetImpostoICMS.Item = itemICMS900;
                    break;
            }

            // The result is returned even when no case matched, so callers get zero totals rather
            // than null.
            return icmsDetails;
        }

        /// <summary>
        /// Carries the filled schema element together with decimal totals that callers can add up
        /// without parsing the strings again; any total a branch does not set stays 0.
        /// </summary>
        public class IcmsDetails
        {
            #region public properties

            public TNFeInfNFeDetImpostoICMS NFeInfNFeDetImpostoICMS { get; set; }
            public decimal ICMS { get; set; }
            public decimal ICMSDeson { get; set; }
            /// <summary>
            /// The own ICMS base as used by the branch, after any reduction it applied.
            /// </summary>
            public decimal VBC { get; set; }
            public decimal FCPST { get; set; }
            /// <summary>
            /// Filled only by code 500, and there only when FcpSTTax is nonzero.
            /// </summary>
            public decimal FCPSTRet { get; set; }
            public decimal ICMSST { get; set; }
            /// <summary>
            /// The ST base, set only by the branches that compute tax substitution: 10, 30, 70 and
            /// 90.
            /// </summary>
            public decimal VBCST { get; set; }
            public decimal FCP { get; set; }
            #endregion public properties

            public IcmsDetails()
            {
                // Creating the wrapper here lets every branch assign NFeInfNFeDetImpostoICMS.Item
                // without a null check.
                NFeInfNFeDetImpostoICMS = new TNFeInfNFeDetImpostoICMS();
            }
        }

    }
      
    
}
