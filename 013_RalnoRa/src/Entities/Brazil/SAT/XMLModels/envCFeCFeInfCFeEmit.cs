using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.SAT.XMLModels
{
    [Serializable]
    [XmlType(Namespace = "")]
    public class envCFeCFeInfCFeEmit
    {
        public string CNPJ { get; set; }

        public string xNome { get; set; }

        public string xFant { get; set; }

        public envCFeCFeInfCFeEmitEnderEmit enderEmit { get; set; }

        public string IE { get; set; }

        public string IM { get; set; }

        public string cRegTrib { get; set; }

        public string cRegTribISSQN { get; set; }

        public string indRatISSQN { get; set; }
    }
}
