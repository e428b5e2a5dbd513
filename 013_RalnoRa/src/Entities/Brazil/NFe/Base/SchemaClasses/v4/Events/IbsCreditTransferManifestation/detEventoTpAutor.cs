using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4.Events.IbsCreditTransferManifestation
{
    /// <summary>
    /// Who signs the event: 1 issuer, 2 recipient, 3 company, 5 tax authority, 6 federal revenue (RFB), 9 other bodies.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [GeneratedCode("xsd", "4.8.3928.0")]
    public enum detEventoTpAutor
    {
        [XmlEnum("1")]
        Item1,

        [XmlEnum("2")]
        Item2,

        [XmlEnum("3")]
        Item3,

        [XmlEnum("5")]
        Item5,

        [XmlEnum("6")]
        Item6,

        [XmlEnum("9")]
        Item9
    }
}
