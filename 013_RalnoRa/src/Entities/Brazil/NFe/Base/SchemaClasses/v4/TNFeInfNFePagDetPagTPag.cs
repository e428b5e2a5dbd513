using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public enum TNFeInfNFePagDetPagTPag
    {
        [XmlEnum("01")]
        Item01 = 1,
        [XmlEnum("02")]
        Item02 = 2,
        [XmlEnum("03")]
        Item03 = 3,
        [XmlEnum("04")]
        Item04 = 4,
        [XmlEnum("05")]
        Item05 = 5,
        [XmlEnum("10")]
        Item10 = 10,
        [XmlEnum("11")]
        Item11 = 11,
        [XmlEnum("12")]
        Item12 = 12,
        [XmlEnum("13")]
        Item13 = 13,
        [XmlEnum("14")]
        Item14 = 14,
        [XmlEnum("15")]
        Item15 = 15,
        [XmlEnum("16")]
        Item16 = 16,
        [XmlEnum("17")]
        Item17 = 17,
        [XmlEnum("18")]
        Item18 = 18,
        [XmlEnum("19")]
        Item19 = 19,
        [XmlEnum("20")]
        Item20 = 20,
        [XmlEnum("21")]
        Item21 = 21,
        [XmlEnum("22")]
        Item22 = 22,
        [XmlEnum("23")]
        Item23 = 23,
        [XmlEnum("24")]
        Item24 = 24,
        [XmlEnum("90")]
        Item90 = 90,
        [XmlEnum("99")]
        Item99 = 99
    }
}
