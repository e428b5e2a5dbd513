using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.BusinessAccountFlow.Operation;
using RalnoRa.BusinessAccountFlow.Utils;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Turns the payments of a sale into cashier sale lines, and the lines of a sale operation
    /// into business account movements.
    /// </summary>
    public static class SaleOperationMapping
    {
        /// <summary>
        /// One sales line per payment, each carrying the sale's observation as comment.
        /// </summary>
        public static List<CashierSaleDetail> ToCashierSaleDetails(IEnumerable<InvoicePaymentDetailsBE> paymentDetails, CashierSalesDocumentOperation operation)
        {
            return (paymentDetails ?? Enumerable.Empty<InvoicePaymentDetailsBE>())
                .Select(p => new CashierSaleDetail(p) { Comment = operation?.SaleObservation })
                .ToList();
        }

        /// <summary>
        /// One movement per sale line, in the account of the line's extra info, else the default
        /// account of its payment type (online), else the operation's account. The document type's
        /// cashier flow gives the side (Debit takes money out); a negative amount turns it over.
        /// </summary>
        public static List<BusinessAccountLedgerBE> ToBusinessAccountLedgers(this CashierSalesDocumentOperation operation, DbUniversal dbContext)
        {
            var accountGetter = new DefaultBusinessAccountGetter(new BusinessAccountProvider(dbContext));
            bool moneyOut = operation.DocumentType != null && operation.DocumentType.CashierFlow == (int)CashierFlow.Debit;

            return operation.SaleDetails.Select(detail =>
            {
                BusinessAccountLedgerBE ledger = ((BusinessAccountFlowOperation)operation).ToBusinessAccountLedger();
                ledger.Id = 0;
                ledger.BusinessAccountId = AccountOf(detail, operation, accountGetter);
                ledger.Amount = Math.Abs(detail.Amount);
                ledger.BalanceType = (moneyOut ^ detail.Amount < 0) ? BalanceTypes.debit : BalanceTypes.credit;
                ledger.MovementType = detail.MovementType;
                ledger.PaymentTypeId = detail.Payment?.Id ?? ledger.PaymentTypeId;
                ledger.Comments = detail.Comment ?? operation.SaleObservation;
                ledger.DocumentGuid = operation.DocumentGuid;
                ledger.DocumentNumber = operation.DocumentNumber;
                ledger.DocumentSerieId = operation.DocumentSerieId;
                ledger.DocumentTypeId = operation.DocumentType?.Id ?? 0;
                ledger.EntityKeyId = operation.EntityKeyId;
                ledger.AccountHeadingId = operation.AccountHeading?.Id ?? 0;
                ledger.PaymentDetailGuid = detail.ReceiptPaymentDetail?.Guid ?? Guid.Empty;
                return ledger;
            }).ToList();
        }

        private static int AccountOf(CashierSaleDetail detail, CashierSalesDocumentOperation operation, DefaultBusinessAccountGetter accountGetter)
        {
            if (detail.SalesDocumentExtraInfo != null && detail.SalesDocumentExtraInfo.BusinessAccountId > 0)
            {
                return detail.SalesDocumentExtraInfo.BusinessAccountId;
            }

            if (!GlobalVars.IsOffline && detail.Payment != null)
            {
                BusinessAccount account = accountGetter.GetDefaultBusinessAccount(new DefaultBusinessAccountConfig(false)
                {
                    CashierPayment = (detail.Payment, operation.DocumentType),
                    DocumentsType = operation.DocumentType
                });
                if (account != null)
                {
                    return account.Id;
                }
            }

            return operation.BusinessAccount?.Id ?? 0;
        }
    }
}
