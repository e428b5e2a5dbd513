/*
 * Per-scale settings that the Bizerba driver saves as JSON, plus fixed file and folder names that
 * the driver and send functions join onto InstallationPath with Path.Combine. Only the two
 * properties belong to each scale; the constants are shared by all scales.
 */
using System;
using System.IO;

namespace RalnoRa.Scales
{
    public class BizerbaScale
    {
        /// <summary>
        /// Defaults to Bizerba\Retail_Connect on the root of the system folder's drive, so a system
        /// folder of C:\Windows\System32 gives C:\Bizerba\Retail_Connect.
        /// </summary>
        public string InstallationPath { get; set; } = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)) + @"Bizerba\Retail_Connect";
        public string IpAddress { get; set; } = @"192.168.1.1";

        public const string ConfigurationFile = "Retail_Connect.xml";
        public const string TransfersDirectory = "toBizerba";
        public const string ReceiverDirectory = "responseBizerba";
        public const string TicketsDirectory = "Tickets";
        public const string BackupDirectory = "Backup";
        public const string TareFileName = "TARA.TXT";
        public const string TaxFileName = "MWNU.TXT";
        public const string DepartmentFileName = "ABNR.TXT";
        public const string ItemGroupFileName = "WGNR.TXT";
        public const string ItemFileName = "PLST.TXT";
        public const string TextFileName = "ATST.TXT";
        public const string OperatorFileName = "VKNR.TXT";
        public const string ImagesFileName = "MDST.TXT";
        public const string TextHeaderFooterFileName = "KFNR.TXT";
        public const string CodeStructureFileName = "COSN.TXT";
        public const string KeysFileName = "FUCO.TXT";
        public const string TriggerFileName = "SENDFULL_SX.TXT";
        public const string ServiceName = "Retail_Connect";
        public const string CreateService = "ServiceCreate.cmd";
        public const string StartServiceFile = "Retail_ConnectStart.bat";
        public const string StopServiceFile = "Retail_ConnectStop.bat";
    }
}
