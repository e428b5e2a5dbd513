/*
 * Invoice step that blocks a valued fiscal sale document when its total is zero or less and every
 * line is zero-priced, stopping with a warning.
 */
using RalnoRa.Business;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;
using RalnoRa.Entities;
using RalnoRa.Framework;
namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class ValidateValuedFiscalDocuments: IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private BoardInvoiceDetails _boardDetails;
        private IInvoicingEngine _context;

        public string Identifier => "ValidateValuedFiscalDocuments";
        public void Setup(IInvoicingEngine context)
        {
            _context = context;
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _boardDetails = context.GetProperties<LR_Entity.InvoiceGeneration.BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var determinationResponse = InvoicingEngineResponses.DefaultSuccess();

                // Any one of these lets the invoice pass: a positive total, a cashier-only
                // document, a document type that is not a fiscal sale or not valued, or at least
                // one line with a nonzero retail price or of the CashierCreditOpenClosed item
                // type. TrueForAll returns true for an empty list, so a board with no lines and
                // total 0 reaches the warning unless an earlier condition passes.
                if (_boardDetails.InvoiceHeader.Total > 0 || DocumentBodyManager.IsCashierOnlyDocument(_boardDetails.InvoiceDetails, _boardDetails.CashierDetails) || !_properties.DocumentType.IsFiscalSaleDocument(true) ||
                    !_properties.DocumentType.IsValued || !_boardDetails.InvoiceDetails.TrueForAll(body => body.RetailPrice == 0 && body.ItemType != (int)ItemType.CashierCreditOpenClosed))
                {
                    return determinationResponse;
                }

                return InvoicingEngineResponses.StopWithResultResponse(new InvoiceValidationResult
                {
                    MessageSeverity = MessageImage.Warning,
                    MessageTitle = Constant.ApplicationName,
                    Message = Language.Translate(34153)
                });
        }
    }
}
