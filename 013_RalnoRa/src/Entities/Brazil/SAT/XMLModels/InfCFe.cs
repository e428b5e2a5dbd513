using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.SAT.XMLModels
{
    [Serializable]
    [XmlType(Namespace = "")]
    public class InfCFe
    {
        public envCFeCFeInfCFeIde ide { get; set; }

        public envCFeCFeInfCFeEmit emit { get; set; }

        public envCFeCFeInfCFeDest dest { get; set; }

        [XmlElement("det")]
        public envCFeCFeInfCFeDet[] det { get; set; }

        public envCFeCFeInfCFeTotal total { get; set; }

        public envCFeCFeInfCFePgto pgto { get; set; }

        [XmlAttribute]
        public string versao { get; set; }

        [XmlAttribute]
        public string versaoDadosEnt { get; set; }

        [XmlAttribute]
        public string versaoSB { get; set; }

        [XmlAttribute]
        public string Id { get; set; }
    }
}
