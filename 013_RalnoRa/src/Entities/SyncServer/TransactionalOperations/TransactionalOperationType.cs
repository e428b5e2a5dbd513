namespace RalnoRa.Entities.SyncServer.TransactionalOperations
{
    /// <summary>
    /// Kind of a transactional operation message: opening or closing a transaction, or a command run
    /// inside it.
    /// </summary>
    public enum TransactionalOperationType
    {
        BaseOperation = 0,
        StartTransaction = 1,
        Commit = 2
    }
}
