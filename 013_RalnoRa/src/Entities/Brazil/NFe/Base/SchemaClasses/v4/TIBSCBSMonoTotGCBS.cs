using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TIBSCBSMonoTotGCBS
    {
        public string vDif { get; set; }

        public string vDevTrib { get; set; }

        public string vCBS { get; set; }

        public string vCredPres { get; set; }

        public string vCredPresCondSus { get; set; }
    }
}
