using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.SAT.XMLModels
{
    [Serializable]
    [XmlType(Namespace = "")]
    public class envCFeCFeInfCFeTotalDescAcrEntr
    {
        public string vDescSubtot { get; set; }

        public string vAcresSubtot { get; set; }
    }
}
