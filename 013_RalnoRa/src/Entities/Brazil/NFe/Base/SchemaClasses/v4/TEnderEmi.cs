using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TEnderEmi
    {
        public string xLgr { get; set; }

        public string nro { get; set; }

        public string xCpl { get; set; }

        public string xBairro { get; set; }

        public string cMun { get; set; }

        public string xMun { get; set; }

        public TUfEmi UF { get; set; }

        public string CEP { get; set; }

        public TEnderEmiCPais cPais { get; set; }

        [XmlIgnore]
        public bool cPaisSpecified { get; set; }

        public TEnderEmiXPais xPais { get; set; }

        [XmlIgnore]
        public bool xPaisSpecified { get; set; }

        public string fone { get; set; }
    }
}
