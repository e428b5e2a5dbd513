/*
 * Resets the shared item-selection state for the board and hands the invoice details back as the
 * engine's output. Setup collects the property bags, including an optional series discount bag.
 * Execute passes the context, device flag, board, configuration, user and a parameter bundle to
 * ResetAndPrepareForNewOperation, then calls ResetGlobalVariables. Only after both resets does it
 * publish the details.
 */
using XRest.LR_Entity.InvoiceGeneration;
using RalnoRa.Entities;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class ResetAllFlags : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;
        private InvoiceCounterProperties _counterProperties;
        private XConfigProperties _xconfigProperties;
        private SeriesDiscountProperties _seriesDiscountProperties;

        public string Identifier => "ResetAllFlags";

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
            _counterProperties = context.GetProperties<InvoiceCounterProperties>();
            _xconfigProperties = context.GetProperties<XConfigProperties>();
            // SeriesDiscountProperties is optional in the engine; when it was never loaded, a
            // fresh default instance is used, so Execute can read DiscountSeries without a null
            // check.
            if (context.ArePropertiesLoaded<SeriesDiscountProperties>())
                _seriesDiscountProperties = context.GetProperties<SeriesDiscountProperties>();
            else
                _seriesDiscountProperties = new SeriesDiscountProperties();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();

            // The bundle carries values from the document just built: its header, the document
            // counter, the series discount, the original display value, the exchange amount and
            // the reset options from the properties.
            ItemsSelectionWT.GetInstance().ResetAndPrepareForNewOperation(_properties.DbContext,
                                                            _properties.FromExternalDevice,
                                                            _properties.Board.Id,
                                                            _properties.Board,
                                                            _xconfigProperties.Object,
                                                            _properties.User,
                                                            new ResetAndPrepareForNewOperationParameters
                                                            {
                                                                SerieDiscount = _seriesDiscountProperties.DiscountSeries,
                                                                DocumentHeader = _invoiceDetails.InvoiceHeader,
                                                                CurrentDocumentCounter = _counterProperties.Counter,
                                                                OldDisplayValue = _properties.OriginalDisplayValue,
                                                                Exchange = _properties.ExchangeValue,
                                                                ResetAllFlags = _properties.ResetAllFlagsSetup
                                                            });

            // Runs after the board reset, with the same database context and device flag.
            ItemsSelectionWT.GetInstance().ResetGlobalVariables(_properties.DbContext, _properties.FromExternalDevice);

            // The object published here is the same instance read in Setup, so the output holds
            // whatever the earlier steps wrote into it.
            _properties.OutputBoardInvoiceDetails = _invoiceDetails;
            return response;
        }
    }
}
