using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImposto
    {
        [XmlElement("ICMS", typeof(TNFeInfNFeDetImpostoICMS))]
        public object[] Items { get; set; }

        public TNFeInfNFeDetImpostoPIS PIS { get; set; }

        public TNFeInfNFeDetImpostoCOFINS COFINS { get; set; }

        public TTribNFe IBSCBS { get; set; }
    }
}
