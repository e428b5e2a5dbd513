/*
 * Contract every exported cash-machine driver implements: three Execute overloads, chosen by the
 * static command type the caller deserialized.
 */
using RalnoRa.Entities;
using RalnoRa.PosDevices.GenericCashMachines;

namespace RalnoRa.GenericCashMachines
{
    internal interface ICashMachineOperations
    {
        FunctionResponse<GenericCashMachineResponse> Execute(GenericCashMachineCommand command);
        FunctionResponse<GenericCashMachineResponse> Execute(GenericCashMachineCommandBase command);
        FunctionResponse<GenericCashMachineResponse> Execute(GenericCashMachineCommandConfigurationData command);
    }
}
