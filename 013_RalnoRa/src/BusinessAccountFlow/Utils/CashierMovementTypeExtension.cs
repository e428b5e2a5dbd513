/*
 * Maps a cashier movement type to the direction in which it moves an account balance.
 */
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.BusinessAccountFlow.Utils
{
    public static class CashierMovementTypeExtension
    {
        public static BalanceTypes GetCorrespondingBalanceType(this CashierMovementType movementType)
        {
            // Opening and Inlet raise the balance; Outlet, Depletion and Closing lower it; every
            // other type, including sales and NotDefined, yields none.
            BalanceTypes balance = movementType switch
            {
                CashierMovementType.Opening => BalanceTypes.credit,
                CashierMovementType.Inlet => BalanceTypes.credit,
                CashierMovementType.Outlet => BalanceTypes.debit,
                CashierMovementType.Depletion => BalanceTypes.debit,
                CashierMovementType.Closing => BalanceTypes.debit,
                _ => BalanceTypes.none
            };

            return balance;
        }
    }
}
