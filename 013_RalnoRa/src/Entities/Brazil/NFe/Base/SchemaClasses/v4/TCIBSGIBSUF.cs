using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TCIBSGIBSUF
    {
        public string pIBSUF { get; set; }

        public TRed gRed { get; set; }

        public string vIBSUF { get; set; }
    }
}
