using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4.Events.IbsCreditTransferManifestation
{
    /// <summary>
    /// Version of the event layout.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [GeneratedCode("xsd", "4.8.3928.0")]
    public enum detEventoVersao
    {
        [XmlEnum("1.00")]
        Item100
    }
}
