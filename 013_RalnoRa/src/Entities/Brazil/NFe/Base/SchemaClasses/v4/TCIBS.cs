using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TCIBS
    {
        public string vBC { get; set; }

        public TCIBSGIBSUF gIBSUF { get; set; }

        public TCIBSGIBSMun gIBSMun { get; set; }

        public string vIBS { get; set; }

        public TCIBSGCBS gCBS { get; set; }
    }
}
