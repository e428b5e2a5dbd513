/*
 * Decides whether to process a TEF transaction for the sale. The header must request TEF
 * processing, the global re-edit object id must be zero or below, and the sale must not come from
 * XD orders.
 */
using RalnoRa;
using RalnoRa.Business.Brazil.Tef;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Rules
{
    public class ShouldProcessTefTransaction: IInvoiceRule
    {
        public bool IsTrueFor(IInvoicePropertiesLoader context)
        {
            var invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
            var xRestInvoiceProperties = context.GetProperties<XRestInvoiceProperties>();
            
            // Outside delivery mode the middle check passes. In delivery mode it passes only when
            // the board's delivery record has IsDelivery 0; a missing record yields null, which
            // fails.
            return TefTransactionManager.SaleRequestsTefProcessing(invoiceDetails.InvoiceHeader) && 
                   (!GlobalVars.GlobalIsDelivery || (GlobalVars.GlobalIsDelivery && new DeliveryProvider(xRestInvoiceProperties.DbContext).GetByBoardNumber(xRestInvoiceProperties.Board.Id)?.IsDelivery == 0)) &&
                   (MainWindow.GlobalReEditSaleZoneAreaObjectId <= 0) && !xRestInvoiceProperties.FromXDOrders;
        }
    }
}
