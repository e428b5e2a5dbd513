using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("retConsSitNFe", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class TRetConsSitNFe
    {
        public string cStat { get; set; }

        public TProtNFe protNFe { get; set; }

        [XmlElement("procEventoNFe")]
        public TProcEvento[] procEventoNFe { get; set; }
    }
}
