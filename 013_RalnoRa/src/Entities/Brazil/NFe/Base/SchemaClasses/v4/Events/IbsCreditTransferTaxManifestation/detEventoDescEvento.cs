using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4.Events.IbsCreditTransferTaxManifestation
{
    /// <summary>
    /// Description of the event, the layout's fixed text.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.portalfiscal.inf.br/nfe")]
    [GeneratedCode("xsd", "4.8.3928.0")]
    public enum detEventoDescEvento
    {
        [XmlEnum("Manifestação do Fisco sobre Pedido de Transferência de Crédito de IBS em Operação de Sucessão")]
        ManifestacaoFiscoTransferenciaCreditoIbs
    }
}
