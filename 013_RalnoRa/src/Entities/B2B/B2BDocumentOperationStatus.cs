namespace RalnoRa.Entities.B2B
{
    /// <summary>
    /// Outcome of a B2B document operation.
    /// </summary>
    public enum B2BDocumentOperationStatus
    {
        Pending,
        Success,
        Failed,
        Done,
        Error,
        Queued
    }
}
