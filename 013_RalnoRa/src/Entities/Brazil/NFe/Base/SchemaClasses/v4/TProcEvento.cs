using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [XmlRoot("procEventoNFe", Namespace = "http://www.portalfiscal.inf.br/nfe", IsNullable = false)]
    public class TProcEvento
    {
        public TEvento evento { get; set; }

        public TRetEvento retEvento { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }
}
