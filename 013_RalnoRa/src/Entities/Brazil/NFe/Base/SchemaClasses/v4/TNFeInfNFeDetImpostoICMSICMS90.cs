using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImpostoICMSICMS90
    {
        public Torig orig { get; set; }

        public TNFeInfNFeDetImpostoICMSICMS90CST CST { get; set; }

        public TNFeInfNFeDetImpostoICMSICMS90ModBC modBC { get; set; }

        [XmlIgnore]
        public bool modBCSpecified { get; set; }

        public string vBC { get; set; }

        public string pICMS { get; set; }

        public string vICMS { get; set; }

        public string vBCFCP { get; set; }

        public string pFCP { get; set; }

        public string vFCP { get; set; }

        public string pMVAST { get; set; }

        public string pRedBCST { get; set; }

        public string vBCST { get; set; }

        public string pICMSST { get; set; }

        public string vICMSST { get; set; }

        public TNFeInfNFeDetImpostoICMSICMS90MotDesICMS motDesICMS { get; set; }

        [XmlIgnore]
        public bool motDesICMSSpecified { get; set; }

        public string vICMSSTDeson { get; set; }

        public TNFeInfNFeDetImpostoICMSICMS90MotDesICMSST motDesICMSST { get; set; }

        [XmlIgnore]
        public bool motDesICMSSTSpecified { get; set; }
    }
}
