using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.SAT.XMLModels
{
    [Serializable]
    [XmlType(Namespace = "")]
    public class envCFeCFeInfCFeTotal
    {
        public string vCFe { get; set; }

        public envCFeCFeInfCFeTotalDescAcrEntr DescAcrEntr { get; set; }

        public string vCFeLei12741 { get; set; }
    }
}
