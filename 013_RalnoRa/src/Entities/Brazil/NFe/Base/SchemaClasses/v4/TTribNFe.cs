using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TTribNFe
    {
        public string CST { get; set; }

        public string cClassTrib { get; set; }

        [XmlElement("gIBSCBS", typeof(TCIBS))]
        public object Item { get; set; }

        public TEstornoCred gEstornoCred { get; set; }
    }
}
