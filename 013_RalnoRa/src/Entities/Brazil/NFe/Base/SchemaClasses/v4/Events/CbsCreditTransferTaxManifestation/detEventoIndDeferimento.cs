using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4.Events.CbsCreditTransferTaxManifestation
{
    /// <summary>
    /// The tax authority's decision on the request (indDeferimento), as the layout codes it.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [GeneratedCode("xsd", "4.8.3928.0")]
    public enum detEventoIndDeferimento
    {
        [XmlEnum("0")]
        Item0,

        [XmlEnum("1")]
        Item1
    }
}
