using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFePagDetPag
    {
        public TNFeInfNFePagDetPagIndPag indPag { get; set; }

        [XmlIgnore]
        public bool indPagSpecified { get; set; }

        public TNFeInfNFePagDetPagTPag tPag { get; set; }

        public string xPag { get; set; }

        [XmlIgnore]
        public bool xPagSpecified { get; set; }

        public string vPag { get; set; }

        public TNFeInfNFePagDetPagCard card { get; set; }
    }
}
