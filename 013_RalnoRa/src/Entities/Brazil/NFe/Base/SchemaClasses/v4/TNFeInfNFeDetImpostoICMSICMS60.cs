using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetImpostoICMSICMS60
    {
        public Torig orig { get; set; }

        public TNFeInfNFeDetImpostoICMSICMS60CST CST { get; set; }

        public string vBCSTRet { get; set; }

        public string pST { get; set; }

        public string vICMSSTRet { get; set; }

        public string pRedBCEfet { get; set; }

        public string vBCEfet { get; set; }

        public string pICMSEfet { get; set; }

        public string vICMSEfet { get; set; }
    }
}
