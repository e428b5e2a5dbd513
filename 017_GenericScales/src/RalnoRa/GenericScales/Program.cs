/*
 * Runs a named-pipe server that answers one request per connection until a client sends "QUIT".
 * Each request is a single line of Base64 text wrapping JSON for ScaleExternalSettings. The first
 * valid request may override the ini file name, and it triggers ApplicationLoader.Init exactly
 * once. Execute then finds the driver and runs the requested operation. The FunctionResponse it
 * produces is sent back as one line of Base64-encoded JSON. Any exception during a round is
 * logged, and the loop opens a fresh pipe for the next client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Scales;
using RalnoRa.Utils;

namespace RalnoRa.GenericScales
{
    public class Program
    {
        private static async Task Main(string[] args)
        {
            ApplicationLoader loader = new ApplicationLoader();
            // Stays true until the first non-null settings arrive, so Init runs once per process
            // and only after the client has had a chance to set the ini file name.
            bool executeLoader = true;

            while (true)
            {
                try
                {
                    // A new server stream is created on every pass; each connection carries one
                    // request line and one reply line and is disposed before the next wait.
                    using (var pipeServer = new NamedPipeServerStream("XDGenericScalesService"))
                    {
                        await pipeServer.WaitForConnectionAsync();

                        // Starts as a failure and stays one, with an error message, when the
                        // settings deserialize to null.
                        FunctionResponse<ScaleResponse> response = new FunctionResponse<ScaleResponse>(false);

                        using (var reader = new StreamReader(pipeServer))
                        using (var writer = new StreamWriter(pipeServer))
                        {
                            // AutoFlush makes WriteLineAsync push the reply onto the pipe before
                            // the writer and stream are disposed.
                            writer.AutoFlush = true;

                            string message = await reader.ReadLineAsync();

                            // "QUIT" is plain text, not Base64; break leaves the loop, the using
                            // blocks dispose the pipe and Main returns.
                            if (message == "QUIT")
                                break;

                            // Input that fails to decode or parse throws; the outer catch logs it
                            // and no reply is written for that connection.
                            var scaleExternalSettings = JsonConvert.DeserializeObject<ScaleExternalSettings>(message.FromBase64());

                            if (scaleExternalSettings != null)
                            {
                                if (executeLoader)
                                {
                                    // This override only has effect before the first Init;
                                    // IniFileName in later messages is ignored.
                                    if (!string.IsNullOrEmpty(scaleExternalSettings.IniFileName))
                                        Constant.IniFile = scaleExternalSettings.IniFileName;

                                    loader.Init();
                                    executeLoader = false;
                                }

                                Execute(scaleExternalSettings, out response);
                            }
                            else
                            {
                                response.AppendError("Ocorreu um erro na mensagem para a execução.");
                            }

                            // The reply uses the same encoding as the request: JSON first, then
                            // Base64, written as one line.
                            string resultMessage = JsonConvert.SerializeObject(response).ToBase64();

                            await writer.WriteLineAsync(resultMessage);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Write("Generic Scales error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Looks up the driver by DriverId and runs the branch chosen by ExecutionType. A Function
        /// request runs the driver function with the matching Id and returns its response
        /// unchanged. ReadTickets, ReadWeight and Reset wrap the driver result as JSON in
        /// ScaleResponse.Data, with DataType naming the type to deserialize it into. Any other
        /// ExecutionType leaves the response failed with no error text.
        /// </summary>
        private static void Execute(ScaleExternalSettings scaleExternalSettings, out FunctionResponse<ScaleResponse> response)
        {
            response = new FunctionResponse<ScaleResponse>(false);

            IScaleDriver driver = GenericScaleManager.GetDriverForId(scaleExternalSettings.DriverId);

            if (driver != null)
            {
                switch (scaleExternalSettings.ExecutionType)
                {
                    case ExecutionType.Function:
                        IScaleFunction func = driver.ScaleFunctions.FirstOrDefault(x => x.Id == scaleExternalSettings.FunctionId);

                        if (func != null)
                        {
                            // ExtraData is set on the shared function object before Execute so the
                            // function can read it during the call.
                            func.ExtraData = scaleExternalSettings.ExtraData;
                            response = func.Execute(scaleExternalSettings.ScaleGuid);
                        }
                        else
                        {
                            response.AppendError("Não existe a função que pretende usar.");
                        }

                        break;

                    case ExecutionType.ReadTickets:
                        List<ScaleTicket> tickets = driver.ReadAllTickets(scaleExternalSettings.ScaleGuid);

                        ScaleResponse allTicketsResponse = new ScaleResponse()
                        {
                            Data = JsonConvert.SerializeObject(tickets),
                            DataType = typeof(List<ScaleTicket>)
                        };

                        // Success only means the tickets were read and serialized; an empty list
                        // still reports success.
                        response.Success = true;
                        response.ResponseData = allTicketsResponse;

                        break;

                    case ExecutionType.ReadWeight:
                        // The cast throws if the driver does not implement IScaleReadWeightDriver,
                        // and Main's catch then logs it without replying; the driver's own outcome
                        // travels inside Data.
                        FunctionResponse<string> weightResponse = ((IScaleReadWeightDriver)driver).ReadWeight(scaleExternalSettings.ScaleGuid);

                        ScaleResponse readWeightResponse = new ScaleResponse()
                        {
                            Data = JsonConvert.SerializeObject(weightResponse),
                            DataType = typeof(FunctionResponse<string>)
                        };

                        response.Success = true;
                        response.ResponseData = readWeightResponse;

                        break;

                    case ExecutionType.Reset:
                        // Same pattern as ReadWeight: the cast needs IScaleResetDriver, and the
                        // reset's own success flag is nested in Data, not copied to
                        // response.Success.
                        FunctionResponse resetResponse = ((IScaleResetDriver)driver).Reset(scaleExternalSettings.ScaleGuid);

                        ScaleResponse resResetResponse = new ScaleResponse()
                        {
                            Data = JsonConvert.SerializeObject(resetResponse),
                            DataType = typeof(FunctionResponse)
                        };

                        response.Success = true;
                        response.ResponseData = resResetResponse;

                        break;
                }
            }
            else
            {
                response.AppendError("Não existe o driver que pretende usar.");
            }
        }
    }
}
