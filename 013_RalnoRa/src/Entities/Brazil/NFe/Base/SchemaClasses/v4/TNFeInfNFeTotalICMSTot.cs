using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeTotalICMSTot
    {
        public string vBC { get; set; }

        public string vICMS { get; set; }

        public string vICMSDeson { get; set; }

        public string vFCPUFDest { get; set; }

        public string vICMSUFDest { get; set; }

        public string vICMSUFRemet { get; set; }

        public string vFCP { get; set; }

        public string vBCST { get; set; }

        public string vST { get; set; }

        public string vFCPST { get; set; }

        public string vFCPSTRet { get; set; }

        public string vProd { get; set; }

        public string vFrete { get; set; }

        public string vSeg { get; set; }

        public string vDesc { get; set; }

        public string vII { get; set; }

        public string vIPI { get; set; }

        public string vIPIDevol { get; set; }

        public string vPIS { get; set; }

        public string vCOFINS { get; set; }

        public string vOutro { get; set; }

        public string vNF { get; set; }

        public string vTotTrib { get; set; }
    }
}
