/*
 * Choices for printing the merchant receipt, each with a Portuguese display label.
 */
namespace RalnoRa.Utils
{
    public enum TPAPrintMerchantReceiptOption
    {
        [EnumDisplayNameAttribute("Pergunta se quer imprimir")]
        AskToPrint,
        [EnumDisplayNameAttribute("Imprimir sempre")]
        AlwaysPrint,
        [EnumDisplayNameAttribute("Nunca imprimir")]
        NeverPrint,
        /// <summary>
        /// Ask and DontPrint are aliases with the same values as AskToPrint and NeverPrint.
        /// </summary>
        Ask = AskToPrint,
        DontPrint = NeverPrint
    }
}
