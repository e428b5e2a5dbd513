using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("retConsReciNFe", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class TRetConsReciNFe
    {
        public string cStat { get; set; }

        public string xMotivo { get; set; }

        [XmlElement("protNFe")]
        public TProtNFe[] protNFe { get; set; }
    }
}
