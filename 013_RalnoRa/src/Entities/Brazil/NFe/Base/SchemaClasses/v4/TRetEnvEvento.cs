using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("retEnvEvento", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class TRetEnvEvento
    {
        public string idLote { get; set; }

        public TAmb tpAmb { get; set; }

        public string verAplic { get; set; }

        public TCOrgaoIBGE cOrgao { get; set; }

        public string cStat { get; set; }

        public string xMotivo { get; set; }

        [XmlElement("retEvento")]
        public TRetEvento[] retEvento { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }
}
