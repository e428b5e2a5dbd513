using System;

namespace RalnoRa.Entities.SyncServer.TransactionalOperations
{
    /// <summary>The transactional-operations server could not be found or did not complete a command.</summary>
    public class TransactionOperationServerException : Exception
    {
        public TransactionOperationServerException(string message) : base(message) { }
    }
}
