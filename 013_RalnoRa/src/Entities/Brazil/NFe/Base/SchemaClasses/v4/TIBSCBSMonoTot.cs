using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TIBSCBSMonoTot
    {
        public string vBCIBSCBS { get; set; }

        public TIBSCBSMonoTotGIBS gIBS { get; set; }

        public TIBSCBSMonoTotGCBS gCBS { get; set; }

        public TIBSCBSMonoTotGEstornoCred gEstornoCred { get; set; }
    }
}
