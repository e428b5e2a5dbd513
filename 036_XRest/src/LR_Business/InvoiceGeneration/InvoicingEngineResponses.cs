/*
 * Factory helpers for the standard step results: a success that marks the step complete, and two
 * stop responses with Success false, one of them carrying a validation result.
 */
using RalnoRa.Entities;

namespace XRest.LR_Business.InvoiceGeneration
{
    public static class InvoicingEngineResponses
    {
        /// <summary>
        /// Result is left unset, so it holds the default InvoiceValidationResult just as the
        /// no-error stop does; only Success differs between them.
        /// </summary>
        public static FunctionResponse<InvoiceStepSummary> DefaultSuccess()
        {
            var stepResult = new InvoiceStepSummary { ExecutedToCompletion = true, ShouldRetry = false };

            return new FunctionResponse<InvoiceStepSummary> { ResponseData = stepResult, Success = true };
        }

        /// <summary>
        /// Result is the default struct, with every field at its default, so there is no message to
        /// show.
        /// </summary>
        public static FunctionResponse<InvoiceStepSummary> StopWithNoErrorResponse()
        {
            var stepResult = new InvoiceStepSummary { ExecutedToCompletion = true, ShouldRetry = false, Result = default(InvoiceValidationResult) };

            return new FunctionResponse<InvoiceStepSummary> { ResponseData = stepResult, Success = false };
        }

        /// <summary>
        /// Same as the no-error stop, except that the caller's result is passed through unchanged.
        /// </summary>
        public static FunctionResponse<InvoiceStepSummary> StopWithResultResponse(InvoiceValidationResult result)
        {
            var stepResult = new InvoiceStepSummary { ExecutedToCompletion = true, ShouldRetry = false, Result = result };

            return new FunctionResponse<InvoiceStepSummary> { ResponseData = stepResult, Success = false };
        }
    }
}
