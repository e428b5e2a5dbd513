using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDet
    {
        public TNFeInfNFeDetProd prod { get; set; }

        public TNFeInfNFeDetImposto imposto { get; set; }

        public TNFeInfNFeDetImpostoDevol impostoDevol { get; set; }

        public string infAdProd { get; set; }

        public string vItem { get; set; }

        public TNFeInfNFeDetDFeReferenciado DFeReferenciado { get; set; }

        [XmlAttribute]
        public string nItem { get; set; }
    }
}
