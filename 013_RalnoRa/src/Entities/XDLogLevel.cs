namespace RalnoRa.Entities
{
    /// <summary>
    /// Minimum level written to the log, in NLog's order.
    /// </summary>
    public enum XDLogLevel
    {
        Trace = 0,
        Debug = 1,
        Info = 2,
        Warn = 3,
        Error = 4,
        Fatal = 5
    }
}
