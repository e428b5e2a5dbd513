namespace RalnoRa.Entities.SyncServer
{
    /// <summary>
    /// Codes of the mobile file errors (MobileException), next to the 1206/1207 decode errors.
    /// </summary>
    public static class ErrorCode
    {
        public const int CANT_WRITE_LOG_FILE = 1205;
    }
}
