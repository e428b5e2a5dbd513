/*
 * Exposes a command that shows a cash machine's back office operation.
 */
namespace RalnoRa.PosDevices
{
	public interface ICashMachineBackOfficeOperation
	{
		Framework.BasicCommand ShowBackOfficeOperation { get; }
	}
}
