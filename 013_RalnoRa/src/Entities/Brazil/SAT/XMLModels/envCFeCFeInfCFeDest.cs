using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.SAT.XMLModels
{
    [Serializable]
    [XmlType(Namespace = "")]
    public class envCFeCFeInfCFeDest
    {
        public string CNPJ { get; set; }

        public string CPF { get; set; }

        public string xNome { get; set; }
    }
}
