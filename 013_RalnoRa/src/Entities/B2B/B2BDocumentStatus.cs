namespace RalnoRa.Entities.B2B
{
    /// <summary>
    /// Where a document stands in the B2B exchange.
    /// </summary>
    public enum B2BDocumentStatus
    {
        Pending,
        Sent,
        Integrated,
        NotEligibleToSend
    }
}
