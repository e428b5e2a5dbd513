/*
 * Shows the document total on the video overlay for runs that do not come from an external device.
 * It uses DocumentControllerBO's VirtualTotal, formatted with the currency mask but without the
 * currency key. The port is configured from VideoPort on every call, with no check for an empty
 * setting, so an empty value still reaches ConfigurePort.
 */
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    /// <summary>
    /// Updates the VideoOverlay with the document total.
    /// </summary>
    public class ShowTotalInVideoOverlay : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;

        public string Identifier
        {
            get { return "ShowTotalInVideoOverlay"; }
        }

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            if (!_properties.FromExternalDevice)
            {
                var overlay = new VideoOverlayBO();
                overlay.ConfigurePort(IniFile.TerminalConfiguration.VideoPort);
                overlay.EmulateDisplay("", "", "", string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", DocumentControllerBO.GetInstance().VirtualTotal), true, DisplayState.Total);
            }

            return response;
        }
    }
}
