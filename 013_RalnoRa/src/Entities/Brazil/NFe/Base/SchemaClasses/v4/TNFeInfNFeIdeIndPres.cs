using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public enum TNFeInfNFeIdeIndPres
    {
        [XmlEnum("0")]
        Item0 = 0,
        [XmlEnum("1")]
        Item1 = 1,
        [XmlEnum("2")]
        Item2 = 2,
        [XmlEnum("3")]
        Item3 = 3,
        [XmlEnum("4")]
        Item4 = 4,
        [XmlEnum("5")]
        Item5 = 5,
        [XmlEnum("9")]
        Item9 = 9
    }
}
