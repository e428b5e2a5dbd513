using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.SAT.XMLModels
{
    [Serializable]
    [XmlType(Namespace = "")]
    public class envCFeCFeInfCFeDetImpostoCOFINSCOFINSAliq
    {
        public string CST { get; set; }

        public string vBC { get; set; }

        public string pCOFINS { get; set; }

        public string vCOFINS { get; set; }
    }
}
