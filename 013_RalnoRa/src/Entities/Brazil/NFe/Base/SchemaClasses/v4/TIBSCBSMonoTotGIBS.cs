using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TIBSCBSMonoTotGIBS
    {
        public TIBSCBSMonoTotGIBSGIBSUF gIBSUF { get; set; }

        public TIBSCBSMonoTotGIBSGIBSMun gIBSMun { get; set; }

        public string vIBS { get; set; }

        public string vCredPres { get; set; }

        public string vCredPresCondSus { get; set; }
    }
}
