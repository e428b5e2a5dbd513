namespace RalnoRa.Entities.XDCLoudSupportApi
{
    /// <summary>
    /// One account of the cloud support service's overview report (GET /report/overview); the
    /// callers read none of its fields yet.
    /// </summary>
    public class CloudAccountOverview
    {
    }
}
