/*
 * Backs a settings screen for an Ingenico payment terminal attached to a POS terminal. The
 * constructor makes a working copy of the terminal's stored Ingenico config, loads the terminal's
 * printers, and fills the option lists for serial ports, baud rates, data bits and card payment
 * types. TestConnection builds a TPAIngenico from the working copy and records the outcome in
 * ConnectionOk and ConnectionMessage through the final-communication handler. SaveConfigurations
 * refuses an enabled config unless ConnectionOk is true, so the test normally runs before saving.
 * On success the copy replaces the stored config and, for the local terminal, the in-memory
 * terminal configuration as well.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    public class TPAIngenicoConfigurationViewModel : BindableBase
    {
        /// <summary>
        /// Settings object of the terminal being edited; it only receives the working copy inside
        /// SaveConfigurations.
        /// </summary>
        private TerminalMisc _terminalMisc;
        private TPAIngenicoConfig _config;
        private List<string> _allPorts;
        private List<int> _allBauds;
        private List<int> _allDataBits;
        private List<PaymentTypeBE> _paymentTypes;
        private List<DokPrinter> _dokOriginalTerminalPrintersList;
        DokPrinterProvider _dokPrinterProvider = new DokPrinterProvider();
        /// <summary>
        /// Set by TestConnection and its final-communication handler, and read by
        /// SaveConfigurations as the proof of a working link.
        /// </summary>
        private bool _connectionOk;
        private string _connectionMessage;

        public TPAIngenicoConfigurationViewModel(TerminalBE terminal)
        {
            _terminalMisc = terminal.TerminalMisc;
            // Serializing and deserializing produces a separate instance, so edits made through
            // Config leave the stored settings untouched until a save succeeds.
            if (_terminalMisc.TPAIngenicoConfig != null)
                _config = JsonConvert.DeserializeObject<TPAIngenicoConfig>(JsonConvert.SerializeObject(_terminalMisc.TPAIngenicoConfig));
            else
                _config = new TPAIngenicoConfig ();
            // Printers already assigned to this terminal, looked up by its Id.
            _dokOriginalTerminalPrintersList = _dokPrinterProvider.GetTerminalPrinters (terminal.Id);
            FillListPorts();
            FillListBaud();
            FillDataBits();
            FillPaymentTypes();
        }

        public TPAIngenicoConfig Config 
        {
            get => _config;
            set => _config = value;
        }

        public List<string> AllPorts
        {
            get => _allPorts;
            set => _allPorts = value;
        }

        public List<int> AllBauds
        {
            get => _allBauds;
            set => _allBauds = value;
        }

        public List<int> AllDataBits
        {
            get => _allDataBits;
            set => _allDataBits = value;
        }

        public List<PaymentTypeBE> PaymentTypes
        {
            get => _paymentTypes;
            set => _paymentTypes = value;
        }

        public bool ConnectionOk
        {
            get => _connectionOk;
            set => _connectionOk = value;
        }

        public string ConnectionMessage
        {
            get => _connectionMessage;
            set => _connectionMessage = value;
        }

        public List<DokPrinter> DokOriginalTerminalPrintersList => _dokOriginalTerminalPrintersList;

        public bool PrintOnTPA
        {
            get {
                if (_config.PrintMode == TPAPrintOption.TPA)
                    return true;
                else
                    return false;
            }
        }

        void FillListPorts()
        {
            _allPorts = new List<string>();
            // Returns the serial ports present on this machine when the view model is built, so a
            // port plugged in later is not listed.
            string[] portList = SerialPort.GetPortNames ();
            foreach (string port in portList)
                _allPorts.Add (port);
        }

        void FillListBaud()
        {
            _allBauds = new List<int>();
            _allBauds.Add (2400);
            _allBauds.Add (9600);
            _allBauds.Add (14400);
            _allBauds.Add (19200);
            _allBauds.Add (28800);
            _allBauds.Add (38400);
            _allBauds.Add (57600);
            _allBauds.Add (115200);
        }

        void FillDataBits()
        {
            _allDataBits = new List<int>();
            _allDataBits.Add(5);
            _allDataBits.Add(6);
            _allDataBits.Add(7);
            _allDataBits.Add(8);
        }

        void FillPaymentTypes()
        {
            _paymentTypes = new List<PaymentTypeBE>();
            // A null or empty global list leaves PaymentTypes empty; otherwise only types whose
            // mechanism is "CC" or "CD" are offered.
            if(GlobalVars.GlobalListPaymentType != null && GlobalVars.GlobalListPaymentType.Count > 0)
                foreach (PaymentTypeBE paymentType in GlobalVars.GlobalListPaymentType)
                {
                    if(paymentType.PaymentMechanism == "CC" ||
                        paymentType.PaymentMechanism == "CD")
                    _paymentTypes.Add(paymentType);
                }
        }

        public bool SaveConfigurations()
        {
            // All three checks apply only when UseTPAConfiguration is true, so a disabled config
            // is saved without a connection test, payment type or printer.
            if(!_connectionOk && _config.UseTPAConfiguration)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41905), Language.Translate(42789));
                return false;
            }

            if(_config.UseTPAConfiguration && _config.PaymentTypeId == 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41905), Language.Translate(42790));
                return false;
            }

            // When receipts are not printed on the terminal itself, a printer with a positive Id
            // must be chosen, e.g. DokPrinterId 0 is rejected.
            if (_config.UseTPAConfiguration && _config.PrintMode != TPAPrintOption.TPA && _config.DokPrinterId <= 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41905), Language.Translate(42791));
                return false;
            }

            // The working copy object itself becomes the stored config before the save is
            // attempted.
            _terminalMisc.TPAIngenicoConfig = _config;
            ConfigProvider configProvider = new ConfigProvider ();
            if (configProvider.Save (_terminalMisc))
            {
                // update locally
                if (IniFile.Terminal.ToString() == _terminalMisc.SecondaryId)
                {
                    // Records whether the terminal config was enabled before this save, treating a
                    // missing configuration at any level as disabled.
                    bool isTPAIngenicoActive = false;
                    if (IniFile.TerminalConfiguration != null && IniFile.TerminalConfiguration.TerminalMisc != null &&
                        IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig !=  null && 
                        IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig.UseTPAConfiguration)
                        isTPAIngenicoActive = true;

                    IniFile.TerminalConfiguration.TerminalMisc.TPAIngenicoConfig = _config;
                    // The menu is rebuilt only when the enabled flag flips, e.g. disabled before
                    // and enabled now raises OnMenuChanged for "ConfigurationGroup".
                    if(isTPAIngenicoActive != _config.UseTPAConfiguration)
                        MainWindowViewModel.OnMenuChanged(this, "ConfigurationGroup", null);
                }

                MessageDispatcher.ViewMessage(Language.Translate(41676), Language.Translate(42792));
                return true;
            }
            // Reached when ConfigProvider.Save returns false.
            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41905), Language.Translate(42793));
            return false;
        }
        
        public void TestConnection()
        {
            try
            {
                // A failure while constructing the device or asking its status lands in the catch,
                // which stores the exception text and marks the connection as failed.
                TPAIngenico tpaIngenico = new TPAIngenico(_config);
                tpaIngenico.RequestFinalCommunication += ing_RequestFinalCommunication;
                tpaIngenico.TerminalStatus();
            }
            catch (Exception ex)
            {
                this._connectionMessage = ex.Message;
                _connectionOk = false;
            }
        }

        void ing_RequestReceiptCommunication(object sender, TpaMachineReceiptCommunicationEventArgs e)
        {
            Log.Write(e.Receipt);
        }

        void ing_RequestIntermediateCommunication(object sender, TpaMachineIntermediateCommunicationEventArgs e)
        {
            Log.Write(e.Message);
        }

        /// <summary>
        /// Null event args leave the earlier result as it was; success clears the message, and
        /// failure keeps the device's message for display.
        /// </summary>
        void ing_RequestFinalCommunication(object sender, TpaMachineFinalCommunicationEventArgs e)
        {
            if (e != null)
            {
                if (e.Successfully)
                {
                    _connectionMessage = "";
                    _connectionOk = true;
                }
                else
                {
                    _connectionMessage = e.Message;
                    _connectionOk = false;
                }
            }
        }
    }
}
