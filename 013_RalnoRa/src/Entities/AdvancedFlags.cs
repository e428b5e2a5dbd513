/*
 * Defines one 64-bit [Flags] set of advanced options, so a single long holds any combination and a
 * member is tested with a bitwise AND against its value. Most members carry display-name,
 * description and group attributes, given as numbers or as Portuguese literal strings, and a few
 * add SubscriptionOnly, LicenseCountryVisibility or ModuleActive. The members from
 * AllowVWithDeletedSeries onward carry no attributes. Bits 0 to 62 are each taken by exactly one
 * member, with BlockSaleDiscontinuedProducts reusing bit 7, so bit 63, the sign bit of long, is
 * the only bit left.
 */
using RalnoRa.Utils;
using System;
using System.ComponentModel;

namespace RalnoRa.Entities
{
    /// <summary>
    /// With [Flags], ToString names every set bit: StockControl | ValidateStockOnSave is 2^52 +
    /// 2^16 = 4503599627436032 and prints both names.
    /// </summary>
    [Flags]
    public enum AdvancedFlags: long
    {
        /// <summary>
        /// None is zero, which is default(AdvancedFlags) and the result of ANDing with any flag
        /// that is not set.
        /// </summary>
        [Browsable(false)]
        None = 0,

        /// <summary>
        /// 1L &lt;&lt; 0 is 1, and each later member shifts 1L further left, so no two values share
        /// a bit except the alias at the end.
        /// </summary>
        [EnumValueDescription(40255)]
        [EnumDisplayName(40254)]
        [EnumGroup(40253)]
        EInvoicingExportSignedDocumentToDigitalArchive = 1L << 0,

        [EnumValueDescription(40257)]
        [EnumDisplayName(40256)]
        [EnumGroup(40253)]
        IncludeServiceItemsInItemCount = 1L << 1,

        [EnumValueDescription(40260)]
        [EnumDisplayName(40259)]
        [EnumGroup(40258)]
        DoNotChangeHoldingTaxTypeOnVatUpdate = 1L << 2,

        [EnumValueDescription(40262)]
        [EnumDisplayName(40261)]
        [EnumGroup(40258)]
        SetStockControlByDefault = 1L << 3,

        [EnumValueDescription(40264)]
        [EnumDisplayName(40263)]
        [EnumGroup(40253)]
        DoNotCheckNullPriceInBulkOperations = 1L << 4,

        [EnumValueDescription(40266)]
        [EnumDisplayName(40265)]
        [EnumGroup(40253)]
        UseStockOnDateForCountDocuments = 1L << 5,

        [EnumValueDescription(40308)]
        [EnumDisplayName(40307)]
        [EnumGroup(40253)]
        DoNotRebuildStockOnPurchasesAndStocks = 1L << 6,

        [EnumValueDescription(40314)]
        [EnumDisplayName(40313)]
        [EnumGroup(40253)]
        PreventDiscontinuedItemsUsage = 1L << 7,

        [EnumDisplayName(40345)]
        [EnumValueDescription(40346)]
        [EnumGroup(40253)]
        DistributeShipmentCostsOnPurchases = 1L << 8,

        [EnumValueDescription(40591)]
        [EnumDisplayName(40590)]
        [EnumGroup(40258)]
        EditEntityInCrm = 1L << 9,

        [EnumValueDescription(40598)]
        [EnumDisplayName(40597)]
        [EnumGroup(40253)]
        AlwaysCheckCreditOnSales = 1L << 10,

        /// <summary>
        /// Bit 11 is skipped here; AddToDigitArchiveAfterSend takes it further down.
        /// </summary>
        [EnumValueDescription(40676)]
        [EnumDisplayName(40675)]
        [EnumGroup(40253)]
        LockStockAfterInventory = 1L << 12,

        [EnumValueDescription(40718)]
        [EnumDisplayName(40717)]
        [EnumGroup(40253)]
        ReturnSerialNumbers = 1L << 13,

        [EnumValueDescription(40729)]
        [EnumDisplayName(40728)]
        [EnumGroup(40258)]
        ProfitOnAverageCostPrice = 1L << 14,

        /// <summary>
        /// Bit 15 is skipped here; DeliverySheetFinalNote takes it further down.
        /// </summary>
        [EnumDisplayName(40753)]
        [EnumValueDescription(40754)]
        [EnumGroup(40253)]
        ValidateStockOnSave = 1L << 16,

        /// <summary>
        /// ActivateQRCode is the only member other than None marked Browsable(false), and it has no
        /// display or group attributes.
        /// </summary>
        [Browsable(false)]
        ActivateQRCode = 1L << 17,

        [EnumDisplayName(40757)]
        [EnumValueDescription(40758)]
        [EnumGroup(40253)]
        AllowNonSequenceDatesInInternalSaleDocuments = 1L << 18,

        [EnumDisplayName(40764)]
        [EnumValueDescription(40765)]
        [EnumGroup(40253)]
        GroupSalesOnPrint = 1L << 19,

        [EnumDisplayName(40767)]
        [EnumValueDescription(40768)]
        [EnumGroup(40253)]
        EcoTaxesInPurchases = 1L << 20,

        [EnumDisplayName(40771)]
        [EnumValueDescription(40772)]
        [EnumGroup(40253)]
        UpdateItemCostPriceWithoutDiscounts = 1L << 21,

        [EnumDisplayName(45579)]
        [EnumValueDescription(45580)]
        [EnumGroup(40258)]
        DokSkipAutomaticLineBreak = 1L << 22,

        /// <summary>
        /// 1 &lt;&lt; 23 is an int shift giving 8388608; it is positive, so it widens to the same
        /// long as 1L &lt;&lt; 23.
        /// </summary>
        [EnumDisplayName(45598)]
        [EnumValueDescription(45599)]
        [EnumGroup(45597)]
        UseQwertyKeyboardOnItemN = 1 << 23,

        [EnumDisplayName(45678)]
        [EnumValueDescription(45679)]
        [EnumGroup(40253)]
        UseTransactionAuditLog = 1L << 24,

        [EnumDisplayName(45747)]
        [EnumValueDescription(45748)]
        [EnumGroup(40253)]
        IncludeExpiredVouchersInSearch = 1L << 25,

        [EnumDisplayName(45757)]
        [EnumValueDescription(45758)]
        [EnumGroup(45597)]
        DumpOnInvoiceValidationException = 1L << 26,

        [EnumDisplayName(45768)]
        [EnumValueDescription(45769)]
        [EnumGroup(45597)]
        NoTransactionsOnInvoicingEngine = 1L << 27,

        [EnumDisplayName(45782)]
        [EnumValueDescription(45783)]
        [EnumGroup(40258)]
        ValueInventoryCommunicationByLastCostPrice = 1L << 28,

        /// <summary>
        /// Name and description are literal strings here, not numbers; SubscriptionOnly and
        /// LicenseCountryVisibility for Portugal and Angola sit alongside. 1 &lt;&lt; 29
        /// (536870912) and 1 &lt;&lt; 30 below (1073741824) are int shifts that stay positive, so
        /// they map to bits 29 and 30 unchanged.
        /// </summary>
        [EnumDisplayName("Bloquear vendas após submissão de SAFT")]
        [EnumValueDescription("Não poderão ser emitidos/anulados documentos de venda fiscalmente relevantes se a data de emissão for inferior à data do último SAFT exportado na aplicação.")]
        [SubscriptionOnly]
        [LicenseCountryVisibility(CountryCode.Portugal, CountryCode.Angola)]
        [EnumGroup(40253)]
        BlockSalesAfterSaftSubmission = 1 << 29,

        [EnumDisplayName("Verificar e corrigir diferenças de arredondamento no SAFT")]
        [EnumValueDescription("Verificar e corrigir, caso existam, erros de arredondamento entre a soma das linhas e o total do documento na exportação do SAFT")]
        [LicenseCountryVisibility(CountryCode.Portugal, CountryCode.Angola)]
        [EnumGroup(40258)]
        VerifyRoundingErrorsIsSaftExport = 1 << 30,

        /// <summary>
        /// The only member with ModuleActive, naming License.LicenseModules.GrdDataRestrictions.
        /// </summary>
        [EnumDisplayName("Não aplicar restrições RGPD a utilizadores administradores na exportação de dados")]
        [EnumValueDescription("Nas diferentes rotinas de exportação de dados, os utilizadores administradores não ficam limitados aos consentimentos dados pelos clientes.")]
        [EnumGroup(40258)]
        [ModuleActive(License.LicenseModules.GrdDataRestrictions)]
        OverrideGDPRRestrictionsForAdmins = 1L << 31,

        [EnumDisplayName(46059)]
        [EnumValueDescription(46060)]
        [EnumGroup(45597)]
        BlockMultiPaymentWithoutSelection = 1L << 32,

        [EnumDisplayName("Adiantamentos deduzidos por Nota de Crédito")]
        [EnumValueDescription("Os adiantamentos são deduzidos pela geração automática de uma Nota de Crédito")]
        [LicenseCountryVisibility(CountryCode.Portugal, CountryCode.Angola)]
        [EnumGroup(40253)]
        AdvancementDeductedByCreditNote = 1L << 33,

        /// <summary>
        /// The description is null here, and also on ShowTotalWithGratification2ndScreen and
        /// DisableCustomerDataEditionInSales.
        /// </summary>
        [EnumDisplayName(46687)]
        [EnumValueDescription(null)]
        [EnumGroup(45597)]
        ShowTaxNumberInformation2ndScreen = 1L << 34,

        [EnumDisplayName(46751)]
        [EnumValueDescription(46752)]
        [EnumGroup(45597)]
        ResetBoardStatusOnDeleteTableFunction = 1L << 35,

        [EnumDisplayName(46766)]
        [EnumValueDescription(null)]
        [EnumGroup(45597)]
        ShowTotalWithGratification2ndScreen = 1L << 36,

        [EnumDisplayName(47139)]
        [EnumValueDescription(null)]
        [EnumGroup(40258)]
        DisableCustomerDataEditionInSales = 1L << 37,

        [EnumDisplayName(47221)]
        [EnumValueDescription(47222)]
        [EnumGroup(40253)]
        AlwaysShowAlternativeProducts = 1L << 38,

        [EnumDisplayName(47233)]
        [EnumValueDescription(47234)]
        [EnumGroup(45597)]
        IsCustomerEmailRequest = 1L << 39,
        /// <summary>
        /// From here through UnlockStocksNewFCBProcedure, bits 40 to 54 carry no attributes; the
        /// names mix PascalCase and upper snake case and are used as they stand.
        /// </summary>
        AllowVWithDeletedSeries = 1L << 40,
        BlockCancelBeforeSaftSubmission = 1L << 41,
        DigitalArchiveSaveEInvoicingDocuments = 1L << 42,
        DisableSignDocumentWhenLastSAFTSubmissionDateExceeded = 1L << 43,
        EnableDigitalArchive = 1L << 44,
        ExtendedInvoiceEngineLogging = 1L << 45,
        ForceSelectPaymentType = 1L << 46,
        RequestCustomerEmailsForInvoiceCopy = 1L << 47,
        ResetBoardStatusOnFullTableCancel = 1L << 48,
        RestrictNonConformSaftAnnulment = 1L << 49,
        SHOW_HOTEL_USERS = 1L << 50,
        SHOW_SPECTRUM_BALANCE = 1L << 51,
        StockControl = 1L << 52,
        USERNAME_AS_BARCODE = 1L << 53,
        UnlockStocksNewFCBProcedure = 1L << 54,
        // The flags the back office (RalnoRa.GC.Core) checks, on the free bits.
        AddToDigitArchiveAfterSend = 1L << 11,
        DeliverySheetFinalNote = 1L << 15,
        /// <summary>
        /// Bits 55 to 62 continue after bit 54; together with bits 11 and 15 above, they fill every
        /// bit from 0 to 62.
        /// </summary>
        DisableGPDRValidation = 1L << 55,
        DisableOfflineSafetyChecks = 1L << 56,
        DontValidadeNewSerialNumberExistStock = 1L << 57,
        GenerateAdvancements = 1L << 58,
        NotValidateStockWhenSaving = 1L << 59,
        Purchases_UseCurrentItemPricesWhenUpdatingSalesPrice = 1L << 60,
        ShowMovementsAsDocumentType = 1L << 61,
        /// <summary>
        /// 1L &lt;&lt; 62 = 4611686018427387904 is the highest bit in use; 1L &lt;&lt; 63 would be
        /// long.MinValue, a negative value.
        /// </summary>
        XDGC_Report_Grid_Audit = 1L << 62,
        /// <summary>
        /// This alias adds no bit: it equals PreventDiscontinuedItemsUsage, 1L &lt;&lt; 7 = 128, so
        /// both names set and test the same bit, and ToString of 128 may return either name.
        /// </summary>
        BlockSaleDiscontinuedProducts = PreventDiscontinuedItemsUsage,
    }
}
