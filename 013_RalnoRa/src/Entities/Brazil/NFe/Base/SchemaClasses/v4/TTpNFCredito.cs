using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public enum TTpNFCredito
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
        [XmlEnum("06")]
        Item06 = 6
    }
}
