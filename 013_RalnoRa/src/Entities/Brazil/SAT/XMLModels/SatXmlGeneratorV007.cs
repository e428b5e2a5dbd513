/*
 * Supplies version "0.07" to the SAT generator base and builds each sold line's product block from
 * the body line and its item.
 */
using RalnoRa.Utils;

namespace RalnoRa.Entities.Brazil.SAT.XMLModels
{
    public class SatXmlGeneratorV007 : SatXmlGeneratorBase
    {
        public SatXmlGeneratorV007(SatConfigBE satConfig) : base(satConfig) { }

        protected override string VersionXml => "0.07";

        protected override envCFeCFeInfCFeDetProd GetDetProd(DocumentBodyBE body, ItemBE item)
        {
            // Quantity has four decimals and unit price two, both forced to a dot separator; NCM
            // goes through the base's zero-padding.
            var productDet = new envCFeCFeInfCFeDetProd
            {
                cProd = body.ItemKeyId,
                xProd = body.ItemDescription.GetClearString(true),
                NCM = GetNcmCode(item.NcmCode),
                CFOP = item.Cfop.ToString(),
                uCom = "UND",
                qCom = body.Quantity.ToString("0.0000").Replace(",", "."),
                vUnCom = body.RetailPrice.ToString("0.00").Replace(",", "."),
                indRegra = "A"
            };

            return productDet;
        }
    }
}
