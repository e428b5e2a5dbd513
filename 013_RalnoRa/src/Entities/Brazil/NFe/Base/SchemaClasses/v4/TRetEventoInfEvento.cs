using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TRetEventoInfEvento
    {
        public TAmb tpAmb { get; set; }

        public string verAplic { get; set; }

        public TCOrgaoIBGE cOrgao { get; set; }

        public string cStat { get; set; }

        public string xMotivo { get; set; }

        public string chNFe { get; set; }

        public string tpEvento { get; set; }

        public string xEvento { get; set; }

        public string nSeqEvento { get; set; }

        public string cOrgaoAutor { get; set; }

        public string dhRegEvento { get; set; }

        public string nProt { get; set; }

        [XmlAttribute(DataType = "ID")]
        public string Id { get; set; }
    }
}
