using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TEndereco
    {
        public string xLgr { get; set; }

        public string nro { get; set; }

        public string xBairro { get; set; }

        public string cMun { get; set; }

        public string xMun { get; set; }

        public TUf UF { get; set; }

        public string CEP { get; set; }

        public string cPais { get; set; }

        public string xPais { get; set; }

        public string fone { get; set; }
    }
}
