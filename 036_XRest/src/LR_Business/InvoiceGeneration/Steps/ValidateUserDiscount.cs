/*
 * Invoice step that checks every invoice line's discount against the current user's maximum
 * discount. It stops with a single warning that lists all offending lines, instead of stopping at
 * the first one.
 */
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class ValidateUserDiscount: IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private BoardInvoiceDetails _boardDetails;
        private IInvoicingEngine _context;

        public string Identifier => "ValidateUserDiscount";
        public void Setup(IInvoicingEngine context)
        {
            _context = context;
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _boardDetails = context.GetProperties<LR_Entity.InvoiceGeneration.BoardInvoiceDetails>();
        }
        
        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var determinationResponse = InvoicingEngineResponses.DefaultSuccess();
            // A maximum of 100 or more allows any discount, so the line scan is skipped.
            if (_properties.User.MaxDiscount >= 100)
            {
                return determinationResponse;
            }

            var message = new List<string>();
            
            foreach (var body in _boardDetails.InvoiceDetails)
            {
                // Empty discount strings are skipped, and the rest are parsed with StringToDecimal
                // and must not exceed the maximum. With a maximum of 10, a line at 10 passes and a
                // line at 12.5 is listed.
                if (!string.IsNullOrEmpty(body.Discount) && StringUtils.StringToDecimal(body.Discount) > _properties.User.MaxDiscount)
                {
                    message.Add(Language.Translate(45622, body.Discount, body.ItemDescription));
                }
            }

            if (message.Count <= 0)
            {
                return determinationResponse;
            }
            
            // Each offending line becomes an indented bullet under the header text, joined with
            // newlines.
            return InvoicingEngineResponses.StopWithResultResponse(new InvoiceValidationResult
            {
                MessageSeverity = RalnoRa.Framework.MessageImage.Warning,
                MessageTitle = Language.Translate(45620),
                Message = Language.Translate(45623) + "\n    - " + string.Join("\n    - ", message),
            });
        }
    }
}
