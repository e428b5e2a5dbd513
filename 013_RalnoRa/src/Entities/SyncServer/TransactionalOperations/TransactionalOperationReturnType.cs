namespace RalnoRa.Entities.SyncServer.TransactionalOperations
{
    /// <summary>
    /// Type of the result a transactional command returns.
    /// </summary>
    public enum TransactionalOperationReturnType
    {
        VoidReturnType = 0,
        StringReturnType = 1,
        IntReturnType = 2,
        BoolReturnType = 3
    }
}
