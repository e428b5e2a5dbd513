/*
 * Drives a cash machine through a local connector process over a TCP socket, sending ASCII
 * commands delimited by '#' and splitting its '#'-delimited replies into fields. StartupOperation
 * runs Initialize, which starts the connector if needed, connects and sends the init command.
 * After that, the sale, payout, cancellation, back-office and exit requests each write one command
 * and read one reply while holding the static SocketLock. Sale and payout run on a
 * BackgroundWorker, return an operation identifier at once, and report their outcome later through
 * ResponseReceived. Cash moved in or out through the machine's back office is booked through
 * CashRegisterTransactionManager and announced through CashRegisterOperationReceived, while
 * exceptions go through ExceptionResponding, which reconnects after socket failures.
 */
namespace RalnoRa.PosDevices
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using BusinessAccountFlow.Operation;
    using Data;
    using Entities;
    using Framework;
    using Newtonsoft.Json;
    using NLog;
    using Utils;
    using static Utils.Localization;
    using Business;

    /// <summary>
    /// Implements both cash machine interfaces over a single socket. Instances share the static
    /// SocketLock, so command exchanges from every instance are serialized.
    /// </summary>
    public class Cashlogy : ICashMachine, ICashMachineBackOfficeOperation
    {
        /// <summary>
        /// Every write-and-read exchange in this class, and the reconnect, runs while holding this
        /// lock, so a reply is read by the same worker that sent its command. Being static, it is
        /// shared by every instance.
        /// </summary>
        private static readonly object SocketLock = new object();

        /// <summary>
        /// Created only inside Initialize's worker. Initialize must therefore have run before any
        /// other command is encoded through it.
        /// </summary>
        private System.Text.ASCIIEncoding _asciiEncoding;

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        protected RalnoRa.Entities.CashlogyConfig _config;

        /// <summary>
        /// Replaced by a new client in Initialize's worker and in TryReconnect. Both connect it to
        /// _ip and _port.
        /// </summary>
        private System.Net.Sockets.TcpClient _tcpClient = new System.Net.Sockets.TcpClient();

        /// <summary>
        /// Default endpoint, used until Initialize's worker copies IP and Port from the
        /// configuration. TryReconnect connects to whatever these fields hold at the time.
        /// </summary>
        private string _ip = "127.0.0.1";

        private int _port = 8092;

        /// <summary>
        /// Position of the machine's window on the second screen, in twips. Only the charge command
        /// sends it.
        /// </summary>
        private int _secondScreenXTwips;

        private int _secondScreenYTwips;

        /// <summary>
        /// Sent as a 0/1 field in the back-office, charge and payment commands. Initialize sets it
        /// to 0 when a debugger is attached.
        /// </summary>
        private int _screenOnTop = 1;

        /// <summary>
        /// A 0/1 flag sent only in the charge command. Initialize sets it to 1 when the
        /// configuration enables the second screen.
        /// </summary>
        private int _showSecondScreen;

        public virtual string DriverDescription
        {
            get
            {
                return "Cashlogy";
            }
        }

        /// <summary>
        /// Loads the configuration eagerly. No connection is made until StartupOperation runs
        /// Initialize.
        /// </summary>
        public Cashlogy()
        {
            LoadConfiguration();
        }

        /// <summary>
        /// When Get returns false, the global configuration object is saved through the same
        /// provider before this instance starts using it.
        /// </summary>
        protected virtual void LoadConfiguration()
        {
            RalnoRa.Data.ConfigProvider loConfigProvider = new RalnoRa.Data.ConfigProvider();

            if (!loConfigProvider.Get(RalnoRa.Utils.GlobalVars.GlobalCashlogyConfig))
            {
                loConfigProvider.Save(RalnoRa.Utils.GlobalVars.GlobalCashlogyConfig);
            }

            _config = RalnoRa.Utils.GlobalVars.GlobalCashlogyConfig;
        }

        protected void Initialize()
        {
            ThrowIfModuleNotActive();

            if (_config.ShowSecondScreen)
            {
                _showSecondScreen = 1;
            }

            // Offsets the midpoint of the configured second screen by 400 and 300 pixels. For
            // example, StartX 1920 and Width 1920 give 1920 + 960 - 400 = 2480.
            int screenStartX = _config.SecondScreenStartX + _config.SecondScreenWidth / 2 - 400;
            int screenStartY = _config.SecondScreenStartY + _config.SecondScreenHeight / 2 - 300;

            try
            {
                // A conversion failure is only logged. The twips fields then keep their previous
                // values, which are 0 on the first run.
                _secondScreenXTwips = RalnoRa.Utils.TwipsUtil.ConvertPixelsToTwips(screenStartX, RalnoRa.Utils.MeasureDirection.Horizontal);
                _secondScreenYTwips = RalnoRa.Utils.TwipsUtil.ConvertPixelsToTwips(screenStartY, RalnoRa.Utils.MeasureDirection.Vertical);
            }
            catch (System.Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
            }

            // Starts the connector process if it isn't running, so the Connect in the worker has a
            // target. It does not wait for the process to begin listening.
            CheckConnectorStatus();

            // Declared before the worker so the completion handler can cancel the token source
            // that ShowWaitingDialog returns at the end of this method.
            System.Threading.CancellationTokenSource cts = null;

            System.ComponentModel.BackgroundWorker connectToMachineWorker = new System.ComponentModel.BackgroundWorker();

            connectToMachineWorker.DoWork += delegate
            {
                // The endpoint is read from the configuration on the worker thread, each time
                // Initialize runs.
                _ip = _config.IP;
                _port = _config.Port;

                if (Debugger.IsAttached)
                {
                    _screenOnTop = 0;
                }

                System.Text.StringBuilder initializeMessageBuilder = new System.Text.StringBuilder();
                _asciiEncoding = new System.Text.ASCIIEncoding();
                // Each call to Initialize discards the previous client and encoder and builds new
                // ones.
                _tcpClient = new System.Net.Sockets.TcpClient();

                byte[] initializeBuffer = new byte[8192];

                try
                {
                    _tcpClient.Connect(_ip, _port);
                    Logger.Debug("Client connected");

                    int initializeBytes = 0;

                    Logger.Debug("Sending initialize code to Cashlogy");
                    Logger.Debug("#I#");

                    // The init write and its Read run under SocketLock, so no other command can
                    // interleave with this exchange.
                    lock (SocketLock)
                    {
                        System.Net.Sockets.NetworkStream initializeStream = _tcpClient.GetStream();
                        byte[] initializeBytesComplete = _asciiEncoding.GetBytes("#I#");

                        initializeStream.Write(initializeBytesComplete, 0, initializeBytesComplete.Length);

                        // A single Read takes whatever part of the reply has arrived, up to 8192
                        // bytes. The init reply is only logged and is not checked.
                        initializeBytes = initializeStream.Read(initializeBuffer, 0, 8192);
                    }

                    for (int i = 0; i < initializeBytes; i++)
                    {
                        // Each byte is mapped to one char, which matches the ASCII used for the
                        // commands.
                        initializeMessageBuilder.Append(System.Convert.ToChar(initializeBuffer[i]));
                    }

                    Logger.Debug("Cashlogy replied to initialization code");
                    Logger.Debug(initializeMessageBuilder.ToString);
                }
                catch (System.Exception ex)
                {
                    Logger.Error(ex, "An error occurred while trying to initialize");
                    // Connect, write or read failures end up here. A SocketException shows a
                    // message and retries the connection, and any other exception raises a failed
                    // ResponseReceived.
                    ExceptionResponding(ex);
                    Logger.Debug("OnExceptionLaunched fired");
                }
            };

            // Runs after DoWork finishes, whether or not the connection succeeded, and cancels the
            // token source of the waiting dialog.
            connectToMachineWorker.RunWorkerCompleted += delegate
            {
                cts?.Cancel();
            };

            connectToMachineWorker.RunWorkerAsync();
            cts = RalnoRa.Framework.MessageDispatcher.ShowWaitingDialog(RalnoRa.Utils.Localization.Language.Translate(20547, DriverDescription), true);
        }

        /// <summary>
        /// Raised with the outcome of a sale or payment, and with failures from ExceptionResponding
        /// and BusinessRuleFailureResponding. It can fire on a BackgroundWorker thread.
        /// </summary>
        public event System.EventHandler<ResponseArgs> ResponseReceived;

        private void OnResponseReceived(object sender, ResponseArgs args)
        {
            ResponseReceived?.Invoke(sender, args);
        }

        /// <summary>
        /// Raised after each back-office amount is booked. It carries the first principal operation
        /// from the booking result.
        /// </summary>
        public event System.EventHandler<CROperationArgs> CashRegisterOperationReceived;

        private void OnCashRegisterOperationReceived(object sender, CROperationArgs args)
        {
            CashRegisterOperationReceived?.Invoke(sender, args);
        }

        /// <summary>
        /// The old client is closed and replaced inside SocketLock, so no command can pick up a
        /// half-built client. A failed Connect is only logged, which leaves an unconnected client
        /// in _tcpClient.
        /// </summary>
        private void TryReconnect()
        {
            try
            {
                lock (SocketLock)
                {
                    Logger.Debug("Client trying to reconnect");
                    _tcpClient?.Close();
                    _tcpClient = new System.Net.Sockets.TcpClient();
                    _tcpClient.Connect(_ip, _port);
                    Logger.Debug("Client reconnected");
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "An error occurred while trying to reconnect");
                RalnoRa.Utils.Log.Write(ex);
            }
        }

        /// <summary>
        /// Opens the machine's back-office screen and blocks the calling thread until the machine
        /// replies, then books any cash counted in or out. This runs on the caller's thread rather
        /// than on a worker.
        /// </summary>
        public void RequestBackOffice(CashlogyPermissions permissions = null)
        {
            ThrowIfModuleNotActive();

            CheckConnectorStatus();

            Logger.Debug("Sending Open Backoffice code to Cashlogy");

            // The default command has eleven 1 flags, then the on-top flag, then a final 1. The
            // permission builder below keeps exactly this field order, taking each flag from
            // permissions instead.
            string backOfficeCode = "#G#1#1#1#1#1#1#1#1#1#1#1#" + _screenOnTop + "#1#";

            if (permissions != null)
            {
                StringBuilder permissionBuilder = new StringBuilder();
                permissionBuilder.Append("#");
                permissionBuilder.Append("G");
                permissionBuilder.Append("#");
                permissionBuilder.Append(permissions.ShowStatus ? "1" : "0");
                permissionBuilder.Append("#");
                permissionBuilder.Append(permissions.ShowAddChange ? "1" : "0");
                permissionBuilder.Append("#");
                permissionBuilder.Append(permissions.ShowAddChange1Cent ? "1" : "0");
                permissionBuilder.Append("#");
                permissionBuilder.Append(permissions.ShowWithdrawCash ? "1" : "0");
                permissionBuilder.Append("#");
                permissionBuilder.Append(permissions.ShowCollectStacker ? "1" : "0");
                permissionBuilder.Append("#");
                permissionBuilder.Append(permissions.ShowCompleteEmpty ? "1" : "0");
                permissionBuilder.Append("#");
                permissionBuilder.Append(permissions.ShowGiveChange ? "1" : "0");
                permissionBuilder.Append("#");
                permissionBuilder.Append(permissions.ShowCloseTill ? "1" : "0");
                permissionBuilder.Append("#");
                permissionBuilder.Append(permissions.ShowLog ? "1" : "0");
                permissionBuilder.Append("#");
                permissionBuilder.Append(permissions.ShowSetToZero ? "1" : "0");
                permissionBuilder.Append("#");
                permissionBuilder.Append(permissions.ShowStatistics ? "1" : "0");
                permissionBuilder.Append("#");
                permissionBuilder.Append(_screenOnTop);
                permissionBuilder.Append("#");
                permissionBuilder.Append(permissions.ShowMaintenance ? "1" : "0");
                permissionBuilder.Append("#");
                backOfficeCode = permissionBuilder.ToString();
            }

            StringBuilder backOfficeResponseBuilder = new StringBuilder();
            byte[] backOfficeResponseBuffer = new byte[100];

            try
            {
                int backOfficeResponseBytes = 0;
                Logger.Debug(backOfficeCode);

                lock (SocketLock)
                {
                    System.Net.Sockets.NetworkStream backOfficeResponseStream = _tcpClient.GetStream();
                    backOfficeResponseStream.Flush();

                    byte[] backOfficeResponseCompleteBytes = _asciiEncoding.GetBytes(backOfficeCode);

                    backOfficeResponseStream.Write(backOfficeResponseCompleteBytes, 0, backOfficeResponseCompleteBytes.Length);

                    // Only up to 100 bytes are read, in a single call.
                    backOfficeResponseBytes = backOfficeResponseStream.Read(backOfficeResponseBuffer, 0, 100);
                }

                for (int i = 0; i < backOfficeResponseBytes; i++)
                {
                    backOfficeResponseBuilder.Append(System.Convert.ToChar(backOfficeResponseBuffer[i]));
                }

                string backOfficeMessage = backOfficeResponseBuilder.ToString();
                Logger.Debug("Cashlogy replied to open backoffice code");
                Logger.Debug(backOfficeMessage);

                // Empty entries are dropped, so the leading '#' produces no empty first field and
                // index 0 is the status.
                string[] backOfficeBreakdown = backOfficeMessage.Split(new char[]
                {
                    '#'
                }, System.StringSplitOptions.RemoveEmptyEntries);

                // Fields 3 and 4 are amounts in cents. For example, the reply "#0#a#b#1500#200#"
                // gives 15.00 in and 2.00 out. A reply with fewer fields throws here and is
                // handled by ExceptionResponding.
                decimal backOfficeIn = System.Convert.ToDecimal(backOfficeBreakdown[3]) / 100;
                decimal backOfficeOut = System.Convert.ToDecimal(backOfficeBreakdown[4]) / 100;

                Logger.Debug("Calling CashRegisterTransactionManager");

                // One cloned database context is shared by both bookings below.
                var dbContext = Db.CurrentDatabase.Clone();

                // Zero amounts are not booked and raise no event.
                if (backOfficeIn > 0)
                {
                    var manager = new CashRegisterTransactionManager(dbContext);

                    var response = manager.Transact(
                        CashRegisterTransactionManager.CROperation.MoneyIn,
                        backOfficeIn,
                        "Cashlogy backoffice");

                    // A failed MoneyIn returns at once, so no MoneyOut is booked and the status
                    // check below is skipped.
                    if (response != null && !response.Success)
                    {
                        BusinessRuleFailureResponding(response);
                        return;
                    }

                    var roArgs = new CROperationArgs
                    {
                        Operation = response.PrincipalOperationResult.FirstOrDefault()
                    };

                    OnCashRegisterOperationReceived(this, roArgs);
                    Logger.Debug("OnCashRegisterOperationReceived fired");
                }

                if (backOfficeOut > 0)
                {
                    var manager = new CashRegisterTransactionManager(dbContext);

                    var response = manager.Transact(
                        CashRegisterTransactionManager.CROperation.MoneyOut,
                        backOfficeOut,
                        "Cashlogy backoffice");

                    if (response != null && !response.Success)
                    {
                        BusinessRuleFailureResponding(response);
                        return;
                    }

                    var roArgs = new CROperationArgs
                    {
                        Operation = response.PrincipalOperationResult.FirstOrDefault()
                    };

                    OnCashRegisterOperationReceived(this, roArgs);
                    Logger.Debug("OnCashRegisterOperationReceived fired");
                }

                // The bookings above have already run even when the status is an error. A status
                // other than 0 or WR:LEVEL is only written to the log, together with field 1.
                if (backOfficeBreakdown[0] != "0" && backOfficeBreakdown[0] != "WR:LEVEL")
                {
                    RalnoRa.Utils.Log.Write("Error Opening backoffice: " + backOfficeBreakdown[1]);
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "An error occurred during open backoffice operation");
                ExceptionResponding(ex);
                Logger.Debug("OnExceptionLaunched fired");
            }
        }

        /// <summary>
        /// Sends the exit command when ShutdownOperation runs. Nothing is sent when there is no
        /// connected client.
        /// </summary>
        private void RequestExit()
        {
            ThrowIfModuleNotActive();

            CheckConnectorStatus();

            Logger.Debug("Sending exit code to Cashlogy");

            lock (SocketLock)
            {
                // TcpClient.Connected reports the state as of the last socket operation, not a
                // live check.
                if (_tcpClient == null || !_tcpClient.Connected)
                {
                    return;
                }
            }

            System.Text.StringBuilder exitMessageBuilder = new System.Text.StringBuilder();
            byte[] exitMessageBuffer = new byte[100];

            try
            {
                int exitMessageBytes = 0;
                Logger.Debug("#E#");

                lock (SocketLock)
                {
                    System.Net.Sockets.NetworkStream exitMessageStream = _tcpClient.GetStream();

                    exitMessageStream.Flush();

                    byte[] exitMessageBytesComplete = _asciiEncoding.GetBytes("#E#");
                    exitMessageStream.Write(exitMessageBytesComplete, 0, exitMessageBytesComplete.Length);

                    // The exit reply is read with a single call of up to 100 bytes.
                    exitMessageBytes = exitMessageStream.Read(exitMessageBuffer, 0, 100);
                }

                for (int i = 0; i < exitMessageBytes; i++)
                {
                    exitMessageBuilder.Append(System.Convert.ToChar(exitMessageBuffer[i]));
                }

                string exitMessageString = exitMessageBuilder.ToString();
                Logger.Debug("Cashlogy replied to exit code");
                Logger.Debug(exitMessageString);

                string[] exitMessageBreakdown = exitMessageString.Split(new char[]
                {
                '#'
                }, System.StringSplitOptions.RemoveEmptyEntries);

                // A status other than 0 is logged with field 1. No event is raised to listeners.
                if (exitMessageBreakdown[0] != "0")
                {
                    RalnoRa.Utils.Log.Write("Error Exiting: " + exitMessageBreakdown[1]);
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "An error occurred during exit operation");
                ExceptionResponding(ex);
                Logger.Debug("OnExceptionLaunched fired");
            }
        }

        /// <summary>
        /// Sends the cancel command on a BackgroundWorker and returns at once. The reply is only
        /// logged, so the result of the operation being cancelled comes only through that
        /// operation's own ResponseReceived.
        /// </summary>
        public void RequestCancellation()
        {
            ThrowIfModuleNotActive();

            CheckConnectorStatus();

            Logger.Debug("Sending cancellation code to Cashlogy");

            StringBuilder responseBuilder = new StringBuilder();
            byte[] responseBuffer = new byte[8192];
            int responseBytes = 0;

            System.ComponentModel.BackgroundWorker cancelPaymentWorker = new System.ComponentModel.BackgroundWorker();

            cancelPaymentWorker.DoWork += delegate
            {
                try
                {
                    Logger.Debug("#Z#");

                    // Waits for SocketLock, which a sale or payment worker keeps until its own
                    // Read returns.
                    lock (SocketLock)
                    {
                        var stream = _tcpClient.GetStream();

                        stream.Flush();

                        byte[] bytesComplete = _asciiEncoding.GetBytes("#Z#");

                        stream.Write(bytesComplete, 0, bytesComplete.Length);

                        responseBytes = stream.Read(responseBuffer, 0, 8192);
                    }

                    for (int i = 0; i < responseBytes; i++)
                    {
                        responseBuilder.Append(System.Convert.ToChar(responseBuffer[i]));
                    }

                    string message = responseBuilder.ToString();

                    Logger.Debug("Cashlogy replied to cancellation code");
                    Logger.Debug(message);
                }
                catch (System.Exception ex)
                {
                    Logger.Error(ex, "An error occurred during cancellation operation");
                    ExceptionResponding(ex);
                    Logger.Debug("OnExceptionLaunched fired");
                }
            };

            cancelPaymentWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Looks up running processes by name and starts the configured executable only when none
        /// is found. A failed start is logged, and the caller carries on regardless.
        /// </summary>
        private void CheckConnectorStatus()
        {
            var processes = System.Diagnostics.Process.GetProcessesByName("CashlogyConnector");

            if (processes.Length > 0)
                return;

            try
            {
                Logger.Debug("Trying to launch CashlogyConnector");
                System.Diagnostics.Process.Start(_config.ConnectorPath);
                Logger.Debug("CashlogyConnector launched");
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "An error occurred while trying to launch CashlogyConnector");
                RalnoRa.Utils.Log.Write(ex);
            }
        }

        /// <summary>
        /// Starts a charge for amount and returns its identifier straight away. The result arrives
        /// later through ResponseReceived with the same OperationIdentifier. A null dbContext falls
        /// back to the current database, which is used only to book back-office cash reported in
        /// the reply.
        /// </summary>
        public string RequestSaleWithValue(decimal amount, RalnoRa.Data.DbUniversal dbContext = null)
        {
            ThrowIfModuleNotActive();

            if (dbContext == null)
            {
                dbContext = RalnoRa.Data.Db.CurrentDatabase;
            }

            CheckConnectorStatus();

            Logger.Debug("Sending charge code to Cashlogy");

            // Converts the amount to cents: 12.50 becomes 1250.00, and the "####" format, which
            // has no decimals, turns that into "1250".
            string amountString = (amount * 100).ToString("####");

            string operationIdentifier = StringUtils.GetUniqueId(false).ToString();
            // The fields are, in order: id, terminal id, cents, second-screen flag, X and Y twips,
            // two zeros, on-top flag, two zeros, and finally whatever the multi-terminal hook
            // returns.
            string chargeCode = $"#C#{operationIdentifier}#{GetTerminalId()}#{amountString}#{_showSecondScreen}#{_secondScreenXTwips}#{_secondScreenYTwips}#0#0#{_screenOnTop}#0#0#{GetMultiTerminalCommandParameters(operationIdentifier)}";

            // These locals are captured by the worker closure. Each call gets its own builder and
            // buffer.
            StringBuilder responseBuilder = new StringBuilder();
            int responseBytes = 0;
            byte[] responseBuffer = new byte[8192];

            System.ComponentModel.BackgroundWorker chargeWorker = new System.ComponentModel.BackgroundWorker();

            chargeWorker.DoWork += delegate
            {
                try
                {
                    Logger.Debug(chargeCode);
                    Logger.Debug("Operation identifier is {code}", operationIdentifier);

                    lock (SocketLock)
                    {
                        var stream = _tcpClient.GetStream();

                        stream.Flush();

                        byte[] bytesComplete = _asciiEncoding.GetBytes(chargeCode);

                        stream.Write(bytesComplete, 0, bytesComplete.Length);

                        responseBytes = stream.Read(responseBuffer, 0, 8192);
                    }

                    for (int i = 0; i < responseBytes; i++)
                    {
                        responseBuilder.Append(System.Convert.ToChar(responseBuffer[i]));
                    }

                    var message = responseBuilder.ToString();
                    Logger.Debug("Cashlogy replied to charge code");
                    Logger.Debug(message);

                    string[] chargeMessageBreakdown = message.Split(new char[]
                    {
                    '#'
                    }, System.StringSplitOptions.RemoveEmptyEntries);

                    var aditionalConnectorResponse = new ResponseArgs
                    {
                        OperationIdentifier = operationIdentifier
                    };

                    // Both totals stay at zero if parsing fails. The ER:GENERIC branch treats that
                    // as no cash having been handled.
                    decimal totalInserted = 0m;
                    decimal totalChanged = 0m;
                    try
                    {
                        // Fields 1 and 3 are added together as inserted cents, and field 2 is the
                        // change. For example, "#WR:LEVEL#2000#750#0#" gives 20.00 inserted and
                        // 7.50 change.
                        totalInserted = Convert.ToInt32(chargeMessageBreakdown[1]) / 100.00m + Convert.ToInt32(chargeMessageBreakdown[3]) / 100.00m;
                        totalChanged = Convert.ToInt32(chargeMessageBreakdown[2]) / 100.00m;
                        // An optional fifth field holds back-office cash in, which is booked the
                        // same way as in RequestBackOffice.
                        if (chargeMessageBreakdown.Length >= 5)
                        {
                            decimal backOfficeIn = System.Convert.ToDecimal(chargeMessageBreakdown[4]) / 100;

                            if (backOfficeIn > 0)
                            {
                                var manager = new CashRegisterTransactionManager(dbContext);

                                var response = manager.Transact(
                                    CashRegisterTransactionManager.CROperation.MoneyIn,
                                    backOfficeIn,
                                    "Cashlogy backoffice");

                                if (response != null && !response.Success)
                                {
                                    BusinessRuleFailureResponding(response);
                                    // The failed booking is reported by the event raised by
                                    // BusinessRuleFailureResponding, whose sender is null. The
                                    // status switch and this sale's own ResponseReceived still
                                    // follow.
                                }
                                else
                                {
                                    var roArgs = new CROperationArgs
                                    {
                                        Operation = response.PrincipalOperationResult.FirstOrDefault()
                                    };

                                    OnCashRegisterOperationReceived(this, roArgs);
                                    Logger.Debug("OnCashRegisterOperationReceived fired");
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // The switch below still runs and sets SuccessfullOperation again, and it
                        // may also replace this message.
                        aditionalConnectorResponse.ExtraData = new ExtraData { Data = Language.Translate(38791) };
                        aditionalConnectorResponse.SuccessfullOperation = false;
                    }

                    // Index 0 is the status code. An empty reply throws here and goes to
                    // ExceptionResponding, whose failure event carries no OperationIdentifier.
                    switch (chargeMessageBreakdown[0])
                    {
                        case "0":
                            {
                                aditionalConnectorResponse.SuccessfullOperation = true;
                                break;
                            }

                        case "WR:LEVEL":
                            {
                                // The sale counts as fully paid when inserted equals amount, or
                                // inserted minus change does. With 12.50 owed, 20.00 in and 7.50
                                // change, 20.00 - 7.50 = 12.50, so only the levels warning is
                                // attached. With 5.00 change the result is 15.00, so the
                                // missing-change message is built instead.
                                if (totalInserted == amount || (totalInserted - totalChanged) == amount)
                                {
                                    aditionalConnectorResponse.ExtraData = BuildLevelsExtraData();
                                }
                                else
                                {
                                    aditionalConnectorResponse.ExtraData = BuildMissingChangeExtraData(amount, totalInserted, totalChanged);
                                }

                                aditionalConnectorResponse.SuccessfullOperation = true;
                                break;
                            }

                        case "WR:CANCEL":

                            aditionalConnectorResponse.ExtraData = new ExtraData { Data = Language.Translate(38769) };
                            aditionalConnectorResponse.SuccessfullOperation = false;

                            break;
                        case "ER:GENERIC":
                            {
                                // ER:GENERIC still counts as success unless both totals are zero.
                                aditionalConnectorResponse.SuccessfullOperation = true;

                                if (totalInserted == amount || (totalInserted - totalChanged) == amount)
                                {
                                    aditionalConnectorResponse.ExtraData = BuildLevelsExtraData();
                                }
                                else if (totalInserted == 0 && totalChanged == 0)
                                {
                                    aditionalConnectorResponse.ExtraData = new ExtraData { Data = Language.Translate(38791) };
                                    aditionalConnectorResponse.SuccessfullOperation = false;
                                }
                                else
                                {
                                    aditionalConnectorResponse.ExtraData = BuildMissingChangeExtraData(amount, totalInserted, totalChanged);
                                }

                                break;

                            }
                        case "ER:BUSY":
                            aditionalConnectorResponse.ExtraData = new ExtraData { Data = Language.Translate(38786) };
                            aditionalConnectorResponse.SuccessfullOperation = false;
                            break;
                        case "ER:BAD_DATA":
                            aditionalConnectorResponse.ExtraData = new ExtraData { Data = Language.Translate(38787) };
                            aditionalConnectorResponse.SuccessfullOperation = false;
                            break;
                        case "ER:CLAIM":
                            aditionalConnectorResponse.ExtraData = new ExtraData { Data = Language.Translate(38789) };
                            aditionalConnectorResponse.SuccessfullOperation = false;
                            break;
                        case "ER:ILLEGAL":
                            aditionalConnectorResponse.ExtraData = new ExtraData { Data = Language.Translate(38790) };
                            aditionalConnectorResponse.SuccessfullOperation = false;
                            break;
                        default:
                            aditionalConnectorResponse.ExtraData = new ExtraData { Data = Language.Translate(38791) };
                            aditionalConnectorResponse.SuccessfullOperation = false;
                            break;
                    }

                    var extraData = aditionalConnectorResponse.ExtraData;

                    // Covers a failure whose translated text came out empty by using text 14392
                    // followed by the raw reply.
                    if (String.IsNullOrEmpty(extraData.Data) && !aditionalConnectorResponse.SuccessfullOperation)
                    {
                        aditionalConnectorResponse.ExtraData = new ExtraData { Data = Language.Translate(14392) + $"\n{message}" };
                    }

                    // Totals are attached in every branch, failures included, so listeners can see
                    // any cash that was taken.
                    aditionalConnectorResponse.TotalInserted = totalInserted;
                    aditionalConnectorResponse.TotalOwed = amount;
                    aditionalConnectorResponse.TotalChange = totalChanged;
                    aditionalConnectorResponse.Type = ResponseArgs.TransactionType.Sale;

                    OnResponseReceived(this, aditionalConnectorResponse);

                    Logger.Debug("OnResponseReceived fired");


                }
                catch (System.Exception ex)
                {
                    Logger.Error(ex, "An error occurred during charge operation");
                    ExceptionResponding(ex);
                    Logger.Debug("OnExceptionLaunched fired");
                }
            };

            chargeWorker.RunWorkerAsync();

            // Returned before the machine has replied.
            return operationIdentifier;
        }

        /// <summary>
        /// Format arguments are: inserted, change due, change given, and change still missing. With
        /// 12.50 owed, 20.00 in and 5.00 given, they come to 20.00, 7.50, 5.00 and 2.50. The
        /// message is shown as a warning that does not block execution.
        /// </summary>
        private static ExtraData BuildMissingChangeExtraData(decimal amount, decimal totalIn, decimal change) =>
            new ExtraData
            {
                Data = string.Format(
                    Language.Translate(1121),
                     totalIn,
                     totalIn - amount,
                     change,
                     totalIn - amount - change),
                ShowMessage = true,
                MessageBlocksExecution = false,
                Type = MessageImage.Exclamation
            };

        /// <summary>
        /// A warning that does not block execution, attached when the amounts balance but the
        /// status was WR:LEVEL or ER:GENERIC.
        /// </summary>
        private static ExtraData BuildLevelsExtraData() => new ExtraData
        {
            Data = Language.Translate(1119),
            ShowMessage = true,
            MessageBlocksExecution = false,
            Type = MessageImage.Exclamation
        };

        /// <summary>
        /// Starts a payout of amount and returns its identifier at once. Unlike a sale, the reply
        /// is read into a 100-byte buffer and nothing from it is booked.
        /// </summary>
        public string RequestPaymentWithValue(decimal amount)
        {
            ThrowIfModuleNotActive();

            CheckConnectorStatus();

            StringBuilder responseBuilder = new StringBuilder();
            Logger.Debug("Sending dispense code to Cashlogy");

            // Same conversion to cents as for a sale: 30.00 becomes "3000".
            string amountString = (amount * 100).ToString("####");

            string operationIdentifier = StringUtils.GetUniqueId(false).ToString();
            // The fields are: cents, on-top flag, two zeros, then the multi-terminal hook's
            // output. The terminal id and second-screen position are not sent.
            string dispenseCode = $"#P#{amountString}#{_screenOnTop}#0#0#{GetMultiTerminalCommandParameters(operationIdentifier)}";

            byte[] responseBuffer = new byte[100];
            int responseBytes = 0;

            System.ComponentModel.BackgroundWorker dispenseWorker = new System.ComponentModel.BackgroundWorker();

            dispenseWorker.DoWork += delegate
            {
                try
                {
                    Logger.Debug(dispenseCode);
                    Logger.Debug("Dispense operation identifier is {code}", operationIdentifier);

                    lock (SocketLock)
                    {
                        var stream = _tcpClient.GetStream();

                        stream.Flush();

                        byte[] resultBytesComplete = _asciiEncoding.GetBytes(dispenseCode);

                        stream.Write(resultBytesComplete, 0, resultBytesComplete.Length);

                        responseBytes = stream.Read(responseBuffer, 0, 100);
                    }

                    for (int i = 0; i < responseBytes; i++)
                    {
                        responseBuilder.Append(System.Convert.ToChar(responseBuffer[i]));
                    }

                    var message = responseBuilder.ToString();
                    Logger.Debug("Cashlogy replied to dispense code");
                    Logger.Debug(message);

                    string[] resultMessageBreakdown = message.Split(new char[]
                    {
                    '#'
                    }, System.StringSplitOptions.RemoveEmptyEntries);

                    var aditionalConnectorResponse = new ResponseArgs
                    {
                        OperationIdentifier = operationIdentifier
                    };

                    decimal paidOut = 0m;

                    try
                    {
                        // Field 1 is the amount paid out, in cents; "2500" gives 25.00. It stays
                        // at 0 if parsing fails, and the switch below then sets
                        // SuccessfullOperation again.
                        paidOut = Convert.ToInt32(resultMessageBreakdown[1]) / 100m;
                    }
                    catch (Exception)
                    {
                        aditionalConnectorResponse.ExtraData = new ExtraData { Data = Language.Translate(38791) };
                        aditionalConnectorResponse.SuccessfullOperation = false;
                    }

                    switch (resultMessageBreakdown[0])
                    {
                        case "0":
                            {
                                aditionalConnectorResponse.SuccessfullOperation = true;
                                break;
                            }

                        case "WR:LEVEL":
                            {
                                aditionalConnectorResponse.ExtraData =
                                    BuildPaymentExtraData(amount, paidOut);

                                aditionalConnectorResponse.SuccessfullOperation = true;
                                break;
                            }

                        case "WR:CANCEL":

                            aditionalConnectorResponse.ExtraData = new ExtraData { Data = Language.Translate(38769) };
                            aditionalConnectorResponse.SuccessfullOperation = false;

                            break;
                        // ER:GENERIC counts as success, with BuildPaymentExtraData describing any
                        // shortfall.
                        case "ER:GENERIC":
                            {
                                aditionalConnectorResponse.ExtraData = BuildPaymentExtraData(amount, paidOut);
                                aditionalConnectorResponse.SuccessfullOperation = true;
                                break;

                            }
                        case "ER:BUSY":
                            aditionalConnectorResponse.ExtraData = new ExtraData { Data = Language.Translate(38786) };
                            aditionalConnectorResponse.SuccessfullOperation = false;
                            break;
                        case "ER:BAD_DATA":
                            aditionalConnectorResponse.ExtraData = new ExtraData { Data = Language.Translate(38787) };
                            aditionalConnectorResponse.SuccessfullOperation = false;
                            break;
                        case "ER:CLAIM":
                            aditionalConnectorResponse.ExtraData = new ExtraData { Data = Language.Translate(38789) };
                            aditionalConnectorResponse.SuccessfullOperation = false;
                            break;
                        case "ER:ILLEGAL":
                            aditionalConnectorResponse.ExtraData = new ExtraData { Data = Language.Translate(38790) };
                            aditionalConnectorResponse.SuccessfullOperation = false;
                            break;
                        default:
                            aditionalConnectorResponse.ExtraData = new ExtraData { Data = Language.Translate(38791) };
                            aditionalConnectorResponse.SuccessfullOperation = false;
                            break;
                    }

                    var extraData = aditionalConnectorResponse.ExtraData;
                    if (String.IsNullOrEmpty(extraData.Data) && !aditionalConnectorResponse.SuccessfullOperation)
                    {
                        aditionalConnectorResponse.ExtraData = new ExtraData { Data = Language.Translate(14392) + $"\n{message}" };
                    }

                    // Owed and paid-out totals are attached in every branch, failures included.
                    aditionalConnectorResponse.TotalOwed = amount;
                    aditionalConnectorResponse.TotalPaidOut = paidOut;
                    aditionalConnectorResponse.Type = ResponseArgs.TransactionType.Payment;

                    OnResponseReceived(this, aditionalConnectorResponse);

                    Logger.Debug("OnResponseReceived fired");
                }
                catch (System.Exception ex)
                {
                    Logger.Error(ex, "An error occurred during dispense operation");
                    ExceptionResponding(ex);
                    Logger.Debug("OnExceptionLaunched fired");
                }
            };

            dispenseWorker.RunWorkerAsync();
            return operationIdentifier;
        }

        /// <summary>
        /// Equal amounts produce the levels warning. Otherwise the arguments are owed, paid and
        /// still owed; for example, 30.00 owed and 25.00 paid give 30.00, 25.00 and 5.00.
        /// </summary>
        private ExtraData BuildPaymentExtraData(decimal amount, decimal paidOut)
        {


            if (paidOut == amount)
            {
                return BuildLevelsExtraData();
            }

            string messageToDisplay = string.Format(Language.Translate(1120), amount, paidOut, amount - paidOut);

            var extraData = new ExtraData
            {
                Data = messageToDisplay,
                ShowMessage = true,
                MessageBlocksExecution = false,
                Type = MessageImage.Exclamation
            };

            return extraData;
        }

        /// <summary>
        /// Every exception is logged first. Non-socket errors raise a failed ResponseReceived that
        /// has no OperationIdentifier or totals. Socket errors instead show a message box and call
        /// TryReconnect, without raising any event.
        /// </summary>
        private void ExceptionResponding(System.Exception ex)
        {
            RalnoRa.Utils.Log.Write(ex);

            if (!(ex is SocketException))
            {
                ResponseArgs responseArgs = new ResponseArgs
                {
                    ExtraData = new ExtraData
                    {
                        Data = Language.Translate(38791)
                    },
                    SuccessfullOperation = false
                };

                OnResponseReceived(this, responseArgs);

                return;
            }

            MessageDispatcher.Show(Language.Translate(38744, this.DriverDescription), Constant.ApplicationName, MessageButton.OK, MessageImage.Exclamation);
            TryReconnect();
        }

        /// <summary>
        /// Returns without raising anything when the response succeeded. A null response uses text
        /// 38791 instead of an error message from the business layer.
        /// </summary>
        private void BusinessRuleFailureResponding(FunctionResponse businessResponse)
        {
            if (businessResponse?.Success ?? false)
            {
                return;
            }

            ResponseArgs retval =
                new ResponseArgs
                {
                    SuccessfullOperation = false,
                    ExtraData =
                        new ExtraData
                        {
                            Data = businessResponse?.GetErrorMessage() ?? Language.Translate(38791)
                        }
                };

            OnResponseReceived(null, retval);
            return;
        }

        /// <summary>
        /// Each get builds a new command that opens the back office without permissions, so the
        /// default all-flags command is sent.
        /// </summary>
        public BasicCommand ShowBackOfficeOperation
        {
            get
            {
                return new BasicCommand(ShowBackOffice);
            }
        }

        private void ShowBackOffice()
        {
            RequestBackOffice();
        }

        /// <summary>
        /// Virtual and settable, and null unless a caller or subclass assigns it.
        /// </summary>
        public virtual BasicCommand ShowConfigOperation { get; set; }

        /// <summary>
        /// Returns null in this class.
        /// </summary>
        public virtual BasicCommand CancellationOperation => null;

        /// <summary>
        /// Runs Initialize, which has to come before every other command because it creates the
        /// encoder and the connection.
        /// </summary>
        public BasicCommand StartupOperation => new BasicCommand(Initialize);

        public BasicCommand ShutdownOperation => new BasicCommand(RequestExit);

        /// <summary>
        /// Appended to the end of both charge and payment commands. It returns an empty string
        /// here, so both commands end with the '#' that comes just before it.
        /// </summary>
        protected virtual string GetMultiTerminalCommandParameters(string operationId)
        {
            return String.Empty;
        }

        /// <summary>
        /// Sent as the second field of the charge command. Subclasses can override it; this class
        /// always returns 1.
        /// </summary>
        protected virtual int GetTerminalId()
        {
            return 1;
        }

        /// <summary>
        /// Called first by Initialize, RequestExit and every public request method. It is empty
        /// here, so it never throws in this class.
        /// </summary>
        protected virtual void ThrowIfModuleNotActive()
        {
        }
    }
}
