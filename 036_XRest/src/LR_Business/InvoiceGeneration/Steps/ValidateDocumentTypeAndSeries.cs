/*
 * Invoice step that checks the chosen document type and series before invoicing. On the first
 * problem it throws an exception with a translated message instead of returning a failed response.
 * Both must be set and the type must be active. Count or scale billing series open an external
 * document collection dialog. Then DocumentSeriesProvider verifies the series against the type,
 * user and customer, and against the session date.
 */
using System;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Interfaces;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class ValidateDocumentTypeAndSeries: IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private XConfigProperties _xConfigProperties;
        public string Identifier => "ValidateDocumentTypeAndSeries";
        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _xConfigProperties = context.GetProperties<XConfigProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var determinationResponse = InvoicingEngineResponses.DefaultSuccess();
            
            // Order matters: the null checks come first because the later checks read Inactive and
            // SourceBilling from these objects.
            if (_properties.DocumentType == null)
            {
                throw new Exception(Language.Translate(5014));
            }

            if (_properties.DocumentSeries == null)
            {
                throw new Exception(Language.Translate(38516));
            }

            if (_properties.DocumentType.Inactive)
            {
                throw new Exception(Language.Translate(45803));
            }
            
            if (_properties.DocumentSeries.SourceBilling == (int)SourceBilling.Count || _properties.DocumentSeries.SourceBilling == (int)SourceBilling.Scale)
            {
                // An external device may use a count or scale series only when the context window
                // is an ExchangeTableWT; any other external caller fails here, before the dialog
                // opens.
                if (_properties.FromExternalDevice && !(_properties.ContextWindow is ExchangeTableWT))
                {
                    throw new Exception(Language.Translate(44455));
                }

                var collectionDocument = new CollectedExternalDocumentUI(WidgetUtil.GetActiveWindow(), _properties.DocumentType, _properties.DocumentSeries);
                collectionDocument.Run();
            }

            DocumentSeriesProvider documentSeriesProvider = new DocumentSeriesProvider(_properties.DbContext);
            documentSeriesProvider.VerifySerieUse(_properties.DocumentType, _properties.DocumentSeries, _properties.User, _properties.Customer);

            // The date check uses the session date held in XConfigProperties.
            documentSeriesProvider.VerifyDateOfSeries(_properties.DocumentSeries, _xConfigProperties.Object.SessionDate);

            return determinationResponse;
        }
    }
}
