using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.SAT.XMLModels
{
    [Serializable]
    [XmlType(Namespace = "")]
    public class envCFeCFeInfCFeDetImpostoPIS
    {
        public envCFeCFeInfCFeDetImpostoPISPISAliq PISAliq { get; set; }

        public envCFeCFeInfCFeDetImpostoPISPISQtde PISQtde { get; set; }

        public envCFeCFeInfCFeDetImpostoPISPISNT PISNT { get; set; }

        public envCFeCFeInfCFeDetImpostoPISPISSN PISSN { get; set; }

        public envCFeCFeInfCFeDetImpostoPISPISOutr PISOutr { get; set; }
    }
}
