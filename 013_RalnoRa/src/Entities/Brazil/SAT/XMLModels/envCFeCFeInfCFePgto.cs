using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.SAT.XMLModels
{
    [Serializable]
    [XmlType(Namespace = "")]
    public class envCFeCFeInfCFePgto
    {
        [XmlElement("MP")]
        public envCFeCFeInfCFePgtoMP[] MP { get; set; }

        public string vTroco { get; set; }
    }
}
