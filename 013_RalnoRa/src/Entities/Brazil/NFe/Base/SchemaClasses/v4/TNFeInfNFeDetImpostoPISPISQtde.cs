using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImpostoPISPISQtde
    {
        public TNFeInfNFeDetImpostoPISPISQtdeCST CST { get; set; }

        public string qBCProd { get; set; }

        public string vAliqProd { get; set; }

        public string vPIS { get; set; }
    }
}
