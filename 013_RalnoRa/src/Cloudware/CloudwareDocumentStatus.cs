namespace RalnoRa.Cloudware
{
    /// <summary>
    /// Status of a sales document at the Cloudware service, sent as its number.
    /// </summary>
    public enum CloudwareDocumentStatus
    {
        Draft = 0,
        Final = 1,
        Canceled = 2
    }
}
