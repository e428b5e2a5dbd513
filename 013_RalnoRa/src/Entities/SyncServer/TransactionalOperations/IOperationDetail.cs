using System;

namespace RalnoRa.Entities.SyncServer.TransactionalOperations
{
    /// <summary>
    /// A transaction waiting in a ConcurrentTimedQueue.
    /// </summary>
    public interface IOperationDetail
    {
        Guid TransactionId { get; set; }
    }
}
