using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Brazilian tax settings of one item (table itemstaxesbrasil): CFOP, NCM/CEST, the ICMS, PIS,
    /// COFINS, IPI and ISS codes and rates, and the IBS/CBS classification of the tax reform.
    /// ShippingMod -1 means the item sets no freight mode, IbsCbsCstCode -1 means no IBS/CBS.
    /// </summary>
    public class ItemTaxesBrazil
    {
        public ItemTaxesBrazil()
        {
        }

        /// <summary>The settings of the item with that key (as an importer starts them).</summary>
        public ItemTaxesBrazil(string itemKeyId)
        {
            ItemKeyId = itemKeyId;
        }

        public string ItemKeyId { get; set; }
        public int Cfop { get; set; }
        public int NcmCode { get; set; }
        public int NcmRegion { get; set; }
        public int CestCode { get; set; }
        public int IcmsCode { get; set; }
        public decimal IcmsTax { get; set; }
        public int IpiCode { get; set; }
        public decimal IpiTax { get; set; }
        public int PisInCode { get; set; }
        public decimal PisInTax { get; set; }
        public int PisOutCode { get; set; }
        public decimal PisOutTax { get; set; }
        public int CofinsInCode { get; set; }
        public decimal CofinsInTax { get; set; }
        public int CofinsOutCode { get; set; }
        public decimal CofinsOutTax { get; set; }
        public decimal FcpTax { get; set; }
        public decimal FcpSTTax { get; set; }
        public decimal RedBCTax { get; set; }
        public decimal MVASTTax { get; set; }
        public decimal RedBCSTTax { get; set; }
        public decimal ICMSSTTax { get; set; }
        public decimal DifTax { get; set; }
        public decimal CredSNTax { get; set; }
        public decimal STTax { get; set; }
        public string BenefCode { get; set; }
        public int ShippingMod { get; set; } = -1;
        public int ISSCode { get; set; }
        public decimal ISSTax { get; set; }
        public bool HoldISS { get; set; }
        public int IbsCbsCstCode { get; set; } = -1;
        public int IbsCbsClassificationCode { get; set; }
        public decimal IbsStateRate { get; set; }
        public decimal IbsMunicipalityRate { get; set; }
        public decimal CbsFederalRate { get; set; }

        /// <summary>
        /// Rate of the selective tax (IS, Imposto Seletivo) of the tax reform, federal.
        /// </summary>
        public decimal IsFederalRate { get; set; }

        /// <summary>
        /// Tax settings read from the item itself, for an item that has no itemstaxesbrasil row.
        /// </summary>
        public static ItemTaxesBrazil FromItem(ItemBE item)
        {
            if (item == null)
            {
                return null;
            }
            return new ItemTaxesBrazil
            {
                ItemKeyId = item.KeyId,
                Cfop = item.Cfop,
                NcmCode = item.NcmCode,
                NcmRegion = item.NcmRegion,
                CestCode = item.CestCode,
                IcmsCode = item.IcmsCode,
                IcmsTax = item.IcmsTax,
                IpiCode = item.IpiCode,
                PisInCode = item.PisInCode,
                PisInTax = item.PisInTax,
                PisOutCode = item.PisOutCode,
                PisOutTax = item.PisOutTax,
                CofinsInCode = item.CofinsInCode,
                CofinsInTax = item.CofinsInTax,
                CofinsOutCode = item.CofinsOutCode,
                CofinsOutTax = item.CofinsOutTax
            };
        }

        /// <summary>
        /// A copy that can be changed for one document line without touching the item's own.
        /// </summary>
        public ItemTaxesBrazil Clone()
        {
            return (ItemTaxesBrazil)MemberwiseClone();
        }
    }
}
