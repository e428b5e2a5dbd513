using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeEmit
    {
        [XmlElement("CNPJ", typeof(string))]
        [XmlElement("CPF", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }

        [XmlIgnore]
        public ItemChoiceType2 ItemElementName { get; set; }

        public string xNome { get; set; }

        public string xFant { get; set; }

        public TEnderEmi enderEmit { get; set; }

        public string IE { get; set; }

        public string IEST { get; set; }

        public string IM { get; set; }

        public string CNAE { get; set; }

        public TNFeInfNFeEmitCRT CRT { get; set; }
    }
}
