using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDest
    {
        [XmlElement("CNPJ", typeof(string))]
        [XmlElement("CPF", typeof(string))]
        [XmlElement("idEstrangeiro", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }

        [XmlIgnore]
        public ItemChoiceType3 ItemElementName { get; set; }

        public string xNome { get; set; }

        public TEndereco enderDest { get; set; }

        public TNFeInfNFeDestIndIEDest indIEDest { get; set; }

        public string IE { get; set; }

        public string ISUF { get; set; }

        public string IM { get; set; }

        public string email { get; set; }
    }
}
