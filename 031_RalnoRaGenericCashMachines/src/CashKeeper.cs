/*
 * Drives one cash machine through a COM-style object and maps its results onto the generic
 * response types. The class is exported to MEF with DriverId metadata, which the manager uses to
 * pick it. Program then calls one of three Execute overloads depending on the command type.
 * ConfigurationData stores settings in _config; Startup and every Pay or Sale call Connect with
 * those settings, and Shutdown disconnects. Amounts cross to the machine as whole cents: decimals
 * are multiplied by 100 going out and divided by 100 coming back.
 */
using System;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.PosDevices;
using RalnoRa.PosDevices.GenericCashMachines;
using RalnoRa.Utils;

namespace RalnoRa.GenericCashMachines
{
    // The cash machines' response (the 2018 one of the same name is RalnoRa.ResponseArgs).
    using ResponseArgs = RalnoRa.PosDevices.ResponseArgs;

    /// <summary>
    /// The DriverId value here must equal the DriverDescription a client sends, since
    /// GetCashMachine compares the two strings exactly.
    /// </summary>
    [Export(typeof(ICashMachineOperations))]
    [ExportMetadata("DriverId", "CashKeeper")]
    [ExportMetadata("DriverName", "CashKeeper")]
    public class CashKeeper : ICashMachineOperations
    {
        /// <summary>
        /// Created once per driver instance and reused by every command; being readonly, only the
        /// constructor sets it.
        /// </summary>
        private readonly CKEasyV2.EasyCashKeeper _cashKeeperInstance;
        /// <summary>
        /// Starts as a default config and is replaced as a whole by SetConfig; Connect reads IP and
        /// Port from it on each call.
        /// </summary>
        private Entities.CashKeeperConfig _config;
        
        public static string DriverDescription
        {
            get
            {
                return "CashKeeper";
            }
        }

        /// <summary>
        /// On Windows the object comes from a COM class found by its CLSID, so that class must be
        /// registered or CreateInstance throws and the driver cannot be built.
        /// </summary>
        public CashKeeper()
        {
            // Mono has no COM: there the machine's object is created directly.
            _cashKeeperInstance = Platform.IsWindows ? (CKEasyV2.EasyCashKeeper)Activator.CreateInstance(
                Marshal.GetTypeFromCLSID(new Guid("84A5426E-49F2-4CD8-85EF-AA5AF032F240")))
                : new CKEasyV2.EasyCashKeeper();

            _config = new Entities.CashKeeperConfig();
        }

        /// <summary>
        /// Shows the configuration window for CashKeeper
        /// </summary>
        /// <returns><see langword="true"/> if there were no problems, <see langword="false"/> otherwise.</returns>
        private bool Configuration()
        {
            try
            {
                // Any exception from the machine's own configuration step is reported only as
                // false, without logging.
                _cashKeeperInstance.Configuration();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Connects to the Cash Keeper Easy Shift.
        /// </summary>
        /// <returns></returns>
        private bool Connect()
        {
            try
            {
                _cashKeeperInstance.IP = _config.IP;
                // A zero or negative port leaves the object's existing Port in place, so only IP
                // is overwritten on every call.
                if (_config.Port > 0)
                {
                    _cashKeeperInstance.Port = _config.Port;  
                }
                // Called before every Pay and Sale with no matching disconnect; only the Shutdown
                // command calls Disconnect.
                _cashKeeperInstance.Connect();
                return true;
            }
            catch (Exception ex)
            {
                Log.Write($"Cash Machine Service error: {ex}");
                return false;
            }
        }

        /// <summary>
        /// Disconnects to the Cash Keeper Easy Shift.
        /// </summary>
        /// <returns></returns>
        private void Disconnect()
        {
            try
            {
                _cashKeeperInstance.Disconnect();
            }
            catch (Exception ex)
            {
                Log.Write($"{DriverDescription}:Disconnect:Exception:{ex}");
            }
        }

        private FunctionResponse<GenericCashMachineResponse> RequestPaymentWithValue(decimal amount, string operationIdentifier)
        {
            ResponseArgs responseArgs = null;

            // Converts to whole cents; the cast truncates toward zero, so 12.345 becomes 1234 and
            // 10.50 becomes 1050.
            var totalValue = (int)(amount * 100);

            var change = 0;

            if (!Connect())
            {
                return CreateResponse(false, $"Payment failed.", CreateErrorResponseArgs(ResponseArgs.TransactionType.Payment, amount, operationIdentifier));
            }

            // When Pay returns true, the response reports zero for inserted, change and owed, and
            // TotalPaidOut is the requested decimal amount.
            if (_cashKeeperInstance.Pay(totalValue, ref change))
            {
                responseArgs = new ResponseArgs
                {
                    OperationIdentifier = operationIdentifier,
                    
                    SuccessfullOperation = true,
                    TotalInserted = 0,
                    TotalChange = 0,
                    TotalOwed = 0,
                    TotalPaidOut = amount,
                    
                    Type = ResponseArgs.TransactionType.Payment
                };
                return CreateResponse(true, $"Payment successful.", responseArgs);
            }
            return CreateResponse(false, $"Payment failed.", CreateErrorResponseArgs(ResponseArgs.TransactionType.Payment, amount, operationIdentifier));
        }
        

        private FunctionResponse<GenericCashMachineResponse> RequestSaleWithValue(decimal amount, string operationIdentifier)
        {

            var totalValue = (int)(amount * 100);

            var totalInserted = 0;
            var totalReceived = 0;

            if (!Connect())
            {
                return CreateResponse(false, $"Sale failed.", CreateErrorResponseArgs(ResponseArgs.TransactionType.Sale, amount, operationIdentifier));
            }

            // Charge fills totalInserted and totalReceived in cents. The response divides both by
            // 100m, so 2000 inserted becomes TotalInserted 20.00, and totalReceived is reported as
            // TotalChange. TotalOwed is the original decimal amount, not the truncated cents.
            if (_cashKeeperInstance.Charge(totalValue, ref totalInserted, ref totalReceived))
            {
                var responseArgs = new ResponseArgs
                {
                    OperationIdentifier = operationIdentifier,
                    
                    SuccessfullOperation = true,
                    TotalInserted = totalInserted / 100m,
                    TotalChange = totalReceived / 100m,
                    TotalOwed = amount,
                    
                    Type = ResponseArgs.TransactionType.Sale
                };
                // The message formats the cents as doubles with C2, which gives two decimals in
                // the current culture's currency format.
                return CreateResponse(true, $"Sale successful. Paid: {totalInserted/100d:C2}, Change: {totalReceived/100d:C2}", responseArgs);
            }
            // A false from Charge, like a failed Connect, yields an error response that still
            // carries the owed amount and the operation id.
            return CreateResponse(false, "Sale failed.", CreateErrorResponseArgs(ResponseArgs.TransactionType.Sale, amount, operationIdentifier));
        }
        
        /// <summary>
        /// Sets the configuration parameters for the Cash Keeper Easy Shift
        /// </summary>
        /// <param name="configJson"></param>
        /// <returns></returns>
        private bool SetConfig(string configJson)
        {
            try
            {
                // The whole object is replaced, so fields absent from the JSON take
                // CashKeeperConfig's defaults rather than keeping earlier values; on a parse error
                // _config is left unchanged.
                var configData = JsonConvert.DeserializeObject<CashKeeperConfig>(configJson);

                _config = configData;

                return true;
            }
            catch (Exception ex)
            {
                Log.Write($"{DriverDescription}:SetConfig:Exception:{ex}");
                return false;
            }
        }
     
        /// <summary>
        /// Handles money commands; a null command or any action other than Pay or Sale returns a
        /// failed response with Invalid command.
        /// </summary>
        public FunctionResponse<GenericCashMachineResponse> Execute(GenericCashMachineCommand command)
        {
            FunctionResponse<GenericCashMachineResponse> response = new FunctionResponse<GenericCashMachineResponse>(false);

            if (command == null)
            {
                response.AppendError("Invalid command");
                return response;
            }

            switch (command.Action)
            {
                case GenericCashMachineCommandEnum.Pay:
                {
                    response = RequestPaymentWithValue(command.Amount, command.OperationIdentifier);
                    break;
                }
                case GenericCashMachineCommandEnum.Sale:
                {
                    response = RequestSaleWithValue(command.Amount, command.OperationIdentifier);
                    break;
                }
                default:
                {
                    response.AppendError("Invalid command");
                    break;
                }
            }

            return response;
        }   
        
        /// <summary>
        /// Handles lifecycle commands; Pay and any unlisted action are refused with Invalid
        /// command, while money commands go through the GenericCashMachineCommand overload.
        /// </summary>
        public FunctionResponse<GenericCashMachineResponse> Execute(GenericCashMachineCommandBase command)
        {
            FunctionResponse<GenericCashMachineResponse> response = new FunctionResponse<GenericCashMachineResponse>(false);

            if (command == null)
            {
                response.AppendError("Invalid command");
                return response;
            }

            switch (command.Action)
            {
                case GenericCashMachineCommandEnum.Configuration:
                {
                    var successfull = Configuration();
                    response.Success = successfull;
                    response.ResponseData = new GenericCashMachineResponse
                    {
                        Message = successfull ? "Configuration done." : "Configuration failed."
                    };
                    break;
                }

                case GenericCashMachineCommandEnum.Startup:
                {
                    // Startup reports success whatever Connect returns; a failed connection shows
                    // up only in the log.
                    Connect();
                    response.Success = true;
                    response.ResponseData = new GenericCashMachineResponse
                    {
                        Message = "Startup done."
                    };
                    break;
                }

                case GenericCashMachineCommandEnum.Shutdown:
                {
                    // Disconnect logs and swallows its own errors, so Shutdown always reports
                    // success.
                    Disconnect();
                    response.Success = true;
                    response.ResponseData = new GenericCashMachineResponse
                    {
                        Message = "Shutdown done."
                    };
                    break;
                }
                case GenericCashMachineCommandEnum.Pay:
                {
                    response.AppendError("Invalid command");
                    break;
                }
                default:
                {
                    response.AppendError("Invalid command");
                    break;
                }
            }
            return response;
        }

        public FunctionResponse<GenericCashMachineResponse> Execute(GenericCashMachineCommandConfigurationData command)
        {
            FunctionResponse<GenericCashMachineResponse> response = new FunctionResponse<GenericCashMachineResponse>(false);

            if (command == null)
            {
                response.AppendError("Invalid command");
                return response;
            }

            if (command.Action == GenericCashMachineCommandEnum.ConfigurationData)
            {
                // The string form of the Configuration value is handed to SetConfig as JSON;
                // Success mirrors whether it parsed, and no message is set.
                response.Success = SetConfig(command.Configuration.ToString());
                return response;
            }
            else
            {
                response.AppendError("Invalid command");
                return response;
            }
        }

        /// <summary>
        /// Wraps a message and ResponseArgs into the response shape used by Pay and Sale.
        /// </summary>
        private static FunctionResponse<GenericCashMachineResponse> CreateResponse(bool sucessful, string message, ResponseArgs responseArgs)
        {
            return new FunctionResponse<GenericCashMachineResponse>(sucessful)
            {
                ResponseData = new GenericCashMachineResponse()
                {
                    Message = message,
                    ResponseArgs = responseArgs

                }
            };
        }

        /// <summary>
        /// Marks a failed transaction: nothing inserted or returned, the owed amount kept for the
        /// client, and an Error image type in ExtraData.
        /// </summary>
        private static ResponseArgs CreateErrorResponseArgs(ResponseArgs.TransactionType transactionType, decimal totalOwed, string operationIdentifier)
        {            
            return new ResponseArgs
            {
                OperationIdentifier = operationIdentifier,
                
                SuccessfullOperation = false,
                TotalInserted = 0,
                TotalChange = 0,
                TotalOwed = totalOwed,

                Type = transactionType,
                ExtraData = new ExtraData
                {
                    Type = MessageImage.Error
                }
            };
        }
    }
}
