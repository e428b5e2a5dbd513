using System.Globalization;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Entities.Brazil.NFCe.Elements.v4
{
    /// <summary>
    /// One item line (det) of the invoice, mapped to and from the schema class TNFeInfNFeDet.
    /// </summary>
    public class Detail : NFCeElement<TNFeInfNFeDet>
    {
        /// <summary>
        /// 1-based line number.
        /// </summary>
        public string nItem { get; set; }
        public TNFeInfNFeDetProd Product { get; set; }
        public TNFeInfNFeDetImposto Tax { get; set; }
        public TNFeInfNFeDetImpostoDevol ReturnTax { get; set; }
        public string AdditionalInfo { get; set; }
        /// <summary>
        /// Item total with the IBS/CBS reform taxes (vItem); left out of the XML while null.
        /// </summary>
        public decimal? vItem { get; set; }
        public TNFeInfNFeDetDFeReferenciado RelatedDFe { get; set; }

        public override TNFeInfNFeDet ToBasic()
        {
            return new TNFeInfNFeDet
            {
                nItem = nItem,
                prod = Product,
                imposto = Tax,
                impostoDevol = ReturnTax,
                infAdProd = AdditionalInfo,
                vItem = vItem?.ToString("0.00", CultureInfo.InvariantCulture),
                DFeReferenciado = RelatedDFe
            };
        }

        public static Detail FromBasic(TNFeInfNFeDet det)
        {
            return new Detail
            {
                nItem = det.nItem,
                Product = det.prod,
                Tax = det.imposto,
                ReturnTax = det.impostoDevol,
                AdditionalInfo = det.infAdProd,
                vItem = string.IsNullOrEmpty(det.vItem) ? (decimal?)null : decimal.Parse(det.vItem, CultureInfo.InvariantCulture),
                RelatedDFe = det.DFeReferenciado
            };
        }
    }
}
