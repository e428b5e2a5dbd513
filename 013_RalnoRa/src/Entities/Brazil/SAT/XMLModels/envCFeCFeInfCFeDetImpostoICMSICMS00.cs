using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.SAT.XMLModels
{
    [Serializable]
    [XmlType(Namespace = "")]
    public class envCFeCFeInfCFeDetImpostoICMSICMS00
    {
        public string Orig { get; set; }

        public string CST { get; set; }

        public string pICMS { get; set; }

        public string vICMS { get; set; }
    }
}
