using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.SAT.XMLModels
{
    [Serializable]
    [XmlType(Namespace = "")]
    public class envCFeCFeInfCFeDetProd
    {
        public string cProd { get; set; }

        public string cEAN { get; set; }

        public string xProd { get; set; }

        public string NCM { get; set; }

        public string CEST { get; set; }

        public string CFOP { get; set; }

        public string uCom { get; set; }

        public string qCom { get; set; }

        public string vUnCom { get; set; }

        public string vProd { get; set; }

        public string indRegra { get; set; }

        public string vDesc { get; set; }

        public string vOutro { get; set; }

        public string vItem { get; set; }
    }
}
