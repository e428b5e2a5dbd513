using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public enum TNFeInfNFeDetImpostoICMSICMS40CST
    {
        [XmlEnum("40")]
        Item40 = 40,
        [XmlEnum("41")]
        Item41 = 41,
        [XmlEnum("50")]
        Item50 = 50
    }
}
