/*
 * Builds the cashier sale operation for the current document and stores it in the engine as
 * CashierSaleOperationProperties for later steps. Execute first resolves the terminal record and a
 * cashier business account. It then fills a CashierSalesDocumentOperation with the user, terminal,
 * document type and series, session date and shift. Finally it turns each board cashier detail
 * into a BusinessAccountLedgerBE entry. The operation starts with an empty SaleDetails list; only
 * the ledger entries carry the cashier amounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.BusinessAccountFlow.Operation;
using RalnoRa.BusinessAccountFlow.Utils;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Data;
using XRest.LR_Entity.InvoiceGeneration;
using RalnoRa.Exceptions;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class SetUpCashierSaleOperation : IInvoiceStep
    {
        private XRestInvoiceProperties _invoiceProperties;
        private XConfigProperties _xConfigProperties;
        private BoardInvoiceDetails _boardInvoiceDetails;
        private IInvoicingEngine _context;

        public string Identifier => "SetUpCashierSaleOperation";

        public void Setup(IInvoicingEngine context)
        {
            _context = context;
            _invoiceProperties = _context.GetProperties<XRestInvoiceProperties>();
            _xConfigProperties = _context.GetProperties<XConfigProperties>();
            _boardInvoiceDetails = _context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            // The terminal record for _invoiceProperties.Terminal, read through the invoice's
            // DbContext.
            var cashierTerminalIsCurrentTerminal = new TerminalProvider(_invoiceProperties.DbContext).Get(_invoiceProperties.Terminal);
            // The helper gets the selected cashier plus a default config built from
            // GlobalVars.IsOffline, the invoice user and IniFile.TerminalConfiguration. This
            // config's terminal comes from the ini file, not from the record looked up above.
            var cashier = new CashierSalesDocumentHelper(_invoiceProperties.DbContext)
                                            .GetSelectedCashierOrDefaultAsFallback(_invoiceProperties.SelectedCashier, new DefaultBusinessAccountConfig(GlobalVars.IsOffline)
                                            {
                                                User = _invoiceProperties.User,
                                                Terminal = IniFile.TerminalConfiguration
                                            });

            var cashierSaleOperation = new CashierSalesDocumentOperation
            {
                BusinessAccount = cashier,
                User = _invoiceProperties.User,
                Terminal = cashierTerminalIsCurrentTerminal,
                DocumentType = _invoiceProperties.DocumentType,
                DocumentSerieId = _invoiceProperties.DocumentSeries.Id,
                ApplicationSessionDate = _xConfigProperties.Object.SessionDate,
                Shift = _xConfigProperties.Object.Shift,
                SaleDetails = new List<CashierSaleDetail>()
            };

            var adiantamentoProperties = new CashierSaleOperationProperties
            {
                CashierSaleOperation = cashierSaleOperation,
                ProcessedCashierProducts = GetCashierProductsAsAccountLedgers(cashierSaleOperation)
            };

            _context.SetProperties(adiantamentoProperties);

            return response;
        }

        /// <summary>
        /// Returns an empty list, never null, when the board has no cashier details. Each detail
        /// becomes one ledger entry, and a missing business account gives id 0. The amount is the
        /// absolute Total, so the sign is kept only in the movement type: a withdrawal of -50 is
        /// stored as 50 with Withdrawal. Terminal, user, shift and dates come from the operation.
        /// </summary>
        private List<BusinessAccountLedgerBE> GetCashierProductsAsAccountLedgers(CashierSalesDocumentOperation cashierSaleOp)
        {
            if (_boardInvoiceDetails.CashierDetails == null || _boardInvoiceDetails.CashierDetails.Count == 0)
            {
                return new List<BusinessAccountLedgerBE>();
            }

            return _boardInvoiceDetails.CashierDetails.Select(c => new BusinessAccountLedgerBE
            {
                BusinessAccountId = cashierSaleOp?.BusinessAccount?.Id ?? 0,
                MovementType = GetMovementTypeFromItemType((ItemType)c.ItemType),
                BalanceType = GetMovementTypeFromItemType((ItemType)c.ItemType).GetCorrespondingBalanceType(),
                Amount = Math.Abs(c.Total),
                Comments = c.ItemDescription,
                Terminal = cashierSaleOp.Terminal.Id,
                CreationUserId = cashierSaleOp.User.Id,
                Shift = cashierSaleOp.Shift,
                CreationDate = cashierSaleOp.OsDate,
                ApplicationSessionDate = cashierSaleOp.ApplicationSessionDate
            }).ToList();
        }

        /// <summary>
        /// Only CashWithdrawal maps to Withdrawal; every other item type is treated as a Deposit.
        /// </summary>
        internal static CashierMovementType GetMovementTypeFromItemType(ItemType itemType)
        {
            if (itemType != ItemType.CashWithdrawal)
            {
                return CashierMovementType.Deposit;
            }
            return CashierMovementType.Withdrawal;
        }
    }
}
