using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.SAT.XMLModels
{
    [Serializable]
    [XmlType(Namespace = "")]
    public class envCFeCFeInfCFeDetImpostoCOFINS
    {
        public envCFeCFeInfCFeDetImpostoCOFINSCOFINSAliq COFINSAliq { get; set; }

        public envCFeCFeInfCFeDetImpostoCOFINSCOFINSQtde COFINSQtde { get; set; }

        public envCFeCFeInfCFeDetImpostoCOFINSCOFINSNT COFINSNT { get; set; }

        public envCFeCFeInfCFeDetImpostoCOFINSCOFINSSN COFINSSN { get; set; }

        public envCFeCFeInfCFeDetImpostoCOFINSCOFINSOutr COFINSOutr { get; set; }
    }
}
