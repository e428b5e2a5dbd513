using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImpostoICMSICMS40
    {
        public Torig orig { get; set; }

        public TNFeInfNFeDetImpostoICMSICMS40CST CST { get; set; }

        public string vICMSDeson { get; set; }

        public TNFeInfNFeDetImpostoICMSICMS40MotDesICMS motDesICMS { get; set; }

        [XmlIgnore]
        public bool motDesICMSSpecified { get; set; }
    }
}
