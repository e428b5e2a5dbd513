using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImpostoPISPISAliq
    {
        public TNFeInfNFeDetImpostoPISPISAliqCST CST { get; set; }

        public string vBC { get; set; }

        public string pPIS { get; set; }

        public string vPIS { get; set; }
    }
}
