/*
 * Base class for operators that each save one kind of business-account flow operation. Subclasses
 * implement the save and reuse the shared authorization helpers. Those helpers check the user's
 * access to a principal account and to an optional second account, using the password requester
 * that callers may replace through the public property.
 */
using RalnoRa.BusinessAccountFlow.Authorization;
using RalnoRa.BusinessAccountFlow.Operation;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.BusinessAccountFlow.Operator
{
    public abstract class BusinessAccountFlowOperator<T> where T : BusinessAccountFlowOperation
    {
        public IBusinessAccountPasswordRequester BusinessAccountPasswordRequester
        {
            get { return _businessAccountPasswordRequester; }
            set { _businessAccountPasswordRequester = value; }
        }

        /// <summary>
        /// Defaults to a DummyBusinessAccountPasswordRequester, so authorization has a requester
        /// even when callers never set one.
        /// </summary>
        protected IBusinessAccountPasswordRequester _businessAccountPasswordRequester = new DummyBusinessAccountPasswordRequester();

        protected bool AuthorizeAccount(BusinessAccount businessAccount, UserBE user)
        {
            // A new authorizer is built on every call, so a requester swapped through the property
            // applies from the next check on.
            BusinessAccountAuthorizer auth = new BusinessAccountAuthorizer(_businessAccountPasswordRequester);
            return auth.AuthorizeUserToAccessAccount(user, businessAccount);
        }

        protected BusinessAccountFlowResponse AuthorizePrincipalAndTransferenceAccounts(UserBE user, BusinessAccount principalAccount, BusinessAccount transferredAccount)
        {
            var response = new BusinessAccountFlowResponse(true);

            // The principal account is checked first; if it fails, the second account is never
            // checked and only one error is reported.
            if (!AuthorizeAccount(principalAccount, user))
            {
                response.AppendError(Language.Translate(46353, principalAccount.ToString()));
                return response;
            }

            // The second account is optional: when it is null, only the principal account is
            // authorized.
            if (transferredAccount != null && !AuthorizeAccount(transferredAccount, user))
            {
                response.AppendError(Language.Translate(46353, transferredAccount.ToString()));
                return response;
            }

            return response;
        }

        public abstract BusinessAccountFlowResponse SaveBusinessAccountFlowOperation(T operation);
    }
}
