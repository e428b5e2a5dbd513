using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public enum TNFeInfNFeDetImpostoICMSICMS70MotDesICMS
    {
        [XmlEnum("3")]
        Item3 = 3,
        [XmlEnum("9")]
        Item9 = 9,
        [XmlEnum("12")]
        Item12 = 12
    }
}
