using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("retEnviNFe", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class TRetEnviNFe
    {
        public string cStat { get; set; }

        public string xMotivo { get; set; }

        public string dhRecbto { get; set; }

        [XmlElement("infRec", typeof(TRetEnviNFeInfRec))]
        [XmlElement("protNFe", typeof(TProtNFe))]
        public object Item { get; set; }
    }
}
