using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("envEvento", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class TEnvEvento
    {
        public string idLote { get; set; }

        [XmlElement("evento")]
        public TEvento[] evento { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }
}
