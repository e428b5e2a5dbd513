/*
 * Seven statuses with implicit values, from Sent 0 through Rejected 6.
 */
namespace RalnoRa.Service.Saphety
{
    public enum IntegrationStatus
    {
        Sent,
        Paid,
        Received,
        Error,
        NotSent,
        NotIntegrated,
        Rejected
    }
}
