/*
 * Checks whether the payment was cancelled and, if so, undoes the invoice attempt and returns the
 * board to item selection. External-device calls not made from ExchangeTableWT pass straight
 * through. Non-cancelled payments always end with the default success. On cancellation the step
 * does the following in order: releases any loyalty hold and clears temporary rows; throws for
 * prepayment or external-function flows; deletes payment fees and rolls back item contracts;
 * reloads the board's orders. It then returns a stop-without-error response.
 */
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class CheckCancellationRequest : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private BoardInvoiceDetails _invoiceDetails;
        /// <summary>
        /// This field stays null unless ItemContractProperties was loaded, which is why the
        /// contract rollback below is guarded.
        /// </summary>
        private ItemContractProperties _prepareItemContracts;
        private AdvanceForTableProperties _upfront;

        public string Identifier => nameof(CheckCancellationRequest);

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
            if (context.ArePropertiesLoaded<ItemContractProperties>())
            {
                _prepareItemContracts = context.GetProperties<ItemContractProperties>();
            }
            // Loaded without a check because the early-exit test reads AdvancedNonFiscalTotal.
            _upfront = context.GetProperties<AdvanceForTableProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            if (_properties.FromExternalDevice && (!(_properties.ContextWindow is ExchangeTableWT)))
            {
                return response;
            }

            // For example, with CancelPayment false, RequiresExchange false and an advanced total
            // of 0, the step returns. A total of 0.004 rounds to 0.00 and also returns, even when
            // an exchange is required.
            if (!_properties.CancelPayment &&
                ((_properties.PaymentTypeBE.RequiresExchange == false &&
                    (_upfront.AdvancedNonFiscalTotal <= 0)) ||
                System.Math.Round(_invoiceDetails.InvoiceHeader.Total, 2, System.MidpointRounding.AwayFromZero) <= 0))
            {
                return response;
            }

            // Only the cancelled case does any work. A non-cancelled payment that fails the check
            // above still reaches the plain success return at the end.
            if (_properties.CancelPayment)
            {
                if (GlobalVars.IsLoyaltySystemActive)
                {
                    RalnoRa.Loyalty_Processor.LoyaltyProcessor.Current.CancelHoldMovement();
                }

                // Clean all previous messages that could be set into TmpDocuments if a previous invoice with criteria contains 9003
                _properties.DbContext.ExecuteCommand("delete from tmpDocumentsTables where ItemKeyId='9003' and SaleZoneAreaObjectId=" + _properties.Board.Id + ";");

                // Both prepayment and external-function flows throw a translated
                // ExternalFunctionException. By then the loyalty hold and temporary rows have been
                // cleared, but fees and contracts have not been rolled back.
                if (_properties.PrePayment)
                {
                    throw new ExternalFunctionException(Language.Translate(14147));                    
                }

                if (_properties.ExternalFunction)
                {
                    throw new ExternalFunctionException(Language.Translate(14241));
                }

                XDOperations.DeletePaymentFees(_properties, false);

                if (_prepareItemContracts != null)
                {
                    var contractManager = _prepareItemContracts.ContractManager;
                    var contractDocumentManager = _prepareItemContracts.ContractDocumentManager;
                    // The managers go through locals because properties cannot be passed by ref.
                    // Whatever the rollback leaves in them is stored back on the contract
                    // properties.
                    ItemsSelectionWT.GetInstance().ItemContractRollBack(_properties.Board.Id, ref contractManager, ref contractDocumentManager, _properties.DbContext);
                    _prepareItemContracts.ContractManager = contractManager;
                    _prepareItemContracts.ContractDocumentManager = contractDocumentManager;
                }

                // This program variant moves the terminal's rows from tables back to temp, reloads
                // the menu request and stops here, skipping the list reload below.
                if (SolroMex.XDProgram == XDProg.XDRestAirCli)
                {
                    var dbProvider = new DocumentBodyProvider(_properties.DbContext);
                    dbProvider.MoveFromTablesToTmp(IniFile.Terminal);
                    ItemsSelectionWT.GetInstance().ReloadAirMenuRequest(IniFile.Terminal, _properties.DbContext);
                    return InvoicingEngineResponses.StopWithNoErrorResponse();
                }

                if (SolroMex.XDProgram == XDProg.XDRestMobTouchPlus)
                {
                    // This variant also clears this board's 9002 rows and then continues with the
                    // common reload.
                    _properties.DbContext.ExecuteCommand("delete from tmpDocumentsTables where (ItemKeyId='9002') and SaleZoneAreaObjectId=" + _properties.Board.Id + ";");
                }

                // The controller's lists are cleared first so that LoadSentOrders rebuilds them
                // only from the board's current TmpDocumentsTables rows. The grid is then
                // refreshed from the rebuilt list.
                DocumentControllerBO.GetInstance().ClearListsAndVars();

                var dBSalesDocumentProvider = new SalesDocumentProvider(_properties.DbContext);
                var list = dBSalesDocumentProvider.GetAllTableDocuments("TmpDocumentsTables", _properties.Board.Id, false);
                list = new DocumentBodyBO(_properties.DbContext).GetDocumentsBodyMountList(list);
                DocumentControllerBO.GetInstance().LoadSentOrders(list, _properties.DbContext);
                ItemsSelectionWT.GetInstance().dataGridListView.ModifyList(DocumentControllerBO.GetInstance().GetList());
                // The flag is cleared and the main window's start request is turned off before the
                // step stops without error.
                MainWindow.FCONTA_FLAG = false;
                ItemsSelectionWT.GetInstance().mainWindow.SetStartRequest(false);
                return InvoicingEngineResponses.StopWithNoErrorResponse();
            }

            return response;
        }
    }
}
