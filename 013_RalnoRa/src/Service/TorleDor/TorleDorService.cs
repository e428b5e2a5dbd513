/*
 * Connects this program to a card payment hub over SignalR and answers the hub's calls about
 * cards, subtotals, fees and charges. It hands each call to an IXDPayOperations object and replies
 * through hub methods tagged with the request's message id. A single lazily created instance is
 * configured through SetupInstance and read through Instance. Start then runs the connection
 * sequence on a BackgroundWorker: it builds a Basic-auth connection from the global settings,
 * registers handlers, retries until connected and starts an eleven-minute heartbeat. Charge
 * requests are queued and handled one at a time by a background task, while the other hub calls
 * run directly in their handlers. Stop and Dispose tear these pieces down in a fixed order.
 */
using Microsoft.AspNetCore.SignalR.Client;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Entities.TorleDor;
using RalnoRa.Entities.TorleDor.DataTypes;
using RalnoRa.Entities.TorleDor.Request;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Service.TorleDor
{
    /// <summary>
    /// Xd Pay Service
    /// </summary>
    public class TorleDorService : IXDPayConnectionClient, IDisposable
    {
        private const string LOG_FILE_NAME = "TorleDorService.log";

        private static readonly XDLogger _logger = new XDLogger(LogManager.GetCurrentClassLogger());
        /// <summary>
        /// Full path of a plain log file, used only by the fallback write in SetupLogFileLocation
        /// when configuring the NLog directory throws.
        /// </summary>
        private static readonly string LogPath = $"{Constant.PathLog}{LOG_FILE_NAME}";

        /// <summary>
        /// Stays null until SetupInstance runs, so Instance returns null before then. The Lazy
        /// defers construction until Instance is first read, and with it the read of BaseUrl and
        /// the start of the billing queue task.
        /// </summary>
        private static Lazy<TorleDorService> _instance = null;

        public static TorleDorService Instance => _instance?.Value;

        private readonly string _baseUrl;
        private readonly string _baseApiUrl;

        private HubConnection _connection;
        /// <summary>
        /// Pairs each charge request with its hub message id. ChargeOrCheckout fills it and
        /// ProcessBillingQueue drains it, so charges are processed one at a time in arrival order.
        /// </summary>
        private BlockingCollection<(PaymentData, Guid)> _billingQueue;
        /// <summary>
        /// Cancelled and disposed in Dispose to end the billing queue consumer; it is also passed
        /// to Task.Run when that task starts.
        /// </summary>
        private readonly CancellationTokenSource _billingQueueCancellationToken;
        private readonly Task _billingQueueProcessorTask;

        /// <summary>
        /// Performs the card, fee and charge work that the hub handlers delegate to; it is set in
        /// the constructor and cleared on dispose.
        /// </summary>
        private IXDPayOperations _operationsBO;
        private BackgroundWorker _worker;
        /// <summary>
        /// Exists only while OnServiceStart runs, and Stop cancels it to end the connect retry
        /// loop. Once start-up ends it is disposed and set to null, and Stop's null-conditional
        /// Cancel then does nothing.
        /// </summary>
        private CancellationTokenSource _serviceStartCancellationToken;

        private bool disposedValue;

        /// <summary>
        /// The card payment service's address, this machine unless set.
        /// </summary>
        public static string BaseUrl { get; set; } = "http://localhost:8452/payhub";

        #region Constructors
        /// <summary>
        /// BaseUrl is copied here, so setting it after the instance is built has no effect on this
        /// instance. With a debugger attached, the fixed debug address replaces it. The connect
        /// endpoint is the base address with "/connect" appended.
        /// </summary>
        private TorleDorService()
        {
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                _baseUrl = BaseUrl;
            }
            else
            {
                _baseUrl = "https://localhost:7147"; // Set to this to test with DebugMode enabled
            }

            _baseApiUrl = $"{_baseUrl}/connect";
            SetupLogFileLocation();
        }

        /// <summary>
        /// Points NLog's logDir variable at the program's log folder and reapplies the
        /// configuration to the loggers that already exist. If that throws, the failure is written
        /// to the plain log file and construction continues.
        /// </summary>
        private void SetupLogFileLocation()
        {
            try
            {
                LogManager.Configuration.Variables["logDir"] = Constant.PathLog;
                LogManager.ReconfigExistingLoggers();
            }
            catch
            {
                Log.Write($"{nameof(TorleDorService)}: Failed to set log file location.", LogPath);
            }
        }

        /// <summary>
        /// Builds the billing queue over a ConcurrentQueue, so Take returns requests first in,
        /// first out, and starts the single consumer task at once. The same token goes to Task.Run,
        /// so a cancellation made before the task is scheduled keeps it from running at all.
        /// </summary>
        public TorleDorService(IXDPayOperations operationsBO) : this()
        {
            _operationsBO = operationsBO;
            _billingQueue = new BlockingCollection<(PaymentData, Guid)>(new ConcurrentQueue<(PaymentData, Guid)>());
            _billingQueueCancellationToken = new CancellationTokenSource();

            _billingQueueProcessorTask = Task.Run(() =>
            {
                ProcessBillingQueue(_billingQueueCancellationToken.Token);
            }, _billingQueueCancellationToken.Token);
        }

        #endregion

        /// <summary>
        /// Handles lazy initialization of the singleton instance.
        /// Calling this the only way to initialize the TorleDorService instance.
        /// Calling this more than once does nothing.
        /// </summary>
        /// <param name="operationsBO"></param>
        public static void SetupInstance(IXDPayOperations operationsBO)
        {
            // Only the first call's operationsBO is kept; later calls find _instance already set
            // and return without effect.
            if (_instance == null)
            {
                _instance = new Lazy<TorleDorService>(() => new TorleDorService(operationsBO));
            }
        }

        /// <summary>
        /// Loops on StartAsync until it succeeds, the token is cancelled, or the failure message
        /// contains ": 401 ". Any other failure waits delay milliseconds and counts one attempt,
        /// and a log is written whenever the count reaches a multiple of 12. Starting from 0 with
        /// 5000 ms, logs fall on attempts 12 and 24, a minute apart. Starting from 2 with 1000 ms,
        /// the first log comes after ten more failures.
        /// </summary>
        private async Task<EnumTorleDorConnectionResult> ConnectWithRetryAsync(HubConnection connection, CancellationToken token, int attemps = 0, int delay = 5000)
        {
            while (true)
            {
                try
                {
                    // StartAsync throws on a cancelled token, and the filtered catch turns that
                    // into CancellationRequested. The Task.Delay below is not given the token, so
                    // a cancellation during a wait is only seen at the next StartAsync.
                    await connection.StartAsync(token);
                    return EnumTorleDorConnectionResult.Success;
                }
                catch when (token.IsCancellationRequested)
                {
                    return EnumTorleDorConnectionResult.CancellationRequested;
                }
                catch (Exception ex)
                {
                    // An unauthorised response ends the loop at once instead of retrying with the
                    // same headers. The check matches text in the exception message, not a status
                    // property.
                    if (ex.Message.Contains(": 401 "))
                        return EnumTorleDorConnectionResult.InvalidCredentials;

                    await Task.Delay(delay);
                    attemps++;

                    // Log only every 1 minute to avoid spamming the log file
                    if ((attemps % 12) == 0)
                    {
                        _logger.InfoSolo($"{Language.Translate(37873)}", nameof(ConnectWithRetryAsync));
                        _logger.Error(ex, nameof(ConnectWithRetryAsync));
                    }
                }
            }
        }

        /// <summary>
        /// Registers each hub-to-client method under the name of the C# method it calls, so the hub
        /// must use these exact names and argument types. All but GetStatusFromTorleDor carry a
        /// message id, which the handler copies into its reply.
        /// </summary>
        private void HubSetClientEventHandlers()
        {
            _connection.On<string, Guid>(nameof(ConnectionStart), (connectionId, messageId) => ConnectionStart(connectionId, messageId));
            _connection.On<bool>(nameof(GetStatusFromTorleDor), (status) => GetStatusFromTorleDor(status));
            _connection.On<TorleDorCardRequest, Guid>(nameof(GetCardData), (cardRequest, messageId) => GetCardData(cardRequest, messageId));
            _connection.On<BlockCardData, Guid>(nameof(BlockCardAndCheckSubtotal), (blockCardData, messageId) => BlockCardAndCheckSubtotal(blockCardData, messageId));
            _connection.On<BlockCardData, Guid>(nameof(CalculateTotalWithFees), (blockCardData, messageId) => CalculateTotalWithFees(blockCardData, messageId));
            _connection.On<PaymentData, Guid>(nameof(ChargeOrCheckout), (paymentData, messageId) => ChargeOrCheckout(paymentData, messageId));
            _connection.On<int, Guid>(nameof(BlockCard), (boardId, messageId) => BlockCard(boardId, messageId));
        }

        private void HubSetEventHandlers()
        {
            _connection.Closed += OnConnectionClosed;
            HubSetClientEventHandlers();
        }

        /// <summary>
        /// Runs when the connection closes: it waits 0 to 4 seconds, because Next(0, 5) excludes 5,
        /// and then starts the same connection again. A failed restart is only logged, and this
        /// handler makes no further attempt.
        /// </summary>
        private async Task OnConnectionClosed(Exception error)
        {
            try
            {
                await Task.Delay(new Random().Next(0, 5) * 1000);
                await _connection.StartAsync();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, nameof(OnConnectionClosed));
            }
        }

        #region Startup/Shutdown

        /// <summary>
        /// Builds the connection from the global settings and registers its handlers before
        /// StartAsync, so the hub's first ConnectionStart call finds a handler waiting. Only a
        /// successful connect starts the heartbeat; a cancelled or rejected connect logs a
        /// translated message and returns.
        /// </summary>
        private async Task OnServiceStart()
        {
            _logger.InfoSolo("Start", nameof(OnServiceStart));
            _serviceStartCancellationToken = new CancellationTokenSource();

            try
            {
                _connection = SetupCredentials(GlobalVars.GlobalTorleDorSettings);
                HubSetEventHandlers();

                //By default, this is set to retry in infinity
                var connectionStatus = await ConnectWithRetryAsync(_connection, _serviceStartCancellationToken.Token);
                if (connectionStatus != EnumTorleDorConnectionResult.Success)
                {
                    _logger.InfoSolo($"{Language.Translate(37873)}", nameof(OnServiceStart));
                    return;
                }

                StartHeartBeat();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, nameof(OnServiceStart));
            }
            finally
            {
                // The source is disposed and cleared however start-up ends. After that, Stop
                // reaches the live connection only through StopAsync.
                _serviceStartCancellationToken.Dispose();
                _serviceStartCancellationToken = null;
            }
        }

        /// <summary>
        /// Optionally called when posting the TorleDor configuration from the settings dialog.
        /// Used to check if the user inputed settings are valid/login succesful.
        /// </summary>
        /// <returns></returns>
        public async Task<EnumTorleDorConnectionResult> OnValidateCredentials(TorleDorConfiguration config)
        {
            _logger.InfoSolo("Start", nameof(OnValidateCredentials));
            // Uses a throwaway connection built from the supplied configuration rather than the
            // saved settings, with no handlers attached, so testing credentials leaves _connection
            // untouched.
            HubConnection tempConnection = null;
            var token = new CancellationTokenSource();
            // Validation gives up once the first failure would be logged, about 10 seconds.
            token.CancelAfter(TimeSpan.FromSeconds(10));

            try
            {
                tempConnection = SetupCredentials(config);

                // Every outcome of the retry loop is returned as is, including
                // CancellationRequested once the ten-second limit passes. Only an exception thrown
                // outside the loop, such as while building the connection, falls through to
                // ErrorUnspecified.
                return await ConnectWithRetryAsync(tempConnection, token.Token, 2, 1000);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, nameof(OnValidateCredentials));
            }
            finally
            {
                tempConnection?.DisposeAsync();
                token.Dispose();
                token = null;
            }

            return EnumTorleDorConnectionResult.ErrorUnspecified;
        }

        private HubConnection SetupCredentials(TorleDorConfiguration config)
        {
            // Builds the HTTP Basic value: username and password joined by a colon, turned into
            // ASCII bytes and Base64 encoded.
            string credential = Convert.ToBase64String(Encoding.ASCII.GetBytes(config.Username + ":" + config.Password));

            return new HubConnectionBuilder()
                .WithUrl(_baseApiUrl, options =>
                {
                    options.Headers.Add("Authorization", $"Basic {credential}");
                    // The business id travels as a custom header next to the credentials, so the
                    // hub receives both when the connection is made.
                    options.Headers.Add("XDBusinessId", config.BusinessId);
                })
                .WithAutomaticReconnect(new RandomInfiniteRetryPolicy())
                .Build();
        }


        /// <summary>
        /// While a worker exists, further calls do nothing. Only Stop or Dispose clears it, and
        /// after that Start can build a fresh connection.
        /// </summary>
        public void Start()
        {
            if (_worker == null)
            {
                _worker = new BackgroundWorker
                {
                    WorkerSupportsCancellation = true
                };
                _worker.DoWork += Worker_Init;
                _worker.RunWorkerCompleted += Worker_InitCompleted;
                _worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Cancels a connect still in progress and removes the Closed handler before StopAsync, so
        /// a deliberate stop is not followed by OnConnectionClosed's restart. It then blocks until
        /// the connection stops and drops the worker. The billing queue and heartbeat timer are
        /// kept, and the timer then pings whatever connection a later Start assigns to _connection.
        /// </summary>
        public void Stop()
        {
            try
            {
                _serviceStartCancellationToken?.Cancel();

                if (_connection != null)
                {
                    _connection.Closed -= OnConnectionClosed;
                    _connection.StopAsync().Wait();
                }

                if (_worker != null)
                {
                    _worker.CancelAsync();
                    _worker.Dispose();
                    _worker = null;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, nameof(Stop));
            }
        }

        /// <summary>
        /// Calls OnServiceStart without awaiting its task, so DoWork returns once that method first
        /// yields, and the connect retries carry on in the task's own continuations.
        /// </summary>
        private void Worker_Init(object sender, DoWorkEventArgs e)
        {
            OnServiceStart();
        }

        /// <summary>
        /// Logs an exception raised by the DoWork handler itself; exceptions inside OnServiceStart
        /// are caught and logged there instead.
        /// </summary>
        private void Worker_InitCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    _logger.Error(e.Error, nameof(Worker_InitCompleted));
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, nameof(Worker_InitCompleted));
            }
        }

        #endregion

        #region API Methods/Endpoints

        /// <summary>
        /// The hub's first call after connecting: it registers this connection id for the business
        /// and asks for the current online status, which comes back through GetStatusFromTorleDor.
        /// </summary>
        public Task ConnectionStart(string connectionId, Guid messageId)
        {
            try
            {
                _logger.Info("Method={0} ConnectionId={1} MessageId={2}", nameof(ConnectionStart), connectionId, messageId);

                // The hub's message id is sent back with the business id so the hub can pair this
                // registration with its ConnectionStart call.
                _connection.InvokeAsync("SaveConnectionId", new TorleDorMessage<string>(TorleDorMessageKind.Success, GlobalVars.GlobalTorleDorSettings.BusinessId, messageId));
                _connection.InvokeAsync("OnGetStatusFromTorleDor", new TorleDorMessage<string>(GlobalVars.GlobalTorleDorSettings.BusinessId));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, nameof(ConnectionStart));
                return Task.FromException(ex);
            }

            return Task.CompletedTask;
        }

        public Task GetCardData(TorleDorCardRequest cardRequest, Guid messageId)
        {
            // Every reply from this handler goes to this one hub method, success or failure, and
            // each carries messageId so the hub can match it to its request.
            var name = "OnGetCardData";

            try
            {
                LogInfoCardAndMessageId(cardRequest.CardId, messageId);

                // A virtual terminal id of the TorleDor type is requested for each call and passed
                // to the operations object with the card request.
                var virtualTerminalId = VirtualTerminalBO.GetInstance().RequestVirtualTerminal(EnumVirtualTerminalType.TorleDor);
                var card = _operationsBO.GetCardData(cardRequest, virtualTerminalId);
                _connection.InvokeAsync(name, new TorleDorMessage<TorleDorCard>(TorleDorMessageKind.Success, card, messageId));
            }
            catch (MobileException ex)
            {
                _logger.Error(ex, nameof(GetCardData));
                _connection.InvokeAsync(name, ReturnTorleDorMessage<TorleDorCard>(ex, messageId));
                // After the error reply, the exception is also returned to the caller of this
                // handler as a faulted task.
                return Task.FromException(ex);
            }
            catch (AggregateException ex)
            {
                _logger.Error(ex, nameof(GetCardData));
                // An AggregateException is unwrapped to its first inner exception. When that is
                // not a MobileException, the cast gives null, which
                // MapMobileExceptionToTorleDorMessageKind turns into Failed.
                _connection.InvokeAsync(name, ReturnTorleDorMessage<TorleDorCard>(ex.InnerException as MobileException, messageId));
                return Task.FromException(ex.InnerException);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, nameof(GetCardData));
                _connection.InvokeAsync(name, ReturnTorleDorMessageDefaultError<TorleDorCard>(messageId));
                return Task.FromException(ex);
            }

            return Task.CompletedTask;
        }

        public Task BlockCard(int boardId, Guid messageId)
        {
            try
            {
                LogInfoCardAndMessageId(boardId, messageId);

                // The boolean from the operations object is sent as a Success message whatever its
                // value, so a false result shows in the payload, not in the message kind.
                var result = _operationsBO.BlockCard(boardId);
                _connection.InvokeAsync("OnBlockCard", new TorleDorMessage<bool>(TorleDorMessageKind.Success, result, messageId));
                if (result)
                {
                    // Only a successful block writes this extra translated log line.
                    LogInfoCardAndMessageId(Language.Translate(6019), boardId, messageId);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, nameof(BlockCard));
                _connection.InvokeAsync("OnBlockCard", ReturnTorleDorMessageDefaultError<DocumentHeaderTorleDor>(messageId));
                return Task.FromException(ex);
            }

            return Task.CompletedTask;
        }

        public Task BlockCardAndCheckSubtotal(BlockCardData blockCardData, Guid messageId)
        {
            try
            {
                LogInfoCardAndMessageId(blockCardData.CardId, messageId);

                var virtualTerminalId = VirtualTerminalBO.GetInstance().RequestVirtualTerminal(EnumVirtualTerminalType.TorleDor);
                // The operations call runs while the message is being built, so any exception it
                // throws is caught below before a Success reply is sent.
                _connection.InvokeAsync("OnBlockCardAndCheckSubtotalWithFees", new TorleDorMessage<TotalWithFeesDataWithResult>(TorleDorMessageKind.Success, _operationsBO.BlockCardAndCheckSubtotal(blockCardData.CardId, virtualTerminalId, blockCardData.TotalValue, blockCardData.TorleDorCommodityTax), messageId));
            }
            catch (MobileException mbex)
            {
                _logger.Error(mbex, nameof(BlockCardAndCheckSubtotal));
                // Error replies here carry a boolean false payload with the mapped kind instead of
                // a result object.
                _connection.InvokeAsync("OnBlockCardAndCheckSubtotalWithFees", ReturnTorleDorMessageBool(mbex, messageId));
                return Task.FromException(mbex);
            }
            catch (AggregateException ex)
            {
                _logger.Error(ex, nameof(BlockCardAndCheckSubtotal));
                _connection.InvokeAsync("OnBlockCardAndCheckSubtotalWithFees", ReturnTorleDorMessageBool(ex.InnerException as MobileException, messageId));
                return Task.FromException(ex.InnerException);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, nameof(BlockCardAndCheckSubtotal));
                _connection.InvokeAsync("OnBlockCardAndCheckSubtotalWithFees", ReturnTorleDorMessageDefaultErrorBool(messageId));
                return Task.FromException(ex);
            }

            return Task.CompletedTask;
        }

        public Task CalculateTotalWithFees(BlockCardData blockCardData, Guid messageId)
        {
            try
            {
                _logger.Info("Method={0} CardId={1} MessageId={2} Request={3}", nameof(CalculateTotalWithFees), blockCardData.CardId, messageId, blockCardData);

                var virtualTerminalId = VirtualTerminalBO.GetInstance().RequestVirtualTerminal(EnumVirtualTerminalType.TorleDor);
                // CalculateChargeTotalWithFees receives the whole block-card data rather than the
                // card id and totals passed separately.
                _connection.InvokeAsync("OnCalculateTotalWithFees", new TorleDorMessage<TotalWithFeesData>(TorleDorMessageKind.Success, _operationsBO.CalculateChargeTotalWithFees(virtualTerminalId, blockCardData), messageId));
            }
            catch (MobileException mbex)
            {
                _logger.Error(mbex, nameof(CalculateTotalWithFees));
                _connection.InvokeAsync("OnCalculateTotalWithFees", ReturnTorleDorMessageBool(mbex, messageId));
                return Task.FromException(mbex);
            }
            catch (AggregateException ex)
            {
                _logger.Error(ex, nameof(CalculateTotalWithFees));
                _connection.InvokeAsync("OnCalculateTotalWithFees", ReturnTorleDorMessageBool(ex.InnerException as MobileException, messageId));
                return Task.FromException(ex.InnerException);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, nameof(CalculateTotalWithFees));
                _connection.InvokeAsync("OnCalculateTotalWithFees", ReturnTorleDorMessageDefaultErrorBool(messageId));
                return Task.FromException(ex);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns as soon as the request is queued, so the hub handler never waits for the charge.
        /// ChargeOrCheckoutInternal later sends the result to OnChargeOrCheckout with the same
        /// message id. A null paymentData is still queued, and the log line copes by using the
        /// null-conditional card id.
        /// </summary>
        public Task ChargeOrCheckout(PaymentData paymentData, Guid messageId)
        {
            LogInfoCardAndMessageId("Queue Request", paymentData?.CardId, messageId, nameof(ChargeOrCheckout));
            _billingQueue.Add((paymentData, messageId));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs only on the billing queue task. Failures are reported to the hub as error replies
        /// and not rethrown, so one failed charge does not stop the loop. A null paymentData throws
        /// when CardId is read and ends in the general catch with a Failed reply.
        /// </summary>
        private void ChargeOrCheckoutInternal(PaymentData paymentData, Guid messageId)
        {
            try
            {
                _logger.Info("Method={0} CardId={1} MessageId={2} Request={3}", nameof(ChargeOrCheckoutInternal), paymentData?.CardId, messageId, paymentData);

                var virtualTerminalId = VirtualTerminalBO.GetInstance().RequestVirtualTerminal(EnumVirtualTerminalType.TorleDor);
                // SendPDF is passed as a callback, so the operations object can push a PDF file to
                // the hub while the charge is handled.
                var chargeOrCheckout = _operationsBO.ChargeOrCheckout(paymentData.CardId, virtualTerminalId, paymentData, this.SendPDF);
                _connection.InvokeAsync("OnChargeOrCheckout", new TorleDorMessage<DocumentHeaderTorleDor>(TorleDorMessageKind.Success, chargeOrCheckout, messageId));
            }
            catch (MobileException mbex)
            {
                _logger.Error(mbex, nameof(ChargeOrCheckoutInternal));
                _connection.InvokeAsync("OnChargeOrCheckout", ReturnTorleDorMessage<DocumentHeaderTorleDor>(mbex, messageId));
            }
            catch (AggregateException ex)
            {
                _logger.Error(ex, nameof(ChargeOrCheckoutInternal));
                _connection.InvokeAsync("OnChargeOrCheckout", ReturnTorleDorMessage<DocumentHeaderTorleDor>(ex.InnerException as MobileException, messageId));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, nameof(ChargeOrCheckoutInternal));
                _connection.InvokeAsync("OnChargeOrCheckout", ReturnTorleDorMessageDefaultError<DocumentHeaderTorleDor>(messageId));
            }
        }

        #endregion

        #region API Client Requests (Triggered on Server)

        /// <summary>
        /// Client method to set TorleDorStatus in TorleDor [online/offline].
        /// </summary>
        /// <param name="desiredStatus"></param>
        /// <returns></returns>
        public Task RequestTorleDorStatusChange(bool desiredStatus)
        {
            var method = "OnRequestTorleDorStatusChange";

            // Asks the hub to set this business online or offline. The invoke is not awaited, so
            // the returned task is already complete and says nothing about the hub's answer.
            _connection.InvokeAsync(method, new TorleDorMessage<TorleDorStatus>(new TorleDorStatus()
            {
                BusinessRowKey = GlobalVars.GlobalTorleDorSettings.BusinessId,
                Status = desiredStatus
            }));

            return Task.CompletedTask;
        }

        public Task RequestStatusFromTorleDor()
        {
            var method = "OnGetStatusFromTorleDor";

            // The hub's answer comes back through the GetStatusFromTorleDor handler, not as a
            // return value.
            _connection.InvokeAsync(method, new TorleDorMessage<string>(GlobalVars.GlobalTorleDorSettings.BusinessId));

            return Task.CompletedTask;
        }

        /// <summary>
        /// Unlike the other requests, this one awaits the hub's return value, so it waits for the
        /// hub and throws if the invoke fails or if _connection is null.
        /// </summary>
        public async Task<List<TorleDorPaymentsViewData>> RequestPaymentsFromTorleDor(int cardId, DateTime startDate, DateTime endDate)
        {
            var method = "OnGetPaymentsFromTorleDor";

            var response = new TorleDorGetPayments()
            {
                BusinessRowKey = GlobalVars.GlobalTorleDorSettings.BusinessId,
                CardId = cardId,
                StartDate = startDate,
                EndDate = endDate
            };

            return await _connection.InvokeAsync<List<TorleDorPaymentsViewData>>(method, new TorleDorMessage<TorleDorGetPayments>(response));
        }

        public Task GetStatusFromTorleDor(bool status)
        {
            // Status pushed by the hub is stored in the global IsTorleDorActive flag; no reply is
            // sent.
            GlobalVars.IsTorleDorActive = status;
            return Task.CompletedTask;
        }

        #endregion

        #region Utilities
        // Useful for debugging confusing TorleDor related bugs
        // If you need to log a string instead of a MobileException/MobileException.Code, send the string
        // as the message parameter
        public void LogInfoCardAndMessageId(int? cardId, Guid messageId, [CallerMemberName] string method = null) =>
            LogInfoCardAndMessageId(string.Empty, cardId, messageId, method);

        /// <summary>
        /// Logging failures are swallowed so a logging problem cannot break the hub handlers that
        /// call this. Through CallerMemberName, a call from BlockCard logs Method=BlockCard unless
        /// a name is passed, as ChargeOrCheckout does explicitly.
        /// </summary>
        public void LogInfoCardAndMessageId(string message, int? cardId, Guid messageId, [CallerMemberName] string method = null)
        {
            try
            {
                _logger.Info("Method={0} CardId={1} MessageId={2} Message={3}", method, cardId, messageId, message);
            }
            catch { }
        }

        /// <summary>
        /// Maps a MobileException code to a reply kind. Codes 600 and 801 both give NoPermission,
        /// and 810, 811, 813 and 820 give their table kinds. Null or any other code gives Failed;
        /// for example, code 812 falls through to Failed.
        /// </summary>
        private TorleDorMessageKind MapMobileExceptionToTorleDorMessageKind(MobileException mobEx)
        {
            if (mobEx == null)
                return TorleDorMessageKind.Failed;

            switch (mobEx.Code)
            {
                case 600:
                case 801: return TorleDorMessageKind.NoPermission;
                case 810: return TorleDorMessageKind.TableEmpty;
                case 811: return TorleDorMessageKind.TableInUse;
                case 820: return TorleDorMessageKind.TableInactive;
                case 813: return TorleDorMessageKind.TableHasAlreadyBeenUsed;
                default: return TorleDorMessageKind.Failed;
            }
        }
        /// <summary>
        /// Builds an error reply holding the mapped kind and the message id but no payload object.
        /// </summary>
        private TorleDorMessage<T> ReturnTorleDorMessage<T>(MobileException ex, Guid messageId) where T : class, new()
        {
            return new TorleDorMessage<T>(MapMobileExceptionToTorleDorMessageKind(ex), messageId: messageId);
        }

        /// <summary>
        /// Boolean variant: the payload is false, next to the mapped kind.
        /// </summary>
        private TorleDorMessage<bool> ReturnTorleDorMessageBool(MobileException ex, Guid messageId)
        {
            return new TorleDorMessage<bool>(MapMobileExceptionToTorleDorMessageKind(ex), false, messageId);
        }

        /// <summary>
        /// Fallback for errors that are not MobileExceptions: the kind is Failed whatever the
        /// exception was.
        /// </summary>
        private TorleDorMessage<T> ReturnTorleDorMessageDefaultError<T>(Guid messageId) where T : class, new()
        {
            return new TorleDorMessage<T>(TorleDorMessageKind.Failed, messageId: messageId);
        }
        private TorleDorMessage<bool> ReturnTorleDorMessageDefaultErrorBool(Guid messageId)
        {
            return new TorleDorMessage<bool>(TorleDorMessageKind.Failed, false, messageId);
        }

        #endregion

        /// <summary>
        /// Take blocks until a request arrives or the token is cancelled. The cancellation
        /// exception ends the loop, while any other exception is logged and the loop moves on to
        /// the next request. Cancelling does not interrupt a charge already running; the token is
        /// checked again only after it returns.
        /// </summary>
        private void ProcessBillingQueue(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    var (paymentData, messageId) = _billingQueue.Take(token);
                    ChargeOrCheckoutInternal(paymentData, messageId);
                }
                catch (OperationCanceledException) { break; } // shutting down
                catch (Exception ex)
                {
                    _logger.Error(ex, nameof(ProcessBillingQueue));
                }
            }
        }

        /// <summary>
        /// Forwards the file to the hub and awaits the invoke, logging failures instead of
        /// rethrowing them, so a send error does not reach the caller of this callback.
        /// </summary>
        public async Task SendPDF(TorleDorEmailFile emailFile)
        {
            try
            {
                var method = "OnSendPDF";
                await _connection.InvokeAsync(method, new TorleDorMessage<TorleDorEmailFile>(emailFile));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, nameof(SendPDF));
            }
        }

        /// <summary>
        /// The first tick comes one interval after the timer starts, then one every 11 minutes.
        /// </summary>
        private static readonly TimeSpan _heartBeatTimerInterval = TimeSpan.FromMinutes(11);
        private System.Threading.Timer _heartBeatTimer;

        /// <summary>
        /// The timer is created once per instance: a later successful start finds it already set
        /// and keeps it. Because each tick reads _connection, it follows whichever connection is
        /// current.
        /// </summary>
        private void StartHeartBeat()
        {
            try
            {
                if (_heartBeatTimer != null)
                    return;

                // The async lambda lets the timer callback return at its first await; HeartBeat
                // catches its own exceptions, so none escape onto the timer thread.
                _heartBeatTimer = new System.Threading.Timer(async (_) => await HeartBeat(), null, _heartBeatTimerInterval, _heartBeatTimerInterval);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, nameof(StartHeartBeat));
            }
        }

        /// <summary>
        /// Re-sends SaveConnectionId with an empty message id while connected, and skips the tick
        /// before a connection exists or while it is not connected.
        /// </summary>
        private async Task HeartBeat()
        {
            try
            {
                if (_connection == null)
                    return;

                if (_connection.State == HubConnectionState.Connected)
                {
                    await _connection.InvokeAsync("SaveConnectionId", new TorleDorMessage<string>(TorleDorMessageKind.Success, GlobalVars.GlobalTorleDorSettings.BusinessId, Guid.Empty));
                    _logger.InfoSolo("SaveConnectionId sent.", nameof(HeartBeat));
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, nameof(HeartBeat));
            }
        }

        #region IDisposable

        /// <summary>
        /// Handles disposing of the class and all non-disposed, but used, resources
        /// Use this function to properly stop the class from any running threads, which would
        /// lead to unforeseen behaviors
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes a second Dispose call a no-op.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // The heartbeat timer goes first, so no new tick starts against a connection
                    // being torn down.
                    try { _heartBeatTimer?.Dispose(); } catch { }

                    try
                    {
                        // The queue's token is cancelled and its consumer given up to five seconds
                        // before the queue itself is disposed, so the consumer normally leaves
                        // Take through cancellation.
                        _billingQueueCancellationToken?.Cancel();

                        if (_billingQueueProcessorTask != null)
                        {
                            Task.WaitAny(_billingQueueProcessorTask, Task.Delay(5000)); // Mitigate possible deadlocks and try to aways dispose properly
                        }

                        _billingQueueCancellationToken?.Dispose();
                    }
                    catch { }
                    try { _billingQueue?.Dispose(); } catch { }

                    DisposeBackgroundWorker();

                    try
                    {
                        if (_connection != null)
                        {
                            // Blocks until the asynchronous disposal of the connection finishes,
                            // with any exception swallowed.
                            _connection.DisposeAsync().AsTask().Wait();
                        }
                    }
                    catch { }
                }

                // References are cleared even when disposing is false, a case in which the managed
                // objects themselves are not touched.
                _heartBeatTimer = null;
                _billingQueue = null;
                _connection = null;
                _operationsBO = null;
                _worker = null;
                disposedValue = true;
            }
        }

        /// <summary>
        /// Requests cancellation, then polls IsBusy every 100 ms until DoWork has returned. Both
        /// handlers are removed before the worker is disposed. Worker_Init never checks
        /// CancellationPending, so the wait lasts until it returns on its own.
        /// </summary>
        private void DisposeBackgroundWorker()
        {
            try
            {
                if (_worker != null)
                {
                    _worker.CancelAsync();

                    while (_worker.IsBusy)
                    {
                        System.Threading.Thread.Sleep(100);
                    }

                    _worker.DoWork -= Worker_Init;
                    _worker.RunWorkerCompleted -= Worker_InitCompleted;
                    _worker.Dispose();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, nameof(DisposeBackgroundWorker));
            }
        }

        /// <summary>
        /// Releases all resources used by the TorleDorService.
        /// Invokes Dispose(true) internally, and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        #endregion

        #region Inner Types

        /// <summary>
        /// Supplies the automatic-reconnect delays for each connection built by SetupCredentials.
        /// </summary>
        private sealed class RandomInfiniteRetryPolicy : IRetryPolicy
        {
            private readonly Random _random = new Random();

            /// <summary>
            /// Retries forever, and calculates a pseudo-random delay between 5 and 15 seconds
            /// </summary>
            /// <param name="retryContext"></param>
            /// <returns></returns>
            public TimeSpan? NextRetryDelay(RetryContext retryContext)
            {
                // NextDouble lies in [0, 1), so the delay runs from 5 up to just under 15 seconds;
                // for example, 0.25 gives 7.5 seconds. A null would stop reconnecting, and this
                // never returns one.
                return TimeSpan.FromSeconds(5 + (_random.NextDouble() * 10));
            }
        }

        #endregion
    }
}
