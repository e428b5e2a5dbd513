using System;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4
{
    [Serializable]
    [XmlType(IncludeInSchema = false)]
    public enum ItemChoiceType4
    {
        [XmlEnum("CNPJ")]
        CNPJ,
        [XmlEnum("CPF")]
        CPF
    }
}
