/*
 * Drives a cash machine over its HTTPS REST API and exposes it to the point of sale through
 * ICashMachine. Settings come from ConfigProvider and can be edited in ShowConfig, which saves
 * them and logs in. LoginAsync posts the credentials, keeps the bearer token in _accessToken and
 * starts a background loop that renews it every ten minutes. Payment and sale requests go through
 * StartTransaction, which returns an identifier at once. On a pool thread it then starts the
 * device operation, polls ActiveTransaction until the device finishes, reads LastTransaction and
 * reports the amounts through ResponseReceived. Every device request reads the shared _ip and
 * _accessToken fields, so a login must have run first.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using NLog;

namespace RalnoRa.PosDevices
{
    public class Cashmatic : ICashMachine
    {
     
        /// <summary>
        /// Holds IP, port, username and password. The constructor loads it, and ShowConfig reloads,
        /// edits and saves it.
        /// </summary>
        private CashmaticConfig _config;
        
        /// <summary>
        /// Static, so it is shared by all instances; each constructor call replaces it with a new
        /// client built on that instance's handler.
        /// </summary>
        private static HttpClient HttpClient;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Bearer token from the last login or renewal. It is empty until a login succeeds and null
        /// if a reply carried no token; every device request and the renewal loop read it.
        /// </summary>
        private string _accessToken = "";

        /// <summary>
        /// Host and port as "IP:Port", built by the ShowConfig validator or by LoginAsync. Every
        /// request URL is formed from this field, not from _config directly.
        /// </summary>
        private string _ip = "";

        /// <summary>
        /// Loads the saved configuration into _config and builds the HTTP client. It does not log
        /// in; that happens through StartupOperation or a confirmed ShowConfig.
        /// </summary>
        public Cashmatic()
        {
            _config = new CashmaticConfig();

            var configProvider = new ConfigProvider();
            var created = configProvider.Get(_config);

            var handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = ValidateHTTPSCertificate
            };

            HttpClient = new HttpClient(handler);

            if (!created) return;

        }

        private bool ValidateHTTPSCertificate(HttpRequestMessage message, X509Certificate2 certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return true;
        }

        /// <summary>
        /// Raised from the pool thread that runs StartTransaction's work, so handlers run on that
        /// thread and not on the caller's.
        /// </summary>
        public event EventHandler<ResponseArgs> ResponseReceived;

        private void OnResponseReceived(object sender, ResponseArgs args)
        {
            ResponseReceived?.Invoke(sender, args);
        }

        public event EventHandler<CROperationArgs> CashRegisterOperationReceived;

        private void OnCashRegisterOperationReceived(object sender, CROperationArgs args)
        {
            CashRegisterOperationReceived?.Invoke(sender, args);
        }

        /// <summary>
        /// Reloads the stored settings, shows a four-field dialog and, when it is confirmed, saves
        /// the values and starts a login without awaiting it. Any exception is logged and
        /// swallowed, so the caller never sees a failure.
        /// </summary>
        private void ShowConfig()
        {
            try
            {
                if (_config == null)
                    _config = new CashmaticConfig();

                var configProvider = new ConfigProvider();
                configProvider.Get(_config);

                var itemIP = new RequestItem<string>($"{Language.Translate(35937)}:", _config.IP) { CaptionPosition = LabelPosition.Left };
                var itemPort = new RequestItem<int>($"{Language.Translate(35954)}:", _config.Port) { CaptionPosition = LabelPosition.Left };
                var itemUser = new RequestItem<string>($"{Language.Translate(46992)}:", _config.Username) { CaptionPosition = LabelPosition.Left };
                var itemPass = new RequestItem<string>($"{Language.Translate(46993)}:", _config.Password) { Template = ItemTemplate.Password, CaptionPosition = LabelPosition.Left };

                // Accepts the dialog only for ports 1 to 65535. On acceptance it also rebuilds
                // _ip; for example, host h and port 443 give "h:443". Otherwise it shows a
                // translated message and returns false.
                var validator = new RequestItemValidator(delegate (BaseRequestItem[] items)
                {
                    if (itemPort.Value > 0 && itemPort.Value <= 65535)
                    {
                        _config.IP = itemIP.Value;
                        _config.Port = itemPort.Value;
                        _ip = _config.IP + ":" + _config.Port.ToString();
                        return true;
                    }

                    MessageDispatcher.Show(Language.Translate(47229));

                    return false;
                });

                if (MessageDispatcher.RequestData("Cashmatic", 450, 0, itemIP, itemPort, itemUser, itemPass, validator))
                {
                    _config.IP = itemIP.Value;

                    // Resets an out-of-range port to 0 before it is saved.
                    if (itemPort.Value < 0 || itemPort.Value > 65535)
                        itemPort.Value = 0;

                    _config.Port = itemPort.Value;
                    _config.Username = itemUser.Value;
                    _config.Password = itemPass.Value;

                    configProvider.Save(_config);

                    // The task is discarded, so the dialog returns without waiting for the login,
                    // and login failures only reach the log.
                    _ = LoginAsync();
                }
            }
            catch (Exception ex)
            {
                Log.Write($"Cashmatic: ShowConfig Failed: {ex}");
            }
        }

        public string DriverDescription { get { return "Cashmatic"; } }

        /// <summary>
        /// Each get builds a new command object around ShowConfig.
        /// </summary>
        public BasicCommand ShowConfigOperation
        {
            get
            {
                return new BasicCommand(delegate ()
                {
                    ShowConfig();
                });
            }
        }

        public BasicCommand CancellationOperation
        {
            get
            {
                // Cancels the payment the device is running; the reply body is discarded.
                return new BasicCommand(async delegate ()
                {
                    await CancelPayment();
                });
            }
        }

        public BasicCommand StartupOperation
        {
            get
            {
                return new BasicCommand(async delegate ()
                {
                    await LoginAsync();
                });
            }
        }

        public BasicCommand ShutdownOperation
        {
            get
            {
                // No shutdown action exists, so callers get null instead of a command.
                return null;
            }
        }

        /// <summary>
        /// Reply shape for both Login and RenewToken; only Data.Token is read.
        /// </summary>
        public class LoginResponse
        {
            [JsonProperty("code")]
            public string Code { get; set; }

            [JsonProperty("message")]
            public string Message { get; set; }

            [JsonProperty("data")]
            public TokenData Data { get; set; }
        }

        public class TokenData
        {
            [JsonProperty("token")]
            public string Token { get; set; }
        }

        /// <summary>
        /// Input for the StartPayment and StartWithdrawal bodies, with Amount in hundredths of the
        /// currency unit. The bodies copy only Reason, Reference, Amount and, for payments,
        /// QueueAllowed; Denominations is never sent.
        /// </summary>
        public class TransactionsDetails
        {
            [JsonProperty("reason")]
            public string Reason { get; set; }

            [JsonProperty("reference")]
            public string Reference { get; set; }

            [JsonProperty("amount")]
            public int Amount { get; set; }

            [JsonProperty("queueAllowed")]
            public bool QueueAllowed { get; set; }

            [JsonProperty("denominations")]
            public Denominations[] Denominations { get; set; }
        }

        /// <summary>
        /// Envelope that ActiveTransaction and LastTransaction return.
        /// </summary>
        public class TransactionDetails
        {
            [JsonProperty("code")]
            public int Code { get; set; }

            [JsonProperty("message")]
            public string Message { get; set; }

            [JsonProperty("data")]
            public TransactionData Data { get; set; }
        }

        /// <summary>
        /// Requested, Inserted, Dispensed and NotDispensed are in hundredths, and StartTransaction
        /// divides them by 100. Operation is compared with "idle" to tell when the device has
        /// finished.
        /// </summary>
        public class TransactionData
        {
            [JsonProperty("id")]
            public int Id { get; set; }

            [JsonProperty("operation")]
            public string Operation { get; set; }

            [JsonProperty("operationInfo")]
            public string OperationInfo { get; set; }

            [JsonProperty("requested")]
            public int Requested { get; set; }

            [JsonProperty("inserted")]
            public int Inserted { get; set; }

            [JsonProperty("dispensed")]
            public int Dispensed { get; set; }

            [JsonProperty("notDispensed")]
            public int NotDispensed { get; set; }

            [JsonProperty("currency")]
            public string Currency { get; set; }

            [JsonProperty("queuePosition")]
            public int QueuePosition { get; set; }

            [JsonProperty("operationPercentage")]
            public int OperationPercentage { get; set; }

            [JsonProperty("status")]
            public string Status { get; set; }

            [JsonProperty("denominationsInserted")]
            public List<Denominations> DenominationsInserted { get; set; }

            [JsonProperty("denominationsDispensed")]
            public List<Denominations> DenominationsDispensed { get; set; }

            [JsonProperty("denominationsTransferred")]
            public List<Denominations> DenominationsTransferred { get; set; }
        }
        /// <summary>
        /// Per-denomination entry in the device's replies; none of its fields are read here.
        /// </summary>
        public class Denominations
        {
            [JsonProperty("value")]
            public int Value { get; set; }

            [JsonProperty("currency")]
            public string Currency { get; set; }

            [JsonProperty("level")]
            public int Level { get; set; }

            [JsonProperty("type")]
            public string Type { get; set; }

            [JsonProperty("status")]
            public bool Status { get; set; }
        }

        /// <summary>
        /// Posts the configured credentials as JSON and stores the returned token. It returns null
        /// without sending anything when no IP is set, and null when the status is not a success or
        /// the call throws; each of these cases is logged.
        /// </summary>
        private async Task<string> LoginAsync()
        {
            if (string.IsNullOrWhiteSpace(_config?.IP))
            {
                Log.Write("Error: IP address is not configured.");
                return null;
            }

            // _ip is rebuilt only when it is empty, so a value already set by the validator or by
            // an earlier login is reused as is.
            if (string.IsNullOrWhiteSpace(_ip) && _config.Port != 0)
                _ip = _config.IP + ":" + _config.Port.ToString();

            var url = $"https://{_ip}/api/user/Login";

            var request = new HttpRequestMessage(HttpMethod.Post, url);

            var body = new
            {
                username = _config.Username,
                password = _config.Password
            };

            request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

            try
            {
                var response = await HttpClient.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    var loginResponse = JsonConvert.DeserializeObject<LoginResponse>(content);

                    // Each successful login starts its own renewal loop. That loop's first check
                    // can run before _accessToken is assigned below, and if it does it skips
                    // renewal until the next ten-minute tick.
                    StartTokenRenewalTask();

                    await Task.Delay(100);

                    _accessToken = loginResponse?.Data?.Token;

                    return _accessToken;
                }
                else
                {
                    Log.Write($"Failed to login: {response.StatusCode}");
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Write("Exception during login: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Exchanges the current token for a new one, sending an empty JSON body. It has no try
        /// block, so network and JSON errors reach the renewal loop's catch. A failure status only
        /// logs and leaves _accessToken unchanged.
        /// </summary>
        private async Task<string> RenewTokenAsync()
        {
            var url = $"https://{_ip}/api/user/RenewToken";

            var request = new HttpRequestMessage(HttpMethod.Post, url);

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);

            request.Content = new StringContent(string.Empty, Encoding.UTF8, "application/json");

            var response = await HttpClient.SendAsync(request);

            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                var loginResponse = JsonConvert.DeserializeObject<LoginResponse>(content);

                // A successful reply without a token clears _accessToken, which stops further
                // renewals until the next login.
                _accessToken = loginResponse?.Data?.Token;

                return _accessToken;
            }
            else
            {
                Log.Write($"Failed to retrieve access token: {response.StatusCode}");
                return null;
            }
        }

        /// <summary>
        /// Fire-and-forget loop with no exit. Its first pass runs at once, then every ten minutes
        /// it renews the token if one is held. Errors are logged and the loop continues.
        /// </summary>
        private void StartTokenRenewalTask()
        {
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(_accessToken))
                        {
                            await RenewTokenAsync();
                            Logger.Info("Token renewed successfully.");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Error occurred while renewing token.");
                    }

                    await Task.Delay(TimeSpan.FromMinutes(10));
                }
            });
        }

        /// <summary>
        /// Posts the amount, reference and queue flag and returns the raw reply body. A failure
        /// status or any exception is logged and turned into null, which StartTransaction treats as
        /// a failure to start.
        /// </summary>
        private async Task<string> StartPaymentAsync(TransactionsDetails details)
        {
            try
            {
                var url = $"https://{_ip}/api/transaction/StartPayment";

                var request = new HttpRequestMessage(HttpMethod.Post, url);

                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);

                var body = new
                {
                    reason = details.Reason,
                    reference = details.Reference,
                    amount = details.Amount,
                    queueAllowed = details.QueueAllowed
                };

                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

                var response = await HttpClient.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();

                    return content;
                }
                else
                {
                    Log.Write($"Failed to start payment: {response.StatusCode}");
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Write($"Failed to start payment: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Works like StartPaymentAsync against StartWithdrawal, but without the queue flag.
        /// </summary>
        private async Task<string> StartWithdrawalAsync(TransactionsDetails details)
        {
            try
            {
                var url = $"https://{_ip}/api/transaction/StartWithdrawal";

                var request = new HttpRequestMessage(HttpMethod.Post, url);

                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);

                var body = new
                {
                    reason = details.Reason,
                    reference = details.Reference,
                    amount = details.Amount
                };

                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

                var response = await HttpClient.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();

                    return content;
                }
                else
                {
                    Log.Write($"Failed to start withdrawal: {response.StatusCode}");
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Write($"Failed to start withdrawal: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Reads the device's current operation. It has no try block, so network or JSON errors
        /// propagate to the caller; a failure status returns null.
        /// </summary>
        private async Task<TransactionDetails> ActiveTransactionAsync()
        {
            var url = $"https://{_ip}/api/device/ActiveTransaction";

            var request = new HttpRequestMessage(HttpMethod.Post, url);

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);

            var response = await HttpClient.SendAsync(request);

            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                var transaction = JsonConvert.DeserializeObject<TransactionDetails>(content);

                return transaction;
            }
            else
            {
                Log.Write($"Failed to return active transaction: {response.StatusCode}");
                return null;
            }
        }

        /// <summary>
        /// Reads the most recently finished transaction. StartTransaction uses it after polling
        /// ends to get the final amounts.
        /// </summary>
        private async Task<TransactionDetails> LastTransactionAsync()
        {
            var url = $"https://{_ip}/api/device/LastTransaction";

            var request = new HttpRequestMessage(HttpMethod.Post, url);

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);

            var response = await HttpClient.SendAsync(request);

            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                var transaction = JsonConvert.DeserializeObject<TransactionDetails>(content);

                return transaction;
            }
            else
            {
                Log.Write($"Failed to return active transaction: {response.StatusCode}");
                return null;
            }
        }

        /// <summary>
        /// Posts with no body and returns the reply body. A failure status or exception is logged
        /// and gives null.
        /// </summary>
        private async Task<string> CancelPayment()
        {
            try
            {
                var url = $"https://{_ip}/api/transaction/CancelPayment";

                var request = new HttpRequestMessage(HttpMethod.Post, url);

                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);

                var response = await HttpClient.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();

                    return content;
                }
                else
                {
                    Log.Write($"Failed to cancel transaction: {response.StatusCode}");
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Write("Failed to cancel transaction: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Maps to OperationType.Sale, which StartTransaction sends to StartWithdrawal.
        /// </summary>
        public string RequestPaymentWithValue(decimal amount)
        {
            return StartTransaction(amount, CashMachineUtils.OperationType.Sale);
        }

        /// <summary>
        /// Maps to OperationType.Payment, the StartPayment path; only the amount is passed on.
        /// </summary>
        public string RequestSaleWithValue(decimal amount, DbUniversal dbContext = null)
        {
            return StartTransaction(amount, CashMachineUtils.OperationType.Payment);
        }

        /// <summary>
        /// Blocks its thread and polls ActiveTransaction every 200 ms. It stops when the device
        /// reports "idle", the reply is null, or the Id differs from the one recorded at the start.
        /// If the first Id is 0, the next polled Id becomes the one to watch. Request exceptions
        /// propagate to StartTransaction's catch.
        /// </summary>
        private void ValidateTransaction()
        {
            var transaction = ActiveTransactionAsync().Result;

            var lastTransactionId = transaction.Data.Id;

            while (transaction?.Data?.Operation != "idle" && transaction != null && transaction.Data?.Id == lastTransactionId)
            {
                Task.Delay(200).Wait();
                transaction = ActiveTransactionAsync().Result;
                if (lastTransactionId == 0)
                    lastTransactionId = transaction.Data.Id;
            }


        }

        /// <summary>
        /// Returns a fresh identifier at once and runs the whole operation on a pool thread. The
        /// outcome arrives later through ResponseReceived, carrying that same identifier so callers
        /// can match it.
        /// </summary>
        private string StartTransaction(decimal amount, CashMachineUtils.OperationType operationType)
        {
            var operationIdentifier = StringUtils.GetUniqueId(false).ToString();

            _ = Task.Run(async () =>
            {
                try
                {
                    var args = new ResponseArgs
                    {
                        OperationIdentifier = operationIdentifier
                    };

                    var extra = new ExtraData();

                    // The amount is converted to hundredths by truncation: 12.50 becomes 1250, and
                    // 12.345 becomes 1234.5 and then 1234. Only payments may queue on the device.
                    TransactionsDetails transactionsDetails = new TransactionsDetails()
                    {
                        Amount = (int)(amount * 100),
                        Reason = "Payment",
                        Reference = operationIdentifier,
                        QueueAllowed = operationType == CashMachineUtils.OperationType.Payment
                    };

                    string response = null;

                    // Payment goes to StartPayment; every other type, Sale included, goes to
                    // StartWithdrawal.
                    if (operationType == CashMachineUtils.OperationType.Payment)
                        response = await StartPaymentAsync(transactionsDetails);
                    else
                        response = await StartWithdrawalAsync(transactionsDetails);

                    extra.Data = response;


                    // A null or blank reply means the operation did not start. In that case the
                    // failure carries a translated message instead of the reply, and no polling
                    // happens.
                    if (string.IsNullOrWhiteSpace(extra.Data))
                    {
                        args.ExtraData = new ExtraData
                        {
                            Data = Language.Translate(47237)
                        };
                        args.SuccessfullOperation = false;
                        OnResponseReceived(this, args);
                        return;
                    }
                    else
                    {
                        // Waits synchronously for the device to finish, so that LastTransaction
                        // below returns the completed operation.
                        ValidateTransaction();
                    }

                    args.Type = ResponseArgs.TransactionType.Payment;

                    TransactionDetails transactionDetails = await LastTransactionAsync();

                    // Without final data, the failure carries the start reply body in ExtraData.
                    if (transactionDetails?.Data == null)
                    {
                        args.ExtraData = extra;
                        args.SuccessfullOperation = false;
                        OnResponseReceived(this, args);
                        return;
                    }

                    args.ExtraData = extra;
                    args.SuccessfullOperation = true;
                    // Device hundredths become decimal units; for example, Requested 1250 gives
                    // TotalOwed 12.50. Payments report inserted cash and change dispensed, while
                    // sales report only the amount paid out.
                    args.TotalOwed = (decimal)transactionDetails.Data.Requested / 100;
                    if (operationType == CashMachineUtils.OperationType.Payment)
                    {
                        args.TotalChange = (decimal)transactionDetails.Data.Dispensed / 100;
                        args.TotalInserted = (decimal)transactionDetails.Data.Inserted / 100;
                    }
                    else if (operationType == CashMachineUtils.OperationType.Sale)
                    {
                        //Get Dispensed							
                        args.TotalPaidOut = (decimal)transactionDetails.Data.Dispensed / 100;
                    }

                    OnResponseReceived(this, args);

                    Logger.Debug("OnResponseReceived fired");

                }
                catch (Exception e)
                {
                    // Any exception, including those from polling, is turned into a failed
                    // response whose ExtraData holds the exception message.
                    Logger.Error(e, "An error occurred during dispense operation");

                    OnResponseReceived(this, new ResponseArgs
                    {
                        OperationIdentifier = operationIdentifier,
                        SuccessfullOperation = false,
                        ExtraData = new ExtraData { Data = e.Message }
                    });

                    Logger.Debug("OnExceptionLaunched fired");
                }
            });

            return operationIdentifier;
        }
    }
}
