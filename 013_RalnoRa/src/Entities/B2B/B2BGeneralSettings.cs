/*
 * General B2B options; pending-document checks, when enabled, default to a 10-minute interval.
 */
namespace RalnoRa.Entities.B2B
{
    public class B2BGeneralSettings
    {
        public int DefaultSerieEntity { get; set; }
        public bool CheckPendingDocuments { get; set; }
        public int CheckPendingDocumentsIntervalMinutes { get; set; } = 10;
    }
}
