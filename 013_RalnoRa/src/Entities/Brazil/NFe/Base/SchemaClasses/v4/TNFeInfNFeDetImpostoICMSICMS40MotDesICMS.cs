using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public enum TNFeInfNFeDetImpostoICMSICMS40MotDesICMS
    {
        [XmlEnum("1")]
        Item1 = 1,
        [XmlEnum("3")]
        Item3 = 3,
        [XmlEnum("4")]
        Item4 = 4,
        [XmlEnum("5")]
        Item5 = 5,
        [XmlEnum("6")]
        Item6 = 6,
        [XmlEnum("7")]
        Item7 = 7,
        [XmlEnum("8")]
        Item8 = 8,
        [XmlEnum("9")]
        Item9 = 9,
        [XmlEnum("10")]
        Item10 = 10,
        [XmlEnum("11")]
        Item11 = 11,
        [XmlEnum("16")]
        Item16 = 16,
        [XmlEnum("90")]
        Item90 = 90
    }
}
