/*
 * A driver that sends pay and sale requests for the "CashKeeper" device through a shared pipe and
 * reports each result through the ResponseReceived event. Each request returns a unique identifier
 * at once, while a background worker connects if needed, sends the command and raises either the
 * pipe's response or a locally built error response. Connecting means sending the global
 * configuration first and then a startup command. The _isConnected flag is set by Startup and
 * cleared by Shutdown. ShowConfig edits the stored IP and port, saves them and sends them to the
 * device again.
 */
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using RalnoRa.PosDevices.GenericCashMachines;
using System;
using RalnoRa.Framework;
using RalnoRa.Data;

namespace RalnoRa.PosDevices
{
    public class CashKeeper : ICashMachine
    {
        #region Atributes

        /// <summary>
        /// Every command this class sends goes through this pipe, and each one names the device by
        /// DriverDescription.
        /// </summary>
        readonly GenericCashMachinesPipe _pipe = new GenericCashMachinesPipe();

        /// <summary>
        /// Set only from the startup answer's Success and cleared by Shutdown; while it is true,
        /// Startup returns at once.
        /// </summary>
        private bool _isConnected = false;

        #endregion

        #region Ctor

        public CashKeeper()
        {
        }
        #endregion

        #region "DriveDescription"
        /// <summary>
        /// Passed as the device name in every command and as the message argument when a connection
        /// fails.
        /// </summary>
        public string DriverDescription
        {
            get
            {
                return "CashKeeper";
            }
        }
        #endregion

        #region "Operations"
        public BasicCommand ShowConfigOperation
        {
            get
            {
                return new BasicCommand(ShowConfig);
            }
        }
        public BasicCommand CancellationOperation
        {
            get
            {
                return null;
            }
        }
        public BasicCommand StartupOperation
        {
            get
            {
                return new BasicCommand(Startup);
            }
        }
        public BasicCommand ShutdownOperation
        {
            get
            {
                return new BasicCommand(Shutdown);
            }
        }
        #endregion

        #region "ICashMachine"

        public event EventHandler<ResponseArgs> ResponseReceived;
        public event EventHandler<CROperationArgs> CashRegisterOperationReceived;

        private void OnResponseReceived(object sender, ResponseArgs args)
        {
            if (ResponseReceived != null)
                ResponseReceived(sender, args);
        }

        private void OnCashRegisterOperationReceived(object sender, CROperationArgs args)
        {
            if (CashRegisterOperationReceived != null)
                CashRegisterOperationReceived(sender, args);
        }

        /// <summary>
        /// The identifier is returned before the background work finishes, and the same value is
        /// put into the command and into any error response, so listeners can match events to
        /// requests.
        /// </summary>
        private string ExecuteOperation(GenericCashMachineCommandEnum command, decimal amount)
        {
            string operationIdentifier = StringUtils.GetUniqueId(false).ToString();

            System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();

            bw.DoWork += delegate
            {
                try
                {
                    // Runs on the worker thread before every command, and does nothing once
                    // connected.
                    Startup();

                    // Startup logs and swallows its own failures, so the flag is the only sign
                    // that connecting failed.
                    if (!_isConnected)
                    {
                        ErrorResponding(operationIdentifier, 46983, DriverDescription);

                        return;
                    }

                    var response = _pipe.SendCommand(new GenericCashMachineCommand(DriverDescription, command , amount, operationIdentifier), -1);

                    // A failed response keeps its other fields but gets a translated message as
                    // its extra data.
                    if (!response.Success)
                    {
                        response.ResponseData.ResponseArgs.ExtraData = new ExtraData() { Data = Language.Translate(14241) };
                    }

                    OnResponseReceived(this, response.ResponseData.ResponseArgs);
                }
                catch (Exception ex)
                {
                    // The command and amount are logged first, then the full exception, whose text
                    // also goes to listeners.
                    Log.Write(string.Format("CashKeeper: Operation Failed: Type {0}; Value= {1}", command, amount));
                    Log.Write(string.Format("CashKeeper: {0}", ex ));

                    ErrorResponding(operationIdentifier, 34780, ex.ToString());
                }

            };

            bw.RunWorkerAsync();

            return operationIdentifier;
        }

        public string RequestPaymentWithValue(decimal amount)
        {
            return ExecuteOperation(GenericCashMachineCommandEnum.Pay , amount);
        }

        public string RequestSaleWithValue(decimal amount, DbUniversal dbContext = null)
        {
            return ExecuteOperation(GenericCashMachineCommandEnum.Sale , amount);
        }


        private void Startup()
        {
            if (_isConnected)
            {
                return;
            }

            try
            {
                // The configuration must reach the device before the startup command; if it does
                // not, the flag stays false.
                if (!SendConfigurationData())
                {
                    return;
                }

                var startuAnswer = _pipe.SendCommand(new GenericCashMachineCommandBase(DriverDescription, GenericCashMachineCommandEnum.Startup), -1);

                _isConnected = startuAnswer.Success;
            }
            catch(Exception ex)
            {
                Log.Write(string.Format("CashKeeper: Startup Failed!: {0}", ex));
            }
        }

        private bool SendConfigurationData()
        {
            // Unlike the operation and startup commands, this one passes a timeout of 2000, and a
            // null answer counts as failure.
            var configurationAnswer = _pipe.SendCommand(new GenericCashMachineCommandConfigurationData(DriverDescription, GlobalVars.GlobalCashKeeperConfig ), 2000);

            if (configurationAnswer == null || !configurationAnswer.Success)
            {
                Log.Write("CashKeeper: Startup Failed!");

                return false;
            }

            return true;
        }

        private void Shutdown()
        {
            // The flag is cleared whatever the shutdown answer is, so the next operation runs the
            // full startup again.
            _pipe.SendCommand(new GenericCashMachineCommandBase(DriverDescription, GenericCashMachineCommandEnum.Shutdown), 1000);

            _isConnected = false;
        }

        /// <summary>
        /// Builds an unsuccessful ResponseArgs whose message is the translated text for messageId,
        /// filled with args.
        /// </summary>
        private void ErrorResponding(string operationIdentifier , int messageId , params string[] args )
        {
            var response = new ResponseArgs()
            {
                ExtraData = new ExtraData() { Data = Language.Translate(messageId, args) },
                SuccessfullOperation = false,
                OperationIdentifier = operationIdentifier
            };

            OnResponseReceived(this, response);
        }


        private void ShowConfig()
        {
            try
            {
                // A new default configuration is created when none is set, and then
                // ConfigProvider.Get fills it.
                if (GlobalVars.GlobalCashKeeperConfig == null)
                {
                    GlobalVars.GlobalCashKeeperConfig = new CashKeeperConfig();
                }

                var configProvider = new ConfigProvider();

                configProvider.Get(GlobalVars.GlobalCashKeeperConfig);

                var iPAddress = new RequestItem<string>(string.Concat(Language.Translate(35937), ":"), GlobalVars.GlobalCashKeeperConfig.IP) { CaptionPosition = LabelPosition.Left };

                var portNumber = new RequestItem<int>(string.Concat( Language.Translate(35954) , ":") , GlobalVars.GlobalCashKeeperConfig.Port) { CaptionPosition = LabelPosition.Left };


                // The values are stored only when RequestData returns true.
                if (MessageDispatcher.RequestData("CashKeeper", 450, 0, iPAddress , portNumber))
                {
                    GlobalVars.GlobalCashKeeperConfig.IP = iPAddress.Value;

                    // A port outside 0 to 65535 is stored as 0; for example, 70000 becomes 0.
                    if (portNumber.Value < 0 || portNumber.Value > 65535)
                    {
                        portNumber.Value = 0;
                    }

                    GlobalVars.GlobalCashKeeperConfig.Port = portNumber.Value;

                    configProvider.Save(GlobalVars.GlobalCashKeeperConfig);

                    // Sends the new values to the device without changing _isConnected.
                    SendConfigurationData();
                }
            }
            catch(Exception ex)
            {
                Log.Write(string.Format("CashKeeper: ShowConfig Failed: {0}" , ex ));
            }
        }

        #endregion
    }
}
