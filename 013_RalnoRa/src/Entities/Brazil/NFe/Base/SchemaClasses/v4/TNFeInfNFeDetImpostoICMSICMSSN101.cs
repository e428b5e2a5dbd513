using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImpostoICMSICMSSN101
    {
        public Torig orig { get; set; }

        public TNFeInfNFeDetImpostoICMSICMSSN101CSOSN CSOSN { get; set; }

        public string pCredSN { get; set; }

        public string vCredICMSSN { get; set; }
    }
}
