using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.NFe.Base.Enum;

/// <summary>
/// Métodos de pagamento conforme NT2016.002 (Layout da NFe)
/// </summary>
public enum FiscalPaymentMethod
{
    /// <summary>
    /// 01 - Dinheiro
    /// </summary>
    [EnumDisplayName("Dinheiro")]
    Cash = 01,

    /// <summary>
    /// 02 - Cheque
    /// </summary>
    [EnumDisplayName("Cheque")]
    Check = 02,

    /// <summary>
    /// 03 - Cartão de Crédito
    /// </summary>
    [EnumDisplayName("Cartão de Crédito")]
    CreditCard = 03,

    /// <summary>
    /// 04 - Cartão de Débito
    /// </summary>
    [EnumDisplayName("Cartão de Débito")]
    DebitCard = 04,

    /// <summary>
    /// 05 - Cartão da Loja
    /// </summary>
    [EnumDisplayName("Cartão da Loja (Private Label)")]
    StoreCard = 05,

    /// <summary>
    /// 10 - Vale Alimentação
    /// </summary>
    [EnumDisplayName("Vale Alimentação")]
    FoodVoucher = 10,

    /// <summary>
    /// 11 - Vale Refeição
    /// </summary>
    [EnumDisplayName("Vale Refeição")]
    MealVoucher = 11,

    /// <summary>
    /// 12 - Vale Presente
    /// </summary>
    [EnumDisplayName("Vale Presente")]
    GiftVoucher = 12,

    /// <summary>
    /// 13 - Vale Combustível
    /// </summary>
    [EnumDisplayName("Vale Combustível")]
    FuelVoucher = 13,

    /// <summary>
    /// 14 - Duplicata Mercantil
    /// </summary>
    [EnumDisplayName("Duplicata Mercantil")]
    CommercialDuplicate = 14,

    /// <summary>
    /// 15 - Boleto Bancário
    /// </summary>
    [EnumDisplayName("Boleto Bancário")]
    BankSlip = 15,

    /// <summary>
    /// 16 - Depósito Bancário
    /// </summary>
    [EnumDisplayName("Depósito Bancário")]
    BankDeposit = 16,

    /// <summary>
    /// 17 - Pagamento Instantâneo (PIX)
    /// </summary>
    [EnumDisplayName("Pagamento Instantâneo (PIX) - Dinâmico")]
    PixDynamic = 17,

    /// <summary>
    /// 18 - Transferência bancária, Carteira Digital
    /// </summary>
    [EnumDisplayName("Transferência bancária, Carteira Digital")]
    BankTransferDigitalWallet = 18,

    /// <summary>
    /// 19 - Programa de fidelidade, Cashback, Crédito Virtual
    /// </summary>
    [EnumDisplayName("Programa de fidelidade, Cashback, Crédito Virtual")]
    LoyaltyProgram = 19,

    /// <summary>
    /// 20 - Pagamento Instantâneo (PIX) Estático
    /// </summary>
    [EnumDisplayName("Pagamento Instantâneo (PIX) - Estático")]
    PixStatic = 20,

    /// <summary>
    /// 21 - Crédito em Loja
    /// </summary>
    [EnumDisplayName("Crédito em Loja")]
    StoreCredit = 21,

    /// <summary>
    /// 22 - Pagamento Eletrônico não Informado
    /// </summary>
    [EnumDisplayName("Pagamento Eletrônico não Informado - falha de hardware do sistema emissor")]
    ElectronicNotInformed = 22,

    /// <summary>
    /// 23 - Pagamento Instantâneo (PIX) - Automático
    /// </summary>
    [EnumDisplayName("Pagamento Instantâneo (PIX) - Automático")]
    PixAutomatic = 23,

    /// <summary>
    /// 24 - TEF - Book Transfer
    /// </summary>
    [EnumDisplayName("TEF - \"Book Transfer\"")]
    TefBookTransfer = 24,

    /// <summary>
    /// 90 - Sem pagamento
    /// </summary>
    [EnumDisplayName("Sem Pagamento")]
    WithoutPayment = 90,

    /// <summary>
    /// 99 - Outros
    /// </summary>
    [EnumDisplayName("Outros")]
    Others = 99
}
