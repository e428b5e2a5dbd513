namespace RalnoRa.Entities.IAInvoiceImporter
{
    /// <summary>
    /// Kind of a message sent on the invoice importer notification channel.
    /// </summary>
    public enum MessageType
    {
        Notification = 0,
        Connected = 1,
        RequestProcessingCompleted = 2,
        Error = 3
    }
}
