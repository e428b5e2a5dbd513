using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TAjusteCompet
    {
        public string competApur { get; set; }

        public string vIBS { get; set; }

        public string vCBS { get; set; }
    }
}
