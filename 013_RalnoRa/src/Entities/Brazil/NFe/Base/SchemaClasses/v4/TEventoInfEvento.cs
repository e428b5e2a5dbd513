using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TEventoInfEvento
    {
        public TCOrgaoIBGE cOrgao { get; set; }

        public TAmb tpAmb { get; set; }

        [XmlElement("CNPJ", typeof(string))]
        [XmlElement("CPF", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }

        [XmlIgnore]
        public ItemChoiceType4 ItemElementName { get; set; }

        public string chNFe { get; set; }

        public string dhEvento { get; set; }

        public string tpEvento { get; set; }

        public string nSeqEvento { get; set; }

        public string verEvento { get; set; }

        public TEventoInfEventoDetEvento detEvento { get; set; }

        [XmlAttribute(DataType = "ID")]
        public string Id { get; set; }
    }
}
