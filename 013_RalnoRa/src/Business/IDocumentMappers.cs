using System.Collections.Generic;
using RalnoRa.Entities;
using System.Runtime.Serialization;

namespace RalnoRa.Business;

#region Enums

/// <summary>
/// Enumeração dos tipos de documento do AGT
/// </summary>
public enum AgtDocumentType
{

    /// <summary>
    /// Documento normal, Com a finalidade de documentar uma transação comercial ou operação financeira.
    /// </summary>
    [EnumMember(Value = "N")]
    Normal,

    /// <summary>
    /// Documento corrige as seguintes situações: Divergência no Documento, que não permita identificar alterações aos elementos fiscais
    /// </summary>
    [EnumMember(Value = "C")]
    Correction,

    /// <summary>
    /// Documento cancelado
    /// </summary>
    [EnumMember(Value = "A")]
    Cancelled
}

#endregion;

#region Classes

/// <summary>
/// Groups the document models used for AGT (Angola Tax Authority) operations.
/// </summary>
public static class AgtDocumentMapping
{
    /// <summary>
    /// Represents a sales document sent to the AGT.
    /// </summary>
    public class AgtSaleDocument
    {

        /// <summary>
        /// Gets or sets the document header information.
        /// </summary>
        public DocumentHeaderBE DocumentHeader { get; set; }

        /// <summary>
        /// Gets or sets the collection of document line items.
        /// </summary>
        public List<DocumentBodyBE> DocumentBody { get; set; }

        /// <summary>
        /// Gets or sets the document references.
        /// </summary>
        public string DocumentReferences { get; set; }
    }

    /// <summary>
    /// Groups a receipt header with the source documents it settles.
    /// </summary>
    public class AgtReceiptDocument
    {
        public ReceiptHeaderBE Header { get; set; }
        public List<SourceDocument> SourceDocuments { get; set; }
    }
}

#endregion;
