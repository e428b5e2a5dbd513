using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.SAT.XMLModels
{
    [Serializable]
    [XmlType(Namespace = "")]
    public class envCFeCFeInfCFeDetImpostoICMSICMSSN900
    {
        public string Orig { get; set; }

        public string CSOSN { get; set; }

        public string pICMS { get; set; }

        public string vICMS { get; set; }
    }
}
