/*
 * Five statuses with implicit values, from Queued 0 through Finished 4.
 */
namespace RalnoRa.Service.Saphety
{
    public enum RequestStatus
    {
        Queued,
        Starting,
        Running,
        Error,
        Finished,
    }
}
