using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.SAT.XMLModels
{
    [Serializable]
    [XmlType(Namespace = "")]
    [XmlRoot("envCFe", Namespace = "", IsNullable = false)]
    public class envCFe
    {
        public string cUF { get; set; }

        public string tpAmb { get; set; }

        public string idLote { get; set; }

        public string dhEnvio { get; set; }

        public string nSeg { get; set; }

        public string nserieSAT { get; set; }

        [XmlArrayItem("CFe", IsNullable = false)]
        public CFe[] LoteCFe { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }
}
