using System.Linq;
using RalnoRa.BusinessAccountFlow.Utils;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The cashier (business account) a sales document is received in, as the back office's
    /// document screens ask for it.
    /// </summary>
    public static class DocumentCashierExtensions
    {
        /// <summary>
        /// The cashier of the document: the account of its cashier session when it has one, else
        /// the account chosen on its first payment, else the default account of the current user
        /// and terminal; null when there is none.
        /// </summary>
        public static BusinessAccount GetCurrentCashierInDocument(this ItemTransactionDocument document)
        {
            if (document == null)
                return null;

            var accountProvider = new BusinessAccountProvider();
            if (document.CashierAccountSessionId > 0)
            {
                CashierAccountSession session = new CashierAccountSessionProvider().Get(document.CashierAccountSessionId);
                if (session != null && session.CashierAccountId > 0)
                    return FindAccount(session.CashierAccountId, accountProvider);
            }

            int paymentAccountId = document.PaymentDetails?.FirstOrDefault(x => x.BusinessAccountId > 0)?.BusinessAccountId ?? 0;
            if (paymentAccountId > 0)
                return FindAccount(paymentAccountId, accountProvider);

            var getter = new DefaultBusinessAccountGetter(accountProvider);
            return getter.GetDefaultBusinessAccount(new DefaultBusinessAccountConfig(GlobalVars.IsOffline)
            {
                User = SystemSettings.CurrentUser,
                Terminal = new TerminalProvider().Get(IniFile.Terminal),
                DocumentsType = document.TypeEntity
            });
        }

        /// <summary>
        /// Authorizes the current user on the cashiers the document's payments go to and opens
        /// their sessions when needed (CashierSalesDocumentHelper).
        /// </summary>
        public static FunctionResponse AuthorizeAndInitiateCashierSession(this ItemTransactionDocument document)
        {
            var helper = new CashierSalesDocumentHelper();
            BusinessAccount cashier = document.GetCurrentCashierInDocument();
            if (document is SalesDocument sale)
                return helper.AuthorizeAndInitiateCashiersFrom(sale, cashier, SystemSettings.CurrentUser);
            return helper.AuthorizeAndInitiateCashiersFrom(document.PaymentDetails ?? new System.Collections.Generic.List<InvoicePaymentDetailsBE>(), cashier, SystemSettings.CurrentUser);
        }

        private static BusinessAccount FindAccount(int id, BusinessAccountProvider provider)
        {
            return GlobalVars.GlobalListBusinessAccount?.FirstOrDefault(x => x != null && x.Id == id) ?? provider.Get(id);
        }
    }
}
