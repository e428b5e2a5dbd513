using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TRetInutNFeInfInut
    {
        public TAmb tpAmb { get; set; }

        public string verAplic { get; set; }

        public string cStat { get; set; }

        public string xMotivo { get; set; }

        public TCodUfIBGE cUF { get; set; }

        public string ano { get; set; }

        public string CNPJ { get; set; }

        public TMod mod { get; set; }

        public string serie { get; set; }

        public string nNFIni { get; set; }

        public string nNFFin { get; set; }

        public string dhRecbto { get; set; }

        public string nProt { get; set; }

        [XmlAttribute(DataType = "ID")]
        public string Id { get; set; }
    }
}
