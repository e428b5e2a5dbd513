using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public enum TNFeInfNFeDetImpostoPISPISOutrCST
    {
        [XmlEnum("49")]
        Item49 = 49,
        [XmlEnum("50")]
        Item50 = 50,
        [XmlEnum("51")]
        Item51 = 51,
        [XmlEnum("52")]
        Item52 = 52,
        [XmlEnum("53")]
        Item53 = 53,
        [XmlEnum("54")]
        Item54 = 54,
        [XmlEnum("55")]
        Item55 = 55,
        [XmlEnum("56")]
        Item56 = 56,
        [XmlEnum("60")]
        Item60 = 60,
        [XmlEnum("61")]
        Item61 = 61,
        [XmlEnum("62")]
        Item62 = 62,
        [XmlEnum("63")]
        Item63 = 63,
        [XmlEnum("64")]
        Item64 = 64,
        [XmlEnum("65")]
        Item65 = 65,
        [XmlEnum("66")]
        Item66 = 66,
        [XmlEnum("67")]
        Item67 = 67,
        [XmlEnum("70")]
        Item70 = 70,
        [XmlEnum("71")]
        Item71 = 71,
        [XmlEnum("72")]
        Item72 = 72,
        [XmlEnum("73")]
        Item73 = 73,
        [XmlEnum("74")]
        Item74 = 74,
        [XmlEnum("75")]
        Item75 = 75,
        [XmlEnum("98")]
        Item98 = 98,
        [XmlEnum("99")]
        Item99 = 99
    }
}
