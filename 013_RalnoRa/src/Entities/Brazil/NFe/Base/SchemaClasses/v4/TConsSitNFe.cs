using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("consSitNFe", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class TConsSitNFe
    {
        public TAmb tpAmb { get; set; }

        public TConsSitNFeXServ xServ { get; set; }

        public string chNFe { get; set; }

        [XmlAttribute]
        public TVerConsSitNFe versao { get; set; }
    }
}
