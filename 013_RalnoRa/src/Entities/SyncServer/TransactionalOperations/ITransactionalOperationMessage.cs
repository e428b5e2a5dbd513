using System;

namespace RalnoRa.Entities.SyncServer.TransactionalOperations
{
    /// <summary>
    /// A request of a transaction: the serialized command (Command, of type CommandType), its kind and
    /// result type, the transaction it belongs to and the manager that runs it.
    /// </summary>
    public interface ITransactionalOperationMessage : INetworkMessage, ISynchronousNetworkMessage
    {
        TransactionalOperationType OperationType { get; set; }
        TransactionalOperationReturnType OperationReturnType { get; set; }
        string Command { get; set; }
        string CommandType { get; set; }
        Guid TransactionId { get; set; }
        string ManagerIdentifier { get; set; }
    }
}
