/*
 * Mutable holder for one invoice step's outcome: its validation result, whether it finished,
 * whether to retry, and extra text.
 */
namespace XRest.LR_Business.InvoiceGeneration
{
    public class InvoiceStepSummary
    {
        public InvoiceValidationResult Result { get; set; }
        public bool ExecutedToCompletion { get; set; }
        public bool ShouldRetry { get; set; }
        public string ExtraData { get; set; }
    }
}
