using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TEventoInfEventoDetEvento
    {
        public string descEvento { get; set; }

        public string cOrgaoAutor { get; set; }

        public string tpAutor { get; set; }

        public string verAplic { get; set; }

        public string nProt { get; set; }

        public string xJust { get; set; }

        public string chNFeRef { get; set; }

        public string xCorrecao { get; set; }

        public string xCondUso { get; set; }

        public string indAceitacao { get; set; }

        public string tpEventoAut { get; set; }

        public string nProtEvento { get; set; }

        [XmlAttribute]
        public string versao { get; set; }
    }
}
