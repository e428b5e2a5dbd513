using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.SAT.XMLModels
{
    [Serializable]
    [XmlType(Namespace = "")]
    public class envCFeCFeInfCFeIde
    {
        public string cUF { get; set; }

        public string cNF { get; set; }

        public string mod { get; set; }

        public string nserieSAT { get; set; }

        public string nCFe { get; set; }

        public string dEmi { get; set; }

        public string hEmi { get; set; }

        public string cDV { get; set; }

        public string tpAmb { get; set; }

        public string CNPJ { get; set; }

        public string signAC { get; set; }

        public string assinaturaQRCODE { get; set; }

        public string numeroCaixa { get; set; }
    }
}
