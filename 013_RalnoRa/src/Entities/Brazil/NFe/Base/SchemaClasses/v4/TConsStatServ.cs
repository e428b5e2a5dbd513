using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("consStatServ", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class TConsStatServ
    {
        public TAmb tpAmb { get; set; }

        public TCodUfIBGE cUF { get; set; }

        public TConsStatServXServ xServ { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }
}
