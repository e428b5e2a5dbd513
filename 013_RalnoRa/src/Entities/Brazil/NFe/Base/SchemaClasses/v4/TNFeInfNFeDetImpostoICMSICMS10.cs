using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImpostoICMSICMS10
    {
        public Torig orig { get; set; }

        public TNFeInfNFeDetImpostoICMSICMS10CST CST { get; set; }

        public TNFeInfNFeDetImpostoICMSICMS10ModBC modBC { get; set; }

        public string vBC { get; set; }

        public string pICMS { get; set; }

        public string vICMS { get; set; }

        public string vBCFCP { get; set; }

        public string pFCP { get; set; }

        public string vFCP { get; set; }

        public TNFeInfNFeDetImpostoICMSICMS10ModBCST modBCST { get; set; }

        public string pMVAST { get; set; }

        public string pRedBCST { get; set; }

        public string vBCST { get; set; }

        public string pICMSST { get; set; }

        public string vICMSST { get; set; }

        public string vBCFCPST { get; set; }

        public string pFCPST { get; set; }

        public string vFCPST { get; set; }

        public string vICMSSTDeson { get; set; }

        public TNFeInfNFeDetImpostoICMSICMS10MotDesICMSST motDesICMSST { get; set; }

        [XmlIgnore]
        public bool motDesICMSSTSpecified { get; set; }
    }
}
