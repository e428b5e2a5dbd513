/*
 * Plain data record holding an address string, an error code, description and count, and counts of
 * source, processed, failed and successful records.
 */
namespace RalnoRa.Scales
{
    public class BizerbaResponse
    {
        public string TcpIp { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorDescription { get; set; }
        public int ErrorCount { get; set; }
        public int NSourceRecords { get; set; }
        public int NRecordsProcessed { get; set; }
        public int NRecordsProcessedError { get; set; }
        public int NRecordsProcessedSuccessfully { get; set; }
    }
}
