using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public enum TNFeInfNFeDetImpostoICMSICMSSN102CSOSN
    {
        [XmlEnum("102")]
        Item102 = 102,
        [XmlEnum("103")]
        Item103 = 103,
        [XmlEnum("300")]
        Item300 = 300,
        [XmlEnum("400")]
        Item400 = 400
    }
}
