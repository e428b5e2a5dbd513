/*
 * Holds global, static settings for exporting a printed document as an image. EnableExport sets
 * them and Reset clears them, and both state changes apply to every caller in the process.
 */
using System.Drawing.Imaging;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public static class PrintExportHelper
    {
        public static bool ExportImg { get; set; }
        public static string DocumentName { get; set; }
        public static string Report { get; set; }

        public static void Reset()
        {
            ExportImg = false;
            DocumentName = string.Empty;
            Report = string.Empty;
        }

        /// <summary>
        /// For example, keyId "A", seriesId 2 and number 15 give "A-2-15-original.png". A null or
        /// empty report falls back to Constant.DOKInvoice.
        /// </summary>
        public static void EnableExport(string keyId, int seriesId, int number, string report)
        {
            ExportImg = true;
            DocumentName = $"{keyId}-{seriesId}-{number}-original.png";
            Report = string.IsNullOrEmpty(report) ? Constant.DOKInvoice : report;
        }
    }
}
