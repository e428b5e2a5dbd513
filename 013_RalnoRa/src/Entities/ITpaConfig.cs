using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Settings every card terminal driver keeps (stored through IConfig per terminal): where its
    /// receipts print, whether the merchant copy prints, the payment type its payments are
    /// recorded with and the printer used.
    /// </summary>
    public interface ITpaConfig : IConfig
    {
        TPAPrintOption PrintMode { get; set; }

        TPAPrintMerchantReceiptOption PrintMerchantReceiptOption { get; set; }

        int PaymentTypeId { get; set; }

        /// <summary>Printer the receipts go to when the application prints them.</summary>
        int DokPrinterId { get; set; }
    }
}
