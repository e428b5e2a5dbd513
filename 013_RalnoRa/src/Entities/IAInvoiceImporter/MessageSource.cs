namespace RalnoRa.Entities.IAInvoiceImporter
{
    /// <summary>
    /// Who sent a message on the invoice import channel.
    /// </summary>
    public enum MessageSource
    {
        XDGC,
        WebClient,
        API,
        Server
    }
}
