using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public class TNFeInfNFeDetDFeReferenciado
    {
        public string chaveAcesso { get; set; }

        public string nItem { get; set; }
    }
}
