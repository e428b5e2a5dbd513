namespace RalnoRa.Data
{
    /// <summary>
    /// Manual checking-account documents (ManualCheckingAccountManager) are written as document
    /// headers, so they are found as sales documents are (GetId by Guid or by type, series and number).
    /// </summary>
    public class ManualCheckingAccountProvider : SalesDocumentProvider
    {
    }
}
