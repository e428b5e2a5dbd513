/*
 * Checks, and may change, the document series for electronic invoicing. The check runs only for
 * customers that count as private or public e-invoicing entities, and only for fiscal sale
 * document types. EInvoicingManager validates the customer, series and type, and may hand back a
 * different series by reference, which then replaces the one in the properties. A failed check
 * stops the engine with an error result.
 */
using RalnoRa.Business;
using RalnoRa.Utils;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class SetupEInvoicingTypeAndSeries : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;

        public string Identifier => "SetupEInvoicingTypeAndSeries";

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            if (IsPrivateEntity() || IsPublicEntity())
            {
                if (_properties.DocumentType.IsFiscalSaleDocument(true))
                {
                    var eInvoiceManager = new EInvoicingManager(_properties.DbContext);
                    var documentSeries = _properties.DocumentSeries;
                    var isValidDocumentConfigResult = eInvoiceManager.IsValidDocumentConfig(_properties.Customer, ref documentSeries, _properties.DocumentType);
                    if (!isValidDocumentConfigResult.Success)
                    {
                        // Stops the run with an error carrying the manager's message; the series
                        // in the properties is left as it was.
                        return InvoicingEngineResponses.StopWithResultResponse(new InvoiceValidationResult
                        {
                            MessageSeverity = RalnoRa.Framework.MessageImage.Error,
                            MessageTitle = Language.Translate(40104),
                            Message = isValidDocumentConfigResult.GetErrorMessage()
                        });
                    }
                    _properties.DocumentSeries = documentSeries;
                }
            }
            return response;
        }

        /// <summary>
        /// Both conditions must hold: the tax type and a non-zero FEAPBroker.
        /// </summary>
        private bool IsPublicEntity()
        {
            return _properties.Customer.HoldingTaxType == 3 && _properties.Customer.FEAPBroker != 0;
        }

        /// <summary>
        /// Either the customer's ElectronicInvoice flag or the series' SourceBilling value is
        /// enough.
        /// </summary>
        private bool IsPrivateEntity()
        {
            return _properties.Customer.ElectronicInvoice || _properties.DocumentSeries.SourceBilling == 5;
        }
    }
}
