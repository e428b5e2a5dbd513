/*
 * Defines the contract every transaction manager exposes, and a process-wide registry that routes
 * each incoming transactional message to the manager named in it. The registry instance is created
 * once in its static field, and its constructor registers the SAT manager. The SAT manager's
 * constructor, with its SatFiscalBO lookups, therefore runs when the registry type is initialized.
 */
using NLog;
using System;
using System.Windows.Input;
using RalnoRa.Entities.Brazil;
using RalnoRa.Entities.SyncServer.TransactionalOperations.Client;
using RalnoRa.Entities.SyncServer.TransactionalOperations.Commands;
using RalnoRa.Interfaces;
using RalnoRa.Utils;

namespace RalnoRa.Entities.SyncServer.TransactionalOperations
{
    public interface ITransactionOperationManager
    {
        int ServerTerminalId { get; set; }
        string Identifier { get; }
        void Execute(ITransactionalOperationMessage message);
        void SendCommand(ICommand command, Guid transactionId);
        R SendCommandWithResult<R>(ICommandWithResult<R> command, Guid transactionId);
        ITransactionalOperationMessageResponse BuildErrorResponse(ITransactionalOperationMessage operationMessage, string message);
        ITransactionalOperationMessage BuildMessageFromCommand(ICommand command, Guid transactionId);
        ITransactionalOperationMessage BuildMessageFromCommandWithResult<R>(ICommandWithResult<R> command, Guid transactionId);
        ITransactionalOperationMessageResponse BuildResponseFromCommandResult<R>(ITransactionalOperationMessage operationMessage, ICommandWithResult<R> command);
        void SetReceiver(object value);
    }

    public sealed class TransactionOperationRegistry
    {

        /// <summary>
        /// The dictionary's field initializer runs before this constructor body, so RegisterManager
        /// can use it even though the field is declared further down.
        /// </summary>
        public TransactionOperationRegistry()
        {
            RegisterManager(ManagerIdentifiers.SAT_MANAGER_IDENTIFIER, new SatTransactionOperationManager(ManagerIdentifiers.SAT_MANAGER_IDENTIFIER));
        }

        public static class ManagerIdentifiers
        {
            public const string SAT_MANAGER_IDENTIFIER = "SAT_SERVER";
        }

        private static readonly TransactionOperationRegistry instance = new TransactionOperationRegistry();

        public static TransactionOperationRegistry Instance => instance;

        public void Execute(ITransactionalOperationMessage message)
        {
            // A message with an empty or unregistered manager identifier is dropped without any
            // reply.
            if (!string.IsNullOrEmpty(message.ManagerIdentifier) && Managers.ContainsKey(message.ManagerIdentifier))
            {
                Managers[message.ManagerIdentifier].Execute(message);
            }
        }

        /// <summary>
        /// Returns false for a blank identifier, an identifier already in use or a null manager, so
        /// the first registration under an identifier stays.
        /// </summary>
        public bool RegisterManager(string identifier, ITransactionOperationManager manager)
        {
            if (string.IsNullOrWhiteSpace(identifier) || _registeredManagers.ContainsKey(identifier) || manager == null)
            {
                return false;
            }
            _registeredManagers.Add(identifier, manager);
            return true;
        }

   

        private System.Collections.Generic.Dictionary<string, ITransactionOperationManager> _registeredManagers = new System.Collections.Generic.Dictionary<string, ITransactionOperationManager>();

        /// <summary>
        /// The internal setter replaces the whole dictionary, so managers registered before the
        /// swap are no longer reached by Execute.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, ITransactionOperationManager> Managers { get => _registeredManagers; internal set => _registeredManagers = value; }
    }
}
