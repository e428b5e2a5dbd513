using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.SAT.XMLModels
{
    [Serializable]
    [XmlType(Namespace = "")]
    [XmlRoot("CFe", Namespace = "", IsNullable = false)]
    public class CFe
    {
        public InfCFe infCFe { get; set; }
    }
}
