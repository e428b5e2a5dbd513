/*
 * Resolves the business account that a document or payment defaults to. Offline, only the
 * terminal's offline default is used, and an exception is thrown when it is missing. Online, four
 * sources are tried in order: the payment type's account chosen by the document's cashier flow,
 * the document type's default, the user's default and the terminal's default. A zero Id counts as
 * unset at each step. The resolved Id is looked up first in the global cached list and then
 * through the provider.
 */
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System;

namespace RalnoRa.BusinessAccountFlow.Utils {

    public class DefaultBusinessAccountGetter {
        private readonly IEntityProvider<BusinessAccount> _businessAccountProvider;

        public DefaultBusinessAccountGetter(IEntityProvider<BusinessAccount> businessAccountProvider) {
            _businessAccountProvider = businessAccountProvider;
        }

        public BusinessAccount GetDefaultBusinessAccount(DefaultBusinessAccountConfig accountEntityConfiguration) {
            if(accountEntityConfiguration.IsOffline) {
                int? offlineDefaultAccountId = accountEntityConfiguration.Terminal?.OfflineDefaultAccountId;
                if(!offlineDefaultAccountId.HasValue) throw new InvalidOperationException(Language.Translate(46361));
                return GetAccountById(offlineDefaultAccountId.Value);
            }
            
            // Each step returns null to pass control to the next. Example: a payment with
            // CashierAccountId 0 under a CashierReceivesValue document type whose DefaultAccountId
            // is 12 resolves to account 12.
            var defaultAccountId = GetDefaultAccountInPayment(accountEntityConfiguration.CashierPayment) ??
                                   GetDefaultAccountInDocument(accountEntityConfiguration.DocumentsType) ??
                                   GetValueOrNull(accountEntityConfiguration.User?.DefaultAccountId) ??
                                   GetValueOrNull(accountEntityConfiguration.Terminal?.DefaultAccountId);

            return GetAccountById(defaultAccountId);
        }

        /// <summary>
        /// Turns an Id of 0 into null so that the ?? chain moves on to the next source.
        /// </summary>
        private int? GetValueOrNull(int? value) {
            return value == 0 ? null : value;
        }

        private int? GetDefaultAccountInDocument(XConfigDocumentsTypesBE documentType) {
            // Only the two receiving flows use the document default; a null document type fails
            // the pattern and returns null.
            if(documentType is { CashierFlow: (int)CashierTransactionFlow.CashierReceivesValue or (int)CashierTransactionFlow.BusinessReceivesValue }) {
                return GetValueOrNull(documentType.DefaultAccountId);
            }
            return null;
        }

        /// <summary>
        /// A cashier-receives flow picks the payment's cashier account and a business-receives flow
        /// picks its business account, each only when nonzero; any other flow returns null.
        /// </summary>
        private int? GetDefaultAccountInPayment((PaymentTypeBE Payment, XConfigDocumentsTypesBE DocumentType) cashierPayment) {
            if(cashierPayment.Payment == null) return null;
            if (cashierPayment.DocumentType.CashierFlow == (int)CashierTransactionFlow.CashierReceivesValue && cashierPayment.Payment.CashierAccountId != 0) return cashierPayment.Payment.CashierAccountId;
            if (cashierPayment.DocumentType.CashierFlow == (int)CashierTransactionFlow.BusinessReceivesValue && cashierPayment.Payment.BusinessAccountId != 0) return cashierPayment.Payment.BusinessAccountId;
            return null;
        }

        private BusinessAccount GetAccountById(int? accountId) {
            if (!accountId.HasValue) return null;
            // The cached global list is searched first; the provider is queried by the Id as a
            // string only when the list is null or holds no match.
            return GlobalVars.GlobalListBusinessAccount?.Find(c => c.Id == accountId) ??
                   (BusinessAccount)_businessAccountProvider.Get($"{accountId}");
        }
    }

    /// <summary>
    /// Carries the inputs for a default-account lookup. IsOffline is fixed at construction, and any
    /// other member left null simply skips its step in the lookup.
    /// </summary>
    public class DefaultBusinessAccountConfig {
        public DefaultBusinessAccountConfig(bool isOffline) {
            IsOffline = isOffline;
        }

        public UserBE User { get; set; }
        public TerminalBE Terminal { get; set; }
        public bool IsOffline { get; }

        /// <summary>
        /// Payment Type and Document Type. Usado quando o documento é em mãos pelo funcionário.
        /// </summary>
        public (PaymentTypeBE Payment, XConfigDocumentsTypesBE DocumentType) CashierPayment { get; set; }

        /// <summary>
        /// Document Type do documento a efetuar. Usado quando o documento é executado por outro terminal (Ex: E-Commerce) ou quando o documento fica nas mãos da empresa.
        /// </summary>
        public XConfigDocumentsTypesBE DocumentsType { get; set; }
    }
}
