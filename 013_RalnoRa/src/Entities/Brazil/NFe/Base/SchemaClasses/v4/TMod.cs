using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(Namespace = "http://www.portalfiscal.inf.br/nfe")]
    public enum TMod
    {
        [XmlEnum("55")]
        Item55 = 55,
        [XmlEnum("65")]
        Item65 = 65
    }
}
