using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFePagDetPagCard
    {
        public TNFeInfNFePagDetPagCardTpIntegra tpIntegra { get; set; }

        public string CNPJ { get; set; }

        public string tBand { get; set; }

        [XmlIgnore]
        public bool tBandSpecified { get; set; }

        public string cAut { get; set; }

        public string CNPJReceb { get; set; }

        public string idTermPag { get; set; }
    }
}
