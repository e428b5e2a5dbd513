namespace RalnoRa.Entities.Brazil
{
    /// <summary>
    /// Status filter of the fiscal document extract, in the order the extract screen lists them.
    /// </summary>
    public enum BRExtractDocumentStatus
    {
        All = 0,
        Sent = 1,
        Canceled = 2,
        Pending = 3,
        Archived = 4,
        NotMade = 5,
        Unknown = 6
    }
}
