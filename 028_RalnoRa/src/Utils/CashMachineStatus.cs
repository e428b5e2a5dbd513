/*
 * Implicit values: Rejected is 0, Accepted 1, Checking 2 and NoStartWithZeroValue 3.
 */
namespace RalnoRa.Utils
{
	public enum CashMachineStatus
	{
		Rejected,
		Accepted,
		Checking,
		NoStartWithZeroValue
	}
}
