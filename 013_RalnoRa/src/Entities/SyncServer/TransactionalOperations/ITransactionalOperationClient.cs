namespace RalnoRa.Entities.SyncServer.TransactionalOperations
{
    /// <summary>
    /// A device client whose commands a transaction operation manager runs on the terminal that owns
    /// the device (the receiver commands are executed on).
    /// </summary>
    public interface ITransactionalOperationClient
    {
    }
}
