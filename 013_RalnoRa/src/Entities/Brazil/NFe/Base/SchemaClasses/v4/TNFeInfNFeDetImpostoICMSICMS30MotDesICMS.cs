using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public enum TNFeInfNFeDetImpostoICMSICMS30MotDesICMS
    {
        [XmlEnum("6")]
        Item6 = 6,
        [XmlEnum("7")]
        Item7 = 7,
        [XmlEnum("9")]
        Item9 = 9
    }
}
