using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImpostoCOFINSCOFINSAliq
    {
        public TNFeInfNFeDetImpostoCOFINSCOFINSAliqCST CST { get; set; }

        public string vBC { get; set; }

        public string pCOFINS { get; set; }

        public string vCOFINS { get; set; }
    }
}
