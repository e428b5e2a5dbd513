using System;

namespace RalnoRa.Entities.SyncServer.TransactionalOperations
{
    /// <summary>
    /// The reply to a transactional request: on success the command with its result, on failure the
    /// error text in Command.
    /// </summary>
    public interface ITransactionalOperationMessageResponse : INetworkMessageResponse
    {
        bool Status { get; set; }
        TransactionalOperationType OperationType { get; set; }
        TransactionalOperationReturnType OperationReturnType { get; set; }
        string Command { get; set; }
        string CommandType { get; set; }
        Guid TransactionId { get; set; }
        string ManagerIdentifier { get; set; }
    }
}
