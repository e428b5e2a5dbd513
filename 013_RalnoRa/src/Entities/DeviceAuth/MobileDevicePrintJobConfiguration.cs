using RalnoRa.PosDevices.MobilePrinter;

namespace RalnoRa.Entities.DeviceAuth
{
    /// <summary>
    /// How a mobile device (smart connection) wants one kind of document printed: where it goes
    /// (<see cref="PrintSetupCurrent"/>), how many copies, with which layout and printing module;
    /// <see cref="DeviceData"/> identifies the device a queued job answers to.
    /// </summary>
    public class MobileDevicePrintJobConfiguration
    {
        public PrintJobDocumentType PrintDocType { get; set; }

        public PrintJobSetup PrintSetupCurrent { get; set; }

        public int Copies { get; set; } = 1;

        /// <summary>Layout (printer script) name; empty for the document type's own.</summary>
        public string Layout { get; set; } = string.Empty;

        public MobilePrintingModule PrintingModule { get; set; } = MobilePrintingModule.Formatted;

        /// <summary>The requesting device, set when a job is queued (not stored with the settings).</summary>
        [Newtonsoft.Json.JsonIgnore]
        public MobileDevicePrintJobDeviceData DeviceData { get; set; }

        public MobileDevicePrintJobConfiguration()
        {
        }

        public MobileDevicePrintJobConfiguration(PrintJobDocumentType printDocType)
        {
            PrintDocType = printDocType;
        }
    }
}
