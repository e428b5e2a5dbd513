/*
 * Prints the kitchen order during invoicing when printing is on and either the board or the
 * terminal configuration enables printing the order on account close.
 */
#region Using Directives

using System.Linq;

using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

using XRest.LR_Entity.InvoiceGeneration;

#endregion Using Directives

namespace XRest.LR_Business.InvoiceGeneration.Steps;

public class PrintOrderOnCloseAccount : IInvoiceStep
{
    private XRestInvoiceProperties _properties;
    private BoardInvoiceDetails _invoiceDetails;
    private PrintingProperties _printingProperties;

    public string Identifier => "PrintOrderOnCloseAccount";

    public void Setup(IInvoicingEngine context)
    {
        _properties = context.GetProperties<XRestInvoiceProperties>();
        _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        _printingProperties = context.GetProperties<PrintingProperties>();
    }

    public FunctionResponse<InvoiceStepSummary> Execute()
    {
        FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();

        if (_printingProperties.ToPrint)
        {
            if (_properties.Board.PrintOrderOnCloseAccount || IniFile.TerminalConfiguration.TerminalMisc.PrintOrderOnCloseAccount)
            {
                InternalExecute();
            }
        }

        return response;
    }

    private void InternalExecute()
    {
        // Sorts the kitchen lines by SortKey, breaking ties by Id, and stores the sorted list
        // back, so later readers of KitchenDetails see this order.
        _invoiceDetails.KitchenDetails = _invoiceDetails.KitchenDetails.OrderBy(x => x.SortKey).ThenBy(x => x.Id).ToList();
        XCPrintSystem.PrintKitchenOrder(_invoiceDetails.KitchenDetails, false, _properties.DbContext);
    }
}
