/*
 * Fiscal event types, each identified by a six-digit numeric value and given a Portuguese display
 * name. They cover event and invoice cancellation, the correction letter, and credit appropriation
 * requests. They also cover loss or theft in transport, delivery-date updates, and IBS/CBS
 * credit-transfer manifestations by a party or by the tax authority. Members are not declared in
 * numeric order.
 */
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.NFe.Base.Enum;

public enum FiscalEventType
{
    /// <summary>
    /// Declared first although 211128 is larger than most of the values that follow. The enum value
    /// identifies the event; its position in the list does not.
    /// </summary>
    [EnumDisplayName("Aceite de débito na apuração por emissão de nota de crédito")]
    IbsCbsDebitAcceptance = 211128,

    [EnumDisplayName("Cancelamento de Evento")]
    EventCancellation = 110001,

    [EnumDisplayName("Cancelamento de Nota Fiscal")]
    InvoiceCancellation = 110111,

    [EnumDisplayName("Carta de Correção")]
    CorrectionLetter = 110110,

    /// <summary>
    /// Separate from plain InvoiceCancellation (110111). A substitution cancellation must use
    /// 110112, not the ordinary cancellation value.
    /// </summary>
    [EnumDisplayName("Cancelamento de Nota Fiscal por Substituição")]
    InvoiceCancellationBySubstitution = 110112,

    [EnumDisplayName("Informação de efetivo pagamento integral para liberar crédito presumido do adquirente")]
    PresumedCreditPayment = 112110,

    [EnumDisplayName("Importação em ALC/ZFM não convertida em isenção")]
    AlcZfmNoExemption = 112120,

    [EnumDisplayName("Perecimento, perda, roubo ou furto durante o transporte contratado pelo fornecedor")]
    TransportationLossTheft = 112130,

    [EnumDisplayName("Fornecimento não realizado com pagamento antecipado")]
    UnfulfilledSupplyAdvancePayment = 112140,

    [EnumDisplayName("Atualização da Data de Previsão de Entrega")]
    DeliveryForecastDateUpdate = 112150,

    [EnumDisplayName("Solicitação de Apropriação de crédito presumido")]
    PresumedCreditAppropriationRequest = 211110,

    [EnumDisplayName("Destinação de item para consumo pessoal")]
    PersonalConsumptionDestination = 211120,

    /// <summary>
    /// Counterpart of TransportationLossTheft (112130) for transport contracted by the buyer rather
    /// than the supplier, so the two values must not be swapped.
    /// </summary>
    [EnumDisplayName("Perecimento, perda, roubo ou furto durante o transporte contratado pelo adquirente")]
    TransportationLossTheftBuyer = 211124,

    [EnumDisplayName("Solicitação de Apropriação de Crédito de Combustível")]
    FuelCreditAppropriationRequest = 211130,

    [EnumDisplayName("Solicitação de Apropriação de Crédito para bens e serviços que dependem de atividade do adquirente")]
    BuyerDependentCreditAppropriationRequest = 211140,

    [EnumDisplayName("Imobilização de Item")]
    ItemImmobilization = 211150,

    [EnumDisplayName("Manifestação sobre Pedido de Transferência de Crédito de IBS em Operação de Sucessão")]
    IbsCreditTransferManifestation = 212110,

    [EnumDisplayName("Manifestação sobre Pedido de Transferência de Crédito de CBS em Operação de Sucessão")]
    CbsCreditTransferManifestation = 212120,

    /// <summary>
    /// This value and the next one are the tax authority's manifestations. They differ from the
    /// parties' own IBS and CBS manifestations at 212110 and 212120.
    /// </summary>
    [EnumDisplayName("Manifestação do Fisco sobre Pedido de Transferência de Crédito de IBS em Operação de Sucessão")]
    IbsCreditTransferTaxManifestation = 412120,

    [EnumDisplayName("Manifestação do Fisco sobre Pedido de Transferência de Crédito de CBS em Operação de Sucessão")]
    CbsCreditTransferTaxManifestation = 412130
}
