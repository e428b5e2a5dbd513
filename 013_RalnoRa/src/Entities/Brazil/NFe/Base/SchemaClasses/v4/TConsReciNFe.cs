using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("consReciNFe", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class TConsReciNFe
    {
        public TAmb tpAmb { get; set; }

        public string nRec { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }
}
