/*
 * Maps a cashier-control setting to the initiator that handles it. The database context, or the
 * current database when none is given, is shared with the initiators that need it. The opening
 * requester is passed only to the request-opening variant.
 */
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System;

namespace RalnoRa.BusinessAccountFlow.CashierSession {

    public class CashierSessionInitiatorFactory {
        private readonly ICashierOpeningRequester cashierOpeningRequester;
        private readonly DbUniversal _dbContext;

        public CashierSessionInitiatorFactory(ICashierOpeningRequester cashierOpeningRequester, DbUniversal dbContext = null) {
            this.cashierOpeningRequester = cashierOpeningRequester;
            _dbContext = dbContext ?? Db.CurrentDatabase;
        }

        public ICashierSessionInitiator Create(int? sessionControl) {
            // A null setting yields a null initiator. Any other int is cast to the enum without a
            // range check, so an undefined value falls through to the default arm below.
            return sessionControl == null ? null : Create((CashierControl)sessionControl);
        }

        public ICashierSessionInitiator Create(CashierControl sessionControl) {
            // A value outside the four known controls throws NotImplementedException instead of
            // returning an initiator.
            return (sessionControl) switch {
                CashierControl.None => new NoneCashierSessionInitiator(),
                CashierControl.ManualOpening => new ManualCashierSessionInitiator(_dbContext),
                CashierControl.RequestOpening => new RequestOpeningCashierSessionInitiator(cashierOpeningRequester, _dbContext),
                CashierControl.AutomaticOpening => new AutomaticCashierSessionInitiator(_dbContext),
                _ => throw new NotImplementedException($"{sessionControl} has no initiator to process him!")
            };
        }
    }
}
