/*
 * Runs a named-pipe server that handles one command per connection until a client sends QUIT. Each
 * request is a single line, passed through FromBase64 and parsed as a GenericCashMachineMessage
 * naming a driver, an action and a JSON payload. The reply is the serialized FunctionResponse,
 * sent back through ToBase64 on one line. Drivers are discovered on the first parsed message and
 * then kept. Because GetCashMachine returns the same instance for later requests, connection state
 * and configuration persist between calls.
 */
using System;
using System.IO.Pipes;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.PosDevices.GenericCashMachines;
using RalnoRa.Utils;
using StreamReader = System.IO.StreamReader;
using StreamWriter = System.IO.StreamWriter;

namespace RalnoRa.GenericCashMachines
{
    public class Program
    {
        private static async Task Main(string[] args)
        {
            var pipeName = new GenericCashMachinesPipe().PipeName;
            var cashMachinesManager = new GenericCashMachinesManager();

            var executeLoader = true;

            while (true)
            {
                try
                {
                    // A fresh server stream on each loop turn accepts exactly one client;
                    // disposing it at the end of the turn frees the name for the next one.
                    using (var pipeServer = new NamedPipeServerStream(pipeName))
                    {
                        await pipeServer.WaitForConnectionAsync();
                        // Starts as a failure, so any path that only appends an error still
                        // replies with Success false.
                        var response = new FunctionResponse<GenericCashMachineResponse>(false);

                        using (var reader = new StreamReader(pipeServer))
                        using (var writer = new StreamWriter(pipeServer) { AutoFlush = true })
                        {
                            var jsonCommand = await reader.ReadLineAsync();
                            // QUIT ends the while loop and therefore the process; it is compared
                            // as sent, before any decoding.
                            if (jsonCommand == "QUIT")
                            {
                                break;
                            }

                            try
                            {
                                var decodedBase64 = jsonCommand.FromBase64();
                                var command = JsonConvert.DeserializeObject<GenericCashMachineMessage>(decodedBase64);

                                if (command == null)
                                {
                                    response.AppendError("Error in the message for execution.");
                                    await writer.WriteLineAsync((JsonConvert.SerializeObject(response)).ToBase64());
                                    // continue still disposes the reader, writer and pipe, and it
                                    // skips the final write because a reply was already sent.
                                    continue;
                                }

                                //we only want to load them in the first execution
                                if (executeLoader)
                                {
                                    var applicationLoader = new ApplicationLoader();
                                    applicationLoader.Init();
                                    // If loading failed, _drivers is unset and every later lookup
                                    // returns null, so each request gets Invalid driver
                                    // description.
                                    cashMachinesManager.AvailableDrivers = applicationLoader._drivers;

                                    executeLoader = false;
                                }

                                var cashMachineEntity = cashMachinesManager.GetCashMachine(command.DriverDescription);
                                if (cashMachineEntity == null)
                                {
                                    response.AppendError("Invalid driver description.");
                                    await writer.WriteLineAsync((JsonConvert.SerializeObject(response)).ToBase64());
                                    continue;
                                }

                                // The payload is parsed into the type that matches the action, so
                                // the compiler picks the matching Execute overload. Pay and Sale
                                // use the money command, ConfigurationData uses the settings
                                // command, and everything else uses the base command.
                                switch (command.Action)
                                {
                                    case GenericCashMachineCommandEnum.Pay:
                                    case GenericCashMachineCommandEnum.Sale:
                                    {
                                        var tmp = JsonConvert.DeserializeObject<GenericCashMachineCommand>(command.Payload);

                                        response = cashMachineEntity.Execute(tmp);
                                        break;
                                    }

                                    case GenericCashMachineCommandEnum.ConfigurationData:
                                    {
                                        var tmp =
                                            JsonConvert.DeserializeObject<GenericCashMachineCommandConfigurationData>(
                                                command.Payload);

                                        response = cashMachineEntity.Execute(tmp);

                                        break;
                                    }

                                    default:
                                    {
                                        var tmp =
                                            JsonConvert.DeserializeObject<GenericCashMachineCommandBase>(
                                                command.Payload);

                                        response = cashMachineEntity.Execute(tmp);

                                        break;
                                    }
                                }
                            }
                            catch (JsonException jsonException)
                            {
                                // The error reply is written below, the same way as a normal
                                // result.
                                Log.Write($"Invalid JSON format:{jsonException}");
                                response.AppendError("Invalid JSON format.");
                            }

                            // Relay the result back to the client.
                            await writer.WriteLineAsync((JsonConvert.SerializeObject(response)).ToBase64());
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors other than JSON ones end the turn without a reply; the loop then
                    // waits for the next client.
                    Log.Write($"Cash Machine Service error: {ex}");
                }
            }
        }
    }
}
