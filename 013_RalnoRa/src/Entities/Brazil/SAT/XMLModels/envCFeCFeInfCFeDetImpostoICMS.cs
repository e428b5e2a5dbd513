using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.SAT.XMLModels
{
    [Serializable]
    [XmlType(Namespace = "")]
    public class envCFeCFeInfCFeDetImpostoICMS
    {
        public envCFeCFeInfCFeDetImpostoICMSICMS00 ICMS00 { get; set; }

        public envCFeCFeInfCFeDetImpostoICMSICMS40 ICMS40 { get; set; }

        public envCFeCFeInfCFeDetImpostoICMSICMSSN102 ICMSSN102 { get; set; }

        public envCFeCFeInfCFeDetImpostoICMSICMSSN900 ICMSSN900 { get; set; }
    }
}
