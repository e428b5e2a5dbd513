using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImpostoICMSICMS20
    {
        public Torig orig { get; set; }

        public TNFeInfNFeDetImpostoICMSICMS20CST CST { get; set; }

        public TNFeInfNFeDetImpostoICMSICMS20ModBC modBC { get; set; }

        public string pRedBC { get; set; }

        public string vBC { get; set; }

        public string pICMS { get; set; }

        public string vICMS { get; set; }

        public string vBCFCP { get; set; }

        public string pFCP { get; set; }

        public string vFCP { get; set; }

        public string vICMSDeson { get; set; }

        public TNFeInfNFeDetImpostoICMSICMS20MotDesICMS motDesICMS { get; set; }

        [XmlIgnore]
        public bool motDesICMSSpecified { get; set; }
    }
}
