using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImpostoICMSICMS30
    {
        public Torig orig { get; set; }

        public TNFeInfNFeDetImpostoICMSICMS30CST CST { get; set; }

        public TNFeInfNFeDetImpostoICMSICMS30ModBCST modBCST { get; set; }

        public string pMVAST { get; set; }

        public string pRedBCST { get; set; }

        public string vBCST { get; set; }

        public string pICMSST { get; set; }

        public string vICMSST { get; set; }

        public string vBCFCPST { get; set; }

        public string pFCPST { get; set; }

        public string vFCPST { get; set; }

        public string vICMSDeson { get; set; }

        public TNFeInfNFeDetImpostoICMSICMS30MotDesICMS motDesICMS { get; set; }

        [XmlIgnore]
        public bool motDesICMSSpecified { get; set; }
    }
}
