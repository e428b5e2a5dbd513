using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("enviNFe", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class TEnviNFe
    {
        public string idLote { get; set; }

        public TEnviNFeIndSinc indSinc { get; set; }

        [XmlElement("NFe")]
        public TNFe[] NFe { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }
}
