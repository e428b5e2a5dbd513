using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4.Events.CbsCreditTransferTaxManifestation
{
    /// <summary>
    /// Code of the tax authority's reason (xMotivo gives its text).
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [GeneratedCode("xsd", "4.8.3928.0")]
    public enum detEventoCMotivo
    {
        [XmlEnum("1")]
        Item1,

        [XmlEnum("2")]
        Item2,

        [XmlEnum("3")]
        Item3,

        [XmlEnum("4")]
        Item4
    }
}
