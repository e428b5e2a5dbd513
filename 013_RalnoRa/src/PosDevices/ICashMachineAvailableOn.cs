/*
 * Reports whether a cash machine is available in the back office.
 */
namespace RalnoRa.PosDevices
{
    public interface ICashMachineAvailableOn
    {
        bool AvailableOnBackOffice { get; }
    }
}
