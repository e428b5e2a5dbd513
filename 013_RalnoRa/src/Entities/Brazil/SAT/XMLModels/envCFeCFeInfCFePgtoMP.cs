using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.SAT.XMLModels
{
    [Serializable]
    [XmlType(Namespace = "")]
    public class envCFeCFeInfCFePgtoMP
    {
        public string cMP { get; set; }

        public string vMP { get; set; }

        public string cAdmC { get; set; }
    }
}
