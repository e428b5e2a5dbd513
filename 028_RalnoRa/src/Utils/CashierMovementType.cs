/*
 * Cashier movement kinds 0 to 12, followed by alias names for them. NotDefined, value 0, is the
 * default. Several aliases are set to members with other names: CashierMovementValueIn is Opening,
 * CashierMovementValueOut is Inlet, CashierMovementSupply is Outlet and CashierMovementWithdraw is
 * Depletion. Go by the value each alias is set to, not by its name.
 */
namespace RalnoRa.Utils
{
	public enum CashierMovementType
	{
		NotDefined = 0,
		[EnumDisplayName(10155)]
		Opening = 1,
		[EnumDisplayName(10156)]
		Inlet = 2,
		[EnumDisplayName(10157)]
		Outlet = 3,
		[EnumDisplayName(10158)]
		Depletion = 4,
		[EnumDisplayName(10167)]
		sales = 5,
		[EnumDisplayName(10168)]
		Closing = 6,
		Conference = 7,
		SessionOpen = 8,
		Receipt = 9,
		Declaracao = 10,
		BusinessInAccount = 11,
		// The money a customer leaves for a special order, kept apart from the other entries.
		DepositForSpecialOrder = 12,
		Abertura = Opening,
		CashierMovementValueIn = Opening,
		Deposito = Inlet,
		Deposit = Inlet,
		ManualDeposit = Inlet,
		Add = Inlet,
		CashierMovementValueOut = Inlet,
		Withdrawal = Outlet,
		Withdraw = Outlet,
		ManualWithdrawal = Outlet,
		CashierMovementSupply = Outlet,
		CashierMovementWithdraw = Depletion,
		CashierMovementPosSales = sales,
		AccountClosing = Closing,
		Reconferencia = Conference
	}
}
