using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImpostoICMSICMS51
    {
        public Torig orig { get; set; }

        public TNFeInfNFeDetImpostoICMSICMS51CST CST { get; set; }

        public TNFeInfNFeDetImpostoICMSICMS51ModBC modBC { get; set; }

        [XmlIgnore]
        public bool modBCSpecified { get; set; }

        public string pRedBC { get; set; }

        public string vBC { get; set; }

        public string pICMS { get; set; }

        public string vICMSOp { get; set; }

        public string pDif { get; set; }

        public string vICMSDif { get; set; }

        public string vICMS { get; set; }

        public string vBCFCP { get; set; }

        public string pFCP { get; set; }

        public string vFCP { get; set; }
    }
}
