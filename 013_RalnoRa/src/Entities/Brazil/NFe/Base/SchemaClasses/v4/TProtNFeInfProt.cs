using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TProtNFeInfProt
    {
        public TAmb tpAmb { get; set; }

        public string verAplic { get; set; }

        public string chNFe { get; set; }

        public string dhRecbto { get; set; }

        public string nProt { get; set; }

        [XmlElement(DataType = "base64Binary")]
        public byte[] digVal { get; set; }

        public string cStat { get; set; }

        public string xMotivo { get; set; }

        [XmlAttribute(DataType = "ID")]
        public string Id { get; set; }
    }
}
