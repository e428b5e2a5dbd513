/*
 * Supplies version "0.08" to the SAT generator base and builds each sold line's product block,
 * adding a CEST code to the fields of the 0.07 block.
 */
using RalnoRa.Utils;

namespace RalnoRa.Entities.Brazil.SAT.XMLModels
{
    public class SatXmlGeneratorV008 : SatXmlGeneratorBase
    {
        public SatXmlGeneratorV008(SatConfigBE satConfig) : base(satConfig) { }

        protected override string VersionXml => "0.08";

        protected override envCFeCFeInfCFeDetProd GetDetProd(DocumentBodyBE body, ItemBE item)
        {
            // CEST is the item's code left-padded to seven digits, so 123456 becomes "0123456";
            // the other fields and their formatting match the 0.07 generator.
            var productDet = new envCFeCFeInfCFeDetProd
            {
                cProd = body.ItemKeyId,
                xProd = body.ItemDescription.GetClearString(true),
                NCM = GetNcmCode(item.NcmCode),
                CFOP = item.Cfop.ToString(),
                uCom = "UND",
                qCom = body.Quantity.ToString("0.0000").Replace(",", "."),
                vUnCom = body.RetailPrice.ToString("0.00").Replace(",", "."),
                indRegra = "A",
                CEST = item.CestCode.ToString().PadLeft(7, '0')
            };

            return productDet;
        }
    }
}
