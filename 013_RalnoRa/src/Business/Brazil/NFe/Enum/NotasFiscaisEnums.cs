using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.NFe.Enum;

/// <summary>
/// Tipos de notas de débito
/// </summary>
public enum DebitNoteType
{
    /// <summary>
    /// Débitos de notas fiscais não processadas na apuração
    /// </summary>
    [EnumDisplayName("03 - Débitos de notas fiscais não processadas na apuração")]
    UnprocessedInvoicesDebit = 3,

    /// <summary>
    /// Perda em estoque
    /// </summary>
    [EnumDisplayName("07 - Perda em estoque")]
    InventoryLoss = 7
}

/// <summary>
/// Tipos de notas de crédito
/// </summary>
public enum CreditNoteType
{
    /// <summary>
    /// Redução de valores
    /// </summary>
    [EnumDisplayName("04 - Redução de valores")]
    ValueReduction = 4
}
