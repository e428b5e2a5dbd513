/*
 * Writes the document total to the customer display, formatted with the currency mask and followed
 * by the currency key, unless the run comes from an external device. The total is
 * DocumentControllerBO's VirtualTotal, not the invoice header total, so the display shows the
 * controller's figure at the moment this step runs.
 */
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    /// <summary>
    /// Updates the PosDevicesDisplay with the document total.
    /// </summary>
    public class ShowTotalInDisplay : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;

        public string Identifier
        {
            get { return "ShowTotalInDisplay"; }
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
                Display.SetMessage("", "", "", string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", DocumentControllerBO.GetInstance().VirtualTotal) + GlobalVars.GlobalActualCurrency.KeyId
                        , true, DisplayState.Total);
            }

            return response;
        }
    }
}
