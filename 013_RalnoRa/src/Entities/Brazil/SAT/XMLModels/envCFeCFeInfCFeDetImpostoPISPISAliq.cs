using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.SAT.XMLModels
{
    [Serializable]
    [XmlType(Namespace = "")]
    public class envCFeCFeInfCFeDetImpostoPISPISAliq
    {
        public string CST { get; set; }

        public string vBC { get; set; }

        public string pPIS { get; set; }

        public string vPIS { get; set; }
    }
}
