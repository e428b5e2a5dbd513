using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public enum TNFeInfNFeDetImpostoCOFINSCOFINSNTCST
    {
        [XmlEnum("04")]
        Item04 = 4,
        [XmlEnum("05")]
        Item05 = 5,
        [XmlEnum("06")]
        Item06 = 6,
        [XmlEnum("07")]
        Item07 = 7,
        [XmlEnum("08")]
        Item08 = 8,
        [XmlEnum("09")]
        Item09 = 9
    }
}
