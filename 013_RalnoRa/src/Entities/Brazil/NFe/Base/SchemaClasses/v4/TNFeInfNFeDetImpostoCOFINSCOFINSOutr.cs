using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImpostoCOFINSCOFINSOutr
    {
        public TNFeInfNFeDetImpostoCOFINSCOFINSOutrCST CST { get; set; }

        [XmlElement("pCOFINS", typeof(string))]
        [XmlElement("qBCProd", typeof(string))]
        [XmlElement("vAliqProd", typeof(string))]
        [XmlElement("vBC", typeof(string))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public string[] Items { get; set; }

        [XmlIgnore]
        public ItemsChoiceType3[] ItemsElementName { get; set; }

        public string vCOFINS { get; set; }
    }
}
