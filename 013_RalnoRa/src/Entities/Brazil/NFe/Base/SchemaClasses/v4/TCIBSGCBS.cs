using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TCIBSGCBS
    {
        public string pCBS { get; set; }

        public TRed gRed { get; set; }

        public string vCBS { get; set; }
    }
}
