using System;
using RalnoRa.Interfaces;

namespace RalnoRa.Entities.SyncServer.TransactionalOperations.Commands
{
    /// <summary>
    /// Opens a transaction on the server terminal. The reply carries the command back, and its
    /// Result tells the client the transaction now runs.
    /// </summary>
    public class StartTransaction : ICommandWithResult<bool>
    {
        public event EventHandler CanExecuteChanged;

        public bool Result { get; set; } = true;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            Result = true;
        }
    }
}
