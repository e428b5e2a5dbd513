using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImpostoICMSICMSSN900
    {
        public Torig orig { get; set; }

        [XmlIgnore]
        public bool origSpecified { get; set; }

        public TNFeInfNFeDetImpostoICMSICMSSN900CSOSN CSOSN { get; set; }

        public TNFeInfNFeDetImpostoICMSICMSSN900ModBC modBC { get; set; }

        [XmlIgnore]
        public bool modBCSpecified { get; set; }

        public string vBC { get; set; }

        public string pRedBC { get; set; }

        public string pICMS { get; set; }

        public string vICMS { get; set; }

        public TNFeInfNFeDetImpostoICMSICMSSN900ModBCST modBCST { get; set; }

        [XmlIgnore]
        public bool modBCSTSpecified { get; set; }
    }
}
