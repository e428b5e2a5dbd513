using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFePag
    {
        [XmlElement("detPag")]
        public TNFeInfNFePagDetPag[] detPag { get; set; }

        public string vTroco { get; set; }
    }
}
