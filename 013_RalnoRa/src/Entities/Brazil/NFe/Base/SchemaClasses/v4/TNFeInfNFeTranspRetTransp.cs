using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeTranspRetTransp
    {
        public string vServ { get; set; }

        public string vBCRet { get; set; }

        public string pICMSRet { get; set; }

        public string vICMSRet { get; set; }

        public string CFOP { get; set; }

        public string cMunFG { get; set; }
    }
}
