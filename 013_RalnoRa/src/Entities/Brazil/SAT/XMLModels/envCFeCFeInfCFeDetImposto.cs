using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.SAT.XMLModels
{
    [Serializable]
    [XmlType(Namespace = "")]
    public class envCFeCFeInfCFeDetImposto
    {
        public string vItem12741 { get; set; }

        public envCFeCFeInfCFeDetImpostoICMS ICMS { get; set; }

        public envCFeCFeInfCFeDetImpostoPIS PIS { get; set; }

        public envCFeCFeInfCFeDetImpostoCOFINS COFINS { get; set; }
    }
}
