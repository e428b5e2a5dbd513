/*
 * Confirms the TEF authorization flow held in the engine's TefAuthorizationProperties, then prints
 * coupons for the authorized transactions. Setup reads those properties only when the engine
 * reports them loaded. With no TEF authorization the field stays null, and Execute returns the
 * default success without touching anything. A confirmation whose feedback reports failure stops
 * the engine without an error, and no coupons are printed.
 */
using System.Collections.Generic;
using XRest.LR_Business.Tef;
using RalnoRa.Business.Brazil.Tef;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.Tef;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class FinalizeTefTransactions : IInvoiceStep
    {
        private TefAuthorizationProperties _tefAuthorizationProperties;
        private XRestInvoiceProperties _properties;

        public string Identifier => "FinalizeTefTransactions";

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();

            if (context.ArePropertiesLoaded<TefAuthorizationProperties>())
            {
                _tefAuthorizationProperties = context.GetProperties<TefAuthorizationProperties>();
            }
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();
            var authorizationFlow = _tefAuthorizationProperties?.AuthorizationFlow;
            IReadOnlyList<TefTransactionDetail> tefTransactions = _tefAuthorizationProperties?.AuthorizedTefTransactions;

            if (authorizationFlow == null)
            {
                return response;
            }

            // A null feedback counts as success here; only a non-null, unsuccessful feedback stops
            // the run.
            var feedback = authorizationFlow.ConfirmWithFeedback();

            if (feedback != null && !feedback.Success)
            {
                return InvoicingEngineResponses.StopWithNoErrorResponse();
            }
            
            TefCouponPrintManager.PrintCouponsIfNeeded(tefTransactions, _properties.DbContext);

            return response;
        }
    }
}
