/*
 * Saves extra header data for invoices that have a loyalty customer identifier or a public-entity
 * customer. For public entities, the user is asked for a commitment code and a contract reference
 * in a "CIUS-PT" dialog prefilled with the stored values. The record then gets the loyalty
 * identifier and the public-entity flag and is written back through InsertOrUpdateHeaderExtraData.
 * Errors in that work are only logged, while errors before it roll back the shared transaction.
 */
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;
using System;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    internal class SaveDocumentExtraInfo : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;

        public string Identifier => "SaveDocumentExtraInfo";

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();

            try
            {
                // A customer counts as a public entity only when present and its HoldingTaxType is
                // Public; a null customer gives false rather than an exception.
                bool isPublicEntity = (_properties.Customer != null) && (_properties.Customer.HoldingTaxType == (int)HoldingTaxTypes.Public);
                if (!string.IsNullOrEmpty(_invoiceDetails.InvoiceHeader.LoyaltyCustomerIdentifier) || isPublicEntity)
                {
                    SalesDocumentProvider salesProvider = new SalesDocumentProvider(_properties.DbContext);
                    try
                    {
                        SalesDocumentExtraInfo extraInfo = salesProvider.GetExtraInfo(_invoiceDetails.InvoiceHeader.Guid);
                        if (isPublicEntity)
                        {
                            RequestItemGroup group = new RequestItemGroup(Language.Translate(47269));
                            RequestItem<string> commitmentCode = new RequestItem<string>(Language.Translate(47266), extraInfo.CommitmentCode);
                            group.Content.Add(commitmentCode);

                            RequestItem<string> contractReference = new RequestItem<string>(Language.Translate(47267), extraInfo.ContractDocumentReference);
                            group.Content.Add(contractReference);

                            // The entered values replace the stored ones only when RequestData
                            // returns true; otherwise the previous values are kept and saved again
                            // unchanged.
                            if (MessageDispatcher.RequestData("CIUS-PT", ViewUtils.scale(500), ViewUtils.scaleHeight(300), commitmentCode, contractReference))
                            {
                                extraInfo.CommitmentCode = commitmentCode.Value;
                                extraInfo.ContractDocumentReference = contractReference.Value;
                            }
                        }
                        // Set on every run, so a public-entity invoice without a loyalty
                        // identifier overwrites any identifier stored before.
                        extraInfo.LoyaltyCustomerIdentifier = _invoiceDetails.InvoiceHeader.LoyaltyCustomerIdentifier;
                        extraInfo.IsPublicEntity = isPublicEntity;
                        salesProvider.InsertOrUpdateHeaderExtraData(_invoiceDetails.InvoiceHeader.Guid, extraInfo);
                    }
                    catch (Exception ex)
                    {
                        // Logged and swallowed: a failure in loading, prompting or saving leaves
                        // the transaction as it is, and the step still returns success.
                        Log.Write(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                _properties.DbContext.RollbackTransaction();
                Log.Write("SaveDocumentExtraInfo was rolled back. Reason below.");
                Log.Write(ex);
                InvoicingEngineExceptions.LogAndThrowFcontaAnomaly(_invoiceDetails.InvoiceHeader);
            }

            return response;
        }
    }
}
