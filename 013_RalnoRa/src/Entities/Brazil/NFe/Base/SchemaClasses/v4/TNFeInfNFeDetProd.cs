using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetProd
    {
        public string cProd { get; set; }

        public string cEAN { get; set; }

        public string xProd { get; set; }

        public string NCM { get; set; }

        public string CEST { get; set; }

        public string cBenef { get; set; }

        public string EXTIPI { get; set; }

        public string CFOP { get; set; }

        public string uCom { get; set; }

        public string qCom { get; set; }

        public string vUnCom { get; set; }

        public string vProd { get; set; }

        public string cEANTrib { get; set; }

        public string uTrib { get; set; }

        public string qTrib { get; set; }

        public string vUnTrib { get; set; }

        public string vFrete { get; set; }

        public string vSeg { get; set; }

        public string vDesc { get; set; }

        public string vOutro { get; set; }

        public TNFeInfNFeDetProdIndTot indTot { get; set; }

        public string xPed { get; set; }

        public string nItemPed { get; set; }
    }
}
