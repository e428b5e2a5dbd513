using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeTotal
    {
        public TNFeInfNFeTotalICMSTot ICMSTot { get; set; }

        public TIBSCBSMonoTot IBSCBSTot { get; set; }

        public string vNFTot { get; set; }
    }
}
