using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(IncludeInSchema = false)]
    public enum ItemsChoiceType1
    {
        [XmlEnum("pPIS")]
        pPIS,
        [XmlEnum("qBCProd")]
        qBCProd,
        [XmlEnum("vAliqProd")]
        vAliqProd,
        [XmlEnum("vBC")]
        vBC
    }
}
