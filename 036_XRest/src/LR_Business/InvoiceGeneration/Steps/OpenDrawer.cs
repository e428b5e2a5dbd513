/*
 * Constructs a Drawer for the current user's id. With UnlimitedNumberTables set, this happens only
 * when the invoice total is non-zero; otherwise it happens for every invoice. Both paths return
 * the default success response.
 */
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class OpenDrawer : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private BoardInvoiceDetails _invoiceDetails;

        public string Identifier => "OpenDrawer";

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            if (IniFile.TerminalConfiguration.UnlimitedNumberTables)
            {
                // A zero-total invoice on an unlimited-tables terminal creates no Drawer.
                if (_invoiceDetails.InvoiceHeader.Total != 0)
                {
                    // create drawer to pay                                       
                    var _Drawer = new Drawer(_properties.User.Id);
                    return response;
                }
            }
            else
            {
                // create drawer to pay                                       
                var _Drawer = new Drawer(_properties.User.Id);
            }

            return response;
        }
    }
}
