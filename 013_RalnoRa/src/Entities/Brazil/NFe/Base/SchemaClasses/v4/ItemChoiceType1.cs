using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(IncludeInSchema = false)]
    public enum ItemChoiceType1
    {
        [XmlEnum("refNFe")]
        refNFe,
        [XmlEnum("refCTe")]
        refCTe
    }
}
