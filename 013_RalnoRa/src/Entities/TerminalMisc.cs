using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The terminal settings that have no column in XConfigTerminals, saved as one JSON string
    /// under the key TerminalMisc with the terminal number as secondary id.
    /// </summary>
    public class TerminalMisc : IConfig
    {
        private string _secundaryId;

        public TerminalMisc()
        {
            ListOfflineSeries = new List<int>();
            PriceTablePrioritiesList = new List<PriceTablePriorities>();
            XPrinter = new bool[21];
        }

        public void SetSecundaryId(string secundaryId)
        {
            _secundaryId = secundaryId;
        }

        #region IConfig

        [JsonIgnore]
        public string Id
        {
            get { return "TerminalMisc"; }
        }

        [JsonIgnore]
        public string SecondaryId
        {
            get { return _secundaryId; }
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Copies the saved values onto this instance; malformed JSON is logged and returns false,
        /// leaving the current values.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            try
            {
                JsonConvert.PopulateObject(objectString, this, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }

            if (ListOfflineSeries == null)
            {
                ListOfflineSeries = new List<int>();
            }
            if (PriceTablePrioritiesList == null)
            {
                PriceTablePrioritiesList = new List<PriceTablePriorities>();
            }
            if (XPrinter == null || XPrinter.Length < 21)
            {
                bool[] printers = new bool[21];
                XPrinter?.CopyTo(printers, 0);
                XPrinter = printers;
            }
            return true;
        }

        #endregion

        public FamixNavigation FamixNavigationMode { get; set; }

        public FamixNavigation GetFamixNavigationMode()
        {
            return FamixNavigationMode;
        }

        public void SetFamixNavigationMode(FamixNavigation mode)
        {
            FamixNavigationMode = mode;
        }

        public bool FamixHideNavigationBar { get; set; }
        public bool FamixShowGroupItemsOnly { get; set; }
        public bool FamixShowMultiLevelBar { get; set; }
        public bool FamixShowNavigationBar { get; set; }
        public bool FamixSortItemGroupsByName { get; set; }
        public bool FamixSortItemsByName { get; set; }

        public bool AlwaysAskAlternativeTable { get; set; }
        public bool AssignToMenu { get; set; }
        public bool AutoShowVirtualKeyboard { get; set; }
        public bool CustomerSelectionConfirmation { get; set; }
        public bool GraficTableSelection { get; set; }
        public bool HideCashierOpeningValue { get; set; }
        public bool HideGridControls { get; set; }
        public bool KeepTableArrowOrders { get; set; }
        public bool NameTableWithCustomer { get; set; }
        public bool NoAskForAlternativeTax { get; set; }
        public bool PrintOrderOnCloseAccount { get; set; }
        public bool RequestSalesmanPassword { get; set; }
        public bool ShowCurrencyPriceInItemsButtons { get; set; }
        public bool ShowLineDiscount { get; set; }
        public bool ShowPriceInItemsButtons { get; set; }
        public bool ShowUserOnBoards { get; set; }
        public bool SoundOnMessages { get; set; }
        public bool TransferGuideMustBePrinted { get; set; }
        public bool TransfersSendCustomer { get; set; }
        public bool PartialTransfersSendCustomer { get; set; }
        public bool UseButtonLongPress { get; set; }
        public bool UseDocumentTaxConfigurationInPosMode { get; set; }
        public bool UsePOSMode { get; set; }
        public bool UseShortDescription { get; set; }
        public bool SyncWithXD360 { get; set; }

        /// <summary>
        /// Seconds to wait before a card read is handled.
        /// </summary>
        public int CardSystemDelay { get; set; }

        public bool UseDallasKey { get; set; }
        public string DallasPort { get; set; }
        public string DallasPreamble { get; set; }
        public string DallasPostamble { get; set; }
        public string DallasSeparator { get; set; }
        public DallasKeyRemovalAction DallasRemovalAction { get; set; }

        public bool FiscalPrinterActive { get; set; }
        public bool MEIActive { get; set; }
        public bool NFCeActive { get; set; }
        public bool NFeActive { get; set; }
        public bool NFSeActive { get; set; }

        public string ClosurePrinterName { get; set; }
        public string DrawerPrinterName { get; set; }
        public string DefaultPrinterLabels { get; set; }
        public int DokPrinterDefault { get; set; }
        public int DokTotalPrinter { get; set; }

        /// <summary>
        /// Kitchen printers 1 to 20 (index 0 unused) that print on this terminal itself.
        /// </summary>
        public bool[] XPrinter { get; set; }

        [JsonIgnore]
        public bool HaveDefaultPrinterLabels
        {
            get { return !string.IsNullOrEmpty(DefaultPrinterLabels); }
        }

        /// <summary>
        /// True when the label printer named in DefaultPrinterLabels is installed on this machine.
        /// </summary>
        [JsonIgnore]
        public bool ExistDefaultPrinterLabels
        {
            get { return HaveDefaultPrinterLabels && PrinterSettings.InstalledPrinters.Cast<string>().Contains(DefaultPrinterLabels); }
        }

        public string ExportSAFTPath { get; set; }

        /// <summary>
        /// Certification number that limits the series the terminal lists; empty for all.
        /// </summary>
        public string TerminalAplicationSeriesCriteria { get; set; }

        /// <summary>
        /// Document series this terminal may use while offline.
        /// </summary>
        public List<int> ListOfflineSeries { get; set; }

        public List<PriceTablePriorities> PriceTablePrioritiesList { get; set; }

        public TPAIngenicoConfig TPAIngenicoConfig { get; set; }

        public int XDOrdersSyncVersion { get; set; }
    }
}
