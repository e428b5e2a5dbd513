/*
 * Defines the JSON messages sent to a generic cash machine service and the pipe client that sends
 * them. A command object is serialized to JSON, put as the Payload of a message that repeats its
 * driver description and action, and the whole message is serialized, passed through ToBase64,
 * sent through the inherited SendMessage, and the reply is run through FromBase64 and read as a
 * FunctionResponse. Every SendCommand overload goes through the same private Send.
 */
using RalnoRa.Entities;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices.GenericCashMachines
{
    /// <summary>
    /// Class containing fields common to all commands which are sent to the Generic Cash Machine.
    /// </summary>
    public class GenericCashMachineCommandBase
    {
        /// <summary>
        /// SKU(eg:660)
        /// </summary>
        public string DriverDescription { get; set; } = string.Empty;
        /// <summary>
        /// Written both into the outer message and into the serialized payload, so the service sees
        /// the action at both levels.
        /// </summary>
        public GenericCashMachineCommandEnum Action { get; set; }

        public GenericCashMachineCommandBase() { }

        public GenericCashMachineCommandBase(string driverDescription, GenericCashMachineCommandEnum action)
        {
            Action = action;
            DriverDescription = driverDescription;
        }
    }

    /// <summary>
    /// Adds the amount and operation identifier to the base fields; both appear in the JSON payload
    /// built by SendCommand.
    /// </summary>
    public class GenericCashMachineCommand: GenericCashMachineCommandBase
    {
        public decimal Amount { get; set; }

        public string OperationIdentifier { get; set; }

        public GenericCashMachineCommand() { }

        public GenericCashMachineCommand(string driverDescription, GenericCashMachineCommandEnum action, decimal amount, string operationIdentifier) : base(driverDescription, action)
        {
            Amount = amount;
            OperationIdentifier = operationIdentifier;
        }
    }

    public class GenericCashMachineCommandConfigurationData: GenericCashMachineCommandBase
    {
        public object Configuration { get; set; }

        public GenericCashMachineCommandConfigurationData() { }

        /// <summary>
        /// Fixes the action to ConfigurationData, so a configuration message cannot carry any other
        /// action through this constructor.
        /// </summary>
        public GenericCashMachineCommandConfigurationData(string driverDescription, object configuration) : base(driverDescription, GenericCashMachineCommandEnum.ConfigurationData)
        {
            Configuration = configuration;
        }
    }

    /// <summary>
    /// The outer envelope: Payload holds the JSON of the command itself, already serialized.
    /// </summary>
    public class GenericCashMachineMessage
    {
        /// <summary>
        /// SKU(eg:660)
        /// </summary>
        public string DriverDescription { get; set; } = string.Empty;
        public string Payload { get; set; } = string.Empty;
        public GenericCashMachineCommandEnum Action { get; set; }

        public GenericCashMachineMessage() { }
        public GenericCashMachineMessage(string driverDescription, GenericCashMachineCommandEnum action, string payload)
        {
            Action = action;
            DriverDescription = driverDescription;
            Payload = payload;
        }
    }

    public class GenericCashMachineResponse
    {
        public string Message { get; set; }
        public ResponseArgs ResponseArgs { get; set; }
        public GenericCashMachineResponse() {}
    }


    /// <summary>
    /// PipeName and ProcessName are the values the inherited pipe code reads.
    /// </summary>
    public class GenericCashMachinesPipe: GenericPipe
    {
        public override string PipeName { get => "XDGenericCashMachinesService"; }
        public override string ProcessName { get => "RalnoRa.GenericCashMachines"; }

        /// <summary>
        /// Used to send commands for the Generic Cash Machine.
        /// </summary>
        public FunctionResponse<GenericCashMachineResponse> SendCommand(GenericCashMachineCommand command, int timeoutMiliseconds = -1)
        {
            // JsonConvert.SerializeObject(object) uses the runtime type, so all three overloads
            // produce the same JSON for the same object; they differ only in which static type the
            // caller holds.
            return Send(command.DriverDescription, command.Action, JsonConvert.SerializeObject(command), timeoutMiliseconds);
        }

        public FunctionResponse<GenericCashMachineResponse> SendCommand(GenericCashMachineCommandConfigurationData command, int timeoutMiliseconds = -1)
        {
            return Send(command.DriverDescription, command.Action, JsonConvert.SerializeObject(command), timeoutMiliseconds);
        }

        public FunctionResponse<GenericCashMachineResponse> SendCommand(GenericCashMachineCommandBase command, int timeoutMiliseconds = -1)
        {
            return Send(command.DriverDescription, command.Action, JsonConvert.SerializeObject(command), timeoutMiliseconds);
        }

        /// <summary>
        /// The default timeout of -1 from the public overloads is handed to SendMessage unchanged.
        /// </summary>
        private FunctionResponse<GenericCashMachineResponse> Send(string driverDescription, GenericCashMachineCommandEnum action, string payload, int timeoutMiliseconds)
        {
            var message = new GenericCashMachineMessage()
            {
                DriverDescription = driverDescription,
                Action = action,
                Payload = payload
            };

            // The reply is decoded and deserialized in one step; a reply that does not parse makes
            // DeserializeObject throw to the caller.
            var response = JsonConvert.DeserializeObject<FunctionResponse<GenericCashMachineResponse>>(SendMessage(JsonConvert.SerializeObject(message).ToBase64(), timeoutMiliseconds).FromBase64());

            return response;
        }
    }
}
