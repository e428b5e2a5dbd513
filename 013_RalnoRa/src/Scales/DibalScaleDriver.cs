/*
 * A scale driver exported for discovery that keeps per-scale connection settings and lets the user
 * edit them in a dialog. It also recognizes scale ticket barcodes and reads finished tickets from
 * the scale through a native library. InitDriver must run first: it loads the saved settings into
 * the dictionary that Config, ReadAllTickets and the settings property use, and builds the
 * function list. Config writes edited settings both to the config store as JSON and to that
 * dictionary. ReadAllTickets polls the library one register at a time and stitches start, middle
 * and end registers into whole tickets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Net;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.IniFile;
using static RalnoRa.Utils.Localization;


namespace RalnoRa.Scales
{
    /// <summary>
    /// The export metadata carries the same driver id that LoadScalesSettings and Config use to
    /// match stored settings.
    /// </summary>
    [Export(typeof(IScaleDriver))]
    [ExportMetadata("DriverId", "Dibal")]
    [ExportMetadata("DriverName", "Dibal")]

    public class Dibal : IScaleDriver
    {
        private readonly ConfigProvider _configProvider = new ConfigProvider();
        /// <summary>
        /// Null until InitDriver runs FillScaleFunctions.
        /// </summary>
        private List<IScaleFunction> _scaleFunctions;
        /// <summary>
        /// Keyed by scale guid; replaced as a whole by LoadScalesSettings and updated per scale by
        /// Config.
        /// </summary>
        private Dictionary<Guid, DibalScale> _scalesSettings = new Dictionary<Guid, DibalScale>();

        public Dibal()
        {
        }

        public string Description { get { return $"{Language.Translate(45631)}, Dibal"; } }

        public bool UseExternalExecution { get { return true; } }

        public List<IScaleFunction> ScaleFunctions { get { return _scaleFunctions; } }
        public Dictionary<Guid, DibalScale> ScalesSettings { get { return _scalesSettings; } }


        public FunctionResponse Config(Guid scaleGuid)
        {
            var response = new FunctionResponse();

            DibalScale scaleSettings = new DibalScale();

            // Known scales prefill the dialog with their saved values; unknown ones start from the
            // defaults.
            if (_scalesSettings.ContainsKey(scaleGuid))
                scaleSettings = _scalesSettings[scaleGuid];
            else
                scaleSettings = GetDefaultSettings();

            RequestItem<int> masterItem = new RequestItem<int>($"{Language.Translate(45632)}: ", scaleSettings.masterAddress) { CaptionPosition = LabelPosition.Left, IsRequired = true };
            RequestItem<int> groupItem = new RequestItem<int>($"{Language.Translate(37355)}: ", scaleSettings.group) { CaptionPosition = LabelPosition.Left, IsRequired = true };
            RequestItem<string> ipAddressItem = new RequestItem<string>($"{Language.Translate(45633)}: ", scaleSettings.IpAddress) { CaptionPosition = LabelPosition.Left, IsRequired = true };
            RequestItem<int> rxPortItem = new RequestItem<int>($"{Language.Translate(45634)}: ", scaleSettings.rxPort) { CaptionPosition = LabelPosition.Left, IsRequired = true };
            RequestItem<int> txPortItem = new RequestItem<int>($"{Language.Translate(45635)}: ", scaleSettings.txPort) { CaptionPosition = LabelPosition.Left, IsRequired = true };
            RequestItemOptions<string> modelItem = new RequestItemOptions<string>($"{Language.Translate(43704)}: ", scaleSettings.model, new string[] { "500RANGE", "LSERIES" }, "", "") { CaptionPosition = LabelPosition.Left, IsRequired = true };

            // Runs when the info button is pressed and only shows a message with menu paths for
            // the scale's own setup; it changes no settings.
            Action logicInformation = () =>
            {
                string message = Language.Translate(45693) + "\n\n" +
                                 Language.Translate(45694) + "\n(MENU - 3.1.4)\n\n" +
                                 Language.Translate(45695) + "\n(MENU - 3.1.1)\n\n" +
                                 Language.Translate(45696, "'25NNNNN?????'") + "\n" + "    " + Language.Translate(45697) + "\n(MENU - 3.6.4)\n\n" +
                                 Language.Translate(45745) + "\n(MENU - 3.6.6)";
                MessageDispatcher.Show(message, Language.Translate(45698) + " Dibal", MessageButton.OK, MessageImage.Information);
            };
            RequestItem<Action> labelToShowInfo = new RequestItem<Action>(Language.Translate(45698), logicInformation) { Caption = Language.Translate(45698), ItemSize = DataRequestItemHeight.Dynamic, Template = ItemTemplate.Button };

            // An empty or unparsable address shows a message and returns false to report the
            // address as invalid; a parsable one returns true.
            RequestItemValidator ipAddressValidator = new RequestItemValidator((BaseRequestItem[] items) =>
            {
                string ipDibal = ipAddressItem.Value;
                if (!string.IsNullOrWhiteSpace(ipDibal))
                {
                    if (!IPAddress.TryParse(ipDibal, out IPAddress address))
                    {
                        MessageDispatcher.Show(Language.Translate(45636), Language.Translate(32290));
                        return false;
                    }
                }
                else
                {
                    MessageDispatcher.Show(Language.Translate(45637), Language.Translate(32290));
                    return false;
                }
                return true;
            });

            RequestItemGroup[] requestResult = new RequestItemGroup[] {
                new RequestItemGroup(Language.Translate(44012))
                {
                    Orientation = ItemGroupOrientation.Vertical,
                    AllowGroupActivation = false,
                    Content = new List<BaseRequestItem> () { masterItem, groupItem, ipAddressItem, rxPortItem, txPortItem, modelItem, labelToShowInfo, ipAddressValidator }
                }};

            // The dialog's result becomes the response's success, so a dialog that returns false
            // leaves nothing saved.
            response.Success = MessageDispatcher.RequestData($"{Language.Translate(45631)} - Dibal", 450, 0, requestResult);

            if (response.Success)
            {
                // Starts from the defaults, not the old settings, so display, section and logsPath
                // are reset to their default values on every save.
                DibalScale scale = GetDefaultSettings();
                scale.masterAddress = masterItem.Value;
                scale.group = groupItem.Value;
                scale.IpAddress = ipAddressItem.Value;
                scale.rxPort = rxPortItem.Value;
                scale.txPort = txPortItem.Value;
                scale.model = modelItem.Value;

                GenericScaleSettings settings = new GenericScaleSettings();
                settings.IdDriver = "Dibal";
                settings.ScaleGuid = scaleGuid;
                // The struct's public fields become the JSON properties, and LoadScalesSettings
                // reads them back by the same names.
                settings.Data = JsonConvert.SerializeObject(scale);
                _configProvider.Save(settings);

                // Updates the in-memory copy as well, so later calls use the new settings without
                // a reload.
                if (_scalesSettings.ContainsKey(scaleGuid))
                    _scalesSettings[scaleGuid] = scale;
                else
                    _scalesSettings.Add(scaleGuid, scale);
            }

            return response;
        }

        public FunctionResponse<ScaleTicketId> ParseBarcode(Guid scaleGuid, string barcode)
        {
            FunctionResponse<ScaleTicketId> response = new FunctionResponse<ScaleTicketId>();
            response.Success = false;
            ScaleTicketId result = new ScaleTicketId();
            // Needs the "25" prefix and at least 13 characters; anything else returns an
            // unsuccessful response with no ticket id set.
            if (barcode.StartsWith("25") && barcode.Length > 12)
            {
                result.ScaleGuid = scaleGuid;
                result.Terminal = 0;
                result.Section = 0;
                result.IdShop = TerminalConfiguration.IdShop;

                // The five characters after the prefix are the ticket number, e.g. "2500123..."
                // gives "00123", which is 123. Non-digit characters there make Convert.ToInt32
                // throw, and this method does not catch it.
                string iTicketNumber = barcode.Substring(2, 5);
                result.TicketNumber = Convert.ToInt32(iTicketNumber);
                response.ResponseData = result;
                response.Success = true;
            }
            return response;
        }

        public List<ScaleTicket> ReadAllTickets(Guid scaleGuid)
        {
            List<ScaleTicket> scaleTickets = new List<ScaleTicket>();
            DibalScale scaleSettings = new DibalScale();
            // A scale with no stored settings yields an empty list without touching the library.
            if (_scalesSettings.ContainsKey(scaleGuid))
                scaleSettings = _scalesSettings[scaleGuid];
            else
                return scaleTickets;

            try
            {
                bool cancelRegister = false;
                // A handle passed by reference to both ReadRegister and CancelReadRegister, so its
                // value carries over between calls; it starts at 0.
                int register = 0;
                string registerRecieve = string.Empty;

                // The buffer the library fills with one register on each read.
                byte[] registerOrder = new byte[130];

                // The PC's own IPv4 address is passed to the library alongside the scale's
                // address.
                string IPAddress = NetworkSyncUtils.GetRealLocalIPV4(false);

                ScaleTicket scale = null;

                int readStatus;
                do
                {
                    // When the previous register asked for it, the pending read is cancelled
                    // before the next one starts.
                    if (cancelRegister)
                        DibalscopDLL.CancelReadRegister(ref register, "");

                    readStatus = DibalscopDLL.ReadRegister(ref register, registerOrder, scaleSettings.IpAddress,
                        scaleSettings.txPort, IPAddress, scaleSettings.txPort, 10, "");
                    // A status of -2 or 0 ends the loop before the buffer is parsed; any other
                    // status still has its register parsed, but only 1 keeps the loop going.
                    if (readStatus == -2 || readStatus == 0)
                        break;

                    registerRecieve = DibalUtils.ConvertByteArrayToString(registerOrder);
                    DibalTicketControl control = DibalUtils.GetTicketControl(registerRecieve);
                    switch (control)
                    {
                        case DibalTicketControl.Start:
                            // A start register always begins a new ticket and replaces any
                            // unfinished one still held in scale.
                            scale = DibalUtils.GetScaleTicketHeader(scaleGuid, registerRecieve);
                            DibalUtils.SetTicketBodies(scale, registerRecieve);
                            break;
                        case DibalTicketControl.Middle:
                            DibalUtils.SetTicketBodies(scale, registerRecieve);
                            break;
                        case DibalTicketControl.End:
                            // A ticket that arrives as a single end register gets its header here.
                            if (scale == null)
                                scale = DibalUtils.GetScaleTicketHeader(scaleGuid, registerRecieve);
                            DibalUtils.SetTicketBodies(scale, registerRecieve);
                            // Only tickets that reached an end register are returned; one still
                            // open when reading stops is not added.
                            scaleTickets.Add(scale);
                            scale = null;
                            break;
                    }
                    // ManageRegister's result decides whether the next pass cancels the read
                    // first.
                    cancelRegister = DibalUtils.ManageRegister(registerRecieve);
                }
                while (readStatus == 1);
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the caller gets the tickets completed before the
                // failure.
                Log.Write(ex.Message);
            }
            return scaleTickets;
        }

        public void InitDriver()
        {
            // Settings are loaded before the functions are built, and both must be in place before
            // the other members are used.
            LoadScalesSettings();
            FillScaleFunctions();
        }

        private void LoadScalesSettings()
        {
            // Recreated on each call, so settings for scales no longer listed are dropped.
            _scalesSettings = new Dictionary<Guid, DibalScale>();
            foreach (var scale in GenericScaleManager.Scales)
            {
                if (scale.IdDriver != "Dibal")
                    continue;

                GenericScaleSettings settingsProvider = new GenericScaleSettings { IdDriver = "Dibal", ScaleGuid = scale.ScaleGuid };
                // Scales without stored settings get no entry, and a guid listed twice would make
                // Add throw.
                if (_configProvider.Get(settingsProvider))
                    _scalesSettings.Add(scale.ScaleGuid, JsonConvert.DeserializeObject<DibalScale>(settingsProvider.Data));
            }
        }
        private void FillScaleFunctions()
        {
            // The list holds a single function, the one that sends items.
            _scaleFunctions = new List<IScaleFunction>();
            DibalSendItemsFunction itemFunction = new DibalSendItemsFunction();
            _scaleFunctions.Add(itemFunction);
        }

        /// <summary>
        /// Used to prefill Config for new scales and as the base that every saved configuration
        /// starts from.
        /// </summary>
        private DibalScale GetDefaultSettings()
        {
            return new DibalScale
            {
                masterAddress = 0,
                IpAddress = "192.168.1.1",
                txPort = 3001,
                rxPort = 3000,
                model = "500RANGE",
                display = string.Empty,
                section = string.Empty,
                group = 0,
                logsPath = string.Empty
            };
        }
    }

    /// <summary>
    /// Passed in arrays to the native send calls and serialized to JSON for storage. Reordering
    /// fields changes the layout the native code receives, and renaming them changes the stored
    /// JSON names.
    /// </summary>
    public struct DibalScale
    {
        public int masterAddress;
        public string IpAddress;
        public int txPort;
        public int rxPort;
        public string model;
        public string display;
        public string section;
        public int group;
        public string logsPath;

        public DibalScale(int _masterAddress, string _IpAddress, int _txPort, int _rxPort, string _model, string _display, string _section, int _group, string _logsPath)
        {
            this.masterAddress = _masterAddress;
            this.IpAddress = _IpAddress;
            this.txPort = _txPort;
            this.rxPort = _rxPort;
            this.model = _model;
            this.display = _display;
            this.section = _section;
            this.group = _group;
            this.logsPath = _logsPath;
        }
    }

    /// <summary>
    /// Element type of the item array given to ItemsSend; its field order and types define the
    /// layout the native library receives.
    /// </summary>
    public struct DibalItem
    {
        public int code;
        public int directKey;
        public double price;
        public string itemName;
        public int type;
        public int section;
        public string expiryDate;
        public int alterPrice;
        public int number;
        public int priceFactor;
        public string textG;

        public DibalItem(int _code, int _directKey, double _price, string _name, int _type, int _section, string _expiryDate,
            int _alterPrice, int _number, int _priceFactor, string _textG)
        {
            this.code = _code;
            this.directKey = _directKey;
            this.price = _price;
            this.itemName = _name;
            this.type = _type;
            this.section = _section;
            this.expiryDate = _expiryDate;
            this.alterPrice = _alterPrice;
            this.number = _number;
            this.priceFactor = _priceFactor;
            this.textG = _textG;
        }
    }

    /// <summary>
    /// sendCompleted is private and set only through the constructor, but it is still part of the
    /// layout passed to RegistersSend.
    /// </summary>
    public struct DibalRegister
    {
        public string register;
        int sendCompleted;

        public DibalRegister(string _register, int _sendCompleted)
        {
            this.register = _register;
            this.sendCompleted = _sendCompleted;
        }
    }

    /// <summary>
    /// Entry points imported from the native scale library. ReadAllTickets keeps calling
    /// ReadRegister while it returns 1 and stops on 0 or -2.
    /// </summary>
    public class DibalscopDLL
    {
        [DllImport("Dibalscop.dll")]
        public static extern IntPtr ItemsSend(DibalScale[] myScales, int numberScales, DibalItem[] myItems, int numberItems, int showWindow, int closeTime);
        [DllImport("Dibalscop.dll")]
        public static extern IntPtr ItemsSend2(DibalScale[] myScales, int numberScales, DibalItem2[] myItems, int numberItems, int showWindow, int closeTime);
        [DllImport("Dibalscop.dll")]
        public static extern IntPtr DataSend();
        [DllImport("Dibalscop.dll")]
        public static extern IntPtr DataSend2();
        [DllImport("Dibalscop.dll")]
        public static extern IntPtr RegistersSend(DibalScale[] myScales, int numberScales, DibalRegister[] myRegisters, int numberRegisters, int showWindow, int closeTime);
        [DllImport("Dibalscop.dll")]
        public static extern int ReadRegister(ref int serverHandle, byte[] register, string scaleIpAddress, int scalePortTx, string pcIpAddress, int pcPorRx, int timeOut, string pathLogs);
        [DllImport("Dibalscop.dll")]
        public static extern int CancelReadRegister(ref int serverHandle, string pathLogs);
    }
}
