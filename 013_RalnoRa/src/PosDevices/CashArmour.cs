/*
 * Drives a cash-handling kiosk over an HTTP JSON API as an ICashMachine. Sale and payment requests
 * start a remote operation, poll it until it is completed or canceled, and report the outcome
 * through ResponseReceived. Connection and identity settings live in a CasharmourConfig, loaded
 * through ConfigProvider and editable in a dialog. StartOperation returns an identifier at once
 * and runs the network calls in the background. StartPaymentAsync stores the remote operation id
 * in _operationId, and GetPaymentAsync and CancelPaymentAsync read it, so polling and cancelling
 * act on the most recently started operation. Every request carries Basic authentication built
 * from the stored username and password.
 */
#region

using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NLog;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Environment = System.Environment;

#endregion

namespace RalnoRa.PosDevices;

internal class CashArmour : ICashMachine
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// One client is shared by all instances for every request.
    /// </summary>
    private static readonly HttpClient HttpClient = new(new HttpClientHandler());
    private CasharmourConfig _config;
    /// <summary>
    /// Remote id of the latest started operation. Zero means none has been started yet, and
    /// CancelPaymentAsync treats it that way.
    /// </summary>
    private int _operationId;
    /// <summary>
    /// Cached "host:port" used to build every URL. It stays empty until the dialog validator or the
    /// first StartPaymentAsync with a non-zero port fills it, and after that it is never rebuilt
    /// from _config.
    /// </summary>
    private string _ip = "";

    /// <summary>
    /// Numeric values sent as operationType. RequestSaleWithValue passes 1 and
    /// RequestPaymentWithValue passes 2.
    /// </summary>
    private enum OperationTypes
    {
        Payment = 1,
        Refund = 2
    }

    /// <summary>
    /// Values of OperationData.StateType. Polling stops only on Completed (6) or Canceled (7).
    /// </summary>
    private enum StateTypes
    {
        Active = 1,
        Inactive = 2,
        Removed = 3,
        Queue = 4,
        Payment = 5,
        Completed = 6,
        Canceled = 7,
        Error = 8,
        Devolution = 9
    }

    /// <summary>
    /// Values of TerminalData.EquipmentStateType, which ErrorMessageAsync turns into user messages.
    /// </summary>
    private enum EquipmentStateType
    {
        Unknown = 0,
        Ready = 1,
        InPayment = 2,
        Error = 3,
        Off = 4,
        AdminWindowOpen = 5,
        Loading = 6,
        Emptying = 7,
        MovingExcessToDeposit = 8,
        Returning = 9,
        FinalOperationPage = 10,
        WarningMessage = 11,
        OperationAmountInputPage = 12,
        OperatorPinInputPage = 13,
        OperatorOptionSelectionPage = 14,
        OperationTransactionListPage = 15,
        OperationCodeInputPage = 16,
        OperationInfoPage = 17,
        PaymentMethodSelectionPage = 18
    }

    public string DriverDescription => "CashArmour";

    /// <summary>
    /// Raised once per StartOperation call from the background work, not on the caller's thread.
    /// </summary>
    public event EventHandler<ResponseArgs> ResponseReceived;

    public event EventHandler<CROperationArgs> CashRegisterOperationReceived;

    /// <summary>
    /// Loads the saved settings at construction, but _ip is not built here and waits for the first
    /// start or the dialog.
    /// </summary>
    public CashArmour()
    {
        _config = new CasharmourConfig();
        var cp = new ConfigProvider();
        cp.Get(_config);
    }

    /// <summary>
    /// Fills a dialog with seven fields from freshly loaded settings. Accepted values are copied
    /// into _config and saved, and any exception is logged and swallowed.
    /// </summary>
    private void ShowConfig()
    {
        RequestItem<int> requestItemPort;
        RequestItem<string> requestItemIP;

        try
        {
            if (_config == null)
            {
                _config = new CasharmourConfig();
            }

            // Refreshes _config from stored settings before the fields are filled, so the dialog
            // shows the saved values.
            var cp = new ConfigProvider();
            cp.Get(_config);

            requestItemIP = new RequestItem<string>(
                Language.Translate(35937) + ":", _config.IP)
                { CaptionPosition = LabelPosition.Left };
            requestItemPort = new RequestItem<int>(
                Language.Translate(35954) + ":", _config.Port)
                { CaptionPosition = LabelPosition.Left };
            var requestItemUsername = new RequestItem<string>(
                Language.Translate(46992) + ":", _config.Username)
                { CaptionPosition = LabelPosition.Left };
            var requestItemPassword = new RequestItem<string>(
                Language.Translate(46993) + ":", _config.Password)
                { Template = ItemTemplate.Password, CaptionPosition = LabelPosition.Left };
            var requestItemTerminalId = new RequestItem<int>(
                Language.Translate(47214) + ":", _config.TerminalId)
                { CaptionPosition = LabelPosition.Left };
            var requestItemKioskId = new RequestItem<int>(
                Language.Translate(47215) + ":", _config.KioskId)
                { CaptionPosition = LabelPosition.Left };
            var requestItemUserId = new RequestItem<int>(
                Language.Translate(47226) + ":", _config.UserId)
                { CaptionPosition = LabelPosition.Left };
            var requestItemValidator = new RequestItemValidator(a =>
            {
                if (requestItemPort.Value > 0 && requestItemPort.Value <= 65535)
                {
                    _config.IP = requestItemIP.Value;
                    _config.Port = requestItemPort.Value;
                    _ip = _config.IP + ":" + _config.Port;
                    return true;
                }

                MessageDispatcher.Show(Language.Translate(47229));
                return false;
            });

            // Fields are written and saved only when RequestData returns true.
            if (MessageDispatcher.RequestData("CashArmour", 450, 0,
                    requestItemIP, requestItemPort, requestItemUsername, requestItemPassword,
                    requestItemTerminalId, requestItemKioskId, requestItemUserId,
                    requestItemValidator))
            {
                _config.IP = requestItemIP.Value;
                // Keeps the stored port within 0..65535 by replacing any value outside that range
                // with 0.
                if (requestItemPort.Value < 0 ||
                    requestItemPort.Value > 65535)
                {
                    requestItemPort.Value = 0;
                }

                _config.Port = requestItemPort.Value;
                _config.Username = requestItemUsername.Value;
                _config.Password = requestItemPassword.Value;
                _config.TerminalId = requestItemTerminalId.Value;
                _config.KioskId = requestItemKioskId.Value;
                _config.UserId = requestItemUserId.Value;
                cp.Save(_config);
            }
        }
        catch (Exception ex)
        {
            // A failure here can leave _config partly updated in memory without having been saved.
            Log.Write($@"CashArmour: ShowConfig Failed: {ex}");
        }
    }


    /// <summary>
    /// Each access builds a new command object.
    /// </summary>
    public BasicCommand ShowConfigOperation => new(ShowConfig);
    /// <summary>
    /// Fire-and-forget: the bool result of the cancel is discarded, and failures show up only in
    /// the log.
    /// </summary>
    public BasicCommand CancellationOperation => new(async void () => await CancelPaymentAsync());
    /// <summary>
    /// Starts a type-1 operation with a zero total and ignores the result. On success it still
    /// replaces _operationId.
    /// </summary>
    public BasicCommand StartupOperation => new(async void () => await StartPaymentAsync(0, 1));
    public BasicCommand ShutdownOperation { get; } // no shutdown

    /// <summary>
    /// Type 2, so PopulateResponseArgs reports a TransactionType.Payment with TotalPaidOut.
    /// </summary>
    public string RequestPaymentWithValue(decimal amount)
    {
        return StartOperation(amount, 2);
    }

    /// <summary>
    /// Type 1 (sale). The dbContext argument is not used.
    /// </summary>
    public string RequestSaleWithValue(decimal amount, DbUniversal dbContext = null)
    {
        return StartOperation(amount, 1);
    }

    /// <summary>
    /// Returns null when the IP is blank, the HTTP status is not a success, or anything throws. A
    /// successful HTTP call whose body reports a failure is still returned, so StartOperation can
    /// read Error.Code. _operationId changes only on full success.
    /// </summary>
    private async Task<OperationResponse> StartPaymentAsync(decimal total, int operationType)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(_config?.IP))
            {
                Log.Write("Error: IP address is not configured.");
                return null;
            }

            // Builds the cached address only once. With port 0 it stays unset here.
            if (string.IsNullOrWhiteSpace(_ip) && _config.Port != 0)
            {
                _ip = _config.IP + ":" + _config.Port;
            }

            var url = "http://" + _ip + "/api/external/v1/Operation/start";
            var request = new HttpRequestMessage(HttpMethod.Post, url);

            // Add Basic Authentication header
            var authenticationString = _config.Username + ":" + _config.Password;
            // Credentials are "username:password" encoded as UTF-8 and then base64, so "u:p"
            // becomes "dTpw".
            var base64EncodedAuthenticationString =
                Convert.ToBase64String(Encoding.UTF8.GetBytes(authenticationString));

            request.Headers.Authorization =
                new AuthenticationHeaderValue("Basic", base64EncodedAuthenticationString);
            request.Content = new StringContent(JsonConvert.SerializeObject(new
            {
                terminalId = _config.TerminalId,
                kioskId = _config.KioskId,
                userId = _config.UserId,
                operationType,
                totalToPay = total,
                shoudBeConfirmManually = 1
            }), Encoding.UTF8, "application/json");

            var response = await HttpClient.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                var responseBody = await response.Content.ReadAsStringAsync();
                var operationResponse = JsonConvert.DeserializeObject<OperationResponse>(responseBody);
                // Success needs a parsed body, a data object and isSuccess true together.
                if (operationResponse != null && operationResponse.Data != null && operationResponse.Success)
                {
                    // A missing id makes Value throw, and the catch below then returns null.
                    _operationId = operationResponse.Data.Id.Value;
                    return operationResponse;
                }

                // If the body carries no error object, this dereference throws and the catch
                // returns null instead of the response.
                Log.Write("Failed in payment: " + operationResponse?.Error.Description);

                return operationResponse;
            }

            Log.Write($@"Failed in payment: {response.StatusCode}");

            return null;
        }
        catch (Exception ex)
        {
            Log.Write($@"Failed in payment: {ex}");
            return null;
        }
    }

    /// <summary>
    /// Asks the terminal to cancel the operation in _operationId. It returns false when none has
    /// been started, on HTTP or parse failure, or when isSuccess is false. _operationId is left
    /// unchanged either way.
    /// </summary>
    private async Task<bool> CancelPaymentAsync()
    {
        try
        {
            if (_operationId == 0)
            {
                return false;
            }

            var url = "http://" + _ip + "/api/external/v1/Operation/cancel";
            var request = new HttpRequestMessage(HttpMethod.Post, url);

            // Add Basic Authentication header
            var authenticationString = _config.Username + ":" + _config.Password;
            var base64EncodedAuthenticationString =
                Convert.ToBase64String(Encoding.UTF8.GetBytes(authenticationString));

            request.Headers.Authorization =
                new AuthenticationHeaderValue("Basic", base64EncodedAuthenticationString);
            request.Content = new StringContent(JsonConvert.SerializeObject(new
            {
                terminalId = _config.TerminalId,
                kioskId = _config.KioskId,
                userId = _config.UserId,
                id = _operationId
            }), Encoding.UTF8, "application/json");

            var response = await HttpClient.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                var responseBody = await response.Content.ReadAsStringAsync();
                var operationResponse = JsonConvert.DeserializeObject<OperationResponse>(responseBody);
                if (operationResponse != null && operationResponse.Success)
                {
                    return true;
                }

                return false;
            }

            Log.Write($@"Failed to cancel payment: {response.StatusCode}");
            return false;
        }
        catch (Exception ex)
        {
            Log.Write($@"Failed to cancel payment: {ex}");
            return false;
        }
    }

    /// <summary>
    /// Fetches the current state of the operation in _operationId. It returns null on any HTTP,
    /// parse or success-flag failure, which GetValidatedTransactionAsync depends on.
    /// </summary>
    private async Task<OperationResponse> GetPaymentAsync()
    {
        try
        {
            var url =
                $"http://{_ip}/api/external/v1/Operation/{_operationId}";
            var request = new HttpRequestMessage(HttpMethod.Get, url);

            // Add Basic Authentication header
            var authenticationString = _config.Username + ":" + _config.Password;
            var base64EncodedAuthenticationString =
                Convert.ToBase64String(Encoding.UTF8.GetBytes(authenticationString));

            request.Headers.Authorization =
                new AuthenticationHeaderValue("Basic", base64EncodedAuthenticationString);
            var response = await HttpClient.SendAsync(request);

            if (response.IsSuccessStatusCode)
            {
                var responseBody = await response.Content.ReadAsStringAsync();
                var operationResponse = JsonConvert.DeserializeObject<OperationResponse>(responseBody);
                if (operationResponse != null && operationResponse.Data != null && operationResponse.Success)
                {
                    // Rewrites _operationId with the id the terminal echoes back.
                    _operationId = operationResponse.Data.Id.Value;
                    return operationResponse;
                }

                return null;
            }

            Log.Write($@"Failed to get payment: {response.StatusCode}");

            return null;
        }
        catch (Exception ex)
        {
            Log.Write($@"Failed to get payment: {ex}");
            return null;
        }
    }

    /// <summary>
    /// Reads the kiosk's equipment state, using TerminalId in the path. It returns null on any
    /// failure, which ErrorMessageAsync maps to its default text.
    /// </summary>
    private async Task<TerminalResponse> GetTerminalStatusAsync()
    {
        try
        {
            var url =
                $"http://{_ip}/api/external/v1/Terminalkiosk/{_config.TerminalId}";
            var request = new HttpRequestMessage(HttpMethod.Get, url);

            // Add Basic Authentication header
            var authenticationString = _config.Username + ":" + _config.Password;
            var base64EncodedAuthenticationString =
                Convert.ToBase64String(Encoding.UTF8.GetBytes(authenticationString));

            request.Headers.Authorization =
                new AuthenticationHeaderValue("Basic", base64EncodedAuthenticationString);
            var response = await HttpClient.SendAsync(request);

            if (response.IsSuccessStatusCode)
            {
                var responseBody = await response.Content.ReadAsStringAsync();
                // The error handler logs and marks each deserialization error as handled, so bad
                // fields are skipped instead of aborting. For example, a non-numeric
                // equipmentStateType leaves the property null.
                var settings = new JsonSerializerSettings
                {
                    Error = (sender, args) =>
                    {
                        Logger.Error("JSON Deserialization Error: " + args.ErrorContext.Error.Message);
                        args.ErrorContext.Handled = true;
                    }
                };
                var terminalResponse = JsonConvert.DeserializeObject<TerminalResponse>(responseBody, settings);
                if (terminalResponse != null && terminalResponse.Data != null && terminalResponse.Success)
                {
                    return terminalResponse;
                }

                return null;
            }

            Log.Write($@"Failed to get terminal status: {response.StatusCode}");

            return null;
        }
        catch (Exception ex)
        {
            Log.Write($@"Failed to get terminal status: {ex}");
            return null;
        }
    }


    /// <summary>
    /// Returns a new identifier immediately and runs the start-poll-report sequence in the
    /// background. Every path ends in exactly one ResponseReceived carrying that identifier.
    /// </summary>
    private string StartOperation(decimal amount, int operationType)
    {
        var operationIdentifier = StringUtils.GetUniqueId(false).ToString();

        var backgroundWorker = new System.ComponentModel.BackgroundWorker();
        // The handler is async void, so DoWork returns at the first await and the worker finishes
        // while the work continues. Exceptions therefore have to be caught inside the lambda.
        backgroundWorker.DoWork += async (_, _) =>
        {
            try
            {
                var args = new ResponseArgs { OperationIdentifier = operationIdentifier};

                var response = await StartPaymentAsync(amount, operationType);
                if (response == null || !response.Success)
                {
                    var message = Language.Translate(47227);
                    // For error code 8, the generic text 47227 is replaced by a description of the
                    // kiosk's current equipment state.
                    if (response != null && response.Error?.Code == 8)
                    {
                        // .Result blocks this background thread until the terminal status call
                        // finishes.
                        message = ErrorMessageAsync().Result;
                    }
                    SetResponseArgs(args, false, message);
                    OnResponseReceived(this, args);
                    return;
                }

                // Waits here until the terminal finishes or cancels the operation.
                var lastTransaction = await GetValidatedTransactionAsync();
                if (lastTransaction == null)
                {
                    SetResponseArgs(args, false, Language.Translate(47227));
                    OnResponseReceived(this, args);
                    return;
                }

                // A customer or operator cancel is reported as a failure with message 47238 rather
                // than the generic text.
                if (lastTransaction.Data.StateType == (int)StateTypes.Canceled)
                {
                    SetResponseArgs(args, false, Language.Translate(47238));
                    OnResponseReceived(this, args);
                    return;
                }

                PopulateResponseArgs(args, operationType, amount, lastTransaction);

                OnResponseReceived(this, args);
                Logger.Debug("OnResponseReceived fired");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "An error occurred during dispense operation");
                var errorArgs = new ResponseArgs { OperationIdentifier = operationIdentifier };
                SetResponseArgs(errorArgs, false, Language.Translate(47227));
                OnResponseReceived(this, errorArgs);
                Logger.Debug("OnExceptionLaunched fired");
            }
        };
        backgroundWorker.RunWorkerAsync();

        return operationIdentifier;
    }

    /// <summary>
    /// Stores the outcome and wraps the message text in ExtraData.Data for the listener.
    /// </summary>
    private void SetResponseArgs(ResponseArgs args, bool success, string extraData)
    {
        args.SuccessfullOperation = success;
        args.ExtraData = new ExtraData { Data = extraData };
    }

    /// <summary>
    /// Copies the terminal's totals into the event args. For a sale reporting totalToPay 12.50,
    /// totalDelivered 20 and totalReturned 7.50, the args get TotalOwed 12.50, TotalInserted 20 and
    /// TotalChange 7.50. For a refund, TotalOwed is the requested amount and TotalPaidOut is the
    /// terminal's totalToPay. Any other type leaves the args unchanged, so SuccessfullOperation
    /// keeps its default.
    /// </summary>
    private void PopulateResponseArgs(ResponseArgs args, int operationType, decimal amount, OperationResponse lastTransaction)
    {
        if (operationType == (int)OperationTypes.Payment)
        {
            args.Type = ResponseArgs.TransactionType.Sale;
            args.SuccessfullOperation = true;
            args.TotalChange = lastTransaction.Data.TotalReturned.Value;
            args.TotalInserted = lastTransaction.Data.TotalDelivered.Value;
            args.TotalOwed = lastTransaction.Data.TotalToPay.Value;
        }
        else if (operationType == (int)OperationTypes.Refund)
        {
            args.SuccessfullOperation = true;
            args.TotalOwed = amount;
            args.TotalPaidOut = lastTransaction.Data.TotalToPay.Value;
            args.Type = ResponseArgs.TransactionType.Payment;
        }
    }

    /// <summary>
    /// Polls once a second with no upper limit until the state is Completed or Canceled. If a later
    /// poll returns null, reading Data throws, and StartOperation's catch reports a failure.
    /// </summary>
    private async Task<OperationResponse> GetValidatedTransactionAsync()
    {
        var lastTransaction = await GetPaymentAsync();
        if (lastTransaction == null)
        {
            return null;
        }

        var stateType = lastTransaction.Data.StateType.Value;
        while (stateType != (int)StateTypes.Completed && stateType != (int)StateTypes.Canceled)
        {
            await Task.Delay(1000);
            lastTransaction = await GetPaymentAsync();
            stateType = lastTransaction.Data.StateType.Value;
        }

        return lastTransaction;
    }

    /// <summary>
    /// Uses ?. so that having no subscribers does nothing.
    /// </summary>
    private void OnResponseReceived(object sender, ResponseArgs args)
    {
        ResponseReceived?.Invoke(sender, args);
    }

    /// <summary>
    /// Turns the kiosk's equipment state into a user message. A null response, missing data or an
    /// unlisted number all fall to the "Erro" default. For example, equipmentStateType 2 selects
    /// the InPayment text.
    /// </summary>
    private async Task<string> ErrorMessageAsync()
    {
        var response = await GetTerminalStatusAsync();
        var stateType = response?.Data?.EquipmentStateType;
        var state = (EquipmentStateType?)stateType;
        return state switch
        {
            EquipmentStateType.Unknown => "A máquina encontra-se desconhecida",
            EquipmentStateType.Ready => "A máquina encontra-se pronta",
            EquipmentStateType.InPayment => "A máquina encontra-se em pagamento",
            EquipmentStateType.Error => "A máquina encontra-se em erro",
            EquipmentStateType.Off => "A máquina encontra-se desligada",
            EquipmentStateType.AdminWindowOpen => "A máquina encontra-se com a janela de administração aberta",
            EquipmentStateType.Loading => "A máquina encontra-se em carregamento",
            EquipmentStateType.Emptying => "A máquina encontra-se em esvaziamento",
            EquipmentStateType.MovingExcessToDeposit => "A máquina encontra-se a mover o excesso para o depósito",
            EquipmentStateType.Returning => "A máquina encontra-se em devolução",
            EquipmentStateType.FinalOperationPage => "A máquina encontra-se a apresentar a página final de operação",
            EquipmentStateType.WarningMessage => "A máquina encontra-se a apresentar uma mensagem de aviso",
            EquipmentStateType.OperationAmountInputPage =>
                "A máquina encontra-se na página de inserção do montante da operação",
            EquipmentStateType.OperatorPinInputPage => "A máquina encontra-se na página de inserção do pin do operador",
            EquipmentStateType.OperatorOptionSelectionPage =>
                "A máquina encontra-se na página de seleção de uma opção por parte do operador",
            EquipmentStateType.OperationTransactionListPage =>
                "A máquina encontra-se na página de listagem de operações/transações",
            EquipmentStateType.OperationCodeInputPage =>
                "A máquina encontra-se na página de inserção do código da operação",
            EquipmentStateType.OperationInfoPage =>
                "A máquina encontra-se na página de apresentação da informação da operação",
            EquipmentStateType.PaymentMethodSelectionPage =>
                "A máquina encontra-se na página de seleção do método de pagamento",
            _ => "Erro"
        };
    }
}

/// <summary>
/// JSON envelope shared by the start, cancel and query calls, with isSuccess mapped to Success.
/// </summary>
public class OperationResponse
{
    [JsonProperty("isSuccess")] public bool Success { get; set; }

    [JsonProperty("error")] public ErrorResponse Error { get; set; }

    [JsonProperty("data")] public OperationData Data { get; set; }
}

/// <summary>
/// A code of 8 is the case StartOperation answers with the terminal-status message.
/// </summary>
public class ErrorResponse
{
    [JsonProperty("code")] public int? Code { get; set; }
    [JsonProperty("description")] public string Description { get; set; }
}

/// <summary>
/// All fields are nullable, and callers read them with .Value, which throws when the terminal omits
/// one.
/// </summary>
public class OperationData
{
    [JsonProperty("id")] public int? Id { get; set; }

    [JsonProperty("totalToPay")] public decimal? TotalToPay { get; set; }
    [JsonProperty("stateType")] public int? StateType { get; set; }
    [JsonProperty("totalDelivered")] public decimal? TotalDelivered { get; set; }
    [JsonProperty("totalReturned")] public decimal? TotalReturned { get; set; }
}

/// <summary>
/// Envelope for the terminal status call. It has no error object, so callers check only Success and
/// Data.
/// </summary>
public class TerminalResponse
{
    [JsonProperty("isSuccess")] public bool Success { get; set; }

    [JsonProperty("data")] public TerminalData Data { get; set; }
}

/// <summary>
/// Holds the raw equipment state number, which ErrorMessageAsync casts to EquipmentStateType.
/// </summary>
public class TerminalData
{
    [JsonProperty("equipmentStateType")] public int? EquipmentStateType { get; set; }
}
