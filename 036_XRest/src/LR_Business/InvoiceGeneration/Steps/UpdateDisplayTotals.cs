/*
 * Shows the change to return and the document total on customer-facing outputs while an invoice is
 * being closed. Setup pulls the shared invoice properties, board invoice details and table advance
 * properties from the invoicing engine, and Execute reads them to decide whether anything is
 * shown. The same two amounts go to a pole display through the display driver and, separately, to
 * a video overlay port, each only when the terminal configuration enables it. The step always
 * returns the default success response.
 */
using RalnoRa.Entities;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
	public class UpdateDisplayTotals : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private BoardInvoiceDetails _invoiceDetails;
        private AdvanceForTableProperties _upfront;

        public string Identifier => nameof(UpdateDisplayTotals);

        public void Setup(IInvoicingEngine context)
        {
            //Setup
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
            _upfront = context.GetProperties<AdvanceForTableProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            //Linhas atualizadas numa janela secundária (ex: Mobile). Todos os detalhes são atualizados desde o inicio em 
            if (_properties.FromExternalDevice && !(_properties.ContextWindow is ExchangeTableWT))
            {
                // External-device requests end here unless they run inside the exchange table
                // window, which still gets the display update.
                return response;
            }

            // && binds tighter than ||, so this reads (no change required and no non-fiscal
            // advance) or rounded total <= 0; a total of 0.004 rounds to 0.00 and also skips the
            // display.
            if (!_properties.PaymentTypeBE.RequiresExchange && _upfront.AdvancedNonFiscalTotal <= 0 || System.Math.Round(_invoiceDetails.InvoiceHeader.Total, 2, System.MidpointRounding.AwayFromZero) <= 0)
            {
                return response;
            }

            if (RalnoRa.Utils.IniFile.TerminalConfiguration.DisplayDriver != (int)RalnoRa.PosDevices.DisplayDrivers.None)
            {
                // The pole display gets the currency KeyId appended to both amounts, while the
                // video overlay below shows only the formatted numbers and uses a different
                // translated title.
                RalnoRa.PosDevices.Display.SetMessage(
                    RalnoRa.Utils.Localization.Language.Translate(14238), "", string.Format("{0:" + RalnoRa.Utils.GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", _properties.ExchangeValue) + RalnoRa.Utils.GlobalVars.GlobalActualCurrency.KeyId,
                    string.Format("{0:" + RalnoRa.Utils.GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", _invoiceDetails.InvoiceHeader.Total) + RalnoRa.Utils.GlobalVars.GlobalActualCurrency.KeyId,
                    true, RalnoRa.Utils.DisplayState.DebtBalanceDisplay);
            }

            if (!string.IsNullOrEmpty(RalnoRa.Utils.IniFile.TerminalConfiguration.VideoPort))
            {
                var videoOverlayBo = new RalnoRa.Business.VideoOverlayBO();
                videoOverlayBo.ConfigurePort(RalnoRa.Utils.IniFile.TerminalConfiguration.VideoPort);
                videoOverlayBo.EmulateDisplay(
                    RalnoRa.Utils.Localization.Language.Translate(4253), "", string.Format("{0:" + RalnoRa.Utils.GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", _properties.ExchangeValue),
                    string.Format("{0:" + RalnoRa.Utils.GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", _invoiceDetails.InvoiceHeader.Total),
                    true, RalnoRa.Utils.DisplayState.DebtBalanceDisplay);
            }

            return response;
        }
    }
}
