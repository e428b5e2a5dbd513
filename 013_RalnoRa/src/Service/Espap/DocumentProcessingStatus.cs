/*
 * Two processing outcomes with implicit values: Finished is 0 and Error is 1.
 */
namespace RalnoRa.Service.Espap
{
    public enum DocumentProcessingStatus
    {
        Finished,
        Error,
    }
}
