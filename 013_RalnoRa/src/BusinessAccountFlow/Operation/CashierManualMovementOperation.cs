/*
 * Records a cashier movement entered by hand, optionally tied to another cashier as a transfer.
 * Mapping turns it into a main ledger and, when new, a mirror on OriginOrDestinationCashier.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.BusinessAccountFlow.Operation {
    public class CashierManualMovementOperation : BusinessAccountFlowOperation {
        public BusinessAccount OriginOrDestinationCashier { get; set; }
        public CashierMovementType MovementType { get; }
        public AccountHeadingBE AccountHeading { get; set; }
        public AccountCategoriesBE AccountCategory { get; set; }

        public CashierManualMovementOperation(CashierMovementType cashierMovementType) {
            // MovementType has no setter, so this check fixes it to Inlet, Outlet or Depletion for
            // the object's whole life.
            if (!cashierMovementType.In(CashierMovementType.Inlet, CashierMovementType.Outlet, CashierMovementType.Depletion)) {
                throw new ArgumentException($"{nameof(cashierMovementType)} is invalid here!");
            }

            MovementType = cashierMovementType;
        }
    }
}
