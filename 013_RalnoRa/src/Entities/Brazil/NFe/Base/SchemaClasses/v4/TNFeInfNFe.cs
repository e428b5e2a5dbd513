using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFe
    {
        public TNFeInfNFeIde ide { get; set; }

        public TNFeInfNFeEmit emit { get; set; }

        public TNFeInfNFeAvulsa avulsa { get; set; }

        public TNFeInfNFeDest dest { get; set; }

        public TLocal retirada { get; set; }

        public TLocal entrega { get; set; }

        [XmlElement("autXML")]
        public TNFeInfNFeAutXML[] autXML { get; set; }

        [XmlElement("det")]
        public TNFeInfNFeDet[] det { get; set; }

        public TNFeInfNFeTotal total { get; set; }

        public TNFeInfNFeTransp transp { get; set; }

        public TNFeInfNFeCobr cobr { get; set; }

        public TNFeInfNFePag pag { get; set; }

        public TNFeInfNFeInfAdic infAdic { get; set; }

        public TNFeInfNFeExporta exporta { get; set; }

        public TNFeInfNFeCompra compra { get; set; }

        public TNFeInfNFeCana cana { get; set; }

        public TInfRespTec infRespTec { get; set; }

        [XmlAttribute]
        public string versao { get; set; }

        [XmlAttribute(DataType = "ID")]
        public string Id { get; set; }
    }
}
