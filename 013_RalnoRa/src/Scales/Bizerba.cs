/*
 * Driver that connects the generic scale framework to a Bizerba scale, which works through files
 * under a local installation folder. InitDriver loads each Bizerba scale's saved JSON settings
 * into a dictionary keyed by scale Guid and builds the list of send functions. Config edits one
 * scale's settings through a dialog, writes the IP address into the installation's XML
 * configuration and saves the settings back. ReadAllTickets turns the files in the Tickets folder
 * into ScaleTicket objects and deletes each file it converts, and ParseBarcode maps a scanned
 * barcode to a ticket number. ReadAllTickets returns nothing for a scale that has no dictionary
 * entry, so InitDriver or Config must have run for that scale first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using static RalnoRa.Framework.MessageDispatcher;

namespace RalnoRa.Scales
{
    /// <summary>
    /// Exported through MEF as an IScaleDriver with DriverId and DriverName both "Bizerba", the
    /// same string the code uses as IdDriver when saving and loading settings.
    /// </summary>
    [Export(typeof(IScaleDriver))]
    [ExportMetadata("DriverId", "Bizerba")]
    [ExportMetadata("DriverName", "Bizerba")]
    public class Bizerba : IScaleDriver
    {
        /// <summary>
        /// Persists each scale's settings as a GenericScaleSettings record whose Data holds the
        /// BizerbaScale serialized to JSON.
        /// </summary>
        private readonly ConfigProvider _configProvider = new ConfigProvider();
        private List<IScaleFunction> _scaleFunctions;
        /// <summary>
        /// Settings per scale Guid. LoadScalesSettings replaces the whole dictionary, Config
        /// overwrites one entry, and ReadAllTickets only handles scales found here.
        /// </summary>
        private Dictionary<Guid, BizerbaScale> _scalesSettings = new Dictionary<Guid, BizerbaScale>();

        #region Properties

        public string Description => $"{Language.Translate(45631)}, Bizerba";

        public bool UseExternalExecution => false;

        /// <summary>
        /// Null until InitDriver calls FillScaleFunctions.
        /// </summary>
        public List<IScaleFunction> ScaleFunctions => _scaleFunctions;
        public Dictionary<Guid, BizerbaScale> ScalesSettings => _scalesSettings;

        #endregion

        #region Configuration

        /// <summary>
        /// Shows a dialog for one scale's installation folder and IP address. It is prefilled from
        /// the cached settings or, for a new scale, from the BizerbaScale defaults. Nothing is
        /// written unless the dialog succeeds. The folders and XML file are then prepared before
        /// the JSON settings are saved and cached, so a failure creating the folders throws before
        /// any stored setting changes.
        /// </summary>
        public FunctionResponse Config(Guid scaleGuid)
        {
            var result = new FunctionResponse();

            // Only Windows is supported; on any other platform an error is returned and no dialog
            // is shown.
            if (!Platform.IsWindows)
            {
                result.AppendError(Language.Translate(46839));
                return result;
            }

            var bizerbaScale = new BizerbaScale();
            if (_scalesSettings.ContainsKey(scaleGuid))
            {
                bizerbaScale = _scalesSettings[scaleGuid];
            }

            var installationPath = new RequestItem<string>($"{Language.Translate(46840)}: ", bizerbaScale.InstallationPath)
            {
                CaptionPosition = LabelPosition.Left,
                IsRequired = true
            };
            var ipAddress = new RequestItem<string>($"{Language.Translate(45633)}: ", bizerbaScale.IpAddress)
            {
                CaptionPosition = LabelPosition.Left,
                IsRequired = true
            };

            var requestScaleInfo = CreateRequestScaleInfo();
            // The validator reads the two request items directly, so it checks whatever values
            // they hold at the moment it runs.
            var itemValidator = CreateRequestItemValidator(installationPath, ipAddress);

            var optionsList = new[]
            { 
                new RequestItemGroup(Language.Translate(44012))
                {
                    Orientation = ItemGroupOrientation.Vertical,
                    AllowGroupActivation = false,
                    Content = new List<BaseRequestItem>(4)
                    {
                        installationPath,
                        ipAddress,
                        requestScaleInfo,
                        itemValidator
                    }
                }
            };

            // If RequestData returns false the method returns at once, leaving the files, the
            // stored settings and the cache unchanged.
            result.Success = RequestData($"{Language.Translate(45631)} - Bizerba", 450, 0, optionsList);
            if (!result.Success)
            {
                return result;
            }

            // A new object is built rather than changing the cached one, so the cache entry is
            // only replaced after the save.
            var customBizerbaScale = new BizerbaScale
            {
                InstallationPath = installationPath.Value,
                IpAddress = ipAddress.Value
            };

            PrepareConfigurationFile(customBizerbaScale);

            var scaleConfig = new GenericScaleSettings
            {
                IdDriver = "Bizerba",
                ScaleGuid = scaleGuid,
                Data = JsonConvert.SerializeObject(customBizerbaScale),
            };
            _configProvider.Save(scaleConfig);

            _scalesSettings[scaleGuid] = customBizerbaScale;

            return result;
        }

        /// <summary>
        /// Builds a button item whose action shows an information message box made of four
        /// translated paragraphs.
        /// </summary>
        private static RequestItem<Action> CreateRequestScaleInfo()
        {
            void ViewHelp()
            {
                Show($"{Language.Translate(46841)}\n" +
                     $"\n" +
                     $"{Language.Translate(46842)}\n" +
                     $"\n" +
                     $"{Language.Translate(46843)}\n" +
                     $"\n" +
                     $"{Language.Translate(46844)}\n" +
                     $"\n",
                    $"{Language.Translate(45698)} Bizerba",
                    MessageButton.OK,
                    MessageImage.Information);
            }

            return new RequestItem<Action>(Language.Translate(45698), ViewHelp)
            {
                Caption = Language.Translate(45698),
                ItemSize = DataRequestItemHeight.Dynamic,
                Template = ItemTemplate.Button
            };
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, which shows its message and
        /// returns false. The path must be non-empty, must be an existing directory and must
        /// contain the configuration file. The IP address must then be non-blank and accepted by
        /// IPAddress.TryParse, which takes IPv4 or IPv6 text.
        /// </summary>
        private static RequestItemValidator CreateRequestItemValidator(RequestItem<string> installationPath, RequestItem<string> ipAddress)
        {
            return new RequestItemValidator(items =>
            {
                var installationPathValue = installationPath.Value;
                if (!string.IsNullOrEmpty(installationPathValue))
                {
                    if (Directory.Exists(installationPathValue))
                    {
                        var fileName = Path.Combine(installationPathValue, BizerbaScale.ConfigurationFile);
                        if (!File.Exists(fileName))
                        {
                            Show(Language.Translate(46845, new[] { BizerbaScale.ConfigurationFile }), Language.Translate(32290));
                            return false;
                        }
                    }
                    else
                    {
                        Show(Language.Translate(46846), Language.Translate(32290));
                        return false;
                    }
                }
                else
                {
                    Show(Language.Translate(46847), Language.Translate(32290));
                    return false;
                }

                var ipAddressValue = ipAddress.Value;
                if (!string.IsNullOrWhiteSpace(ipAddressValue))
                {
                    if (!IPAddress.TryParse(ipAddressValue, out _))
                    {
                        Show(Language.Translate(45636), Language.Translate(32290));
                        return false;
                    }
                }
                else
                {
                    Show(Language.Translate(45637), Language.Translate(32290));
                    return false;
                }

                return true;
            });
        }

        #endregion

        #region Interface

        /// <summary>
        /// Reloads all settings from the config provider, then rebuilds the function list;
        /// ScaleFunctions stays null until this runs.
        /// </summary>
        public void InitDriver()
        {
            LoadScalesSettings();
            FillScaleFunctions();
        }

        /// <summary>
        /// Parse barcode into scale ticket information
        /// </summary>
        /// <param name="barcode"></param>
        /// <returns></returns>
        public FunctionResponse<ScaleTicketId> ParseBarcode(Guid scaleGuid, string barcode)
        {
            // Starts as a failure and only succeeds for a barcode that begins with "24" and has at
            // least 13 characters. The ticket number is the four characters from index 3, so
            // "2412345678901" gives 2345; those characters must be digits or Convert.ToInt32
            // throws. Terminal and section are always 0, and the shop comes from the terminal
            // configuration.
            var result = new FunctionResponse<ScaleTicketId>(false);

            var scaleTicket = new ScaleTicketId();
            if (barcode.StartsWith("24") && barcode.Length > 12)
            {
                scaleTicket.ScaleGuid = scaleGuid;
                scaleTicket.Terminal = 0;
                scaleTicket.Section = 0;
                scaleTicket.IdShop = IniFile.TerminalConfiguration.IdShop;

                var strTicket = barcode.Substring(3, 4);
                scaleTicket.TicketNumber = Convert.ToInt32(strTicket);

                result.ResponseData = scaleTicket;
                result.Success = true;
            }

            return result;
        }

        /// <summary>
        /// Read all tickets from scale
        /// </summary>
        public List<ScaleTicket> ReadAllTickets(Guid scaleGuid)
        {
            var tickets = new List<ScaleTicket>();

            BizerbaScale bizerbaSettings;
            // An unknown scale Guid gives an empty list without touching the disk.
            if (_scalesSettings.TryGetValue(scaleGuid, out var scaleSettings))
            {
                bizerbaSettings = scaleSettings;
            }
            else
            {
                return tickets;
            }

            try
            {
                // If the service check fails, the user sees a message and no files are read.
                var result = BizerbaUtils.VerifyService(bizerbaSettings.InstallationPath);
                if (!result.Success)
                {
                    ViewMessage(Language.Translate(41905), Language.Translate(46848));
                    return tickets;
                }

                var ticketsPath = Path.Combine(bizerbaSettings.InstallationPath, BizerbaScale.TicketsDirectory);
                // Every file in the Tickets folder is treated as a ticket file, in the order
                // Directory.GetFiles returns them.
                var files = Directory.GetFiles(ticketsPath);

                foreach (var fileName in files)
                {
                    // Splitting on CRLF or LF accepts either line ending. A blank line becomes a
                    // single empty field, which matches no case.
                    var lines = File.ReadAllText(fileName).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                    ScaleTicket ticket = null;

                    // Each line is a pipe-separated record whose first field is its type. "1"
                    // starts a new ticket from a header, "2" adds a detail to the current ticket,
                    // and other types are ignored. Because each header replaces the current
                    // ticket, a file yields at most one ticket: the last header together with the
                    // detail lines after it.
                    foreach (var line in lines)
                    {
                        var parts = line.Split(new[] { '|' });
                        var type = parts[0];
                        switch (type)
                        {
                            case "1":
                                ticket = GetScaleTicketHeader(scaleGuid, parts);
                                break;
                            case "2":
                                SetTicketBodies(ticket, parts);
                                break;
                        }
                    }

                    // A file with no header line is left on disk and adds nothing.
                    if (ticket == null)
                    {
                        continue;
                    }

                    tickets.Add(ticket);
                    // The file is deleted only after its ticket is in the list, so a file whose
                    // parsing throws stays on disk for the next read.
                    File.Delete(fileName);
                }
            }
            catch (Exception err)
            {
                Log.Write(err.Message);
            }

            return tickets;
        }

        /// <summary>
        /// Maps fixed field positions of a type 1 line: field 3 is the ticket number, 5 the
        /// salesman, 11 the total in hundredths and 17 a yyyyMMddHHmmss timestamp parsed with the
        /// invariant culture. A total field of 2550 becomes 25.50. Each ticket gets a fresh Guid
        /// and starts unprocessed, with Type "0", terminal and section 0 and the configured shop. A
        /// line with fewer than 18 fields throws IndexOutOfRangeException.
        /// </summary>
        private ScaleTicket GetScaleTicketHeader(Guid scaleGuid, string[] parts)
        {
            var totalAmount = Convert.ToInt32(parts[11]);

            return new ScaleTicket
            {
                Guid = Guid.NewGuid(),
                Processed = false,
                Id = new ScaleTicketId
                {
                    Type = "0",
                    ScaleGuid = scaleGuid,
                    Terminal = 0,
                    Section = 0,
                    IdShop = IniFile.TerminalConfiguration.IdShop,
                    TicketNumber = Convert.ToInt32(parts[3])
                },
                SalesmanId = Convert.ToInt32(parts[5]),
                Total = totalAmount / 100M,
                IssueDate = DateTime.ParseExact(parts[17], "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture)
            };
        }

        /// <summary>
        /// Appends one detail from a type 2 line, creating the Details list on first use. Field 6
        /// is the PLU and field 10 the line price in hundredths, so 399 becomes 3.99. Field 8 is
        /// used as the weight when it is above 1; otherwise field 9 is divided by 1000, so fields
        /// of 0 and 1250 give 1.25.
        /// </summary>
        private void SetTicketBodies(ScaleTicket ticket, string[] parts)
        {
            if (ticket.Details == null)
            {
                ticket.Details = new List<ScaleTicketDetail>();
            }

            var weight = Convert.ToInt32(parts[8]);
            var weightKg = Convert.ToInt32(parts[9]);
            var totalAmount = Convert.ToInt32(parts[10]);

            var ticketBody = new ScaleTicketDetail
            {
                Guid = Guid.NewGuid(),
                Plu = Convert.ToInt32(parts[6]),
                Weight = weight > 1 ? weight : weightKg / 1000M,
                Price = totalAmount / 100M,
            };

            ticket.Details.Add(ticketBody);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Creates the folders first, then writes the IP address into the XML configuration; Config
        /// calls this before saving the settings.
        /// </summary>
        private void PrepareConfigurationFile(BizerbaScale bizerbaSettings)
        {
            VerifyAndCreateDirectories(bizerbaSettings);
            SetIpAddressToConfigurationFile(bizerbaSettings);
        }

        /// <summary>
        /// Sets the ItemValue of every Item element whose ItemName is TCPIPAddress, then saves the
        /// file in place. Any failure, such as an unreadable file or an Item without ItemValue, is
        /// only logged, so Config still saves the settings. A failure before Save leaves the file
        /// with its old content.
        /// </summary>
        private static void SetIpAddressToConfigurationFile(BizerbaScale bizerbaSettings)
        {
            var fileName = Path.Combine(bizerbaSettings.InstallationPath, BizerbaScale.ConfigurationFile);

            try
            {
                var xDocument = XDocument.Load(fileName);

                var tcpIpNodes = xDocument
                    .Descendants("Item")
                    .Where(item => item.Element("ItemName")?.Value == "TCPIPAddress");

                foreach (var node in tcpIpNodes)
                {
                    node.Element("ItemValue").Value = bizerbaSettings.IpAddress;
                }

                xDocument.Save(fileName);
            }
            catch (Exception exc)
            {
                Log.Write(exc.Message);
            }
        }

        /// <summary>
        /// Makes sure the transfer and response folders exist under the installation path.
        /// Exceptions from Directory.CreateDirectory are not caught here, so they leave Config
        /// before the settings are saved.
        /// </summary>
        private static void VerifyAndCreateDirectories(BizerbaScale bizerbaSettings)
        {
            var transferPath = Path.Combine(bizerbaSettings.InstallationPath, BizerbaScale.TransfersDirectory);
            if (!Directory.Exists(transferPath))
            {
                Directory.CreateDirectory(transferPath);
            }

            var receiverPath = Path.Combine(bizerbaSettings.InstallationPath, BizerbaScale.ReceiverDirectory);
            if (!Directory.Exists(receiverPath))
            {
                Directory.CreateDirectory(receiverPath);
            }
        }

        /// <summary>
        /// Rebuilds the dictionary from the generic scale list, keeping scales whose IdDriver is
        /// "Bizerba" and whose settings the config provider returns. A scale with no stored
        /// settings is skipped, so ReadAllTickets ignores it until Config runs for it. A Guid
        /// listed twice makes Dictionary.Add throw.
        /// </summary>
        private void LoadScalesSettings()
        {
            _scalesSettings = new Dictionary<Guid, BizerbaScale>();

            var driverScales = GenericScaleManager.Scales;
            foreach (var scale in driverScales)
            {
                if (scale.IdDriver == "Bizerba")
                {
                    var scaleConfig = new GenericScaleSettings
                    {
                        IdDriver = "Bizerba",
                        ScaleGuid = scale.ScaleGuid,
                    };
                    if (_configProvider.Get(scaleConfig))
                    {
                        _scalesSettings.Add(scale.ScaleGuid, JsonConvert.DeserializeObject<BizerbaScale>(scaleConfig.Data));
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new list on each call, holding five functions in a fixed order: start service,
        /// items, item groups, taxes, operators.
        /// </summary>
        private void FillScaleFunctions()
        {
            _scaleFunctions = new List<IScaleFunction>();

            var startService = new BizerbaStartServiceFunction();
            _scaleFunctions.Add(startService);

            var sendItems = new BizerbaSendItemsFunction();
            _scaleFunctions.Add(sendItems);

            var sendItemGroups = new BizerbaSendItemGroupsFunction();
            _scaleFunctions.Add(sendItemGroups);

            var sendTaxes = new BizerbaSendTaxesFunction();
            _scaleFunctions.Add(sendTaxes);

            var sendOperators = new BizerbaSendOperatorsFunction();
            _scaleFunctions.Add(sendOperators);
        }

        #endregion
    }
}
