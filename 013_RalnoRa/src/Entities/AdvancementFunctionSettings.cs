/*
 * Groups three integer settings: a series, a document type and a payment type.
 */
namespace RalnoRa.Entities
{
    public class AdvancementFunctionSettings
    {
        public int Serie { get; set; }
        public int DocumentType { get; set; }
        public int PaymentType { get; set; }
    }
}
