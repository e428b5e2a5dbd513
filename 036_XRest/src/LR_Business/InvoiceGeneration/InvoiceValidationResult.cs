/*
 * Holds a title, message text and severity image that describe an invoicing step's validation
 * outcome, carried as the Result of step summaries.
 */
using RalnoRa.Framework;

namespace XRest.LR_Business.InvoiceGeneration
{
    public struct InvoiceValidationResult
    {
        public string MessageTitle { get; set; }
        public string Message { get; set; }
        public MessageImage MessageSeverity { get; set; }
    }
}
