/*
 * Makes sure a cashier account has an open session before a movement goes ahead. If the session
 * provider already reports the cashier open, it returns a successful response at once. Otherwise
 * it hands the account to the injected requester and turns a refused request into a translated
 * error. The provider uses the given database context, or the current database when none is
 * passed.
 */
using System;
using RalnoRa.Data;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.BusinessAccountFlow.CashierSession
{
    public class RequestOpeningCashierSessionInitiator : ICashierSessionInitiator
    {
        private readonly ICashierOpeningRequester _cashierOpeningRequester;
        private readonly CashierAccountSessionProvider _cashierAccountSessionProvider;

        public RequestOpeningCashierSessionInitiator(ICashierOpeningRequester cashierOpeningRequester, DbUniversal dbContext)
        {
            _cashierOpeningRequester = cashierOpeningRequester;
            _cashierAccountSessionProvider = new CashierAccountSessionProvider(dbContext ?? Db.CurrentDatabase);
        }

        public FunctionResponse InitiateCashierSession(BusinessAccount cashierAccount)
        {
            FunctionResponse response = new FunctionResponse(true)
            {
                CanShowErrorMessage = true,
            };

            if (_cashierAccountSessionProvider.IsOpenCashier(cashierAccount.Id))
            {
                return response;
            }

            // The requester may be null at construction; that only fails here, when a cashier that
            // is not open actually has to be opened.
            if (_cashierOpeningRequester == null)
            {
                throw new InvalidOperationException("_cashierOpeningRequester is required when expected cashier is not open!");
            }

            if (!_cashierOpeningRequester.RequestOpening(cashierAccount))
            {
                // A refused opening adds a translated error that names the account to the
                // response, which was created successful and allows its error message to be shown.
                response.AppendError(Language.Translate(46357, cashierAccount.ToString()));
            }

            return response;
        }
    }
}
