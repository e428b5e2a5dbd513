using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4.Events.CbsCreditTransferManifestation
{
    /// <summary>
    /// Whether the transfer is accepted (indAceitacao), as the layout codes it.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [GeneratedCode("xsd", "4.8.3928.0")]
    public enum detEventoIndAceitacao
    {
        [XmlEnum("0")]
        Item0,

        [XmlEnum("1")]
        Item1
    }
}
